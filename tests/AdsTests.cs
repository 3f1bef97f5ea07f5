using System;
using Disney.MobileConnector.Ads;
using UnityEngine;
using Xunit;

/// <summary>Rewarded ads: MopubManager on the ad network stand-in, as the menu and the race join it.</summary>
public class AdsTests : GameTest
{
    const MopubManager.AdType Bonus = MopubManager.AdType.POST_GAME_BONUS_CURRENCY;
    const MopubManager.AdType SoftFail = MopubManager.AdType.SOFT_FAIL_CONTINUE;

    public AdsTests()
    {
        // A new app process for the ad network, and what a previous run of the menu left in the statics.
        MCAdsBinding.Reset();
        AudioListener.volume = 1f;
        Screen.dpi = 326f;
        Global.menuDestination = MenuDestination.StartMenu;
        Global.CurrentLevelInfo = new LevelInfo();
        Global.CurrentCarObject = null;
        InterumScene.sceneToLoad = null;
    }

    // The title screen, then past it as a player who has seen the age gate before.
    static void OpenMenu(params (string key, int value)[] prefs)
    {
        foreach (var p in prefs) PlayerPrefs.SetInt(p.key, p.value);
        PlayerPrefs.SetInt("ShownAgeGate", 1);
        PlayerPrefs.SetInt("playedTutorial", 6);
        Engine.LoadSceneNow("MainMenu");
        Engine.Run(0.1f);
        Run("tap TapToPlay");
    }

    // The menu past the title, with the race about to start on that level (as the level map sets it).
    static MopubManager MenuAtLevel(int levelIndex, params (string key, int value)[] prefs)
    {
        OpenMenu(prefs);
        Global.CurrentLevelInfo = LevelsCSV.GetLevelInfo(levelIndex);
        return MopubManager.instance;
    }

    // What a previous session left: the ad watched that many times, the last one that many seconds ago.
    static void Watched(MopubManager.AdType type, int times, double secondsAgo)
    {
        PlayerPrefs.SetString(type + "lastDayWatched", DateTime.Now.AddSeconds(-secondsAgo).ToString());
        PlayerPrefs.SetInt(type + "timesWatched", times);
    }

    // A time earlier today, at most that many seconds ago (so a cool-down case cannot slip into yesterday).
    static double TodayAgo(double seconds)
    {
        return Math.Min(seconds, (DateTime.Now - DateTime.Today).TotalSeconds);
    }

    [Fact]
    public void MenuSeedsTheUnitsOnceTheAgeIsSet()
    {
        Engine.LoadSceneNow("MainMenu");
        Engine.Run(0.1f);
        Assert.False(MCAdsBinding.IsRewardedVideoReady("YOUR_POST_GAME_BONUS_AD_UNIT_ID"));

        // A first session: the age gate, then on to the garage.
        Run("tap TapToPlay\nswipe left\ntap ConfirmAge\nwait 0.2");
        Assert.True(MCAdsBinding.IsRewardedVideoReady("YOUR_POST_GAME_BONUS_AD_UNIT_ID"));
        Assert.True(MCAdsBinding.IsRewardedVideoReady("YOUR_SOFT_FAIL_CONTINUE_AD_UNIT_ID"));
        // 750x1334 at 326 dpi is a phone.
        Assert.True(MCAdsBinding.IsRewardedVideoReady("YOUR_PHONE_INTERSTITIAL_AD_UNIT_ID"));
        Assert.False(MCAdsBinding.IsRewardedVideoReady("YOUR_TABLET_INTERSTITIAL_AD_UNIT_ID"));

        // One video, one reward, however often the menu initialised the ads.
        int rewards = 0;
        MopubManager.instance.WatchRewardedAd(Bonus, () => rewards++);
        Assert.Equal(1, rewards);
    }

    [Fact]
    public void AManagerThatIsGoneGrantsNoLaterReward()
    {
        OpenMenu();
        int first = 0, second = 0;
        MopubManager.instance.WatchRewardedAd(Bonus, () => first++);
        UnityEngine.Object.Destroy(MopubManager.instance.gameObject);
        Run("wait 0.1");

        OpenMenu();
        MopubManager.instance.WatchRewardedAd(Bonus, () => second++);
        Assert.Equal(1, first);
        Assert.Equal(1, second);
    }

