// The start's menu scenes: MainMenu (build index 0) and Interum (1).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // The vehicle table's cars, in its row order, with their names on screen (Loc_Menu lines 457-466).
    static readonly string[] menuCarPrefabs = { "Character_McQueen", "Character_JacksonStorm", "Character_Cruz", "Character_DJ",
        "Character_Mater", "Character_RiverScott", "Character_Ramone", "Character_Louise", "Character_Broadside", "Character_APB" };
    /// <summary>
    /// Indexed alongside menuCarPrefabs; entry i becomes CarData i's carVisibleName.
    /// </summary>
    static readonly string[] menuCarNames = { "McQueen", "Jackson Storm", "Cruz", "DJ", "Mater", "River Scott", "Ramone", "Louise",
        "Broadside", "APB" };

    static void RegisterMenu()
    {
        // MainMenu and Interum are registered under build indices 0 and 1 with their builder
        // methods.
        Engine.RegisterScene("MainMenu", 0, MainMenu);
        Engine.RegisterScene("Interum", 1, Interum);
    }

    static void Interum()
    {
        // Interum holds a single root object carrying InterumScene.
        Node("InterumScene", null).AddComponent<InterumScene>();
    }

    static void MainMenu()
    {
        // Services: the content loader wakes first, as other scripts ask for it as they wake.
        ContentLoader();
        Node("AudioManager", null).AddComponent<AudioManager>();
        LocManager loc = Node("LocManager", null).AddComponent<LocManager>();
        // DefaultLanguage and FontChangeLanguages are set through MenuField because they are
        // fields that plain assignment here cannot reach.
        MenuField(loc, "DefaultLanguage", LocManager.Languages.English);
        MenuField(loc, "FontChangeLanguages", new[] { LocManager.Languages.SimplifiedChinese, LocManager.Languages.TraditionalChinese,
            LocManager.Languages.Japanese, LocManager.Languages.Korean });
        // The empty arrays mean no language gets a different text size.
        loc.LanguagesToUseDifferentSizes = new LocManager.Languages[0];
        loc.LanguageSizePercentages = new float[0];
        Node("MopubManager", null).AddComponent<MopubManager>().appID = "menu-ads";
        SwrveInitialiser swrve = Node("SwrveInitialiser", null).AddComponent<SwrveInitialiser>();
        swrve.ApplicationVersion = CurrentBundleVersion.Version;
        // Analytics stay off unless GAME_ANALYTICS is exactly "1"; an unset variable compares as
        // null and also disables them.
        swrve.forceNoSwrve = Environment.GetEnvironmentVariable("GAME_ANALYTICS") != "1";
        // The shop's bundles are filled in by GarageScreens with the store's products.
        Node("CarsIAPManager", null).AddComponent<CarsIAPManager>().bundles = new BundleCosts.BundleInfo[0];

        // The 3D garage: its camera turns round the car on show.
        GameObject garageSet = Node("GarageSet", null);
        // The garage camera starts at (0, 2, -6) inside GarageSet. UpgradeView at (2, 1.5, -4) is
        // the second viewpoint the InputHandler holds.
        InputHandler input = Node("GarageCamera", garageSet.transform).AddComponent<InputHandler>();
        input.gameObject.AddComponent<Camera>();
        input.transform.localPosition = new Vector3(0f, 2f, -6f);
        input.upgradeScreenView = Node("UpgradeView", garageSet.transform).transform;
        input.upgradeScreenView.localPosition = new Vector3(2f, 1.5f, -4f);
        GameObject garageStage = Node("GarageStage", garageSet.transform);
        Transform carSpot = Node("CarSpot", garageStage.transform).transform;
        // The stage stays inactive until the garage is shown. GarageScreens later hangs its
        // effects container under it.
        garageStage.SetActive(false);

        GameObject ui = Node("UI", null);
        Node("Camera_UI", ui.transform).AddComponent<Camera>();
        GameObject canvasObject = UI("Canvas", ui.transform);
        Transform canvas = canvasObject.transform;
        // MenuLogic, Garage and PanelManager share the canvas object. GarageScreens depends on
        // this when it calls menu.GetComponent<Garage>().
        MenuLogic menu = canvasObject.AddComponent<MenuLogic>();
        Garage garage = canvasObject.AddComponent<Garage>();
        menu.graphicRaycaster = canvasObject.AddComponent<GraphicRaycaster>();
        PanelManager panelManager = canvasObject.AddComponent<PanelManager>();

        // One screen per PanelID, in the enum's order (the OTA popup and its load screen come from OtaScreens).
        Array ids = Enum.GetValues(typeof(PanelID));
        // The array is sized by the number of enum values and indexed with (int)id, so the PanelID
        // values must run from 0 without gaps.
        panelManager.panels = new Panel[ids.Length];
        foreach (PanelID id in ids)
        {
            // No screen is built here for OTAPopup; OtaScreens is handed the PanelManager in its
            // place. The loop that shows only the title screen still visits this id through
            // ScreenOf.
            if (id == PanelID.OTAPopup)
            {
                OtaScreens(menu, panelManager, canvas);
                continue;
            }
            // Each screen object is named after its enum value and carries a CanvasGroup.
            GameObject screen = UI(id.ToString(), canvas);
            screen.AddComponent<CanvasGroup>();
            panelManager.panels[(int)id] = screen.AddComponent<Panel>();
        }
        // Looks up a screen by id; it is used by the rest of this method and by the BackToMap
        // helper.
        Transform ScreenOf(PanelID id) { return panelManager.panels[(int)id].transform; }

        // Title screen.
        Transform title = ScreenOf(PanelID.MainMenu);
        MenuButton("TapToPlay", title, menu.TapToPlay, 22);
        Add<Text>("VersionNumber", title).gameObject.AddComponent<VersionNumber>();
        // Quit gets no click handler from MenuButton. Its only listener is the Quit method of the
        // QuitButton added to it.
        Button quit = MenuButton("Quit", title, null);
        quit.onClick.AddListener(quit.gameObject.AddComponent<QuitButton>().Quit);
        menu.startScreen = title.gameObject;
        garage.startPanel = title.gameObject;

        // Age gate: the slider moves the label, the confirm button saves the age and goes on.
        Transform ageGate = ScreenOf(PanelID.AgeGate);
        Slider slider = Add<Slider>("AgeSlider", ageGate);
        // The slider allows whole ages from 0 to 99. AgeDisplay and AgeButton both read this same
        // slider, and menu.ageSlider holds it too.
        slider.minValue = 0; slider.maxValue = 99; slider.wholeNumbers = true;
        UI("AgeSliderHandle", slider.transform).AddComponent<Image>();
        Add<Text>("AgeLabel", ageGate).gameObject.AddComponent<AgeDisplay>().slider = slider;
        // Confirm's listeners run in order: MenuLogic.SetAge, then hide the gate, then move on to
        // the garage.
        Button confirm = MenuButton("ConfirmAge", ageGate, menu.SetAge, 8);
        confirm.onClick.AddListener(() => ageGate.gameObject.SetActive(false));
        confirm.onClick.AddListener(menu.ProgressToGarageFromTapToPlayScreen);
        AgeButton ageButton = confirm.gameObject.AddComponent<AgeButton>();
        ageButton.ageSlider = slider;
        ageButton.content = UI("ConfirmAgeContent", confirm.transform);
        menu.ageSlider = slider;

        // Top bar over every screen: the wallet, its buy buttons, options and shop.
        GameObject topBar = UI("TopBar", canvas);
        // The wallet's coins, gems and fuel texts all sit under one CanvasGroup bar.
        CurrencyBar currencyBar = UI("CurrencyBar", topBar.transform).AddComponent<CurrencyBar>();
        currencyBar.bar = UI("Bar", currencyBar.transform).AddComponent<CanvasGroup>();
        currencyBar.coinsText = Add<Text>("Coins", currencyBar.bar.transform);
        currencyBar.gemsText = Add<Text>("Gems", currencyBar.bar.transform);
        currencyBar.fuelText = Add<Text>("Fuel", currencyBar.bar.transform);
        // These buttons get no listeners here. GarageScreens' shop binds buyCoins and shop to open
        // it.
        menu.buyFuelButton = MenuButton("BuyFuel", topBar.transform, null);
        menu.buyCoinsButton = MenuButton("BuyCoins", topBar.transform, null);
        menu.optionsButton = MenuButton("Options", topBar.transform, null, 6);
        menu.shopButton = MenuButton("Shop", topBar.transform, null, 5);
        // The fuel icon is a hidden child of the fuel text. Its target, the race's play button, is
        // set once the mission details exist.
        FuelDoober doober = UI("FuelDoober", topBar.transform).AddComponent<FuelDoober>();
        doober.fuelIcon = UI("FuelCan", currencyBar.fuelText.transform);
        doober.fuelIcon.AddComponent<Image>();
        doober.fuelIcon.SetActive(false);

        // Saga map: the way to the garage and the scrolling map of level buttons.
        Transform map = ScreenOf(PanelID.SagaMap);
        menu.garageButton = MenuButton("ToGarage", map, null, 3);
        // MenuButton always adds an Image, so this lookup finds that one.
        menu.garageButtonImage = menu.garageButton.GetComponent<Image>();
        ScrollRect scroll = UI("Map", map).AddComponent<ScrollRect>();
        menu.sagaMap = scroll;
        GameObject content = UI("Content", scroll.transform);
        UI("SagaArt", content.transform).AddComponent<SagaArt>().zOffset = 100f;
        GameObject track = UI("Track", content.transform);
        SagaNodesManager nodes = UI("LevelNodes", track.transform).AddComponent<SagaNodesManager>();
        nodes.missionPlaceholderButton = LevelButtonPrefab();
        nodes.audioOnClick = "SFX/UI/SagaMap/SelectLevel";
        nodes.ftueScrollPosition = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        // scrollRectToSnap and curveToFollow are set through MenuField. This linear curve reaches
        // 1 at 0.09.
        MenuField(nodes, "scrollRectToSnap", scroll);
        MenuField(nodes, "curveToFollow", AnimationCurve.Linear(0f, 0f, 0.09f, 1f));
        GameObject moreStars = UI("MoreStarsRequired", map);
        // OK only hides the panel. The panel is created active and switched off right after its
        // button is added.
        MenuButton("MoreStarsOk", moreStars.transform, () => moreStars.SetActive(false), 8);
        moreStars.SetActive(false);
        nodes.moreStarsRequiredPanel = moreStars;

        // Garage screen: the car on show, its stats, the upgrade and play buttons.
        Transform garageScreen = ScreenOf(PanelID.Garage);
        menu.garageAnimContainer = garageScreen.gameObject.AddComponent<Animator>();
        // Each arrow first moves the garage to another unlocked car, then resets the dials.
        menu.leftArrow = MenuButton("GaragePrev", garageScreen, garage.GaragePrevUnlockedCar).gameObject;
        menu.leftArrow.GetComponent<Button>().onClick.AddListener(menu.ResetDials);
        menu.rightArrow = MenuButton("GarageNext", garageScreen, garage.GarageNextUnlockedCar).gameObject;
        menu.rightArrow.GetComponent<Button>().onClick.AddListener(menu.ResetDials);
        menu.upgradesButton = MenuButton("Upgrades", garageScreen, menu.OnUpgradeButtonPushedFTUE, 4);
        // The locked copy of the upgrades button can't be clicked and starts hidden.
        menu.disableUpgradesButton = MenuButton("UpgradesLocked", garageScreen, null, 4);
        menu.disableUpgradesButton.interactable = false;
        menu.disableUpgradesButton.gameObject.SetActive(false);
        menu.playButton = MenuButton("GaragePlay", garageScreen, null, 2);
        menu.bottomGradient = UI("BottomGradient", garageScreen);
        menu.bottomGradient.AddComponent<Image>();
        menu.bottomCarName = UI("BottomCarName", garageScreen);
        // This text is not stored on the menu; it goes into garage.carNameTexts alongside the
        // pre-race car name.
        Text garageCarName = Add<Text>("GarageCarName", menu.bottomCarName.transform);
        CarStats stats = UI("CarStats", garageScreen).AddComponent<CarStats>();
        // Each stat gets ten notch images, named from 1 to 10.
        stats.speedNotches = MenuNotches("SpeedNotch", stats.transform);
        stats.accelNotches = MenuNotches("AccelNotch", stats.transform);
        stats.boostNotches = MenuNotches("BoostNotch", stats.transform);
        stats.boostTimeNotches = MenuNotches("BoostTimeNotch", stats.transform);
        menu.carStats = stats;
        garage.garagePanel = garageScreen.gameObject;
        garage.garageObject = garageStage;
        garage.carSpot = carSpot;
        // Index i matches menuCarPrefabs and so the vehicle table's row order, which CarPrefab
        // stores as carIndex. Only entry 0 loads a prefab here; the others keep null.
        garage.cars = new CarData[menuCarPrefabs.Length];
        for (int i = 0; i < garage.cars.Length; i++)
        {
            garage.cars[i] = new CarData
            {
                carPrefabName = menuCarPrefabs[i], carVisibleName = menuCarNames[i], carBundle = "cars", carPath = menuCarPrefabs[i],
                otherCarBundles = new string[0], backgroundBundle = "garagebackgrounds", backgroundPath = "Backgrounds/" + menuCarPrefabs[i],
                // The starting car ships in the binary; the others come from the cars pack (from Resources while OTA is off).
                prefab = i == 0 ? Resources.Load(menuCarPrefabs[i]) as GameObject : null
            };
        }

        // The garage's own navigation: back to the map.
        Transform nav = ScreenOf(PanelID.MainNav);
        // MainNav has its own coin and gem texts, separate from the top bar's.
        menu.textLugCurrency = Add<Text>("NavCoins", nav);
        menu.textPremiumCurrency = Add<Text>("NavGems", nav);
        MenuButton("BackToMap", nav, null, 7);

        // Level details and the pre-race screen.
        MissionDetails details = BuildMissionDetails(canvas, menu, garage, map.gameObject);
        // The pre-race name text is found by its path, "PreRace/CarName". It depends on the names
        // BuildMissionDetails gives its objects.
        garage.carNameTexts = new[] { garageCarName, details.transform.Find("PreRace/CarName").GetComponent<Text>() };
        menu.missionDetails = details;
        // The fuel doober and the mission details point at each other: the doober flies to the
        // play button, and the details hold the doober's transform.
        doober.target = details.playButton.transform;
        details.fuelDoober = doober.transform;
        // Download progress over the map, hidden while a level's details are up.
        SagaMapDownloading(map, details.gameObject);

        // Screen changes a scene binds with SetActive beside the scripts' own methods.
        GameObject BackToMap() { return nav.Find("BackToMap").gameObject; }
        // Listeners run in order: hide the map, show the garage screen and nav, show the 3D
        // garage, then notify MenuLogic.
        menu.garageButton.onClick.AddListener(() => map.gameObject.SetActive(false));
        menu.garageButton.onClick.AddListener(() => garageScreen.gameObject.SetActive(true));
        menu.garageButton.onClick.AddListener(() => nav.gameObject.SetActive(true));
        menu.garageButton.onClick.AddListener(() => garage.ShowGarage(true));
        menu.garageButton.onClick.AddListener(menu.OnSwitchedToGarage);
        // The garage's play button and MainNav's BackToMap both undo the garage: hide its screen,
        // nav and 3D stage, then show the map.
        foreach (Button toMap in new[] { menu.playButton, BackToMap().GetComponent<Button>() })
        {
            toMap.onClick.AddListener(() => garageScreen.gameObject.SetActive(false));
            toMap.onClick.AddListener(() => nav.gameObject.SetActive(false));
            toMap.onClick.AddListener(() => garage.ShowGarage(false));
            toMap.onClick.AddListener(() => map.gameObject.SetActive(true));
        }

        // The menu tutorial's hands and prompts, switched on by MenuLogic.Awake.
        MenuFTUEContainer ftue = UI("MenuFTUE", canvas).AddComponent<MenuFTUEContainer>();
        // Each hand animates itself; the prompts are plain objects.
        foreach (FieldInfo f in typeof(MenuFTUEContainer).GetFields())
        {
            // Only Animator fields are taken. The hand's field name comes from the animator's
            // name: "xHandAnimator" gives "xHand", "xFTUEAnimator" gives "xFTUEHand". If no such
            // field exists, GetField returns null and the next line throws.
            if (f.FieldType != typeof(Animator)) continue;
            FieldInfo handField = typeof(MenuFTUEContainer).GetField(f.Name.Replace("HandAnimator", "Hand").Replace("FTUEAnimator", "FTUEHand"));
            GameObject hand = UI(handField.Name, ftue.transform);
            hand.AddComponent<Image>();
            // The Animator goes into the animator field and its object into the matching hand
            // field. The hand then starts hidden.
            f.SetValue(ftue, hand.AddComponent<Animator>());
            handField.SetValue(ftue, hand);
            hand.SetActive(false);
        }
        Blanks(ftue, false);
        // Welcome's OK scrolls the saga map to the bottom, and Stars' OK starts the garage and
        // saga map FTUE. Both buttons live inside their prompts.
        MenuButton("WelcomeOk", ftue.welcomeFTUE.transform, nodes.FTUEScrollToBottom, 8);
        MenuButton("StarsOk", ftue.starsFTUE.transform, menu.GarageAndSagaMapFTUEStart, 8);
        // The FTUE container starts hidden.
        ftue.gameObject.SetActive(false);
        menu.ftueContainer = ftue.gameObject;
        menu.ftueUnpressableButtonDarkenAmount = 0.3f;

        menu.quitConfirmation = UI("QuitConfirmation", canvas);
        menu.quitConfirmation.SetActive(false);

        // Of every screen, only the title screen stays active.
        foreach (PanelID id in ids) ScreenOf(id).gameObject.SetActive(id == PanelID.MainMenu);

        // GarageScreens runs last because it needs the upgrades, shop and buy-coins buttons and
        // garage.garageObject, all set above.
        OptionsScreens(menu, panelManager, canvas);
        GarageScreens(menu, panelManager, canvas);
    }

    /// <summary>
    /// Builds the level details panel: race and boss panels, the pre-race car select, and the boost
    /// buttons. All of it starts hidden.
    /// </summary>
    static MissionDetails BuildMissionDetails(Transform canvas, MenuLogic menu, Garage garage, GameObject sagaMap)
    {
        GameObject root = UI("MissionDetails", canvas);
        MissionDetails details = root.AddComponent<MissionDetails>();
        details.sagaMap = sagaMap;

        // The level's race panel: number, objective, star targets and rewards, progress.
        GameObject race = UI("RaceDetails", root.transform);
        details.racePanel = race;
        details.raceHeaderLabel = Add<Text>("LevelNumber", race.transform);
        details.raceObjectiveLabel = Add<Text>("Objective", race.transform);
        details.raceSubObjectiveLabel = Add<Text>("SubObjective", race.transform);
        // The target and reward labels are three texts each, numbered from 1.
        details.raceTargetLabels = MenuTexts("Target", race.transform);
        details.raceRewardLabels = MenuTexts("Reward", race.transform);
        details.progressSlider = Add<Slider>("Progress", race.transform);
        // The progress slider only shows progress; players can't drag it.
        details.progressSlider.interactable = false;
        details.progressNodes = MenuAnimators("ProgressNode", race.transform);

        // The boss panel.
        GameObject boss = UI("BossDetails", root.transform);
        details.bossPanel = boss;
        details.bossObjectiveLabel = Add<Text>("BossObjective", boss.transform);
        details.bossNameText = Add<Text>("BossName", boss.transform);
        details.bossTargetLabels = MenuTexts("BossTarget", boss.transform);
        details.bossRewardLabels = MenuTexts("BossReward", boss.transform);
        details.bossProgressNodes = MenuAnimators("BossNode", boss.transform);

        // The pre-race screen: the car with its name, portraits, stats and ability, the boosts and the start.
        GameObject preRace = UI("PreRace", root.transform);
        // This name text is stored in no field. MainMenu finds it by path.
        Add<Text>("CarName", preRace.transform);
        Image portrait = UI("Portrait", preRace.transform).AddComponent<Image>();
        CharacterArtSwap artSwap = portrait.gameObject.AddComponent<CharacterArtSwap>();
        artSwap.checksCurrentCarIndex = true;
        // Each MenuCarSprites call loads a new array, so the Image and the RawImage each hold
        // their own.
        artSwap.carSprites = MenuCarSprites();
        RawImage portraitTexture = UI("PortraitTexture", preRace.transform).AddComponent<RawImage>();
        portraitTexture.gameObject.AddComponent<CharacterTextureSwap>().carSprites = MenuCarSprites();
        GameObject ability = UI("Ability", preRace.transform);
        Add<Text>("Txt_AbilityName", ability.transform);
        Add<Text>("AbilityText", ability.transform).gameObject.AddComponent<PowerupDetailText>();
        // The dials array holds six entries in this order: portrait, portrait texture, ability
        // text, then the speed, accel and special dials. MissionDetails and MenuLogic share the
        // same array.
        List<GameObject> dials = new List<GameObject> { portrait.gameObject, portraitTexture.gameObject, ability.transform.Find("AbilityText").gameObject };
        foreach (DialType type in new[] { DialType.Speed, DialType.Accel, DialType.Special })
        {
            GameObject dial = UI(type + "Dial", preRace.transform);
            dial.AddComponent<Image>();
            dial.AddComponent<DialFill>().dialType = type;
            dials.Add(dial);
        }
        details.dials = dials.ToArray();
        menu.dials = details.dials;
        details.changeCarButtons = new[]
        {
            MenuButton("PrevCar", preRace.transform, details.PreviousCar).gameObject,
            MenuButton("NextCar", preRace.transform, details.NextCar).gameObject
        };

        // A boost no longer owned costs gems; a player short of gems sees the broke panel.
        GameObject broke = UI("NotEnoughGems", root.transform);
        MenuButton("NotEnoughGemsOk", broke.transform, () => broke.SetActive(false), 8);
        broke.SetActive(false);
        details.boostsGroup = UI("Boosts", preRace.transform);
        details.boostsGroupDisabled = UI("BoostsDisabled", preRace.transform);
        details.boostsGroupDisabled.AddComponent<Image>();
        // Each boost button carries a PregameBoostButtonLock with its boost type, a gem price
        // overlay and the shared broke panel. Clicks go to the lock.
        Button Boost(string name, BoostType type)
        {
            Button b = MenuButton(name, details.boostsGroup.transform, null);
            b.gameObject.AddComponent<Animator>();
            PregameBoostButtonLock boostLock = b.gameObject.AddComponent<PregameBoostButtonLock>();
            boostLock.boostType = type;
            boostLock.gemOverlay = UI(name + "GemPrice", b.transform);
            boostLock.gemCostText = Add<Text>(name + "GemCost", boostLock.gemOverlay.transform);
            boostLock.brokePanel = broke;
            b.onClick.AddListener(boostLock.Clicked);
            return b;
        }
        // In Global.powerupCosts' order: starting boost, pickup multiplier, magnet (AddBoost's ids 0, 1, 2).
        details.enableSpeedBoostButton = Boost("StartingBoost", BoostType.FullBoost);
        details.enableMultiplierBoostButton = Boost("Multiplier", BoostType.PickupMultiplier);
        details.enableMagnetBoostButton = Boost("Magnet", BoostType.Magnet);
        // powerUpButtons keeps the same order as the three buttons above.
        menu.powerUpButtons = new List<Button> { details.enableSpeedBoostButton, details.enableMultiplierBoostButton, details.enableMagnetBoostButton };

        details.playButton = MenuButton("StartRace", preRace.transform, menu.StartLevel, 2);
        // Back's listeners run in order: hide pre-race, hide the garage, show the saga map, then
        // reopen the details.
        details.backButton = MenuButton("Back", preRace.transform, null, 7);
        details.backButton.onClick.AddListener(() => preRace.SetActive(false));
        details.backButton.onClick.AddListener(details.HideGarage);
        details.backButton.onClick.AddListener(details.ShowSagamap);
        details.backButton.onClick.AddListener(details.Open);
        preRace.SetActive(false);

        // From the details on to the pre-race screen.
        Button raceNext = MenuButton("RaceNext", race.transform, () => race.SetActive(false), 21);
        raceNext.onClick.AddListener(() => preRace.SetActive(true));
        raceNext.onClick.AddListener(details.OnSwitchToPreRace);
        Button bossNext = MenuButton("BossNext", boss.transform, () => boss.SetActive(false), 21);
        bossNext.onClick.AddListener(() => preRace.SetActive(true));
        bossNext.onClick.AddListener(details.ShowCarSelect);

        // Close: back to the map.
        details.closeButton = MenuButton("CloseDetails", root.transform, () => preRace.SetActive(false));
        details.closeButton.onClick.AddListener(details.HideGarage);
        details.closeButton.onClick.AddListener(details.ShowSagamap);
        details.closeButton.onClick.AddListener(() => root.SetActive(false));

        Blanks(details, false);
        // The root is switched off only after everything below it has been built.
        root.SetActive(false);
        return details;
    }

    // The level-button template the saga map copies once per level.
    static GameObject LevelButtonPrefab()
    {
        // The template comes from Engine.NewPrefab, not a scene object. Its unlock particles start
        // inactive.
        GameObject prefab = Engine.NewPrefab("LevelButton");
        prefab.AddComponent<Image>();
        prefab.AddComponent<Button>();
        LevelButton level = prefab.AddComponent<LevelButton>();
        level.label = Add<Text>("Level", prefab.transform);
        level.lockedIcon = UI("Locked", prefab.transform);
        level.starGate = UI("StarGate", prefab.transform);
        level.unlockParticles = UI("UnlockParticles", prefab.transform);
        level.unlockParticles.AddComponent<ParticleSystem>();
        level.unlockParticles.SetActive(false);
        return prefab;
    }

    /// <summary>
    /// Every menu button gets an Image. The click handler is added only when one is given, and the
    /// localized Label child only when locLine is above 0.
    /// </summary>
    static Button MenuButton(string name, Transform parent, UnityAction onClick, int locLine = 0)
    {
        GameObject go = UI(name, parent);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        if (locLine > 0) Add<Text>("Label", go.transform).gameObject.AddComponent<UILocTextLabel>().CSVLineNo = locLine;
        return button;
    }

    static Text[] MenuTexts(string name, Transform parent)
    {
        Text[] texts = new Text[3];
        // Names run from 1, for example Target1 to Target3.
        for (int i = 0; i < 3; i++) texts[i] = Add<Text>(name + (i + 1), parent);
        return texts;
    }

    static Animator[] MenuAnimators(string name, Transform parent)
    {
        Animator[] nodes = new Animator[3];
        // Nodes are named like the texts, e.g. ProgressNode1 to ProgressNode3.
        for (int i = 0; i < 3; i++) nodes[i] = Add<Animator>(name + (i + 1), parent);
        return nodes;
    }

    static GameObject[] MenuNotches(string name, Transform parent)
    {
        // Always ten notches, named from 1 to 10, each with an Image.
        GameObject[] notches = new GameObject[10];
        for (int i = 0; i < notches.Length; i++)
        {
            notches[i] = UI(name + (i + 1), parent);
            notches[i].AddComponent<Image>();
        }
        return notches;
    }

    // Each car's portrait art (blank here), as the scene's arrays hold it.
    static CarSprite[] MenuCarSprites()
    {
        CarSprite[] sprites = new CarSprite[menuCarPrefabs.Length];
        for (int i = 0; i < sprites.Length; i++)
        {
            // "Character_McQueen" becomes "HS_McQueen", so the sprite and the texture both load
            // from "UI/Portraits/HS_McQueen".
            string art = menuCarPrefabs[i].Replace("Character", "HS");
            sprites[i] = new CarSprite { carName = menuCarPrefabs[i], carSprite = Resources.Load<Sprite>("UI/Portraits/" + art),
                texture = Resources.Load<Texture2D>("UI/Portraits/" + art) };
        }
        return sprites;
    }

    // Sets a serialized private field, as the editor does.
    static void MenuField(object target, string field, object value)
    {
        // The lookup covers public and non-public instance fields of the target's runtime type. An
        // unknown name makes GetField return null, so SetValue throws, and a value of the wrong
        // type is rejected by SetValue.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
