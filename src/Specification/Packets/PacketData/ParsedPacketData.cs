using System;
using System.Runtime.InteropServices;
using UDPRaceResultScraper.Specification.Constants;

namespace UDPRaceResultScraper.Specification.Packets.PacketData
{
    /// <summary>
    /// Fields are marshalled in declaration order, so their order must match the wire layout byte
    /// for byte. Multi-byte values are kept as raw byte arrays so no padding is inserted between
    /// the single-byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct FinalClassificationData
    {
        /// <summary>
        /// Per-car record inside FinalClassificationPacket. Its marshalled size must equal
        /// PacketDataSizeInBytesConstants.FinalClassificationData (45) or every following car is
        /// read from the wrong offset.
        /// </summary>
        public byte m_position;             // Finishing position
        public byte m_numLaps;              // Number of laps completed
        public byte m_gridPosition;         // Grid position of the car
        public byte m_points;               // Number of points scored
        public byte m_numPitStops;          // Number of pit stops made
        public byte m_resultStatus;         // Result status - 0 = invalid, 1 = inactive, 2 = active
                                            // 3 = finished, 4 = didnotfinish, 5 = disqualified
                                            // 6 = not classified, 7 = retired

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_bestLapTimeInMS;    // Best lap time of the session in milliseconds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_totalRaceTime;      // Total race time in seconds without penalties

        /// <summary>
        /// Whole seconds in one byte, so values stop at 255.
        /// </summary>
        public byte m_penaltiesTime;        // Total penalties accumulated in seconds
        public byte m_numPenalties;         // Number of penalties applied to this driver
        /// <summary>
        /// Counts the stints. The three stint arrays below hold up to 8 entries and may have unused
        /// slots past this count.
        /// </summary>
        public byte m_numTyreStints;        // Number of tyre stints up to maximum

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsActual;   // Actual tyres used by this driver
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsVisual;   // Visual tyres used by this driver
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsEndLaps;  // The lap number stints end on
    }

    /// <summary>
    /// Per-car record inside LapDataPacket. Its marshalled size must equal
    /// PacketDataSizeInBytesConstants.LapData (57).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct LapData
    {
        /// <summary>
        /// Four bytes meant for BitConverter.ToUInt32, as done for the best lap in
        /// FinalClassificationData.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_lastLapTimeInMS;            // Last lap time in milliseconds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_currentLapTimeInMS;         // Current time around the lap in milliseconds
        /// <summary>
        /// A sector time is split in two: total ms = minutes * 60000 + ms part. For example, 1
        /// minute and 2345 ms gives 62345 ms.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_sector1TimeMSPart;          // Sector 1 time milliseconds part
        public byte m_sector1TimeMinutesPart;       // Sector 1 whole minute part
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_sector2TimeMSPart;          // Sector 2 time milliseconds part
        public byte m_sector2TimeMinutesPart;       // Sector 2 whole minute part
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_deltaToCarInFrontMSPart;    // Time delta to car in front milliseconds part
        public byte m_deltaToCarInFrontMinutesPart; // Time delta to car in front whole minute part
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_deltaToRaceLeaderMSPart;    // Time delta to race leader milliseconds part
        public byte m_deltaToRaceLeaderMinutesPart; // Time delta to race leader whole minute part
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_lapDistance;        // Distance vehicle is around current lap in metres - could
                                            // be negative if line hasn't been crossed yet
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_totalDistance;      // Total distance travelled in session in metres - could
                                            // be negative if line hasn't been crossed yet
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_safetyCarDelta;     // Delta in seconds for safety car
        public byte m_carPosition;          // Car race position
        public byte m_currentLapNum;        // Current lap number
        public byte m_pitStatus;            // 0 = none, 1 = pitting, 2 = in pit area
        public byte m_numPitStops;          // Number of pit stops taken in this race
        public byte m_sector;               // 0 = sector1, 1 = sector2, 2 = sector3
        public byte m_currentLapInvalid;    // Current lap invalid - 0 = valid, 1 = invalid
        public byte m_penalties;            // Accumulated time penalties in seconds to be added
        public byte m_totalWarnings;        // Accumulated number of warnings issued
        public byte m_cornerCuttingWarnings;// Accumulated number of corner cutting warnings issued
        public byte m_numUnservedDriveThroughPens;  // Num drive through pens left to serve
        public byte m_numUnservedStopGoPens;        // Num stop go pens left to serve
        public byte m_gridPosition;         // Grid position the vehicle started the race in
        public byte m_driverStatus;         // Status of driver - 0 = in garage, 1 = flying lap
                                            // 2 = in lap, 3 = out lap, 4 = on track
        public byte m_resultStatus;         // Result status - 0 = invalid, 1 = inactive, 2 = active
                                            // 3 = finished, 4 = did not finish, 5 = disqualified
                                            // 6 = not classified, 7 = retired
        public byte m_pitLaneTimerActive;   // Pit lane timing, 0 = inactive, 1 = active
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_pitLaneTimeInLaneInMS;  // If active, the current time spent in the pit lane in ms
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_pitStopTimerInMS;       // Time of the actual pit stop in ms
        public byte m_pitStopShouldServePen;    // Whether the car should serve a penalty at this stop

        /// <summary>
        /// Four bytes read with BitConverter.ToSingle into a kmph float.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_speedTrapFastestSpeed;  // Fastest speed through speed trap for this car in kmph
        public byte m_speedTrapFastestLap;      // Lap the speed trap was achieved on
    }
    
