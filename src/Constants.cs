/*
 * Default session upload address and the local UDP port the receiver binds.
 */
namespace UDPRaceResultScraper;

class Constants
{
    internal const string AddSessionEndpoint = "https://results.example/addSession.php";
    internal const int Port = 20777;
}
