// Stands in for the platform app store's billing service: it lists the products given to it with their price texts, and answers every purchase unpaid unless a test has called PayNextPurchase.
using System;
using System.Collections.Generic;

public static class AppStore
{
    // Product ID -> price text, as the store's console would hold them.
    private static readonly Dictionary<string, string> products = new Dictionary<string, string>();
    private static bool payNextPurchase;

    public static void AddProduct(string productID, string priceText)
    {
        products[productID] = priceText;
    }

    /// <summary>
    /// Answers with the price texts of the asked products it lists; unknown IDs are left out.
    /// </summary>
    public static void RequestProducts(IEnumerable<string> productIDs, Action<Dictionary<string, string>> onObtained)
    {
        Dictionary<string, string> found = new Dictionary<string, string>();
        foreach (string id in productIDs)
        {
            string priceText;
            if (products.TryGetValue(id, out priceText))
            {
                found[id] = priceText;
            }
        }
        onObtained(found);
    }

    /// <summary>
    /// Unpaid: onFailed. Only after a test's own PayNextPurchase is one purchase of a listed
    /// product paid, with a receipt.
    /// </summary>
    public static void Purchase(string productID, Action<string> onPaid, Action<string> onFailed)
    {
        if (!products.ContainsKey(productID))
        {
            onFailed("Unknown product: " + productID);
            return;
        }
        if (!payNextPurchase)
        {
            onFailed("Payment not completed");
            return;
        }
        payNextPurchase = false;
        onPaid("receipt-" + productID + "-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>
    /// For tests only: the next purchase of a listed product is paid.
    /// </summary>
    public static void PayNextPurchase()
    {
        payNextPurchase = true;
    }
}
