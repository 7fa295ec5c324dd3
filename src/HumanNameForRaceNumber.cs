/*
 * Immutable pair of a race number and a driver name, set once through the constructor.
 */
namespace UDPRaceResultScraper;

internal class HumanNameForRaceNumber
{
    public byte RaceNumber { get; }
    public string Name { get; }

    public HumanNameForRaceNumber(byte raceNumber, string name)
    {
        RaceNumber = raceNumber;
        Name = name;
    }
}
