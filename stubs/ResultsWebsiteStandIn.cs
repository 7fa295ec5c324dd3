// Stand-in for the results website's addSession.php: stores each posted results document as the
// next numbered file in a folder and answers with what it read from it.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns;

internal static class ResultsWebsiteStandIn
{
    internal static void Serve(int port, string folder)
    {
        Directory.CreateDirectory(folder);

        using var httpListener = new HttpListener();
        httpListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        httpListener.Start();

        Console.WriteLine("Results website stand-in at http://127.0.0.1:" + port
                          + "/addSession.php, storing in " + Path.GetFullPath(folder));

        while (true)
        {
            var context = httpListener.GetContext();

            var (statusCode, answer) = AnswerRequest(context.Request, folder);

            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url?.AbsolutePath
                              + " -> " + statusCode + " " + answer);

            var answerBytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = statusCode;
            context.Response.OutputStream.Write(answerBytes);
            context.Response.Close();
        }
    }

    private static (int StatusCode, string Answer) AnswerRequest(HttpListenerRequest request, string folder)
    {
        if (request.Url?.AbsolutePath != "/addSession.php" || request.HttpMethod != "POST")
        {
            return (404, "Only POST /addSession.php is served");
        }

        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var body = reader.ReadToEnd();

        JObject session;
        try
        {
            session = JObject.Parse(body);
        }
        catch (JsonReaderException e)
        {
            return (400, "Body is not JSON: " + e.Message);
        }

        var fileName = Path.Combine(folder, (Directory.GetFiles(folder).Length + 1).ToString("D4") + ".json");
        File.WriteAllText(fileName, body);

        return (200, "Session " + session.SelectToken("sessionInfo.SessionID")
                     + " stored as " + Path.GetFileName(fileName) + ": "
                     + CountOf(session, "driverSessionResults") + " drivers, "
                     + CountOf(session, "penalties") + " penalties, "
                     + CountOf(session, "overtakes") + " overtakes, "
                     + CountOf(session, "safetyCars") + " safety cars, "
                     + CountOf(session, "redFlagLapNumbersOfP1") + " red flags");
    }

    private static int CountOf(JObject session, string arrayName)
    {
        return (session[arrayName] as JArray)?.Count ?? 0;
    }
}
