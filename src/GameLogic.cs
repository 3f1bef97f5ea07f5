using System.Collections;
using System.Collections.Generic;
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;
using Fabric;
using UnityEngine;

/// <summary>
/// Runs a race scene: it puts the player's car and the level's rivals on the grid, counts the race
/// in, keeps the cars ranked by how far along the track they are, and ends, pauses and continues
/// the round. The tuning values the cars read live here.
/// </summary>
public class GameLogic : MonoBehaviour
{
    public static GameLogic instance;

    // Set by the retry button before the race scene is loaded again.
    public static bool raceStartingFromRetryButton;

    [Header("Cars")]
    [Tooltip("Car prefabs are loaded from this bundle by the vehicle table's car name")]
    public string carBundle = "cars";
    [Tooltip("How many rivals a regular race has")]
    public int rivalCount = 2;
    [Tooltip("Rows of the vehicle table the rivals of a regular race are drawn from")]
    public int[] rivalCarIDs = { 1, 2, 3, 4 };

    [HideInInspector]
    public List<Car> currentCars = new List<Car>();
    // Starting places handed out as the cars take their start nodes.
    [HideInInspector]
    public int tempPlacing = 1;

    [Header("Start")]
    public int countdownSeconds = 3;
    [Tooltip("How long GO stays on screen")]
    public float goDisplayTime = 1f;
    public string introMusic = "MX/Race/Intro";
    public string introMusicTail = "MX/Race/IntroTail";

    [Header("Boost")]
    public float maxBoosts = 5f;
    [Tooltip("Boost pad seconds for a good launch in a race and in a boss race")]
    public float minigameRewardRaceMode = 2f;
    public float minigameRewardBossMode = 2f;
    [Tooltip("Boost meter gained per second while drifting")]
    public float driftBoostFillRate = 0.5f;
    public float tapBoostReward = 1f;
    [Tooltip("Boost pad seconds for tapping every zone of a drift")]
    public float perfectDriftBoostReward = 2f;
    public float boostRewardForNearMiss = 1f;
    [Tooltip("Seconds at top speed before the shield comes on")]
    public float topSpeedShieldTime = 6f;

    [Header("Speed")]
    public float boostPadSpeed = 25f;
    public float boostSpeed = 40f;
    public float boostAccel = 40f;
    public float slalomSpeedMultiplier = 1.1f;
    public float driftSpeedIncreasePerTap = 5f;
    public int maxTickBonuses = 4;
    [Tooltip("Fall speed lost per second in the air")]
    public float gravity = 0.5f;

    [Header("Boss Race")]
    [Tooltip("How far from the shift point a tap may be and still count")]
    public float bossModeTapTolerance = 0.1f;
    [Tooltip("Boost pad seconds for a perfect shift")]
    public float bossModeTapReward = 1f;
    [Tooltip("Length of the drag race, in waypoints")]
    public float bossRaceDistance = 40f;

    [Header("Collisions")]
    public float carCollisionSpeedPenalty = 0.75f;
    public float batteringRamSpeedDamage = 0.5f;
    public int batteringRamDamage = 1;
    public float invincibilityTimeAfterShieldHit = 2f;
    [HideInInspector]
    public Car lastCrashedCar;
    [HideInInspector]
    public GameObject lastCrashedObstacle;

    [Header("Bots")]
    public float boostOnJumpProbability = 0.3f;
    public float jumpBoostTime = 1f;

    [Header("Round")]
    [Tooltip("Seconds between a crash and the offer to continue")]
    public float crashWarningDelay = 1.5f;
    [Tooltip("Seconds added to a timed race that ran out of time when it is continued")]
    public float continueTime = 10f;
    [Tooltip("Cleanup removes rivals further than this from the player")]
    public float cleanupDistance = 1000f;

    [HideInInspector]
    public bool isPaused;
    [HideInInspector]
    public int lugnutsAtStartOfRound;
    [HideInInspector]
    public LevelEndReason lastLevelEndReason;
    [HideInInspector]
    public int continuesUsed;

    private bool ready;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A race can be retried from the pause screen, with time stopped and the pause mix on, so
    /// both are put back first. The cars are placed once the track has its start nodes.
    /// </summary>
    IEnumerator Start()
    {
        Time.timeScale = 1f;
        lugnutsAtStartOfRound = Inventory.LugnutCount();

        AudioManager.Instance.Pause(false);
        AudioManager.Instance.MasterSnapshot();
        AudioManager.Instance.NewMusicEvent = introMusic;
        AudioManager.Instance.PlayMusic();

        while (WaypointMaster.instance == null || WaypointMaster.instance.startNodes == null || WaypointMaster.instance.startNodes.Count == 0)
        {
            yield return null;
        }

        SpawnCars();
    }

