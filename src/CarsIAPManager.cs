using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the bundle the shop offers: the first of bundles, in their order, not bought yet (the
/// count ShopDeal keeps under "purchasesOf" + productID). None once all are bought.
/// </summary>
public class CarsIAPManager : MonoBehaviour
{
    public static CarsIAPManager instance;

    [Header("Bundles")]
    public BundleCosts.BundleInfo[] bundles;

    [HideInInspector]
    public BundleCosts.BundleInfo bundleToDisplay;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Asks the store for the bundles' prices and picks the bundle to show.
    /// </summary>
    public void Initialise()
    {
        List<string> productIDs = new List<string>();
        for (int i = 0; i < bundles.Length; i++)
        {
            productIDs.Add(IAPManager.PlatformProductID(bundles[i].productID, bundles[i].androidProductID));
        }
        IAPManager.RequestProductList(productIDs);

        RefreshDisplayedBundle();
    }

    public void RefreshDisplayedBundle()
    {
        bundleToDisplay = null;
        for (int i = 0; i < bundles.Length; i++)
        {
            if (PlayerPrefs.GetInt("purchasesOf" + bundles[i].productID, 0) == 0)
            {
                bundleToDisplay = bundles[i];
                break;
            }
        }
    }
}
