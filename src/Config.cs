/*
 * Bound from config.json, it lists the human drivers' race numbers and names and prints them as a
 * tab-separated table for the console.
 */
namespace UDPRaceResultScraper;

public class Config
{
    public List<HumanNameRaceNumberPair> HumanNameRaceNumberPairs { get; set; }

    public override string ToString()
    {
        return "Name\tRaceNumber\n"
               + string.Join("\n", HumanNameRaceNumberPairs
                   .Select(p => p.Name + "\t" + p.RaceNumber));
    }

    public class HumanNameRaceNumberPair
    {
        public byte RaceNumber { get; set; }
        public string Name { get; set; }
    }
}
