/*
 * Reads datagrams from the receiver until one online-custom session is complete, dispatching each
 * one on the packet ID in its header. Session packets are always inspected and only an
 * online-custom one is stored; every other packet type is ignored until such a session has been
 * stored. Participants and final classification come from their first packets, while lap packets
 * keep updating the per-vehicle lap and speed-trap arrays that event handling reads to stamp laps.
 * Each session gets a new instance, so all of this state starts fresh.
 */
using System.Linq;
using System.Text;
using MoreLinq;
using UDPRaceResultScraper.Parsing;
using UDPRaceResultScraper.Specification.Constants;
using UDPRaceResultScraper.Specification.Packets;
using UDPRaceResultScraper.Specification.Packets.PacketData;

namespace UDPRaceResultScraper;

internal class SessionDataCollector
{
    private readonly OneTimeLogger FirstPacketLogger;
    private readonly OneTimeLogger MultiplayerSessionDetectedLogger;
    private readonly UdpDataGrammFromLocalReceiver udpDataGrammFromLocalReceiver;
    private SessionDataHolder SessionDataHolder;
    private Config config;
    /// <summary>
    /// Indexed by vehicle slot, which is the record's position in lap packets; a slot that no lap
    /// packet has written stays 0.
    /// </summary>
    private byte[] lastLapNumByVehicleIdx = new byte[22];
    /// <summary>
    /// This same array instance is handed to the holder on final classification, so it holds
    /// whatever lap packets have written up to then.
    /// </summary>
    private SpeedTrapData[] SpeedTrapDatas = new SpeedTrapData[22];

    private SessionDataCollector(
        Config config,
        UdpDataGrammFromLocalReceiver udpDataGrammFromLocalReceiver)
    {
        SessionDataHolder = new SessionDataHolder();
        FirstPacketLogger = new OneTimeLogger();
        MultiplayerSessionDetectedLogger = new OneTimeLogger();
        this.config = config;
        this.udpDataGrammFromLocalReceiver = udpDataGrammFromLocalReceiver;
    }

    internal static SessionDataHolder CollectSessionData(
        Config config,
        UdpDataGrammFromLocalReceiver udpDataGrammFromLocalReceiver)
    {
        // A fresh collector per call gives each session its own holder, lap arrays and one-time
        // loggers.
        return new SessionDataCollector(config, udpDataGrammFromLocalReceiver).CollectSessionData();
    }

    private SessionDataHolder CollectSessionData()
    {
        // Receive runs before the completeness check, so once the data is complete the loop still
        // waits for one more datagram and then discards it.
        while (udpDataGrammFromLocalReceiver.WaitForNextDataGrammAndCheckThatNotNull()
            && !SessionDataHolder.HasCompleteData())
        {
            FirstPacketLogger.LogIfFirstCall("First Packet received");

            var bytes = udpDataGrammFromLocalReceiver.GetLastUdpDataGrammDataBytes();

            ProcessBytes(bytes);
        }

        return SessionDataHolder;
    }

    private void ProcessBytes(byte[] bytes)
    {
        var packetId = ParsePacketId(bytes);

        // Session packets are handled even after a session is stored, so a changed link identifier
        // can mark the collection aborted.
        if (packetId == PacketID.Session)
        {
            SetSessionPacketIfMultiplayer(bytes);

            return;
        }

        // Until an online-custom session packet is stored, participant, lap, event and
        // classification packets are dropped.
        if (SessionDataHolder.SessionPacket.HasValue)
        {
            ProcessPacketOfMultiplayerSession(packetId, bytes);
        }
    }

    private static PacketID ParsePacketId(byte[] data)
    {
        // Only the header is parsed at this point, to read the packet ID; the payload is parsed
        // later according to its type.
        var header = ByteToStructParser.Parse<PacketHeader>(data, PacketDataSizeInBytesConstants.PacketHeader);
        return (PacketID) header.m_packetId;
    }

