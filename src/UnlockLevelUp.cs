/*
 * Singleton screen for the level-up moment of the selected garage car. OpenScreen hides the
 * upgrade and tutorial panels and the bottom area, turns on the particles and closes main
 * navigation 0.1 s later. When levellingUp is true, it also fills in the name, shows the
 * levelled-up text and plays a sound. ContinueButton undoes this: it closes this panel, reopens
 * the garage, upgrades and navigation, notifies CarUpgrades, presses the upgrades button and sends
 * the garage panel through its off transition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnlockLevelUp : MonoBehaviour
{
    public static UnlockLevelUp instance;

    public Text carName;

    public GameObject levelledUpText;
    public GameObject unlockedText;

    public void Awake()
    {
        instance = this;
    }

    public void OpenScreen(bool levellingUp)
    {
        PanelManager.Instance.DisableScreen(PanelID.GarageUpgrades);
        PanelManager.Instance.DisableScreen(PanelID.FTUE);
        MenuLogic.instance.DisableBottomArea();
        GarageScreenContainer.instance.levelUpParticles.SetActive(true);
        // Main navigation is closed from a coroutine after 0.1 s. If this object is disabled
        // before then, the coroutine stops and navigation stays open.
        StartCoroutine(DelayedClosedMainNav());

        // With false, only the panels and particles change; the name and the two texts keep their
        // previous state.
        if (levellingUp)
        {
            LevelUp();
        }
    }

    IEnumerator DelayedClosedMainNav()
    {
        yield return new WaitForSeconds(0.1f);

        PanelManager.Instance.DisableScreen(PanelID.MainNav);
    }

    string GetCarName(string prefabName)
    {
        // Same prefab-to-ID table as UnlockCarMoment. Unmatched names keep the initial ID, which
        // is the one JacksonStorm maps to.
        int locID = 458;

        switch (prefabName)
        {
            case "Character_JacksonStorm": locID = 458; break;
            case "Character_McQueen": locID = 457; break;
            case "Character_Cruz": locID = 459; break;
            case "Character_DJ": locID = 460; break;
            case "Character_Mater": locID = 461; break;
            case "Character_RiverScott": locID = 462; break;
            case "Character_Ramone": locID = 463; break;
            case "Character_Louise": locID = 464; break;
            case "Character_Broadside": locID = 465; break;
            case "Character_APB": locID = 466; break;
        }

        return LocManager.Instance.Get(locID);
    }

    public void LevelUp()
    {
        carName.text = GetCarName(Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName);

        levelledUpText.SetActive(true);
        unlockedText.SetActive(false);

        AudioManager.Instance.PlaySfx("SFX/UI/Garage/CarUpgrade");
    }

    public void ContinueButton()
    {
        PanelManager.Instance.DisableScreen(PanelID.UnlockLvlUp);
        PanelManager.Instance.EnableScreen(PanelID.GarageUpgrades);
        PanelManager.Instance.EnableScreen(PanelID.Garage);
        PanelManager.Instance.EnableScreen(PanelID.MainNav);
        MenuLogic.instance.EnableBottomArea();
        GarageScreenContainer.instance.levelUpParticles.SetActive(false);
        CarUpgrades.instance.OnLevelUpFTUE();
        // Invoke runs the upgrades button's onClick listeners as if the player had pressed it.
        MenuLogic.instance.upgradesButton.onClick.Invoke();
        // The panels array is indexed by the PanelID value cast to int, so its order must match
        // the enum.
        Panel garagePanel = PanelManager.Instance.panels[(int)PanelID.Garage];
        // The garage panel was enabled a few steps above and is now played through its default off
        // transition.
        garagePanel.Transition(garagePanel.defaultOffTransition);
    }
}
