// Stand-in for the racing game: encodes the packets of a race file in the game's UDP packet
// layout, as src/Specification describes it (packet format 2024, little-endian). Only the fields
// that UDPRaceResultScraper reads are settable; every other byte stays 0.
using System.Buffers.Binary;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns;

/// <summary>
/// Turns one packet of a race file, such as {"packet": "Session", "gameMode": 7}, into the
/// datagram the game would send for it.
/// </summary>
public static class GameTelemetryPacketEncoder
{
    private const int PacketHeaderSize = 29;

    public static byte[] Encode(JObject packet)
    {
        var packetName = packet.Value<string>("packet");

        return packetName switch
        {
            "Session" => EncodeSessionPacket(packet),
            "Participants" => EncodeParticipantsPacket(packet),
            "LapData" => EncodeLapDataPacket(packet),
            "Event" => EncodeEventPacket(packet),
            "FinalClassification" => EncodeFinalClassificationPacket(packet),
            _ => throw new ArgumentException("Unknown packet: " + packetName)
        };
    }

    private static byte[] EncodeSessionPacket(JObject packet)
    {
        var bytes = CreatePacketWithHeader(753, 1);

        WriteByte(bytes, 32, packet["totalLaps"]);
        WriteByte(bytes, 35, packet["sessionType"]);
        WriteByte(bytes, 36, packet["trackId"]);
        WriteByte(bytes, 669, packet["aiDifficulty"]);
        BinaryPrimitives.WriteUInt32LittleEndian(
            bytes.AsSpan(678), packet.Value<uint?>("sessionLinkIdentifier") ?? 0);
        WriteByte(bytes, 694, packet["gameMode"]);
        WriteByte(bytes, 705, packet["numSafetyCarPeriods"]);
        WriteByte(bytes, 706, packet["numVirtualSafetyCarPeriods"]);
        WriteByte(bytes, 707, packet["numRedFlagPeriods"]);

        return bytes;
    }

    /// <summary>
    /// 22 records of 60 bytes after the count of active cars.
    /// </summary>
    private static byte[] EncodeParticipantsPacket(JObject packet)
    {
        var bytes = CreatePacketWithHeader(1350, 4);
        var cars = CarsOf(packet);

        bytes[PacketHeaderSize] = (byte) cars.Count;

        for (var vehicleIdx = 0; vehicleIdx < cars.Count; vehicleIdx++)
        {
            var car = cars[vehicleIdx];
            var recordStart = PacketHeaderSize + 1 + 60 * vehicleIdx;

            WriteByte(bytes, recordStart, car["aiControlled"]);
            WriteByte(bytes, recordStart + 3, car["teamId"]);
            WriteByte(bytes, recordStart + 5, car["raceNumber"]);
            WriteByte(bytes, recordStart + 6, car["nationality"]);

            // The name field holds 48 bytes of null-terminated UTF-8.
            var nameBytes = Encoding.UTF8.GetBytes(car.Value<string>("name") ?? "");
            Array.Copy(nameBytes, 0, bytes, recordStart + 7, Math.Min(nameBytes.Length, 47));
        }

        return bytes;
    }

    /// <summary>
    /// 22 records of 57 bytes, then the two time trial car indices.
    /// </summary>
    private static byte[] EncodeLapDataPacket(JObject packet)
    {
        var bytes = CreatePacketWithHeader(1285, 2);
        var cars = CarsOf(packet);

        for (var vehicleIdx = 0; vehicleIdx < cars.Count; vehicleIdx++)
        {
            var car = cars[vehicleIdx];
            var recordStart = PacketHeaderSize + 57 * vehicleIdx;

            WriteByte(bytes, recordStart + 33, car["currentLapNum"]);
            BinaryPrimitives.WriteSingleLittleEndian(
                bytes.AsSpan(recordStart + 52), car.Value<float?>("speedTrapFastestSpeed") ?? 0);
            WriteByte(bytes, recordStart + 56, car["speedTrapFastestLap"]);
        }

        return bytes;
    }

    /// <summary>
    /// The four ASCII characters of the code, then up to 12 bytes of event details.
    /// </summary>
    private static byte[] EncodeEventPacket(JObject packet)
    {
        var bytes = CreatePacketWithHeader(45, 3);

        Encoding.ASCII.GetBytes(packet.Value<string>("code") ?? "").AsSpan(0, 4)
            .CopyTo(bytes.AsSpan(PacketHeaderSize));

        var details = packet["details"]?.Values<byte>().ToArray() ?? [];
        details.CopyTo(bytes, PacketHeaderSize + 4);

        return bytes;
    }

    /// <summary>
    /// 22 records of 45 bytes after the count of cars.
    /// </summary>
    private static byte[] EncodeFinalClassificationPacket(JObject packet)
    {
        var bytes = CreatePacketWithHeader(1020, 8);
        var cars = CarsOf(packet);

        bytes[PacketHeaderSize] = (byte) cars.Count;

        for (var vehicleIdx = 0; vehicleIdx < cars.Count; vehicleIdx++)
        {
            var car = cars[vehicleIdx];
            var recordStart = PacketHeaderSize + 1 + 45 * vehicleIdx;

            WriteByte(bytes, recordStart, car["position"]);
            WriteByte(bytes, recordStart + 1, car["numLaps"]);
            WriteByte(bytes, recordStart + 2, car["gridPosition"]);
            WriteByte(bytes, recordStart + 3, car["points"]);
            WriteByte(bytes, recordStart + 5, car["resultStatus"]);
            BinaryPrimitives.WriteUInt32LittleEndian(
                bytes.AsSpan(recordStart + 6), car.Value<uint?>("bestLapTimeInMS") ?? 0);
            BinaryPrimitives.WriteDoubleLittleEndian(
                bytes.AsSpan(recordStart + 10), car.Value<double?>("totalRaceTime") ?? 0);
            WriteByte(bytes, recordStart + 20, car["numTyreStints"]);

            // Each stint list has 8 slots.
            (car["tyreStintsVisual"]?.Values<byte>().ToArray() ?? []).CopyTo(bytes, recordStart + 29);
            (car["tyreStintsEndLaps"]?.Values<byte>().ToArray() ?? []).CopyTo(bytes, recordStart + 37);
        }

        return bytes;
    }

    /// <summary>
    /// The 29-byte header: packet format 2024, game year 24, packet version 1 and the packet id;
    /// no secondary player (255).
    /// </summary>
    private static byte[] CreatePacketWithHeader(int packetSize, byte packetId)
    {
        var bytes = new byte[packetSize];

        BinaryPrimitives.WriteUInt16LittleEndian(bytes, 2024);
        bytes[2] = 24;
        bytes[5] = 1;
        bytes[6] = packetId;
        bytes[28] = 255;

        return bytes;
    }

    private static JArray CarsOf(JObject packet)
    {
        return packet["cars"] as JArray ?? [];
    }

    /// <summary>
    /// Writes a byte field; a negative value such as trackId -1 is stored as its two's complement.
    /// </summary>
    private static void WriteByte(byte[] bytes, int offset, JToken? value)
    {
        bytes[offset] = (byte) (value?.Value<int>() ?? 0);
    }
}
