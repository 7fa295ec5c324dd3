/*
 * Calls the result translators directly with hand-built structs, with no network involved; the
 * shared array maps vehicle indices 0, 1 and 2 to race numbers 7, 30 and 44.
 */
using UDPRaceResultScraper.ResultDataObjects;
using UDPRaceResultScraper.Specification.Packets.PacketData;

namespace UDPRaceResultScraper.Tests;

/// <summary>
/// The rules by which the results document translates vehicle indices and tyre stints.
/// </summary>
public class ResultRulesTests
{
    private static readonly byte[] RaceNumbersByVehicleIdx = [7, 30, 44];

    [Fact]
    public void VehicleIndexGivesItsRaceNumberAndAnIndexPastTheListGives255MinusIt()
    {
        Assert.Equal(44, RaceNumberFromVehicleIdxQuery.Fetch(2, RaceNumbersByVehicleIdx, "Test", "Test"));
        // Index 21 lies past the three entries, so the expected value is 255 minus 21, which is
        // 234.
        Assert.Equal(234, RaceNumberFromVehicleIdxQuery.Fetch(21, RaceNumbersByVehicleIdx, "Test", "Test"));
    }

    [Fact]
    public void PenaltyWhoseOtherVehicleIs255GetsItsOwnRaceNumberAsOtherRaceNumber()
    {
        // Vehicle 1 is race number 30. With 255 as the other vehicle, that number fills both
        // fields, while other vehicle 2 gives 44.
        var penaltyWithoutOtherVehicle = PenaltyJsonAsObject.FromStructs(
            RaceNumbersByVehicleIdx, new PenaltyEventData { vehicleIdx = 1, otherVehicleIdx = 255 });
        var penaltyWithOtherVehicle = PenaltyJsonAsObject.FromStructs(
            RaceNumbersByVehicleIdx, new PenaltyEventData { vehicleIdx = 1, otherVehicleIdx = 2 });

        Assert.Equal((30, 30), (penaltyWithoutOtherVehicle.RaceNumber, penaltyWithoutOtherVehicle.OtherRaceNumber));
        Assert.Equal((30, 44), (penaltyWithOtherVehicle.RaceNumber, penaltyWithOtherVehicle.OtherRaceNumber));
    }

    [Fact]
    public void TyreStintsDropZeroCompoundsAndCutEndLapsAtTheFirst255ThenAppendOne255()
    {
        var finalClassification = new FinalClassificationData
        {
            m_bestLapTimeInMS = new byte[4],
            m_totalRaceTime = new byte[8],
            m_tyreStintsVisual = [16, 0, 17, 0, 0, 0, 0, 0],
            m_tyreStintsEndLaps = [5, 9, 255, 12, 0, 0, 0, 0]
        };

        var driverResult = DriverSessionResultJsonAsObject.FromStructs(
            new Config { HumanNameRaceNumberPairs = [] },
            new ParticipantData { m_aiControlled = 1, m_name = new byte[48] },
            finalClassification,
            new SpeedTrapData(new byte[4], 0));

        // The compounds 16, 0, 17 and zeros lose their zeros, giving 16, 17. The end laps 5, 9,
        // 255, 12 stop before the first 255, giving 5, 9, and then one 255 is appended.
        Assert.Equal([16, 17], driverResult.TyresUsed);
        Assert.Equal([5, 9, 255], driverResult.RoundsStintsEnded);
    }
}
