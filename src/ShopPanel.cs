/*
 * Singleton shop panel that runs the confirm-and-buy step. A deal fills the last-purchase fields
 * and callbacks and opens confirmationPanel. ConfirmPurchase then reads those fields, swaps to
 * verifyingPanel and hands them to IAPManager as a consumable or non-consumable purchase. Each
 * time the panel opens, every listed deal redraws itself.
 */
using System;
using UnityEngine;

public class ShopPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened panel is the one deals talk to.
    /// </summary>
    public static ShopPanel instance;
    public GameObject verifyingPanel;
    public GameObject purchaseSuccessfulPanel;
    public GameObject purchaseFailedPanel;
    public GameObject confirmationPanel;
    public ShopDeal[] deals;

    [HideInInspector]
    public string lastPurchasedProductID;
    [HideInInspector]
    public string lastPurchasedAndroidProductID;
    /// <summary>
    /// Not serialized, so it starts as true on every run.
    /// </summary>
    [System.NonSerialized]
    public bool lastPurchasedProductConsumable = true;
    [HideInInspector]
    public System.Action onLastPurchaseSuccessful;
    [HideInInspector]
    public System.Action<string> onLastPurchaseFailed;

    private void Awake()
    {
        instance = this;
    }

    public void ConfirmPurchase()
    {
        Debug.Log("Confirming purchase! Consumable: " + lastPurchasedProductConsumable + ", ID: " + lastPurchasedProductID + ", Android ID: " + lastPurchasedAndroidProductID);
        confirmationPanel.SetActive(false);
        verifyingPanel.SetActive(true);
        if (lastPurchasedProductConsumable)
        {
            IAPManager.BuyConsumable(lastPurchasedProductID, lastPurchasedAndroidProductID, onLastPurchaseSuccessful, onLastPurchaseFailed);
        }
        else
        {
            // The non-consumable path passes only lastPurchasedProductID; the Android ID is not
            // sent.
            IAPManager.BuyNonConsumable(lastPurchasedProductID, onLastPurchaseSuccessful, onLastPurchaseFailed);
        }
    }

    private void OnEnable()
    {
        // deals must be assigned in the inspector; an empty array simply refreshes nothing.
        for (int i = 0; i < deals.Length; i++)
        {
            deals[i].RefreshDisplayedBundle();
        }
        // Logged each time the shop opens, when there is an analytics manager.
        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogAction(new ALVOVIA.Platforms.SwrveManager.Analytics.ActionAnalytics("MainNavMoreCoinsButton", "action", 0, string.Empty, string.Empty, string.Empty, "store"));
        }
    }
}
