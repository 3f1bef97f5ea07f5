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
        Scenes.RegisterAll();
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
