/*
 * Flattens selected fields of a stored session packet into a plain object, which Newtonsoft
 * serializes as the sessionInfo section.
 */
using UDPRaceResultScraper.Specification.Packets;

namespace UDPRaceResultScraper;

internal class SessionJsonAsObject
{
    public sbyte Track { get; private set; }
    public byte Type { get; private set; }
    public byte LapGoal { get; private set; }
    public byte AiDifficulty { get; private set; }
    public uint SessionID { get; private set; }
    public byte NumberOfFullSafetyCars { get; private set; }
    public byte NumberOfVirtualSafetyCars { get; private set; }
    public byte NumberOfRedFlags { get; private set; }
    /// <summary>
    /// SessionID is the session's 4-byte link identifier.
    /// </summary>
    public static SessionJsonAsObject FromStruct(SessionPacket sessionPacket)
    {
        // BitConverter reads the first four bytes of the identifier in the machine's byte order.
        return new SessionJsonAsObject()
        {
            Track = sessionPacket.m_trackId,
            Type = GetSessionType(sessionPacket.m_sessionType),
            LapGoal = sessionPacket.m_totalLaps,
            AiDifficulty = sessionPacket.m_aiDifficulty,
            SessionID = BitConverter.ToUInt32(sessionPacket.m_sessionLinkIdentifier, 0),
            NumberOfFullSafetyCars = sessionPacket.m_numSafetyCarPeriods,
            NumberOfVirtualSafetyCars = sessionPacket.m_numVirtualSafetyCarPeriods,
            NumberOfRedFlags = sessionPacket.m_numRedFlagPeriods
        };
    }
    /// <summary>
    /// Session type values of 10 or more are shifted down by 5, so 12 becomes 7 while 9 stays 9.
    /// </summary>
    private static byte GetSessionType(byte sessionType)
    {
        var s = sessionType;
        if (sessionType >= 10)
        {
            s = (byte)(sessionType - 5);
        }
        return s;
    }
}