    /// <summary>
    /// The player first, so that it is given the first start node, then the boss on a boss race
    /// or the rivals on a regular race. Each car takes its start node when it starts.
    /// </summary>
    void SpawnCars()
    {
        // The garage keeps the chosen car's prefab here; without a visit to the garage the first
        // car of the vehicle table races.
        if (Global.CurrentCarObject == null)
        {
            Global.CurrentCarObject = LoadCar(LevelsCSV.GetCarLevels(0).carName);
        }

        Car player = SpawnCar(Global.CurrentCarObject);
        player.SetAI(false);

        if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
        {
            Car boss = SpawnCar(LoadCar(LevelsCSV.GetCarLevels(Global.CurrentLevelInfo.enemyCarID).carName));
            boss.SetAI(true);
        }
        else if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace)
        {
            List<string> candidates = new List<string>();

            for (int i = 0; i < rivalCarIDs.Length; i++)
            {
                string carName = LevelsCSV.GetCarLevels(rivalCarIDs[i]).carName;

                if (carName != Global.CurrentCarObject.name)
                {
                    candidates.Add(carName);
                }
            }

            for (int i = 0; i < rivalCount && candidates.Count > 0; i++)
            {
                int pick = Random.Range(0, candidates.Count);
                Car rival = SpawnCar(LoadCar(candidates[pick]));
                candidates.RemoveAt(pick);
                rival.SetAI(true);
            }
        }
    }

    GameObject LoadCar(string carName)
    {
        return AssetBundleLoader.Instance.LoadAsset(carBundle, carName) as GameObject;
    }

    Car SpawnCar(GameObject prefab)
    {
        Car car = Instantiate(prefab).GetComponent<Car>();
        currentCars.Add(car);
        return car;
    }

    /// <summary>
    /// Run by the player's car once it is on the grid: after the intro camera, the rev meter runs
    /// through the countdown, and the race is on at GO.
    /// </summary>
    public IEnumerator StartCountdown(Car car)
    {
        while (!car.FinishedIntro())
        {
            yield return null;
        }

        HUDController.instance.ShowMinigame(true);

        for (int i = countdownSeconds; i > 0; i--)
        {
            HUDController.instance.ShowCountdownTimer(i);
            AudioManager.Instance.PlaySfx("SFX/UI/Race/Countdown");
            yield return new WaitForSeconds(1f);
        }

        HUDController.instance.ShowCountdownTimer(0);
        AudioManager.Instance.PlaySfx("SFX/UI/Race/CountdownGo");
        ready = true;

        HUDController.instance.ShowMinigame(false);
        HUDController.instance.hudCanvas.gameObject.SetActive(true);
        HUDController.instance.ShowHUD(true);
        LogGameStart(car);

        yield return new WaitForSeconds(goDisplayTime);
        HUDController.instance.ShowCountdownTimer(-1);
    }

    /// <summary>
    /// A retried race was logged by the retry button already.
    /// </summary>
    void LogGameStart(Car car)
    {
        if (!raceStartingFromRetryButton && SwrveManager.instance)
        {
            LevelInfo info = Global.CurrentLevelInfo;
            SwrveManager.instance.LogAction(new ActionAnalytics("game_start", "action", info.levelIndex, "new", info.mileStone.ToString(), car.name + "|lvl_" + car.starLevel + "|score_" + car.scoreRating, info.enviromentName, "speed_" + car.level_speed + "|accel_" + car.level_accel + "|ability_" + car.level_boost));
        }

        raceStartingFromRetryButton = false;
    }

    /// <summary>
    /// True from GO until the round ends, and again once it is continued.
    /// </summary>
    public bool IsReady()
    {
        return ready;
    }

    void Update()
    {
        if (!ready)
        {
            return;
        }

        for (int i = 0; i < currentCars.Count; i++)
        {
            if (currentCars[i] != null)
            {
                currentCars[i].SetPlacing(Placing(currentCars[i], false));
            }
        }
    }

    /// <summary>
    /// The placing of the car that is finishing: the player, or for a bot the bot that has just
    /// finished.
    /// </summary>
    public int GetFinalPlacing(bool isAI)
    {
        Car finisher = Car.playerInstance;

        if (isAI)
        {
            finisher = null;

            for (int i = 0; i < currentCars.Count; i++)
            {
                Car car = currentCars[i];

                if (car != null && car.isAI && car.IsFinished() && car.finalPlacing == 0)
                {
                    finisher = car;
                    break;
                }
            }
        }

        return Placing(finisher, true);
    }

    /// <summary>
    /// Cars that have finished keep the order they finished in and are ahead of the cars still
    /// racing, which are ordered by their progress along the track; cars level with each other keep
    /// their grid order. A car that is finishing now counts as still racing.
    /// </summary>
    int Placing(Car car, bool finishing)
    {
        bool carDone = !finishing && HasFinished(car);
        int carIndex = currentCars.IndexOf(car);
        int placing = 1;

        for (int i = 0; i < currentCars.Count; i++)
        {
            Car other = currentCars[i];

            if (other == null || other == car)
            {
                continue;
            }

            bool otherDone = HasFinished(other);

            if (otherDone && carDone)
            {
                if (other.finalPlacing < car.finalPlacing)
                {
                    placing++;
                }
            }
            else if (otherDone)
            {
                placing++;
            }
            else if (!carDone)
            {
                float otherProgress = other.CurrentProgress();
                float carProgress = car.CurrentProgress();

                if (otherProgress > carProgress || (otherProgress == carProgress && i < carIndex))
                {
                    placing++;
                }
            }
        }

        return placing;
    }

    bool HasFinished(Car car)
    {
        return car.IsFinished() && car.finalPlacing > 0;
    }

    /// <summary>
    /// The player's car has finished: the round stops (the cars stop where they are) and the
    /// race HUD goes, leaving the results, revive or fail screen the car has opened.
    /// </summary>
    public void OnGameFinished(LevelEndReason reason)
    {
        lastLevelEndReason = reason;
        ready = false;
        HUDController.instance.ShowHUD(false);
    }

    /// <summary>
    /// The player has crashed: the round stops and, after a moment, the offer to continue opens.
    /// </summary>
    public void EndWithFuelWarning()
    {
        ready = false;
        HUDController.instance.PopupObstacleHit();
        StartCoroutine(ShowFuelWarning());
    }

    IEnumerator ShowFuelWarning()
    {
        yield return new WaitForSeconds(crashWarningDelay);

        HUDController.instance.ShowHUD(false);
        HUDController.instance.ShowRevivePanel(true);
    }

    /// <summary>
    /// Continues a round that ended by a crash or by running out of time: what was hit is cleared
    /// away, a timed race gets more time, and the player's car drives on, with the rivals that ran
    /// out of time with it.
    /// </summary>
    public void ContinueGame()
    {
        continuesUsed++;
        Car player = Car.currentPlayer;

        if (lastCrashedCar != null && lastCrashedCar.isObstacleCar)
        {
            Destroy(lastCrashedCar.gameObject);
        }

        lastCrashedCar = null;

        if (lastCrashedObstacle != null)
        {
            lastCrashedObstacle.SetActive(false);
        }

        lastCrashedObstacle = null;

        if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace && !Global.CurrentLevelInfo.untimed && player.GetRaceTime() <= 0f)
        {
            player.AddRaceTime(continueTime);
            HUDController.instance.ShowTimerText(true);

            foreach (Car car in currentCars)
            {
                if (car != null && car != player && car.IsFinished() && car.GetRaceTime() <= 0f)
                {
                    car.AddRaceTime(continueTime);
                    car.finalPlacing = 0;
                    car.ContinueWithFuel();
                }
            }
        }

        player.ContinueWithFuel();
        ready = true;

        AudioManager.Instance.MasterSnapshot();
        AudioManager.Instance.NewMusicEvent = introMusic;
        AudioManager.Instance.PlayMusic();
    }

    /// <summary>
    /// Pauses the race, or resumes it when it is paused.
    /// </summary>
    public void Pause()
    {
        isPaused = !isPaused;
        Time.timeScale = isPaused ? 0f : 1f;
    }

    public void EndMusic()
    {
        EventManager.Instance.PostEvent(introMusicTail, EventAction.StopSound);
        AudioManager.Instance.NewMusicEvent = string.Empty;
        AudioManager.Instance.PlayMusic();
    }

    /// <summary>
    /// Frees the rivals that are far from the player and out of the picture.
    /// </summary>
    public void Cleanup()
    {
        Vector3 playerPosition = Car.currentPlayer.transform.position;

        for (int i = currentCars.Count - 1; i >= 0; i--)
        {
            Car car = currentCars[i];

            if (car == null)
            {
                currentCars.RemoveAt(i);
            }
            else if (car != Car.currentPlayer && Vector3.Distance(car.transform.position, playerPosition) > cleanupDistance)
            {
                Destroy(car.gameObject);
                currentCars.RemoveAt(i);
            }
        }
    }
}
