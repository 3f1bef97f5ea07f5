using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class RaceTests : GameTest
{
    readonly ITestOutputHelper output;
    public RaceTests(ITestOutputHelper output) { this.output = output; }

    static void StartLevel(int levelIndex)
    {
        LevelsCSV.ReadVehicles();
        LevelsCSV.ReadLevels("Level_0", true);
        Global.CurrentLevelInfo = LevelsCSV.GetLevelInfo(levelIndex);
        Global.CurrentCarObject = null;
        Engine.LoadSceneNow(Global.CurrentLevelInfo.enviromentName);
    }

    [Fact]
    public void Smoke()
    {
        Debug.logged += output.WriteLine;
        try
        {
            StartLevel(3);
            foreach (string cmd in "wait 1|touch|wait 2.2|touch|wait 1.5|wait 3|swipe left|wait 20|wait 20|wait 20|wait 5|tap Continue|wait 1|tap Claim|wait 1".Split('|'))
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                Run(cmd);
                output.WriteLine("ms " + sw.ElapsedMilliseconds + " objects " + UnityEngine.Object.FindObjectsOfType<GameObject>().Length);
                output.WriteLine("> " + cmd + "  t=" + Time.time + " rev=" + (RevMiniGame.instance ? RevMiniGame.instance.RevScore() : -1));
                output.WriteLine(Program.Show());
                if (GameLogic.instance) foreach (Car c in GameLogic.instance.currentCars) output.WriteLine(c.name + " " + c.transform.position + " " + c.CurrentSpeed() + " p" + c.currentPlacing + " prog " + c.CurrentProgress() + " boost " + c.currentBoost + " " + c.IsBoosting());
            }
            foreach (Car c in GameLogic.instance.currentCars) output.WriteLine(c.name + " " + c.transform.position + " " + c.CurrentSpeed() + " p" + c.currentPlacing + " prog " + c.CurrentProgress());
        }
        finally { Debug.logged -= output.WriteLine; }
    }
}
