/*
 * Drives the MainMenu scene along the player's path from the title to a race start, checking
 * screens, saved prefs, statics and loaded scene names after scripted taps. Each test seeds
 * PlayerPrefs, then Load opens the scene and runs it briefly, and Run scripts the taps and waits.
 * The helpers read panels, labels and level buttons. The constructor resets the shared statics,
 * reloads the local level table and records each loaded scene name in scenesLoaded, so index 0 is
 * the MainMenu load and index 1 is the next scene. Dispose resets the statics again so one test's
 * menu choices don't reach the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>From the title screen to the start of a race, in the host's MainMenu scene.</summary>
public class MenuTests : GameTest, IDisposable
{
    /// <summary>
    /// Filled by the sceneLoaded handler added in the constructor; tests read index 1 as the first
    /// scene loaded after MainMenu.
    /// </summary>
    readonly List<string> scenesLoaded = new List<string>();

    public MenuTests()
    {
        ResetMenuStatics();
        // The local level table, whatever an earlier run loaded.
        LevelsCSV.ReadVehicles();
        LevelsCSV.ReadLevels("Level_0", true);
        SceneManager.sceneLoaded += (scene, mode) => scenesLoaded.Add(scene.name);
    }

    /// <summary>
    /// Because the class lists IDisposable itself, the interface's Dispose maps to this method
    /// rather than to the base one it hides. base.Dispose is called last, so the base cleanup still
    /// runs after the statics are reset.
    /// </summary>
    public new void Dispose()
    {
        ResetMenuStatics();
        base.Dispose();
    }

    // What a run of the menu leaves in the statics.
    static void ResetMenuStatics()
    {
        Global.menuDestination = MenuDestination.StartMenu;
        Global.CurrentLevelInfo = new LevelInfo();
        Global.CurrentCarObject = null;
        Global.hasMagnet = Global.hasPickupMultiplier = Global.hasStartingBoost = false;
        InterumScene.sceneToLoad = null;
    }

    static void Load(params (string key, int value)[] prefs)
    {
        // Prefs are written before the scene loads so the menu reads them on start;
        // Engine.Run(0.1f) then lets the scene run its first frames.
        foreach (var p in prefs) PlayerPrefs.SetInt(p.key, p.value);
        Engine.LoadSceneNow("MainMenu");
        Engine.Run(0.1f);
    }

    // A player who has seen the age gate and finished the tutorial.
    static void LoadPastTutorial(params (string key, int value)[] prefs)
    {
        // The caller's prefs come first and the two tutorial keys last, so if a caller passes
        // either key, these fixed values overwrite it.
        Load(prefs.Concat(new[] { ("ShownAgeGate", 1), ("playedTutorial", 6) }).ToArray());
    }

    static string TextOf(string name) { return GameObject.Find(name).GetComponent<Text>().text; }
    /// <summary>
    /// Indexes the panels array by the PanelID cast to int, so that array must be laid out in
    /// PanelID order.
    /// </summary>
    static bool ScreenOn(PanelID id) { return PanelManager.Instance.panels[(int)id].gameObject.activeSelf; }
    /// <summary>
    /// Sorted by levelID, so an array index is the level's ID: Levels()[3] is the button for
    /// levelID 3.
    /// </summary>
    static LevelButton[] Levels() { return UnityEngine.Object.FindObjectsOfType<LevelButton>().OrderBy(l => l.levelID).ToArray(); }

    [Fact]
    public void TitleLeadsThroughTheAgeGateWhichSavesTheAge()
    {
        Load();
        Run("tap TapToPlay");
        Assert.True(ScreenOn(PanelID.AgeGate));
        Assert.False(ScreenOn(PanelID.MainMenu));
        // The age picker's confirm button is listed as off until the swipe changes the age.
        Assert.Contains("[ConfirmAge] (off)", Program.Show());

        Run("swipe left");
        Assert.Equal("20", TextOf("AgeLabel"));
        Run("tap ConfirmAge");

        // Confirming writes both the chosen age and the ShownAgeGate flag, and it closes the gate.
        Assert.Equal(20, PlayerPrefs.GetInt("age"));
        Assert.Equal(1, PlayerPrefs.GetInt("ShownAgeGate"));
        Assert.False(ScreenOn(PanelID.AgeGate));
    }

    [Fact]
    public void FreshPlayerIsTakenStraightIntoLevelZero()
    {
        // Only the age gate is marked as seen, so with no playedTutorial pref the tap leads into
        // level 0 instead of the map.
        Load(("ShownAgeGate", 1));
        Run("tap TapToPlay\nwait 1");

        Assert.Equal(0, Global.CurrentLevelInfo.levelIndex);
        Assert.Equal("Interum", scenesLoaded[1]);
        Assert.Equal("Tutorial_01", InterumScene.sceneToLoad);
        // Compared with the 10 fuel seen on the map in the next test, 9 means that starting level
        // 0 spent one unit.
        Assert.Equal(9, PlayerPrefs.GetInt("currency_fuel"));
    }

    [Fact]
    public void PlayerPastTheTutorialLandsOnTheSagaMapAndReturnsThere()
    {
        LoadPastTutorial();
        Assert.False(ScreenOn(PanelID.SagaMap));
        Run("tap TapToPlay");
        Assert.True(ScreenOn(PanelID.SagaMap));
        Assert.False(ScreenOn(PanelID.MainMenu));
        Assert.Equal(10, Inventory.FuelCount());

        // Back from a race the map opens without the title.
        Global.menuDestination = MenuDestination.Map;
        Engine.LoadSceneNow("MainMenu");
        Engine.Run(0.1f);
        Assert.True(ScreenOn(PanelID.SagaMap));
        Assert.False(ScreenOn(PanelID.MainMenu));
    }

    [Fact]
    public void SagaMapOpensFinishedLevelsAndATapShowsTheLevelsDetails()
    {
        // Levels 0 to 4 are finished, so the first five buttons are open and every later one is
        // locked.
        LoadPastTutorial(("finishedLevel_0", 1), ("finishedLevel_1", 1), ("finishedLevel_2", 1), ("finishedLevel_3", 1), ("finishedLevel_4", 1));
        Run("tap TapToPlay");

        LevelButton[] levels = Levels();
        Assert.Equal(LevelsCSV.numberOfLevels, levels.Length);
        Assert.All(levels.Take(5), l => Assert.False(l.locked));
        Assert.All(levels.Skip(5), l => Assert.True(l.locked));
        // Scrolled to the furthest open level (index 4): the map's curve at (4 - 1) * 0.01.
        Assert.Equal(AnimationCurve.Linear(0f, 0f, 0.09f, 1f).Evaluate(0.03f), MenuLogic.instance.sagaMap.verticalNormalizedPosition, 3);

        // The scroll check above works out as 0.03 / 0.09 on the linear curve, about 0.333,
        // compared to three places. Pressing levelID 3 shows its details numbered from one (4) and
        // sets CurrentLevelInfo to index 3.
        UIObjects.Press(levels[3].GetComponent<Button>());
        string shown = Program.Show();
        Assert.Contains("LevelNumber: 4", shown);
        Assert.Contains("Objective: Reach the finish", shown);
        Assert.Contains("Target1: 3000", shown);
        Assert.Contains("Target3: 6000", shown);
        Assert.Contains("Reward1: 80", shown);
        Assert.Contains("Reward3: Reward Box", shown);
        Assert.Equal(3, Global.CurrentLevelInfo.levelIndex);
    }

    [Fact]
    public void BackOnTheMapALevelKeepsItsNumberAndItsEnvironment()
    {
        LoadPastTutorial(("finishedLevel_0", 1));
        Run("tap TapToPlay");
        // Level 1 is open because level 0 is finished; it is started from its details so the
        // reload below follows a started race.
        UIObjects.Press(Levels()[1].GetComponent<Button>());
        Run("tap RaceNext\ntap StartRace");

        // The race ends and the menu opens on the map, as HUDController leaves it.
        Global.menuDestination = MenuDestination.Map;
        Engine.LoadSceneNow("MainMenu");
        Engine.Run(0.1f);
        // After the reload the pressed button still shows 2 and sets index 1, so the rebuilt map
        // keeps each level's number.
        UIObjects.Press(Levels()[1].GetComponent<Button>());
        Assert.Equal("2", TextOf("LevelNumber"));
        Assert.Equal(1, Global.CurrentLevelInfo.levelIndex);

        // The debug endless race names its own scene without renaming level 1's.
        MenuLogic.instance.LoadEndlessTest();
        Assert.Equal("Tutorial_01", LevelsCSV.GetLevelInfo(0).enviromentName);
    }

    [Fact]
    public void LockedLevelsStayShutAndAClosedStarGateAsksForStars()
    {
        // Five levels with one star each: level 6 wants 6 stars, level 7 is past an unfinished level.
        LoadPastTutorial(("finishedLevel_0", 1), ("finishedLevel_1", 1), ("finishedLevel_2", 1), ("finishedLevel_3", 1), ("finishedLevel_4", 1));
        Run("tap TapToPlay");
        LevelButton[] levels = Levels();

        Assert.Equal(LevelButton.StarGateType.Closed, levels[5].starGateType);
        // Press returns whether the button took the tap. The star gate at index 5 accepts it and
        // shows the stars-needed panel instead of details, while index 6 refuses it outright.
        Assert.True(UIObjects.Press(levels[5].GetComponent<Button>()));
        Assert.NotNull(GameObject.Find("MoreStarsRequired"));
        Assert.Null(GameObject.Find("MissionDetails"));

        Assert.False(UIObjects.Press(levels[6].GetComponent<Button>()));
        Assert.Null(GameObject.Find("MissionDetails"));
    }

    [Fact]
    public void BossLevelOpensTheBossPanel()
    {
        // Six finished levels at two stars each, 12 stars in all, leave index 6 pressable, and its
        // panel is the boss one rather than the race one.
        LoadPastTutorial(Enumerable.Range(0, 6).Select(i => ("finishedLevel_" + i, 2)).ToArray());
        Run("tap TapToPlay");

        UIObjects.Press(Levels()[6].GetComponent<Button>());
        Assert.NotNull(GameObject.Find("BossDetails"));
        Assert.Null(GameObject.Find("RaceDetails"));
        Assert.Equal("PERFECT SHIFTS", TextOf("BossObjective"));
        Assert.Equal("LIGHTNING", TextOf("BossName"));

        // Boss races take no boosts.
        Run("tap BossNext");
        Assert.Null(GameObject.Find("Boosts"));
        Assert.NotNull(GameObject.Find("BoostsDisabled"));
    }

    [Fact]
    public void PreRaceGarageStepsThroughTheCars()
    {
        // This saved speed level of 3 for the second car fills the speed dial to 3 /
        // numberOfUpgrades once that car is shown.
        LoadPastTutorial(("Character_JacksonStorm_level_speed", 3));
        // LevelButton(Clone) finds a level button by its instantiated name; RaceNext moves from
        // the level details to the pre-race garage, which opens on the first car.
        Run("tap TapToPlay\ntap LevelButton(Clone)\ntap RaceNext");
        Assert.Equal("McQueen", TextOf("CarName"));
        Assert.Equal("YOUR BOOSTS LAST LONGER", TextOf("AbilityText"));

        Run("tap NextCar");
        Assert.Equal("Jackson Storm", TextOf("CarName"));
        Assert.Equal("BOOST POWER", TextOf("Txt_AbilityName"));
        Assert.Equal("HS_JacksonStorm", GameObject.Find("Portrait").GetComponent<Image>().sprite.name);
        Assert.Equal(3f / CarUpgrades.numberOfUpgrades, GameObject.Find("SpeedDial").GetComponent<Image>().fillAmount);
        // Stepping through the garage also sets the car object the race will use.
        Assert.Equal("Character_JacksonStorm", Global.CurrentCarObject.name);

        // Back past the first car wraps round to the last.
        Run("tap PrevCar\ntap PrevCar");
        // From the second car, the first PrevCar reaches the first car and the second wraps to the
        // last.
        Assert.Equal("APB", TextOf("CarName"));
    }

    [Fact]
    public void WithEveryTabDeselectedTheLastOneCanBeChosenAgain()
    {
        LoadPastTutorial();
        Run("tap TapToPlay\ntap Options");
        // Deregistering every tab without selecting one leaves no page shown; the tap must still
        // be able to select the settings tab.
        GameObject.Find("Tabs").GetComponent<UIToggleManager>().DeregisterAllButtons(false);
        Assert.Null(GameObject.Find("SettingsPage"));
        Run("tap SettingsTab");
        Assert.NotNull(GameObject.Find("SettingsPage"));
    }

    [Fact]
    public void BoostIsBoughtWithGemsAndASecondTapRefundsIt()
    {
        LoadPastTutorial(("currency_lightningBolts", 8));
        Run("tap TapToPlay\ntap LevelButton(Clone)\ntap RaceNext");
        // With 8 gems and a magnet cost of 5, buying leaves 3, and the refund brings the balance
        // back to 8.
        Assert.Equal("5", TextOf("MagnetGemCost"));

        // Fewer gems than the price are left, and the refund still gives them back.
        Run("tap Magnet");
        Assert.Equal("3", TextOf("Gems"));
        Assert.True(Global.hasMagnet);

        Run("tap Magnet");
        Assert.Equal("8", TextOf("Gems"));
        Assert.False(Global.hasMagnet);
    }

    [Fact]
    public void AnOwnedBoostGoesFirstAndAPlayerWhoCannotPaySeesTheBrokePanel()
    {
        LoadPastTutorial(("currency_lightningBolts", 3), ("currency_magnetBoosts", 1));
        Run("tap TapToPlay\ntap LevelButton(Clone)\ntap RaceNext");

        // The owned magnet boost is used before gems: the count drops from 1 to 0 while the 3 gems
        // stay, and the second tap puts the boost back rather than gems.
        Run("tap Magnet");
        Assert.Equal(0, Inventory.MagnetBoostCount());
        Assert.Equal(3, Inventory.LightningBoltCount());
        Run("tap Magnet");
        Assert.Equal(1, Inventory.MagnetBoostCount());
        Assert.False(Global.hasMagnet);

        // The multiplier costs more than the 3 gems held, so the tap opens the not-enough-gems
        // panel and neither the gems nor the flag change.
        Run("tap Multiplier");
        Assert.NotNull(GameObject.Find("NotEnoughGems"));
        Assert.Equal(3, Inventory.LightningBoltCount());
        Assert.False(Global.hasPickupMultiplier);
    }

    [Fact]
    public void UnusedBoostsAreRefundedWhenTheGameQuits()
    {
        LoadPastTutorial(("currency_lightningBolts", 12));
        Run("tap TapToPlay\ntap LevelButton(Clone)\ntap RaceNext\ntap StartingBoost");
        Assert.True(Global.hasStartingBoost);

        // Quitting clears the bought starting boost and stores it as one owned boost in
        // currency_nosBoosts, not as gems.
        Engine.Broadcast("OnApplicationQuit");
        Assert.False(Global.hasStartingBoost);
        Assert.Equal(1, PlayerPrefs.GetInt("currency_nosBoosts"));
    }

    [Fact]
    public void StartSpendsTheLevelsFuelAndLoadsItsSceneThroughInterum()
    {
        LoadPastTutorial();
        Run("tap TapToPlay\ntap LevelButton(Clone)\ntap RaceNext\ntap StartRace");
        Assert.Equal("9", TextOf("Fuel"));
        // Skip(1) passes over the MainMenu load: no other scene has loaded right after the tap,
        // and the fuel label already shows 10 - 1 = 9.
        Assert.Empty(scenesLoaded.Skip(1));

        // A second tap while the race loads spends nothing more.
        Run("tap StartRace");
        // The second tap during loading leaves the saved fuel at 9.
        Assert.Equal(9, PlayerPrefs.GetInt("currency_fuel"));

        // After a one-second wait, Interum is the next scene loaded, with the level's environment
        // queued in InterumScene.sceneToLoad, and MainMenu is no longer active.
        Run("wait 1");
        Assert.Equal("Interum", scenesLoaded[1]);
        Assert.Equal("Tutorial_01", InterumScene.sceneToLoad);
        Assert.NotEqual("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WithoutFuelTheOutOfFuelScreenOpensAndNothingLoads()
    {
        LoadPastTutorial(("currency_fuel", 0));
        // With zero fuel, the start tap opens the out-of-energy panel; after the wait the scene is
        // still MainMenu, nothing is queued and fuel stays at 0.
        Run("tap TapToPlay\ntap LevelButton(Clone)\ntap RaceNext\ntap StartRace\nwait 1");

        Assert.True(ScreenOn(PanelID.OutOfEnergy));
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Null(InterumScene.sceneToLoad);
        Assert.Equal(0, Inventory.FuelCount());
    }
}
