// The garage's screens of the MainMenu scene: upgrades, star level-up, car unlocks, the gacha offer and the shop;
// and the gacha scene prefab (Prefabs/GachaScene).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The price the app store lists for each of the shop's bundles.
    public const string BundlePrice = "$4.99";

    /// <summary>
    /// Each car's blueprint sprite path comes from its name, with "Character_" swapped for "BP_":
    /// "Character_Cruz" loads "UI/Blueprints/BP_Cruz". BlueprintSprites builds its entries in this
    /// order.
    /// </summary>
    static readonly string[] carNames =
    {
        "Character_McQueen", "Character_JacksonStorm", "Character_Cruz", "Character_DJ", "Character_Mater",
        "Character_RiverScott", "Character_Ramone", "Character_Louise", "Character_Broadside", "Character_APB",
    };

    /// <summary>Builds the garage stage's effects, the upgrade screen (GarageUpgrades panel), the level-up (UnlockLvlUp)
    /// and unlock (UnlockCar) screens, the unlock-for-gems button, the shop with its gacha offer and the receipt
    /// checker, under the MainMenu canvas.</summary>
    public static void GarageScreens(MenuLogic menu, PanelManager panels, Transform canvas)
    {
        // The garage stage's effects: wakes with the stage when the garage is shown.
        Garage garage = menu.GetComponent<Garage>();
        // The container is parented under garage.garageObject, so MainMenu must assign that field
        // before it calls this method. The Garage is fetched from the MenuLogic's own object, so
        // both components must share it; MainMenu adds both to the canvas.
        GarageScreenContainer container = Add<GarageScreenContainer>("GarageScreenContainer", garage.garageObject.transform);
        // Effect returns inactive objects, so every stage effect starts switched off.
        container.levelUpParticles = Effect("LevelUpParticles", container.transform);
        // The decal renderer gets no mesh or material here.
        container.decalRenderer = Add<MeshRenderer>("Decal", container.transform);
        container.washObject = Effect("Wash", container.transform);
        container.speedUpgradeFX = Effect("SpeedUpgradeFX", container.transform);
        container.accelUpgradeFX = Effect("AccelUpgradeFX", container.transform);
        container.abilityUpgradeFX = Effect("AbilityUpgradeFX", container.transform);
        container.unlockCarPFX = Effect("UnlockCarPFX", container.transform);

        // The upgrade screen opens over the garage screen.
        Transform upgradeScreen = panels.panels[(int)PanelID.GarageUpgrades].transform;
        // The garage screen is passed in so that the upgrade screen's close button can show it
        // again.
        UpgradeScreen(menu, upgradeScreen, panels.panels[(int)PanelID.Garage].gameObject);
        // MenuButton already gave this button OnUpgradeButtonPushedFTUE. Listeners run in the
        // order they were added, so that FTUE handler runs before the panel opens.
        menu.upgradesButton.onClick.AddListener(() => upgradeScreen.gameObject.SetActive(true));
        LevelUpScreen(panels.panels[(int)PanelID.UnlockLvlUp].transform);
        UnlockCarScreen(panels.panels[(int)PanelID.UnlockCar].transform);

        // On the garage screen: unlocks the car on show for gems.
        Button unlock = Add<Button>("UnlockWithGems", panels.panels[(int)PanelID.Garage].transform);
        unlock.gameObject.AddComponent<Image>();
        // The unlock component gets its price text and locked overlay as children of the button,
        // and the click goes straight to its Clicked method.
        UnlockCarWithGems withGems = unlock.gameObject.AddComponent<UnlockCarWithGems>();
        withGems.price = Add<Text>("UnlockPrice", unlock.transform);
        withGems.lockedObject = UI("UnlockLocked", unlock.transform);
        unlock.onClick.AddListener(withGems.Clicked);

        // Shop binds menu.shopButton and menu.buyCoinsButton. MainMenu creates both in its top bar
        // before it calls this method.
        Shop(menu, canvas);

        // The receipt check's native replies are sent to this object by its name.
        Node("IAPVerificationManager", null).AddComponent<IAPVerificationManager>();
    }

    /// <summary>
    /// Builds the CarUpgrades stats screen inside the GarageUpgrades panel. The panel itself stays
    /// the object that opens and closes.
    /// </summary>
    static void UpgradeScreen(MenuLogic menu, Transform panel, GameObject garageScreen)
    {
        panel.gameObject.AddComponent<UpgradesCameraSwitcher>();
        GameObject screen = UI("UpgradeStats", panel);
        CarUpgrades upgrades = screen.AddComponent<CarUpgrades>();

        upgrades.textCarName = Add<Text>("UpgradeCarName", screen.transform);
        GameObject stars = UI("StarLevel", screen.transform);
        // Range(1, 3) yields 1, 2, 3, giving Star1 to Star3. Each one shows "*" and is stored as
        // its GameObject rather than its Text.
        upgrades.levelStars = Enumerable.Range(1, 3).Select(i => Add<Text>("Star" + i, stars.transform)).Select(star => { star.text = "*"; return star.gameObject; }).ToArray();

        // StatRow writes the value text, bar and effect straight into the CarUpgrades fields
        // through its out parameters, and returns the row's upgrade button.
        upgrades.buttonUpgradeSpeed = StatRow(screen.transform, "Speed", DialType.Speed, out upgrades.textTopSpeed, out upgrades.bar_speed, out upgrades.upgradeSpeedFX);
        upgrades.buttonUpgradeAccel = StatRow(screen.transform, "Accel", DialType.Accel, out upgrades.textTopAccel, out upgrades.bar_accel, out upgrades.upgradeAccelFX);
        // The boost row pairs DialType.Special with the upgradeSpecialFX field.
        upgrades.buttonUpgradeBoost = StatRow(screen.transform, "Boost", DialType.Special, out upgrades.textTopBoost, out upgrades.bar_boost, out upgrades.upgradeSpecialFX);
        upgrades.buttonUpgradeSpeed.onClick.AddListener(upgrades.UpgradeSpeed);
        upgrades.buttonUpgradeAccel.onClick.AddListener(upgrades.UpgradeAcceleration);
        upgrades.buttonUpgradeBoost.onClick.AddListener(upgrades.UpgradeBoost);

        // Blueprints towards the next star level.
        GameObject blueprints = UI("Blueprints", screen.transform);
        upgrades.textBlueprintCountA = Add<Text>("BlueprintCount", blueprints.transform);
        upgrades.textBlueprintCountB = Add<Text>("BlueprintsNeeded", blueprints.transform);
        // There are three icons, BlueprintIcon1 to BlueprintIcon3.
        upgrades.bpIcons = Enumerable.Range(1, 3).Select(i => Add<Image>("BlueprintIcon" + i, blueprints.transform)).ToArray();
        // Each icon gets a "Filled" child, so bpIconsToEnable lines up index for index with
        // bpIcons.
        upgrades.bpIconsToEnable = upgrades.bpIcons.Select(icon => UI("Filled", icon.transform)).ToArray();
        // Each call builds a new array, so this screen and the gacha scene hold separate copies.
        upgrades.bpSprites = BlueprintSprites();

        upgrades.buttonLevelUp = Add<Button>("LevelUp", screen.transform);
        upgrades.buttonLevelUp.gameObject.AddComponent<Image>();
        upgrades.buttonLevelUp.onClick.AddListener(upgrades.LevelUp);

        upgrades.closeButton = Add<Button>("CloseUpgrades", screen.transform);
        upgrades.closeButton.gameObject.AddComponent<Image>();
        // Close listeners run in order: hide the upgrade panel, reshow the garage screen, then
        // tell the menu's FTUE that upgrades were closed.
        upgrades.closeButton.onClick.AddListener(() => panel.gameObject.SetActive(false));
        upgrades.closeButton.onClick.AddListener(() => garageScreen.SetActive(true));
        upgrades.closeButton.onClick.AddListener(menu.OnClosedUpgradesFTUE);
    }

    /// <summary>One stat: its value, bar and dial, and the upgrade button with its cost text and effect.</summary>
    static Button StatRow(Transform screen, string stat, DialType dialType, out Text value, out Image bar, out ParticleSystem fx)
    {
        // Every child name comes from the stat. For "Speed" these are SpeedRow, TopSpeed,
        // SpeedBar, SpeedDial and UpgradeSpeed.
        GameObject row = UI(stat + "Row", screen);
        value = Add<Text>("Top" + stat, row.transform);
        bar = Add<Image>(stat + "Bar", row.transform);
        Image dial = Add<Image>(stat + "Dial", row.transform);
        // The dial is kept in the row only; its DialFill is told which stat it follows.
        dial.gameObject.AddComponent<DialFill>().dialType = dialType;

        Button button = Add<Button>("Upgrade" + stat, row.transform);
        button.gameObject.AddComponent<Image>();
        button.gameObject.AddComponent<Animator>();
        GameObject layout = UI("UpgradeButtonLayout", button.transform);
        GameObject costLayout = UI("UpgradeCostLayout", layout.transform);
        // The cost text is stored in no field here; it stays at this nested path under the button.
        Add<Text>("Txt_UpgradeCost", costLayout.transform);
        fx = Add<ParticleSystem>("UpgradeFX", button.transform);
        // The upgrade effect starts inactive.
        fx.gameObject.SetActive(false);
        return button;
    }

    /// <summary>
    /// Gives one entry per name in carNames, pairing the name with its sprite from Resources.
    /// </summary>
    static BlueprintSprite[] BlueprintSprites()
    {
        return carNames.Select(car => new BlueprintSprite
        {
            carName = car,
            blueprintSprite = Resources.Load<Sprite>("UI/Blueprints/" + car.Replace("Character_", "BP_")),
        }).ToArray();
    }

    static void LevelUpScreen(Transform panel)
    {
        // The level-up component lives on the panel itself. Its two banner texts are stored as
        // GameObjects with fixed English strings.
        UnlockLevelUp levelUp = panel.gameObject.AddComponent<UnlockLevelUp>();
        levelUp.carName = Add<Text>("LevelUpCarName", panel);
        levelUp.levelledUpText = Add<Text>("LevelledUpText", panel).gameObject;
        levelUp.levelledUpText.GetComponent<Text>().text = "LEVEL UP!";
        levelUp.unlockedText = Add<Text>("UnlockedText", panel).gameObject;
        levelUp.unlockedText.GetComponent<Text>().text = "UNLOCKED!";
        Button next = Add<Button>("LevelUpContinue", panel);
        next.gameObject.AddComponent<Image>();
        next.onClick.AddListener(levelUp.ContinueButton);
    }

    static void UnlockCarScreen(Transform panel)
    {
        // Everything except the component sits under UnlockContainer, so the container can be
        // shown or hidden as one piece.
        UnlockCarMoment moment = panel.gameObject.AddComponent<UnlockCarMoment>();
        moment.container = UI("UnlockContainer", panel);
        moment.carName = Add<Text>("UnlockCarName", moment.container.transform);
        Add<Text>("UnlockedCarText", moment.container.transform).text = "NEW CAR UNLOCKED!";
        Button next = Add<Button>("UnlockContinue", moment.container.transform);
        next.gameObject.AddComponent<Image>();
        next.onClick.AddListener(moment.ContinueButton);
    }

    static void Shop(MenuLogic menu, Transform canvas)
    {
        // The shop starts hidden and opens only through the top bar's listeners.
        GameObject shop = UI("Shop", canvas);
        shop.SetActive(false);
        ShopPanel panel = shop.AddComponent<ShopPanel>();
        // Each opener is bound only if it exists. Both open the same shop object.
        if (menu.shopButton != null) menu.shopButton.onClick.AddListener(() => shop.SetActive(true));
        if (menu.buyCoinsButton != null) menu.buyCoinsButton.onClick.AddListener(() => shop.SetActive(true));
        Button close = Add<Button>("CloseShop", shop.transform);
        close.onClick.AddListener(() => shop.SetActive(false));

        // The bundle on offer.
        GameObject tile = UI("StarterPackDeal", shop.transform);
        // This is the one deal tile. panel.deals gets an array holding just this deal.
        ShopDeal deal = tile.AddComponent<ShopDeal>();
        deal.dealName = "StarterPack";
        deal.container = UI("DealContainer", tile.transform);
        deal.image = Add<Image>("DealImage", deal.container.transform);
        deal.nameText = Add<Text>("DealName", deal.container.transform);
        deal.costText = Add<Text>("DealPrice", deal.container.transform);
        Button buy = Add<Button>("BuyDeal", deal.container.transform);
        buy.onClick.AddListener(deal.Purchase);
        panel.deals = new[] { deal };

        // Each status panel (confirm, verifying, success, failed) starts hidden. Confirm forwards
        // to the ShopPanel, and the other buttons only hide their own panel.
        panel.confirmationPanel = UI("ConfirmPanel", shop.transform);
        panel.confirmationPanel.SetActive(false);
        Add<Button>("ConfirmPurchase", panel.confirmationPanel.transform).onClick.AddListener(panel.ConfirmPurchase);
        Add<Button>("CancelPurchase", panel.confirmationPanel.transform).onClick.AddListener(() => panel.confirmationPanel.SetActive(false));

        panel.verifyingPanel = UI("VerifyingPanel", shop.transform);
        panel.verifyingPanel.SetActive(false);
        Add<Text>("VerifyingText", panel.verifyingPanel.transform).text = "VERIFYING PURCHASE...";

        panel.purchaseSuccessfulPanel = UI("PurchaseSuccessPanel", shop.transform);
        panel.purchaseSuccessfulPanel.SetActive(false);
        Add<Text>("PurchaseSuccessText", panel.purchaseSuccessfulPanel.transform).text = "PURCHASE SUCCESSFUL";
        Add<Button>("SuccessOk", panel.purchaseSuccessfulPanel.transform).onClick.AddListener(() => panel.purchaseSuccessfulPanel.SetActive(false));

        panel.purchaseFailedPanel = UI("PurchaseFailedPanel", shop.transform);
        panel.purchaseFailedPanel.SetActive(false);
        Add<Text>("PurchaseFailedText", panel.purchaseFailedPanel.transform).text = "PURCHASE FAILED";
        Add<Button>("FailedOk", panel.purchaseFailedPanel.transform).onClick.AddListener(() => panel.purchaseFailedPanel.SetActive(false));

        // The reward box sold for gems.
        GameObject offer = UI("GachaOffer", shop.transform);
        // The gacha offer is priced in gems, and its buy button calls GachaPurchase.Purchase.
        GachaPurchase gacha = offer.AddComponent<GachaPurchase>();
        gacha.type = GachaZoneType.Gems;
        gacha.costText = Add<Text>("GachaCost", offer.transform);
        Add<Button>("BuyGacha", offer.transform).onClick.AddListener(gacha.Purchase);

        // The bundles the shop offers (CarsIAPManager's editor values), and the store's listing of them at their prices.
        foreach (CarsIAPManager iap in UnityEngine.Object.FindObjectsOfType<CarsIAPManager>())
        {
            // Default bundles are filled in only when a manager has none. MainMenu creates its
            // CarsIAPManager with an empty array, so on that path this default is the one used.
            if (iap.bundles == null || iap.bundles.Length == 0)
            {
                iap.bundles = new[]
                {
                    new BundleCosts.BundleInfo
                    {
                        // The quantities line up by index with itemTypes: 2500 coins, 50 gems, 3
                        // blueprints, and 2 each of magnet, boost and pickup.
                        productID = "starter_pack", androidProductID = "starter_pack_android",
                        uiArtBundle = "uisprites", uiArtPath = "UI/Shop/StarterPack",
                        locDocIndex = 5,
                        itemTypes = new[] { BundleCosts.ItemType.Coins, BundleCosts.ItemType.Gems, BundleCosts.ItemType.Blueprints,
                            BundleCosts.ItemType.Magnet, BundleCosts.ItemType.Boost, BundleCosts.ItemType.Pickup },
                        quantities = new[] { 2500, 50, 3, 2, 2, 2 },
                    },
                };
            }
            // Both the store ID and the Android ID of each bundle are listed at the same
            // BundlePrice. If FindObjectsOfType finds no manager, no products are added.
            foreach (BundleCosts.BundleInfo bundle in iap.bundles)
            {
                AppStore.AddProduct(bundle.productID, BundlePrice);
                AppStore.AddProduct(bundle.androidProductID, BundlePrice);
            }
        }
    }

    static GameObject Effect(string name, Transform parent)
    {
        // A bare ParticleSystem on its own object, switched off, so it plays only once something
        // activates it.
        ParticleSystem fx = Add<ParticleSystem>(name, parent);
        fx.gameObject.SetActive(false);
        return fx.gameObject;
    }

    /// <summary>The reward box scene, instantiated by the menu's gacha offers, the shop and the race's end.</summary>
    public static void RegisterGacha()
    {
        // The scene is built as a prefab. Every reference below points inside root, so each
        // instance gets its own copies.
        GameObject root = Engine.NewPrefab("GachaScene");
        GachaHandler gacha = root.AddComponent<GachaHandler>();

        gacha.gachaBoxAnim = Add<Animator>("GachaBox", root.transform);
        PlayParticleEffect particles = gacha.gachaBoxAnim.gameObject.AddComponent<PlayParticleEffect>();
        // Coin and gem targets are the default particle targets. The one blueprint target starts
        // inactive.
        particles.defaultTargets = new[] { Node("CoinTarget", gacha.gachaBoxAnim.transform), Node("GemTarget", gacha.gachaBoxAnim.transform) };
        particles.blueprintTargets = new[] { Node("BlueprintTarget", gacha.gachaBoxAnim.transform) };
        particles.blueprintTargets[0].SetActive(false);
        gacha.cameraAnim = Add<Animator>("GachaCamera", root.transform);
        // The camera sits on the animated object, so the camera animation moves the view itself.
        gacha.cameraAnim.gameObject.AddComponent<Camera>();

        GameObject ui = UI("GachaCanvas", root.transform);
        // One CanvasGroup on the canvas root covers every reward panel below it.
        gacha.cg = ui.AddComponent<CanvasGroup>();

        gacha.firstPanel = RewardPanel("GachaTapToOpen", ui.transform);
        Add<Text>("TapToOpenText", gacha.firstPanel.transform).text = "TAP TO OPEN";
        // The overload adds "<name>Amount" and "<name>Total" texts; "CoinReward" gives
        // CoinRewardAmount and CoinRewardTotal. Like every reward panel, it starts inactive.
        gacha.lugnutPanel = RewardPanel("CoinReward", ui.transform, out gacha.lugnutReward, out gacha.lugnutTotal);
        gacha.gemPanel = RewardPanel("GemReward", ui.transform, out gacha.gemReward, out gacha.gemTotal);
        gacha.boost1Panel = RewardPanel("MagnetReward", ui.transform, out gacha.boost1Reward, out gacha.boost1Total);
        gacha.boost2Panel = RewardPanel("MultiplierReward", ui.transform, out gacha.boost2Reward, out gacha.boost2Total);
        gacha.boost3Panel = RewardPanel("FullBoostReward", ui.transform, out gacha.boost3Reward, out gacha.boost3Total);
        gacha.bpPanel = RewardPanel("BlueprintReward", ui.transform, out gacha.bpReward, out gacha.bpTotal);
        gacha.bpTotalMax = Add<Text>("BlueprintRewardMax", gacha.bpPanel.transform);
        // These three icons are separate from the upgrade screen's icons, and are parented to the
        // blueprint reward panel.
        gacha.bpIcons = Enumerable.Range(1, 3).Select(i => Add<Image>("BlueprintIcon" + i, gacha.bpPanel.transform)).ToArray();
        gacha.bpSprites = BlueprintSprites();

        gacha.blueprintOTANotDownloadedPanel = UI("BlueprintNotDownloaded", ui.transform);
        gacha.blueprintOTANotDownloadedPanel.SetActive(false);
        Button ok = Add<Button>("BlueprintOk", gacha.blueprintOTANotDownloadedPanel.transform);
        // Listeners run in order: GachaHandler's handler first, then the panel is deactivated
        // through a delegate bound to the panel object.
        ok.onClick.AddListener(gacha.BlueprintLoopholeOkayButtonPushed);
        ok.onClick.AddListener(SetInactive(gacha.blueprintOTANotDownloadedPanel));

        gacha.coinsFTUE = Prompt("CoinsFTUE", ui.transform);
        gacha.gemsFTUE = Prompt("GemsFTUE", ui.transform);
        gacha.mcQueenBlueprintFTUE = Prompt("McQueenBlueprintFTUE", ui.transform);
        gacha.firstMaterBlueprintFTUE = Prompt("FirstMaterBlueprintFTUE", ui.transform);
        gacha.firstMaterBlueprintFTUEText = Add<Text>("FirstMaterBlueprintText", gacha.firstMaterBlueprintFTUE.transform);
        gacha.firstMaterBlueprintFTUEText.text = "Your first Mater blueprint!";
        gacha.allMaterBlueprintsFTUE = Prompt("AllMaterBlueprintsFTUE", ui.transform);
        gacha.allMaterBlueprintsFTUEText = Add<Text>("AllMaterBlueprintsText", gacha.allMaterBlueprintsFTUE.transform);
        gacha.allMaterBlueprintsFTUEText.text = "You have all the blueprints to unlock Mater!";

        gacha.counter = Add<Animator>("GachaCounter", ui.transform);
        gacha.countText = Add<Text>("GachaCount", gacha.counter.transform);

        Button skip = Add<Button>("SkipStage", ui.transform);
        skip.onClick.AddListener(gacha.SkipStage);

        gacha.rewardSummary = UI("RewardSummary", ui.transform);
        gacha.rewardSummary.SetActive(false);
        Add<Text>("RewardSummaryText", gacha.rewardSummary.transform).text = "REWARDS COLLECTED";
        Button close = Add<Button>("CloseGacha", gacha.rewardSummary.transform);
        // Closing the summary calls End on root, which destroys the whole scene instance.
        close.onClick.AddListener(SetInactive(root, nameof(End)));

        // Unlike the cars, which are registered under their bare names, this prefab is registered
        // under its Resources-style path.
        Engine.RegisterPrefab("Prefabs/GachaScene", root);
    }

    /// <summary>A click bound to the object itself, as a scene binds GameObject.SetActive(false) (or, with End, the box's
    /// close ends it): a copy of the prefab calls it on its own copy of the object.</summary>
    static UnityEngine.Events.UnityAction SetInactive(GameObject target, string method = nameof(Deactivate))
    {
        // GetMethod finds the private static method by name. CreateDelegate with a first argument
        // closes that method over target, so a parameterless UnityAction calls Deactivate(target)
        // or End(target). A name that matches no private static method taking a GameObject gives
        // null here, and CreateDelegate then throws.
        return (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), target,
            typeof(Scenes).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
    }

    static void Deactivate(GameObject target)
    {
        // This is the default method bound by SetInactive.
        target.SetActive(false);
    }

    static void End(GameObject target)
    {
        // Unity carries out Destroy at the end of the current frame, not at once.
        UnityEngine.Object.Destroy(target);
    }

    static Animator RewardPanel(string name, Transform parent)
    {
        // Reward panels start hidden, each with an Animator on the panel object itself.
        Animator panel = Add<Animator>(name, parent);
        panel.gameObject.SetActive(false);
        return panel;
    }

    static Animator RewardPanel(string name, Transform parent, out Text reward, out Text total)
    {
        // This builds on the plain overload, so the panel is already inactive when the texts are
        // added.
        Animator panel = RewardPanel(name, parent);
        reward = Add<Text>(name + "Amount", panel.transform);
        total = Add<Text>(name + "Total", panel.transform);
        return panel;
    }

    static GameObject Prompt(string name, Transform parent)
    {
        // Prompts are plain UI objects that start hidden.
        GameObject prompt = UI(name, parent);
        prompt.SetActive(false);
        return prompt;
    }
}
