/*
 * Expects the config.json beside the test binaries to load and print its pairs as a tab-separated
 * table, one pair per line.
 */
namespace UDPRaceResultScraper.Tests;

public class StartTests
{
    [Fact]
    public void ConfigJsonBesideTheExecutableLoadsAndPrintsItsNameRaceNumberTable()
    {
        var config = LoadConfigOrNullCommand.Load();

        Assert.NotNull(config);
        Assert.Equal(
            "Name\tRaceNumber\nAlex Host\t7\nSam Guest\t42\nRobin Reserve\t99",
            config.ToString());
    }
}
