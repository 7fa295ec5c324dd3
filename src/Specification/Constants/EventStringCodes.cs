/*
 * Four-letter codes naming event kinds, the same length as the 4-byte m_eventStringCode field of
 * EventPacket.
 */
namespace UDPRaceResultScraper.Specification.Constants
{
    public class EventStringCodes
    {

        public const string PenaltyIssued = "PENA";
        public const string Overtake = "OVTK";
        public const string SafetyCar = "SCAR";
        public const string RedFlag = "RDFL";
    }
}