    [Fact]
    public void ATabletSeedsTheTabletInterstitial()
    {
        Screen.dpi = 100f;
        OpenMenu();
        Assert.True(MCAdsBinding.IsRewardedVideoReady("YOUR_TABLET_INTERSTITIAL_AD_UNIT_ID"));
        Assert.False(MCAdsBinding.IsRewardedVideoReady("YOUR_PHONE_INTERSTITIAL_AD_UNIT_ID"));
    }

    [Fact]
    public void BonusAdIsOfferedUntilItsDailyLimitIsUsed()
    {
        MopubManager ads = MenuAtLevel(3);
        AdDataCSV.AdData data = AdDataCSV.database[Bonus];
        Assert.True(ads.CheckShouldDisplayAd(Bonus));

        ads.WatchRewardedAd(Bonus, () => { });
        Assert.Equal(1, PlayerPrefs.GetInt("POST_GAME_BONUS_CURRENCYtimesWatched"));
        Assert.Equal(DateTime.Now.Date, DateTime.Parse(PlayerPrefs.GetString("POST_GAME_BONUS_CURRENCYlastDayWatched")).Date);

        // Earlier today, one short of the limit (the cool-down aside): offered, and the view is counted.
        data.otherCooldownTime = 0;
        Watched(Bonus, data.dailyLimit - 1, TodayAgo(60));
        Assert.True(ads.CheckShouldDisplayAd(Bonus));
        ads.WatchRewardedAd(Bonus, () => { });
        Assert.Equal(data.dailyLimit, PlayerPrefs.GetInt("POST_GAME_BONUS_CURRENCYtimesWatched"));

        // The limit is used: refused for the rest of the day, however long ago the last view was.
        Watched(Bonus, data.dailyLimit, TodayAgo(3 * 3600));
        Assert.False(ads.CheckShouldDisplayAd(Bonus));
        // The revive ad's negative limit is no limit.
        Watched(SoftFail, 50, TodayAgo(60));
        Assert.True(ads.CheckShouldDisplayAd(SoftFail));

        // A new day: offered again, and its first view starts the count again.
        Watched(Bonus, data.dailyLimit, 86400 + 60);
        Assert.True(ads.CheckShouldDisplayAd(Bonus));
        ads.WatchRewardedAd(Bonus, () => { });
        Assert.Equal(1, PlayerPrefs.GetInt("POST_GAME_BONUS_CURRENCYtimesWatched"));
    }

    [Theory]
    [InlineData(BundleCosts.PayerType.Payer, 1, true)]
    [InlineData(BundleCosts.PayerType.Payer, 0, false)]
    [InlineData(BundleCosts.PayerType.Nonpayer, 1, false)]
    [InlineData(BundleCosts.PayerType.Nonpayer, 0, true)]
    [InlineData(BundleCosts.PayerType.All, 1, true)]
    [InlineData(BundleCosts.PayerType.All, 0, true)]
    public void AnAdIsOfferedOnlyToThePayerTypeTheTableNames(BundleCosts.PayerType payerType, int isPayingPlayer, bool offered)
    {
        MopubManager ads = MenuAtLevel(3, ("isPayingPlayer", isPayingPlayer));
        AdDataCSV.database[SoftFail].payerType = payerType;
        Assert.Equal(offered, ads.CheckShouldDisplayAd(SoftFail));
    }

    [Fact]
    public void AnAdIsOfferedFromItsFirstLevelOn()
    {
        MopubManager ads = MenuAtLevel(3);
        AdDataCSV.database[Bonus].firstLevel = 4;
        Assert.False(ads.CheckShouldDisplayAd(Bonus));
        AdDataCSV.database[Bonus].firstLevel = 3;
        Assert.True(ads.CheckShouldDisplayAd(Bonus));
    }

    [Fact]
    public void TheFirstCoolDownFollowsTheFirstViewAndTheOtherTheLaterOnes()
    {
        MopubManager ads = MenuAtLevel(3);
        AdDataCSV.AdData data = AdDataCSV.database[Bonus];
        data.firstCooldownTime = 300;
        data.otherCooldownTime = 600;
        data.dailyLimit = 10;

        Watched(Bonus, 1, 0);
        Assert.False(ads.CheckShouldDisplayAd(Bonus));
        Watched(Bonus, 2, TodayAgo(400));
        Assert.False(ads.CheckShouldDisplayAd(Bonus));
        // 400 s after a first view (or a view yesterday): past the first cool-down.
        Watched(Bonus, 1, 400);
        Assert.True(ads.CheckShouldDisplayAd(Bonus));
        Watched(Bonus, 3, 700);
        Assert.True(ads.CheckShouldDisplayAd(Bonus));
        Watched(Bonus, 3, TodayAgo(500));
        Assert.False(ads.CheckShouldDisplayAd(Bonus));
    }

