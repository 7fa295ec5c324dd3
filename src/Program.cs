/*
 * Runs an endless capture loop that loads the configuration, listens on the UDP port and, for each
 * collected multiplayer session, builds one JSON document. An indented copy is written under
 * Documents/F1Data and the compact form is posted to the upload endpoint. SessionDataCollector
 * gathers the packets into a SessionDataHolder. CreateJToken turns that holder's vehicle-indexed
 * lists into result objects and translates vehicle indices to race numbers for penalties and
 * overtakes. Any exception ends the current receiver and is written to the console and a text
 * file, and then a new receiver is opened on the same port.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UDPRaceResultScraper.ResultDataObjects;
using UDPRaceResultScraper.Specification.Packets.PacketData;

namespace UDPRaceResultScraper;

internal class Program
{
    static void Main(string[] args)
    {
        var config = LoadConfigOrNullCommand.Load();
        
        // Load has already said where config.json was expected, so the program ends there.
        if (config == null)
        {
            return;
        }

        Console.WriteLine("Config:");
        Console.WriteLine(config.ToString());

        // The outer loop restarts the receiver after any failure, so one bad packet or network
        // error does not end the program.
        while (true)
        {
            UdpDataGrammFromLocalReceiver? udpDataGrammFromLocalReceiver = null;

            try
            {
                udpDataGrammFromLocalReceiver = new UdpDataGrammFromLocalReceiver(Constants.Port);

                while (true)
                {
                    // Each call blocks until a session is complete or aborted, and the same socket
                    // is reused for the next session.
                    CollectAndBackupAndSendSessionData(config, udpDataGrammFromLocalReceiver);
                }
            }
            catch (Exception e)
            {
                WriteExceptionToNewTxtUnderDocuments(e);
            }
            finally
            {
                // Closing frees the port before the next iteration binds it again; when the
                // constructor itself threw, there is nothing to close.
                udpDataGrammFromLocalReceiver?.Close();
            }
        }
    }

    internal static void CollectAndBackupAndSendSessionData(Config config, UdpDataGrammFromLocalReceiver udpDataGrammFromLocalReceiver)
    {
        var sessionDataHolder = SessionDataCollector.CollectSessionData(config, udpDataGrammFromLocalReceiver);

        // An aborted session, where the link identifier changed during collection, is dropped
        // without a backup or an upload.
        if (sessionDataHolder.WasSessionAborted())
        {
            Console.WriteLine("Session was aborted");
        }
        else
        {
            var jToken = CreateJToken(config, sessionDataHolder);
            
            // The backup is written before the upload, so the data survives if posting throws.
            BackupJsonToDocumentsSlashF1Data(jToken.ToString(Formatting.Indented));
            
            var statusResponseBody = SendJsonToAddSessionEndpointAndReturnBody(jToken.ToString(Formatting.None));
            
            Console.WriteLine("Result Code of sending: $" + statusResponseBody);
        }
        
        Console.WriteLine();
    }

    internal static JToken CreateJToken(
        Config config,
        SessionDataHolder sessionDataHolder)
    {
        var sessionJsonAsObject = SessionJsonAsObject.FromStruct(sessionDataHolder.SessionPacket.Value);

        var driverSessionResultJsonAsObjects = new List<DriverSessionResultJsonAsObject>();

        var participantsCount = sessionDataHolder.Participants.Count;

        // Maps each vehicle index (its position in the participants list) to a race number, so
        // that penalty and overtake events, which name cars by index, can be reported by race
        // number.
        var raceNumbersByVehicleIdx = new byte[participantsCount];

        // Index i must also exist in FinalClassificationDatas and FinalSpeedTrapDatas; an
        // out-of-range index throws, and Main's catch handles it.
        for (int i = 0; i < participantsCount; i++)
        {
            var participantData = sessionDataHolder.Participants[i];

            raceNumbersByVehicleIdx[i] = participantData.m_raceNumber;

            driverSessionResultJsonAsObjects.Add(DriverSessionResultJsonAsObject.FromStructs(
                config,
                participantData,
                sessionDataHolder.FinalClassificationDatas[i],
                sessionDataHolder.FinalSpeedTrapDatas[i]));
        }

        var penaltyJsonAsObjects
            = CreatePenaltyJsonAsObjects(sessionDataHolder, raceNumbersByVehicleIdx);

        var overtakeJsonAsObjects
            = CreateOvertakeJsonAsObjects(sessionDataHolder, raceNumbersByVehicleIdx);

        var safetyCarJsonAsObjects = CreateSafetyCarJsonAsObjects(sessionDataHolder);

        // The document is assembled from separately serialized pieces and parsed again, so the
        // caller can emit it indented for the backup and compact for the upload.
        return JToken.Parse(
            "{\"sessionInfo\":" + JsonConvert.SerializeObject(sessionJsonAsObject) +
            ",\"driverSessionResults\":" + JsonConvert.SerializeObject(driverSessionResultJsonAsObjects) +
            ",\"penalties\":" + JsonConvert.SerializeObject(penaltyJsonAsObjects) +
            ",\"overtakes\":" + JsonConvert.SerializeObject(overtakeJsonAsObjects) +
            ",\"safetyCars\":" + JsonConvert.SerializeObject(safetyCarJsonAsObjects) +
            ",\"redFlagLapNumbersOfP1\":" + JsonConvert.SerializeObject(sessionDataHolder.LapOfP1OnRedFlags) +
            "}");
    }

    private static List<SafetyCarJsonAsObject> CreateSafetyCarJsonAsObjects(SessionDataHolder sessionDataHolder)
    {
        var safetyCarJsonAsObjects = new List<SafetyCarJsonAsObject>();
        // Each safety car entry carries the leader's lap as it was stamped when the event arrived.
        foreach (var safetyCarEventData in sessionDataHolder.SafetyCarEventDatas)
        {
            safetyCarJsonAsObjects.Add(SafetyCarJsonAsObject.FromStructs(safetyCarEventData));
        }

        return safetyCarJsonAsObjects;
    }

    private static List<OvertakeJsonAsObject> CreateOvertakeJsonAsObjects(SessionDataHolder sessionDataHolder, byte[] raceNumbersByVehicleIdx)
    {
        var overtakeJsonAsObjects = new List<OvertakeJsonAsObject>();
        foreach (var overtake in sessionDataHolder.Overtakes)
        {
            overtakeJsonAsObjects.Add(OvertakeJsonAsObject.FromStructs(raceNumbersByVehicleIdx, overtake));
        }

        return overtakeJsonAsObjects;
    }

    private static List<PenaltyJsonAsObject> CreatePenaltyJsonAsObjects(
        SessionDataHolder sessionDataHolder, byte[] raceNumbersByVehicleIdx)
    {
        var penaltyJsonAsObjects = new List<PenaltyJsonAsObject>();

        foreach (var penaltyEventData in sessionDataHolder.PenaltyEventDatas)
        {
            penaltyJsonAsObjects.Add(PenaltyJsonAsObject.FromStructs(
                raceNumbersByVehicleIdx,
                penaltyEventData));
        }

        return penaltyJsonAsObjects;
    }

    private static void BackupJsonToDocumentsSlashF1Data(string json)
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "F1Data");

        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        // File names have minute resolution, so a second session saved in the same minute replaces
        // the earlier file.
        var fileName = Path.Combine(folder, DateTime.Now.ToString("yyyy_MM_dd HH_mm") + ".json");
        
        File.WriteAllText(fileName, json);
    }

    private static string SendJsonToAddSessionEndpointAndReturnBody(string json)
    {
        using var httpClient = new HttpClient();
            
        var stringContent = new StringContent(json, Encoding.UTF8, "application/json");

        // When the ADD_SESSION_ENDPOINT environment variable is set, it overrides the built-in
        // address.
        var postAsyncTask = httpClient.PostAsync(
            Environment.GetEnvironmentVariable("ADD_SESSION_ENDPOINT") ?? Constants.AddSessionEndpoint,
            stringContent);

        // Blocks until the request completes; network failures surface as an AggregateException,
        // which Main's catch handles.
        postAsyncTask.Wait();

        using var response = postAsyncTask.Result;
            
        var readContentAsStringTask = response.Content.ReadAsStringAsync();
            
        readContentAsStringTask.Wait();

        // The body is returned whatever the HTTP status is, because the status code is not
        // checked.
        return readContentAsStringTask.Result;
    }
    
    internal static void WriteExceptionToNewTxtUnderDocuments(Exception e)
    {
        // Builds the frame line "===== Exception ====="; the exception type follows it directly on
        // the same line.
        var borderLine = new string('=', 5);

        borderLine = borderLine + " Exception " + borderLine;

        var content = borderLine
                      + e.GetType()
                      + "\r\n"
                      + e.Message
                      + "\r\n\r\n"
                      + e.StackTrace
                      + "\r\n\r\nInnerExceptionType: "
                      + e.InnerException?.GetType()
                      + "\r\n"
                      + e.InnerException?.Message
                      + "\r\n\r\n"
                      + e.InnerException?.StackTrace
                      + "\r\n"
                      + borderLine;

        Console.WriteLine(content);

        // Saving is guarded separately because this runs inside Main's catch, and a throw here
        // would escape that catch and end the program.
        try
        {
            // The type's full name goes into the file name, for example "...
            // System.Net.Sockets.SocketException Exception.txt" after the minute-resolution
            // timestamp.
            var fileName = DateTime.Now.ToString("yyyy_MM_dd HH_mm") + " " + e.GetType() + " Exception.txt";
            
            var fileToSave = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                fileName);

            File.WriteAllText(fileToSave, content);
        }
        catch (Exception exception)
        {
            Console.WriteLine("Exception while saving exception:" + exception.Message);
        }
    }
}