    /// <summary>
    /// Per-car record inside ParticipantsPacket. Its marshalled size must equal
    /// PacketDataSizeInBytesConstants.ParticipantData (60).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct ParticipantData
    {
        // Whether team is AI controlled (0 = human, 1 = AI)
        public byte m_aiControlled;

        // Driver id - see appendix
        public byte m_driverId;

        // Unique identifier for network games - see appendix
        public byte m_networkId;

        // Team id - see appendix
        public byte m_teamId;

        // Team MyTeam (personal team)
        public byte m_myTeam;

        // Car race number
        public byte m_raceNumber;

        // Nationality of the driver
        public byte m_nationality;

        // Name of participant in UTF-8 format - null terminated
        // Will be truncated with … (U+2026) if too long
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] m_name;

        // The player's UDP setting, 0 = restricted, 1 = public
        public byte m_yourTelemetry;

        // The player's show online names setting, 0 = off, 1 = on
        public byte m_showOnlineNames;

        /// <summary>
        /// Kept as raw bytes so the struct stays at 60 bytes with no padding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_techLevel;

        public byte m_platform;

        /// <summary>
        /// Any value other than 0 counts as AI.
        /// </summary>
        public bool IsHuman() => m_aiControlled == 0;
    }

    /// <summary>
    /// Pack = 1 with only bytes: two bytes, matching OvertakeEventData = 2. Parsed from the start
    /// of the event details.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct OvertakeEventData
    {
        /// <summary>
        /// Indexes into the per-car arrays of a packet, not race numbers. They are turned into race
        /// numbers through RaceNumberFromVehicleIdxQuery.
        /// </summary>
        public byte overtakingVehicleIdx;
        public byte beingOvertakenVehicleIdx;
    }
    
    /// <summary>
    /// Seven single bytes with Pack = 1, matching PenaltyEventData = 7.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct PenaltyEventData
    {
        public byte penaltyType;
        public byte infringementType;
        public byte vehicleIdx; // index of vehicle receiving penalty
        /// <summary>
        /// 255 means no other vehicle. PenaltyJsonAsObject then uses the penalised car's own race
        /// number.
        /// </summary>
        public byte otherVehicleIdx; // index of other vehicle or 255 when unused
        public byte time; // seconds gained/spent or 255 if no time
        public byte lapNum; // lap number infringement occurred on
        public byte placesGained; // num places gained by serving or 255 if unused
    }
    
    /// <summary>
    /// Two bytes, matching SafetyCarEventData = 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct SafetyCarEventData
    {
        public byte safetyCarType;
        public byte eventType;
    }
    
    /// <summary>
    /// Pack = 1 gives exactly 29 bytes: 2+1+1+1+1+1+8+4+4+4+1+1. This matches
    /// PacketDataSizeInBytesConstants.PacketHeader.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct PacketHeader
    {
        public ushort m_packetFormat;            // 2023
        public byte m_gameYear;                 // Game year - last two digits e.g. 24
        public byte m_gameMajorVersion;         // Game major version - "X.00"
        public byte m_gameMinorVersion;         // Game minor version - "1.XX"
        public byte m_packetVersion;            // Version of this packet type, all start from 1
        /// <summary>
        /// Compared against the PacketID enum values.
        /// </summary>
        public byte m_packetId;                   // Identifier for the packet type, see below
        public ulong m_sessionUID;                // Unique identifier for the session
        public float m_sessionTime;               // Session timestamp
        public uint m_frameIdentifier;           // Identifier for the frame the data was retrieved on
        public uint m_overallFrameIdentifier;    // Overall identifier for the frame the data was retrieved
                                                // on, doesn't go back after flashbacks
        public byte m_playerCarIndex;             // Index of player's car in the array
        /// <summary>
        /// The field is unsigned, so a -1 arrives as 255.
        /// </summary>
        public byte m_secondaryPlayerCarIndex;    // Index of secondary player's car in the array (-1
                                                // if no second player)
    }
}
