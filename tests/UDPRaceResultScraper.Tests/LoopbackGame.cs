using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using StandIns;

namespace UDPRaceResultScraper.Tests;

/// <summary>
/// Plays the game's part over loopback: a real UdpDataGrammFromLocalReceiver on a free port gets
/// the datagrams that the game stand-in's encoder makes.
/// </summary>
internal sealed class LoopbackGame : IDisposable
{
    private readonly int port;

    internal UdpDataGrammFromLocalReceiver Receiver { get; }

    internal LoopbackGame()
    {
        using (var portProbe = new UdpClient(0))
        {
            port = ((IPEndPoint) portProbe.Client.LocalEndPoint!).Port;
        }

        Receiver = new UdpDataGrammFromLocalReceiver(port);
    }

    internal static List<JObject> LoadRaceFile(string raceFileName)
    {
        var raceFilePath = Path.Combine(AppContext.BaseDirectory, "races", raceFileName);

        return JArray.Parse(File.ReadAllText(raceFilePath)).Cast<JObject>().ToList();
    }

    internal void Send(IEnumerable<JObject> packets)
    {
        foreach (var packet in packets)
        {
            SendDatagram(GameTelemetryPacketEncoder.Encode(packet));
        }
    }

    internal void SendDatagram(byte[] datagram)
    {
        using var udpClient = new UdpClient();

        udpClient.Send(datagram, datagram.Length, "127.0.0.1", port);
    }

    internal SessionDataHolder CollectSessionData(Config config)
    {
        return RunWithinTenSeconds(() => SessionDataCollector.CollectSessionData(config, Receiver));
    }

    internal void CollectAndBackupAndSendSessionData(Config config)
    {
        RunWithinTenSeconds(() =>
        {
            Program.CollectAndBackupAndSendSessionData(config, Receiver);
            return 0;
        });
    }

    /// <summary>
    /// The receiver blocks until a datagram comes, so a missing packet fails the test instead of
    /// hanging it.
    /// </summary>
    private static T RunWithinTenSeconds<T>(Func<T> run)
    {
        var task = Task.Run(run);

        Assert.True(Task.WaitAny(task, Task.Delay(TimeSpan.FromSeconds(10))) == 0, "Timed out waiting for the session");

        return task.GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        Receiver.Close();
    }
}
