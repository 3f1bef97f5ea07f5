/*
 * Shows one bundle deal in the shop and carries its purchase through to the reward. The bundle is
 * read from CarsIAPManager.instance.bundleToDisplay on every access, so RefreshDisplayedBundle
 * either hides the container when there is none or fills in the art, name and cost. Purchase does
 * not buy anything itself: it stores the product IDs and this deal's callbacks on
 * ShopPanel.instance and opens the confirmation panel, and ShopPanel.ConfirmPurchase later sends
 * them to IAPManager. On success every bundle item is granted to Inventory, a per-product purchase
 * count is bumped in PlayerPrefs, the gacha reward scene is spawned, and the displayed bundle is
 * refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopDeal : MonoBehaviour
{
    [Header("Hierarchy")]
    public Text costText;
    public Text nameText;
    public Image image;
    public GameObject container;

    [Header("Functionality")]
    public string dealName = "StarterPack";

    /// <summary>
    /// Re-read on every access rather than cached, so once CarsIAPManager changes bundleToDisplay,
    /// every later read in this class sees the new bundle.
    /// </summary>
    BundleCosts.BundleInfo bundleInfo
    {
        get
        {
            return CarsIAPManager.instance.bundleToDisplay;
        }
    }

    private void OnEnable()
    {
        RefreshDisplayedBundle();
        // Store prices may not be known yet when the deal is enabled, so the cost text is filled
        // again once IAPManager reports the product list. OnDisable removes the handler, so
        // disabled deals get no further calls.
        IAPManager.onProductListObtained.Add(UpdateCostText);
    }
    private void OnDisable()
    {
        IAPManager.onProductListObtained.Remove(UpdateCostText);
    }

    public void RefreshDisplayedBundle()
    {
        // With no bundle to show, the container is hidden and the method returns before touching
        // the image, name or cost.
        if (bundleInfo == null)
        {
            container.SetActive(false);
            return;
        }

        if (image)
        {
            Sprite bundlePicture = AssetBundleLoader.Instance.LoadTutorialAsset(bundleInfo.uiArtBundle, bundleInfo.uiArtPath, false) as Sprite;
            image.overrideSprite = bundlePicture;
        }
        if (nameText)
        {
            nameText.text = LocManager.Instance.Get(bundleInfo.locDocIndex);
        }
        UpdateCostText();
    }
    private void UpdateCostText()
    {
        // costText is optional. A missing bundle is also skipped, because this can run from the
        // product-list callback at any time.
        if (costText && bundleInfo != null)
        {
            costText.text = IAPManager.GetCostText(bundleInfo.productID, bundleInfo.androidProductID);
        }
    }

    /// <summary>
    /// Only stages the purchase. The actual store call happens when the player confirms in
    /// ShopPanel.
    /// </summary>
    public void Purchase()
    {
        ShopPanel.instance.confirmationPanel.SetActive(true);
        ShopPanel.instance.lastPurchasedProductID = bundleInfo.productID;
        ShopPanel.instance.lastPurchasedAndroidProductID = bundleInfo.androidProductID;
        // These callback fields hold one delegate each, so every call to Purchase replaces the
        // previous deal's handlers.
        ShopPanel.instance.onLastPurchaseSuccessful = PurchaseSuccess;
        ShopPanel.instance.onLastPurchaseFailed = PurchaseFailure;

        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogNavigationAction(new ALVOVIA.Platforms.SwrveManager.Analytics.NavigationActionAnalytics(bundleInfo.productID, "store"));
        }
    }

    private void PurchaseSuccess()
    {
        ShopPanel.instance.verifyingPanel.SetActive(false);

        // The locals start at zero and later feed the gacha reward. carPrefabName keeps this
        // default name unless a Blueprints item supplies another car.
        int coins = 0;
        int gems = 0;
        int blueprints = 0;
        string carPrefabName = "Character_McQueen";

        int magnets = 0;
        int pickUps = 0;
        int boosters = 0;

        // itemTypes and quantities are parallel arrays indexed by i. A repeated type is granted on
        // each pass, but its local holds only the last quantity: Coins 100 then Coins 50 adds 150
        // lugnuts while the reward shows 50.
        for (int i = 0; i < bundleInfo.itemTypes.Length; i++)
        {
            switch (bundleInfo.itemTypes[i])
            {
                case BundleCosts.ItemType.Coins:
                    {
                        coins = bundleInfo.quantities[i];
                        Inventory.AddLugnuts(coins, "bundle purchase", true);
                        break;
                    }
                case BundleCosts.ItemType.Gems:
                    {
                        gems = bundleInfo.quantities[i];
                        Inventory.AddLightningBolts(gems, "bundle purchase");
                        break;
                    }
                case BundleCosts.ItemType.Blueprints:
                    {
                        blueprints = bundleInfo.quantities[i];
                        // The return value names the car that received the blueprints, and it
                        // later becomes the gacha blueprint owner.
                        carPrefabName = Inventory.AddBlueprintsToRandomCar(dealName, blueprints, "bundle purchase");
                        break;
                    }
                case BundleCosts.ItemType.Magnet:
                    {
                        magnets = bundleInfo.quantities[i];
                        Inventory.AddMagnetBoosts(magnets, "bundle purchase");
                        break;
                    }
                case BundleCosts.ItemType.Boost:
                    {
                        boosters = bundleInfo.quantities[i];
                        Inventory.AddNOSBoosts(boosters, "bundle purchase");
                        break;
                    }
                case BundleCosts.ItemType.Pickup:
                    {
                        pickUps = bundleInfo.quantities[i];
                        Inventory.AddPickupBoosts(pickUps, "bundle purchase");
                        break;
                    }
            }
        }

        // The counter key is "purchasesOf" followed by the product ID. It reads 0 when the key is
        // absent, so the first purchase stores 1.
        int purchasesOfCurrent = PlayerPrefs.GetInt("purchasesOf" + bundleInfo.productID, 0);
        PlayerPrefs.SetInt("purchasesOf" + bundleInfo.productID, purchasesOfCurrent + 1);
        Inventory.SaveInventory();

        Global.CurrentLevelInfo.gachaBlueprintOwner = carPrefabName;
        // The reward and its blueprint owner are set before the gacha scene is instantiated and
        // triggered.
        Global.CurrentLevelInfo.SetGachaReward(coins, gems, magnets, pickUps, boosters, blueprints);

        GameObject newGachaZone = Instantiate(GachaHandler.GetGachaScene());
        GachaHandler newGacha = newGachaZone.GetComponent<GachaHandler>();
        newGacha.TriggerGacha(GachaZoneType.Bundle);

        // The manager refreshes first so that bundleToDisplay is up to date, and then this deal
        // re-reads it and redraws or hides itself.
        CarsIAPManager.instance.RefreshDisplayedBundle();
        RefreshDisplayedBundle();
    }
    private void PurchaseFailure(string error)
    {
        // The message uses whatever bundle is current when the failure arrives.
        Debug.LogError("Purchase of " + bundleInfo.productID + " failed: " + error);
        ShopPanel.instance.verifyingPanel.SetActive(false);
        ShopPanel.instance.purchaseFailedPanel.SetActive(true);
    }
}
