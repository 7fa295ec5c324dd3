/*
 * Pairs a parsed event payload with the highest current lap among all cars when the event arrived.
 */
namespace UDPRaceResultScraper;

internal class EventDataWithLapNumOfP1<T>
{
    public readonly byte lapNumOfP1;
    
    public readonly T eventData;

    public EventDataWithLapNumOfP1(byte lapNumOfP1, T eventData)
    {
        this.lapNumOfP1 = lapNumOfP1;
        this.eventData = eventData;
    }
}
