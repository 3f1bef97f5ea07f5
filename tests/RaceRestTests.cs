using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rest of the race: fails and revives, the boss race, endless, the tutorial levels, exits, track pieces.</summary>
public class RaceRestTests : GameTest
{
    /// <summary>Loads a level's race scene as the menu leaves it; tune changes the level's row first.</summary>
    static Car LoadRace(int levelIndex, Action<LevelInfo> tune = null)
    {
        UnityEngine.Random.InitState(7);
        LevelsCSV.ReadVehicles();
        LevelsCSV.ReadLevels("Level_0", true);
        AdDataCSV.ReadData();
        LevelInfo info = LevelsCSV.GetLevelInfo(levelIndex);
        tune?.Invoke(info);
        Global.CurrentLevelInfo = info;
        Global.CurrentCarObject = null;
        Inventory.LoadInventory();
        Engine.LoadSceneNow(info.enviromentName);
        Run("wait 0.5");
        return Car.currentPlayer;
    }

    static void Launch()
    {
        Run("touch\nwait 2.2\ntouch\nwait 1.5");
    }

    static void StepUntil(Func<bool> done, float maxSeconds = 30f)
    {
        for (int i = 0; i < maxSeconds * 30 && !done(); i++) Engine.Step();
        Assert.True(done(), Program.Show());
    }

    static bool Shows(string text) { return Program.Show().Contains(text); }

    [Fact]
    public void Explore()
    {
        Car player = LoadRace(9);
        Launch();
        for (int k = 0; k < 8; k++)
        {
            Run("wait 2");
            ArtKitManager m = ArtKitManager.instance;
            Console.WriteLine("z=" + player.transform.position.z + " enabled=" + string.Join(",", m.fullPool.Select((a, i) => a.gameObject.activeSelf ? i + ":" + a.transform.position.z : null).Where(x => x != null))
              + " traffic=" + string.Join(",", UnityEngine.Object.FindObjectsOfType<Car>().Where(c => c.isObstacleCar).Select(c => c.CurrentNode()?.lane + "@" + c.transform.position.z)) + " fin=" + player.IsFinished());
        }
        Console.WriteLine(Program.Show());
    }
}
