/*
 * Drives one racer along a waypoint spline and runs its race logic for the human player, rival AI
 * cars and traffic obstacle cars, which the isAI and isObstacleCar flags tell apart. Start places
 * the car on the track, loads upgrade levels and spawns helper objects. Update then moves an Idle
 * car to Driving once GameLogic reports ready, reads touch gestures, drains boost and timers,
 * calls UpdateCarPosition and UpdateEngine, and ends with CheckForFinish. Boosts, boost pads,
 * drifts, jumps, smashes and collisions all feed shared speed, boost and counter fields, which
 * MaxSpeed and MaxAccel read each frame. Star ratings come from whichever counter the level's
 * MileStone names, and Finish pays out stars and lugnuts. In the garage scene, where no GameLogic
 * exists, Update only keeps the shadow placed while a coroutine plays idle animations.
 */
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;
using Fabric;
using PigeonCoopToolkit.Effects.Trails;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One component serves three roles. With isAI false it is the touch-controlled player, with isAI
/// true a rival, and with isObstacleCar set it is a traffic car that also becomes AI through
/// SetAI(true) in Start.
/// </summary>
public class Car : MonoBehaviour
{
    private bool debug;
    public CarName carIdentifier;
    private ChaseCam chaseCam;
    /// <summary>
    /// Both statics are set in SetAI(false). Obstacle cars read currentPlayer in Start and
    /// UpdateEngine, and every car writes engine audio to it, so the player must be set up before
    /// any of those run.
    /// </summary>
    public static Car currentPlayer;
    public static Car playerInstance;
    [HideInInspector]
    public CarAI carAI;
    private AIHelper aiHelper;
    private WheelRotator[] wheels;

    [HideInInspector]
    public TouchGestures input;

    private bool inMenu;
    /// <summary>
    /// The car starts Idle, and the first ready Update switches it to Driving; no code in this
    /// class sets it back.
    /// </summary>
    private CarState currentState;
    private float currentSpeed;
    /// <summary>
    /// isJumping runs from SetJumping until landing. While fallVelocity is exactly zero the car is
    /// still on the ramp. The first frame the road drops below oldRoadHeight gives it a launch
    /// velocity, and jumpY then carries its airborne height.
    /// </summary>
    private bool isJumping;
    private float fallVelocity;
    private float jumpY;
    /// <summary>
    /// Upward speed handed over by SetJumping. It is used at launch only if the car is boosting
    /// then, and it is cleared right after launch.
    /// </summary>
    private float initialJumpVelocity;
    private bool invincible;
    private float endInvincibleTime;
    private float boostRemaining;
    private float totalTopSpeedTime;
    /// <summary>
    /// Fraction along the current spline segment. Values above 1 carry over into the next segment
    /// in UpdateCarPosition, and adding totalNodesCompleted gives CurrentProgress.
    /// </summary>
    private float currentLerpPos;
    /// <summary>
    /// Distance driven this race, summed from each frame's step while trackDistance is true. The
    /// Default and ReachFinish star targets compare against it.
    /// </summary>
    private float currentDist;
    private Vector3 groundPos;
    private Vector3 oldGroundNormal;

    [HideInInspector]
    public LaneState laneState;
    /// <summary>
    /// Serves three checks: the 0.05 s debounce in ChangeLane, the laneChangeCooldown reset of
    /// laneState in Update, and the 0.1 s window in AddDodgedCar.
    /// </summary>
    private float lastLaneChangeTime;
    private float[] wheelHeights;
    /// <summary>
    /// Waypoints passed. Start lowers it by one when the track's first node is not flagged
    /// startNode.
    /// </summary>
    private int totalNodesCompleted;
    /// <summary>
    /// These three fields are only used by obstacle cars, to estimate when the player reaches the
    /// car's waypoint.
    /// </summary>
    private float playersDistanceToEndNode;
    private float playerETAAtEndNode;
    private float distanceToEndNode;
    public Waypoint nextNode;
    public Waypoint previousNode;
    /// <summary>
    /// Time of the last down swipe. CanSmash is true for smashTime seconds after it.
    /// </summary>
    private float lastSmashSwipeTime;
    private bool hasTopSpeedShield;
    /// <summary>
    /// Stored boost units. AddBoost caps them at GameLogic.maxBoosts, and Update drains
    /// boostPerSecond per second from them while isBoosting.
    /// </summary>
    public float currentBoost;
    /// <summary>
    /// Time.time at which the boost pad effect ends. AddBoostPadTime extends it while it is still
    /// running.
    /// </summary>
    private float boostPadEndTime;
    private bool boostPadActive;
    /// <summary>
    /// Boost stops once currentBoost falls to this value. SetBoost sets it to zero on activation.
    /// </summary>
    private float endBoostAmount;
    private bool maxBoosting;
    private bool isBoosting;
    private bool isDrifting;
    private DriftState currentDriftState;
    private DriftZone currentDriftZone;
    /// <summary>
    /// Set by a good tap in a drift zone or by a jump boost. Landing or entering a new drift zone
    /// clears it, so each zone or jump pays out at most once.
    /// </summary>
    private bool hasSuccessfullyTapped;
    /// <summary>
    /// Set by a tap outside any zone. The next zone registered is then marked missed, and
    /// RemoveDriftZone clears the flag.
    /// </summary>
    private bool failedDrift;
    /// <summary>
    /// Good drift taps since ResetDriftCount. MaxSpeed adds a per-tap speed bonus for them, capped
    /// at maxTickBonuses taps.
    /// </summary>
    private int drift_successfulTaps;
    private float lastTapTime;
    private bool finishedPreraceCam;
    /// <summary>
    /// Seconds left in a timed race. It counts down every ready frame and can go below zero before
    /// CheckForFinish ends the race.
    /// </summary>
    private float raceTime;
    private GameObject driftTapPFX;
    private GameObject magnet;
    private int jumpsCompleted;
    private int jumpBoostsCompleted;
    private int lugnutsCollected;
    private int driftZonesTapped;
    private int driftZonesCompleted;
    private int dodgedCars;
    /// <summary>
    /// Set when a dodge is registered within 0.1 s of a lane change. OnPassedObstacleCar consumes
    /// it, and a player collision with a vehicle clears it.
    /// </summary>
    private bool isDodgingCar;
    /// <summary>
    /// Recomputed from the level's targets by CheckForFinish, IncrementPerfectShifts or
    /// CheckForBossWin.
    /// </summary>
    private int starsEarned;
    public int currentPlacing;
    private float currentTime;
    private bool isFinished;
    [NonSerialized]
    public int finalPlacing;
    private int cratesSmashed;
    private int usedBoosts;
    private int boostsPickedUp;
    private int obstaclesDodged;
    [HideInInspector]
    public int perfectShifts;
    public bool hasFinishedObjective;
    private int driftFTUECount;
    private int bossFTUECount;
    private int tapFTUECount;

    [Header("Car Levels")]
    public int carIndex = -1;
    public int starLevel = 1;
    public float maxSpeed = 100f;
    public float boostPerSecond = 2.2f;
    public float boostChargeOnPickup = 0.2f;
    /// <summary>
    /// Passed to Waypoint.NextSplinePos together with the current point and lerp value.
    /// </summary>
    private float minMoveThreshold = 45f;
    private float maxTapThreshold = 0.4f;
    private float aiDriftSpeedMultiplier = 1.1f;

    public float brakeMultiplier = 0.5f;

    [Header("Bonuses Settings")]
    public float boostTime = 2f;

    public float smashTime = 1f;
    public float boostPadAccel = 20f;

    [Header("Ground Placement")]
    public float wheelOffset = -0.5f;
    /// <summary>
    /// Sets how many ground rays are cast per frame in AverageGroundVector. Ray 0 finds the body's
    /// ground point, and each ray i from 1 on drives wheels[i - 1], so this must not exceed
    /// extentTransforms.Length or wheels.Length + 1.
    /// </summary>
    public int clampIterations = 5;
    public int aiClampIterations = 2;
    public bool smoothRotation = true;
    public float rotLerpValue = 0.95f;
    public float minWheelTravel = 1f;
    public float maxWheelTravel = 0.3f;
    public float wheelDropSpeed = 10f;


    /// <summary>
    /// Start turns it off on level index 0, and ResetRaceProgress turns it back on.
    /// </summary>
    private bool trackDistance = true;
    private Quaternion oldRotation = Quaternion.identity;
    /// <summary>
    /// SetRaceDistance recomputes it for Default and ReachFinish levels.
    /// </summary>
    private float targetDist = 60f;

    [Header("Shadow Target")]
    [Tooltip("Drag the master bone of the vehicle into this so the shadow follows the appropriate bone")]
    public Transform rootBone;

    /// <summary>
    /// This cooldown only sets how long laneState stays ChangingLeft or ChangingRight. Lane changes
    /// themselves are debounced by 0.05 s in ChangeLane.
    /// </summary>
    [Header("Input Settings")]
    private float laneChangeCooldown = 0.3f;
    private int currentLap = 1;

    private bool groundClamp = true;
    private bool allowRotation = true;
    [HideInInspector]
    public float additionalAccelUpgrade;

    [Header("Car Settings")]
    public new string name;
    public bool isAI;
    public bool isObstacleCar;
    public AnimationCurve accelCurve;
    public float abilityStat;
    public float boostMultiplier = 1f;
    [HideInInspector]
    public bool pickupMultiplier;
    public LayerMask groundLayer;
    public Transform[] extentTransforms;
    public Vector3[] extentOffsets;

    [Header("Particles & FX")]
    public ParticleSystem landingPFX;

    public ParticleSystem dustPFX;
    public ParticleSystem laneChangeLeftPFX;
    public ParticleSystem laneChangeRightPFX;
    public GameObject boostFXObject;
    public ParticleSystem[] boostTrails;
    public Renderer carRenderer;
    private Material carMat;
    private SkinnedMeshRenderer[] skinnedRenderers;
    public ParticleSystem maxBoostPFX;
    public ParticleSystem oilEmitterPFX;
    public GameObject driftLeftFX;
    public GameObject driftRightFX;
    public GameObject collisionPFXLeft;
    public GameObject collisionPFXRight;
    public GameObject nearMissPFX;
    public GameObject pickupPFX;
    public GameObject burnoutDustPFX;
    public GameObject burnoutPFX;
    public string driftTapResource = "PFX/Prefabs/PFX_DriftZone_Tap";
    private bool hasMagnet;

    public Vector3 shadowScaling = new Vector3(1.25f, 1.25f, 1.25f);
    public Transform fancyShadowTrans;
    public ParticleSystem contrailPFX;
    private GameObject endCam;
    public Vector3 cinematicCamPos;
    public Quaternion cinematicCamRot;
    public float cinematicCamFOV;
    public AnimationCurve contrailAlpha;
    public GameObject smashFX;
    public SmoothTrail[] wheelTrails;

    [Header("Headlights")]
    public GameObject headlightContainer;

    [Header("Animation")]
    public Animator carAnimator;

    public Transform garageLookatObject;
    private int boostCount;
    /// <summary>
    /// Set as soon as FinishWithDelay starts. It stops CheckForFinish from starting that coroutine
    /// again, and it suppresses drift animations, drift tutorials and the shadow flicker
    /// afterwards.
    /// </summary>
    private bool hasPassedFinishCheck;
    /// <summary>
    /// Ground height from the previous frame. While on a ramp, a lower height this frame is what
    /// launches a jump.
    /// </summary>
    private float oldRoadHeight;
    /// <summary>
    /// Last hit from AverageGroundVector. UpdateShadow reads its height to place the shadow.
    /// </summary>
    private RaycastHit avgGroundHit;

    [Header("Sound")]
    public string enginePrefabName = "Sound/EngineLightning";

    public string engineSound = "SFX/Engine";
    public float engineSmoothTime = 0.2f;
    private float engineLoad;
    public float engineRPM = 500f;
    public float rpmVelocity;
    /// <summary>
    /// UpdateAudio runs its body at most once per this many seconds.
    /// </summary>
    private float timeBetweenEngineUpdates = 0.1f;
    private float lastEngineUpdate;
    private ParticleSystem[] contrailsPFX;
    private Color contrailsBaseColour = Color.white;
    private bool hasCachedDustEmission;
    private ParticleSystem[] dustEmitters;
    private Transform trans;
    private GameObject batteringRamObj;
    private float jumpSpeedMultiplier = 1f;

    public bool useDebugValues;

    private int jumpFTUEShown;
    private float lastJumpFTUETimeTime;
    private float normalizedSpeed;
    private float lastBoostTime;
    private float timeSinceLastDriftRegistration;
    private Vector3 oldPoint = Vector3.zero;
    private Vector3 upAxis = Vector3.up;
    private Vector3 zeroVector = Vector3.zero;
    private bool repsawnAhead;
    /// <summary>
    /// Gates LookAt in UpdateCarPosition. It flips on every call and a visible renderer sets it
    /// true first, so visible cars re-aim every frame and hidden cars every other frame.
    /// </summary>
    private bool importantFrame = true;

    /// <summary>
    /// Computed in LoadCarLevels from the star level and the three upgrade levels.
    /// </summary>
    public int scoreRating;
    public int level_speed;
    public int level_accel;
    public int level_boost;
    private CarLevels carLevels;

    private void Awake()
    {
        // Stripping the clone suffix keeps the object name equal to the prefab name. LoadCarLevels
        // builds its PlayerPrefs keys from that name.
        gameObject.name = gameObject.name.Replace("(Clone)", string.Empty);
        trans = transform;

        if (MenuLogic.instance)
        {
            // Wheel trail objects are removed only in the garage scene, where MenuLogic exists.
            for (int i = 0; i < wheelTrails.Length; i++)
            {
                if (wheelTrails[i] != null)
                {
                    Destroy(wheelTrails[i].gameObject); //destroy wheel trails in garage
                }
            }
        }
    }

    private void Start()
    {
        // No GameLogic means the garage scene. The car registers its look-at target, starts idle
        // fidgets and hides contrails, then returns below after the common setup.
        if (GameLogic.instance == null)
        {
            inMenu = true;
            if (InputHandler.instance != null)
            {
                InputHandler.instance.AddLookatTarget(garageLookatObject);
            }

            StartCoroutine(SetGarageIdles());
            HideContrails();
        }

        // Only the player car loads saved upgrade levels. This happens before the menu return, so
        // garage cars get them too.
        if (!isAI && !isObstacleCar)
        {
            LoadCarLevels();
        }

        if (pickupPFX)
        {
            pickupPFX.SetActive(false);
        }

        if (burnoutPFX)
        {
            burnoutPFX.SetActive(false);
        }

        if (burnoutDustPFX)
        {
            burnoutDustPFX.SetActive(false);
        }

        // These calls run in both scenes. updateWhenOffscreen stays on until the intro camera
        // finishes and turns it off.
        ShowTrails(false);
        ForceCarRenderers(true);
        if (inMenu)
        {
            if (dustPFX)
            {
                dustPFX.transform.parent.gameObject.SetActive(false);
            }

            return;
        }

        // Each extent's local offset is recorded from the prefab before any movement.
        extentOffsets = new Vector3[extentTransforms.Length];

        for (int i = 0; i < extentOffsets.Length; i++)
        {
            extentOffsets[i] = extentTransforms[i].localPosition;
        }

        // Race cars start on the track's start node and take their grid slot from
        // GameLogic.tempPlacing. The post-increment hands this car the current value and leaves
        // the next value for the next car.
        if (!isObstacleCar)
        {
            previousNode = WaypointMaster.instance.GetStartNode();

            if (!previousNode.startNode)
            {
                totalNodesCompleted--;
            }

            nextNode = previousNode.nodeForward;

            currentPlacing = GameLogic.instance.tempPlacing++;
        }
        else
        {
            // Obstacle cars sit under a Waypoint parent. distanceToEndNode is still zero at this
            // point, so FindBackwardOfsetForAI returns the parent waypoint on its first step.
            previousNode = FindBackwardOfsetForAI(distanceToEndNode, transform.parent.GetComponent<Waypoint>());
            nextNode = previousNode.nodeForward;
            playersDistanceToEndNode = Vector3.Distance(currentPlayer.transform.position, previousNode.transform.position);

            // Obstacle cars that spawn within 500 units of the player are deactivated and
            // destroyed.
            if (playersDistanceToEndNode < 500f)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }

            // The ETA is the player's distance divided by the player's speed. For example, 1000
            // units at 50 per second gives 20 s, and distanceToEndNode becomes maxSpeed times 20.
            playerETAAtEndNode = playersDistanceToEndNode / currentPlayer.currentSpeed;

            distanceToEndNode = maxSpeed * playerETAAtEndNode;
        }

