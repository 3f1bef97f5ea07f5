/*
 * Checks a per-type service registry and the main-menu start-up pieces. ServiceTests covers the
 * registry's single instance per type and its reset, and StartTests loads MainMenu to check the
 * version label, age slider saving and the reset button.
 */
using System;
using ALVOVIA.Platform;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void RegistryHoldsOneInstancePerTypeUntilReset()
    {
        // Resetting first clears any instance left behind by other code. A second Set of the same
        // type throws, and after a reset Get returns null.
        Service.ResetAll();
        Assert.False(Service.IsSet<Version>());
        Version v = new Version(1, 2);
        Service.Set(v);
        Assert.Same(v, Service.Get<Version>());
        Assert.Throws<Exception>(() => Service.Set(new Version(3, 4)));
        Service.ResetAll();
        Assert.False(Service.IsSet<Version>());
        Assert.Null(Service.Get<Version>());
    }
}

public class StartTests : GameTest
{
    [Fact]
    public void VersionLabelShowsTheBundleVersion()
    {
        Engine.LoadSceneNow("MainMenu");
        Assert.Contains("VersionNumber: v1.0 (2017-06-10)", Program.Show());
    }

    [Fact]
    public void AgeDisplaySavesTheSlidersWholeValue()
    {
        Engine.LoadSceneNow("MainMenu");
        PanelManager.Instance.EnableOnlyScreen(PanelID.AgeGate);
        Slider slider = GameObject.Find("AgeSlider").GetComponent<Slider>();
        // Setting the slider to 21 saves 21 as an int and shows "21" on the label after 0.1 s.
        slider.value = 21f;
        Engine.Run(0.1f);
        Assert.Equal(21, PlayerPrefs.GetInt("userAge"));
        Assert.Equal("21", GameObject.Find("AgeLabel").GetComponent<Text>().text);
    }

    [Fact]
    public void ResetAllButTutorialKeepsTwoPrefsAndQuits()
    {
        // The reset deletes the currency key, keeps playedTutorial at 6 and ShownAgeGate at 1, and
        // then requests a quit.
        PlayerPrefs.SetInt("currency_lugnuts", 500);
        new GameObject("Reset").AddComponent<ResetAllButFTUEButton>().ResetAllButFTUE();
        Assert.False(PlayerPrefs.HasKey("currency_lugnuts"));
        Assert.Equal(6, PlayerPrefs.GetInt("playedTutorial"));
        Assert.Equal(1, PlayerPrefs.GetInt("ShownAgeGate"));
        Assert.True(Engine.quitRequested);
    }
}
