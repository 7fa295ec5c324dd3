// Stand-ins for the racing game and the results website, which these machines lack.
namespace StandIns;

internal class Program
{
    /// <summary>
    /// game RACEFILE [PORT] sends a race file's packets; results-server [PORT] [FOLDER] takes the
    /// posted results documents.
    /// </summary>
    static int Main(string[] args)
    {
        switch (args.FirstOrDefault())
        {
            case "game" when args.Length >= 2:
                GameStandIn.SendRaceFile(args[1], args.Length > 2 ? int.Parse(args[2]) : 20777);
                return 0;
            case "results-server":
                ResultsWebsiteStandIn.Serve(
                    args.Length > 1 ? int.Parse(args[1]) : 8080,
                    args.Length > 2 ? args[2] : "received");
                return 0;
            default:
                Console.WriteLine("Usage: game RACEFILE [PORT] | results-server [PORT] [FOLDER]");
                return 1;
        }
    }
}
