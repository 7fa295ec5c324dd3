/*
 * Accumulates one session's data: the stored session packet, participants, final classification,
 * speed traps and event lists. Setting the session packet to one whose link identifier differs
 * from the stored one marks the session aborted. From then on HasCompleteData reports true so
 * collection stops, and the flag is never cleared for this holder.
 */
using UDPRaceResultScraper.Specification.Packets;
using UDPRaceResultScraper.Specification.Packets.PacketData;

namespace UDPRaceResultScraper;

internal class SessionDataHolder
{
    internal List<FinalClassificationData> FinalClassificationDatas;
    internal List<ParticipantData> Participants;
    internal SpeedTrapData[] FinalSpeedTrapDatas;

    private SessionPacket? sessionPacket;

    internal SessionPacket? SessionPacket
    {
        get => sessionPacket;
        set
        {
            // The link identifiers are compared byte by byte; the first assignment, or an
            // assignment of null, never flags an abort.
            if (SessionPacket.HasValue && value.HasValue 
                && AreSessionIdsDifferent(SessionPacket.Value, value.Value))
            {
                wasSessionAborted = true;
            }
            sessionPacket = value;
        }
    }
    
    internal List<Overtake> Overtakes = new List<Overtake>();
    internal List<PenaltyEventData> PenaltyEventDatas = new List<PenaltyEventData>();
    internal List<EventDataWithLapNumOfP1<SafetyCarEventData>> SafetyCarEventDatas = new List<EventDataWithLapNumOfP1<SafetyCarEventData>>();
    internal List<int> LapOfP1OnRedFlags = new List<int>();

    internal bool HasCompleteData()
    {
        if (WasSessionAborted())
        {
            return true;
        }
        // Final speed traps and classification are set together, so both of these checks pass at
        // the same moment.
        return SessionPacket.HasValue && Participants != null &&
               FinalSpeedTrapDatas != null && FinalClassificationDatas != null;
    }

    private bool wasSessionAborted = false;
    
    internal bool WasSessionAborted()
    {
        return wasSessionAborted;
    }

    private bool AreSessionIdsDifferent(SessionPacket a, SessionPacket b)
    {
        return !a.m_sessionLinkIdentifier.SequenceEqual(b.m_sessionLinkIdentifier);
    }
}

internal class SpeedTrapData
{
    public readonly byte[] SpeedTrapFastestSpeedKmph;
    public readonly byte SpeedTrapFastestLapNum;

    public SpeedTrapData(byte[] SpeedTrapFastestSpeedKmph, byte SpeedTrapFastestLapNum)
    {
        this.SpeedTrapFastestSpeedKmph = SpeedTrapFastestSpeedKmph;
        this.SpeedTrapFastestLapNum = SpeedTrapFastestLapNum;
    }
}
