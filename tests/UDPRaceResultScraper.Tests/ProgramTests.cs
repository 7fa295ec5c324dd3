/*
 * Tests Program's steps after collection against a real receiver that LoopbackGame feeds over
 * loopback. Each test first changes process-wide state. TemporaryHomeWithDocuments points HOME at
 * a temporary Documents folder for backups and exception files. ADD_SESSION_ENDPOINT aims the
 * upload at a local HttpListener, or at a port where nothing listens. Console output and input are
 * swapped to capture prints and supply a typed name.
 */
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace UDPRaceResultScraper.Tests;

/// <summary>
/// Program's steps after the collection: the results document, its backup and upload, and the
/// exception file.
/// </summary>
public class ProgramTests
{
    [Fact]
    public async Task FinishedSessionIsBackedUpUnderDocumentsAndPostedAndTheReplyIsPrinted()
    {
        using var temporaryHome = new TemporaryHomeWithDocuments();
        using var game = new LoopbackGame();
        using var httpListener = new HttpListener();
        var endpoint = "http://127.0.0.1:" + FreeTcpPort() + "/addSession.php";
        httpListener.Prefixes.Add(endpoint.Replace("addSession.php", ""));
        httpListener.Start();
        // Answers only the first request and is awaited after the collection, so its result is the
        // body Program posted.
        var receivedBodyTask = AnswerOnePost(httpListener, "stored by the test listener");
        Environment.SetEnvironmentVariable("ADD_SESSION_ENDPOINT", endpoint);
        var output = new StringWriter();
        Console.SetOut(output);
        var config = new Config
        {
            HumanNameRaceNumberPairs =
            [
                new Config.HumanNameRaceNumberPair { RaceNumber = 7, Name = "Alex Host" },
                new Config.HumanNameRaceNumberPair { RaceNumber = 30, Name = "Kim Rookie" }
            ]
        };
        // The whole race is sent before collecting, relying on the receiver created in
        // LoopbackGame's constructor to hold the datagrams until they are read.
        game.Send(LoopbackGame.LoadRaceFile("online-race.json"));

        game.CollectAndBackupAndSendSessionData(config);

        var backupFile = Assert.Single(Directory.GetFiles(Path.Combine(temporaryHome.DocumentsFolder, "F1Data")));
        var document = JObject.Parse(File.ReadAllText(backupFile));
        // The backup and the posted body must hold the same JSON, compared by value rather than as
        // text.
        Assert.True(JToken.DeepEquals(document, JObject.Parse(await receivedBodyTask)));
        Assert.Equal(10, (int) document["sessionInfo"]!["Type"]!);
        Assert.Equal(305419896L, (long) document["sessionInfo"]!["SessionID"]!);
        var drivers = (JArray) document["driverSessionResults"]!;
        // Race numbers 7 and 30 take their names from the config pairs above; the third name is
        // expected from the race file.
        Assert.Equal(["Alex Host", "Kim Rookie", "Marta Vega"], drivers.Take(3).Select(d => (string) d["Name"]!));
        Assert.Equal([10, 22, 3], drivers.Take(3).Select(d => (int) d["Nationality"]!));
        // The race's one overtake has vehicle index 2 passing index 0 (see
        // SessionCollectionTests), which the document turns into race numbers 44 and 7.
        Assert.Equal(44, (int) document["overtakes"]![0]!["OvertakingVehicleRaceNumber"]!);
        Assert.Equal(7, (int) document["overtakes"]![0]!["BeingOvertakenVehicleRaceNumber"]!);
        // The penalty's vehicle index 3 maps to race number 16.
        Assert.Equal(16, (int) document["penalties"]![0]!["RaceNumber"]!);
        Assert.Contains("Result Code of sending: $stored by the test listener", output.ToString());
    }

    [Fact]
    public void AbortedSessionIsNeitherBackedUpNorPosted()
    {
        using var temporaryHome = new TemporaryHomeWithDocuments();
        using var game = new LoopbackGame();
        // Nothing listens there, so a post would throw.
        Environment.SetEnvironmentVariable("ADD_SESSION_ENDPOINT", "http://127.0.0.1:" + FreeTcpPort() + "/addSession.php");
        var output = new StringWriter();
        Console.SetOut(output);
        game.Send(LoopbackGame.LoadRaceFile("aborted-race.json"));

        // The config comes from config.json beside the test binaries; the session is expected to
        // be reported as aborted before any backup or upload.
        game.CollectAndBackupAndSendSessionData(LoadConfigOrNullCommand.Load()!);

        Assert.Contains("Session was aborted", output.ToString());
        Assert.False(Directory.Exists(Path.Combine(temporaryHome.DocumentsFolder, "F1Data")));
    }

    [Fact]
    public void HumanWhoseRaceNumberIsNotInConfigIsNamedFromTheConsoleInput()
    {
        using var game = new LoopbackGame();
        var output = new StringWriter();
        Console.SetOut(output);
        // One line is queued as the typed name. config.json maps only 7, 42 and 99, so race number
        // 30, which is vehicle 1 in online-race.json, has to be named from the console.
        Console.SetIn(new StringReader("Kim Rookie\n"));
        var config = LoadConfigOrNullCommand.Load()!;
        game.Send(LoopbackGame.LoadRaceFile("online-race.json"));

        var document = Program.CreateJToken(config, game.CollectSessionData(config));

        Assert.Contains("Enter Name:", output.ToString());
        Assert.Equal("Kim Rookie", (string) document["driverSessionResults"]![1]!["Name"]!);
    }

    [Fact]
    public void ErrorWhileCollectingIsWrittenToAnExceptionFileUnderDocuments()
    {
        using var temporaryHome = new TemporaryHomeWithDocuments();
        using var game = new LoopbackGame();
        // Ten zero bytes are fewer than the 29-byte header the encoder writes, so reading the
        // packet is expected to throw ArgumentOutOfRangeException.
        game.SendDatagram(new byte[10]);

        var exception = Assert.Throws<ArgumentOutOfRangeException>(() => game.CollectSessionData(LoadConfigOrNullCommand.Load()!));
        Program.WriteExceptionToNewTxtUnderDocuments(exception);

        var exceptionFile = Assert.Single(Directory.GetFiles(temporaryHome.DocumentsFolder, "* Exception.txt"));
        Assert.Contains(exception.Message, File.ReadAllText(exceptionFile));
    }

    private static int FreeTcpPort()
    {
        var tcpListener = new TcpListener(IPAddress.Loopback, 0);
        tcpListener.Start();
        var port = ((IPEndPoint) tcpListener.LocalEndpoint).Port;
        tcpListener.Stop();
        return port;
    }

    private static async Task<string> AnswerOnePost(HttpListener httpListener, string answer)
    {
        var context = await httpListener.GetContextAsync();
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        var answerBytes = System.Text.Encoding.UTF8.GetBytes(answer);
        await context.Response.OutputStream.WriteAsync(answerBytes);
        context.Response.Close();
        return body;
    }
}