        if (headlightContainer)
        {
            headlightContainer.SetActive(false);
        }

        // The car snaps to the chosen node, and oldPoint and oldRotation are seeded because
        // UpdateCarPosition steps and smooths from them.
        trans.position = previousNode.transform.position;
        oldPoint = transform.position;
        oldRotation = transform.rotation;
        InitFX();

        if (carRenderer != null)
        {
            carMat = carRenderer.material;
        }

        if (!isObstacleCar)
        {
            LoadBatteringRam();
        }

        if (!isObstacleCar && !isAI)
        {
            LoadDriftTapPFX();
        }

        // Every car, including obstacle cars, gets an AI Helper child placed 4.75 units behind its
        // origin and 0.5 units above it.
        GameObject aiHelperObject = GameObject.Instantiate(Resources.Load<GameObject>("AI Helper"));

        aiHelper = aiHelperObject.GetComponent<AIHelper>();
        aiHelperObject.transform.parent = transform;
        aiHelperObject.transform.localPosition = new Vector3(0f, 0.5f, -4.75f);
        aiHelper.useLocalProbability = true;
        aiHelper.probability = 0.9f;

        // Race cars play an intro animation. In regular races each animator runs at a random speed
        // from 0.8 to 1.1, so cars on the grid animate out of step.
        if (!isObstacleCar)
        {
            if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace)
            {
                carAnimator.SetTrigger("Rollup");
                carAnimator.speed = 1f + UnityEngine.Random.Range(-0.2f, 0.1f);
            }
            else
            {
                if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
                {
                    if (!isAI)
                    {
                        carAnimator.SetTrigger("BossBattleStart(Player)");
                    }
                    else
                    {
                        carAnimator.SetTrigger("BossBattleStart(Boss)");
                    }

                    AudioManager.Instance.PlayVO("DX/PreRaceIntro/Boss");
                }
            }
        }

        // These one-shot flags in Global apply only to the player and are cleared when used, so
        // they last one race.
        if (Global.hasStartingBoost && !isAI && !isObstacleCar)
        {
            currentBoost = GameLogic.instance.maxBoosts;
            Global.hasStartingBoost = false;
        }

        if (Global.hasPickupMultiplier && !isAI && !isObstacleCar)
        {
            pickupMultiplier = true;
            Global.hasPickupMultiplier = false;
        }

        // The magnet effect is spawned hidden. Update shows it when the race starts.
        if (Global.hasMagnet && !isAI && !isObstacleCar)
        {
            hasMagnet = true;
            Global.hasMagnet = false;
            magnet = UnityEngine.Object.Instantiate(Resources.Load("PFX/Prefabs/PFX_MagnetEffect") as GameObject);
            magnet.transform.parent = transform;
            magnet.transform.position = transform.position;
            magnet.transform.rotation = transform.rotation;
            magnet.SetActive(false);
        }

        if (!isAI && !isObstacleCar)
        {
            Global.hasStartingBoost = false;
        }

        // Only obstacle cars call SetAI on themselves here.
        if (isObstacleCar)
        {
            SetAI(true);
        }

        // Only distance-based milestones need a target distance.
        if (Global.CurrentLevelInfo.mileStone == MileStone.Default || Global.CurrentLevelInfo.mileStone == MileStone.ReachFinish)
        {
            SetRaceDistance();
        }

        if (Global.CurrentLevelInfo.levelIndex == 0)
        {
            trackDistance = false;
        }
    }

    public void CheckCarSpawn()
    {
    }

    // Idle Garage Animation
    private IEnumerator SetGarageIdles()
    {
        // This loop runs for the object's life. After a random 6 to 10.5 s wait it fires one of
        // two fidget triggers, with Random.Range(0, 2) picking 0 or 1 at equal odds.
        carAnimator.SetTrigger("GarageIdle");

        yield return new WaitForSeconds(UnityEngine.Random.Range(6f, 10.5f));

        while (true)
        {
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                carAnimator.SetTrigger("Fidget01");
            }
            else
            {
                carAnimator.SetTrigger("Fidget02");
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(6f, 10.5f));
        }
    }

    // Idle Garage Animation
    public void ForceFidget()
    {
        carAnimator.SetTrigger("Fidget02");
    }

    public void SetAI(bool state)
    {
        // Switching to player wires up touch input, spawns the chase camera, hands the HUD this
        // car, starts the intro camera and the countdown, and publishes the car through both
        // statics. An AI car gets a CarAI component instead.
        isAI = state;

        if (!isAI)
        {
            playerInstance = this;
            input = gameObject.AddComponent<TouchGestures>();
            chaseCam = GameObject.Instantiate(Resources.Load(Global.cameraPrefabLocation) as GameObject).GetComponent<ChaseCam>();
            chaseCam.SetOwner(this);
            HUDController.instance.SetOwner(this);
            StartCoroutine(ShowPreraceCam());
            currentPlayer = this;
            StartCoroutine(GameLogic.instance.StartCountdown(this));
        }

        if (isAI)
        {
            carAI = gameObject.AddComponent<CarAI>();
        }
    }

    private IEnumerator ShowEndCam()
    {
        // After one frame, an end-race camera rig is parented to the car and faces its direction,
        // and the chase camera is hidden. ContinueWithFuel destroys this rig again.
        yield return null;

        GameObject endCamObject = Resources.Load<GameObject>("EndRace_CamAnim1");
        endCam = GameObject.Instantiate<GameObject>(endCamObject);
        endCam.transform.parent = transform;
        endCam.transform.localPosition = zeroVector;
        endCam.transform.rotation = transform.rotation;
        chaseCam.gameObject.SetActive(false);
    }

    private IEnumerator ShowPreraceCam()
    {
        // The chase camera stays hidden during the intro. The rig that is loaded depends on the
        // game mode.
        chaseCam.gameObject.SetActive(false);
        GameObject preCam = null;

        if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace || Global.CurrentLevelInfo.gameMode == GameMode.Endless)
        {
            preCam = GameObject.Instantiate(Resources.Load("PreRace_CamAnim1") as GameObject);
        }
        else
        {
            if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
            {
                preCam = GameObject.Instantiate(Resources.Load("PreRace_BossIntroCam") as GameObject);
            }
        }
        // Deactivating and reactivating the new rig runs its OnDisable and OnEnable once.
        preCam.SetActive(false);
        preCam.SetActive(true);
        preCam.transform.parent = carAnimator.transform;
        preCam.transform.localPosition = zeroVector;
        preCam.transform.localEulerAngles = zeroVector;
        preCam.transform.localScale = Vector3.one;

        // The rig is scaled so its world scale has magnitude 60, whatever the animator's parent
        // scale. For example, if the rig measures 120 at local scale one, 60 / 120 sets its local
        // scale to 0.5.
        float scaleMag = Tools.GetWorldScale(preCam.transform).magnitude;
        float newScale = 60f / scaleMag;
        preCam.transform.localScale = Vector3.one * newScale;
        float startTime = Time.time;

        Animator preRaceCamAnimator = preCam.GetComponentInChildren<Animator>();

        float waitTime = 3.95f;

        if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
        {
            waitTime = 5.25f;
        }

        // The intro runs for 3.95 s, or 5.25 s in boss races. A tap after the first 0.1 s of the
        // level stops the intro music, starts its tail, and fast-forwards every racer and the
        // camera animator at speed 1000 before leaving the loop.
        while (Time.time < startTime + waitTime)
        {
            if (Input.GetMouseButtonDown(0) && Time.timeSinceLevelLoad > 0.1f)
            {
                EventManager.Instance.PostEvent(GameLogic.instance.introMusic, EventAction.StopSound);
                EventManager.Instance.PostEvent(GameLogic.instance.introMusicTail);
                foreach (Car racer in GameLogic.instance.currentCars)
                {
                    racer.carAnimator.speed = 1000f;
                }

                preRaceCamAnimator.speed = 1000f;
                break;
            }

            yield return null;
        }

        // One frame later, gameplay is restored. The skybox camera's pose is stored in the
        // cinematic fields, and the skybox is pointed at the chase camera.
        yield return null;
        finishedPreraceCam = true;
        chaseCam.gameObject.SetActive(true);
        fancyShadowTrans.gameObject.SetActive(true);
        cinematicCamPos = SkyboxCamera.targetCam.transform.position;
        cinematicCamRot = SkyboxCamera.targetCam.transform.rotation;
        cinematicCamFOV = SkyboxCamera.targetCam.fieldOfView;
        SkyboxCamera.instance.SetTargetCam(chaseCam.cam);
        yield return null;

        if (burnoutDustPFX)
        {
            burnoutDustPFX.gameObject.SetActive(true);
        }

        // Animators return to normal speed whether or not the intro was skipped. Renderers then
        // stop updating offscreen and the rig is destroyed.
        foreach (Car racer in GameLogic.instance.currentCars)
        {
            racer.carAnimator.speed = 1f;
        }

        carAnimator.SetTrigger("IdleRevving");
        ForceCarRenderers(false);
        Destroy(preCam);
    }

    public void SetLockedMaterials()
    {
        // Renderer.materials returns per-renderer material instances. Car and eye shaders are
        // matched by exact name and swapped for their locked versions, and the array is then
        // assigned back to the renderer.
        Renderer[] r = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < r.Length; i++)
        {
            Material[] mats = r[i].materials;
            for (int j = 0; j < mats.Length; j++)
            {
                if (mats[j].shader.name == "Shader Forge/CARS_Car_Pearlescent_Shader" || mats[j].shader.name == "Shader Forge/CARS_Car_Standard_Shader")
                {
                    mats[j].shader = Shader.Find("Shader Forge/CARS_Car_LOCKED_Shader");
                }

                if (mats[j].shader.name == "Shader Forge/CARS_Car_Eye_Shader")
                {
                    mats[j].shader = Shader.Find("Shader Forge/CARS_Car_EyeLOCKED_Shader");
                }
            }

            r[i].materials = mats;
        }
    }

    private void Update()
    {
        // The shadow is placed first, and this also happens in the garage, where everything after
        // the menu return is skipped.
        if (rootBone != null)
        {
            UpdateShadow();
        }

        if (inMenu)
        {
            return;
        }

        // This block runs once, on the first frame GameLogic is ready while the car is still Idle.
        // The player's rev minigame result and each rival's starting reward are applied here
        // before the state becomes Driving.
        if (GameLogic.instance.IsReady() && currentState == CarState.Idle)
        {
            if (!isAI)
            {
                SetDustEmittersActive(false);

                if (magnet)
                {
                    magnet.SetActive(true);
                }

                if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace || Global.CurrentLevelInfo.gameMode == GameMode.Endless)
                {
                    chaseCam.camAnim.SetTrigger("FinishMinigame");
                }
                else
                {
                    if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
                    {
                        HUDController.instance.ShowBossMiniGame();
                        chaseCam.camAnim.SetTrigger("Dragrace");
                    }
                }

                // A rev score under Global.revGameTolerance counts as a good launch and grants
                // boost pad time. For CarName.DJ the reward is multiplied by abilityStat, so an
                // abilityStat of 1.5 turns a 2 s reward into 3 s.
                if (RevMiniGame.instance.RevScore() < Global.revGameTolerance)
                {
                    float multiplier = 1f;

                    if (carIdentifier == CarName.DJ)
                    {
                        HUDController.instance.PopupAbility();
                        multiplier = abilityStat;
                    }

                    if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace || Global.CurrentLevelInfo.gameMode == GameMode.Endless)
                    {
                        AddBoostPadTime(GameLogic.instance.minigameRewardRaceMode * multiplier);
                    }
                    else if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
                    {
                        AddBoostPadTime(GameLogic.instance.minigameRewardBossMode * multiplier);
                    }

                    carAnimator.SetTrigger("DriveDefault");
                    EventManager.Instance.SetParameter("SFX/Engine/RevMini/AccelMeter", "RPM", 500, currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("SFX/Engine/RevMini/AccelMeter", EventAction.StopSound, currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("SFX/Engine/RevMini/Success", currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("SFX/Engine/Lightning", currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("startRaceTest", currentPlayer.gameObject);
                }
                else
                {
                    // A failed launch plays the burnout animation. The burnout effect and the fail
                    // sounds play only when burnoutPFX is set.
                    carAnimator.SetTrigger("Burnout");

                    if (burnoutPFX)
                    {
                        burnoutPFX.SetActive(false);
                        burnoutPFX.SetActive(true);
                        EventManager.Instance.SetParameter("SFX/Engine/RevMini/AccelMeter", "RPM", 500, currentPlayer.gameObject);
                        EventManager.Instance.PostEvent("SFX/Engine/RevMini/AccelMeter", EventAction.StopSound, currentPlayer.gameObject);
                        EventManager.Instance.PostEvent("SFX/Engine/RevMini/Fail", currentPlayer.gameObject);
                        EventManager.Instance.PostEvent("SFX/Engine/Lightning", currentPlayer.gameObject);
                        EventManager.Instance.PostEvent("startRaceTest", currentPlayer.gameObject);
                    }
                }
            }
            else
            {
                // Rivals get the race-mode reward. Boss cars get their own reward only when
                // BossSettings allows it, and obstacle cars get nothing.
                if (!isObstacleCar)
                {
                    if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace || Global.CurrentLevelInfo.gameMode == GameMode.Endless)
                    {
                        AddBoostPadTime(GameLogic.instance.minigameRewardRaceMode);
                    }
                    else if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace && BossSettings.instance.bossGetsMinigameBoost)
                    {
                        AddBoostPadTime(BossSettings.instance.minigameBoostRewardTime);
                    }
                }
            }

            currentState = CarState.Driving;
            carAnimator.speed = 1f;
            ShowDust(true);

            // raceTime starts from the level's final race time and is then adjusted for
            // difficulty.
            raceTime = Global.CurrentLevelInfo.finalRaceTime;

            if (Global.CurrentLevelInfo.difficulty != 0.5f)
            {
                // Difficulty scales this car's race time around 0.5. For example, 1.0 gives a multiplier
                // of 0.75, so 60 s becomes 45. 0.0 gives 1.25. The result is truncated to whole
                // seconds.
                float multiplier = 1f + -((Global.CurrentLevelInfo.difficulty - 0.5f) * 0.5f);
                raceTime = (int)(Global.CurrentLevelInfo.finalRaceTime * multiplier);
                Debug.Log("Difficulty change of race time to " + raceTime);
            }
        }

        // Contrail effects update before the not-ready return, so they fade to zero while the race
        // is held.
        UpdateDrivingFX();

        // Once the car is Driving, nothing below runs while GameLogic is not ready.
        if (!GameLogic.instance.IsReady() && currentState == CarState.Driving)
        {
            return;
        }

        // Only the player has a TouchGestures component, so AI and obstacle cars always see
        // GestureTypes.None.
        GestureTypes gesture = GestureTypes.None;
        if (input)
        {
            gesture = input.UpdateGestures();
        }

        // laneState returns to Default laneChangeCooldown seconds after the last lane change.
        // OnCollisionEnter reads it to decide which way a side hit bounces the car.
        if (laneState != LaneState.Default && Time.time > lastLaneChangeTime + laneChangeCooldown)
        {
            laneState = LaneState.Default;
        }

        // Boost ends when the store reaches endBoostAmount. The store is then set to that amount
        // and kept at zero or above. For example, 3 units draining at boostPerSecond 2.2 last
        // about 1.36 s.
        if (isBoosting && currentBoost <= endBoostAmount)
        {
            SetBoost(false);
            currentBoost = endBoostAmount;

            if (currentBoost < 0f)
            {
                currentBoost = 0f;
            }
        }

        if (smashFX != null)
        {
            // The smash effect is hidden once the smash window from the last down swipe has
            // closed.
            if (!isObstacleCar && smashFX.activeInHierarchy && !CanSmash())
            {
                smashFX.SetActive(false);
            }
        }

        if (invincible && Time.time > endInvincibleTime)
        {
            SetInvincible(false);
        }

        if (boostPadActive && Time.time > boostPadEndTime)
        {
            SetBoostPadActive(false);
        }

        // While drifting outside a slalom, boost refills at driftBoostFillRate per second until it
        // reaches maxBoosts, and the drift loop sound is kept playing. The sound stops once
        // drifting ends.
        if (isDrifting)
        {
            if (!EventManager.Instance.IsEventActive("SFX/Engine/DriftLoop", gameObject))
            {
                EventManager.Instance.PostEvent("SFX/Engine/DriftLoop", this.gameObject);
            }

            if (currentBoost < GameLogic.instance.maxBoosts)
            {
                if (currentDriftState != DriftState.DrifingSlalom)
                {
                    AddBoost(GameLogic.instance.driftBoostFillRate * Time.deltaTime);
                }
            }
        }
        else
        {
            if (EventManager.Instance.IsEventActive("SFX/Engine/DriftLoop", gameObject))
            {
                EventManager.Instance.PostEvent("SFX/Engine/DriftLoop", EventAction.StopSound, this.gameObject);
            }
        }

        if (!isAI && GameLogic.instance.IsReady())
        {
            if (!isObstacleCar)
            {
                HUDController.instance.UpdateBoostBar(currentBoost / GameLogic.instance.maxBoosts);

                // Staying at 95% of maxSpeed or more builds totalTopSpeedTime, and reaching
                // topSpeedShieldTime grants the shield outside boss races. CarName.Broadside can
                // also earn it at topSpeedShieldTime times abilityStat, in any mode. Dropping
                // below 95% removes the shield and restarts the count.
                if (normalizedSpeed >= 0.95)
                {
                    totalTopSpeedTime += Time.deltaTime;

                    if (!hasTopSpeedShield && totalTopSpeedTime >= GameLogic.instance.topSpeedShieldTime && Global.CurrentLevelInfo.gameMode != GameMode.BossRace)
                    {
                        SetShield(true);
                    }
                    else if (!hasTopSpeedShield && carIdentifier == CarName.Broadside && totalTopSpeedTime >= GameLogic.instance.topSpeedShieldTime * abilityStat)
                    {
                        SetShield(true);
                        HUDController.instance.PopupAbility();
                    }
                }
                else
                {
                    if (hasTopSpeedShield)
                    {
                        SetShield(false);
                    }

                    totalTopSpeedTime = 0f;
                }

                if (Global.CurrentLevelInfo.mileStone == MileStone.ReachFinish || Global.CurrentLevelInfo.mileStone == MileStone.Default)
                {
                    // The distance objective on the HUD refreshes every fifth frame.
                    if (Time.frameCount % 5 == 0)
                    {
                        UpdateObjectiveDisplay();
                    }
                }
            }
        }

        // The drain runs after the end-of-boost check above, so the store can sit below
        // endBoostAmount for one frame before it is reset.
        if (isBoosting)
        {
            currentBoost -= boostPerSecond * Time.deltaTime;
        }

        UpdateAudio();

        // FTUE skip controls
        if (Input.GetMouseButtonUp(0) && Time.timeScale != 1f)
        {
            // While time is slowed for the one-star or objective tutorial panel, lifting a touch
            // closes the panel and restores normal time.
            if (HUDController.instance.ftueOneStar.activeInHierarchy || HUDController.instance.ftueCompleteObjective.activeInHierarchy)
            {
                Time.timeScale = 1f;

                if (HUDController.instance.ftueCompleteObjective.activeInHierarchy)
                {
                    HUDController.instance.FTUE_Objective(false);
                    AudioManager.Instance.MasterSnapshot();
                }
                else
                {
                    HUDController.instance.FTUE_OneStar(false);
                }
            }
        }

        switch (currentState)
        {
            case CarState.Idle:
                UpdateCarPosition();
                break;

            case CarState.Driving:

                // Regular and endless races use swipe controls. Boss races, further below, use
                // taps on the boss minigame instead.
                if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace || Global.CurrentLevelInfo.gameMode == GameMode.Endless)
                {
                    // Is player swiping during a shown directional FTUE?
                    bool shownDirFTUEblock = false;

                    // In the first level, shownDirFTUEblock stops swipes that do not match the
                    // direction tutorial on screen. Values 0 and 2 block every side swipe, 1
                    // allows only left and 3 only right, and a matching swipe closes the prompt
                    // and resumes time. Down swipes stay blocked until shownDirFTUE reaches 4.
                    if (Global.CurrentLevelInfo.levelIndex == 0)
                    {
                        if (gesture == GestureTypes.SwipeLeft || gesture == GestureTypes.SwipeRight)
                        {
                            switch (HUDController.instance.shownDirFTUE)
                            {
                                case 0:
                                    shownDirFTUEblock = true;
                                    break;

                                case 1:
                                    // block if these FTUE are shown and check for correct swipe
                                    if (gesture == GestureTypes.SwipeRight) shownDirFTUEblock = true;
                                    else { HUDController.instance.FTUE_LeftRight(false); Time.timeScale = 1.0f; AudioManager.Instance.MasterSnapshot(); }
                                    break;

                                case 2:
                                    // block if these FTUE are shown - dont bother checking for correct swipe left as theres no penalty with extra swiping
                                    shownDirFTUEblock = true;
                                    break;

                                case 3:
                                    // block if these FTUE are shown and check for correct swipe
                                    if (gesture == GestureTypes.SwipeLeft) shownDirFTUEblock = true;
                                    else { HUDController.instance.FTUE_LeftRight(false); Time.timeScale = 1.0f; AudioManager.Instance.MasterSnapshot(); }
                                    break;
                            }

                            // check if any directional dots are still showing during another FTUE
                            // remove the dots if any type of swipe there
                            if (Time.timeScale == 0.0f)
                            {
                                if (HUDController.instance.ftueDirectionsLeftRight2.activeInHierarchy && gesture == GestureTypes.SwipeRight)
                                {
                                    HUDController.instance.FTUE_LeftRight(false);
                                    Time.timeScale = 1.0f;
                                    AudioManager.Instance.MasterSnapshot();
                                }
                            }

                            // A side swipe while time is nearly stopped also dismisses the mid-air
                            // swipe prompts.
                            if (Time.timeScale < 0.1f)
                            {
                                if (HUDController.instance.ftueMidAirSwipeLeft.activeInHierarchy || HUDController.instance.ftueMidAirSwipeRight.activeInHierarchy)
                                {
                                    HUDController.instance.FTUE_MidAirLeftRight(false);
                                    Time.timeScale = 1.0f;
                                    AudioManager.Instance.MasterSnapshot();
                                }
                            }
                        }
                        else if (gesture == GestureTypes.SwipeDown && HUDController.instance.shownDirFTUE < 4) shownDirFTUEblock = true;
                    }

                    // A side swipe moves the car to previousNode's neighbouring lane, if one
                    // exists. It is ignored while drifting, after finishing, while time is scaled
                    // or when the tutorial blocks it, and the swipe sound is skipped in the air.
                    if (gesture == GestureTypes.SwipeLeft)
                    {
                        if (previousNode.nodeLeft != null && !isDrifting && !isFinished && Time.timeScale == 1.0f && !shownDirFTUEblock)
                        {
                            ChangeLane(previousNode.nodeLeft, Direction.Left);

                            if (!isJumping)
                            {
                                AudioManager.Instance.PlaySfx("SFX/Race/SwipeLR");
                            }
                        }
                    }
                    else if (gesture == GestureTypes.SwipeRight)
                    {
                        if (previousNode.nodeRight != null && !isDrifting && !isFinished && Time.timeScale == 1.0f && !shownDirFTUEblock)
                        {
                            ChangeLane(previousNode.nodeRight, Direction.Right);

                            if (!isJumping)
                            {
                                AudioManager.Instance.PlaySfx("SFX/Race/SwipeLR");
                            }
                        }
                    }

                    // SMASHING

                    else if (gesture == GestureTypes.SwipeDown && !isDrifting && !shownDirFTUEblock && !isFinished)
                    {
                        // A down swipe opens a smash window unless one is already open. On the
                        // ground it plays a brake animation with a random blend of 0 or 1; in the
                        // air it does so only after launch. In both cases lastSmashSwipeTime
                        // restarts the window and the smash effect shows.
                        if (!CanSmash())
                        {
                            if (!isJumping)
                            {
                                carAnimator.SetFloat("Blend", UnityEngine.Random.Range(0, 2));
                                carAnimator.SetTrigger("Brake");
                                AudioManager.Instance.PlaySfx("SFX/Engine/TireScreech");
                            }
                            else
                            {
                                if (isJumping && fallVelocity != 0)
                                {
                                    carAnimator.SetFloat("Blend", UnityEngine.Random.Range(0, 2));
                                    carAnimator.SetTrigger("Brake");
                                }
                            }
                            lastSmashSwipeTime = Time.time;
                            smashFX.SetActive(true);
                        }

                        if (Time.timeScale != 1.0f && HUDController.instance.ftueDirectionsDown.activeInHierarchy)
                        {
                            Time.timeScale = 1.0f;
                            HUDController.instance.FTUE_Down(false);
                            AudioManager.Instance.MasterSnapshot();
                        }
                    }

                    // DRIFTING

                    else if (isDrifting && gesture == GestureTypes.Tap)
                    {
                        // A tap during a drift outside any zone counts as a miss from level index
                        // 3 on and sets failedDrift. Inside a zone, the first tap pays out once:
                        // it raises the drift objective and the boost, shakes the camera and
                        // raises the drift speed bonus through drift_successfulTaps.
                        if (isDrifting && currentDriftZone == null)
                        {
                            if (Global.CurrentLevelInfo.levelIndex > 2)
                            {
                                failedDrift = true;
                                HUDController.instance.PopupMissed();
                                AudioManager.Instance.PlaySfx("SFX/UI/Boss/TapMiss");
                            }
                        }
                        else
                        {
                            if (currentDriftZone != null && !hasSuccessfullyTapped)
                            {
                                driftZonesTapped++;
                                UpdateObjectiveDisplay();
                                hasSuccessfullyTapped = true;
                                AddBoost(GameLogic.instance.tapBoostReward);
                                chaseCam.Shake(3);
                                drift_successfulTaps++;
                                ShowDriftPFX(true);
                                currentDriftZone.ZoneTapped(true);

                                // CarName.Cruz may win 10 lugnuts here. CarName.Louise adds
                                // abilityStat seconds while race time remains.
                                if (carIdentifier == CarName.Cruz)
                                {
                                    GiveCruzBonus();
                                }
                                else if (carIdentifier == CarName.Louise)
                                {
                                    if (raceTime > 0)
                                    {
                                        raceTime += abilityStat;
                                        HUDController.instance.PopupAbility();
                                    }
                                }

                                CarUIAudio("SFX/Race/DriftTapCorrect");

                                // The tutorial voice line plays only on the first good tap.
                                tapFTUECount++;

                                if (tapFTUECount == 1)
                                {
                                    AudioManager.Instance.PlayFTUEVO();
                                }

                                if (driftTapPFX)
                                {
                                    ShowDriftTapPFX();
                                }

                                if (HUDController.instance.IsDriftFTUEActive() && !isAI && !isFinished)
                                {
                                    HUDController.instance.ShowDriftFTUE(false);
                                    Time.timeScale = 1f;
                                }
                            }
                        }
                    }

                    // lastTapTime records every up swipe, whether or not the car is jumping.
                    if (gesture == GestureTypes.SwipeUp)
                    {
                        lastTapTime = Time.time;
                    }

                    // An up swipe on the ramp, before launch, is a jump boost. It gives one second
                    // of boost pad, forces speed to jumpSpeedMultiplier times MaxSpeed and closes
                    // the jump tutorial. After launch fallVelocity is no longer zero, so the swipe
                    // does nothing.
                    if (isJumping && gesture == GestureTypes.SwipeUp)
                    {
                        if (hasSuccessfullyTapped == false)
                        {
                            if (!isAI && Time.timeScale == 0f)
                            {
                                HUDController.instance.FTUE_Jump(false);
                                Time.timeScale = 1f;
                                AudioManager.Instance.MasterSnapshot();
                            }

                            if (fallVelocity == 0f)
                            {
                                jumpBoostsCompleted++;
                                UpdateObjectiveDisplay();
                                AddBoostPadTime(1f);
                                ForceSpeed(jumpSpeedMultiplier);
                                hasSuccessfullyTapped = true;

                                if (carIdentifier == CarName.Cruz)
                                {
                                    GiveCruzBonus();
                                }
                                else if (carIdentifier == CarName.Louise)
                                {
                                    if (raceTime > 0)
                                    {
                                        raceTime += abilityStat;
                                        HUDController.instance.PopupAbility();
                                    }
                                }

                                if (driftTapPFX)
                                {
                                    ShowDriftTapPFX();
                                }

                                if (!isAI)
                                {
                                    ShowDriftTapPFX();
                                    HUDController.instance.ShowJumpQuality(false);

                                    if (!isAI)
                                    {
                                        HUDController.instance.ShowJumpIndicator(false);
                                    }
                                }
                            }
                        }
                    }

                    // The race clock runs only until the finish, but the car keeps moving
                    // afterwards.
                    if (!isFinished)
                    {
                        currentTime += Time.deltaTime;
                    }

                    UpdateCarPosition();
                    UpdateEngine();
                }
                else if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
                {
                    // In boss races the player can tap anywhere once the boss minigame has
                    // started. After the tutorial has been shown, a tap inside the tolerance earns
                    // boss boost pad time, and a miss shakes the camera and replays the burnout.
                    // Before that, taps only count toward the boss tutorial.
                    if ((!isAI && Input.GetMouseButtonDown(0) && BossMinigame.instance.HasStarted()))
                    {
                        if (BossMinigame.instance.hasShownFTUE)
                        {
                            HUDController.instance.ShowBossMinigameFTUE(false);

                            if (Time.timeScale != 1.0f)
                            {
                                Time.timeScale = 1.0f;
                            }

                            if (!isFinished)
                            {
                                if (BossMinigame.instance.Tap(GameLogic.instance.bossModeTapTolerance))
                                {
                                    AddBoostPadTime(GameLogic.instance.bossModeTapReward);
                                    ShowDriftTapPFX();
                                    chaseCam.Shake(2);
                                }
                                else
                                {
                                    chaseCam.Shake(5);
                                    burnoutPFX.SetActive(false);
                                    burnoutPFX.SetActive(true);
                                }
                            }
                        }
                        else
                        {
                            IncrementBossFTUECount();
                        }
                    }

                    if (!isFinished)
                    {
                        currentTime += Time.deltaTime;
                    }

                    UpdateCarPosition();
                    UpdateEngine();
                }

                break;
        }

        // raceTime falls on every ready frame in every mode, including after the finish.
        if (GameLogic.instance.IsReady())
        {
            raceTime -= Time.deltaTime;
        }

        // Endless mode shows elapsed time. Timed non-boss races show the countdown, flagged when
        // under 10 s.
        if (!isObstacleCar && !isAI)
        {
            if (Global.CurrentLevelInfo.gameMode == GameMode.Endless)
            {
                HUDController.instance.SetTimer(currentTime, false);
            }
            else
            {
                if (Global.CurrentLevelInfo.gameMode != GameMode.BossRace && !Global.CurrentLevelInfo.untimed)
                {
                    HUDController.instance.SetTimer(raceTime, raceTime < 10);
                }
            }
        }

        // Finished cars skip the finish check, and endless races have no finish check here.
        if (isFinished)
        {
            gesture = GestureTypes.None;
        }
        else
        {
            if (!isObstacleCar && !isFinished && GameLogic.instance.IsReady())
            {
                if (Global.CurrentLevelInfo.gameMode != GameMode.Endless)
                {
                    CheckForFinish();
                }
            }
        }
    }

    private void CheckForFinish()
    {
        // FinishWithDelay sets hasPassedFinishCheck before its first yield. StartCoroutine
        // therefore sets it in the same frame, so no second finish coroutine starts.
        if (hasPassedFinishCheck)
        {
            return;
        }

        switch (Global.CurrentLevelInfo.gameMode)
        {
            case GameMode.RegularRace:
                // Each milestone compares one counter against target1Star to target3Star. The
                // checks run in ascending order, so the highest target met wins: with targets
                // 1000, 2000 and 3000 and a distance of 2500, starsEarned is 2. Untimed levels
                // finish only on the third star; timed ones also finish when raceTime runs out,
                // marked as out of time when no star was earned.
                switch (Global.CurrentLevelInfo.mileStone)
                {
                    case MileStone.Default:
                    case MileStone.ReachFinish:
                        if (!isFinished)
                        {
                            if (currentDist >= Global.CurrentLevelInfo.target1Star)
                            {
                                starsEarned = 1;
                            }

                            if (currentDist >= Global.CurrentLevelInfo.target2Star)
                            {
                                starsEarned = 2;
                            }

                            if (currentDist >= Global.CurrentLevelInfo.target3Star)
                            {
                                starsEarned = 3;
                            }

                            // Only the distance milestones drop back to zero stars below the first
                            // target. The counters in the cases below are only ever increased, so
                            // their stars never drop.
                            if (currentDist < Global.CurrentLevelInfo.target1Star)
                            {
                                starsEarned = 0;
                            }

                            if (Global.CurrentLevelInfo.untimed)
                            {
                                if (currentDist >= Global.CurrentLevelInfo.target3Star)
                                {
                                    StartCoroutine(FinishWithDelay(false));
                                }
                            }
                            else
                            {
                                if (!Global.CurrentLevelInfo.untimed)
                                {
                                    if (raceTime <= 0f || starsEarned >= 3)
                                    {
                                        StartCoroutine(FinishWithDelay(starsEarned == 0));
                                    }
                                }
                            }
                        }
                        break;

                    case MileStone.JumpRamps:
                        if (jumpBoostsCompleted >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (jumpBoostsCompleted >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (jumpBoostsCompleted >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (jumpBoostsCompleted >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }
                        break;

                    case MileStone.CollectLugnuts:
                        if (lugnutsCollected >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (lugnutsCollected >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (lugnutsCollected >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (lugnutsCollected >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }

                        break;

                    case MileStone.CompleteDrifts:
                        if (driftZonesTapped >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (driftZonesTapped >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (driftZonesTapped >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (driftZonesTapped >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }

                        break;

                    case MileStone.DodgeCars:
                        if (dodgedCars >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (dodgedCars >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (dodgedCars >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (dodgedCars >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }

                        break;

                    case MileStone.CollectBoosts:
                        if (boostsPickedUp >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (boostsPickedUp >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (boostsPickedUp >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (boostsPickedUp >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }

                        break;

                    case MileStone.SmashCrates:
                        if (cratesSmashed >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (cratesSmashed >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (cratesSmashed >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (cratesSmashed >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }

                        break;

                    case MileStone.Boosts:
                        if (usedBoosts >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (usedBoosts >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (usedBoosts >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (usedBoosts >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }

                        break;

                    case MileStone.DodgeObstacles:
                        if (obstaclesDodged >= Global.CurrentLevelInfo.target1Star)
                        {
                            starsEarned = 1;
                        }

                        if (obstaclesDodged >= Global.CurrentLevelInfo.target2Star)
                        {
                            starsEarned = 2;
                        }

                        if (obstaclesDodged >= Global.CurrentLevelInfo.target3Star)
                        {
                            starsEarned = 3;
                        }

                        if (Global.CurrentLevelInfo.untimed)
                        {
                            if (obstaclesDodged >= Global.CurrentLevelInfo.target3Star)
                            {
                                StartCoroutine(FinishWithDelay(false));
                            }
                        }
                        else
                        {
                            if (!Global.CurrentLevelInfo.untimed)
                            {
                                if (raceTime <= 0f || starsEarned >= 3)
                                {
                                    StartCoroutine(FinishWithDelay(starsEarned == 0));
                                }
                            }
                        }

                        break;
                }

                break;

            // Boss progress is reported to the minigame every third frame as a share of
            // bossRaceDistance; with 24.5 of 50 nodes done it reports 0.49. Crossing that distance
            // calls Finish directly, with no delay.
            case GameMode.BossRace:
                if (!isFinished)
                {
                    if (Time.frameCount % 3 == 0 && BossMinigame.instance != null)
                    {
                        float raceProgress = CurrentProgress() / GameLogic.instance.bossRaceDistance;

                        if (isAI)
                        {
                            BossMinigame.instance.UpdateAIProgress(raceProgress);
                        }
                        else
                        {
                            BossMinigame.instance.UpdatePlayerProgress(raceProgress);
                        }
                    }

                    if (CurrentProgress() > GameLogic.instance.bossRaceDistance)
                    {
                        Finish(false);
                    }
                }
                break;
        }
    }

    public void IncrementPerfectShifts()
    {
        // During the race, perfect shifts give up to two stars. The third depends on placing and
        // is settled by CheckForBossWin.
        perfectShifts++;

        if (Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts)
        {
            UpdateObjectiveDisplay();

            if (perfectShifts >= Global.CurrentLevelInfo.target2Star)
            {
                starsEarned = 2;
            }
            else if (perfectShifts >= Global.CurrentLevelInfo.target1Star)
            {
                starsEarned = 1;
            }
        }
    }

    private void CheckForBossWin()
    {
        // Only the player is rated. On perfect-shift levels, three stars need both the shift
        // target and first place; reaching the shift target in a lower place still gives two.
        if (!isAI)
        {
            if (Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts)
            {
                if (perfectShifts >= Global.CurrentLevelInfo.target3Star)
                {
                    if (finalPlacing == 1)
                    {
                        starsEarned = 3;
                    }
                    else
                    {
                        starsEarned = 2;
                    }
                }
                else if (perfectShifts >= Global.CurrentLevelInfo.target2Star)
                {
                    starsEarned = 2;
                }
                else if (perfectShifts >= Global.CurrentLevelInfo.target1Star)
                {
                    starsEarned = 1;
                }

                HUDController.instance.UpdateObjective(perfectShifts);
            }
            else
            {
                // A win is rated by the lead in tenths of a second over currentCars[1], taken as
                // the distance gap divided by that car's speed. For example, 150 units at 100 per
                // second is 1.5 s, or 15 tenths, which is compared with the star targets. A loss
                // earns no stars.
                if (finalPlacing == 1)
                {
                    float bossSpeed = GameLogic.instance.currentCars[1].CurrentSpeed();

                    float differenceInDistance = Vector3.Distance(currentPlayer.transform.position, GameLogic.instance.currentCars[1].transform.position);

                    float secondsGap = differenceInDistance / bossSpeed;

                    int tenthsGap = (int)(secondsGap * 10f);

                    Debug.LogError("Beat the boss by " + secondsGap + " in place " + finalPlacing + " earning " + starsEarned + " stars");

                    if (tenthsGap >= Global.CurrentLevelInfo.target3Star)
                    {
                        starsEarned = 3;
                    }
                    else if (tenthsGap >= Global.CurrentLevelInfo.target2Star && tenthsGap < Global.CurrentLevelInfo.target3Star)
                    {
                        starsEarned = 2;
                    }
                    else if (tenthsGap >= Global.CurrentLevelInfo.target1Star && tenthsGap < Global.CurrentLevelInfo.target2Star)
                    {
                        starsEarned = 1;
                    }
                    else
                    {
                        starsEarned = 0;
                    }
                }
                else
                {
                    starsEarned = 0;
                }
            }
        }
    }

    private IEnumerator FinishWithDelay(bool ranOutOfTime)
    {
        // CarName.Ramone earns abilityStat lugnuts at the finish.
        if (carIdentifier == CarName.Ramone && abilityStat > 0)
        {
            HUDController.instance.PopupAbility();
            AddLuggnuts((int)abilityStat, "RamoneAbility");
        }

        hasPassedFinishCheck = true;

        if (!isAI)
        {
            HUDController.instance.ShowTimerText(false);
        }

        if (HUDController.instance.IsDriftFTUEActive() && !isAI)
        {
            HUDController.instance.ShowDriftFTUE(false);
        }

        UpdateObjectiveDisplay();

        if (isDrifting)
        {
            SetDrifting(DriftState.None);
        }

        if (!ranOutOfTime)
        {
            hasFinishedObjective = true;

            if (!isAI)
            {
                HUDController.instance.PopupObjectiveCompleteEOR();
            }
        }
        else if (!isAI)
        {
            HUDController.instance.PopupOutOfTime();
        }

        // The car keeps driving for 3 s with the result popup shown before Finish runs. Boost is
        // turned off just before.
        yield return new WaitForSeconds(3f);

        if (isBoosting)
        {
            SetBoost(false);
        }

        Finish(ranOutOfTime);
    }

    public void Finish(bool ranOutOfTime)
    {
        // This guard stops the direct boss call and the delayed call from both running.
        // ContinueWithFuel clears isFinished again.
        if (isFinished)
        {
            return;
        }

        if (dustPFX)
        {
            dustPFX.gameObject.SetActive(false);
        }

        isFinished = true;

        if (ObstacleManager.instance != null)
        {
            ObstacleManager.instance.DestroyNearbyObstacles(transform.position);
        }

        finalPlacing = GameLogic.instance.GetFinalPlacing(isAI);

        // Boss stars are settled before the HUD decides which panel to show.
        if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
        {
            CheckForBossWin();
        }

        if (!isAI)
        {
            // In boss races the player sees the results panel only on success: any star on
            // perfect-shift levels, first place otherwise. Other modes always show it.
            if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
            {
                if (Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts)
                {
                    if (starsEarned > 0)
                    {
                        HUDController.instance.ShowEOR(true, finalPlacing, currentTime, 4f, ranOutOfTime, starsEarned > 0);
                    }
                    else
                    {
                        HUDController.instance.ShowFailedGamePanel(true);
                    }
                }
                else
                {
                    if (finalPlacing == 1)
                    {
                        HUDController.instance.ShowEOR(true, finalPlacing, currentTime, 4f, ranOutOfTime, starsEarned == 3);
                    }
                    else
                    {
                        HUDController.instance.ShowFailedGamePanel(true);
                    }
                }
            }
            else
            {
                HUDController.instance.ShowEOR(true, finalPlacing, currentTime, 4f, ranOutOfTime, starsEarned == 3);
            }
        }

        EventManager.Instance.PostEvent("EOR_Finish_" + finalPlacing);

        if (magnet)
        {
            Destroy(magnet);
        }

        if (isAI)
        {
            if (finalPlacing == 1)
            {
                carAnimator.SetTrigger("EndRace_Win");
            }
            else
            {
                carAnimator.SetTrigger("EndRace_Lose");
            }
        }
        else
        {
            if (!isAI)
            {
                // Three stars report a completed objective, and boss races report a win or loss by
                // placing. Every other case reports running out of time.
                LevelEndReason endReason = LevelEndReason.OutOfTime;

                if (starsEarned == 3)
                {
                    endReason = LevelEndReason.CompletedObjective;
                }
                else if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
                {
                    endReason = finalPlacing == 1 ? LevelEndReason.WonBossRace : LevelEndReason.LostBossRace;
                }

                GameLogic.instance.OnGameFinished(endReason);
                StartCoroutine(ShowEndCam());

                if (starsEarned > 0)
                {
                    playVO("DX/Race/WinRace");
                    carAnimator.SetTrigger("EndRace_Win");
                    EventManager.Instance.PostEvent("SFX/Engine/Stop", currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("SFX/Engine/Lightning", EventAction.StopSound, currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("SFX/DriftEnd", gameObject);
                    AudioManager.Instance.EORSnapshot();
                    Debug.Log("Getting finishedLevel_" + Global.CurrentLevelInfo.levelIndex + " " + PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex));
                    // The best star count per level is read from PlayerPrefs, with -1 meaning
                    // never finished, and only the improvement is added to the inventory. A level
                    // held at 1 star and replayed for 3 adds 2; a first finish with 2 stars adds
                    // 2.
                    int currentStars = PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, -1);
                    Global.lastLevelPlayed = Global.CurrentLevelInfo.levelIndex;

                    if (currentStars < starsEarned)
                    {
                        if (currentStars == -1)
                        {
                            Inventory.AddStars(starsEarned);
                        }
                        else
                        {
                            Inventory.AddStars(starsEarned - currentStars);
                        }

                        // Earning new stars on level 1 moves the playedTutorial value from 2 to 3.
                        if (Global.CurrentLevelInfo.levelIndex == 1 && PlayerPrefs.GetInt("playedTutorial", 0) == 2)
                        {
                            PlayerPrefs.SetInt("playedTutorial", 3);
                        }
                    }

                    // One and two stars share a music event; three stars append the star count to
                    // the event name.
                    if (starsEarned == 1 || starsEarned == 2)
                    {
                        AudioManager.Instance.NewMusicEvent = "MX/Race/RaceEnd/" + Global.CurrentLevelInfo.enviromentName;
                        AudioManager.Instance.PlayMusic();
                    }
                    else
                    {
                        if (starsEarned == 3)
                        {
                            AudioManager.Instance.NewMusicEvent = "MX/Race/RaceEnd/" + Global.CurrentLevelInfo.enviromentName + starsEarned;
                            AudioManager.Instance.PlayMusic();
                        }
                    }
                }
                else
                {
                    playVO("DX/Race/LoseRace");
                    carAnimator.SetTrigger("EndRace_Lose");
                    EventManager.Instance.PostEvent("SFX/Engine/Stop", currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("SFX/Engine/Lightning", EventAction.StopSound, currentPlayer.gameObject);
                    EventManager.Instance.PostEvent("SFX/DriftEnd", gameObject);
                    AudioManager.Instance.NewMusicEvent = "MX/Race/RaceEnd/" + Global.CurrentLevelInfo.enviromentName + "/Lose";
                    AudioManager.Instance.PlayMusic();
                    AudioManager.Instance.EORSnapshot();
                }

                // The lugnut payout depends on the final star count, and zero stars pays nothing.
                // The inventory is saved afterwards.
                switch (starsEarned)
                {
                    case 1:
                        Inventory.AddLugnuts(Global.CurrentLevelInfo.reward1star, "star_reward", true);
                        break;

                    case 2:
                        Inventory.AddLugnuts(Global.CurrentLevelInfo.reward2star, "star_reward", true);
                        break;

                    case 3:
                        Inventory.AddLugnuts(Global.CurrentLevelInfo.reward3star, "star_reward", true);
                        break;
                }

                Inventory.SaveInventory();
            }
        }
    }

    private void UpdateCarPosition()
    {
        // Nothing moves until both waypoints are set.
        if (previousNode == null || nextNode == null)
        {
            return;
        }

        if (carRenderer.isVisible)
        {
            importantFrame = true;
        }

        // The current segment gives the next target point from oldPoint. A lerp value above 1
        // means the end was passed, so the remainder carries over, the waypoints advance and the
        // new segment is asked again; for example, 1.2 becomes 0.2. With no forward node the car
        // stays on the current segment.
        SplinePosition newPosition = previousNode.NextSplinePos(oldPoint, currentLerpPos, minMoveThreshold);

        if (currentLerpPos > 1f && nextNode.nodeForward != null)
        {
            currentLerpPos--;

            SetNextWaypoint(nextNode.nodeForward);
            newPosition = previousNode.NextSplinePos(oldPoint, currentLerpPos, minMoveThreshold);
        }

        currentLerpPos = newPosition.lerpValue;
        // The step is speed times frame time times Global.globalSpeedMultiplier, and MoveTowards
        // never overshoots the target. At 80 units per second, 0.02 s and multiplier 1 the car
        // moves 1.6 units, and the same step is added to currentDist.
        float movementDist = currentSpeed * Time.deltaTime * Global.globalSpeedMultiplier;
        Vector3 newPos = Vector3.MoveTowards(oldPoint, newPosition.position, movementDist);
        if (trackDistance)
        {
            currentDist += movementDist;
        }

        groundPos = newPos;
        trans.position = newPos;
        // Ground clamping and jump physics run only for visible cars, and not while the next node
        // is a mid-air node.
        if (groundClamp && carRenderer.isVisible && !nextNode.midAirNode)
        {
            upAxis = AverageGroundVector();
            trans.up = upAxis;

            if (isJumping == false)
            {
                trans.position = groundPos;
            }
            else
            {
                // On the ramp, the first frame the road is lower than in the last frame launches
                // the car. Boosting cars take the ramp's initialJumpVelocity and others take 0.2
                // times normalizedSpeed, and jumpY starts at last frame's road height. Until then
                // the car follows the ground and jumpY tracks the spline height.
                if (fallVelocity == 0f)
                {
                    if (groundPos.y < oldRoadHeight)
                    {
                        if (fancyShadowTrans)
                        {
                            fancyShadowTrans.gameObject.SetActive(false);
                        }

                        if (IsBoosting())
                        {
                            fallVelocity = initialJumpVelocity;
                        }
                        else
                        {
                            fallVelocity = normalizedSpeed * 0.2f;
                        }

                        if (isAI == false)
                        {
                            HUDController.instance.ShowJumpIndicator(false);
                        }

                        if (IsBoosting() && !isAI)
                        {
                            chaseCam.TriggerJump();
                        }

                        initialJumpVelocity = 0f;
                        jumpY = oldRoadHeight;
                        trans.position = new Vector3(groundPos.x, jumpY, groundPos.z);
                        engineLoad = 0f;
                    }
                    else
                    {
                        trans.position = groundPos;
                        jumpY = nextNode.SplinePositionAtPoint(currentLerpPos).y;
                    }
                }
                else
                {
                    // In the air, gravity lowers fallVelocity by frame time, and jumpY moves by
                    // fallVelocity scaled by timeScale, so a tutorial pause at timeScale 0 freezes
                    // the jump. Dropping below the ground ends the jump, restores skidmarks,
                    // shadow and tap eligibility, and plays the landing effects.
                    if (Time.timeScale > 0)
                    {
                        fallVelocity -= Time.deltaTime * GameLogic.instance.gravity;
                        jumpY += fallVelocity * Time.timeScale;

                        if (jumpY < groundPos.y)
                        {
                            if (isAI == false)
                            {
                                chaseCam.Shake(2);
                            }

                            isJumping = false;
                            EmitSkidmarks(true);
                            hasSuccessfullyTapped = false;

                            if (Time.timeScale < 0.1)
                            {
                                HUDController.instance.FTUE_MidAirLeftRight(false);
                                AudioManager.Instance.MasterSnapshot();
                            }

                            if (!isFinished)
                            {
                                carAnimator.SetTrigger("Landing");
                            }

                            ShowLandingFX();

                            if (fancyShadowTrans)
                            {
                                fancyShadowTrans.gameObject.SetActive(true);
                            }

                            jumpY = groundPos.y;
                        }

                        trans.position = new Vector3(groundPos.x, jumpY, groundPos.z);
                    }
                }
            }
        }

        // The car aims at the spline point for the current lerp value, held at jumpY while
        // airborne, using the averaged ground normal as up.
        if (allowRotation && importantFrame)
        {
            Vector3 lookatPos;

            if (isJumping)
            {
                lookatPos = nextNode.SplinePositionAtPoint(currentLerpPos);
                lookatPos.y = jumpY;
            }
            else
            {
                lookatPos = nextNode.SplinePositionAtPoint(currentLerpPos);
            }

            trans.LookAt(lookatPos, upAxis);
        }

        // The rotation is lerped from last frame's by rotLerpValue. At 0.95 the car turns 95% of
        // the way to its new facing each frame.
        if (smoothRotation && currentState != CarState.Idle && carRenderer.isVisible)
        {
            Quaternion smoothedRotation = transform.rotation;
            smoothedRotation = Quaternion.Lerp(oldRotation, smoothedRotation, rotLerpValue);
            trans.rotation = smoothedRotation;
        }

        if (debug)
        {
            Debug.DrawLine(newPos, oldPoint, new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 1f), 5);
        }

        // This frame's state is saved for the next call: oldPoint is where MoveTowards starts, and
        // oldRoadHeight feeds the jump launch test.
        importantFrame = !importantFrame;
        oldRoadHeight = groundPos.y;
        oldPoint = newPos;
        oldRotation = trans.rotation;
    }

    private void GenWheelHeights()
    {
        // One height is kept per extent transform, and all start at zero.
        wheelHeights = new float[extentTransforms.Length];

        for (int i = 0; i < wheelHeights.Length; i++)
        {
            wheelHeights[i] = 0f;
        }
    }

    private Vector3 AverageGroundVector()
    {
        // Player cars cast clampIterations rays, AI cars aiClampIterations and obstacle cars one.
        // A single ray only finds the ground point and moves no wheel.
        int iterations = clampIterations;

        if (isAI)
        {
            iterations = aiClampIterations;
        }

        if (isObstacleCar)
        {
            iterations = 1;
        }

        // The heights are rebuilt whenever the number of extents changes.
        if (wheelHeights == null || wheelHeights.Length != extentTransforms.Length)
        {
            GenWheelHeights();
        }

        Vector3 averageNormal = zeroVector;
        int hits = 0;
        float raycastDistance = 10f;
        Vector3 upVector = trans.up;

        if (isJumping)
        {
            upVector = upAxis;
        }

        for (int i = 0; i < iterations; i++)
        {
            // Each ray starts 10 units above the extent's parent along the current up, or along
            // the blended up while jumping, and reaches 100 units down onto groundLayer.
            Vector3 newRayPos = extentTransforms[i].parent.position + upVector * raycastDistance;

            if (Physics.Raycast(newRayPos, -upVector, out avgGroundHit, 100f, groundLayer))
            {
                if (debug)
                {
                    Debug.DrawLine(newRayPos, avgGroundHit.point, Color.blue);
                }

                averageNormal += avgGroundHit.normal;
                hits++;

                // Ray 0 gives the body's ground point, and later rays set how high wheels[i - 1]
                // sits above its hit. The measured height is the hit distance minus the 10-unit
                // start offset, clamped by minWheelTravel and maxWheelTravel. A lower measurement
                // snaps down at once, a higher one rises by wheelDropSpeed per second up to it,
                // and in the first second of the level it snaps either way.
                if (i == 0)
                {
                    groundPos = avgGroundHit.point;
                }
                else
                {
                    float finalHeight = Mathf.Clamp(avgGroundHit.distance - raycastDistance, minWheelTravel, maxWheelTravel);

                    if (finalHeight < wheelHeights[i])
                    {
                        wheelHeights[i] = finalHeight;
                    }
                    else
                    {
                        wheelHeights[i] += wheelDropSpeed * Time.deltaTime;
                    }

                    if (Time.timeSinceLevelLoad < 1f)
                    {
                        wheelHeights[i] = finalHeight;
                    }

                    if (wheelHeights[i] > finalHeight)
                    {
                        wheelHeights[i] = finalHeight;
                    }

                    wheels[i - 1].SetNewPos(avgGroundHit.point + upVector * wheelHeights[i]);
                }
            }
        }

        int wheelLength = wheels.Length;

        // Wheels spin from currentSpeed only once the race is ready, and empty slots are skipped.
        if (GameLogic.instance.IsReady())
        {
            for (int i = 0; i < wheelLength; i++)
            {
                if (wheels[i] != null)
                {
                    wheels[i].ForceUpdate(currentSpeed);
                }
            }
        }

        // With no hits, the previous normal is kept. While jumping, the mean normal is blended
        // halfway toward world up, which eases the car level in the air.
        if (hits < 1)
        {
            return oldGroundNormal;
        }

        if (isJumping)
        {
            oldGroundNormal = averageNormal / hits;
            oldGroundNormal = Vector3.Lerp(oldGroundNormal, Vector3.up, 0.5f);
            return oldGroundNormal;
        }

        oldGroundNormal = averageNormal / hits;
        return oldGroundNormal;
    }

    public void AddWheel(WheelRotator newWheel)
    {
        // Fills the first free slot of four; a fifth wheel is not stored. Slot order decides which
        // ground ray drives which wheel.
        if (wheels == null)
        {
            wheels = new WheelRotator[4];
        }

        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i] == null)
            {
                wheels[i] = newWheel;
                break;
            }
        }
    }

    private void UpdateEngine()
    {
        if (!isObstacleCar)
        {
            // Race cars accelerate by MaxAccel per second up to MaxSpeed. Above it, for example
            // after a boost ends, they slow at four times that rate but not below zero. Finished
            // cars lose 5% of their speed on each call.
            float currentMaxSpeed = MaxSpeed();

            if (currentSpeed <= currentMaxSpeed && !isFinished)
            {
                currentSpeed = Mathf.Clamp(currentSpeed + MaxAccel() * Time.deltaTime, 0, currentMaxSpeed);
            }
            else
            {
                if (!isFinished)
                {
                    currentSpeed -= MaxAccel() * Time.deltaTime * 4;

                    if (currentSpeed < 0f)
                    {
                        currentSpeed = 0f;
                    }
                }
                else
                {
                    if (isFinished)
                    {
                        currentSpeed = currentSpeed * 0.95f;
                        if (currentSpeed < 0f)
                        {
                            currentSpeed = 0f;
                        }
                    }
                }
            }
        }
        else
        {
            // Obstacle cars refresh their ETA fields and aim for half the player's maxSpeed,
            // gaining 50 units per second below it and losing 10 per second above it. With a
            // player maxSpeed of 100, a car at 30 speeds up toward 50.
            playersDistanceToEndNode = Vector3.Distance(currentPlayer.transform.position, transform.parent.position);
            playerETAAtEndNode = playersDistanceToEndNode / currentPlayer.currentSpeed;
            distanceToEndNode = Vector3.Distance(transform.position, transform.parent.position);
            float idealSpeed = currentPlayer.maxSpeed * 0.5f;

            if (idealSpeed > currentSpeed)
            {
                currentSpeed += 50f * Time.deltaTime;
            }
            else
            {
                currentSpeed -= 10f * Time.deltaTime;
            }
        }

        // normalizedSpeed is measured against the base maxSpeed, so boosts can push it above 1.
        // Contrails, the acceleration curve and the top speed shield all read it.
        normalizedSpeed = currentSpeed / maxSpeed;
    }

    private void SetNextWaypoint(Waypoint newNode)
    {
        // The waypoint pair shifts forward. Race cars mark the node just reached as used, while
        // obstacle cars re-parent to it, which changes the parent that UpdateEngine measures from.
        // Passing a startNode counts a lap.
        previousNode = nextNode;
        nextNode = newNode;

        if (!isObstacleCar)
        {
            previousNode.SetUsed(true);
        }
        else
        {
            trans.parent = previousNode.transform;
        }

        if (previousNode.startNode == true)
        {
            currentLap++;
        }

        totalNodesCompleted += 1;
    }

    // this is the entry point to lane change.
    public void ChangeLane(Waypoint newNode, Direction newDir)
    {
        ChangeLane(newNode, newDir, false);
    }

    public void ChangeLane(Waypoint newNode, Direction newDir, bool useKnockAnim)
    {
        // Split-lane nodes block lane changes, and a change within 0.05 s of the last one is
        // ignored.
        if (newNode.isSplitLane || previousNode.isSplitLane || Time.time < lastLaneChangeTime + 0.05f)
        {
            return;
        }

        if (newDir == Direction.Left)
        {
            if (!isAI && chaseCam && !isJumping)
            {
                chaseCam.ChangeLaneLeft();
            }

            laneState = LaneState.ChangingLeft;
        }
        else
        {
            if (!isAI && chaseCam && !isJumping)
            {
                chaseCam.ChangeLaneRight();
            }

            laneState = LaneState.ChangingRight;
        }

        // The new lane node becomes previousNode while oldPoint stays where the car is, so
        // UpdateCarPosition moves the car across over the next frames at its normal step length.
        // lastLaneChangeTime restarts the laneState cooldown and the dodge window.
        newNode.SetUsed(true);
        previousNode = newNode;
        nextNode = newNode.nodeForward;
        lastLaneChangeTime = Time.time;

        if (newDir == Direction.Left)
        {
            if (laneChangeLeftPFX)
            {
                laneChangeLeftPFX.Clear(true);
                laneChangeLeftPFX.Stop(true);
                laneChangeLeftPFX.Play(true);
            }

            // Animation priority is an open smash window on the ground, then a knock from
            // HitObstacle, then a plain turn.
            if (carAnimator)
            {
                if (CanSmash() && !isJumping)
                {
                    carAnimator.SetTrigger("Smashto_LeftChange");
                }
                else if (useKnockAnim)
                {
                    carAnimator.SetTrigger("KnockedLeft");
                }
                else
                {
                    carAnimator.SetTrigger("TurnLeft");
                }
            }
        }
        else
        {
            if (laneChangeRightPFX)
            {
                laneChangeRightPFX.Clear(true);
                laneChangeRightPFX.Stop(true);
                laneChangeRightPFX.Play(true);
            }

            if (carAnimator)
            {
                if (CanSmash() && !isJumping)
                {
                    carAnimator.SetTrigger("Smashto_RightChange");
                }
                else if (useKnockAnim)
                {
                    carAnimator.SetTrigger("KnockedRight");
                }
                else
                {
                    carAnimator.SetTrigger("TurnRight");
                }
            }
        }
    }


    private void OnCollisionEnter(Collision collision)
    {
        // Collisions are ignored in the garage and before the race is ready. Only colliders tagged
        // Vehicle are handled.
        if (MenuLogic.instance != null)
        {
            return;
        }

        if (GameLogic.instance.IsReady())
        {
            if (collision.collider.tag == "Vehicle")
            {
                Car vehicleHit = collision.collider.gameObject.GetComponent<Car>();

                // For the player, a side hit chooses its effect side from lane adjacency or from
                // the direction of an ongoing lane change.
                if (!isAI)
                {
                    isDodgingCar = false;

                    if (vehicleHit.previousNode != null)
                    {
                        playVO("DX/Race/Negative");

                        if (vehicleHit.previousNode.nodeLeft == previousNode || laneState == LaneState.ChangingRight)
                        {
                            collisionPFXLeft.SetActive(false);
                            collisionPFXLeft.SetActive(true);
                            AudioManager.Instance.PlaySfx("SFX/Race/ObstacleHit_CarSide");
                        }
                        else if (vehicleHit.previousNode.nodeRight == previousNode || laneState == LaneState.ChangingLeft)
                        {
                            collisionPFXRight.SetActive(false);
                            collisionPFXRight.SetActive(true);
                            AudioManager.Instance.PlaySfx("SFX/Race/ObstacleHit_CarSide");
                        }
                    }
                }

                // A car hit in the middle of a lane change is pushed back the other way with
                // carCollisionSpeedPenalty, and the other car plays a knock animation.
                if (laneState == LaneState.ChangingLeft)
                {
                    if (previousNode.nodeRight != null)
                    {
                        ChangeLane(previousNode.nodeRight, Direction.Right);
                        ChangeVehicleSpeed(GameLogic.instance.carCollisionSpeedPenalty);
                    }

                    vehicleHit.TriggerObstacleCarAnim(0);
                }
                else
                {
                    if (laneState == LaneState.ChangingRight)
                    {
                        if (previousNode.nodeLeft != null)
                        {
                            ChangeLane(previousNode.nodeLeft, Direction.Left);
                            ChangeVehicleSpeed(GameLogic.instance.carCollisionSpeedPenalty);
                        }

                        vehicleHit.TriggerObstacleCarAnim(1);
                    }
                    else
                    {
                        // same lane
                        if (laneState == LaneState.Default)
                        {
                            // In the same lane, only a hit on a car ahead by CurrentProgress, or
                            // on any obstacle car, counts. An invincible car knocks the other
                            // aside, to the left when that car has a left lane. Otherwise this car
                            // spins toward its own free side with a speed multiplier of 1.
                            if (vehicleHit.CurrentProgress() >= CurrentProgress() || vehicleHit.isObstacleCar)
                            {
                                if (invincible)
                                {
                                    if (vehicleHit.previousNode.nodeLeft != null)
                                    {
                                        vehicleHit.HitObstacle(true, GameLogic.instance.batteringRamSpeedDamage, GameLogic.instance.batteringRamDamage, Direction.Left);
                                    }
                                    else
                                    {
                                        vehicleHit.HitObstacle(true, GameLogic.instance.batteringRamSpeedDamage, GameLogic.instance.batteringRamDamage, Direction.Right);
                                    }
                                }
                                else
                                {
                                    if (!isObstacleCar)
                                    {
                                        if (previousNode != null)
                                        {
                                            if (previousNode.nodeLeft != null)
                                            {
                                                HitObstacle(true, 1f, 1, Direction.Left);
                                            }
                                            else
                                            {
                                                HitObstacle(true, 1f, 1, Direction.Right);
                                            }
                                        }

                                        // After that spin an AI car is brought to a stop. The
                                        // player, in scenes with build index above 1, crashes out:
                                        // the crashed car is recorded, the rock-hit animation
                                        // plays and the race ends with a fuel warning.
                                        if (isAI)
                                        {
                                            ChangeVehicleSpeed(0f);
                                        }
                                        else
                                        {
                                            if (SceneManager.GetActiveScene().buildIndex > 1)
                                            {
                                                vehicleHit.TriggerObstacleCarAnim(2);
                                                AudioManager.Instance.PlaySfx("SFX/Race/ObstacleHit_CarBack");
                                                GameLogic.instance.lastCrashedCar = vehicleHit;
                                                GameLogic.instance.lastCrashedObstacle = null;

                                                HitHardRockObstacle();
                                                HUDController.instance.SetFailReason("Hit another vehicle!");
                                                GameLogic.instance.EndWithFuelWarning();
                                            }
                                        }

                                        SetBoost(false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void TriggerObstacleCarAnim(int animID)
    {
        // IDs 0, 1 and 2 play the knocked left, right and rear animations; any other value does
        // nothing.
        switch (animID)
        {
            case 0:
                carAnimator.SetTrigger("KnockedLeft");
                break;

            case 1:
                carAnimator.SetTrigger("KnockedRight");
                break;

            case 2:
                carAnimator.SetTrigger("KnockedRear");
                break;
        }
    }

    public void PopupCurrencyBar()
    {
        CurrencyBar.instance.ShowCurrencyBar(true, false);
    }

    private Waypoint FindBackwardOfsetForAI(float distanceBack, Waypoint currentNode)
    {
        // Walks backward node by node, subtracting each segment length, until the distance is used
        // up or no backward node remains. With 25 units to go and 10-unit segments, the remainder
        // goes 15, 5, then -5, so the node two steps back is returned.
        if (currentNode.nodeBackward == null)
        {
            return currentNode; //end of the line
        }

        Waypoint newNode = currentNode;
        float distBetweenNodes = Vector3.Distance(currentNode.transform.position, currentNode.nodeBackward.transform.position);
        distanceBack -= distBetweenNodes;

        if (distanceBack > 0f)
        {
            newNode = FindBackwardOfsetForAI(distanceBack, currentNode.nodeBackward);
        }

        return newNode;
    }

    public void StartEngineSound()
    {
        // Only AI cars with an engine prefab name set the accel meter RPM to 500, and they set it
        // on the player's object.
        if (isAI && enginePrefabName != string.Empty)
        {
            EventManager.Instance.SetParameter("SFX/Engine/RevMini/AccelMeter", "RPM", 500, currentPlayer.gameObject);
        }
    }

    private void UpdateAudio()
    {
        // The body runs at most once per timeBetweenEngineUpdates seconds.
        if (Time.time > lastEngineUpdate + timeBetweenEngineUpdates)
        {
            lastEngineUpdate = Time.time;
        }
        else
        {
            return;
        }

        // Target RPM maps maxSpeed to 6000, so half speed targets 3000.
        float targetRPM = currentSpeed / maxSpeed * 6000;

        // Engine load builds by frame time while the race is ready and the car is grounded. In the
        // air it falls at twice that rate and the current RPM jumps to 3000. Before the race it
        // idles at 500, or holds 6000 at full load while the rev minigame is revving.
        if (GameLogic.instance.IsReady() && !isJumping)
        {
            engineLoad += Time.deltaTime;
        }
        else
        {
            if (isJumping)
            {
                engineLoad -= Time.deltaTime * 2f;
                engineRPM = 3000;
            }
            else
            {
                if (isDrifting)
                {
                    targetRPM *= 0.8f;
                    targetRPM = targetRPM;
                }
                else
                {
                    if (!GameLogic.instance.IsReady())
                    {
                        targetRPM = 500;
                        engineLoad = 0f;

                        if (RevMiniGame.instance != null)
                        {
                            if (RevMiniGame.instance.isRevving)
                            {
                                engineLoad = 1f;
                                targetRPM = 6000f;
                            }
                        }
                    }
                }
            }
        }

        // Boost overrides the target with 8000. Load is clamped to 0..1, and RPM eases toward the
        // target with SmoothDamp over engineSmoothTime before it is sent to the engine event on
        // the player's object.
        if (isBoosting)
        {
            targetRPM = 8000f;
        }

        if (engineLoad > 1f)
        {
            engineLoad = 1.0f;
        }
        else if (engineLoad < 0f)
        {
            engineLoad = 0.0f;
        }

        engineRPM = Mathf.SmoothDamp(engineRPM, targetRPM, ref rpmVelocity, engineSmoothTime);
        EventManager.Instance.SetParameter("SFX/Engine/Lightning", "RPM", engineRPM, currentPlayer.gameObject);

        if (EventManager.Instance.IsEventActive("SFX/Engine/RevMini/AccelMeter", currentPlayer.gameObject))
        {
            EventManager.Instance.SetParameter("SFX/Engine/RevMini/AccelMeter", "RPM", engineRPM, currentPlayer.gameObject);
        }
    }

    private void playVO(string eventName)
    {
        // Voice lines play on the player's object, whichever car calls this.
        EventManager.Instance.PostEvent(eventName, currentPlayer.gameObject);
    }

    private void CarUIAudio(string eventName)
    {
        EventManager.Instance.PostEvent(eventName, this.gameObject);
    }

    private void ShowDust(bool newState)
    {
        // Shows or hides the dust effect's object.
        dustPFX.gameObject.SetActive(newState);
    }

    private void UpdateDrivingFX()
    {
        if (!isObstacleCar)
        {
            UpdateContrailPfx();
        }
    }

    private void ShowLandingFX()
    {
        if (landingPFX)
        {
            landingPFX.gameObject.SetActive(false);
            landingPFX.gameObject.SetActive(true);
        }
    }

    private void UpdateContrailPfx()
    {
        // Contrail opacity follows contrailAlpha at the current normalized speed, and it is zero
        // before the race is ready. The colour is pushed to every cached contrail system on each
        // call.
        if (GameLogic.instance.IsReady())
        {
            contrailsBaseColour.a = contrailAlpha.Evaluate(normalizedSpeed);
        }
        else
        {
            contrailsBaseColour.a = 0f;
        }

        if (contrailsPFX != null)
        {
            for (int i = 0; i < contrailsPFX.Length; i++)
            {
                contrailsPFX[i].startColor = contrailsBaseColour;
            }
        }
    }

    private void HideContrails()
    {
        contrailPFX.gameObject.SetActive(false);
    }

    private void ShowBoostPFX(bool newState)
    {
        // Turning the boost effect off and on restarts it. The max-boost effect is hidden in both
        // cases.
        boostFXObject.SetActive(false);
        boostFXObject.SetActive(newState);
        maxBoostPFX.gameObject.SetActive(false);
    }

    public void EnableHeadlights(bool newState)
    {
        // The headlight sound plays even when the car has no headlight container.
        if (newState)
        {
            EventManager.Instance.PostEvent("SFX/HeadlightsOn", this.gameObject);
        }
        else
        {
            EventManager.Instance.PostEvent("SFX/HeadlightsOff", this.gameObject);
        }

        if (headlightContainer)
        {
            headlightContainer.SetActive(newState);
        }
    }

    private IEnumerator InvincibleFlicker()
    {
        // Toggles the skinned renderers every 0.1 s while invincible, and the shadow with them
        // until the finish check passes. At the end both are switched back on. SetInvincible(true)
        // starts a new copy on each call.
        bool flickerOn = true;

        while (invincible)
        {
            yield return new WaitForSeconds(0.1f);
            flickerOn = !flickerOn;

            for (int i = 0; i < skinnedRenderers.Length; i++)
            {
                skinnedRenderers[i].enabled = flickerOn;
            }

            if (hasPassedFinishCheck)
            {
                break;
            }

            fancyShadowTrans.gameObject.SetActive(flickerOn);
        }

        for (int i = 0; i < skinnedRenderers.Length; i++)
        {
            skinnedRenderers[i].enabled = true;
        }

        fancyShadowTrans.gameObject.SetActive(true);
    }

    private void UpdateShadow()
    {
        // The shadow faces along the ground normal, rolled to the root bone's forward, and sits
        // under the root bone at the last ground ray's height. In the garage it lies flat, 0.05
        // units higher.
        if (inMenu)
        {
            fancyShadowTrans.forward = Vector3.up;
        }
        else
        {
            fancyShadowTrans.forward = -oldGroundNormal;
        }

        fancyShadowTrans.rotation = Quaternion.LookRotation(fancyShadowTrans.forward, rootBone.forward);
        Vector3 shadowPos = rootBone.position;
        shadowPos.y = avgGroundHit.point.y;

        if (inMenu)
        {
            shadowPos.y += 0.05f;
        }

        fancyShadowTrans.position = shadowPos;
    }

    private void InitFX()
    {
        // Without a boost trail array nothing is cached here. ForceCarRenderers fills
        // skinnedRenderers on its own when it is missing.
        if (boostTrails == null)
        {
            return;
        }

        for (int i = 0; i < boostTrails.Length; i++)
        {
            if (boostTrails[i] != null)
            {
                boostTrails[i].enableEmission = false;
            }
        }

        if (!isObstacleCar)
        {
            contrailsPFX = contrailPFX.GetComponentsInChildren<ParticleSystem>();
        }

        skinnedRenderers = carAnimator.GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    private void ShowTrails(bool newState)
    {
        // Obstacle cars and cars without boost trails skip this.
        if (boostTrails == null || boostTrails.Length == 0 || isObstacleCar)
        {
            return;
        }

        for (int i = 0; i < boostTrails.Length; i++)
        {
            boostTrails[i].enableEmission = newState;
        }
    }

    public bool FinishedIntro()
    {
        return finishedPreraceCam;
    }

    public void TriggerPickupPFX()
    {
        if (pickupPFX == null)
        {
            return;
        }

        pickupPFX.SetActive(false);
        pickupPFX.SetActive(true);
    }

    private void SetDustEmittersActive(float time)
    {
        // Shows the burnout dust for the given number of seconds through the coroutine below.
        StartCoroutine(ShowDustEmittersForDuration(time));
    }

    private IEnumerator ShowDustEmittersForDuration(float delay)
    {
        SetDustEmittersActive(true);
        yield return new WaitForSeconds(delay);
        SetDustEmittersActive(false);
    }

    public void SetDustEmittersActive(bool newState)
    {
        if (burnoutDustPFX == null)
        {
            return;
        }

        // Emitters are cached on first use and set to loop, so emission can be switched on and off
        // instead of being replayed.
        if (dustEmitters == null)
        {
            dustEmitters = burnoutDustPFX.GetComponentsInChildren<ParticleSystem>();

            for (int i = 0; i < dustEmitters.Length; i++)
            {
                dustEmitters[i].loop = true;
            }
        }

        for (int i = 0; i < dustEmitters.Length; i++)
        {
            ParticleSystem.EmissionModule emissonMod = dustEmitters[i].emission;
            emissonMod.enabled = newState;
        }
    }

    public void LoadBatteringRam()
    {
        // The shield bubble is created hidden under the car. SetShield shows it, so a car must
        // have called this before SetShield.
        batteringRamObj = GameObject.Instantiate(Resources.Load("PFX/Bubble_Shield") as GameObject);
        batteringRamObj.transform.parent = transform;
        batteringRamObj.transform.localPosition = Vector3.zero;
        batteringRamObj.transform.localEulerAngles = Vector3.zero;
        batteringRamObj.SetActive(false);
    }

    private void LoadDriftTapPFX()
    {
        // The tap effect is created hidden as a child of the car. Start loads it only for the
        // player.
        driftTapPFX = GameObject.Instantiate(Resources.Load(driftTapResource) as GameObject);
        driftTapPFX.transform.position = transform.position;
        driftTapPFX.transform.parent = this.transform;
        driftTapPFX.SetActive(false);
    }

    private void ShowDriftTapPFX()
    {
        driftTapPFX.SetActive(false);
        driftTapPFX.SetActive(true);
    }

    private void ShowDriftPFX(bool newState)
    {
        // Both side effects are cleared first. The side being drifted shows again only when asked,
        // and for the player only after at least one good tap in the drift.
        if (driftLeftFX)
        {
            driftLeftFX.SetActive(false);
        }

        if (driftRightFX)
        {
            driftRightFX.SetActive(false);
        }

        if (newState == false)
        {
            return;
        }

        if (!isAI && drift_successfulTaps < 1)
        {
            return;
        }

        switch (currentDriftState)
        {
            case DriftState.DriftingLeft:
                if (driftLeftFX) driftLeftFX.SetActive(true);
                break;

            case DriftState.DriftingRight:
                if (driftRightFX) driftRightFX.SetActive(true);
                break;
        }
    }

    private void ForceCarRenderers(bool newState)
    {
        // updateWhenOffscreen keeps skinned mesh bounds updating even when Unity would cull the
        // mesh.
        if (skinnedRenderers == null)
        {
            skinnedRenderers = carAnimator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        }

        for (int i = 0; i < skinnedRenderers.Length; i++)
        {
            skinnedRenderers[i].updateWhenOffscreen = newState;
        }
    }

    private void EmitSkidmarks(bool newState)
    {
        // Skidmarks stop at takeoff and resume on landing.
        if (wheelTrails != null)
        {
            for (int i = 0; i < wheelTrails.Length; i++)
            {
                if (wheelTrails[i] != null)
                {
                    wheelTrails[i].Emit = newState;
                }
            }
        }
    }

    private void LoadCarLevels()
    {
        if (carIndex < 0)
        {
            return;
        }

        // Stats come from LevelsCSV for this carIndex. With useDebugValues the inspector levels
        // are used as set; otherwise the levels are read from PlayerPrefs keys built from the
        // object name.
        CarLevels levels = LevelsCSV.GetCarLevels(carIndex);

        if (useDebugValues)
        {
            maxSpeed = levels.Speed(starLevel, level_speed);
            additionalAccelUpgrade = levels.Accel(starLevel, level_accel);
        }
        else
        {
            starLevel = PlayerPrefs.GetInt(gameObject.name + "_level", 1);
            level_speed = PlayerPrefs.GetInt(gameObject.name + "_level_speed", 0);
            level_accel = PlayerPrefs.GetInt(gameObject.name + "_level_accel", 0);
            level_boost = PlayerPrefs.GetInt(gameObject.name + "_level_boost", 0);

            // The star level weighs six points per level: star level 2 with upgrades 1, 2 and 3
            // gives 12 + 6 = 18.
            scoreRating = (starLevel * 6) + level_speed + level_accel + level_boost;

            maxSpeed = levels.Speed(starLevel, level_speed);
            additionalAccelUpgrade = levels.Accel(starLevel, level_accel);

            // The boost column feeds a different stat per car: the boost drain rate, the boost
            // pickup multiplier or abilityStat. For the first two, abilityStat is that value
            // truncated to a whole number, so 2.7 becomes 2.
            switch (carIdentifier)
            {
                case CarName.Lightning:
                    boostPerSecond = levels.Boost(starLevel, level_boost);
                    abilityStat = (int)boostPerSecond;
                    break;

                case CarName.Storm:
                    boostMultiplier = levels.Boost(starLevel, level_boost);
                    abilityStat = (int)boostMultiplier;
                    break;

                case CarName.Cruz:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;

                case CarName.Mater:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;

                case CarName.DJ:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;

                case CarName.RivertScott:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;

                case CarName.APB:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;

                case CarName.Louise:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;

                case CarName.Ramone:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;

                case CarName.Broadside:
                    abilityStat = levels.Boost(starLevel, level_boost);
                    break;
            }

            // After the stats are read, each level field is shifted up by four per star level, so
            // star level 2 with speed level 1 stores 9.
            level_speed += starLevel * 4;
            level_accel += starLevel * 4;
            level_boost += starLevel * 4;
        }
    }

    private float MaxSpeed()
    {
        // Branch order sets the priority: boss AI first, then boost with drift, then drift, then
        // boost, then boost pad.
        if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace && isAI)
        {
            if (boostPadActive)
            {
                return (maxSpeed + GameLogic.instance.boostPadSpeed) * BossSettings.instance.bossSpeedMultiplier;
            }
            else
            {
                return maxSpeed * BossSettings.instance.bossSpeedMultiplier;
            }
        }

        if (isBoosting && isDrifting)
        {
            if (currentDriftState == DriftState.DrifingSlalom)
            {
                // Boosting in a slalom multiplies base plus boost speed by slalomSpeedMultiplier.
                // Other boosted drifts add boost speed plus driftSpeedIncreasePerTap for each good
                // tap, counting at most maxTickBonuses taps. With maxSpeed 100, boostSpeed 30, a
                // per-tap bonus of 5, a cap of 3 and four taps, this gives 145.
                return (maxSpeed + GameLogic.instance.boostSpeed) * GameLogic.instance.slalomSpeedMultiplier;
            }
            else
            {
                return maxSpeed + GameLogic.instance.boostSpeed + GameLogic.instance.driftSpeedIncreasePerTap * Mathf.Clamp(drift_successfulTaps, 0, GameLogic.instance.maxTickBonuses);
            }
        }
        else if (isDrifting)
        {
            // Drifting AI cars run 10% faster with the 1.1 multiplier. The player instead gets the
            // per-tap bonus.
            if (isAI)
            {
                return maxSpeed * aiDriftSpeedMultiplier;
            }
            else
            {
                return maxSpeed + GameLogic.instance.driftSpeedIncreasePerTap * Mathf.Clamp(drift_successfulTaps, 0, GameLogic.instance.maxTickBonuses);
            }
        }
        else if (isBoosting)
        {
            return maxSpeed + GameLogic.instance.boostSpeed;
        }
        else if (boostPadActive)
        {
            return maxSpeed + GameLogic.instance.boostPadSpeed;
        }
        else
        {
            return maxSpeed;
        }
    }

    public void SetJumping(float upVelocity, float maxUpVelocity)
    {
        // upVelocity is kept for the launch in UpdateCarPosition. maxUpVelocity becomes the
        // ForceSpeed multiplier for a jump boost.
        initialJumpVelocity = upVelocity;
        isJumping = true;
        fallVelocity = 0f;
        jumpSpeedMultiplier = maxUpVelocity;
        jumpsCompleted++;

        if (!isFinished)
        {
            carAnimator.SetTrigger("RampTakeOff");
        }

        EmitSkidmarks(false);

        // The player in level indexes 0 and 1 sees the jump tutorial on at most two jumps, at
        // least 1.5 s apart, with time paused until an up swipe.
        if (!isAI && Global.CurrentLevelInfo.levelIndex <= 1)
        {
            if (jumpFTUEShown < 2 && Time.time > lastJumpFTUETimeTime + 1.5f)
            {
                lastJumpFTUETimeTime = Time.time;
                jumpFTUEShown++;
                HUDController.instance.FTUE_Jump(true);
                Time.timeScale = 0f;
            }
        }
    }

    private float MaxAccel()
    {
        // Acceleration comes from accelCurve at the normalized speed plus the upgrade. Boost adds
        // boostAccel and a boost pad adds boostPadAccel, each with the upgrade added again. A
        // curve value of 10, an upgrade of 2 and boostPadAccel 20 give 34 on a pad.
        float newAccel = accelCurve.Evaluate(normalizedSpeed) + additionalAccelUpgrade;

        if (isBoosting)
        {
            return newAccel + GameLogic.instance.boostAccel + additionalAccelUpgrade;
        }
        else if (boostPadActive)
        {
            return newAccel + boostPadAccel + additionalAccelUpgrade;
        }

        return newAccel;
    }

    public float CurrentSpeed()
    {
        return currentSpeed;
    }

    public float CurrentSpeedNormalised()
    {
        return normalizedSpeed;
    }

    public int GetPlacing()
    {
        return currentPlacing;
    }

    public int CurrentLap()
    {
        return currentLap;
    }

    public float CurrentProgress()
    {
        // Nodes passed plus the fraction of the current segment, so 12 nodes and 0.4 give 12.4.
        // Collisions compare it between cars, and boss races divide it by bossRaceDistance.
        return totalNodesCompleted + currentLerpPos;
    }

    public Waypoint CurrentNode()
    {
        return previousNode;
    }

    public void SetPlacing(int newPlacing)
    {
        currentPlacing = newPlacing;
    }

    public void ChangeVehicleSpeed(float multiplier)
    {
        // A multiplier of 0 stops the car, and UpdateEngine then accelerates it again from rest.
        currentSpeed = currentSpeed * multiplier;
    }

    public bool IsBoosting()
    {
        // True while either a boost or a boost pad is active.
        if (boostPadActive || isBoosting)
        {
            return true;
        }

        return isBoosting;
    }

    public bool IsMaxBoosting()
    {
        return maxBoosting;
    }

    public void AddBoostPickupCount()
    {
        boostsPickedUp++;
        UpdateObjectiveDisplay();
    }

    public void SetBoost(bool newState)
    {
        // Turning boost on with an empty store plays the failure sound and changes nothing.
        if (newState && currentBoost < Mathf.Epsilon)
        {
            EventManager.Instance.PostEvent("SFX/BoostFailed", this.gameObject);
            return;
        }

        // Activating again while already boosting never restarts the boost. It only lowers
        // endBoostAmount by one, and only while that value is above zero and below the store.
        if (isBoosting && newState)
        {
            if (endBoostAmount > 0)
            {
                if (currentBoost > endBoostAmount)
                {
                    endBoostAmount -= 1;
                }
            }

            return;
        }

        // Activation counts a used boost and sets the stop point at an empty store. The max-boost
        // effect shows when at least 4 units are stored, and the normal boost effect otherwise.
        if (newState)
        {
            isBoosting = true;
            lastBoostTime = Time.time;
            usedBoosts++;

            EventManager.Instance.PostEvent("SFX/Race/BoostStart", currentPlayer.gameObject);
            EventManager.Instance.PostEvent("SFX/Race/BoostLoop", currentPlayer.gameObject);

            endBoostAmount = 0f;

            if (boostFXObject)
            {
                if (currentBoost >= 4f)
                {
                    maxBoostPFX.gameObject.SetActive(false);
                    maxBoostPFX.gameObject.SetActive(true);
                }
                else
                {
                    ShowBoostPFX(true);
                }
            }
        }
        else
        {
            isBoosting = false;
            maxBoosting = false;

            if (currentPlayer != null)
            {
                EventManager.Instance.PostEvent("SFX/Race/BoostEnd", currentPlayer.gameObject);
                EventManager.Instance.PostEvent("SFX/Race/BoostLoop", EventAction.StopSound, this.gameObject);
            }

            ShowBoostPFX(false);
            maxBoostPFX.gameObject.SetActive(false);
        }

        // Trails and the body's emissive strength follow the final boost state: 1.5 while
        // boosting, 0.25 otherwise.
        ShowTrails(isBoosting);

        if (carMat != null)
        {
            if (isBoosting)
            {
                carMat.SetFloat("_EmmisiveStrength", 1.5f);
            }
            else
            {
                carMat.SetFloat("_EmmisiveStrength", 0.25f);
            }
        }
    }

    public void AddBoostPadTime(float boostTime)
    {
        // An expired pad starts fresh from now, and a running one is extended. At time 10 with a 2
        // s reward, an end time of 11 becomes 13, while an end time of 9 becomes 12.
        if (boostPadEndTime < Time.time)
        {
            boostPadEndTime = Time.time + boostTime;
        }
        else
        {
            boostPadEndTime += boostTime;
        }

        SetBoostPadActive(true);
    }

    public void AddBoostUIFX()
    {
        HUDController.instance.CollectBoost();
    }

    public void AddBoost(float newBoost)
    {
        if (isFinished)
        {
            return;
        }

        // The amount is scaled by boostMultiplier before it is added. A negative store is reset to
        // zero first, and any overflow past maxBoosts is cut off and counted in boostCount. With
        // maxBoosts 4, a store of 3.5 and 1 unit at multiplier 1, the store becomes 4 and
        // boostCount rises. Finished cars gain nothing.
        newBoost *= boostMultiplier;

        if (carIdentifier == CarName.Storm)
        {
            HUDController.instance.PopupAbility();
        }

        if (currentBoost < 0)
        {
            currentBoost = 0f;
        }

        currentBoost += newBoost;

        if (currentBoost > GameLogic.instance.maxBoosts)
        {
            currentBoost = GameLogic.instance.maxBoosts;
            boostCount++;
        }
    }

    private void SetBoostPadActive(bool newState)
    {
        // The end sound plays on each call that turns the pad off, and the boost effect follows
        // the new state.
        boostPadActive = newState;

        if (newState == false)
        {
            EventManager.Instance.PostEvent("SFX/BoostpadEnd", gameObject);
        }

        ShowBoostPFX(newState);
    }

    public void HitObstacle(bool forceSpin, float speedMultiplier, int newDamage, Direction newDir)
    {
        // Finished cars ignore hits, and jumping cars ignore hits that push them sideways.
        if (isFinished)
        {
            return;
        }

        if (isJumping == true && newDir != Direction.Default)
        {
            return;
        }

        if (isDrifting)
        {
            SetDrifting(DriftState.None);
        }

        if (chaseCam)
        {
            chaseCam.ShakeCam();
        }

        // Invincible and obstacle cars keep their speed. Other cars have it multiplied by
        // speedMultiplier, so 0.5 halves it.
        if (!invincible && !isObstacleCar)
        {
            currentSpeed *= speedMultiplier;
            HUDController.instance.FlashTimerText();
        }

        // The knock moves the car one lane toward newDir when that lane exists, using the knock
        // animation.
        if (newDir == Direction.Right && previousNode.nodeRight != null)
        {
            ChangeLane(previousNode.nodeRight, Direction.Right, true);
        }
        else
        {
            if (newDir == Direction.Left && previousNode.nodeLeft != null)
            {
                ChangeLane(previousNode.nodeLeft, Direction.Left, true);
            }
        }

        if (forceSpin && !invincible)
        {
            carAnimator.SetTrigger("SpinOut");
        }

        engineLoad = 0f;

        // Holding the top speed shield turns a hit into invincibility for
        // invincibilityTimeAfterShieldHit seconds; the shield itself is not removed here.
        if (HasShield())
        {
            AddInvincibility(GameLogic.instance.invincibilityTimeAfterShieldHit);
        }
    }

    public void HitHardRockObstacle()
    {
        // The LoseWin float passes the current star count into the crash animation.
        if (!isFinished)
        {
            carAnimator.SetFloat("LoseWin", starsEarned);
            carAnimator.SetTrigger("HitRock");
        }

        ShowBoostPFX(false);
        ShowTrails(false);
    }

    public void ResetDriftCount()
    {
        drift_successfulTaps = 0;
    }

    public void RegisterDriftZone(DriftZone newZone)
    {
        // Entering a zone makes it the current zone. With no pending miss, the tap flag is cleared
        // so this zone can pay out; after a miss, the zone is marked failed at once.
        currentDriftZone = newZone;

        if (failedDrift == false)
        {
            hasSuccessfullyTapped = false;
        }
        else
        {
            newZone.ZoneTapped(false);
        }

        // In level indexes 0 to 2 the player gets the drift tutorial. Time stops fully when more
        // than 2 s have passed since the last zone and no tap missed; otherwise it slows to 0.1.
        // Each showing is logged to analytics as funnel step 22 plus the count and timing step 20
        // plus the count.
        if (!isAI && Global.CurrentLevelInfo.levelIndex <= 2 && hasPassedFinishCheck == false)
        {
            if (Time.time - timeSinceLastDriftRegistration > 2 && failedDrift == false)
            {
                Time.timeScale = 0f;
            }
            else
            {
                Time.timeScale = 0.1f;
            }

            timeSinceLastDriftRegistration = Time.time;

            HUDController.instance.ShowDriftFTUE(true);
            driftFTUECount++;

            if (SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 22 + driftFTUECount, "drift_indicator_" + driftFTUECount.ToString()));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 20 + driftFTUECount, "drift_indicator_" + driftFTUECount.ToString()));
            }
        }
    }

    public void RemoveDriftZone(DriftZone oldZone)
    {
        // Leaving a zone without a good tap marks it missed for the player, unless a miss already
        // marked it. The pending miss is then cleared, the zone is dropped if it is current, and
        // any drift tutorial is closed with time resumed.
        if (!hasSuccessfullyTapped && !isAI && !failedDrift)
        {
            oldZone.ZoneTapped(false);
        }

        failedDrift = false;

        if (oldZone == currentDriftZone)
        {
            currentDriftZone = null;
        }

        if (HUDController.instance.IsDriftFTUEActive() && !isAI)
        {
            HUDController.instance.ShowDriftFTUE(false);
            Time.timeScale = 1f;
        }
    }

    public void FinishDrift(int totalDriftZones, float invincibleTime, float boostTime)
    {
        // Tapping every zone gives the player perfectDriftBoostReward of boost pad time. On an
        // imperfect drift, CarName.Mater has an abilityStat percent chance of the same reward; an
        // abilityStat of 25 gives one chance in four.
        SetDrifting(DriftState.None);
        driftZonesCompleted++;

        if (drift_successfulTaps >= totalDriftZones && !isAI)
        {
            HUDController.instance.ShowJumpQuality(false);
            AddBoostPadTime(GameLogic.instance.perfectDriftBoostReward);
            maxBoostPFX.gameObject.SetActive(false);
            maxBoostPFX.gameObject.SetActive(true);
        }
        else if (drift_successfulTaps < totalDriftZones && carIdentifier == CarName.Mater && UnityEngine.Random.Range(0f, 100f) < abilityStat)
        {
            HUDController.instance.ShowJumpQuality(false);
            AddBoostPadTime(GameLogic.instance.perfectDriftBoostReward);
            maxBoostPFX.gameObject.SetActive(false);
            maxBoostPFX.gameObject.SetActive(true);
            HUDController.instance.PopupAbility();
        }
    }

    public void SetDrifting(DriftState newState)
    {
        // Ending a drift that is not running does nothing.
        if (newState == DriftState.None && currentDriftState == DriftState.None)
        {
            return;
        }

        if (newState != DriftState.None)
        {
            // Starting a drift, or switching sides, plays a side-to-side transition when the car
            // is already drifting the other way. Animations are skipped after the finish check.
            if (newState == DriftState.DriftingLeft)
            {
                if (hasPassedFinishCheck == false)
                {
                    if (currentDriftState == DriftState.DriftingRight)
                    {
                        carAnimator.SetTrigger("Drift_Right2Left");
                    }
                    else
                    {
                        carAnimator.SetTrigger("DriftLeft");
                    }
                }

                currentDriftState = DriftState.DriftingLeft;
                isDrifting = true;
            }
            else if (newState == DriftState.DriftingRight)
            {
                if (hasPassedFinishCheck == false)
                {
                    if (currentDriftState == DriftState.DriftingLeft)
                    {
                        carAnimator.SetTrigger("Drift_Left2Right");
                    }
                    else
                    {
                        carAnimator.SetTrigger("DriftRight");
                    }
                }

                currentDriftState = DriftState.DriftingRight;
                isDrifting = true;
            }

            if (isDrifting)
            {
                EventManager.Instance.PostEvent("SFX/DriftStart", gameObject);
            }

            ShowDriftPFX(true);
        }
        else
        {
            // Ending a drift plays the exit animation for the side being left.
            if (isDrifting)
            {
                EventManager.Instance.PostEvent("SFX/DriftEnd", gameObject);

                if (currentDriftState == DriftState.DriftingRight)
                {
                    carAnimator.SetTrigger("ExitDriftRight");
                }
                else if (currentDriftState == DriftState.DriftingLeft)
                {
                    carAnimator.SetTrigger("ExitDriftLeft");
                }
                else
                {
                    carAnimator.SetTrigger("DriveDefault");
                }
            }

            isDrifting = false;
            ShowDriftPFX(false);
            currentDriftState = DriftState.None;
        }
    }

    public DriftState CurrentDriftState()
    {
        return currentDriftState;
    }

    public void ForceRespawnAhead()
    {
        repsawnAhead = true;
    }

    public void ContinueWithFuel()
    {
        // Resumes a finished race after a crash. The car drives again from standstill with 3 s of
        // invincibility and 3 s of boost pad, the chase camera is restored and the end camera
        // removed. hasPassedFinishCheck is cleared so CheckForFinish can end the race again.
        carAnimator.Play("DriveDefault");
        AddInvincibility(3f);
        AddBoostPadTime(3f);
        currentSpeed = 0f;
        isFinished = false;

        if (chaseCam)
        {
            chaseCam.gameObject.SetActive(true);
            chaseCam.SetDefault();
        }

        hasPassedFinishCheck = false;

        if (endCam)
        {
            Destroy(endCam);
        }

        // After ForceRespawnAhead, the car moves to the node it was heading to and continues along
        // the segment after it, with its jump state cleared.
        if (repsawnAhead)
        {
            Debug.Log("Respawning after a jump");
            repsawnAhead = false;
            isJumping = false;
            SetNextWaypoint(nextNode.nodeForward);
            currentLerpPos = 0f;
            trans.position = previousNode.transform.position;
            groundPos = previousNode.transform.position;
            oldPoint = previousNode.transform.position;
        }
    }

    public bool IsFinished()
    {
        return isFinished;
    }

    public bool IsJumping()
    {
        return isJumping;
    }

    public int StarsEarned()
    {
        return starsEarned;
    }

    public bool IsInvincible()
    {
        return invincible;
    }

    public void ForceSpeed(float multiplier)
    {
        // The multiplier applies to the current MaxSpeed, so it includes any active boost or drift
        // bonus.
        currentSpeed = MaxSpeed() * multiplier;
    }

    public void SetInvincible(bool newState)
    {
        // Turning invincibility off here does not touch endInvincibleTime; the flicker loop stops
        // on its next check.
        invincible = newState;

        if (newState)
        {
            StartCoroutine(InvincibleFlicker());
        }
    }

    public int BossFTUECount()
    {
        return bossFTUECount;
    }

    public void IncrementBossFTUECount()
    {
        // The count is saved to PlayerPrefs on every increment.
        bossFTUECount++;
        PlayerPrefs.SetInt("bossFTUECount", bossFTUECount);
    }

    public int LugnutsCollected()
    {
        return lugnutsCollected;
    }

    public void SmashCrate()
    {
        cratesSmashed++;
        UpdateObjectiveDisplay();
    }

    public void AddLuggnuts(int newNuts, string methodOfEarning)
    {
        // The inventory receives newNuts as given; only the objective counter doubles under
        // pickupMultiplier. Amounts under 10 also trigger the HUD's silver lugnut effect, and
        // CarName.RivertScott gains abilityStat boost per pickup.
        PopupCurrencyBar();
        Inventory.AddLugnuts(newNuts, methodOfEarning, false);
        if (newNuts < 10)
        {
            HUDController.instance.CollectSilverLugnut();
        }
        if (pickupMultiplier)
        {
            lugnutsCollected += newNuts * 2;
        }
        else
        {
            lugnutsCollected += newNuts;
        }

        UpdateObjectiveDisplay();

        if (carIdentifier == CarName.RivertScott && abilityStat > 0)
        {
            AddBoost(abilityStat);
            HUDController.instance.PopupAbility();
        }
    }

    public void AddDodgedCar(Transform dodgedCollider)
    {
        // A dodge counts only within 0.1 s after a lane change, and OnPassedObstacleCar confirms
        // it later. CarName.APB adds abilityStat seconds when the dodge is registered, while race
        // time remains.
        if (Time.time < lastLaneChangeTime + 0.1f)
        {
            if (carIdentifier == CarName.APB && raceTime > 0)
            {
                raceTime += abilityStat;
                HUDController.instance.PopupAbility();
            }

            isDodgingCar = true;
        }
    }

    public bool ButtonTriggerBoost()
    {
        // The boost button is refused on a boost pad, in the air and for obstacle cars. Otherwise
        // it resets boostCount and returns true, even if SetBoost then finds the store empty.
        if (!boostPadActive && !isJumping && !isObstacleCar)
        {
            boostCount = 0;
            SetBoost(true);
            return true;
        }

        return false;
    }

    public void AddDodgedObstacle()
    {
        // Every near miss adds boostRewardForNearMiss boost. The HUD counter and popup show only
        // on the dodge-obstacles objective.
        obstaclesDodged++;
        nearMissPFX.SetActive(false);
        nearMissPFX.SetActive(true);

        if (Global.CurrentLevelInfo.mileStone == MileStone.DodgeObstacles)
        {
            UpdateObjectiveDisplay();
            HUDController.instance.ShowNearMiss();
        }

        AddBoost(GameLogic.instance.boostRewardForNearMiss);
    }

    public void OnPassedObstacleCar()
    {
        // Counts the dodge registered by AddDodgedCar once the obstacle car has been passed. The
        // near-miss popup shows in every mode.
        if (isDodgingCar)
        {
            isDodgingCar = false;
            dodgedCars++;

            if (Global.CurrentLevelInfo.mileStone == MileStone.DodgeCars)
            {
                UpdateObjectiveDisplay();
                nearMissPFX.SetActive(false);
                nearMissPFX.SetActive(true);
            }

            HUDController.instance.ShowNearMiss();
        }
    }

    public void AddRaceTime(float timeToAdd)
    {
        // Time added after the clock has run out restarts it from the added amount. At -0.3 s,
        // adding 5 gives 5, not 4.7.
        if (raceTime < 0)
        {
            raceTime = timeToAdd;
            return;
        }

        raceTime += timeToAdd;
    }

    public float GetRaceTime()
    {
        return raceTime;
    }

    public bool HasMagnet()
    {
        return hasMagnet;
    }

    private void UpdateObjectiveDisplay()
    {
        // Runs only for the player, and the display is frozen once the objective is complete. The
        // counter sent matches the level's MileStone, with distance truncated to whole units.
        if (isAI || hasFinishedObjective)
        {
            return;
        }

        if (Global.CurrentLevelInfo.mileStone == MileStone.CollectLugnuts)
        {
            HUDController.instance.UpdateObjective(lugnutsCollected);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.CompleteDrifts)
        {
            HUDController.instance.UpdateObjective(driftZonesTapped);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.DodgeCars)
        {
            HUDController.instance.UpdateObjective(dodgedCars);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.JumpRamps)
        {
            HUDController.instance.UpdateObjective(jumpBoostsCompleted);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.Boosts)
        {
            HUDController.instance.UpdateObjective(usedBoosts);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.CollectBoosts)
        {
            HUDController.instance.UpdateObjective(boostsPickedUp);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.DodgeObstacles)
        {
            HUDController.instance.UpdateObjective(obstaclesDodged);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.SmashCrates)
        {
            HUDController.instance.UpdateObjective(cratesSmashed);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts)
        {
            HUDController.instance.UpdateObjective(perfectShifts);
        }
        else if (Global.CurrentLevelInfo.mileStone == MileStone.Default || Global.CurrentLevelInfo.mileStone == MileStone.ReachFinish)
        {
            HUDController.instance.UpdateObjective((int)currentDist);
        }
    }

    private void SetRaceDistance()
    {
        // The target distance is one second short of the race time at top speed, plus two seconds'
        // worth per unit of difficulty. A 60 s race at maxSpeed 100 and difficulty 0.5 gives 5900
        // + 100 = 6000.
        targetDist = (Global.CurrentLevelInfo.finalRaceTime - 1) * maxSpeed;
        targetDist += maxSpeed * (Global.CurrentLevelInfo.difficulty * 2f);
    }

    public bool CanSmash()
    {
        return Time.time < lastSmashSwipeTime + smashTime;
    }

    public void FinishSmash()
    {
        // Backdating the last swipe by smashTime closes the smash window at once.
        lastSmashSwipeTime = Time.time - smashTime;
        carAnimator.SetTrigger("DriveDefault");
    }

    public bool HasShield()
    {
        return hasTopSpeedShield;
    }

    public void AddInvincibility(float duration)
    {
        SetInvincible(true);
        endInvincibleTime = Time.time + duration;
    }

    public void SetShield(bool newState)
    {
        hasTopSpeedShield = newState;
        batteringRamObj.SetActive(newState);
    }

    public void GiveCruzBonus()
    {
        // abilityStat is the percent chance of winning 10 lugnuts, so an abilityStat of 10 wins
        // one time in ten.
        if (UnityEngine.Random.Range(0f, 100f) < abilityStat)
        {
            AddLuggnuts(10, "cruz_ability");
            HUDController.instance.PopupAbility();
        }
    }

    public void ResetRaceProgress()
    {
        // Restarts distance counting from zero and turns tracking back on.
        trackDistance = true;
        currentDist = 0f;
    }

    public void ObstacleCarDodge()
    {
        // Moves to whichever neighbouring lane exists, picking at random when both do. With
        // neither, the car stays in its lane.
        if (previousNode.nodeLeft == null)
        {
            if (previousNode.nodeRight)
            {
                ChangeLane(previousNode.nodeRight, Direction.Right);
            }
        }
        else
        {
            if (previousNode.nodeRight == null)
            {
                if (previousNode.nodeLeft)
                {
                    ChangeLane(previousNode.nodeLeft, Direction.Left);
                }
            }
            else
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    if (previousNode.nodeRight)
                    {
                        ChangeLane(previousNode.nodeRight, Direction.Right);
                    }
                }
                else
                {
                    if (previousNode.nodeLeft)
                    {
                        ChangeLane(previousNode.nodeLeft, Direction.Left);
                    }
                }
            }
        }
    }
}