    private void SetSessionPacketIfMultiplayer(byte[] bytes)
    {
        var sessionPacket =
            ByteToStructParser.Parse<SessionPacket>(bytes, PacketSizeInBytesConstants.SessionPacket);

        // Other game modes are ignored entirely, so they neither start a collection nor abort one.
        if (sessionPacket.m_gameMode == GameModeIds.OnlineCustom)
        {
            // The setter compares the link identifier with any stored packet and flags the session
            // aborted when they differ.
            SessionDataHolder.SessionPacket = sessionPacket;
            
            MultiplayerSessionDetectedLogger.LogIfFirstCall("Collect started for Multiplayer Session");
        }
    }

    private void ProcessPacketOfMultiplayerSession(
        PacketID packetId, byte[] bytes)
    {
        switch (packetId)
        {
            case PacketID.Participations:
                SetParticipationsOrOverwriteIfHumanHasATakenRaceNumber(bytes);
                break;
            case PacketID.FinalClassification:
                ProcessFinalClassificationPacket(bytes);
                break;
            case PacketID.Event:
                ProcessEventPacket(bytes);
                break;
            case PacketID.LapData:
                ProcessLapPacket(bytes);
                break;
        }
    }

    private void SetParticipationsOrOverwriteIfHumanHasATakenRaceNumber(byte[] bytes)
    {
        // The first participants packet is kept and checked: humans whose race number is not
        // configured, and a count other than 20, are only reported, never rejected.
        if (SessionDataHolder.Participants == null)
        {
            SessionDataHolder.Participants = ParseParticipants(bytes);

            var configViolatingParticipants = SessionDataHolder.Participants
                .Where(IsHumanButNotConfigured);
            
            if (configViolatingParticipants.Any())
            {
                foreach (var configViolatingParticipant in configViolatingParticipants)
                {
                    Console.WriteLine("Participants seem invalid because Human has Race Number "
                                      + configViolatingParticipant.m_raceNumber
                                      + " which is not configured. Config:"
                                      + config.ToString());
                }
            }
            if (SessionDataHolder.Participants.Count != 20)
            {
                Console.WriteLine("Participants seem invalid because instead of 20 there are "
                                  + SessionDataHolder.Participants.Count);
            }
        }
        else if (SessionDataHolder.Participants.Count != 20)
        {
            // While fewer than 20 cars are stored, a later packet replaces the list only if it has
            // more cars. For example, 18 stored and 20 received causes a replace; once 20 are
            // stored, no further packets are parsed.
            var participants = ParseParticipants(bytes);

            if (participants.Count > SessionDataHolder.Participants.Count)
            {
                Console.WriteLine("Participants overwritten because of increase from "
                                  + SessionDataHolder.Participants.Count + " to " + participants.Count);
                
                SessionDataHolder.Participants = participants;
            }
        }
    }

    /// <summary>
    /// A human counts as configured when any config pair has the same race number; names are not
    /// compared.
    /// </summary>
    private bool IsHumanButNotConfigured(ParticipantData participant)
    {
        return participant.IsHuman() 
               && !config.HumanNameRaceNumberPairs.Any(p => p.RaceNumber == participant.m_raceNumber);
    }

    private List<ParticipantData> ParseParticipants(byte[] bytes)
    {
        var participantPacket =
            ByteToStructParser.Parse<ParticipantsPacket>(bytes, PacketSizeInBytesConstants.ParticipantsPacket);

        // The raw participant bytes are cut into fixed-size records and only the first
        // m_numActiveCars of them are parsed, so inactive trailing slots are skipped.
        return participantPacket.m_participants
            .Batch(PacketDataSizeInBytesConstants.ParticipantData)
            .Take(participantPacket.m_numActiveCars)
            .Select(b => ByteToStructParser.Parse<ParticipantData>(b.ToArray(), PacketDataSizeInBytesConstants.ParticipantData))
            .ToList();
    }

