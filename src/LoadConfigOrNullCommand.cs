/*
 * Reads config.json from the application's base directory and deserializes it into a Config. When
 * the file is absent, it prints the expected path and returns null.
 */
using Newtonsoft.Json;

namespace UDPRaceResultScraper;

internal class LoadConfigOrNullCommand
{
    internal static Config? Load()
    {
        var configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        if (File.Exists(configPath))
        {
            var jsonString = File.ReadAllText(configPath);
            
            return JsonConvert.DeserializeObject<Config>(jsonString);
        }
        else
        {
            Console.WriteLine("config.json not found next to exe. Expected at:" + configPath);
        }

        return null;
    }
}
