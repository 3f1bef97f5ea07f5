/*
 * Starts the game with only a SwrveInitialiser object and checks analytics on both sides of its
 * switch. Forced off, there is no Swrve instance and no events file. On, the player ID and a
 * growing timePlayed survive a restart, and an A/B test listed in swrve_resources.json yields one
 * test_impression event over two starts.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Swrve = ALVOVIA.Platforms.SwrveManager.SwrveManager;

public class AnalyticsTests : GameTest
{
    static void StartGame(bool analytics)
    {
        Engine.Build(() => new GameObject("Swrve").AddComponent<SwrveInitialiser>().forceNoSwrve = !analytics);
        Engine.Run(0.5f);
    }

    string EventsFile { get { return Path.Combine(dataPath, "swrve_events.jsonl"); } }

    [Fact]
    public void WithAnalyticsOffThereIsNoWrapperAndNoEvents()
    {
        StartGame(false);
        Assert.True(Swrve.instance == null);
        Assert.False(File.Exists(EventsFile));
    }

    [Fact]
    public void UserIdIsKeptTimePlayedGrowsAndATestSendsOneImpression()
    {
        File.WriteAllText(Path.Combine(dataPath, "swrve_resources.json"), "{\"ABTestingInfo\":{\"testName\":\"fuel_test\",\"shardNumber\":\"2\"}}");
        StartGame(true);
        Assert.True(Swrve.instance != null);
        string id = PlayerPrefs.GetString("ID");
        Assert.NotEqual("", id);
        Engine.Broadcast("OnApplicationQuit");
        float firstSession = PlayerPrefs.GetFloat("timePlayed");
        Assert.True(firstSession > 0f);

        // A second run of the game, from the same data folder.
        Engine.Reset();
        // Reloading prefs and registering the scenes again, as the base constructor does, lets the
        // second start read what the first saved on quit.
        PlayerPrefs.Reload();
        Scenes.RegisterAll();
        StartGame(true);
        Assert.True(Swrve.instance != null);
        Engine.Broadcast("OnApplicationQuit");
        Assert.Equal(id, PlayerPrefs.GetString("ID"));
        Assert.True(PlayerPrefs.GetFloat("timePlayed") > firstSession);
        string[] impressions = File.ReadAllLines(EventsFile).Where(l => l.Contains("\"name\":\"test_impression\"")).ToArray();
        Assert.Single(impressions);
        Assert.Contains("fuel_test", impressions[0]);
    }
}
