/*
 * Drives the level-details screen shown before a race. Open picks the boss panel or the regular
 * race panel from Global.CurrentLevelInfo.gameMode. It fills that panel with the level's
 * objective, star targets, rewards and saved star progress, read from the PlayerPrefs key
 * "finishedLevel_" plus the level index. ShowCarSelect and OnSwitchToPreRace then hide the saga
 * map, show the garage and put InputHandler into pre-race mode; NextCar and PreviousCar cycle
 * unlocked garage cars, and HideGarage leaves that mode again. Boost controls are offered only
 * outside boss races, and on one tutorial step the pre-race path limits boost choice to a single
 * booster and locks the play, close and back buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionDetails : MonoBehaviour
{
    public static MissionDetails instance;

    [Header("Saga Map Art")]
    public GameObject sagaMap;

    public GameObject racePanel;
    /// <summary>
    /// Indexed 0 to 2 for the one-, two- and three-star targets; the reward arrays and the boss
    /// label arrays below use the same layout.
    /// </summary>
    public Text[] raceTargetLabels;
    public Text[] raceRewardLabels;
    public Text raceHeaderLabel;
    public Text raceObjectiveLabel;
    public Text raceSubObjectiveLabel;

    public GameObject bossPanel;
    public Text[] bossTargetLabels;
    public Text[] bossRewardLabels;
    public Text bossObjectiveLabel;
    public Text bossNameText;

    /// <summary>
    /// Filled in thirds by UpdateRacePanel, one third per star earned.
    /// </summary>
    public Slider progressSlider;
    /// <summary>
    /// One animator per star; UpdateNodes fires "NodeReachedIdle" on as many leading entries as
    /// stars earned.
    /// </summary>
    public Animator[] progressNodes;
    /// <summary>
    /// Boss counterpart of progressNodes, fired with "NodeReached" by UpdateBossPanel.
    /// </summary>
    public Animator[] bossProgressNodes;

    public Button playButton;
    public Button closeButton;
    public Button backButton;

    /// <summary>
    /// The enabled group is shown outside boss races and the disabled group in boss races, so
    /// exactly one of the pair is active after ShowCarSelect or OnSwitchToPreRace.
    /// </summary>
    public GameObject boostsGroup, boostsGroupDisabled;

    public Button enableMagnetBoostButton;
    public Button enableSpeedBoostButton;
    public Button enableMultiplierBoostButton;

    public Button disableMagnetBoostButton;
    public Button disableSpeedBoostButton;
    public Button disableMultiplierBoostButton;

    /// <summary>
    /// Restarted by ResetDials after every car change.
    /// </summary>
    public GameObject[] dials;

    /// <summary>
    /// Shown together or hidden together by SetupChangeCarButtons.
    /// </summary>
    public GameObject[] changeCarButtons;

    public Transform fuelDoober;

    public void Open()
    {
        // The object is activated before the panels are filled, so the coroutine started by
        // UpdateRacePanel runs on an active object; Unity refuses StartCoroutine on an inactive
        // one.
        gameObject.SetActive(true);

        // Exactly one of the two panels ends up active; any mode other than BossRace uses the race
        // panel.
        if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace)
        {
            ShowBossPanel(true);
            ShowRacePanel(false);
            UpdateBossPanel();
        }
        else
        {
            ShowBossPanel(false);
            ShowRacePanel(true);
            UpdateRacePanel();
        }
    }

    public void ShowBossPanel(bool newState)
    {
        bossPanel.SetActive(newState);
    }

    public void ShowRacePanel(bool newState)
    {
        racePanel.SetActive(newState);
    }

    public void ShowSagamap()
    {
        sagaMap.SetActive(true);
    }

    public void NextCar()
    {
        Garage.instance.GarageNextUnlockedCar();
        ResetDials();
    }

    public void PreviousCar()
    {
        Garage.instance.GaragePrevUnlockedCar();
        ResetDials();
    }

    /// <summary>
    /// Reverses ShowCarSelect: pre-race mode is turned off and the garage is hidden.
    /// </summary>
    public void HideGarage()
    {
        // Show "start countdown" InputHandler
        InputHandler.instance.SetPreraceMode(false);
        Garage.instance.ShowGarage(false);
    }

    /// <summary>
    /// Turning each dial off and on again in one call makes Unity run OnDisable and then OnEnable
    /// on its components, restarting them without destroying anything. A dial that was inactive
    /// ends up active.
    /// </summary>
    private void ResetDials()
    {
        for (int i = 0; i < dials.Length; i++)
        {
            dials[i].SetActive(false);
            dials[i].SetActive(true);
        }
    }

    public void ShowCarSelect()
    {
        // Uses the same game-mode test as the next line, so exactly one boost group is visible.
        boostsGroup.SetActive(Global.CurrentLevelInfo.gameMode != GameMode.BossRace);
        boostsGroupDisabled.SetActive(Global.CurrentLevelInfo.gameMode == GameMode.BossRace);
        sagaMap.SetActive(false);

        // The garage is only shown when an instance exists.
        if (Garage.instance != null)
            Garage.instance.ShowGarage(true);

        SetupChangeCarButtons();

        // Disable InputHandler
        InputHandler.instance.SetPreraceMode(true);
    }

    /// <summary>
    /// Makes the same screen change as ShowCarSelect, adds either the forced-booster tutorial step
    /// or a voice line, and ends with the same change-car button setup.
    /// </summary>
    public void OnSwitchToPreRace()
    {
        sagaMap.SetActive(false);
        if (Garage.instance != null)
            Garage.instance.ShowGarage(true);

        // Disable InputHandler
        InputHandler.instance.SetPreraceMode(true);

        boostsGroup.SetActive(Global.CurrentLevelInfo.gameMode != GameMode.BossRace);
        boostsGroupDisabled.SetActive(Global.CurrentLevelInfo.gameMode == GameMode.BossRace);

        //Second time In RaceDetails
        if (Global.CurrentLevelInfo.levelIndex == 2 && PlayerPrefs.GetInt("playedTutorial", 0) == 3)
        {
            //Perform some basic setup tasks
            TextAsset ftueBoostNo = AssetBundleLoader.Instance.LoadTutorialAsset("design", "OtherDesignOTA/FirstBooster", false) as TextAsset;

            // The tutorial asset's text must parse as an integer. 0 leaves only the magnet button
            // enabled, 1 only the multiplier and 2 only the speed boost; any other number
            // restricts nothing.
            int selectedBooster = int.Parse(ftueBoostNo.text);

            // The FTUE screen is enabled before any hand is shown.
            PanelManager.Instance.EnableScreen(PanelID.FTUE);

            // Grants one magnet boost if the player has none, whichever booster the asset selects.
            if (Inventory.MagnetBoostCount() < 1)
                Inventory.AddMagnetBoosts(1, "ftueForce");

            //Prompt the user to equip a booster - and force his decision
            switch (selectedBooster)
            {
                // Each case disables the Button components of the other two boosts so only one can
                // be equipped. It then toggles its pointer hand off and on to restart it before
                // setting it looping.
                case 0:
                    enableMultiplierBoostButton.enabled = false;
                    enableSpeedBoostButton.enabled = false;
                    MenuFTUEContainer.instance.magnetBoostFTUEHand.SetActive(false);
                    MenuFTUEContainer.instance.magnetBoostFTUEHand.SetActive(true);
                    MenuFTUEContainer.instance.magnetBoostFTUEHandAnimator.SetBool("shouldLoop", true);
                    break;

                case 1:
                    enableMagnetBoostButton.enabled = false;
                    enableSpeedBoostButton.enabled = false;
                    MenuFTUEContainer.instance.multiplierBoostFTUEHand.SetActive(false);
                    MenuFTUEContainer.instance.multiplierBoostFTUEHand.SetActive(true);
                    MenuFTUEContainer.instance.multiplierBoostFTUEHandAnimator.SetBool("shouldLoop", true);
                    break;

                case 2:
                    enableMagnetBoostButton.enabled = false;
                    enableMultiplierBoostButton.enabled = false;
                    MenuFTUEContainer.instance.startingBoostFTUEHand.SetActive(false);
                    MenuFTUEContainer.instance.startingBoostFTUEHand.SetActive(true);
                    // Only the starting-boost hand's animator is null-checked.
                    if (MenuFTUEContainer.instance.startingBoostFTUEHandAnimator != null)
                        MenuFTUEContainer.instance.startingBoostFTUEHandAnimator.SetBool("shouldLoop", true);
                    break;

                default:
                    break;
            }

            // With these three non-interactable, the player can neither start, close nor go back
            // from this screen.
            playButton.interactable = false;
            closeButton.interactable = false;
            backButton.interactable = false;

            // Analytics are logged only when the manager instance exists; both events use step 28
            // and the same action name.
            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 28, "view_boost_screen"));
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 28, "view_boost_screen"));
            }
        }
        else
            AudioManager.Instance.PlayVO("DX/CarBoostSelect/ChangeAdd");
        // Runs on both paths, after the tutorial check.
        SetupChangeCarButtons();
    }

    /// <summary>
    /// Counts cars whose slot is non-null and whose carPrefabName Inventory reports as unlocked.
    /// The change buttons appear only when that count exceeds one, since a single car leaves
    /// nothing to switch to. Example: slots [A, null, B] with B locked give 1, so every button is
    /// hidden.
    /// </summary>
    void SetupChangeCarButtons()
    {
        int numberOfUnlockCars = 0;

        for (int i = 0; i < Garage.instance.cars.Length; i++)
        {
            if (Garage.instance.cars[i] != null)
            {
                if (Inventory.IsCharacterLocked(Garage.instance.cars[i].carPrefabName) == false)
                {
                    numberOfUnlockCars += 1;
                }
            }
        }

        for (int i = 0; i < changeCarButtons.Length; i++)
        {
            if (numberOfUnlockCars > 1)
            {
                changeCarButtons[i].SetActive(true);
            }
            else
            {
                changeCarButtons[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows boss-race details: star nodes from saved progress, objective and boss name by
    /// enemyCarID, then targets and rewards. For the PerfectShifts milestone the objective is a
    /// fixed text and the name label is shown. For other milestones the objective is the boss's own
    /// entry and the name label is hidden.
    /// </summary>
    public void UpdateBossPanel()
    {
        // Stars earned on this level, or 0 when the level was never finished.
        int progress = PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, 0);

        // Fires as many nodes as stars earned: a saved value of 2 fires the first two.
        for (int i = 0; i < progress; i++)
        {
            bossProgressNodes[i].SetTrigger("NodeReached");
        }

        if (Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts)
        {
            // Show Info text
            bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 188);
        }

        // Each listed case feeds the same localisation entry to the objective (unless
        // PerfectShifts set it above) and to the name. An enemyCarID outside 0 to 9 changes
        // neither label.
        switch (Global.CurrentLevelInfo.enemyCarID)
        {
            // HARPER
            case 0:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 189);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 189);
                }
                break;
            // LIGHTNING
            case 1:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 190);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 190);
                }
                break;
            // FORK
            case 2:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 191);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 191);
                }
                break;
            // POMPOM
            case 3:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 193);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 193);
                }
                break;
            // SCRAPS
            case 4:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 192);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 192);
                }
                break;
            // SHAKIER
            case 5:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 196);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 196);
                }
                break;
            // SLUGFEST
            case 6:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 195);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 195);
                }
                break;
            // SPIDERJACK
            case 7:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 194);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 194);
                }
                break;
            case 8:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 198);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 198);
                }
                break;
            case 9:
                {
                    if (Global.CurrentLevelInfo.mileStone != MileStone.PerfectShifts)
                        bossObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 197);

                    bossNameText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 197);
                }
                break;
            default:
                {}
                break;
        }

        // The name label is visible only for PerfectShifts; otherwise the objective label already
        // carries the same entry.
        bossNameText.gameObject.SetActive(Global.CurrentLevelInfo.mileStone == MileStone.PerfectShifts);
        bossTargetLabels[0].text = Global.CurrentLevelInfo.target1Star.ToString();
        bossTargetLabels[1].text = Global.CurrentLevelInfo.target2Star.ToString();
        bossTargetLabels[2].text = Global.CurrentLevelInfo.target3Star.ToString();

        bossRewardLabels[0].text = Global.CurrentLevelInfo.reward1star.ToString();
        bossRewardLabels[1].text = Global.CurrentLevelInfo.reward2star.ToString();
        // True when the level awards any gacha item.
        bool hasGachaReward = Global.CurrentLevelInfo.gachaBlueprints > 0 || Global.CurrentLevelInfo.gachaMagnets > 0 || Global.CurrentLevelInfo.gachaLightning > 0 || Global.CurrentLevelInfo.gachaLugnuts > 0;
        // The third-star reward shows a number only when it is non-zero and no gacha item is
        // given; otherwise the fixed, unlocalised two-line text is shown. Example: reward3star 500
        // with gachaMagnets 2 shows "Reward\nBox".
        if (Global.CurrentLevelInfo.reward3star != 0 && !hasGachaReward)
        {
            bossRewardLabels[2].text = Global.CurrentLevelInfo.reward3star.ToString();
        }
        else
            bossRewardLabels[2].text = "Reward\nBox";

        AudioManager.Instance.PlayVO("DX/LevelDetails/BossRace");
    }

    public void UpdateRacePanel()
    {
        // levelIndex is zero-based, so index 0 shows "1".
        raceHeaderLabel.text = (Global.CurrentLevelInfo.levelIndex + 1).ToString();

        int progress = PlayerPrefs.GetInt("finishedLevel_" + Global.CurrentLevelInfo.levelIndex, 0);

        // Each star adds 0.33, so 0 to 3 stars give 0, 0.33, 0.66 and 0.99; three stars stop just
        // short of 1.
        progressSlider.value = (progress * 0.33f);

        // The nodes are updated a frame later by the coroutine, which also plays the matching
        // voice line.
        StartCoroutine(UpdateNodes(progress));

        // Default and ReachFinish share entry 37. A milestone without a case here leaves the
        // previous objective text in place.
        switch (Global.CurrentLevelInfo.mileStone)
        {
            case MileStone.CollectLugnuts:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 35);
                break;
            case MileStone.CompleteDrifts:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 36);
                break;
            case MileStone.Default:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 37);
                break;
            case MileStone.DodgeCars:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 38);
                break;
            case MileStone.JumpRamps:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 39);
                break;
            case MileStone.ReachFinish:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 37);
                break;
            case MileStone.SmashCrates:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 40);
                break;
            case MileStone.Boosts:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 42);
                break;
            case MileStone.CollectBoosts:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 41);
                break;
            case MileStone.DodgeObstacles:
                raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 43);
                break;
        }

        // 1st second levels first level
        if (Global.CurrentLevelInfo.levelIndex == 0)
        {
            // For the first two levels these fixed texts replace whatever the milestone switch
            // set.
            raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 45);
        }
        else if (Global.CurrentLevelInfo.levelIndex == 1)
        {
            raceObjectiveLabel.text = LocManager.Instance.Get(LocManager.Categories.Menu, 46);
        }

        raceTargetLabels[0].text = Global.CurrentLevelInfo.target1Star.ToString();
        raceTargetLabels[1].text = Global.CurrentLevelInfo.target2Star.ToString();
        raceTargetLabels[2].text = Global.CurrentLevelInfo.target3Star.ToString();

        raceRewardLabels[0].text = Global.CurrentLevelInfo.reward1star.ToString();
        raceRewardLabels[1].text = Global.CurrentLevelInfo.reward2star.ToString();
        bool hasGachaReward = Global.CurrentLevelInfo.gachaBlueprints > 0 || Global.CurrentLevelInfo.gachaMagnets > 0 || Global.CurrentLevelInfo.gachaLightning > 0 || Global.CurrentLevelInfo.gachaLugnuts > 0;
        // Same third-reward rule as in UpdateBossPanel.
        if (Global.CurrentLevelInfo.reward3star != 0 && !hasGachaReward)
            raceRewardLabels[2].text = Global.CurrentLevelInfo.reward3star.ToString();
        else
            raceRewardLabels[2].text = "Reward\nBox";
    }

    /// <summary>
    /// Waits one frame, then fires "NodeReachedIdle" on the leading progress nodes. The loop stops
    /// at the end of progressNodes, so a saved value above the node count fires every node and goes
    /// no further.
    /// </summary>
    IEnumerator UpdateNodes(int progress)
    {
        yield return null;

        for (int i = 0; i < progress; i++)
        {
            if (i >= progressNodes.Length)
                break;
            progressNodes[i].SetTrigger("NodeReachedIdle");
        }

        // Logic for playing VO kind of fits here
        if (progress < 3)
            AudioManager.Instance.PlayVO("DX/LevelDetails/ShownEarnings");
        else
            AudioManager.Instance.PlayVO("DX/LevelDetails/AllEarned");
    }
}
