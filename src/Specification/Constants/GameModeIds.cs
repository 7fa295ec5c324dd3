/*
 * A named game mode id, one possible value of SessionPacket's m_gameMode byte.
 */
namespace UDPRaceResultScraper.Specification.Constants
{
    internal class GameModeIds
    {
        internal const byte OnlineCustom = 7;
    }
}