    [Fact]
    public void SoundIsOffWhileAVideoShowsAndAPauseHoldsTheVideoTillResumed()
    {
        MopubManager ads = MenuAtLevel(3);
        int rewards = 0;
        float volumeAtReward = -1f;
        Action<string> leaveTheApp = unit => Engine.Broadcast("OnApplicationPause", true);
        MCAdsManager.rewardedVideoAdDidAppearEvent += leaveTheApp;
        ads.WatchRewardedAd(SoftFail, () => { rewards++; volumeAtReward = AudioListener.volume; });
        MCAdsManager.rewardedVideoAdDidAppearEvent -= leaveTheApp;

        // Paused mid-video: it shows, silent, with no reward yet.
        Assert.Equal(0, rewards);
        Assert.Equal(0f, AudioListener.volume);

        Engine.Broadcast("OnApplicationPause", false);
        Assert.Equal(1, rewards);
        Assert.Equal(0f, volumeAtReward);
        Assert.Equal(1f, AudioListener.volume);
    }

    // Past the menu (which initialises the ads), a race on level 3 as the level map starts it, to the end of its countdown.
    // A short race: out of time after a few seconds, with the stars' targets as given.
    static Car Race(int target1Star, params (string key, int value)[] prefs)
    {
        OpenMenu(prefs);
        UnityEngine.Random.InitState(7);
        LevelsCSV.ReadVehicles();
        LevelsCSV.ReadLevels("Level_0", false);
        Global.CurrentLevelInfo = LevelsCSV.GetLevelInfo(3);
        Global.CurrentLevelInfo.finalRaceTime = 4;
        Global.CurrentLevelInfo.target1Star = target1Star;
        Engine.LoadSceneNow("Game");
        Run("wait 0.5\ntouch\nwait 2.2\ntouch\nwait 1.5");
        return Car.currentPlayer;
    }

    static void StepUntil(Func<bool> done)
    {
        for (int i = 0; i < 30 * 30 && !done(); i++) Engine.Step();
        Assert.True(done());
    }

    [Fact]
    public void TheReviveAdContinuesTheRace()
    {
        Car player = Race(100000, ("hasFailedBefore", 1));
        StepUntil(() => Program.Show().Contains("[ReviveAd]"));
        Assert.DoesNotContain("[ReviveGems]", Program.Show());

        Run("tap ReviveAd");
        Assert.Equal(1, PlayerPrefs.GetInt("SOFT_FAIL_CONTINUEtimesWatched"));
        Assert.Equal(1f, AudioListener.volume);
        Assert.True(player.GetRaceTime() > 0f);
        string shown = Program.Show();
        Assert.Contains("Screens: HUD", shown);
        Assert.DoesNotContain("ReviveTitle", shown);
        Run("wait 1");
        Assert.False(player.IsFinished());
    }

    [Fact]
    public void TheBonusAdAddsTheTablesShareOfTheRoundsCoins()
    {
        Car player = Race(100);
        // Lugnuts picked up on the way (the car's own count, as Cruz's ability adds them).
        player.AddLuggnuts(45, "cruz_ability");
        StepUntil(() => Program.Show().Contains("ResultsTitle: RACE COMPLETE"));
        int round = HUDController.instance.extraRewardCoinDifference;
        Assert.Equal(45, round);
        string shown = Program.Show();
        Assert.Contains("[DoubleCoins]", shown);
        Assert.Contains("DoubleCoinsAmount: " + round, shown);
        int coins = Inventory.LugnutCount();

        Run("tap DoubleCoins");
        Assert.Equal(coins + round * AdDataCSV.database[Bonus].adSpecificData / 100, Inventory.LugnutCount());
        Assert.DoesNotContain("[DoubleCoins]", Program.Show());
        Assert.Contains("CoinsDoubled: COINS DOUBLED", Program.Show());
        Assert.Equal(1, PlayerPrefs.GetInt("POST_GAME_BONUS_CURRENCYtimesWatched"));
    }
}
