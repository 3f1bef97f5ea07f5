/*
 * Button that unlocks the currently selected garage car for a fixed lightning-bolt cost, then
 * refreshes the car and plays the unlock effects.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockCarWithGems : MonoBehaviour
{
    public int cost = 50;

    public Text price;
    Button button;

    public GameObject lockedObject;

    private void OnEnable()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }

        // Checked only on enable: with cost 50 and 49 bolts the button is disabled and
        // lockedObject is shown. Spending elsewhere while the button is enabled does not update
        // it.
        button.interactable = Inventory.LightningBoltCount() >= cost;

        price.text = cost.ToString();

        lockedObject.SetActive(!button.interactable);
    }

    public void Clicked()
    {
        // Bolts are spent first, and then the same selected car is unlocked.
        Inventory.SpendLightningBolts(cost, Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName, "car");
        Inventory.UnlockCharacter(Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName);

        Garage.instance.RefreshCar();

        GarageScreenContainer.instance.levelUpParticles.SetActive(true);
        GarageScreenContainer.instance.ShowUnlockPFX(true);

        Garage.instance.currentCar.GetComponent<Car>().ForceFidget();
    }
}
