using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's side of in-app purchases: prices from the app store, purchases through it, and the
/// receipt check. A purchase completes only when the store has been paid and the receipt check
/// (IAPVerificationManager) then answers; a failure at either step goes to the failure callback.
/// </summary>
public static class IAPManager
{
    /// <summary>
    /// Called each time the store's product list arrives.
    /// </summary>
    public static List<Action> onProductListObtained = new List<Action>();

    private static Dictionary<string, string> costTexts = new Dictionary<string, string>();

    private static Action pendingSuccess;
    private static Action<string> pendingFailure;
    private static bool awaitingVerification;

    /// <summary>
    /// Android has its own product IDs; every other platform uses the main one.
    /// </summary>
    public static string PlatformProductID(string productID, string androidProductID)
    {
        return Application.platform == RuntimePlatform.Android ? androidProductID : productID;
    }

    public static void RequestProductList(List<string> productIDs)
    {
        AppStore.RequestProducts(productIDs, OnProductListReceived);
    }

    static void OnProductListReceived(Dictionary<string, string> priceTexts)
    {
        foreach (KeyValuePair<string, string> product in priceTexts)
        {
            costTexts[product.Key] = product.Value;
        }

        foreach (Action listener in onProductListObtained)
        {
            listener();
        }
    }

    /// <summary>
    /// The store's price text, or empty until the store has listed the product.
    /// </summary>
    public static string GetCostText(string productID, string androidProductID)
    {
        string costText;
        if (costTexts.TryGetValue(PlatformProductID(productID, androidProductID), out costText))
        {
            return costText;
        }
        return string.Empty;
    }

    public static void BuyConsumable(string id, string androidId, Action onSuccess, Action<string> onFail)
    {
        Buy(PlatformProductID(id, androidId), onSuccess, onFail);
    }

    public static void BuyNonConsumable(string id, Action onSuccess, Action<string> onFail)
    {
        Buy(id, onSuccess, onFail);
    }

    static void Buy(string productID, Action onSuccess, Action<string> onFail)
    {
        pendingSuccess = onSuccess;
        pendingFailure = onFail;
        awaitingVerification = false;

        AppStore.Purchase(productID, OnStorePaid, OnStoreFailed);
    }

    static void OnStorePaid(string receipt)
    {
        awaitingVerification = true;
    }

    static void OnStoreFailed(string error)
    {
        Action<string> onFail = pendingFailure;
        ClearPending();
        onFail(error);
    }

    /// <summary>
    /// The receipt check's answer for the purchase the store has paid for.
    /// </summary>
    public static void OnVerificationComplete(bool ok, string message)
    {
        if (!awaitingVerification)
        {
            Debug.LogWarning("IAP: receipt check answered with no paid purchase waiting; ignored");
            return;
        }

        Action onSuccess = pendingSuccess;
        Action<string> onFail = pendingFailure;
        ClearPending();

        if (ok)
        {
            onSuccess();
        }
        else
        {
            onFail(message);
        }
    }

    static void ClearPending()
    {
        pendingSuccess = null;
        pendingFailure = null;
        awaitingVerification = false;
    }
}
