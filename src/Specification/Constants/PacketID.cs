/*
 * Packet type ids that take implicit values from 0, so Motion is 0 and FinalClassification is 8.
 * Reordering the members changes every later value.
 */
namespace UDPRaceResultScraper.Specification.Constants
{
    internal enum PacketID
    {
        Motion,
        Session,
        LapData,
        Event,
        Participations,
        CarSetups,
        CarTelemetry,
        CarStatus,
        FinalClassification,
        LobbyInfo,
        CarDamage,
        SessionHistory,
        TyreSets,
        MotionEx,
    }
}
