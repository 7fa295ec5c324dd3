/*
 * Turns parsed packet structs into flat result records: one per driver, built from participant,
 * final classification and speed trap data, plus penalty, overtake and safety car records built
 * from events. Event records hold car race numbers instead of vehicle indices. The caller supplies
 * an array indexed by vehicle index, and RaceNumberFromVehicleIdxQuery.Fetch does the lookup, also
 * receiving struct and property names. Every property has a private setter, so the values are
 * fixed by the FromStructs factories. Building a driver record can block on console input when a
 * human driver's name is not in the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UDPRaceResultScraper.Specification.Constants;
using UDPRaceResultScraper.Specification.Packets.PacketData;
using static UDPRaceResultScraper.Specification.Packets.PacketData.PenaltyEventData;

namespace UDPRaceResultScraper.ResultDataObjects
{
    public class DriverSessionResultJsonAsObject
    {
        public string Name { get; private set; }
        public bool IsHuman { get; private set; }
        public byte Team { get; private set; }
        public byte Nationality { get; private set; }
        public byte CarRaceNumber { get; private set; }

        public TimeSpan BestLap { get; private set; }
        public TimeSpan TotalRaceLength { get; private set; }

        public byte ResultStatus { get; private set; }
        public byte Position { get; private set; }
        public byte StartPosition { get; private set; }
        public byte LapsCompleted { get; private set; }
        public byte Points { get; private set; }

        public byte StintCount { get; private set; }
        public List<byte> TyresUsed { get; private set; }
        public List<byte> RoundsStintsEnded { get; private set; }

        public float SpeedTrapFastestSpeedKmph { get; private set; }
        public byte SpeedTrapFastestLapNum { get; private set; }
        
        /// <summary>
        /// Copies the three structs field by field and decodes the multi-byte arrays with
        /// BitConverter in the machine's byte order: BestLap from a millisecond uint,
        /// TotalRaceLength from a seconds double. The name is resolved last because it may need the
        /// human flag and the race number.
        /// </summary>
        internal static DriverSessionResultJsonAsObject FromStructs(Config config, ParticipantData participantData, FinalClassificationData finalClassification,
            SpeedTrapData speedTrapData)
        {
            // A zero m_aiControlled marks a human, and only humans get a name from the config or
            // the console.
            bool isHuman = participantData.m_aiControlled == 0;
            
            // TyresUsed keeps only the nonzero visual tyre entries, so {3,5,0,0,0,0,0,0} gives
            // [3,5]. RoundsStintsEnded keeps the end laps up to the first 255 and then appends a
            // single 255, so {12,25,255,...} gives [12,25,255], and eight values with no 255 give
            // nine.
            DriverSessionResultJsonAsObject driverSessionResultJsonAsObject = new DriverSessionResultJsonAsObject()
            {
                IsHuman = isHuman,
                Team = participantData.m_teamId,
                Nationality = participantData.m_nationality,
                CarRaceNumber = participantData.m_raceNumber,
                BestLap = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(finalClassification.m_bestLapTimeInMS, 0)),
                TotalRaceLength = TimeSpan.FromSeconds(BitConverter.ToDouble(finalClassification.m_totalRaceTime, 0)),
                ResultStatus = finalClassification.m_resultStatus,
                Position = finalClassification.m_position,
                LapsCompleted = finalClassification.m_numLaps,
                StartPosition = finalClassification.m_gridPosition,
                Points = finalClassification.m_points,
                StintCount = finalClassification.m_numTyreStints,
                TyresUsed = finalClassification.m_tyreStintsVisual.Where(GreaterThanZero).ToList(),
                RoundsStintsEnded = finalClassification.m_tyreStintsEndLaps.TakeWhile(l => l != 255).Append((byte)255).ToList(),
                SpeedTrapFastestSpeedKmph = BitConverter.ToSingle(speedTrapData.SpeedTrapFastestSpeedKmph, 0),
                SpeedTrapFastestLapNum = speedTrapData.SpeedTrapFastestLapNum
            };

            // The 48-byte name buffer is decoded as UTF-8 and NUL characters are trimmed from both
            // ends; AI drivers keep this name.
            string name = Encoding.UTF8.GetString(participantData.m_name).Trim('\0');
            if (isHuman) {
                // The first configured pair with a matching race number wins, so later entries
                // with the same number are never used.
                var participantNamePair = config.HumanNameRaceNumberPairs.FirstOrDefault(p => p.RaceNumber == participantData.m_raceNumber);
                if (participantNamePair != null) {
                    name = participantNamePair.Name;
                } else {
                    Console.WriteLine("Name missing for "+driverSessionResultJsonAsObject.ToString());
                    // Without a config entry the name is read from the console, which blocks until
                    // a line is entered.
                    Console.WriteLine("Enter Name:");
                    name = Console.ReadLine();
                }
            }
            driverSessionResultJsonAsObject.Name = name;

            return driverSessionResultJsonAsObject;
        }

        /// <summary>
        /// Used as the Where filter that drops zero entries from TyresUsed.
        /// </summary>
        private static bool GreaterThanZero(byte value) => value > 0;
    }
    
    /// <summary>
    /// Penalty event in which both vehicles are identified by race number instead of by vehicle
    /// index.
    /// </summary>
    internal class PenaltyJsonAsObject
    {
        public byte PenaltyType { get; private set; }
        public byte InfringementType { get; private set; }
        public byte RaceNumber { get; private set; } // vehicle receiving penalty
        public byte OtherRaceNumber { get; private set; } // other vehicle or RaceNumber when unused
        public byte SecondsGainedOrSpent { get; private set; }
        public byte LapNumber { get; private set; } // lap number infringement occurred on

        internal static PenaltyJsonAsObject FromStructs(byte[] raceNumbersByVehicleIdx, PenaltyEventData penaltyEventData)
        {
            byte raceNumber = RaceNumberFromVehicleIdxQuery.Fetch(penaltyEventData.vehicleIdx, raceNumbersByVehicleIdx, "PenaltyEventData", "RaceNumber");
            // An otherVehicleIdx of 255 is not looked up, and OtherRaceNumber then repeats the
            // penalised car's number. The time byte is copied raw, so its 255 no-time value passes
            // through, and placesGained is not carried over.
            return new PenaltyJsonAsObject()
            {
                PenaltyType = penaltyEventData.penaltyType,
                InfringementType = penaltyEventData.infringementType,
                RaceNumber = raceNumber,
                OtherRaceNumber = (penaltyEventData.otherVehicleIdx == 255) ? 
                    raceNumber : RaceNumberFromVehicleIdxQuery.Fetch(penaltyEventData.otherVehicleIdx, raceNumbersByVehicleIdx, "PenaltyEventData", "OtherRaceNumber"),
                SecondsGainedOrSpent = penaltyEventData.time,
                LapNumber = penaltyEventData.lapNum,
            };
        }
    }
    
    internal class OvertakeJsonAsObject
    {
        public byte LapNumOfOvertaking { get; private set; }
        public byte LapNumOfBeingOvertaken { get; private set; }
        public byte OvertakingVehicleRaceNumber { get; private set; }
        public byte BeingOvertakenVehicleRaceNumber { get; private set; }

        /// <summary>
        /// Both vehicle indices are translated to race numbers. The nameof values only label the
        /// lookup for Fetch, and the two lap numbers are copied unchanged from the Overtake
        /// wrapper.
        /// </summary>
        internal static OvertakeJsonAsObject FromStructs(byte[] raceNumbersByVehicleIdx, Overtake overtake)
        {
            return new OvertakeJsonAsObject()
            {
                OvertakingVehicleRaceNumber = RaceNumberFromVehicleIdxQuery.Fetch(overtake.eventData.overtakingVehicleIdx, raceNumbersByVehicleIdx, nameof(OvertakeEventData), nameof(OvertakingVehicleRaceNumber)),
                BeingOvertakenVehicleRaceNumber = RaceNumberFromVehicleIdxQuery.Fetch(overtake.eventData.beingOvertakenVehicleIdx, raceNumbersByVehicleIdx, nameof(OvertakeEventData), nameof(BeingOvertakenVehicleRaceNumber)),
                LapNumOfOvertaking =  overtake.lapNumOfOvertaking,
                LapNumOfBeingOvertaken =  overtake.lapNumOfBeingOvertaken,
            };
        }
    }

    internal class SafetyCarJsonAsObject
    {
        public byte LapNumOfP1 { get; private set; }
        public byte SafetyCarType { get; private set; }
        public byte EventType { get; private set; }

        /// <summary>
        /// A plain copy: no vehicle index is involved, so no race number lookup is needed.
        /// </summary>
        internal static SafetyCarJsonAsObject FromStructs(EventDataWithLapNumOfP1<SafetyCarEventData> safetyCarEventData)
        {
            return new SafetyCarJsonAsObject()
            {
                LapNumOfP1 = safetyCarEventData.lapNumOfP1,
                SafetyCarType = safetyCarEventData.eventData.safetyCarType, 
                EventType = safetyCarEventData.eventData.eventType, 
            };
        }
    }
}
