/*
 * Stores a parsed overtake event together with the current lap each involved car was on when it
 * arrived, as read from the latest lap packets.
 */
using UDPRaceResultScraper.Specification.Packets.PacketData;

namespace UDPRaceResultScraper;

internal class Overtake
{
    public readonly OvertakeEventData eventData;
    
    public readonly byte lapNumOfOvertaking;

    public readonly byte lapNumOfBeingOvertaken;

    public Overtake(OvertakeEventData overtakeEventData, byte lapNumOfOvertaking, byte lapNumOfBeingOvertaken)
    {
        eventData = overtakeEventData;
        this.lapNumOfOvertaking = lapNumOfOvertaking;
        this.lapNumOfBeingOvertaken = lapNumOfBeingOvertaken;
    }
}
