// Plain stand-in of the in-app billing plugin (IAP, IAPProduct, GoogleIABManager): only what Store calls.
// It answers unpaid: billing is not supported, product data comes back with a price, every
// purchase fails and a restore answers that the call failed. Only a test's own call (the internal
// flags) may raise billing-supported or complete a purchase. Answers come at once.
using System;
using System.Collections.Generic;

public class IAPProduct
{
    public string productId;
    public string price;
    public string currencyCode;

    public override string ToString()
    {
        return productId + " " + price + " " + currencyCode;
    }
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;

    internal static void RaiseBillingSupported()
    {
        billingSupportedEvent?.Invoke();
    }

    internal static void RaiseBillingNotSupported(string reason)
    {
        billingNotSupportedEvent?.Invoke(reason);
    }
}

public static class IAP
{
    internal const string notAvailable = "Billing is not available";
    internal const string price = "0.99";
    internal const string currency = "USD";

    // Set only by a test: init reports billing supported, restores succeed.
    internal static bool billingSupported;
    // Set only by a test: purchases succeed and are recorded in androidPurchasedItems.
    internal static bool completePurchases;
    internal static string key;

    public static readonly List<IAPProduct> androidPurchasedItems = new List<IAPProduct>();

    internal static void Reset()
    {
        billingSupported = false;
        completePurchases = false;
        key = null;
        androidPurchasedItems.Clear();
    }

    public static void init(string key)
    {
        IAP.key = key;
        if (billingSupported)
        {
            GoogleIABManager.RaiseBillingSupported();
        }
        else
        {
            GoogleIABManager.RaiseBillingNotSupported(notAvailable);
        }
    }

    public static void requestProductData(string[] iosProductIds, string[] androidSkus, Action<List<IAPProduct>> completion)
    {
        // Answers with the Android SKUs, the ids Store matches its items by.
        List<IAPProduct> products = new List<IAPProduct>();
        foreach (string id in androidSkus)
        {
            products.Add(new IAPProduct { productId = id, price = price, currencyCode = currency });
        }
        completion(products);
    }

    public static void purchaseNonconsumableProduct(string productId, Action<string, bool, string> completion)
    {
        if (!completePurchases)
        {
            completion(productId, false, notAvailable);
            return;
        }
        if (!androidPurchasedItems.Exists(p => p.productId == productId))
        {
            androidPurchasedItems.Add(new IAPProduct { productId = productId, price = price, currencyCode = currency });
        }
        completion(productId, true, null);
    }

    // Replays each owned product to onProductRestored, then reports whether the restore call worked.
    public static void restoreTransactions(Action<string> onProductRestored, Action<bool> onComplete)
    {
        if (!billingSupported)
        {
            onComplete(false);
            return;
        }
        foreach (IAPProduct item in androidPurchasedItems.ToArray())
        {
            onProductRestored(item.productId);
        }
        onComplete(true);
    }
}