    private void ProcessFinalClassificationPacket(byte[] bytes)
    {
        // Only the first final classification packet is used; later ones are ignored.
        if (SessionDataHolder.FinalClassificationDatas == null)
        {
            var finalClassificationPacket =
                ByteToStructParser.Parse<FinalClassificationPacket>(bytes, PacketSizeInBytesConstants.FinalClassificationPacket);

            // Records are kept by position and limited to m_numCars; CreateJToken reads them at
            // the same index as each participant.
            SessionDataHolder.FinalClassificationDatas = finalClassificationPacket.m_classificationData
                .Batch(PacketDataSizeInBytesConstants.FinalClassificationData)
                .Take(finalClassificationPacket.m_numCars)
                .Select(b => ByteToStructParser.Parse<FinalClassificationData>(b.ToArray(), PacketDataSizeInBytesConstants.FinalClassificationData))
                .ToList();

            // Setting this together with the classification completes the data HasCompleteData
            // waits for, provided the session and participants are already stored.
            SessionDataHolder.FinalSpeedTrapDatas = SpeedTrapDatas;
        }
    }

    private void ProcessLapPacket(byte[] bytes)
    {
        var lapDataPacket = ByteToStructParser.Parse<LapDataPacket>(bytes, PacketSizeInBytesConstants.LapDataPacket);

        var vehicleIdx = (byte) 0;

        // Every record in the packet is parsed with no active-car limit, and each slot is
        // overwritten with the latest lap and speed-trap values.
        foreach (var lapData in lapDataPacket.m_lapData
                     .Batch(PacketDataSizeInBytesConstants.LapData)
                     .Select(b => ByteToStructParser.Parse<LapData>(b.ToArray(), PacketDataSizeInBytesConstants.LapData)))
        {
            lastLapNumByVehicleIdx[vehicleIdx]
                = lapData.m_currentLapNum;

            SpeedTrapDatas[vehicleIdx]
                = new SpeedTrapData(
                    lapData.m_speedTrapFastestSpeed,
                    lapData.m_speedTrapFastestLap);

            vehicleIdx++;
        }
    }

    private void ProcessEventPacket(byte[] bytes)
    {
        var eventPacket = ByteToStructParser.Parse<EventPacket>(bytes, PacketSizeInBytesConstants.EventPacket);

        // The event code bytes are decoded as UTF-8 and matched against the known codes; any other
        // event is ignored.
        switch (Encoding.UTF8.GetString(eventPacket.m_eventStringCode))
        {
            case EventStringCodes.Overtake:
                
                var overtakeEventData = ByteToStructParser.Parse<OvertakeEventData>(
                    eventPacket.m_eventDetails, PacketDataSizeInBytesConstants.OvertakeEventData);
                    
                // Both cars' laps come from the latest lap packet seen; for example, an overtake
                // that arrives before any lap packet records lap 0 for both cars.
                SessionDataHolder.Overtakes.Add(new Overtake(
                    overtakeEventData,
                    LastLapNumOf(overtakeEventData.overtakingVehicleIdx),
                    LastLapNumOf(overtakeEventData.beingOvertakenVehicleIdx)));
                break;
            
            case EventStringCodes.PenaltyIssued:
                // Penalties are stored raw; the race-number map is supplied only when the JSON is
                // built.
                SessionDataHolder.PenaltyEventDatas.Add(ByteToStructParser.Parse<PenaltyEventData>(
                    eventPacket.m_eventDetails, PacketDataSizeInBytesConstants.PenaltyEventData));
                break;

            case EventStringCodes.SafetyCar:

                // The highest current lap across all slots stands for the leader's lap; for
                // example, laps 7, 8 and 8 give 8.
                SessionDataHolder.SafetyCarEventDatas.Add(
                    new EventDataWithLapNumOfP1<SafetyCarEventData>(
                        lastLapNumByVehicleIdx.Max(),
                        ByteToStructParser.Parse<SafetyCarEventData>(
                            eventPacket.m_eventDetails, PacketDataSizeInBytesConstants.SafetyCarEventData)));
                break;
            
            case EventStringCodes.RedFlag:
                // Each red flag adds one entry, so repeated flags in a session give several laps.
                SessionDataHolder.LapOfP1OnRedFlags.Add(lastLapNumByVehicleIdx.Max());
                break;
        }
    }

    private byte LastLapNumOf(int vehicleIdx)
    {
        // Indices outside the 22 slots return lap 0 instead of throwing.
        return vehicleIdx >= 0 && vehicleIdx < lastLapNumByVehicleIdx.Length
            ? lastLapNumByVehicleIdx[vehicleIdx]
            : (byte) 0;
    }
}
