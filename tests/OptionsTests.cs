/*
 * Checks the MainMenu scene's wallet, fuel refills, languages, text export and option buttons,
 * often across a simulated restart. Start resets the engine, re-reads the saved prefs, registers
 * the scenes and runs MainMenu for half a second. Anything the menu should see on start must
 * therefore be saved before that call, and values that survive it came from prefs. Debug messages
 * are collected in log, which the link test searches for opened URLs. Helpers save wallet prefs,
 * move the saved refill time back and open the options screen from the saga map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Wallet, fuel, languages and options in the MainMenu scene.</summary>
public class OptionsTests : GameTest
{
    /// <summary>
    /// Receives each message from Debug.logged; the handler is added by each test instance's
    /// constructor.
    /// </summary>
    readonly List<string> log = new List<string>();

    public OptionsTests()
    {
        Debug.logged += log.Add;
    }

    // ---- helpers -------------------------------------------------------------------------------

    /// <summary>A new run of the game: the saved prefs re-read, the start's scene loaded and run briefly.</summary>
    static void Start()
    {
        // The engine is reset before prefs are reloaded and scenes registered, and only then is
        // MainMenu loaded.
        Engine.Reset();
        PlayerPrefs.Reload();
        Scenes.RegisterAll();
        Engine.LoadSceneNow("MainMenu");
        Engine.Run(0.5f);
    }

    static string TextOf(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    /// <summary>The saga map's options button.</summary>
    static void OpenOptions()
    {
        // Enabling only the saga map first makes its options button reachable whatever screen the
        // menu opened on; the button is tapped by its own object name.
        PanelManager.Instance.EnableOnlyScreen(PanelID.SagaMap);
        Run("tap " + MenuLogic.instance.optionsButton.name);
    }

    /// <summary>Moves the saved refill time back, as if that many minutes had passed on the device's clock.</summary>
    static void MinutesPass(int minutes)
    {
        // Needs lastFuelTime to hold a parsable time, as it does once fuel has been spent. The
        // time is parsed and written back in the current culture's format, and subtracting minutes
        // makes that much more time appear to have passed.
        DateTime last = DateTime.Parse(PlayerPrefs.GetString("lastFuelTime"));
        PlayerPrefs.SetString("lastFuelTime", last.AddMinutes(-minutes).ToString());
    }

    static void SaveWallet(int coins, int gems, int fuel)
    {
        // The balances are only saved as prefs here; the game reads them on the next Start.
        PlayerPrefs.SetInt("currency_lugnuts", coins);
        PlayerPrefs.SetInt("currency_lightningBolts", gems);
        PlayerPrefs.SetInt("currency_fuel", fuel);
    }

    // ---- 1. wallet -----------------------------------------------------------------------------

    [Fact]
    public void WalletShowsTheBalancesAndTheSameAfterARestart()
    {
        // Three and two stars on the first two levels make the five saga stars checked after the
        // restart; the tutorial and age-gate flags send the title tap to the map.
        PlayerPrefs.SetInt("finishedLevel_0", 3);
        PlayerPrefs.SetInt("finishedLevel_1", 2);
        PlayerPrefs.SetInt("playedTutorial", 6);
        PlayerPrefs.SetInt("ShownAgeGate", 1);
        SaveWallet(120, 7, 9);
        Start();
        CurrencyBar bar = CurrencyBar.instance;
        Assert.Equal("120", bar.coinsText.text);
        Assert.Equal("7", bar.gemsText.text);
        Assert.Equal("9", bar.fuelText.text);

        // Adding 30 coins and 5 gems to 120 and 7 gives 150 and 12; SaveInventory writes them so
        // the restart below reads the same balances.
        Inventory.AddLugnuts(30, "level_reward");
        Inventory.AddLightningBolts(5, "gacha");
        Inventory.SaveInventory();
        Engine.Run(0.1f);
        Assert.Equal("150", bar.coinsText.text);
        Assert.Equal("12", bar.gemsText.text);
        // The menu's own coin label is a separate field from the currency bar and is checked after
        // this refresh call.
        MenuLogic.instance.UpdateCurrencyTextUI();
        Assert.Equal("150", MenuLogic.instance.textLugCurrency.text);

        Start();
        Assert.Equal("150", CurrencyBar.instance.coinsText.text);
        Assert.Equal("12", CurrencyBar.instance.gemsText.text);
        Assert.Equal("150", MenuLogic.instance.textLugCurrency.text);
        Run("tap TapToPlay");                                 // on to the saga map
        Assert.Contains("  SagaStars: 5", Program.Show());
        // The upgrades screen shows the same saved coins, 150.
        PanelManager.Instance.EnableScreen(PanelID.GarageUpgrades);
        Assert.Equal("150", TextOf("UpgradeCoins"));
    }

    // ---- 2. fuel -------------------------------------------------------------------------------

    [Fact]
    public void RefillBoughtWithGemsSpendsThePriceAndAddsFuel()
    {
        // With 25 gems and 2 fuel, the refill screen shows a price of 10 and a maximum of 10.
        SaveWallet(0, 25, 2);
        Start();
        Run("tap BuyFuel");
        Assert.Equal("10", TextOf("RefillPrice"));
        Assert.Equal("10", TextOf("FuelMax"));

        // A refill spends 10 gems and adds 10 fuel: gems go from 25 to 15 and fuel from 2 to 12,
        // past the maximum of 10.
        Run("tap Refill");
        Assert.Equal(15, Inventory.LightningBoltCount());
        Assert.Equal(12, Inventory.FuelCount());
        Assert.Contains("  Gems: 15", Program.Show());
        Assert.Contains("  Fuel: 12", Program.Show());

        // The second refill leaves 5 gems and 22 fuel; 5 gems is under the price of 10, so the
        // third tap finds the button off and spends nothing.
        Run("tap Refill");
        Run("tap Refill");   // 5 gems left: the button is off
        Assert.Equal(5, Inventory.LightningBoltCount());
        Assert.Contains("[Refill] (off)", Program.Show());

        // After the restart the saved balances still read 5 gems and 22 fuel.
        Start();
        Assert.Equal(5, Inventory.LightningBoltCount());
        Assert.Equal(22, Inventory.FuelCount());
    }

    [Fact]
    public void FuelRefillsOneUnitPerPeriodWhileClosedOrOpenUpToTheMax()
    {
        SaveWallet(0, 0, 10);
        Start();
        // Spending 6 of 10 leaves 4.
        Assert.True(Inventory.SpendFuel(6));                  // from full: the refill clock starts now
        Assert.Equal(3, Inventory.minutesBetweenFuelFills);   // OtherDesignOTA/FuelRefillTime
        Assert.Equal(10, Inventory.maxFuel);                  // OtherDesignOTA/FuelMax

        MinutesPass(7);                                       // closed for 7 minutes: two whole periods
        Start();
        // 4 plus two whole 3-minute periods gives 6 on the restart.
        Assert.Equal("6", CurrencyBar.instance.fuelText.text);

        MinutesPass(2);                                       // open, under one period since the last refill
        Engine.Run(0.1f);
        Assert.Equal("6", CurrencyBar.instance.fuelText.text);
        MinutesPass(1);
        Engine.Run(0.1f);
        // Two more minutes made no refill; the third completes a 3-minute period and fuel goes
        // from 6 to 7.
        Assert.Equal("7", CurrencyBar.instance.fuelText.text);

        MinutesPass(600);                                     // a long time: only up to the max
        Engine.Run(0.1f);
        // 600 minutes is 200 periods, but fuel stops at the maximum of 10, and more time adds
        // nothing.
        Assert.Equal("10", CurrencyBar.instance.fuelText.text);
        MinutesPass(600);
        Engine.Run(0.1f);
        Assert.Equal("10", CurrencyBar.instance.fuelText.text);
    }

    [Fact]
    public void FuelMaxAndPeriodComeFromTheAnalyticsResourcesWhenSet()
    {
        // The variable is cleared in finally so the analytics setting can't reach later tests,
        // even when an assertion fails.
        Environment.SetEnvironmentVariable("GAME_ANALYTICS", "1");
        try { AnalyticsFuel(); }
        finally { Environment.SetEnvironmentVariable("GAME_ANALYTICS", null); }
    }

    void AnalyticsFuel()
    {
        // Written before Start, this resources file sets a fuel maximum of 15, a 5-minute period
        // and a refill price of 4.
        File.WriteAllText(Path.Combine(dataPath, "swrve_resources.json"),
            "{\"Fuel\": {\"max\": \"15\", \"minutesBetweenRefills\": \"5\"}, \"Prices\": {\"refuel\": \"4\"}}");
        // With 4 gems and 0 fuel, the refill spends all 4 gems and the assertions expect fuel at
        // 10.
        SaveWallet(0, 4, 0);
        Start();
        Assert.Equal(15, Inventory.maxFuel);
        Assert.Equal(5, Inventory.minutesBetweenFuelFills);
        Run("tap BuyFuel");
        Assert.Equal("15", TextOf("FuelMax"));
        Assert.Equal("4", TextOf("RefillPrice"));
        Run("tap Refill");
        Assert.Equal(0, Inventory.LightningBoltCount());
        Assert.Equal(10, Inventory.FuelCount());
    }

    // ---- 3. languages --------------------------------------------------------------------------

    [Fact]
    public void ChosenLanguageChangesTheLabelsAndIsKeptAfterARestart()
    {
        Start();
        OpenOptions();
        Assert.Equal("SETTINGS", TextOf("OptionsTitle"));
        // Choosing French stores 4 in CurrentLanguage, moves the highlight and switches the logo
        // image.
        Run("tap LanguageTab\ntap Language_French");
        Assert.Equal("PARAMÈTRES", TextOf("OptionsTitle"));
        Assert.True(GameObject.Find("Language_French").transform.Find("Highlight").gameObject.activeSelf);
        Assert.False(GameObject.Find("Language_English").transform.Find("Highlight").gameObject.activeSelf);
        Assert.Equal("Logo_French", Resources.FindObjectsOfTypeAll<LocalisedImageSwitch>()[0].imageToSwitch.texture.name);
        Assert.Equal(4, PlayerPrefs.GetInt("CurrentLanguage"));

        // The restart reads the saved language back, so the title is still in French.
        Start();
        Assert.Equal(LocManager.Languages.French, LocManager.Instance.CurrentLanguage);
        OpenOptions();
        Assert.Equal("PARAMÈTRES", TextOf("OptionsTitle"));
    }

    [Fact]
    public void NextAndPreviousWrapAroundTheLanguages()
    {
        Start();
        OpenOptions();
        // From the starting English, Previous wraps round to Spanish and Next from Spanish wraps
        // back to English; one more Next gives BrazilianPortuguese, saved as 1.
        Run("tap LanguageTab\ntap PreviousLanguage");
        Assert.Equal(LocManager.Languages.Spanish, LocManager.Instance.CurrentLanguage);
        Assert.Equal("AJUSTES", TextOf("OptionsTitle"));
        Run("tap NextLanguage");
        Assert.Equal(LocManager.Languages.English, LocManager.Instance.CurrentLanguage);
        Run("tap NextLanguage");
        Assert.Equal(LocManager.Languages.BrazilianPortuguese, LocManager.Instance.CurrentLanguage);
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentLanguage"));
    }

    [Fact]
    public void LocalisedLinkFollowsTheLanguageAndFallsBackToItsDefault()
    {
        Start();
        OpenOptions();
        // Help is tapped once each in English, French and Korean; the first two open their
        // language's link and Korean opens the default Scenes.HelpUrl.
        Run("tap Help\ntap LanguageTab\ntap Language_French\ntap SettingsTab\ntap Help\n"
            + "tap LanguageTab\ntap Language_Korean\ntap SettingsTab\ntap Help");
        Assert.Contains("OpenURL: https://www.example.com/help/en", log);
        Assert.Contains("OpenURL: https://www.example.com/help/fr", log);
        Assert.Contains("OpenURL: " + Scenes.HelpUrl, log);

        // A line the table lacks: the default too.
        Resources.FindObjectsOfTypeAll<LocalisedURLOpener>()[0].CSVLineNo = 9999;
        Run("tap LanguageTab\ntap Language_French\ntap SettingsTab\ntap Help");
        // FindLast checks only the newest opened link, so the earlier French link in the log can't
        // satisfy it.
        Assert.Equal("OpenURL: " + Scenes.HelpUrl, log.FindLast(l => l.StartsWith("OpenURL")));
    }

    [Fact]
    public void TextExportQuotesEachTextAndLeavesTheTextsAsTheyAre()
    {
        Start();
        Text comma = null, spaced = null;
        // The texts are built in the engine's scene so the exporter finds them: one with commas,
        // and one with outer spaces and a line break.
        Engine.Build(() =>
        {
            comma = new GameObject("Comma").AddComponent<Text>();
            comma.text = "Ready, set, go";
            spaced = new GameObject("Spaced").AddComponent<Text>();
            spaced.text = " Two\nlines ";
        });
        string cwd = Directory.GetCurrentDirectory();
        // The export writes to E:/MainMenu.csv, so the working directory moves to dataPath with a
        // directory named E: made there; finally restores it even when an assertion fails.
        Directory.SetCurrentDirectory(dataPath);
        try
        {
            Directory.CreateDirectory("E:");
            Engine.Build(() => new GameObject("Stripper").AddComponent<TextStripper>());
            Engine.Run(0.1f);
            string[] rows = File.ReadAllLines("E:/MainMenu.csv");
            // A text containing commas is quoted whole, and its row names it with a Comma_ prefix.
            Assert.Contains(rows, r => r.EndsWith(",\"Ready, set, go\"") && r.Contains(",Comma_"));
            // The spaced text is exported as Twolines, with its spaces and line break removed,
            // while the check after the finally block shows the Text itself unchanged.
            Assert.Contains(rows, r => r.EndsWith(",\"Twolines\""));
        }
        finally { Directory.SetCurrentDirectory(cwd); }
        Assert.Equal(" Two\nlines ", spaced.text);
    }

    // ---- 4. options ----------------------------------------------------------------------------

    [Fact]
    public void SoundTogglesShowTheMuteStateAndKeepIt()
    {
        Start();
        OpenOptions();
        Assert.Equal("MUSIC ON", TextOf("MusicLabel"));
        Assert.Equal("SOUND ON", TextOf("SoundLabel"));
        // Muting music leaves sound effects on; both labels and mute states survive the restart.
        Run("tap Music");
        Assert.Equal("MUSIC OFF", TextOf("MusicLabel"));
        Assert.True(AudioManager.Instance.MusicMuted());
        Assert.False(AudioManager.Instance.SFXMuted());

        Start();
        OpenOptions();
        Assert.Equal("MUSIC OFF", TextOf("MusicLabel"));
        // Sound off, then music back on: each toggle changes only its own label and state.
        Run("tap Sound\ntap Music");
        Assert.Equal("SOUND OFF", TextOf("SoundLabel"));
        Assert.Equal("MUSIC ON", TextOf("MusicLabel"));
        Assert.True(AudioManager.Instance.SFXMuted());
    }

    [Fact]
    public void TabsShowOnePageAtATime()
    {
        Start();
        OpenOptions();
        Transform options = GameObject.Find("OptionsScreen").transform;
        GameObject settings = options.Find("SettingsPage").gameObject, languages = options.Find("LanguagePage").gameObject;
        Assert.False(languages.activeSelf);
        Run("tap LanguageTab");
        Assert.True(languages.activeSelf);
        Assert.False(settings.activeSelf);
        Run("tap LanguageTab");                               // the selected tab again changes nothing
        Assert.True(languages.activeSelf);
        Run("tap CloseOptions");
        OpenOptions();                                        // shown again: back on the first tab
        Assert.True(settings.activeSelf);
        Assert.False(languages.activeSelf);
    }

    [Fact]
    public void QuitAndResetButtons()
    {
        Start();
        OpenOptions();
        // QuitGame only asks the engine to quit, which quitRequested records.
        Run("tap QuitGame");
        Assert.True(Engine.quitRequested);

        // The wallet is saved again before each Start so each reset has balances to remove.
        SaveWallet(50, 5, 5);
        PlayerPrefs.SetInt("playedTutorial", 3);
        Start();
        OpenOptions();
        // ResetAllButFTUE quits and deletes the wallet prefs, and playedTutorial is expected at 6
        // afterwards, not the 3 saved before.
        Run("tap ResetAllButFTUE");
        Assert.True(Engine.quitRequested);
        Assert.False(PlayerPrefs.HasKey("currency_lugnuts"));
        Assert.Equal(6, PlayerPrefs.GetInt("playedTutorial"));

        SaveWallet(50, 5, 5);
        Start();
        OpenOptions();
        // ResetData does not quit: after half a second MainMenu is active again with 0 coins and
        // playedTutorial at 0.
        Run("tap ResetData");
        Engine.Run(0.5f);
        Assert.False(Engine.quitRequested);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("0", CurrencyBar.instance.coinsText.text);
        Assert.Equal(0, PlayerPrefs.GetInt("playedTutorial"));
    }

    [Fact]
    public void DebugButtonsAndTitleSplash()
    {
        Start();
        // The splash is on at the title, off under the options screen and on again once the
        // options close.
        GameObject splash = GameObject.Find("TitleSplashEffect");
        Assert.True(splash.activeSelf);
        OpenOptions();
        Assert.False(splash.activeSelf);                      // the options screen covers the title
        Run("tap DebugTab");
        Assert.Null(Program.FindButton("ClearOTACache"));     // OTA is off: nothing to clear
        // AddStar raises the saved star currency to 1 after SaveInventory, while the debug label
        // shows the levels' stars, still 0.
        Run("tap AddStar");
        Inventory.SaveInventory();
        Assert.Equal(1, PlayerPrefs.GetInt("currency_stars"));
        Assert.Equal("0", TextOf("DebugStars"));               // the shown count is the levels' stars
        Run("tap CloseOptions");
        Assert.True(splash.activeSelf);
    }
}
