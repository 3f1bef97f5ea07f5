/*
 * Runs the in-race HUD: game code reaches it through the static instance set in Awake and calls
 * its public methods to show the countdown, race timer, boost bar, objective progress, pickups
 * flying to the currency bar, pause and resume, end-of-race, revive and fail panels, rewards,
 * gacha and tutorial popups. Awake builds the pickup pools and resets every display before other
 * code calls in. Pausing sets resumingPlay, and Update then drives the three-second resume
 * countdown. The end of a race runs through ShowEOR or ShowFailedGamePanel, which record
 * extraRewardCoinDifference for the ad bonus, then FinishEOR, which leads to ShowRewards or
 * ShowGacha and finally LoadScene. Star progress is kept in objectiveBar.value, which later
 * methods read back as the player's score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;
using Fabric;

using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

/// <summary>
/// Scene-wide HUD MonoBehaviour. Most members only switch UI objects on or off. The logic sits in
/// the timer caching, objective bar banding, pickup flight, pause toggle and the end-of-race reward
/// rules.
/// </summary>
public class HUDController : MonoBehaviour
{    
    // Singleton instance.
    public static HUDController instance;
    /// <summary>
    /// Lugnuts gained this round: Inventory.LugnutCount() minus
    /// GameLogic.instance.lugnutsAtStartOfRound, for example 160 - 100 = 60. ShowEOR and
    /// ShowFailedGamePanel set it, and DoubleCoinsAdFinishEOR scales it for the ad bonus, so one of
    /// the first two must run before the ad callback.
    /// </summary>
    public int extraRewardCoinDifference { get; private set; }

    /// <summary>
    /// ShowUIMaster turns only this camera on or off, which hides or shows the whole HUD while its
    /// objects stay active.
    /// </summary>
    public Camera renderCam;

    [Header("Countdown Related")]
    public GameObject countdownParent;
    /// <summary>
    /// ShowCountdownTimer shows this only for index 0; every other index hides it.
    /// </summary>
    public GameObject countdownGo;
    public Text countdownText;
    public GameObject miniGameObject;

    [Header("Ingame HUD")]
    public CanvasGroup hudCanvas;
    public Text timerText;
    public GameObject speedo;
    public GameObject boostButtonObject;
    
    [Header("Near Miss")]
    public GameObject nearMissObject;

    [Header("Pause HUD")]    
    public GameObject pauseHud;
    public GameObject pausePanel;
    public Text pauseCountdown;
    /// <summary>
    /// Disabled during the resume countdown and while either boost-smash tutorial overlay is shown.
    /// </summary>
    public Button pauseButton;
    public Text pauseobjText;
    /// <summary>
    /// Dimmed and disabled in Start for level indexes 0 and 1.
    /// </summary>
    public Button pauseReturnToGarage;
    /// <summary>
    /// Seconds left in the resume countdown, read from unscaled time, and reset to 3 when the
    /// countdown finishes.
    /// </summary>
    private float pauseTimer = 3.0f;
    private float pauseLastTime = 4.0f; //use to only update text when needed; above 3 until the countdown's first frame
    /// <summary>
    /// Set by PauseGame when the game is already paused. While it is true, Update calls
    /// UnpauseGameCountdown every frame.
    /// </summary>
    private bool resumingPlay = false;
    
    [Header("End of Race")]
    public GameObject eorSuccess;
    public Text eorFailureText;
    public Text eorObjectiveCompleteText;
    /// <summary>
    /// ShowEOR null-checks this button, so a scene without it skips the ad offer.
    /// </summary>
    public GameObject eorExtraRewardsAdButton;
    public Text eorExtraRewardsCoinNumber;

    [Header("Revive Screen")]
    public GameObject revivePanel;
    public GameObject reviveFailPanel;

    [Header("Boost Bar")]
    public BoostButton boostButton;

    [Header("Jump Indiciator")]
    public GameObject jumpIndicator;
    public GameObject goodJumpIndicator;
    public GameObject badJumpIndicator;

    [Header("FTUE Drift")]
    public GameObject ftueDrift;
    public Animator ftueDriftAnimator;
    public Transform ftueDriftObjectToResetScale;
    
    [Header("Boss MiniGame")]
    public BossMinigame bossMinigame;
    public GameObject bossMinigameFTUE;

    private int tick = 0;

    private Car ownerCar;

    /// <summary>
    /// Placed between the minutes and seconds strings in SetTimer's mm:ss form.
    /// </summary>
    private string strTimeDivider = ":";

    [Header("Rewards Panel")]
    public GameObject rewardPanel;
    public GameObject eorBottom;
    /// <summary>
    /// Indexed 0 to 2 for stars one to three in ShowRewards, so each of these arrays needs at least
    /// three entries.
    /// </summary>
    public GameObject[] rewardObjects;
    public Text[] rewardTexts;
    public GameObject doubleCoinsPopup;
    public Text claimRewardsText;

    [Header("Pickup FX")]
    public Transform startPos;
    public Transform endPos;
    public Transform goldLugnut;
    public Transform silverLugnut;
    public Transform boostPickup;
    /// <summary>
    /// One pool per pickup type, each lugnutPoolSize transforms long, built by MakeLugnuts and
    /// reused in rotation.
    /// </summary>
    private Transform[] goldLugnutPool;
    private Transform[] silverLugnutPool;
    private Transform[] boostPool;
    /// <summary>
    /// The index moves forward before each use, so the first pickup uses slot 1 and slot 0 is
    /// reached only after wrapping past the end.
    /// </summary>
    private int currentGoldLugnutIndex = 0;
    private int currentSilverLugnutIndex = 0;
    private int currentBoostIndex = 0;
    /// <summary>
    /// Flight target for boost pickups. Lugnuts fly to endPos instead.
    /// </summary>
    public Transform boostPosition;

    [Header("Objective Display")]
    public GameObject objectiveDisplay;
    public Text objDisplayCountText;
    public GameObject[] stars;
    GameObject driftMinigameObj;
    /// <summary>
    /// Value 0 to 1 in three thirds, one per star. PopupObjectiveComplete, ShowEOR and the
    /// analytics score read it back as the player's progress.
    /// </summary>
    public Slider objectiveBar;
    public Text[] objectiveTexts;
    public Text[] objectiveRewardTexts;
    /// <summary>
    /// Star nodes one to three. UpdateObjective fires "NodeReached" on each one as its threshold is
    /// crossed.
    /// </summary>
    public Animator[] nodeAnimators;
    public Animator[] eorNodeAnimators;
    public GameObject objectiveDisplayPanel;
    public Text objectiveDisplayText;
    
    [HideInInspector]
    public int starCount;

    [Header("Gacha System")]
    public GameObject gachaContainer;
    public GameObject gacha_preOpen;
    public GameObject gacha_lugnuts;
    public Text lugnutsText;
    public Text lugnutsCountText;
    public GameObject gacha_blueprints;
    public Text blueprintsText;

    [Header("FTUE (Additional) Screens")]
    public GameObject ftueDirectionsLeftRight;
    public GameObject ftueDirectionsLeftRight2;
    public GameObject ftueDirectionsUp;
    public GameObject ftueDirectionsDown;
    public GameObject ftueDirectionsBoostSmash;
    public GameObject ftueCompleteObjective;
    public GameObject ftueJump;
    public GameObject ftueMidAirSwipeLeft;
    public GameObject ftueMidAirSwipeRight;
    public GameObject ftueBoost;
    public Animator ftueBoostHandAnimator;
    public GameObject ftueFailed;
    public GameObject ftueOneStar;
    public GameObject ftueSpecialCrate;
    
    /// <summary>
    /// Incremented on every FTUE_Objective and ShowDriftFTUE call, show or hide, so their voice
    /// lines play only on the very first call.
    /// </summary>
    int ftueCount;
    int ftueDriftCount;

    [Header("Popups")]
    public GameObject popup_EOR_OutOfTime;
    public GameObject popup_EOR_ObstacleHit;
    public GameObject popup_EOR_ObjComplete;
    public GameObject popup_EOR_AllObjComplete;
    public GameObject popup_ObjComplete;
    public GameObject popup_Ability;
    public GameObject popup_Missed;

    /// <summary>
    /// Bound for the random x and y starting velocity of a pickup, in both signs.
    /// </summary>
    public float randomVelocity = 120.0f;
    /// <summary>
    /// Speed the pickup's velocity is steered toward, aimed at its target.
    /// </summary>
    public float pickupSpeed = 60.0f;
    /// <summary>
    /// Seconds (scaled time) that ShowObjectiveDisplayText keeps the objective text panel visible.
    /// </summary>
    public float objectiveDisplayTime = 5.0f;
    /// <summary>
    /// Scaled-time delay after the second jump tutorial closes before the mid-air swipe tutorial
    /// opens.
    /// </summary>
    public float timeBetweenJumpAndMidAirLeftRightFTUEs = 0.5f;

    System.TimeSpan convertedTime;
    /// <summary>
    /// Starts at -1 so the first SetTimer call always builds the seconds string. Both cached values
    /// let SetTimer rebuild strings only when the shown digits change.
    /// </summary>
    private int timer_oldSeconds = -1;
    private int timer_oldMinutes = 0;

    private string strSeconds;
    private string strMinutes;

    /// <summary>
    /// Size of each pickup pool. An eleventh pickup in quick succession reuses the slot of the
    /// first, restarting its flight from startPos.
    /// </summary>
    private int lugnutPoolSize = 10;
    /// <summary>
    /// False until the first SetTimer call, so that call always draws. Later calls are thinned to
    /// every third frame.
    /// </summary>
    bool firstTimerShown;
    /// <summary>
    /// True for the two seconds of ChangeTimerTextColourToRed, so SetTimer does not turn the text
    /// white during that time.
    /// </summary>
    bool isFlashing = false;
    /// <summary>
    /// One-shot flags for the three star nodes. They are set only while objectiveDisplay is active
    /// (and, for star one, also in level 0). While the display is hidden, each UpdateObjective call
    /// in that band repeats the trigger and sound.
    /// </summary>
    bool obj1AnimTriggered;
    bool obj2AnimTriggered;
    bool obj3AnimTriggered;
    private bool isFading = false;

    /// <summary>
    /// Counts FTUE_Jump show calls. It picks funnel step 5 or 6 and opens the mid-air tutorial when
    /// the second one is hidden.
    /// </summary>
    private int jumpFTUEsShown = 0;

    /// <summary>
    /// Counts FTUE_Jump calls, show or hide, made while jumpFTUEsShown is 1. The jump voice line
    /// plays only on the first.
    /// </summary>
    private int jumpCounter = 0;

    [HideInInspector]
    public int shownDirFTUE = 0;

    /// <summary>
    /// In level 0, ShowHUD hides the objective bar until FTUE_Objective has shown it once and set
    /// this.
    /// </summary>
    private bool hasShownObjectiveFTUE = false;

    /// <summary>
    /// Last value forwarded to boostButton. It starts at -1, so Awake's -0.1 differs and is always
    /// passed on.
    /// </summary>
    public float oldBoostValue = -1;


    /// <summary>
    /// Callback run by AnimatePickup when a pickup reaches its target while still active.
    /// </summary>
    private delegate void OnPickupReachedTarget();

    /// <summary>
    /// Sets the singleton and puts every display into its empty starting state before Start or any
    /// outside caller runs.
    /// </summary>
    void Awake() 
    {
        //called before Start()      
        HUDController.instance = this;        
        // A negative index clears the countdown text and hides countdownGo.
        ShowCountdownTimer(-1);
        this.hudCanvas.gameObject.SetActive(false);
        // -0.1 differs from the initial oldBoostValue, so it reaches boostButton.SetBoostValue.
        UpdateBoostBar(-0.1f);      
        // Zeroes the objective bar and count. Boss races other than PerfectShifts return early
        // there and have the display hidden just below.
        UpdateObjective(-1);  
        timerText.text = string.Empty;

        // Drift mode shows the speedometer. Boss races other than PerfectShifts hide the objective
        // display, which matches UpdateObjective's early return for the same case.
        if (Global.CurrentLevelInfo.gameMode == GameMode.Drift)
        {
            speedo.SetActive(true);
        }
        else if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace
            && Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
        {
            this.objectiveDisplay.SetActive(false);
        }
        // Pools must exist before any Collect call, because those calls index them directly.
        MakeLugnuts();

        if (AssetBundleLoader.Instance)
        {
            // Runs only when an AssetBundleLoader is present in the scene.
            AssetBundleLoader.Instance.ReloadShaders(gameObject);
        }
    }

    /// <summary>
    /// Sets up tutorial restrictions and the star threshold labels, and logs the level-start funnel
    /// and timing events for tutorial progress values 0, 2 and 3.
    /// </summary>
    void Start()
    {
        // If tutorial hasnt been compleated yet, disable pause button
        if (Global.CurrentLevelInfo.levelIndex <= 1)
        {
            pauseReturnToGarage.interactable = false;
            pauseReturnToGarage.GetComponent<Animator>().enabled = false;
            pauseReturnToGarage.GetComponent<CanvasGroup>().alpha = 0.1f;
        }
        // Each label shows its star threshold. UpdateObjective blanks each one when that star is
        // reached.
        objectiveTexts[0].text = Global.CurrentLevelInfo.target1Star.ToString();
        objectiveTexts[1].text = Global.CurrentLevelInfo.target2Star.ToString();
        objectiveTexts[2].text = Global.CurrentLevelInfo.target3Star.ToString();
        
		// ShowEOR changes this key from 0 to 1 after the first finished race. Only 0, 2 and 3 log
		// here; any other value logs nothing.
		int tutorialProgress = PlayerPrefs.GetInt("playedTutorial", 0);

		if (SwrveManager.instance)
        {
			if (tutorialProgress == 0)
			{
				SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 1, "level_01_start"));
				SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_loading", 1, "level_01_start"));
            }
			else if (tutorialProgress == 2)
			{
				SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 21, "level_02_start"));
				SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_loading", 16, "level_02_start"));
			}
			else if (tutorialProgress == 3)
			{
				SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 30, "level_03_start"));
				SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_loading", 25, "level_03_start"));
			}
        }
    }

    public void ShowUIMaster(bool newState)
    {
        renderCam.enabled = newState;
    }

    /// <summary>
    /// Clones each template lugnutPoolSize times under the template's own parent, inactive.
    /// Assigning parent keeps the world transform, so localScale is set back to one afterward.
    /// </summary>
    private void MakeLugnuts()
    {
        goldLugnutPool = new Transform[lugnutPoolSize];
        for (int i = 0; i < goldLugnutPool.Length; i++)
        {
            goldLugnutPool[i] = Instantiate(goldLugnut) as Transform;
            goldLugnutPool[i].parent = goldLugnut.transform.parent;
            goldLugnutPool[i].gameObject.SetActive(false);
            goldLugnutPool[i].localScale = Vector3.one;
        }
        silverLugnutPool = new Transform[lugnutPoolSize];
        for (int i = 0; i < silverLugnutPool.Length; i++)
        {
            silverLugnutPool[i] = Instantiate(silverLugnut) as Transform;
            silverLugnutPool[i].parent = silverLugnut.transform.parent;
            silverLugnutPool[i].gameObject.SetActive(false);
            silverLugnutPool[i].localScale = Vector3.one;
        }
        boostPool = new Transform[lugnutPoolSize];
        for (int i = 0; i < boostPool.Length; i++)
        {
            boostPool[i] = Instantiate(boostPickup) as Transform;
            boostPool[i].parent = boostPickup.transform.parent;
            boostPool[i].gameObject.SetActive(false);
            boostPool[i].localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Starts one flight per count, each ending with CurrencyBar.instance.OnLugnutReachedText. A
    /// count of zero or less starts nothing. Example: index at 8 and count 3 gives slots 9, 0 and
    /// 1.
    /// </summary>
    public void CollectGoldLugnut(int count)
    {
        for (var i = 0; i < count; i++)
        {
            currentGoldLugnutIndex++;
            if (currentGoldLugnutIndex >= goldLugnutPool.Length) { currentGoldLugnutIndex = 0; }
            StartCoroutine(AnimatePickup(goldLugnutPool[currentGoldLugnutIndex], endPos.position,
                delegate
                    {
                        CurrencyBar.instance.OnLugnutReachedText();
                    }));
        }
    }

    /// <summary>
    /// Same rotation as the gold pool, one pickup per call.
    /// </summary>
    public void CollectSilverLugnut()
    {
        currentSilverLugnutIndex++;
        if (currentSilverLugnutIndex >= silverLugnutPool.Length) { currentSilverLugnutIndex = 0; }
        StartCoroutine(AnimatePickup(silverLugnutPool[currentSilverLugnutIndex], endPos.position,
            delegate
                {
                    CurrencyBar.instance.OnLugnutReachedText();
                })); 
    }

    /// <summary>
    /// Boosts fly to boostPosition and have no arrival callback.
    /// </summary>
    public void CollectBoost()
    {   
        currentBoostIndex++;
        if (currentBoostIndex >= boostPool.Length) { currentBoostIndex = 0; }
        StartCoroutine(AnimatePickup(boostPool[currentBoostIndex], boostPosition.position));
        
    }

    /// <summary>
    /// Moves a pooled pickup from startPos toward targetPos along a curved path. Each frame it
    /// moves by velocity times scaled deltaTime, then lerps velocity 10% toward the direction to
    /// the target times pickupSpeed. Example: velocity (120,0) with target straight up gives
    /// (108,6) after one step. With Time.timeScale at 0 the pickup stops mid-flight.
    /// </summary>
    IEnumerator AnimatePickup(Transform pickupTrans, Vector3 targetPos, OnPickupReachedTarget onReachedTarget = null)
    {
        Vector3 newPos = startPos.position;
        Vector3 velocity = Vector3.zero;
        pickupTrans.gameObject.SetActive(true);
        float lerpValue = 0.1f;
        pickupTrans.position = newPos;
        velocity.x = UnityEngine.Random.Range(-randomVelocity, randomVelocity);
        velocity.y = UnityEngine.Random.Range(-randomVelocity, randomVelocity);

        // Stops within one unit of the target. pickupTrans.position always equals newPos, so the
        // check follows the simulated path.
        while (Vector3.Distance(pickupTrans.position, targetPos) > 1.0f)
        {
            newPos += velocity * Time.deltaTime;
            Vector3 newDir = targetPos - newPos;
            newDir.Normalize();

            velocity = Vector3.Lerp(velocity, newDir * pickupSpeed, lerpValue);
            pickupTrans.position = newPos;

            yield return null;
        }

        // A pickup switched off during flight, for example by RemoveCurrencyDisplay, arrives
        // without running its callback.
        if (pickupTrans.gameObject.activeSelf)
        {
            if (onReachedTarget != null) onReachedTarget();

            pickupTrans.gameObject.SetActive(false);            
        }
    }

    public void ShowBossMiniGame()
    {
        // Activated first so StartMinigame runs on an active object.
        bossMinigame.gameObject.SetActive(true);

        bossMinigame.StartMinigame();
    }

    /// <summary>
    /// Draws the race timer as mm:ss from 60 seconds up and as two-digit seconds below that.
    /// TimeSpan.Seconds truncates, so 75.4 shows "01:15" and 9.7 shows "09".
    /// </summary>
    public void SetTimer(float newTimer, bool showRed)
    {
        // The first call skips the frame check so the text appears at once.
        if(firstTimerShown == true)
        {
            //only update the timer every 3 frames, as there isn't much point a) when its not changing very much b) I don't want to be converting to TimeSpan all the time
            if((Time.frameCount % 3) != 0)
                return;
        }

        // showRed forces red every drawn frame. Otherwise the colour returns to white unless a
        // flash is running.
        if (showRed == true)
        {
            timerText.color = Color.red;
        }
        else if(isFlashing == false)
        {
            timerText.color = Color.white;
        }

        firstTimerShown = true;

        bool timerValueUpdated = false;
        convertedTime = System.TimeSpan.FromSeconds(newTimer);

        int minutes = convertedTime.Minutes;
        int seconds = convertedTime.Seconds;

        // Minutes are rebuilt only at 60 seconds and above. Below that the stale strMinutes is
        // never shown.
        if (newTimer >= 60.0f && minutes != timer_oldMinutes)
        {
            strMinutes = convertedTime.Minutes.ToString("00");
            //update stored minutes
            timer_oldMinutes = minutes;
            timerValueUpdated = true;
        }

        // Example: 59.9 then 59.2 both give 59 seconds, so the second call changes no text.
        if (seconds != timer_oldSeconds)
        {
            strSeconds = convertedTime.Seconds.ToString("00");
            //update stored seconds
            timer_oldSeconds = seconds;
            timerValueUpdated = true;
        }

        if (timerValueUpdated == true)
        {
            // The mm:ss form starts at 60, where minutes are cached from. Negative values leave the
            // previous text in place.
            if (newTimer >= 60.0f)
            {
                timerText.text = strMinutes + strTimeDivider + strSeconds;
            }
            else if(newTimer >= 0.0f)
            {
                timerText.text = strSeconds;
            }            
        }
    }

    public void ShowTimerText(bool newState)
    {
        timerText.gameObject.SetActive(newState);
    }

    /// <summary>
    /// Turns the timer red for two scaled seconds. isFlashing keeps SetTimer from switching it back
    /// to white early.
    /// </summary>
    public void FlashTimerText()
    {
        StartCoroutine(ChangeTimerTextColourToRed());
    }

    // Change to red and back
    IEnumerator ChangeTimerTextColourToRed()
    {
        isFlashing = true;
        timerText.color = Color.red;
        yield return new WaitForSeconds(2);
        isFlashing = false;
        timerText.color = Color.white;
    }

    /// <summary>
    /// The P key goes through the same path as an app resume, which pauses the race if
    /// PauseGameIfSafe allows it. The resume countdown advances here each frame.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.P))
        {
            OnApplicationPause(false);
        }

        if (resumingPlay)
        {
            UnpauseGameCountdown();
        }
    }

    /// <summary>
    /// Uses activeInHierarchy, so it returns false when a parent is inactive even if ftueDrift
    /// itself is on.
    /// </summary>
    public bool IsDriftFTUEActive()
    {
        return ftueDrift.activeInHierarchy;
    }

    /// <summary>
    /// Resets the scale of the animated object on every call, then switches the overlay at half
    /// animator speed. The counter counts hides as well, so the drift voice line plays only on the
    /// first call.
    /// </summary>
    public void ShowDriftFTUE(bool newState)
    {
        ftueDriftObjectToResetScale.localScale = Vector3.one;

        if (newState)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }

        ftueDrift.SetActive(newState);
        ftueDriftAnimator.speed = 0.5f;

        ftueDriftCount++;

        if(ftueDriftCount == 1)
        {
            AudioManager.Instance.PlayVO("DX/FTUE/Race2/DriftZone");
        }
    }

    public void SetOwner(Car newCar)
    {
        ownerCar = newCar;
    }

    /// <summary>
    /// 0 shows the countdown object, leaving the text as it was. A positive index writes that digit
    /// and hides the object, for example 3 gives "3". A negative index clears the text.
    /// </summary>
    public void ShowCountdownTimer(int index)
    {
        if(index == 0)
        {
            countdownGo.SetActive(true);
        }
        else
        {
            if(index > 0)
            {
                countdownText.text = index.ToString();
            }
            else
            {
                countdownText.text = string.Empty;
            }
            
            countdownGo.SetActive(false);
        }
    }

    /// <summary>
    /// Maps the score onto the bar in three bands separated by target1Star, target2Star and
    /// target3Star. Crossing a threshold triggers its node, star sound and popup. Example with
    /// targets 10/20/30: a score of 5 gives 0.165, 15 gives 0.4995 and 30 gives 1.
    /// </summary>
    public void UpdateObjective(int newScore)
    {
        // These boss races have no objective display, so the bar is left as it is.
        if ((Global.CurrentLevelInfo.gameMode == GameMode.BossRace && Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts))
        {
            return;
        }

        // Negative scores, as from Awake, reset the bar and count to zero.
        if (newScore < 0)
        {
            objectiveBar.value = 0;
            objDisplayCountText.text = 0.ToString();
            return;
        }
        // In PerfectShifts, the score is capped at target3Star - 1 unless the player has finished
        // first, so the bar cannot fill before a win. Example: target3Star 30 and score 32 give
        // 29.
        if (Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts)
        {
            if (!Car.currentPlayer.IsFinished() || Car.currentPlayer.finalPlacing != 1)
            {
                if (newScore >= Global.CurrentLevelInfo.target3Star)
                {
                    newScore = Global.CurrentLevelInfo.target3Star - 1;
                }
            }
        }

        objDisplayCountText.text = newScore.ToString();


        // Mathf.Lerp clamps its t to 0..1 in every band, so the bar never leaves its third.
        if (newScore < Global.CurrentLevelInfo.target1Star)
        {
            objectiveBar.value = Mathf.Lerp(0.0f, 0.33f, (float)newScore / Global.CurrentLevelInfo.target1Star);
        }
        else if (newScore >= Global.CurrentLevelInfo.target1Star
            && newScore < Global.CurrentLevelInfo.target2Star)
        {
            // In level 0 the first star opens the one-star tutorial and freezes time instead of
            // showing the star popup.
            if (!obj1AnimTriggered)
            {
                nodeAnimators[0].SetTrigger("NodeReached");
                if (Global.CurrentLevelInfo.levelIndex != 0)
                {
                    ShowStarAchivement(1);
                }

                objectiveTexts[0].text = string.Empty;
                AudioManager.Instance.PlaySfx("SFX/UI/Reward/1Star");
                if (Global.CurrentLevelInfo.levelIndex == 0)
                {
                    FTUE_OneStar(true);
                    Time.timeScale = 0.0f;
                }
                if (Global.CurrentLevelInfo.levelIndex == 0)
                {
                    obj1AnimTriggered = true;
                }

                // The node animator is disabled after one scaled second, which holds its reached
                // pose. In level 0 time is frozen here, so the wait lasts until time resumes.
                if (objectiveDisplay.activeInHierarchy == true)
                {
                    obj1AnimTriggered = true;
                    this.DisableAnimatorAfterTime(nodeAnimators[0], 1.0f);
                }
            }

            // Example with targets 10/20: a score of 15 gives t 0.5 and a bar value of 0.4995.
            objectiveBar.value = Mathf.Lerp(0.333f, 0.666f,
                ((float)newScore - Global.CurrentLevelInfo.target1Star) / ((float)Global.CurrentLevelInfo.target2Star - Global.CurrentLevelInfo.target1Star));

        }
        else if (newScore >= Global.CurrentLevelInfo.target2Star)
        {
            // A score that jumps from below target1Star straight to target2Star or more lands
            // here, so node one's trigger is not fired in that call.
            if (!obj2AnimTriggered)
            {
                if (objectiveDisplay.activeInHierarchy == true)
                {
                    obj2AnimTriggered = true;

                    this.DisableAnimatorAfterTime(nodeAnimators[1], 1.0f);
                }

                nodeAnimators[1].SetTrigger("NodeReached");

                objectiveTexts[1].text = string.Empty;
                AudioManager.Instance.PlaySfx("SFX/UI/Reward/2Star");
                if (Global.CurrentLevelInfo.levelIndex != 0)
                {
                    ShowStarAchivement(2);
                }
            }

            // The third star is handled inside the second band. It fires the node and sound but
            // calls no ShowStarAchivement.
            if (newScore >= Global.CurrentLevelInfo.target3Star && !obj3AnimTriggered)
            {
                if (objectiveDisplay.activeInHierarchy == true)
                {
                    obj3AnimTriggered = true;

                    this.DisableAnimatorAfterTime(nodeAnimators[2], 1.0f);
                }

                nodeAnimators[2].SetTrigger("NodeReached");

                objectiveTexts[2].text = string.Empty;
                AudioManager.Instance.PlaySfx("SFX/UI/Reward/3Star");
            }

            // Scores above target3Star give t above 1, which Mathf.Lerp clamps, so the bar stays
            // at 1.
            objectiveBar.value = Mathf.Lerp(0.666f, 1f,
                ((float)newScore - Global.CurrentLevelInfo.target2Star) / ((float)Global.CurrentLevelInfo.target3Star - Global.CurrentLevelInfo.target2Star));

        }
    }

    /// <summary>
    /// Fires the reached trigger again on the first two nodes the bar has already passed, so they
    /// show as reached after FTUE_Objective re-shows the bar.
    /// </summary>
    private void ForcecheckObjectiveNodes()
    {
        if (objectiveBar.value > 0.333f)
        {
            nodeAnimators[0].SetTrigger("NodeReached");
        }
        if (objectiveBar.value > 0.666f)
        {
            nodeAnimators[1].SetTrigger("NodeReached");
        }
    }

    void DisableAnimatorAfterTime(Animator anim, float time)
    {
        StartCoroutine(DisableAnim(anim, time));
    }

    /// <summary>
    /// Waits in scaled time before switching the animator off.
    /// </summary>
    IEnumerator DisableAnim(Animator anim, float time)
    {
        yield return new WaitForSeconds(time);
        anim.enabled = false;
    }

    /// <summary>
    /// Showing the bar also starts the timed objective text, which reactivates
    /// objectiveDisplayPanel itself.
    /// </summary>
    public void ShowObjectiveBar(bool newState)
    {
        objectiveDisplay.SetActive(newState);
        objectiveDisplayPanel.SetActive(newState);

        if (newState)
        {
            StartCoroutine(ShowObjectiveDisplayText());
        }
    }

    /// <summary>
    /// Shows or hides the HUD screen. Drift levels, and PerfectShifts levels after level 0, also
    /// show the objective text. In level 0 the bar stays hidden until FTUE_Objective has run.
    /// </summary>
    public void ShowHUD(bool newState)
    {
        if (newState)
        {
            PanelManager.Instance.EnableScreen(PanelID.HUD);


            if (Global.CurrentLevelInfo.gameMode == GameMode.Drift ||
                (Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts && Global.CurrentLevelInfo.levelIndex > 0))
            {
                StartCoroutine(ShowObjectiveDisplayText());
            }

            if ((Global.CurrentLevelInfo.levelIndex == 0) && !hasShownObjectiveFTUE)
            {
                ShowObjectiveBar(false);
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.HUD);
        }
    }

    /// <summary>
    /// Picks the localized objective text by milestone, copies it to the pause screen label, and
    /// shows the panel for objectiveDisplayTime scaled seconds. Milestones with no case keep the
    /// previous text. DodgeCars and DodgeObstacles share one entry.
    /// </summary>
    IEnumerator ShowObjectiveDisplayText()
    {
        switch (Global.CurrentLevelInfo.mileStone)
        {
            case MileStone.CollectLugnuts:
                objectiveDisplayText.text = LocManager.Instance.Get(35);
                break;

            case MileStone.CompleteDrifts:
                objectiveDisplayText.text = LocManager.Instance.Get(36);
                break;

            case MileStone.DodgeCars:
                objectiveDisplayText.text = LocManager.Instance.Get(43);
                break;

            case MileStone.JumpRamps:
                objectiveDisplayText.text = LocManager.Instance.Get(39);
                break;

            case MileStone.Default:
            case MileStone.ReachFinish:
                objectiveDisplayText.text = LocManager.Instance.Get(37);
                break;

            case MileStone.SmashCrates:
                objectiveDisplayText.text = LocManager.Instance.Get(40);
                break;

            case MileStone.Boosts:
                objectiveDisplayText.text = LocManager.Instance.Get(42);
                break;

            case MileStone.CollectBoosts:
                objectiveDisplayText.text = LocManager.Instance.Get(41);
                break;

            case MileStone.DodgeObstacles:
                objectiveDisplayText.text = LocManager.Instance.Get(43);
                break;

            case MileStone.PerfectShifts:
                objectiveDisplayText.text = LocManager.Instance.Get(188);
                break;

            default: break;
        }
        pauseobjText.text = objectiveDisplayText.text;
        objectiveDisplayPanel.SetActive(true);
        yield return new WaitForSeconds(objectiveDisplayTime);
        objectiveDisplayPanel.SetActive(false);        
    }

    /// <summary>
    /// Unity calls this with false when the app resumes, and that is when the race gets paused.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            PauseGameIfSafe();
        }
    }

    /// <summary>
    /// Losing focus pauses the race through the same check.
    /// </summary>
    void OnApplicationFocus(bool focused)
    {
        if (!focused)
        {
            PauseGameIfSafe();
        }
    }

    /// <summary>
    /// Pauses only at normal time scale, so the frozen or slowed tutorial moments (timeScale 0 or
    /// 0.05) and an existing pause are left alone.
    /// </summary>
    void PauseGameIfSafe()
    {
        if (Time.timeScale > 0.99f && !GameLogic.instance.isPaused)
        {
            PauseGame();
        }
    }

    /// <summary>
    /// Toggles pause. Nothing happens while a boost-smash, boost, special crate or failure overlay,
    /// the revive, end-of-race or reward panels are showing, or before GameLogic is ready. When
    /// already paused, it starts the resume countdown instead of resuming at once.
    /// </summary>
    public void PauseGame()
    {
        if (this.ftueDirectionsBoostSmash.activeInHierarchy || this.revivePanel.gameObject.activeInHierarchy || this.eorSuccess.gameObject.activeInHierarchy || this.rewardPanel.gameObject.activeInHierarchy || this.reviveFailPanel.activeInHierarchy || this.ftueBoost.activeInHierarchy || this.ftueSpecialCrate.activeInHierarchy)
        {
            return;
        }
        if (!GameLogic.instance.isPaused && !GameLogic.instance.IsReady())
        {
            return;
        }

        Debug.Log("Apparently nothing was opened at all. We're fine now");
        if (GameLogic.instance.isPaused)
        {
            // Update picks this up and runs UnpauseGameCountdown until it clears the flag.
            resumingPlay = true;
            pauseButton.interactable = false;
            AudioManager.Instance.Pause(false);
        }
        else
        {
            PanelManager.Instance.EnableScreen(PanelID.Pause);
            GameLogic.instance.Pause();

            AudioManager.Instance.Pause(true);
        }
    }

    /// <summary>
    /// Hides every silver pickup, which also skips their arrival callbacks through AnimatePickup's
    /// activeSelf check, then hides the currency bar.
    /// </summary>
    private void RemoveCurrencyDisplay()
    {
        for (int i = 0; i < silverLugnutPool.Length; i++)
        {
            silverLugnutPool[i].gameObject.SetActive(false);
        }

        CurrencyBar.instance.ShowCurrencyBar(false, true);
    }

    /// <summary>
    /// Runs one frame of the three-second resume countdown on unscaled time. Each digit shows while
    /// the timer is in its ceiling range: 3 for (2,3], 2 for (1,2], 1 for (0,1].
    /// </summary>
    private void UnpauseGameCountdown()
    {
        pauseTimer -= Time.unscaledDeltaTime;

        // The fractional part drives the fade and scale. At 2.3, alpha is 0.3 and scale is 2 - 0.7
        // = 1.3, so each digit shrinks from 2 to 1 while fading out.
        float alpha = pauseTimer - (int)pauseTimer;
        Color c = pauseCountdown.color;
        c.a = alpha;
        pauseCountdown.color = c;

        alpha = 1 - alpha;
        pauseCountdown.rectTransform.localScale = new Vector2(2f - alpha, 2f - alpha);

        // The first countdown beep is keyed off the text still being "3", which the reset block
        // below restores, on the countdown's first frame only, before the digit check below
        // brings pauseLastTime down to 3.
        if (pauseCountdown.text == "3" && pauseLastTime > 3)
            AudioManager.Instance.PlaySfx("SFX/UI/Race/Countdown");

        int countdownDigit = Mathf.CeilToInt(pauseTimer);
        // pauseLastTime starts above 3, so the first frame always writes "3". Beeps here cover
        // only 2 and 1.
        if (pauseLastTime != countdownDigit)
        {
            pauseCountdown.text = countdownDigit.ToString();
            pauseLastTime = countdownDigit;
            if (countdownDigit == 2 || countdownDigit == 1)
                AudioManager.Instance.PlaySfx("SFX/UI/Race/Countdown");
        }

        // Restores the text, alpha, timer and pauseLastTime so the next resume starts from the
        // same state.
        if (pauseTimer <= 0)
        {
            //reset the timer
            pauseCountdown.text = "3";
            Color c2 = pauseCountdown.color;
            c2.a = 1;
            pauseCountdown.color = c2;

            resumingPlay = false;
            pauseTimer = 3.0f;
            pauseLastTime = pauseTimer + 1;
            pauseButton.interactable = true;

            Car.currentPlayer.input.ResetGestures(); //make sure none of the swipes are still in progress and wait to be released
            // The same call PauseGame used to pause, made here while GameLogic still reports being
            // paused.
            GameLogic.instance.Pause();
            hudCanvas.gameObject.SetActive(true);
            // pausePanel is switched back on so the pause screen is ready the next time, while
            // pauseHud and the countdown text are hidden.
            pausePanel.SetActive(true);
            pauseCountdown.gameObject.SetActive(false);
            this.pauseHud.SetActive(false);

            AudioManager.Instance.PlaySfx("SFX/UI/Race/CountdownGo");
        }
    }

    /// <summary>
    /// Init runs only when showing, and always before Show.
    /// </summary>
    public void ShowMinigame(bool newState)
    {
        if(newState)
        {
            PanelManager.Instance.EnableScreen(PanelID.RevGame);
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.RevGame);
        }

        miniGameObject.SetActive(newState);

        if (newState)
        {
            RevMiniGame.instance.Init();
        }

        RevMiniGame.instance.Show(newState);
    }

    /// <summary>
    /// Running out of time opens only the revive panel. Otherwise this shows or hides the success
    /// screen, cleans up race managers on show, records the round's lugnut gain and decides whether
    /// to offer the bonus-currency ad.
    /// </summary>
    public void ShowEOR(bool newState, int placing, float finalTime, float delay, bool ranOutOfTime, bool completedObjective)
    {
        if (ranOutOfTime)
        {
            ShowRevivePanel(true);
            return;
        }

        if (newState)
        {
            CurrencyBar.instance.ShowCurrencyBar(true, false);
            
            // A bar at 0.99 or above counts as every star reached and picks the other message.
            if(objectiveBar.value < 0.99f) {
                eorObjectiveCompleteText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 397);
            }
            else
            {
                eorObjectiveCompleteText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 94);
            }
            

            GameLogic.instance.Cleanup();

            if (ArtKitManager.instance)
            {
                ArtKitManager.instance.Cleanup();
            }
            if (ObstacleManager.instance)
            {
                ObstacleManager.instance.Cleanup();
            }
        }
        
        if(bossMinigame.gameObject.activeInHierarchy)
        {
            bossMinigame.gameObject.SetActive(false);
        }

        eorSuccess.SetActive(newState);

        int sessionsPlayed = 0;
        // Counts unbroken finishedLevel_N keys above 0 from N = 0. Example: levels 0, 1 and 2
        // finished gives 3.
        while (PlayerPrefs.GetInt("finishedLevel_" + sessionsPlayed, -1) > 0)
        {
            sessionsPlayed++;
        }
        extraRewardCoinDifference = Inventory.LugnutCount() - GameLogic.instance.lugnutsAtStartOfRound;
        Inventory.AddLugnutsSwrve(extraRewardCoinDifference, "collected");
        
        if (eorExtraRewardsAdButton && MopubManager.instance != null)
        {
            // The ad is hidden in boss races, when the completed-level count exceeds this level's
            // index (for example index 2 with count 3), or when the ad manager declines it.
            if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace || sessionsPlayed > Global.CurrentLevelInfo.levelIndex || !MopubManager.instance.CheckShouldDisplayAd(MopubManager.AdType.POST_GAME_BONUS_CURRENCY))
            {
                eorExtraRewardsAdButton.SetActive(false);
            }
            else
            {
                eorExtraRewardsAdButton.SetActive(true);

                eorExtraRewardsCoinNumber.text = extraRewardCoinDifference.ToString();
            }
        }

        // The first completed race changes playedTutorial from 0 to 1 and logs the
        // tutorial-complete funnel step.
        if (PlayerPrefs.GetInt("playedTutorial", 0) == 0)
        {
            PlayerPrefs.SetInt("playedTutorial", 1);

            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 12, "level_01_complete"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 10, "level_01_complete"));
            }
        }

        if (Global.CurrentLevelInfo.levelIndex == 0)
        {
            AudioManager.Instance.PlayVO("DX/FTUE/RaceResults/Race1");
        }

        
    }

    /// <summary>
    /// Formats seconds as m:ss.ss. Example: 125.5 gives minutes 2 and seconds 5.5, so "2:05.50".
    /// </summary>
    private string RacingTime(float total_seconds)
    {
        float minutes = Mathf.Floor(total_seconds / 60.0f);
        float seconds = total_seconds - minutes * 60;
        return string.Format("{0:0}:{1:00.00}", minutes, seconds);
    }

    /// <summary>
    /// Forwards only values that differ exactly from the last one sent, so repeated per-frame calls
    /// with the same value cost nothing.
    /// </summary>
    public void UpdateBoostBar(float newValue)
    {
        if (newValue == oldBoostValue)
        {
            return;
        }
        boostButton.SetBoostValue(newValue);

        oldBoostValue = newValue;
    }

    public void ShowBossMinigameFTUE(bool newState)
    {
        if(newState)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);

            AudioManager.Instance.PlayVO("DX/FTUE/BossBattle/Instruction");

            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 31, "boss_indicator"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 31, "boss_indicator"));
            }
            else
            {
                Debug.LogWarning("SwrveManager did not exist to log event");
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }

        bossMinigameFTUE.SetActive(newState);
    }

    public void ShowBoostButton(bool newState)
    {
        boostButtonObject.SetActive(newState);
    }

    /// <summary>
    /// Fades a CanvasGroup over one scaled second after an optional delay, then snaps to the end
    /// value. Each frame adds elapsed time divided by speed to alpha, so the steps grow as the fade
    /// goes on. Example: speed 0.5 gives a factor of 2, adding 0.2 at time 0.1.
    /// </summary>
    IEnumerator CanvasFade(bool fadeIn, CanvasGroup cg, float speed, float delay)
    {
        this.isFading = true;

        float alpha = 1f;
        if (fadeIn) { alpha = 0f; }

        float time = 0f;

        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        cg.gameObject.SetActive(true);

        speed = 1f / speed;

        while (time < 1f)
        {
            if (fadeIn) { alpha += (time * speed); }
            else { alpha -= (time * speed); }
            time += Time.deltaTime;

            cg.alpha = alpha;

            yield return null;
        }

        if (fadeIn)
        {
            cg.alpha = 1f;
        }
        else
        {
            cg.alpha = 0f;
            cg.gameObject.SetActive(false);
        }

        this.isFading = false;
    }

    /// <summary>
    /// Placings 1 to 7 map to ordinal strings. Any other number gives "1st".
    /// </summary>
    string PlacingString(int placing)
    {
        switch (placing)
        {
            case 1: return "1st";
            case 2: return "2nd";
            case 3: return "3rd";
            case 4: return "4th";
            case 5: return "5th";
            case 6: return "6th";
            case 7: return "7th";
            default: return "1st";
        }
    }

    public void SetFailReason(string reason)
    {
        if (eorFailureText)
        {
            eorFailureText.text = reason;
        }
    }

    /// <summary>
    /// Showing hides the currency bar. The first failure after playedTutorial reaches 3 also opens
    /// the failure tutorial once, remembered in hasFailedBefore, and that tutorial makes the next
    /// revive free.
    /// </summary>
    public void ShowRevivePanel(bool newState)
    {
        if (revivePanel)
        {
            revivePanel.SetActive(newState);
        }
        if (newState)
        {
            CurrencyBar.instance.ShowCurrencyBar(false, false);
        }

        if (newState && PlayerPrefs.GetInt("playedTutorial", 0) >= 3 && PlayerPrefs.GetInt("hasFailedBefore", 0) == 0)
        {
            PlayerPrefs.SetInt("hasFailedBefore", 1);
            FTUE_Failed(true);
        }
    }

    public void ShowFinishedGamePanel(bool newState) 
    { 
    }

    /// <summary>
    /// Ends a failed run. If any star was earned, the run is handed to
    /// Car.playerInstance.Finish(false) instead. Otherwise it shows the fail panel, hides the
    /// objective bar and logs the failure.
    /// </summary>
    public void ShowFailedGamePanel(bool newState)
    {
        if(bossMinigame.gameObject.activeInHierarchy)
        {
            bossMinigame.gameObject.SetActive(false);
        }
        extraRewardCoinDifference = Inventory.LugnutCount() - GameLogic.instance.lugnutsAtStartOfRound;
        Inventory.AddLugnutsSwrve(extraRewardCoinDifference, "collected");

        if (revivePanel.activeInHierarchy)
        {
            ShowRevivePanel(false);
        }

        if (Car.playerInstance.StarsEarned() > 0)
        {
            //we have passed
            Car.playerInstance.Finish(false);
            return;
        }

        reviveFailPanel.SetActive(newState);

        ShowObjectiveBar(false);

        if (PlayerPrefs.GetInt("playedTutorial", 0) == 0)
        {
            FailPanel.instance.RemoveNonTutorialElements();
        }

        if (SwrveManager.instance)
        {
            Car car = Car.currentPlayer;
            // The analytics score is the bar value in steps of 5 from 0 to 100. Example: 0.47 × 20
            // = 9.4, truncated to 9, then × 5 = 45.
            string score = ((int)(objectiveBar.value * 20) * 5).ToString();
            LevelInfo info = Global.CurrentLevelInfo;
            SwrveManager.instance.LogAction(new ActionAnalytics("fail", "action", info.levelIndex, score + "|" + GameLogic.instance.lastLevelEndReason, info.mileStone.ToString(), car.name + "|lvl_" + car.starLevel + "|score_" + car.scoreRating, info.enviromentName, "speed_" + car.level_speed + "|accel_" + car.level_accel + "|ability_" + car.level_boost));
        }

        AudioManager.Instance.PlayVO("DX/EndOfRace/FailRace");
        
    }

    /// <summary>
    /// Clears the failure tutorial and revive panel before resuming, so the HUD comes back without
    /// them.
    /// </summary>
    public void ReviveSuccess()
    {
        FTUE_Failed(false);

        print("ReviveSuccess() called from a button");
        ShowRevivePanel(false);
        ContinueWithCurrency();
    }

    /// <summary>
    /// Plays the rewarded ad. Its callback pays extraRewardCoinDifference × adSpecificData / 100,
    /// truncated. Example: a gain of 60 at 50 gives 30. Without an ad manager the popup shows but
    /// no coins are added.
    /// </summary>
    public void DoubleCoinsAdFinishEOR() 
    {
        Debug.Log("HUDController.DoubleCoinsAdFinishEOR() called");
        if (MopubManager.instance != null)
        {
            MopubManager.instance.WatchRewardedAd(MopubManager.AdType.POST_GAME_BONUS_CURRENCY, delegate
                                                                         {
                             Resources.UnloadUnusedAssets();
                             Debug.Log("Mopub extra reward gained");
                             int extraCurrency = (int)(extraRewardCoinDifference * (AdDataCSV.database[MopubManager.AdType.POST_GAME_BONUS_CURRENCY].adSpecificData / 100f));
                             ShowDoubleCoinPopup(true);
                             Inventory.AddLugnuts(extraCurrency, "double coins ad", true);
                });
        }
        else
        {
            Debug.Log("Mopub instance null!");
            ShowDoubleCoinPopup(true);
        }
    }

    private void ShowDoubleCoinPopup(bool newState)
    {
        doubleCoinsPopup.SetActive(newState);
    }
    /// <summary>
    /// Frees assets and chooses the menu to return to: the garage after level 0, the map otherwise.
    /// Stars earned with a non-zero reward lead to the reward screen, and zero stars lead to
    /// ShowGacha, which loads the menu. One to three stars with a zero reward match no branch, so
    /// nothing further starts here.
    /// </summary>
    public void FinishEOR()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        if (Global.CurrentLevelInfo.levelIndex == 0)
        {
            Global.menuDestination = MenuDestination.Garage;
        }
        else
        {
            Global.menuDestination = MenuDestination.Map;
        }

        if (Car.currentPlayer.StarsEarned() == 1 && Global.CurrentLevelInfo.reward1star > 0)
        {
            StartCoroutine(ShowRewards());
        }
        else if (Car.currentPlayer.StarsEarned() == 2 && Global.CurrentLevelInfo.reward2star > 0)
        {
            StartCoroutine(ShowRewards());
        }
        else if (Car.currentPlayer.StarsEarned() == 3 && Global.CurrentLevelInfo.reward3star > 0)
        {
            StartCoroutine(ShowRewards());
        }
        else if (Car.currentPlayer.StarsEarned() == 0)
        {
            ShowGacha();
        }        
    }

    /// <summary>
    /// Fills the reward panel. Coins are paid only when the stored best for this level is below the
    /// stars earned now, so each star tier pays once. Example: stored 1 and earned 2 pays
    /// reward2star, marks row 0 "Earned" and not row 1. The new best is saved after the check, and
    /// all the work happens before the single yield.
    /// </summary>
    IEnumerator ShowRewards()
    {
        
        rewardPanel.SetActive(true);
        eorBottom.SetActive(false);
        AudioManager.Instance.PlayVO("DX/RewardScreen/IdlePrompt");

        bool gotReward = false;
        if (Car.playerInstance.StarsEarned() == 1)
        {
            if (PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, 0) < 1)
            {
                Inventory.AddLugnuts(Global.CurrentLevelInfo.reward1star, "eor", true);
                gotReward = true;
            }
            AudioManager.Instance.PlayVO("DX/EndOfRace/OneTwoStars");
        }
        else if (Car.playerInstance.StarsEarned() == 2)
        {
            if (PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, 0) < 2)
            {
                Inventory.AddLugnuts(Global.CurrentLevelInfo.reward2star, "eor", true);
                gotReward = true;
            }
            AudioManager.Instance.PlayVO("DX/EndOfRace/OneTwoStars");
        }
        else if (Car.playerInstance.StarsEarned() == 3)
        {
            if (PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, 0) < 3)
            {
                Inventory.AddLugnuts(Global.CurrentLevelInfo.reward3star, "eor", true);
                gotReward = true;
            }
            AudioManager.Instance.PlayVO("DX/EndOfRace/ThreeStars");
        }

        if (Car.currentPlayer.StarsEarned() >= 1)
        {
            rewardObjects[0].SetActive(true);
            rewardTexts[0].text = Global.CurrentLevelInfo.reward1star.ToString() + " " + LocManager.Instance.Get(75);
            rewardObjects[1].SetActive(false);
            rewardObjects[2].SetActive(false);

            if (PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, 0) >= 1)
            {
                rewardObjects[0].GetComponent<Animator>().SetTrigger("Earned");
            }
        }

        if (Car.currentPlayer.StarsEarned() >= 2)
        {
            rewardObjects[1].SetActive(true);
            rewardTexts[1].text = Global.CurrentLevelInfo.reward2star.ToString() + " " + LocManager.Instance.Get(75);
            rewardObjects[2].SetActive(false);

            if (PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, 0) >= 2)
            {
                rewardObjects[1].GetComponent<Animator>().SetTrigger("Earned");
            }
        }

        if (Car.currentPlayer.StarsEarned() >= 3)
        {
            rewardObjects[2].SetActive(true);
            // When the level defines any gacha item, the third row shows a gacha label instead of
            // a coin amount.
            if (Global.CurrentLevelInfo.gachaBlueprints > 0 || Global.CurrentLevelInfo.gachaMagnets > 0 || Global.CurrentLevelInfo.gachaLightning > 0 || Global.CurrentLevelInfo.gachaLugnuts > 0)
            {
                rewardTexts[2].text = LocManager.Instance.Get(105);
            }
            else
            {
                rewardTexts[2].text = Global.CurrentLevelInfo.reward3star.ToString() + " " + LocManager.Instance.Get(75);
            }
            if (PlayerPrefs.GetInt("Received_gachas_level_" + Global.CurrentLevelInfo.levelIndex, 0) != 0)
            {
                rewardObjects[2].GetComponent<Animator>().SetTrigger("Earned");
            }
        }

        // Missing keys read as -1 here, so any star count, including 0, is stored on a first
        // finish.
        int previousStars = PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, -1);
        int starsEarned = Car.currentPlayer.StarsEarned();
        if (previousStars < starsEarned)
        {
            PlayerPrefs.SetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, starsEarned);
        }
        Inventory.SaveInventory();

        if (gotReward)
        {
            claimRewardsText.text = LocManager.Instance.Get(106);
        }
        else
        {
            claimRewardsText.text = LocManager.Instance.Get(21);
        }

        yield return null;
    }

    /// <summary>
    /// A gacha runs only with three stars, a level that defines at least one gacha item, and no
    /// Received_gachas_level_ key set for this level. Every other case goes back to the main menu.
    /// </summary>
    public void ShowGacha()
    {
        if (Car.playerInstance.StarsEarned() < 3)
        {//under 3 stars no gachas are given
            StartCoroutine(LoadScene("MainMenu", 0.55f));
        }
        else if (Global.CurrentLevelInfo.gachaBlueprints > 0 || Global.CurrentLevelInfo.gachaMagnets > 0
            || Global.CurrentLevelInfo.gachaLightning > 0 || Global.CurrentLevelInfo.gachaLugnuts > 0)
        {

            if (PlayerPrefs.GetInt("Received_gachas_level_" + Global.CurrentLevelInfo.levelIndex, 0) != 0)
            {
                StartCoroutine(LoadScene("MainMenu", 0.55f));
            }
            else
            {
                ShowGachaSequence();
            }
        }
        else
        {
            StartCoroutine(LoadScene("MainMenu", 0.55f));
        }
    }

    public void ReturnToSagaMap()
    {
        Global.menuDestination = MenuDestination.Map;
        StartCoroutine(LoadScene("MainMenu", 0.55f));
    }

    /// <summary>
    /// Hides the HUD camera, subscribes before the gacha scene is created so its completion reaches
    /// FinishedGachaSequence, and places the scene at height 1000.
    /// </summary>
    void ShowGachaSequence()
    {
        ShowUIMaster(false);
        GachaHandler.onGachaComplete += FinishedGachaSequence;
        GameObject gachaObj = Instantiate(GachaHandler.GetGachaScene()) as GameObject;
        gachaObj.transform.position = new Vector3(0f, 1000f, 0f);
        eorSuccess.SetActive(false);
    }

    public void FinishedGachaSequence()
    {
        // Unsubscribes first so the static event holds no reference to this HUD after the scene
        // changes.
        GachaHandler.onGachaComplete -= FinishedGachaSequence;
        gameObject.SetActive(true);
        // Go back to main menu
        StartCoroutine(LoadScene("MainMenu", 0.6f));
    }

    /// <summary>
    /// Spawns the loading screen, ends the music, then waits in real time so the delay also passes
    /// while timeScale is 0 before loading the named scene.
    /// </summary>
    IEnumerator LoadScene(string sceneName, float delay)
    {
        GameObject loadingScreen = Instantiate(Resources.Load("UI/LoadingScreen")) as GameObject;

        GameLogic.instance.EndMusic();

        //so we can see momentum 
        yield return new WaitForSecondsRealtime(delay);

        Application.LoadLevel(sceneName);
    }

    /// <summary>
    /// Logs a retry, marks the next race as started from retry, spends the level's fuel cost, then
    /// reloads the current scene.
    /// </summary>
    public void ReloadLevel()
    {
        LevelInfo info = Global.CurrentLevelInfo;
        Car car = Car.currentPlayer;
        if (SwrveManager.instance)
        {
            SwrveManager.instance.LogAction(new ActionAnalytics("game_start", "action", info.levelIndex, "retry", info.mileStone.ToString(), car.name + "|lvl_" + car.starLevel + "|score_" + car.scoreRating, info.enviromentName, "speed_" + car.level_speed + "|accel_" + car.level_accel + "|ability_" + car.level_boost));
        }
        GameLogic.raceStartingFromRetryButton = true;
        Inventory.SpendFuel(Global.CurrentLevelInfo.fuelCost);
        StartCoroutine(LoadScene(Application.loadedLevelName, 0.55f));
    }

    /// <summary>
    /// Resumes the race after a revive, restores the HUD, hides the currency bar, posts the engine
    /// events on the player's car, and logs the continue with the score, continues used and end
    /// reason.
    /// </summary>
    public void ContinueWithCurrency()
    {
        Debug.Log("HUDController.ContinueWithCurrency()");
        GameLogic.instance.ContinueGame();
        ShowHUD(true);
        CurrencyBar.instance.ShowCurrencyBar(false, false);

        EventManager.Instance.PostEvent("startRaceTest", Car.currentPlayer.gameObject);
        EventManager.Instance.PostEvent("SFX/Engine/Lightning", Car.currentPlayer.gameObject);

        Debug.Log(GameLogic.instance.lastLevelEndReason);
        if (SwrveManager.instance)
        {
            LevelInfo info = Global.CurrentLevelInfo;
            Car car = Car.currentPlayer;
            string score = ((int)(instance.objectiveBar.value * 20) * 5).ToString();

            SwrveManager.instance.LogAction(new ActionAnalytics("level_extender", "action", info.levelIndex, score + "|" + GameLogic.instance.continuesUsed + "|" + GameLogic.instance.lastLevelEndReason, info.mileStone.ToString(), car.name + "|lvl_" + car.starLevel + "|score_" + car.scoreRating, info.enviromentName, "speed_" + car.level_speed + "|accel_" + car.level_accel + "|ability_" + car.level_boost));
            SwrveManager.instance.LogNavigationAction(new NavigationActionAnalytics("buy", "level_extender"));
        }
    }

    public void ReturnToGarageFromFuelScreen()
    {
        Global.menuDestination = MenuDestination.Garage;
        StartCoroutine(LoadScene("MainMenu", 0.55f));
    }

    public void ReturnToUpgradeFromGame()
    {
        Global.menuDestination = MenuDestination.Upgrade;
        StartCoroutine(LoadScene("MainMenu", 0.55f));
    }

    /// <summary>
    /// Besides returning to the garage, this switches to garage music and unpauses the audio that
    /// PauseGame paused, then logs the quit with the current score.
    /// </summary>
    public void ReturnToGarageFromPause()
    {
        Global.menuDestination = MenuDestination.Garage;

        StartCoroutine(LoadScene("MainMenu", 0.55f));

        AudioManager.Instance.NewMusicEvent = "MX/GarageMusic/TitleIntroLoop";
        AudioManager.Instance.Pause(false);
        AudioManager.Instance.PlayMusic();

        if (SwrveManager.instance)
        {
            LevelInfo info = Global.CurrentLevelInfo;
            Car car = Car.currentPlayer;
            string score = ((int)(instance.objectiveBar.value * 20) * 5).ToString();

            SwrveManager.instance.LogAction(new ActionAnalytics("quit", "action", info.levelIndex, score, info.mileStone.ToString(), car.name + "|lvl_" + car.starLevel + "|score_" + car.scoreRating, info.enviromentName, "speed_" + car.level_speed + "|accel_" + car.level_accel + "|ability_" + car.level_boost));
        }
    }

    /// <summary>
    /// Toggling the parent off and on restarts its animations each time the indicator is shown.
    /// Showing also clears any earlier good or bad jump result.
    /// </summary>
    public void ShowJumpIndicator(bool newState)
    {
        if (jumpIndicator != null)
        {
            if (newState)
            {
                PanelManager.Instance.EnableScreen(PanelID.FTUE);
                jumpIndicator.transform.parent.gameObject.SetActive(false);
                jumpIndicator.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                PanelManager.Instance.DisableScreen(PanelID.FTUE);
            }

            jumpIndicator.SetActive(newState);
        }

        if (newState)
        {
            this.goodJumpIndicator.SetActive(false);
            this.badJumpIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Both are switched off first so showing the same result twice restarts its animation.
    /// </summary>
    public void ShowJumpQuality(bool wasGood)
    {
        goodJumpIndicator.SetActive(false);
        badJumpIndicator.SetActive(false);
        goodJumpIndicator.SetActive(wasGood);
        badJumpIndicator.SetActive(!wasGood);
    }

    // To be called as callbacks in animator states
    public void PlaySFX(string eventName)
    {
        AudioManager.Instance.PlaySfx(eventName);
    }

    /// <summary>
    /// The off-then-on pair restarts the popup even if it is still showing.
    /// </summary>
    public void ShowNearMiss()
    {
        nearMissObject.SetActive(false);
        nearMissObject.SetActive(true);
    }

    /// <summary>
    /// Each show counts one jump tutorial and logs funnel step 5 or 6. Hiding the second one opens
    /// the mid-air swipe tutorial after a delay. The jump voice line plays only on the first call
    /// made while the count is 1.
    /// </summary>
    public void FTUE_Jump(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            jumpFTUEsShown++;
            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 4 + jumpFTUEsShown, jumpFTUEsShown == 1 ? "first_jump_indicator" : "second_jump_indicator"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 4 + jumpFTUEsShown, jumpFTUEsShown == 1 ? "first_jump_indicator" : "second_jump_indicator"));
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
            if (jumpFTUEsShown == 2)
            {
                StartCoroutine(DelayedShowFTUE_MidAirLeftRight());
            }
        }
        ftueJump.SetActive(show);
        AudioManager.Instance.FTUESnapshot();

        if (jumpFTUEsShown == 1)
        {
            jumpCounter++;

            if (jumpCounter == 1)
            {
                AudioManager.Instance.PlayVO("DX/FTUE/Race1/Jump");
            }
        }

        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
    }

    IEnumerator DelayedShowFTUE_MidAirLeftRight()
    {
        yield return new WaitForSeconds(timeBetweenJumpAndMidAirLeftRightFTUEs);
        FTUE_MidAirLeftRight(true);
    }

    /// <summary>
    /// Slows time to 0.05 and points the swipe toward the open side: lane 1 shows swipe right, lane
    /// 3 swipe left. Any other lane calls this again with false at once, restoring time scale 1,
    /// and that inner call plays the snapshot and popup sound.
    /// </summary>
    public void FTUE_MidAirLeftRight(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            Time.timeScale = 0.05f;
            AudioManager.Instance.PlayVO("DX/FTUE/Race1/MidAir");

            if (Car.currentPlayer.nextNode.lane == 1)
            {
                ftueMidAirSwipeRight.SetActive(true);
            }
            else if (Car.currentPlayer.nextNode.lane == 3)
            {
                ftueMidAirSwipeLeft.SetActive(true);
            }
            else
            {
                this.FTUE_MidAirLeftRight(false);
                return;
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
            Time.timeScale = 1;
            ftueMidAirSwipeLeft.SetActive(false);
            ftueMidAirSwipeRight.SetActive(false);
        }

        AudioManager.Instance.FTUESnapshot();
        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
    }

    /// <summary>
    /// The counter advances on hide calls too. Show, hide, show therefore sees 0, 1 and 2: the
    /// first opens the first overlay and logs step 2, the hide logs step 3, and the next show logs
    /// step 4. At 3 the voice line plays only when SwrveManager.instance exists.
    /// </summary>
    public void FTUE_LeftRight(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            AudioManager.Instance.FTUESnapshot();
            AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }

        if (shownDirFTUE == 0)
        {
            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 2, "first_swipe_indicator"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 2, "first_swipe_indicator"));
            }

            ftueDirectionsLeftRight.SetActive(show);
            AudioManager.Instance.PlayVO("DX/FTUE/SwipeFirst");
        }
        else
        {
            ftueDirectionsLeftRight.SetActive(false);
            ftueDirectionsLeftRight2.SetActive(show);
            if(SwrveManager.instance)
            {
                if(shownDirFTUE == 1)
                {
                    SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 3, "second_swipe_indicator"));
                    SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 3, "second_swipe_indicator"));
                }
                else if (shownDirFTUE == 2)
                {
                    SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 4, "third_swipe_indicator"));
                    SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 4, "third_swipe_indicator"));
                }
                else if (shownDirFTUE == 3)
                {
                    AudioManager.Instance.PlayVO("DX/FTUE/SwipeThird");
                }
            }
        }
        shownDirFTUE++;
    }

    public void FTUE_Up(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }

        ftueDirectionsUp.SetActive(show);
    }

    /// <summary>
    /// The pause button is disabled while this overlay shows, and PauseGame also returns early
    /// while it is active.
    /// </summary>
    public void FTUE_BoostSmash(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }
        pauseButton.interactable = !show;
        ftueDirectionsBoostSmash.SetActive(show);
        AudioManager.Instance.FTUESnapshot();
        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
    }

    public void FTUE_BoostSmashSpecial(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }
        pauseButton.interactable = !show;
        this.ftueSpecialCrate.SetActive(show);
        AudioManager.Instance.FTUESnapshot();
        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
    }

    /// <summary>
    /// The crate voice line sits inside the SwrveManager check, so it plays only when that manager
    /// exists.
    /// </summary>
    public void FTUE_Down(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 7, "drag_indicator"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 7, "drag_indicator"));

                AudioManager.Instance.PlayVO("DX/FTUE/Race1/Crates");
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }
        ftueDirectionsDown.SetActive(show);
        AudioManager.Instance.FTUESnapshot();
        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
    }

    /// <summary>
    /// Showing marks the objective tutorial as done, resets race progress and reveals the bar. Both
    /// show and hide re-trigger the nodes already passed. The voice line plays only on the first
    /// call.
    /// </summary>
    public void FTUE_Objective(bool show)
    {
        if (show)
        {
            hasShownObjectiveFTUE = true;
            Car.playerInstance.ResetRaceProgress();

            ShowObjectiveBar(true);

            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 8, "display_objective_indicator"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 8, "display_objective_indicator"));
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);

        }
        ForcecheckObjectiveNodes();

        ftueCompleteObjective.SetActive(show);
        AudioManager.Instance.FTUESnapshot();
        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");

        ftueCount++;

        if (ftueCount == 1)
        {
            AudioManager.Instance.PlayVO("DX/FTUE/Race1/Objective");
        }

    }

    public void FTUE_Boost(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 22, "boost_indicator"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 22, "boost_indicator"));
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }
        ftueBoost.SetActive(show);
        ftueBoostHandAnimator.SetBool("shouldLoop",true);
        AudioManager.Instance.FTUESnapshot();
        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
    }

    /// <summary>
    /// Showing makes the next revive free and disables the revive panel's fail button. The looping
    /// flag is set only if the overlay has an Animator.
    /// </summary>
    public void FTUE_Failed(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            AudioManager.Instance.PlayVO("DX/FTUE/Race2/FailRace");

            RevivePanel.instance.SetNextReviveFree();
            RevivePanel.instance.failButton.interactable = false;
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }

        if (ftueFailed)
        {
            ftueFailed.SetActive(show);

            Animator anim = ftueFailed.GetComponent<Animator>();
            if (anim)
            {
                anim.SetBool("shouldLoop", true);
            }
        }
    }

    /// <summary>
    /// UpdateObjective calls this in level 0 right before setting Time.timeScale to 0. Hiding it
    /// does not change the time scale.
    /// </summary>
    public void FTUE_OneStar(bool show)
    {
        if (show)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            AudioManager.Instance.PlayVO("DX/FTUE/Race1/ObjectiveComplete");
            if(SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 11, "first_star"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 11, "first_star"));
            }
        }
        else
        {
            PanelManager.Instance.DisableScreen(PanelID.FTUE);
        }
        
        ftueOneStar.SetActive(show);
        AudioManager.Instance.PlaySfx("SFX/FTUE/Popup");
    }

    public void PopupOutOfTime()
    {
        popup_EOR_OutOfTime.SetActive(true);
    }

    public void PopupObstacleHit()
    {
        popup_EOR_ObstacleHit.SetActive(true);
    }

    /// <summary>
    /// A bar above 0.99 shows the all-objectives popup. Otherwise the single popup is switched off
    /// and on so it restarts.
    /// </summary>
    public void PopupObjectiveComplete()
    {
        if (objectiveBar.value > 0.99f)
        {
            popup_EOR_AllObjComplete.SetActive(true);
        }
        else
        {
            popup_ObjComplete.SetActive(false);
            popup_ObjComplete.SetActive(true);
        }
    }

    public void PopupMissed()
    {
        popup_Missed.SetActive(false);
        popup_Missed.SetActive(true);
    }

    /// <summary>
    /// Same choice as PopupObjectiveComplete, using the end-of-race popups, which are only switched
    /// on.
    /// </summary>
    public void PopupObjectiveCompleteEOR()
    {
        if (objectiveBar.value > 0.99f)
        {
            popup_EOR_AllObjComplete.SetActive(true);
        }
        else
        {
            popup_EOR_ObjComplete.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the objective popup and positive voice line, plus the matching sound for star one or
    /// two. Other IDs play no star sound.
    /// </summary>
    public void ShowStarAchivement(int starID)
    {
        this.PopupObjectiveComplete();
        AudioManager.Instance.PlayVO("DX/Gameplay/Positive");
        if (starID == 1)
        {
            AudioManager.Instance.PlaySfx("SFX/UI/Reward/1Star");
        }
        else if (starID == 2)
        {
            AudioManager.Instance.PlaySfx("SFX/UI/Reward/2Star");
        }
    }

    public void PopupAbility()
    {
        popup_Ability.SetActive(false);
        popup_Ability.SetActive(true);
    }
}
