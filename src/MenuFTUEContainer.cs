/*
 * Only holds inspector references for the menu tutorial, grouped by screen, and runs no logic;
 * most hands have their Animator stored beside the GameObject so a caller can both show the hand
 * and drive its animation.
 */
using UnityEngine;

/// <summary>
/// The menu tutorial's hands and prompts, in one place for the scripts that switch them.
/// </summary>
public class MenuFTUEContainer : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until this object has woken, and the last one to wake wins.
    /// </summary>
    public static MenuFTUEContainer instance;

    /// <summary>
    /// The three map prompts have no Animator fields, unlike the hands.
    /// </summary>
    [Header("Map")]
    public GameObject welcomeFTUE;
    public GameObject starsFTUE;
    public GameObject levelFiveUpgradeCarFTUE;
    public GameObject switchToGarageFTUEHand;
    public Animator switchToGarageFTUEHandAnimator;
    public GameObject levelTwoPlayFTUEHand;
    public Animator levelTwoPlayFTUEHandAnimator;

    [Header("Garage")]
    public GameObject upgradesFTUEHand;
    public Animator upgradesFTUEHandAnimator;
    public GameObject playButtonFTUEHand;
    public Animator playButtonFTUEHandAnimator;

    [Header("Upgrades")]
    public GameObject upgradeSpeedFTUEHand;
    public Animator upgradeSpeedFTUEHandAnimator;
    public GameObject closeButtonFTUEHand;
    public Animator closeButtonFTUEAnimator;
    public GameObject levelUpFTUEHand;
    public Animator levelUpFTUEHandAnimator;

    [Header("Pre-race Boosts")]
    public GameObject magnetBoostFTUEHand;
    public Animator magnetBoostFTUEHandAnimator;
    public GameObject multiplierBoostFTUEHand;
    public Animator multiplierBoostFTUEHandAnimator;
    public GameObject startingBoostFTUEHand;
    public Animator startingBoostFTUEHandAnimator;
    public GameObject levelThreePlayFTUEHand;
    public Animator levelThreePlayFTUEHandAnimator;

    void Awake()
    {
        instance = this;
    }
}
