/*
 * Plays the garage reveal for the car named in PlayerPrefs under "carToUnlock". On Start,
 * OpenScreen hides the other menus, selects that car if the garage has it, shows its localized
 * name and the garage, and starts ShowUnlock. After 2.5 seconds ShowUnlock shows the panel and
 * effects, unlocks the character and plays a sound. ContinueButton restores navigation, clears the
 * stored key and spends the car's blueprints.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnlockCarMoment : MonoBehaviour
{
    public static UnlockCarMoment instance;
    public Text carName;
    public GameObject container;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        OpenScreen();
        // The panel is hidden right after OpenScreen and only appears when ShowUnlock re-activates
        // it after the delay.
        container.SetActive(false);
    }

    string GetCarName(string prefabName)
    {
        // Prefab names with no case keep this initial ID, which is the same one JacksonStorm maps
        // to.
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

    public void OpenScreen()
    {
        string newUnlockCar = PlayerPrefs.GetString("carToUnlock");

        PanelManager.Instance.DisableScreen(PanelID.GarageUpgrades);
        PanelManager.Instance.DisableScreen(PanelID.FTUE);
        MenuLogic.instance.DisableBottomArea();
        PanelManager.Instance.DisableScreen(PanelID.MainNav);

        // If no car matches the stored name, the selection is left as it was, and the rest of the
        // flow names, unlocks and charges the currently selected car.
        for (int i = 0; i < Garage.instance.cars.Length; i++)
        {
            if (Garage.instance.cars[i].carPrefabName == newUnlockCar)
            {
                Global.CurrentCarObject = null;
                Garage.instance.SetNewCarIndex(i);
                Garage.instance.RefreshCar();
                break;
            }
        }

        carName.text = GetCarName(Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName);

        Garage.instance.ShowGarage(true);
        StartCoroutine(ShowUnlock());
    }

    IEnumerator ShowUnlock()
    {
        yield return new WaitForSeconds(2.5f);

        container.gameObject.SetActive(true);
        GarageScreenContainer.instance.levelUpParticles.SetActive(true);
        GarageScreenContainer.instance.ShowUnlockPFX(true);

        // The unlock happens only after the wait. If this object is deactivated during those 2.5
        // seconds, Unity stops the coroutine and the character is not unlocked.
        Inventory.UnlockCharacter(Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName);
        Garage.instance.RefreshCar();
        Garage.instance.currentCar.GetComponent<Car>().ForceFidget();

        AudioManager.Instance.PlaySfx("SFX/UI/Garage/CarUnlocked");
    }

    public void ContinueButton()
    {
        PanelManager.Instance.EnableScreen(PanelID.MainNav);
        GarageScreenContainer.instance.levelUpParticles.SetActive(false);

        PanelManager.Instance.DisableScreen(PanelID.UnlockCar);
        PanelManager.Instance.EnableScreen(PanelID.SagaMap);
        GarageScreenContainer.instance.ShowUnlockPFX(false);
        MenuLogic.instance.EnableBottomArea();

        PlayerPrefs.SetString("carToUnlock", string.Empty);
        // The key is cleared, and then 3 blueprints are taken from whichever car is selected at
        // this moment.
        Inventory.SpendBlueprints(Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName, 3);
        Garage.instance.ShowGarage(false);
    }
}
