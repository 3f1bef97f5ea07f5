/*
 * Sells 10 fuel for fuelPrice lightning bolts. A remote "refuel" price from Swrve replaces the
 * default of 10 whenever it is not -1.
 */
using UnityEngine;
using UnityEngine.UI;
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;

public class RefillButton : MonoBehaviour {
    
    public int fuelPrice = 10;
    public Text fuelPriceText;

    Button button;

    void OnEnable () {
        if (!button) {
            button = GetComponent<Button>();
        }
        if (SwrveManager.instance) {
            int price = SwrveManager.instance.SwrveResourceManager.GetResourceAttribute<int>("Prices", "refuel", -1);
            if (price != -1) {
                fuelPrice = price;
            }
        }
        fuelPriceText.text = fuelPrice.ToString();
        // The button is clickable only when the player can pay, so OnClicked does no balance check
        // of its own.
        button.interactable = (Inventory.LightningBoltCount() >= fuelPrice);
    }

    public void OnClicked () {
        Inventory.SpendLightningBolts(fuelPrice, "fuel_refill", "fuel");
        Inventory.AddFuel(10, "refill_purchase");
        // Re-running OnEnable refreshes the price text and re-checks affordability against the
        // reduced balance.
        OnEnable();
        
        if (SwrveManager.instance) {
            SwrveManager.instance.LogNavigationAction(new NavigationActionAnalytics("buy", "out_of_gas"));
        }
    }
}
