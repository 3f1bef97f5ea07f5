using System.IO;
using System.Linq;
using ALVOVIA.Platforms.SwrveManager;
using UnityEngine;
using Xunit;

public class AnalyticsTests : GameTest
{
    string EventsFile => Path.Combine(dataPath, "swrve_events.jsonl");

    static void StartGame(bool analytics)
    {
        Engine.Build(() => new GameObject("Swrve").AddComponent<SwrveInitialiser>().forceNoSwrve = !analytics);
        Engine.Run(0.5f);
    }

    [Fact]
    public void WithAnalyticsOffThereIsNoWrapperAndNoEvents()
    {
        StartGame(false);
        Assert.True(SwrveManager.instance == null);
        Assert.False(File.Exists(EventsFile));
    }

    [Fact]
    public void UserIdIsKeptTimePlayedGrowsAndATestSendsOneImpression()
    {
        File.WriteAllText(Path.Combine(dataPath, "swrve_resources.json"), "{\"ABTestingInfo\":{\"testName\":\"fuel_test\",\"shardNumber\":\"2\"}}");
        StartGame(true);
        Assert.True(SwrveManager.instance != null);
        string id = PlayerPrefs.GetString("ID");
        Assert.NotEqual("", id);
        Engine.Broadcast("OnApplicationQuit");
        float played = PlayerPrefs.GetFloat("timePlayed");
        Assert.True(played > 0f);

        Engine.Reset();
        PlayerPrefs.Reload();
        Scenes.RegisterAll();
        StartGame(true);
        Assert.True(SwrveManager.instance != null);
        Engine.Broadcast("OnApplicationQuit");
        Assert.Equal(id, PlayerPrefs.GetString("ID"));
        Assert.True(PlayerPrefs.GetFloat("timePlayed") > played);
        string[] impressions = File.ReadAllLines(EventsFile).Where(l => l.Contains("\"name\":\"test_impression\"")).ToArray();
        Assert.Single(impressions);
        Assert.Contains("fuel_test", impressions[0]);
    }
}
