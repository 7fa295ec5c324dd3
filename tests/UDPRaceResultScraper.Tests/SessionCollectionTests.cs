/*
 * Sends encoded packets to a real receiver over loopback and checks what the collector keeps in
 * its SessionDataHolder. The first test replays online-race.json. The others build short
 * sequences: a Session packet with game mode 7, the packets under test and a FinalClassification,
 * then a second Session packet that the tests rely on to end the collection. A helper builds
 * Participants packets whose cars are AI-controlled, with race numbers from 1 upward.
 */
using System.Text;
using Newtonsoft.Json.Linq;

namespace UDPRaceResultScraper.Tests;

public class SessionCollectionTests
{
    [Fact]
    public void MultiplayerSessionIsCollectedAndASessionOfAnotherGameModeStartsNoCollection()
    {
        using var game = new LoopbackGame();
        // Had this session of game mode 5 started a collection, its classification would be kept
        // and the multiplayer session's other link identifier would abort it.
        game.Send([
            JObject.Parse("{'packet': 'Session', 'gameMode': 5, 'sessionLinkIdentifier': 1}"),
            JObject.Parse("{'packet': 'FinalClassification', 'cars': [{'position': 9}]}")
        ]);
        game.Send(LoopbackGame.LoadRaceFile("online-race.json"));

        var sessionDataHolder = game.CollectSessionData(LoadConfigOrNullCommand.Load()!);

        Assert.False(sessionDataHolder.WasSessionAborted());
        Assert.Equal(7, sessionDataHolder.SessionPacket!.Value.m_gameMode);
        // Race numbers are kept in vehicle index order, so index 0 is 7 and index 2 is 44.
        Assert.Equal([7, 30, 44, 16, 63], sessionDataHolder.Participants.Select(p => (int) p.m_raceNumber));
        Assert.Equal([2, 5, 1, 4, 3], sessionDataHolder.FinalClassificationDatas.Select(c => (int) c.m_position));
        // The fastest speed is kept as its four raw bytes and read back as a float.
        Assert.Equal(321.5f, BitConverter.ToSingle(sessionDataHolder.FinalSpeedTrapDatas[0].SpeedTrapFastestSpeedKmph));
        Assert.Equal(2, sessionDataHolder.FinalSpeedTrapDatas[0].SpeedTrapFastestLapNum);

        var overtake = Assert.Single(sessionDataHolder.Overtakes);
        // Vehicle 2 passed vehicle 0, and both were on lap 2 when it happened.
        Assert.Equal((2, 0), (overtake.eventData.overtakingVehicleIdx, overtake.eventData.beingOvertakenVehicleIdx));
        Assert.Equal((2, 2), (overtake.lapNumOfOvertaking, overtake.lapNumOfBeingOvertaken));

        var penalty = Assert.Single(sessionDataHolder.PenaltyEventDatas);
        // Vehicle 3 got time 5 on lap 2 with no other vehicle, which is shown as 255.
        Assert.Equal((3, 255, 5, 2), (penalty.vehicleIdx, penalty.otherVehicleIdx, penalty.time, penalty.lapNum));

        var safetyCar = Assert.Single(sessionDataHolder.SafetyCarEventDatas);
        Assert.Equal((2, 1, 0), (safetyCar.lapNumOfP1, safetyCar.eventData.safetyCarType, safetyCar.eventData.eventType));

        Assert.Equal([3], sessionDataHolder.LapOfP1OnRedFlags);
    }

    [Fact]
    public void ParticipantsAreReplacedOnlyWhileFewerThan20AndTheNewPacketHasMoreCars()
    {
        // For each pair of car counts: 19 then 18 keeps 19; 19 then 20 replaces it with 20; and 20
        // then 21 keeps 20, because replacing stops once there are 20.
        Assert.Equal(19, CollectParticipantsCount(19, 18));
        Assert.Equal(20, CollectParticipantsCount(19, 20));
        Assert.Equal(20, CollectParticipantsCount(20, 21));
    }

    [Fact]
    public void OvertakeOfAVehicleIndexOutsideTheLapArrayGetsLap0()
    {
        using var game = new LoopbackGame();
        // LapData knows only vehicle 0, on lap 4. The overtake details name vehicle 0 as
        // overtaking and vehicle 30 as overtaken, and 30 has no lap entry.
        game.Send([
            JObject.Parse("{'packet': 'Session', 'gameMode': 7}"),
            JObject.Parse("{'packet': 'LapData', 'cars': [{'currentLapNum': 4}]}"),
            JObject.Parse("{'packet': 'Event', 'code': 'OVTK', 'details': [0, 30]}"),
            Participants(1),
            JObject.Parse("{'packet': 'FinalClassification', 'cars': [{}]}"),
            JObject.Parse("{'packet': 'Session', 'gameMode': 7}")
        ]);

        var overtake = Assert.Single(game.CollectSessionData(LoadConfigOrNullCommand.Load()!).Overtakes);

        Assert.Equal((4, 0), (overtake.lapNumOfOvertaking, overtake.lapNumOfBeingOvertaken));
    }

    [Fact]
    public void AllOf22ParticipantsAreReadWhole()
    {
        using var game = new LoopbackGame();
        var participants = Participants(22);
        // The last record starts at byte 29 + 1 + 60 × 21 = 1290 and its name at byte 1297, so a
        // wrong record size or packet size would lose this name.
        participants["cars"]![21]!["name"] = "Last Car With A Long Name";
        game.Send([
            JObject.Parse("{'packet': 'Session', 'gameMode': 7}"),
            participants,
            JObject.Parse("{'packet': 'FinalClassification', 'cars': [{}]}"),
            JObject.Parse("{'packet': 'Session', 'gameMode': 7}")
        ]);

        var lastParticipant = game.CollectSessionData(LoadConfigOrNullCommand.Load()!).Participants[21];

        // The name field is zero-padded, so the zeros are trimmed before comparing.
        Assert.Equal("Last Car With A Long Name", Encoding.UTF8.GetString(lastParticipant.m_name).Trim('\0'));
    }

    private static int CollectParticipantsCount(int firstCarCount, int secondCarCount)
    {
        using var game = new LoopbackGame();
        game.Send([
            JObject.Parse("{'packet': 'Session', 'gameMode': 7}"),
            Participants(firstCarCount),
            Participants(secondCarCount),
            JObject.Parse("{'packet': 'FinalClassification', 'cars': [{}]}"),
            JObject.Parse("{'packet': 'Session', 'gameMode': 7}")
        ]);

        return game.CollectSessionData(LoadConfigOrNullCommand.Load()!).Participants.Count;
    }

    private static JObject Participants(int carCount)
    {
        var cars = Enumerable.Range(1, carCount).Select(raceNumber => new JObject
        {
            ["aiControlled"] = 1,
            ["raceNumber"] = raceNumber
        });

        return new JObject { ["packet"] = "Participants", ["cars"] = new JArray(cars) };
    }
}
