/*
 * Builds the level map. One button per level is instantiated once, parented under this object and
 * given click handlers. Every enable re-numbers and re-initialises the buttons and scrolls to the
 * player's furthest unlocked level. It also drives tutorial steps read from the playedTutorial
 * preference: it darkens all levels but one, places hand prompts and logs funnel and timing events
 * to Swrve. FTUEScrollToBottom animates the map's grandparent from maxY down to
 * bottomFTUEScrollPos, then opens the tutorial screen with the stars prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SagaNodesManager : MonoBehaviour
{
    [Header("Button Settings")]
    public GameObject missionPlaceholderButton;

    [Tooltip("Location of SFX for UI Manager")]
    public string audioOnClick;
    /// <summary>
    /// Local y of the parent, captured on the first enable only.
    /// </summary>
    private float? defaultY;
    /// <summary>
    /// Local y given to the map's grandparent as the top of the map by FTUESetToTop and the scroll
    /// coroutine.
    /// </summary>
    private float maxY = -10700;
    public GameObject moreStarsRequiredPanel;
    public AnimationCurve ftueScrollPosition;
    public float bottomFTUEScrollPos = 12500;

    [SerializeField]
    [Header("Snapping to Highest Level")]
    private ScrollRect scrollRectToSnap;
    [SerializeField]
    private AnimationCurve curveToFollow;

    List<GameObject> missionButtons = new List<GameObject>();
    public static SagaNodesManager instance;
    /// <summary>
    /// Guards the one-time instantiation and listener wiring; it is set only after the first
    /// SetUpMissions call so that call still does the wiring.
    /// </summary>
    private bool hasSpawned = false;
    private bool hasDoneFTUEDarken;
    const float TIME_TO_SCROLL_TO_BOTTOM = 10f;
    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        if (defaultY == null)
        {
            defaultY = transform.parent.localPosition.y;
        }
        if (!hasSpawned)
        {
            ResetSpawn();
        }
        SetUpMissions();
        hasSpawned = true;
        #region FTUE Stuff
        int tutorialStep = PlayerPrefs.GetInt("playedTutorial", 0);
        // Tutorial step 2 hides the play hand and loops the level two hand. It darkens every
        // button except index 1 (labelled 2) with particles, then jumps the map to
        // bottomFTUEScrollPos.
        if (tutorialStep == 2) {
            MenuFTUEContainer.instance.playButtonFTUEHand.SetActive(false);
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            MenuFTUEContainer.instance.levelTwoPlayFTUEHand.SetActive(true);
            MenuFTUEContainer.instance.levelTwoPlayFTUEHandAnimator.SetBool("shouldLoop", true);
            FTUEDarkenAllButOneLevel(1, MenuLogic.instance.ftueUnpressableButtonDarkenAmount, true);
            transform.parent.parent.localPosition = new Vector3(transform.parent.parent.localPosition.x, bottomFTUEScrollPos, transform.parent.parent.localPosition.z);
            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance) {
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 19, "tapped_play"));
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 19, "tapped_play"));
            }
        } else if (tutorialStep == 3 && !hasDoneFTUEDarken) {
            hasDoneFTUEDarken = true;
            FTUEDarkenAllButOneLevel(2, MenuLogic.instance.ftueUnpressableButtonDarkenAmount, false);
        }
        #endregion 
        PositionOnActiveNode();
    }

    /// <summary>
    /// playerPos ends one below the index of the last unlocked button. The first locked button
    /// plays delayed unlock particles on the button before it, but only if that button has no star
    /// gate.
    /// </summary>
    void PositionOnActiveNode()
    {
        int playerPos = 0;
        LevelButton lvlBtn;
        bool hasUnlocked = false;
        for (int i = 0; i < missionButtons.Count; i++)
        {
            lvlBtn = missionButtons[i].GetComponent<LevelButton>();
            if (!lvlBtn.locked) {
                playerPos = i - 1;
            } else if(!hasUnlocked) {
                hasUnlocked = true;
                LevelButton previousLevelButton = missionButtons[i - 1].GetComponent<LevelButton>();
                if (previousLevelButton.starGateType == LevelButton.StarGateType.None)
                {
                    previousLevelButton.PlayUnlockParticlesDelayed();
                }
            }
        }
        // Example: buttons 0 to 4 unlocked gives playerPos 3, so the curve is read at 0.03; index
        // 100 would reach curve time 1. The curve's output is the normalized scroll position.
        float yPos = playerPos * 0.01f;
        yPos = curveToFollow.Evaluate(yPos);
        scrollRectToSnap.verticalNormalizedPosition = yPos;
    }

    /// <summary>
    /// Destroys any leftover buttons and instantiates LevelsCSV.numberOfLevels fresh copies; the
    /// early return limits this to before the first setup.
    /// </summary>
    void ResetSpawn()
    {
        if (hasSpawned)
        {
            return;
        }
        for (int i = 0; i < missionButtons.Count; i++)
        {
            Destroy(missionButtons[i]);
        }
        missionButtons.Clear();
        missionButtons.Capacity = LevelsCSV.numberOfLevels;
        for (int i = 0; i < LevelsCSV.numberOfLevels; i++)
        {
            missionButtons.Add(Instantiate(missionPlaceholderButton));
        }
    }

    void SetUpMissions()
    {
        // Each button's levelID is its list index, and its label shows that index plus one.
        for (int i = missionButtons.Count - 1; i >= 0; i--)
        {
            Button currentSelectedMissionButton = missionButtons[i].GetComponent<Button>();
            LevelButton levelBtn = missionButtons[i].GetComponent<LevelButton>();
            levelBtn.levelID = i;
            // +1 for level zero essentially
            levelBtn.label.text = (i + 1).ToString();
            levelBtn.Init();

            // Listeners are added only on the first setup; doing it every enable would stack
            // duplicate handlers on each button.
            if (!hasSpawned)
            {
                // Each click plays the configured sound first, then runs the level button's own
                // Clicked.
                currentSelectedMissionButton.onClick.AddListener(delegate { MenuLogic.instance.PlaySound(audioOnClick); });
                currentSelectedMissionButton.onClick.AddListener(delegate { levelBtn.Clicked(); });
                RectTransform buttonTransform = currentSelectedMissionButton.GetComponent<RectTransform>();
                // Setting parent keeps the world transform, so scale and local position are reset
                // afterwards to sit at this object's origin.
                buttonTransform.parent = gameObject.transform;
                buttonTransform.localScale = Vector3.one;
                buttonTransform.localPosition = Vector3.zero;
            }
        }
    }

    // Used by release notes
    public void UnlockAllLevels() {
        for (int i = 0; i < missionButtons.Count; i++) {
            missionButtons[i].GetComponent<LevelButton>().UnlockLevel();
        }
    }

    /// <summary>
    /// The button at levelIndex is left as is and may play particles; every other button is
    /// darkened by colourReduction.
    /// </summary>
    public void FTUEDarkenAllButOneLevel(int levelIndex, float colourReduction, bool playParticles) {
        for (int i = 0; i < missionButtons.Count; i++) {
            if (i == levelIndex) {
                if (playParticles) {
                    missionButtons[i].GetComponent<LevelButton>().PlayUnlockParticlesDelayed();
                }
                continue;
            } else {
                LevelButton levelButton = missionButtons[i].GetComponent<LevelButton>();
                levelButton.DarkenForFTUE(colourReduction);
            }
        }
    }

	public void FTUEDisableAllButtons(float colourReduction){
		for (int i = 0; i < missionButtons.Count; i++) {
			LevelButton levelButton = missionButtons[i].GetComponent<LevelButton>();
			levelButton.DarkenForFTUE(colourReduction);
		}
	}

    public void FTUEScrollToBottom() {
        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance) {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 13, "tapped_welcome"));
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 13, "tapped_welcome"));
        }
        if (MenuFTUEContainer.instance.welcomeFTUE.activeSelf) {
            MenuFTUEContainer.instance.welcomeFTUE.SetActive(false);
        }
        FTUEDisableAllButtons(0);
        FTUESetToTop();
        StartCoroutine(FTUEScrollToBottomLerp());
    }

    public void FTUESetToTop()
    {
        transform.parent.parent.localPosition = new Vector3(transform.parent.parent.localPosition.x, maxY, transform.parent.parent.localPosition.z);
    }
    /// <summary>
    /// Over 10 seconds, elapsed/10 runs from 0 to 1 through ftueScrollPosition and lerps y from
    /// maxY to bottomFTUEScrollPos; at 5 seconds the curve is read at 0.5.
    /// </summary>
    IEnumerator FTUEScrollToBottomLerp()
    {
        float topPos = maxY;
        float bottomPos = bottomFTUEScrollPos;
        float elapsed = 0;

        while (elapsed < TIME_TO_SCROLL_TO_BOTTOM)
        {
            float yPos = Mathf.Lerp(topPos, bottomPos, ftueScrollPosition.Evaluate(elapsed / TIME_TO_SCROLL_TO_BOTTOM));
            transform.parent.parent.localPosition = new Vector3(transform.parent.parent.localPosition.x, yPos, transform.parent.parent.localPosition.z);
            yield return null;
            // Time is added after the yield, so the first frame is placed exactly at the top
            // position.
            elapsed += Time.deltaTime;
        }
        // The tutorial screen and the stars prompt open only after the scroll time has fully
        // elapsed.
        PanelManager.Instance.EnableScreen(PanelID.FTUE);
        MenuFTUEContainer.instance.starsFTUE.SetActive(true);
    }
}
