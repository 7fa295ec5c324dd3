// Stand-in for the racing game: sends the packets of a race file as UDP datagrams to the
// program, the way the game sends its telemetry.
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace StandIns;

internal static class GameStandIn
{
    private const int PauseBetweenPacketsInMilliseconds = 20;

    internal static void SendRaceFile(string raceFilePath, int port)
    {
        var packets = JArray.Parse(File.ReadAllText(raceFilePath));

        using var udpClient = new UdpClient();

        foreach (var packet in packets.Cast<JObject>())
        {
            var datagram = GameTelemetryPacketEncoder.Encode(packet);

            udpClient.Send(datagram, datagram.Length, "127.0.0.1", port);

            Console.WriteLine("Sent " + packet.Value<string>("packet") + " packet ("
                              + datagram.Length + " bytes) to 127.0.0.1:" + port);

            Thread.Sleep(PauseBetweenPacketsInMilliseconds);
        }
    }
}
