/*
 * Byte sizes of whole packets and of their repeated entries. The entry sizes set the lengths of
 * the marshalled arrays, for example 22 ParticipantData entries of 60 bytes each.
 */
namespace UDPRaceResultScraper.Specification.Constants
{
    internal static class PacketSizeInBytesConstants
    {
        public const int SessionPacket = 753;
        public const int ParticipantsPacket = 1350;
        /// <summary>
        /// 29 header + 1 count + 45 * 22 entries = 1020.
        /// </summary>
        public const int FinalClassificationPacket = 1020;
        public const int LapDataPacket = 1285; // 57 * 22 + 2 + 29
        /// <summary>
        /// 29 header + 4 code bytes + 12 detail bytes = 45, matching EventPacket.
        /// </summary>
        public const int EventPacket = 45;
    }

    internal static class PacketDataSizeInBytesConstants
    {
        /// <summary>
        /// Matches the packed PacketHeader struct: 2+1+1+1+1+1+8+4+4+4+1+1 = 29.
        /// </summary>
        public const byte PacketHeader = 29;
        public const byte ParticipantData = 60;
        public const byte FinalClassificationData = 45;
        public const byte LapData = 57;
        public const byte OvertakeEventData = 2;
        public const byte SafetyCarEventData = 2;
        public const byte PenaltyEventData = 7;
    }
}
