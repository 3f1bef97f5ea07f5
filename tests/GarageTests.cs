/*
 * Drives the garage through the menu scene as a player would. ToGarage writes the prefs that skip
 * the age gate and tutorial and set the wallet, then loads MainMenu and taps through to the
 * garage. The tests then tap the upgrade, level-up, unlock, shop and gacha buttons and read the
 * results back from Inventory, PlayerPrefs and Program.Show. SetSteps is passed as morePrefs so
 * its keys are written before MainMenu loads. Store payment goes through AppStore.PayNextPurchase
 * and receipt replies through IAPVerificationManager.Receive, so the paid path runs without a
 * network.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GarageTests : GameTest
{
    /// <summary>
    /// Every per-car key in these tests is built from this id: "Blueprints_" + id, id + "_level",
    /// id + "_level_speed" and so on.
    /// </summary>
    const string McQueen = "Character_McQueen";

    public GarageTests()
    {
        // The car chosen in an earlier test outlasts its scene in Global, as it would outlast a race.
        Global.CurrentCarObject = null;
    }

    /// <summary>A player past the tutorial with a saved wallet goes from the title screen to the garage.</summary>
    static void ToGarage(int coins = 5000, int gems = 100, int blueprints = 0, Action morePrefs = null)
    {
        // These keys put the player past the age gate and the tutorial, so TapToPlay leads on to
        // the map and its ToGarage button.
        PlayerPrefs.SetInt("ShownAgeGate", 1);
        PlayerPrefs.SetInt("age", 30);
        PlayerPrefs.SetInt("playedTutorial", 6);
        // With the defaults the wallet holds 5000 coins and 100 gems, and McQueen has no
        // blueprints.
        PlayerPrefs.SetInt("currency_lugnuts", coins);
        PlayerPrefs.SetInt("currency_lightningBolts", gems);
        PlayerPrefs.SetInt("Blueprints_" + McQueen, blueprints);
        // morePrefs runs after the defaults, so it can override any of them, and before the scene
        // loads.
        morePrefs?.Invoke();
        Engine.LoadSceneNow("MainMenu");
        Run("wait 0.5\ntap TapToPlay\nwait 0.5\ntap ToGarage\nwait 0.5");
    }

    static GameObject Find(string name) { return GameObject.Find(name); }
    /// <summary>
    /// Reads the price label nested under a stat's upgrade button; it shows either a number or
    /// "MAX".
    /// </summary>
    static string Cost(string button) { return Find(button).transform.Find("UpgradeButtonLayout/UpgradeCostLayout/Txt_UpgradeCost").GetComponent<Text>().text; }
    /// <summary>
    /// A button that is on screen but locked is not live: UpgradeAccel showing 150 with only 120
    /// coins held is one such case.
    /// </summary>
    static bool Live(string button) { return Program.FindButton(button) != null; }

    /// <summary>
    /// Writes McQueen's star level and the three stat steps; the tests treat 4 as a stat's top
    /// step.
    /// </summary>
    static void SetSteps(int star, int speed, int accel, int boost)
    {
        PlayerPrefs.SetInt(McQueen + "_level", star);
        PlayerPrefs.SetInt(McQueen + "_level_speed", speed);
        PlayerPrefs.SetInt(McQueen + "_level_accel", accel);
        PlayerPrefs.SetInt(McQueen + "_level_boost", boost);
    }

    [Fact]
    public void UpgradeSpendsCoinsAndRaisesTheStepForGood()
    {
        ToGarage();
        Run("tap Upgrades\nwait 0.2");
        // Opening upgrades moves the input handler onto the upgrade view's position, and closing
        // moves it away again.
        Assert.Equal(InputHandler.instance.upgradeScreenView.position, InputHandler.instance.transform.position);
        Assert.Equal("150", Cost("UpgradeSpeed"));

        // One upgrade costs the 150 shown: 5000 - 150 = 4850. The speed step goes from 0 to 1, the
        // dial fills to a quarter (one step of four) and the next cost reads 200.
        Run("tap UpgradeSpeed\nwait 0.2");
        Assert.Equal(4850, Inventory.LugnutCount());
        Assert.Contains("Coins: 4850", Program.Show());
        Assert.Equal(1, PlayerPrefs.GetInt(McQueen + "_level_speed"));
        Assert.Equal(0.25f, Find("SpeedDial").GetComponent<Image>().fillAmount);
        Assert.Equal("200", Cost("UpgradeSpeed"));
        Assert.True(GarageScreenContainer.instance.speedUpgradeFX.activeSelf);

        Run("tap CloseUpgrades\nwait 0.2");
        Assert.Null(Find("UpgradeStats"));
        Assert.NotEqual(InputHandler.instance.upgradeScreenView.position, InputHandler.instance.transform.position);

        // Reloading prefs from disk checks that the step and balance were saved, not only held in
        // memory.
        PlayerPrefs.Reload();
        Assert.Equal(1, PlayerPrefs.GetInt(McQueen + "_level_speed"));
        Assert.Equal(4850, PlayerPrefs.GetInt("currency_lugnuts"));
    }

    [Fact]
    public void MaxedOrUnaffordableStatsCannotBeBought()
    {
        // Speed and boost at step 4 are maxed. Accel at step 0 costs 150 but only 120 coins are
        // held, and two blueprints are one short of a level-up.
        ToGarage(coins: 120, blueprints: 2, morePrefs: () => SetSteps(1, 4, 0, 4));
        Run("tap Upgrades\nwait 0.2");
        Assert.Equal("MAX", Cost("UpgradeSpeed"));
        Assert.False(Live("UpgradeSpeed"));
        Assert.Equal("150", Cost("UpgradeAccel"));
        Assert.False(Live("UpgradeAccel"));
        Assert.False(Live("LevelUp"));

        // Tapping buttons that are not live changes nothing: the balance stays 120 and the steps
        // stay as set.
        Run("tap UpgradeAccel\ntap UpgradeSpeed");
        Assert.Equal(120, Inventory.LugnutCount());
        Assert.Equal(0, PlayerPrefs.GetInt(McQueen + "_level_accel"));
        Assert.Equal(4, PlayerPrefs.GetInt(McQueen + "_level_speed"));
    }

    [Fact]
    public void CostsComeFromTheStarLevelsBlockOfSix()
    {
        // Star 2 starts at index 6 of each cost column: accel step 2 shows entry 9 (350), speed step 0 entry 7 (250).
        ToGarage(morePrefs: () => SetSteps(2, 0, 2, 0));
        Run("tap Upgrades\nwait 0.2");
        Assert.Equal("250", Cost("UpgradeSpeed"));
        Assert.Equal("350", Cost("UpgradeAccel"));
        // The star icons follow the _level pref: Star2 is present at star level 2 and Star3 is
        // not.
        Assert.True(Find("Star2") != null);
        Assert.Null(Find("Star3"));
    }

    [Fact]
    public void LevelUpNeedsAllStatsMaxedAndThreeBlueprintsBelowStarThree()
    {
        // CanLevelUp takes the star level, three stat steps and the blueprint count. It refuses at
        // star 3, with fewer than 3 blueprints, or with any stat below 4.
        Assert.True(CarUpgrades.CanLevelUp(1, 4, 4, 4, 3));
        Assert.True(CarUpgrades.CanLevelUp(2, 4, 4, 4, 5));
        Assert.False(CarUpgrades.CanLevelUp(3, 4, 4, 4, 5));
        Assert.False(CarUpgrades.CanLevelUp(1, 4, 4, 4, 2));
        Assert.False(CarUpgrades.CanLevelUp(1, 3, 4, 4, 3));
        Assert.False(CarUpgrades.CanLevelUp(1, 4, 3, 4, 3));
        Assert.False(CarUpgrades.CanLevelUp(1, 4, 4, 3, 3));
    }

    [Fact]
    public void LevelUpSpendsThreeBlueprintsAndRaisesTheStarThroughItsScreen()
    {
        // Three blueprints with every stat maxed at star 1 meet CanLevelUp, so LevelUp is
        // tappable.
        ToGarage(blueprints: 3, morePrefs: () => SetSteps(1, 4, 4, 4));
        Run("tap Upgrades\nwait 0.2\ntap LevelUp\nwait 0.3");
        // Levelling up uses all three blueprints, raises the star to 2, resets the speed step to 0
        // and swaps the upgrade panel for the level-up screen.
        Assert.Equal(0, Inventory.BlueprintCount(McQueen));
        Assert.Equal(2, PlayerPrefs.GetInt(McQueen + "_level"));
        Assert.Equal(0, PlayerPrefs.GetInt(McQueen + "_level_speed"));
        string shown = Program.Show();
        Assert.Contains("UnlockLvlUp", shown);
        Assert.DoesNotContain("GarageUpgrades", shown);
        Assert.Contains("LevelUpCarName: McQueen", shown);
        Assert.Contains("LevelledUpText", shown);

        // Continuing returns to the upgrades panel priced from star 2's block, so the speed cost
        // is 250.
        Run("tap LevelUpContinue\nwait 0.2");
        Assert.Contains("GarageUpgrades", Program.Show());
        Assert.True(Find("Star2") != null);
        Assert.Equal("250", Cost("UpgradeSpeed"));
    }

    [Fact]
    public void UpgradeTutorialStepsRunOnTheirSteps()
    {
        ToGarage();
        // This is written after the garage has loaded and still takes effect, so the tutorial step
        // is read no earlier than when Upgrades opens.
        PlayerPrefs.SetInt("playedTutorial", 1);
        Run("tap Upgrades\nwait 0.2");
        // At step 1 only speed can be upgraded and there is no close button, so the player has to
        // buy that upgrade.
        Assert.True(Live("UpgradeSpeed"));
        Assert.False(Live("UpgradeAccel"));
        Assert.False(Live("UpgradeBoost"));
        Assert.Null(Find("CloseUpgrades"));
        Run("tap UpgradeSpeed\nwait 0.2");
        // The speed purchase moves the tutorial to step 2 and sets upgradedSpeedFTUEComplete,
        // which brings back the close button with its pointing hand.
        Assert.Equal(2, PlayerPrefs.GetInt("playedTutorial"));
        Assert.Equal(1, PlayerPrefs.GetInt("upgradedSpeedFTUEComplete"));
        Assert.True(Live("CloseUpgrades"));
        Assert.True(MenuFTUEContainer.instance.closeButtonFTUEHand.activeSelf);
        Run("tap CloseUpgrades\nwait 0.2");
        // After closing at this step, the Upgrades button is no longer tappable.
        Assert.False(Live("Upgrades"));

        // Step 4: a car that can level up locks everything but the level-up; levelling up moves on to step 5.
        ToGarage(blueprints: 3, morePrefs: () => SetSteps(1, 4, 4, 4));
        PlayerPrefs.SetInt("playedTutorial", 4);
        Run("tap Upgrades\nwait 0.2");
        Assert.Null(Find("CloseUpgrades"));
        Assert.True(MenuFTUEContainer.instance.levelUpFTUEHand.activeSelf);
        Run("tap LevelUp\nwait 0.2");
        // Levelling up moves playedTutorial from 4 to 5 and hides the level-up hand.
        Assert.Equal(5, PlayerPrefs.GetInt("playedTutorial"));
        Assert.False(MenuFTUEContainer.instance.levelUpFTUEHand.activeSelf);
    }

    [Fact]
    public void UnlockMomentSelectsAndUnlocksTheCarToUnlock()
    {
        // A carToUnlock with three Cruz blueprints starts the unlock moment when the menu loads:
        // the garage selects index 2 and shows "Cruz" before the car's own key exists.
        PlayerPrefs.SetString("carToUnlock", "Character_Cruz");
        PlayerPrefs.SetInt("Blueprints_Character_Cruz", 3);
        Engine.LoadSceneNow("MainMenu");
        Run("wait 0.5");
        Assert.Equal(2, Garage.instance.CurrentCarIndex());
        Assert.Equal("Cruz", UnityEngine.Object.FindObjectOfType<UnlockCarMoment>().carName.text);
        Assert.False(PlayerPrefs.HasKey("Character_Cruz"));

        // The car's key becomes 1 only after the moment plays out. Continuing clears carToUnlock,
        // uses the three blueprints and leads on to the saga map.
        Run("wait 2.5");
        Assert.Equal(1, PlayerPrefs.GetInt("Character_Cruz"));
        Assert.True(Live("UnlockContinue"));
        Run("tap UnlockContinue\nwait 0.2");
        Assert.Equal("", PlayerPrefs.GetString("carToUnlock"));
        Assert.Equal(0, Inventory.BlueprintCount("Character_Cruz"));
        Assert.Contains("SagaMap", Program.Show());
    }

    [Fact]
    public void UnlockWithGemsSpendsThePriceOnlyWhenCovered()
    {
        ToGarage(gems: 20);
        // With 20 gems UnlockWithGems is not tappable and UnlockLocked shows instead.
        Assert.False(Live("UnlockWithGems"));
        Assert.True(Find("UnlockLocked") != null);

        // ToGarage loads the menu again. The next car costs 50, so 100 - 50 = 50 gems remain and
        // Character_JacksonStorm is set to 1.
        ToGarage(gems: 100);
        Run("tap GarageNext\nwait 0.2");
        Assert.Contains("UnlockPrice: 50", Program.Show());
        Run("tap UnlockWithGems\nwait 0.2");
        Assert.Equal(50, Inventory.LightningBoltCount());
        Assert.Equal(1, PlayerPrefs.GetInt("Character_JacksonStorm"));
        Assert.True(GarageScreenContainer.instance.unlockCarPFX.activeSelf);
    }

    [Fact]
    public void GarageBarsLightTheShownCarsStats()
    {
        ToGarage();
        // The stats line counts the lit notches on each bar for the shown car; five GarageNext
        // taps reach River Scott, whose boost bar lights 2 rather than 10.
        Assert.Contains("CarStats: speed 10, accel 0, boost 10, boost time 5 notches lit", Program.Show());
        Run(string.Concat(Enumerable.Repeat("tap GarageNext\n", 5)));
        Assert.Contains("GarageCarName: River Scott", Program.Show());
        Assert.Contains("CarStats: speed 10, accel 0, boost 2, boost time 5 notches lit", Program.Show());
    }

    [Fact]
    public void GachaBoughtWithGemsGrantsItsRollAndRevealsItOnTaps()
    {
        // A fixed seed makes the roll repeatable, but the expected amounts are read back from
        // Global.CurrentLevelInfo rather than written in.
        UnityEngine.Random.InitState(11);
        ToGarage(gems: 100);
        Run("tap Shop\nwait 0.2");
        Assert.Contains("GachaCost: 20", Program.Show());
        // The box is granted as soon as it is bought: 100 - 20 = 80 gems, plus the rolled gems,
        // coins and McQueen blueprints.
        Run("tap BuyGacha\nwait 0.1");

        LevelInfo box = Global.CurrentLevelInfo;
        Assert.Equal(McQueen, box.gachaBlueprintOwner);
        Assert.Equal(80 + box.gachaLightning, Inventory.LightningBoltCount());
        Assert.Equal(5000 + box.gachaLugnuts, Inventory.LugnutCount());
        Assert.Equal(box.gachaBlueprints, Inventory.BlueprintCount(McQueen));
        // A second BuyGacha while the box is still open is ignored, and the gem count does not
        // move.
        Run("tap BuyGacha\nwait 0.1");
        Assert.Equal(80 + box.gachaLightning, Inventory.LightningBoltCount());

        Assert.Contains("TapToOpenText", Program.Show());
        Run("wait 0.5\ntouch\nwait 2");
        Assert.Contains("CoinRewardAmount: " + box.gachaLugnuts, Program.Show());
        // Skipping the coins leads on to the gems, not past them.
        Run("tap SkipStage\nwait 0.1");
        Assert.Contains("GemRewardAmount: " + box.gachaLightning, Program.Show());
        // Touches and skips alternate until the summary appears. The loop is capped at 20 rounds,
        // so a reveal that never ends fails the assert below instead of hanging.
        for (int i = 0; i < 20 && Find("RewardSummary") == null; i++)
            Run(i % 2 == 0 ? "touch\nwait 0.6" : "tap SkipStage\nwait 0.6");
        Assert.True(Find("RewardSummary") != null);
        Run("tap CloseGacha\nwait 0.1");
        Assert.Null(Find("GachaCanvas"));

        // Closed, the box is gone: a second one is bought in the same visit, and the menu answers taps again.
        int gems = Inventory.LightningBoltCount();
        Run("tap BuyGacha\nwait 0.1");
        // The second box again costs 20 and adds its own roll, read from the new CurrentLevelInfo.
        Assert.Equal(gems - 20 + Global.CurrentLevelInfo.gachaLightning, Inventory.LightningBoltCount());
        Assert.Contains("TapToOpenText", Program.Show());
        for (int i = 0; i < 20 && Find("RewardSummary") == null; i++) Run("touch\nwait 0.6");
        Run("tap CloseGacha\nwait 0.1\ntap CloseShop\ntap BackToMap\nwait 0.2");
        // Reaching the saga map panel shows the menu took taps again after the gacha closed.
        Assert.True(PanelManager.Instance.panels[(int)PanelID.SagaMap].gameObject.activeSelf);
    }

    [Fact]
    public void GachaRollsStayWithinTheirRow_TheStoresBoxOpensForNoGems()
    {
        ToGarage(gems: 100);
        Run("tap Shop\nwait 0.2");
        // The store box is opened by calling PurchaseFromStore directly. Gems only gain the roll,
        // so nothing is charged for it.
        UnityEngine.Object.FindObjectOfType<GachaPurchase>().PurchaseFromStore();
        Run("wait 0.1");
        LevelInfo box = Global.CurrentLevelInfo;
        Assert.Contains(box.gachaLugnuts, new[] { 100, 500 });
        Assert.Equal(100 + box.gachaLightning, Inventory.LightningBoltCount());
        Assert.Equal(box.gachaBlueprints, Inventory.BlueprintCount(box.gachaBlueprintOwner));
        Assert.Contains("TapToOpenText", Program.Show());

        LevelInfo info = new LevelInfo { gachaBlueprintOwner = McQueen };
        // Two hundred seeds check that each zone's rolls stay within its row. The Gems zone gives
        // 200 or 1000 coins and 5 or 20 gems, with blueprints and the three boosters together at
        // most 3. The Store zone gives 100 or 500 coins and 2 or 10 gems.
        for (int seed = 0; seed < 200; seed++)
        {
            UnityEngine.Random.InitState(seed);
            info.GenerateGacha(GachaZoneType.Gems);
            Assert.Contains(info.gachaLugnuts, new[] { 200, 1000 });
            Assert.Contains(info.gachaLightning, new[] { 5, 20 });
            Assert.InRange(info.gachaBlueprints, 0, 3);
            Assert.InRange(info.gachaMagnets + info.gachaPickupMultiplier + info.gachaFullBoost, 0, 3);
            info.GenerateGacha(GachaZoneType.Store);
            Assert.Contains(info.gachaLugnuts, new[] { 100, 500 });
            Assert.Contains(info.gachaLightning, new[] { 2, 10 });
            // A level's "random" cells, rolled as the level table loads.
            LevelsCSV.ReadLevels("Level_0", true);
            // Reading the table again for each seed rolls level 3's random cells afresh: 50 or 200
            // coins, 0 or 5 gems and at most one magnet.
            LevelInfo level = LevelsCSV.GetLevelInfo(3);
            Assert.Contains(level.gachaLugnuts, new[] { 50, 200 });
            Assert.Contains(level.gachaLightning, new[] { 0, 5 });
            Assert.InRange(level.gachaMagnets, 0, 1);
        }
    }

    [Fact]
    public void ShopPurchaseTheStoreLeavesUnpaidGrantsNothing()
    {
        ToGarage();
        var log = new System.Collections.Generic.List<string>();
        // Debug.logged gathers every line logged while the shop opens, so any exception logged
        // there fails the assert below.
        Debug.logged += log.Add;
        Run("tap Shop\nwait 0.2");
        Debug.logged -= log.Add;
        // Analytics are off by default: the shop opens all the same.
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
        string shop = Program.Show();
        Assert.Contains("DealPrice: " + Scenes.BundlePrice, shop);
        Assert.Contains("DealName: " + LocManager.Instance.Get(CarsIAPManager.instance.bundleToDisplay.locDocIndex), shop);

        // With no payment queued in AppStore, confirming shows the failed panel and skips
        // verification. The wallet, the purchase count and the gacha are left untouched.
        Run("tap BuyDeal\nwait 0.1\ntap ConfirmPurchase\nwait 0.2");
        Assert.True(Find("PurchaseFailedPanel") != null);
        Assert.Null(Find("VerifyingPanel"));
        Assert.Equal(5000, Inventory.LugnutCount());
        Assert.Equal(100, Inventory.LightningBoltCount());
        Assert.Equal(0, PlayerPrefs.GetInt("purchasesOf" + CarsIAPManager.instance.bundleToDisplay.productID));
        Assert.Null(GachaHandler.instance);
    }

    [Fact]
    public void OpeningAMysteryBoxUsesOneUp()
    {
        Inventory.AddMysteryBox(2);
        // Using one box out of two leaves 1 saved under MysteryBoxes.
        Inventory.UseMysteryBox();
        Assert.Equal(1, PlayerPrefs.GetInt("MysteryBoxes"));
    }

    [Fact]
    public void PaidAndVerifiedShopPurchaseGrantsTheBundleAndOpensItsGacha()
    {
        ToGarage();
        Run("tap Shop\nwait 0.2");
        BundleCosts.BundleInfo bundle = CarsIAPManager.instance.bundleToDisplay;
        // The store accepts the next purchase, but nothing is granted until verification: coins
        // stay at 5000 while VerifyingPanel shows.
        AppStore.PayNextPurchase();
        Run("tap BuyDeal\nwait 0.1\ntap ConfirmPurchase\nwait 0.2");
        Assert.True(Find("VerifyingPanel") != null);
        Assert.Equal(5000, Inventory.LugnutCount());

        // A code 0 reply completes the purchase. Each bundle item is added to the wallet or to the
        // gacha owner's blueprints, the purchase count becomes 1 and a gacha opens.
        UnityEngine.Object.FindObjectOfType<IAPVerificationManager>().Receive("{\"code\":0,\"name\":\"OK\",\"message\":\"Verified\"}");
        Run("wait 0.2");
        for (int i = 0; i < bundle.itemTypes.Length; i++)
        {
            if (bundle.itemTypes[i] == BundleCosts.ItemType.Coins) Assert.Equal(5000 + bundle.quantities[i], Inventory.LugnutCount());
            if (bundle.itemTypes[i] == BundleCosts.ItemType.Gems) Assert.Equal(100 + bundle.quantities[i], Inventory.LightningBoltCount());
            if (bundle.itemTypes[i] == BundleCosts.ItemType.Blueprints) Assert.Equal(bundle.quantities[i], Inventory.BlueprintCount(Global.CurrentLevelInfo.gachaBlueprintOwner));
        }
        Assert.Equal(1, PlayerPrefs.GetInt("purchasesOf" + bundle.productID));
        Assert.NotNull(GachaHandler.instance);
        Assert.Null(Find("VerifyingPanel"));
    }

    [Fact]
    public void VerificationSucceedsOnlyForCodeZero()
    {
        ToGarage();
        Run("tap Shop\nwait 0.2");
        string product = CarsIAPManager.instance.bundleToDisplay.productID;
        IAPVerificationManager verifier = UnityEngine.Object.FindObjectOfType<IAPVerificationManager>();

        // A reply with no paid purchase waiting is ignored.
        verifier.Receive("{\"code\":0,\"name\":\"OK\",\"message\":\"Verified\"}");
        Assert.Equal(5000, Inventory.LugnutCount());

        // A nonzero code and a reply with no code both fail: the failed panel shows and nothing is
        // granted. FailedOk dismisses the panel before the next round.
        foreach (string reply in new[] { "{\"code\":2,\"name\":\"Invalid\",\"message\":\"Bad receipt\"}", "{\"name\":\"OK\",\"message\":\"Verified\"}" })
        {
            AppStore.PayNextPurchase();
            Run("tap BuyDeal\nwait 0.1\ntap ConfirmPurchase\nwait 0.1");
            verifier.Receive(reply);
            Run("wait 0.1");
            Assert.True(Find("PurchaseFailedPanel") != null);
            Assert.Equal(5000, Inventory.LugnutCount());
            Assert.Equal(100, Inventory.LightningBoltCount());
            Assert.Equal(0, PlayerPrefs.GetInt("purchasesOf" + product));
            Run("tap FailedOk");
        }
    }
}
