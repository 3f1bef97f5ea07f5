// The start's race scenes (build index 2 and up), one for each environment the level table names, and the
// prefabs the race loads by path: the track sets and their kits, the race camera, the AI helper, the intro and
// end cameras and the loading screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // Track dimensions: kits run along +z, three lanes side by side.
    const float KitLength = 200f;
    const int NodesPerLane = 5;
    public const float LaneWidth = 4f;

    static void RegisterRace()
    {
        string[][] levels = RaceLevelRows();
        RegisterRacePrefabs();
        RegisterTrack(levels.Length);
        // One scene for each environment (column 4), in the order the levels first use them.
        string[] environments = levels.Select(row => row[4].Trim()).Distinct().ToArray();
        for (int i = 0; i < environments.Length; i++)
            Engine.RegisterScene(environments[i], 2 + i, RaceScene);
    }

    /// <summary>The level table's rows, without its header.</summary>
    static string[][] RaceLevelRows()
    {
        TextAsset table = Resources.Load<TextAsset>("LevelsCSV/Level_0");
        return table.text.Replace("\r", "").Split('\n').Where(l => l.Trim().Length > 0).Skip(1).Select(l => l.Split(',')).ToArray();
    }

    static void RegisterRacePrefabs()
    {
        // The race camera: follows the player's car; its animator plays the start and lane-change moves.
        GameObject cameraMaster = Engine.NewPrefab("Camera_Master");
        cameraMaster.tag = "MainCamera";
        ChaseCam chaseCam = cameraMaster.AddComponent<ChaseCam>();
        chaseCam.cam = cameraMaster.AddComponent<Camera>();
        chaseCam.camAnim = cameraMaster.AddComponent<Animator>();
        Engine.RegisterPrefab(Global.cameraPrefabLocation, cameraMaster);

        GameObject aiHelper = Engine.NewPrefab("AI Helper");
        aiHelper.AddComponent<AIHelper>();
        Engine.RegisterPrefab("AI Helper", aiHelper);

        // The intro cameras are animated rigs: a camera under an animator, which the car speeds up when a tap skips.
        foreach (string path in new[] { "PreRace_CamAnim1", "PreRace_BossIntroCam", "EndRace_CamAnim1" })
        {
            GameObject rig = Engine.NewPrefab(path);
            GameObject camera = Node("Camera", rig.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Animator>();
            camera.AddComponent<Camera>();
            Engine.RegisterPrefab(path, rig);
        }

        GameObject loading = Engine.NewPrefab("LoadingScreen");
        Text loadingText = Add<Text>("Loading", loading.transform);
        loadingText.text = "LOADING";
        Engine.RegisterPrefab("UI/LoadingScreen", loading);
    }

    // ---------------------------------------------------------------- track

    /// <summary>
    /// The kits (stretches of three-lane track) and, for each level and for endless, the set of kits it is built from.
    /// </summary>
    static void RegisterTrack(int levelCount)
    {
        ArtKit start = RaceKit("Kit_Start", k => { });
        ArtKit straight = RaceKit("Kit_Straight", k => { });
        ArtKit drift = RaceKit("Kit_Drift", k => RaceDriftStretch(k, DriftState.DriftingLeft));
        ArtKit driftRight = RaceKit("Kit_DriftRight", k => RaceDriftStretch(k, DriftState.DriftingRight));
        ArtKit swipePrompt = RaceKit("Kit_FTUE_LeftRight", k => RaceFTUEZone(k, FTUETriggerType.LeftRight, 0.05f));
        ArtKit objectivePrompt = RaceKit("Kit_FTUE_Objective", k => RaceFTUEZone(k, FTUETriggerType.Objective, 0f));
        ArtKit smashPrompt = RaceKit("Kit_FTUE_Smash", k => { RaceFTUEZone(k, FTUETriggerType.SmashCrates, 0.05f); RaceCrates(k, 130f); });
        ArtKit lugnutsLeft = RaceKit("Kit_LugnutsLeft", k => RaceLugnuts(k, 1));
        ArtKit lugnutsRight = RaceKit("Kit_LugnutsRight", k => RaceLugnuts(k, 3));
        ArtKit crates = RaceKit("Kit_Crates", k => { RaceCrates(k, 70f); RaceCrates(k, 150f); });
        ArtKit ramp = RaceKit("Kit_Ramp", RaceRamp);

        // Each level runs its kits in a fixed order; the tutorial levels carry the prompts, each once: level 1 ends 2000
        // past its objective prompt, before its list comes round again.
        ArtKit[] drifts = { drift, straight, driftRight, straight };
        ArtKit[][] levelKits =
        {
            new[] { swipePrompt, straight, swipePrompt, ramp, straight, ramp, objectivePrompt }.Concat(Enumerable.Repeat(straight, 12)).ToArray(),
            new[] { straight, drift, straight, driftRight, straight },
            new[] { straight, lugnutsLeft, smashPrompt, lugnutsRight, drift, lugnutsLeft, straight, lugnutsRight, driftRight, lugnutsLeft },
            new[] { straight, drift, straight, driftRight, straight },
            drifts,
            new[] { crates, straight, crates, drift, crates, driftRight },
            drifts,
            new[] { straight, straight, straight, drift },
            new[] { ramp, straight, ramp, drift, ramp, driftRight },
        };
        for (int i = 0; i < levelCount; i++)
            RaceKitSet("OkitSets/Level_" + i, start, levelKits[Math.Min(i, levelKits.Length - 1)], null);
        RaceKitSet("OkitSets/Level_Endless", start, null, new[] { straight });
    }

    static void RaceKitSet(string path, ArtKit start, ArtKit[] explicitKits, ArtKit[] genericKits)
    {
        GameObject setObject = Engine.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
        ArtKitSet set = setObject.AddComponent<ArtKitSet>();
        set.startBufferKits = new[] { start };
        set.startBufferKitsPaths = set.startBufferKits.Select(RaceKitPath).ToArray();
        set.startBufferKitsBundles = set.startBufferKits.Select(k => "okits").ToArray();
        set.oneShotKits = new ArtKit[0];
        set.oneShotKitsPaths = new string[0];
        set.oneShotKitsBundles = new string[0];
        set.useExplicitOrder = explicitKits != null;
        set.explicitKits = explicitKits ?? new ArtKit[0];
        set.explicitKitsPaths = set.explicitKits.Select(RaceKitPath).ToArray();
        set.explicitBundles = set.explicitKits.Select(k => "okits").ToArray();
        set.genericKits = genericKits ?? new[] { start };
        set.genericKitsPaths = set.genericKits.Select(RaceKitPath).ToArray();
        set.genericKitsBundles = set.genericKits.Select(k => "okits").ToArray();
        Engine.RegisterPrefab(path, setObject);
    }

    static string RaceKitPath(ArtKit kit) { return "OkitSets/Kits/" + kit.gameObject.name; }

    /// <summary>
    /// A straight kit: a ground box on the ground layer, three lanes of waypoints linked forward, back and sideways
    /// (lanes numbered 1 to 3 from the left), and its end point where the next kit is placed.
    /// </summary>
    static ArtKit RaceKit(string name, Action<ArtKit> extras)
    {
        GameObject root = Engine.NewPrefab(name);
        ArtKit kit = root.AddComponent<ArtKit>();
        kit.endPoint = Node("EndPoint", root.transform).transform;
        kit.endPoint.localPosition = new Vector3(0f, 0f, KitLength);

        GameObject ground = Node("Ground", root.transform);
        ground.layer = Global.groundLayer;
        BoxCollider groundBox = ground.AddComponent<BoxCollider>();
        groundBox.center = new Vector3(0f, -0.5f, KitLength / 2f);
        groundBox.size = new Vector3(LaneWidth * 3.5f, 1f, KitLength);

        Waypoint[,] nodes = new Waypoint[3, NodesPerLane];
        Transform waypoints = Node("Waypoints", root.transform).transform;
        for (int lane = 0; lane < 3; lane++)
            for (int i = 0; i < NodesPerLane; i++)
            {
                Waypoint w = Add<Waypoint>("Lane" + (lane + 1) + "_" + i, waypoints);
                w.transform.localPosition = new Vector3((lane - 1) * LaneWidth, 0f, i * KitLength / NodesPerLane);
                w.lane = lane + 1;
                w.index = i;
                RaceWaypointLists(w);
                nodes[lane, i] = w;
            }
        for (int lane = 0; lane < 3; lane++)
            for (int i = 0; i < NodesPerLane; i++)
            {
                Waypoint w = nodes[lane, i];
                if (i > 0) w.nodeBackward = nodes[lane, i - 1];
                if (i < NodesPerLane - 1) w.nodeForward = nodes[lane, i + 1];
                if (lane > 0) w.nodeLeft = nodes[lane - 1, i];
                if (lane < 2) w.nodeRight = nodes[lane + 1, i];
            }
        kit.startWaypoint = nodes[0, 0];
        kit.endWaypoint = nodes[0, NodesPerLane - 1];
        extras(kit);
        Engine.RegisterPrefab(RaceKitPath(kit), root);
        return kit;
    }

    /// <summary>The spline lists a waypoint holds as the editor saves it: empty until the node builds them.</summary>
    static void RaceWaypointLists(Waypoint w)
    {
        w.controlPointsList = new Transform[0];
        w.controlPointVectors = new Vector3[0];
    }

    /// <summary>
    /// A drift stretch over most of the kit, with three tap zones along it and short gaps between them; lanes can't
    /// be changed while drifting, so the kit's waypoints take no traffic.
    /// </summary>
    static void RaceDriftStretch(ArtKit kit, DriftState direction)
    {
        foreach (Waypoint w in kit.GetComponentsInChildren<Waypoint>(true)) w.noObstacles = true;
        GameObject stretch = Node("DriftStretch", kit.transform);
        BoxCollider stretchBox = stretch.AddComponent<BoxCollider>();
        stretchBox.isTrigger = true;
        stretchBox.center = new Vector3(0f, 1f, KitLength / 2f);
        stretchBox.size = new Vector3(LaneWidth * 3.5f, 2f, KitLength * 0.8f);
        DriftTrigger trigger = stretch.AddComponent<DriftTrigger>();
        trigger.driftState = direction;

        List<DriftZone> zones = new List<DriftZone>();
        foreach (float z in new[] { 0.25f, 0.5f, 0.75f })
        {
            GameObject zoneObject = Node("DriftZone", kit.transform);
            BoxCollider zoneBox = zoneObject.AddComponent<BoxCollider>();
            zoneBox.isTrigger = true;
            zoneBox.center = new Vector3(0f, 1f, KitLength * z);
            zoneBox.size = new Vector3(LaneWidth * 3.5f, 2f, KitLength * 0.2f);
            DriftZone zone = zoneObject.AddComponent<DriftZone>();
            GameObject art = Node("ZoneArt", zoneObject.transform);
            art.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive"));
            zone.zoneObject = art;
            zone.defaultColor = new Color(1f, 1f, 1f, 0.5f);
            zone.successfulColor = new Color(0f, 1f, 0f, 0.5f);
            zone.failColor = new Color(1f, 0f, 0f, 0.5f);
            zones.Add(zone);
        }
        trigger.driftZones = zones.ToArray();
    }

    /// <summary>A tutorial zone across the road a third of the way along the kit.</summary>
    static void RaceFTUEZone(ArtKit kit, FTUETriggerType type, float timeScale)
    {
        GameObject zoneObject = Node("FTUE_" + type, kit.transform);
        BoxCollider box = zoneObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0f, 1f, KitLength / 3f);
        box.size = new Vector3(LaneWidth * 3.5f, 2f, 4f);
        FTUETrigger trigger = zoneObject.AddComponent<FTUETrigger>();
        trigger.artContainer = Node("Art", zoneObject.transform);
        trigger.panelToShow = type;
        trigger.timeScale = timeScale;
    }

    /// <summary>A track piece in a lane (1 to 3 from the left) at z along the kit: a small trigger box.</summary>
    static T RacePiece<T>(ArtKit kit, int lane, float z) where T : Component
    {
        GameObject piece = Node(typeof(T).Name, kit.transform);
        piece.transform.localPosition = new Vector3((lane - 2) * LaneWidth, 1f, z);
        BoxCollider box = piece.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f, 2f, 3f);
        return piece.AddComponent<T>();
    }

    /// <summary>A line of lug nuts along one lane.</summary>
    static void RaceLugnuts(ArtKit kit, int lane)
    {
        foreach (float z in new[] { 60f, 100f, 140f }) RacePiece<LugnutPickup>(kit, lane, z);
    }

    /// <summary>A row of crates across the road.</summary>
    static void RaceCrates(ArtKit kit, float z)
    {
        for (int lane = 1; lane <= 3; lane++) RacePiece<Crate>(kit, lane, z);
    }

    /// <summary>A ramp across the road: ground rising in three steps to its lip, and a trigger at its foot.</summary>
    static void RaceRamp(ArtKit kit)
    {
        for (int step = 1; step <= 3; step++)
        {
            GameObject block = Node("RampStep", kit.transform);
            block.layer = Global.groundLayer;
            BoxCollider box = block.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, step * 0.25f, 52.5f + step * 15f);
            box.size = new Vector3(LaneWidth * 3.5f, step * 0.5f, 15f);
        }
        RacePiece<Ramp>(kit, 2, 57f).GetComponent<BoxCollider>().size = new Vector3(LaneWidth * 3.5f, 2f, 4f);
    }

    // ---------------------------------------------------------------- scene

    static Text RaceLabel(string name, Transform parent, string text = "")
    {
        Text t = UI(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Button RaceButton(string name, Transform parent, params UnityAction[] onClick)
    {
        Button b = UI(name, parent).AddComponent<Button>();
        b.gameObject.AddComponent<Image>();
        foreach (UnityAction a in onClick) b.onClick.AddListener(a);
        return b;
    }

    static GameObject RaceScreen(string name, Transform parent, bool active)
    {
        GameObject s = UI(name, parent);
        s.SetActive(active);
        return s;
    }

    /// <summary>A message that is off until the race shows it.</summary>
    static GameObject RacePrompt(string name, Transform parent, string text)
    {
        GameObject p = RaceLabel(name, parent, text).gameObject;
        p.SetActive(false);
        return p;
    }

    /// <summary>
    /// A race scene: the race's own objects (GameLogic, the track builder with its traffic, the waypoint master,
    /// the boss tuning, the sky camera), the HUD with all its screens, the screen manager, the currency bar, the text
    /// manager, and a sound manager that removes itself when the menu's one has been kept.
    /// </summary>
    static void RaceScene()
    {
        Add<LocManager>("LocManager", null);
        Add<AudioManager>("AudioManager", null);

        // The track comes first, so its start nodes are in place when GameLogic puts the cars on the grid.
        GameObject track = Node("ArtKitManager", null);
        track.AddComponent<ArtKitManager>();
        ObstacleManager obstacles = track.AddComponent<ObstacleManager>();
        obstacles.trafficPrefabs = new[] { Resources.Load<GameObject>("Character_Mater"), Resources.Load<GameObject>("Character_Ramone") };
        // The scene's own start line, which the waypoint master finds among its children when it wakes; the track
        // builder then hands it the start nodes of the first kit.
        WaypointMaster master = Add<WaypointMaster>("WaypointMaster", null);
        Waypoint startLine = Add<Waypoint>("StartLine", master.transform);
        startLine.startNode = true;
        RaceWaypointLists(startLine);

        GameLogic logic = Add<GameLogic>("GameLogic", null);
        // One rival: the grid's front row has two places (the track builder keeps the first start node).
        logic.rivalCount = 1;
        Add<BossSettings>("BossSettings", null);
        SkyboxCamera sky = Add<SkyboxCamera>("SkyboxCamera", null);
        sky.skyCam = sky.gameObject.AddComponent<Camera>();

        GameObject canvas = UI("HUDCanvas", null);
        canvas.AddComponent<GraphicRaycaster>();
        Transform c = canvas.transform;
        HUDController hud = canvas.AddComponent<HUDController>();
        hud.renderCam = Add<Camera>("UICamera", c);

        // One screen per PanelID, in the enum's order; the race uses FTUE, HUD, Pause and RevGame.
        PanelManager panels = canvas.AddComponent<PanelManager>();
        panels.panels = Enum.GetValues(typeof(PanelID)).Cast<PanelID>()
            .Select(id => RaceScreen(id.ToString(), c, false).AddComponent<Panel>()).ToArray();
        Transform hudScreen = panels.panels[(int)PanelID.HUD].transform;
        Transform ftueScreen = panels.panels[(int)PanelID.FTUE].transform;
        Transform pauseScreen = panels.panels[(int)PanelID.Pause].transform;
        Transform revScreen = panels.panels[(int)PanelID.RevGame].transform;

        // The rev meter and the countdown.
        hud.miniGameObject = RaceScreen("RevMeter", revScreen, false);
        RevMiniGame rev = hud.miniGameObject.AddComponent<RevMiniGame>();
        rev.needle = UI("Needle", hud.miniGameObject.transform).transform;
        RaceLabel("Goal", revScreen).gameObject.AddComponent<RaceConditionText>();
        hud.countdownParent = UI("Countdown", c);
        hud.countdownText = RaceLabel("CountdownText", hud.countdownParent.transform);
        hud.countdownGo = RacePrompt("Go", hud.countdownParent.transform, "GO!");

        // The in-race HUD.
        hud.hudCanvas = UI("InGame", hudScreen).AddComponent<CanvasGroup>();
        Transform inGame = hud.hudCanvas.transform;
        hud.timerText = RaceLabel("Timer", inGame);
        hud.speedo = UI("Speedo", inGame);
        SpeedoController speedo = hud.speedo.AddComponent<SpeedoController>();
        speedo.needleParent = UI("SpeedoNeedle", hud.speedo.transform).transform;
        speedo.txtSpeed = RaceLabel("Speed", hud.speedo.transform);
        speedo.txtMeasureType = RaceLabel("SpeedUnit", hud.speedo.transform);
        hud.boostButtonObject = UI("BoostHolder", inGame);
        Button boost = RaceButton("Boost", hud.boostButtonObject.transform);
        hud.boostButton = boost.gameObject.AddComponent<BoostButton>();
        hud.boostButton.fillImage = UI("BoostFill", boost.transform).AddComponent<Image>();
        boost.onClick.AddListener(hud.boostButton.Pressed);
        hud.pauseButton = RaceButton("PauseButton", inGame, hud.PauseGame);

        hud.objectiveDisplay = UI("Objective", inGame);
        Transform objective = hud.objectiveDisplay.transform;
        hud.objDisplayCountText = RaceLabel("ObjectiveCount", objective);
        hud.objectiveBar = UI("ObjectiveBar", objective).AddComponent<Slider>();
        hud.stars = new GameObject[3];
        hud.objectiveTexts = new Text[3];
        hud.objectiveRewardTexts = new Text[3];
        hud.nodeAnimators = new Animator[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject node = UI("Star" + (i + 1), objective);
            hud.stars[i] = node;
            hud.nodeAnimators[i] = node.AddComponent<Animator>();
            hud.objectiveTexts[i] = RaceLabel("Target" + (i + 1), node.transform);
            hud.objectiveRewardTexts[i] = RaceLabel("Reward" + (i + 1), node.transform);
        }
        hud.objectiveDisplayPanel = RaceScreen("ObjectiveBanner", inGame, false);
        hud.objectiveDisplayText = RaceLabel("ObjectiveText", hud.objectiveDisplayPanel.transform);

        GameObject jumpHolder = UI("JumpIndicators", inGame);
        hud.jumpIndicator = RacePrompt("JumpIndicator", jumpHolder.transform, "SWIPE UP TO JUMP");
        hud.goodJumpIndicator = RacePrompt("GoodJump", jumpHolder.transform, "GREAT JUMP");
        hud.badJumpIndicator = RacePrompt("BadJump", jumpHolder.transform, "MISSED JUMP");
        hud.nearMissObject = RacePrompt("NearMiss", inGame, "NEAR MISS");

        // Pickups fly from the car's spot on screen to the coin and boost counters.
        Transform pickups = UI("Pickups", inGame).transform;
        hud.startPos = UI("PickupStart", pickups).transform;
        hud.endPos = UI("CoinTarget", pickups).transform;
        hud.endPos.position = new Vector3(-300f, 500f, 0f);
        hud.boostPosition = UI("BoostTarget", pickups).transform;
        hud.boostPosition.position = new Vector3(300f, -400f, 0f);
        hud.goldLugnut = RaceScreen("GoldLugnut", pickups, false).transform;
        hud.silverLugnut = RaceScreen("SilverLugnut", pickups, false).transform;
        hud.boostPickup = RaceScreen("BoostPickup", pickups, false).transform;

        // Popups over the race.
        Transform popups = UI("Popups", c).transform;
        hud.popup_EOR_OutOfTime = RacePrompt("OutOfTime", popups, "OUT OF TIME");
        hud.popup_EOR_ObstacleHit = RacePrompt("ObstacleHit", popups, "CRASHED");
        hud.popup_EOR_ObjComplete = RacePrompt("ObjectiveDone", popups, "OBJECTIVE COMPLETE");
        hud.popup_EOR_AllObjComplete = RacePrompt("AllObjectivesDone", popups, "ALL STARS");
        hud.popup_ObjComplete = RacePrompt("StarEarned", popups, "STAR EARNED");
        hud.popup_Ability = RacePrompt("Ability", popups, "ABILITY");
        hud.popup_Missed = RacePrompt("Missed", popups, "MISSED");

        // Tutorial prompts (the FTUE screen).
        hud.ftueDrift = RacePrompt("DriftPrompt", ftueScreen, "TAP IN THE DRIFT ZONE");
        hud.ftueDriftAnimator = hud.ftueDrift.AddComponent<Animator>();
        hud.ftueDriftObjectToResetScale = hud.ftueDrift.transform;
        hud.ftueDirectionsLeftRight = RacePrompt("SwipePrompt", ftueScreen, "SWIPE LEFT");
        hud.ftueDirectionsLeftRight2 = RacePrompt("SwipePrompt2", ftueScreen, "SWIPE RIGHT");
        hud.ftueDirectionsUp = RacePrompt("SwipeUpPrompt", ftueScreen, "SWIPE UP");
        hud.ftueDirectionsDown = RacePrompt("SmashPrompt", ftueScreen, "SWIPE DOWN TO SMASH");
        hud.ftueDirectionsBoostSmash = RacePrompt("BoostSmashPrompt", ftueScreen, "BOOST TO SMASH");
        hud.ftueCompleteObjective = RacePrompt("ObjectivePrompt", ftueScreen, "REACH THE TARGETS FOR STARS");
        hud.ftueJump = RacePrompt("JumpPrompt", ftueScreen, "SWIPE UP ON THE RAMP");
        hud.ftueMidAirSwipeLeft = RacePrompt("MidAirLeftPrompt", ftueScreen, "SWIPE LEFT IN THE AIR");
        hud.ftueMidAirSwipeRight = RacePrompt("MidAirRightPrompt", ftueScreen, "SWIPE RIGHT IN THE AIR");
        hud.ftueBoost = RacePrompt("BoostPrompt", ftueScreen, "TAP BOOST");
        hud.ftueBoostHandAnimator = hud.ftueBoost.AddComponent<Animator>();
        hud.ftueFailed = RacePrompt("FailedPrompt", ftueScreen, "REVIVE FOR FREE");
        hud.ftueFailed.AddComponent<Animator>();
        hud.ftueOneStar = RacePrompt("OneStarPrompt", ftueScreen, "YOU EARNED A STAR");
        hud.ftueSpecialCrate = RacePrompt("SpecialCratePrompt", ftueScreen, "SMASH THE SPECIAL CRATE");
        hud.bossMinigameFTUE = RacePrompt("BossPrompt", ftueScreen, "TAP TO SHIFT");

        // The boss race's shift meter and progress bars.
        hud.bossMinigame = RaceScreen("BossRace", c, false).AddComponent<BossMinigame>();
        hud.bossMinigame.shiftMeter = UI("ShiftMeter", hud.bossMinigame.transform).AddComponent<Image>();
        hud.bossMinigame.playerProgress = UI("PlayerProgress", hud.bossMinigame.transform).AddComponent<Slider>();
        hud.bossMinigame.aiProgress = UI("BossProgress", hud.bossMinigame.transform).AddComponent<Slider>();

        // Pause: the menu, and the resume countdown that replaces it.
        hud.pauseHud = pauseScreen.gameObject;
        hud.pausePanel = UI("PauseMenu", pauseScreen);
        Transform pauseMenu = hud.pausePanel.transform;
        RaceLabel("Paused", pauseMenu, "PAUSED");
        hud.pauseobjText = RaceLabel("PauseObjective", pauseMenu);
        hud.pauseCountdown = RaceLabel("ResumeCountdown", pauseScreen, "3");
        hud.pauseCountdown.gameObject.SetActive(false);
        GameObject resumeCountdown = hud.pauseCountdown.gameObject;
        RaceButton("Resume", pauseMenu, hud.PauseGame, () => hud.pausePanel.SetActive(false), () => resumeCountdown.SetActive(true));
        Button retry = RaceButton("Retry", pauseMenu, hud.ReloadLevel);
        RestartGamePausePanel restart = hud.pausePanel.AddComponent<RestartGamePausePanel>();
        restart.refuelButton = retry;
        restart.fuelButtonImage = retry.GetComponent<Image>();
        RaceButton("Map", pauseMenu, hud.ReturnToSagaMap);
        hud.pauseReturnToGarage = RaceButton("Garage", pauseMenu, hud.ReturnToGarageFromPause);
        hud.pauseReturnToGarage.gameObject.AddComponent<Animator>();
        hud.pauseReturnToGarage.gameObject.AddComponent<CanvasGroup>();

        // Results: the finish screen, then the rewards for the stars.
        hud.eorSuccess = RaceScreen("Results", c, false);
        Transform results = hud.eorSuccess.transform;
        RaceLabel("ResultsTitle", results, "RACE COMPLETE");
        hud.eorObjectiveCompleteText = RaceLabel("ResultsObjective", results);
        hud.eorFailureText = RaceLabel("FailReason", results);
        hud.eorExtraRewardsAdButton = RaceButton("DoubleCoins", results, hud.DoubleCoinsAdFinishEOR).gameObject;
        hud.eorExtraRewardsAdButton.GetComponent<Button>().onClick.AddListener(SetInactive(hud.eorExtraRewardsAdButton));
        hud.eorExtraRewardsAdButton.SetActive(false);
        hud.eorExtraRewardsCoinNumber = RaceLabel("DoubleCoinsAmount", hud.eorExtraRewardsAdButton.transform);
        hud.doubleCoinsPopup = RacePrompt("CoinsDoubled", results, "COINS DOUBLED");
        UI("Confetti", results).AddComponent<Confetti>();
        hud.eorBottom = UI("ResultsBottom", results);
        RaceButton("Continue", hud.eorBottom.transform, hud.FinishEOR);
        hud.eorNodeAnimators = Enumerable.Range(1, 3).Select(i => UI("ResultStar" + i, results).AddComponent<Animator>()).ToArray();

        hud.rewardPanel = RaceScreen("Rewards", results, false);
        hud.rewardObjects = new GameObject[3];
        hud.rewardTexts = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            hud.rewardObjects[i] = RaceScreen("RewardStar" + (i + 1), hud.rewardPanel.transform, false);
            hud.rewardObjects[i].AddComponent<Animator>();
            hud.rewardTexts[i] = RaceLabel("RewardText", hud.rewardObjects[i].transform);
        }
        Button claim = RaceButton("Claim", hud.rewardPanel.transform, hud.ShowGacha);
        claim.gameObject.AddComponent<ClaimRewardsButton>();
        hud.claimRewardsText = RaceLabel("ClaimText", claim.transform);

        // Out of time or crashed: the revive offer, and the fail screen after it.
        hud.revivePanel = RaceScreen("Revive", c, false);
        Transform revive = hud.revivePanel.transform;
        hud.revivePanel.AddComponent<CanvasGroup>();
        RevivePanel revivePanel = hud.revivePanel.AddComponent<RevivePanel>();
        RaceLabel("ReviveTitle", revive, "CONTINUE?");
        revivePanel.currencyButton = RaceButton("ReviveGems", revive, revivePanel.SpendMoney, hud.ReviveSuccess);
        revivePanel.currencyValueText = RaceLabel("ReviveCost", revivePanel.currencyButton.transform);
        revivePanel.adButton = RaceButton("ReviveAd", revive, revivePanel.WatchAd);
        revivePanel.freeButton = RaceButton("ReviveFree", revive, revivePanel.WatchAd);
        revivePanel.failButton = RaceButton("Decline", revive, () => hud.ShowFailedGamePanel(true));
        revivePanel.youreSoClosePopup = RacePrompt("SoClose", revive, "YOU'RE SO CLOSE!");
        revivePanel.ftueEORText = RacePrompt("ReviveHint", revive, "USE GEMS TO KEEP RACING");
        // The older lugnut continue, kept in the scene switched off: the revive is paid in gems.
        Button lugnutContinue = RaceButton("ContinueLugnuts", revive, hud.ContinueWithCurrency);
        lugnutContinue.gameObject.SetActive(false);
        lugnutContinue.gameObject.AddComponent<ContinueWithCurrencyButton>().buttonText = RaceLabel("ContinueLugnutsText", lugnutContinue.transform);

        hud.reviveFailPanel = RaceScreen("Failed", c, false);
        Transform failed = hud.reviveFailPanel.transform;
        FailPanel failPanel = hud.reviveFailPanel.AddComponent<FailPanel>();
        RaceLabel("FailedTitle", failed, "RACE FAILED");
        Button failRetry = RaceButton("TryAgain", failed, hud.ReloadLevel);
        ToUpgradesFromGameButton toUpgrades = UI("UpgradesHolder", failed).AddComponent<ToUpgradesFromGameButton>();
        Button upgrades = RaceButton("Upgrades", toUpgrades.transform, toUpgrades.ToUpgrades, hud.ReturnToUpgradeFromGame);
        RaceButton("FailedMap", failed, hud.ReturnToSagaMap);
        failPanel.nonTutorialElements = new[] { upgrades.gameObject };
        failRetry.gameObject.AddComponent<CanvasGroup>();
        // Trying again costs the level's fuel: without it the garage is the way out.
        RestartGamePausePanel failFuel = UI("FuelCheck", failed).AddComponent<RestartGamePausePanel>();
        failFuel.refuelButton = failRetry;
        failFuel.fuelButtonImage = failRetry.GetComponent<Image>();
        RaceButton("FuelGarage", failed, hud.ReturnToGarageFromFuelScreen);

        // Blank holders for the gacha reward shown in place of the results (its scene is a prefab of its own).
        Blanks(hud, false);

        // The wallet bar.
        GameObject currency = UI("CurrencyBar", null);
        CurrencyBar bar = currency.AddComponent<CurrencyBar>();
        bar.bar = RaceScreen("Wallet", currency.transform, false).AddComponent<CanvasGroup>();
        bar.coinsText = RaceLabel("Coins", bar.bar.transform);
        bar.gemsText = RaceLabel("Gems", bar.bar.transform);
        bar.fuelText = RaceLabel("Fuel", bar.bar.transform);
    }
}
