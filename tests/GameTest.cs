using System;
using System.IO;
using UnityEngine;

/// <summary>Each test starts from an empty engine, a data folder of its own and the start's scenes.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath;

    protected GameTest()
    {
        dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        Engine.Reset();
        PlayerPrefs.Reload();
        // A new run of the game starts with the statics' first values.
        Global.menuDestination = MenuDestination.StartMenu;
        Global.CurrentLevelInfo = new LevelInfo();
        Global.CurrentCarObject = null;
        Global.hasStartingBoost = Global.hasMagnet = Global.hasPickupMultiplier = false;
        Global.lastLevelPlayed = -1;
        typeof(LevelsCSV).GetField("vehicles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new System.Collections.Generic.List<CarLevels>());
        Scenes.RegisterAll();
    }

    /// <summary>
    /// Loads a level's race scene as the menu leaves it (tables read, level chosen, no car picked, so the first
    /// car of the table races); tune changes the level's row first, to keep races short, and loaded runs
    /// once the scene is built, before its first half second.
    /// </summary>
    protected static Car LoadRace(int levelIndex, Action<LevelInfo> tune = null, Action loaded = null)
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
        loaded?.Invoke();
        Run("wait 0.5");
        return Car.currentPlayer;
    }

    protected static void Run(string commands)
    {
        foreach (string line in commands.Split('\n'))
            if (line.Trim().Length > 0) Program.Command(line.Trim());
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
