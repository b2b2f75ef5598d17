// Stands in for Prime31's Google Play billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo) and its StoreKit types: a billing service that answers unpaid.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("Game.Tests")]

public class GooglePurchase
{
    public string productId;
}

public class GoogleSkuInfo
{
    public string productId;
}

public class StoreKitProduct
{
}

public class StoreKitTransaction
{
}

public static class GoogleIAB
{
    // Only test code can switch the service to paid; otherwise every purchase fails.
    internal static bool paid;

    static bool initialized;
    static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

    public static void init(string publicKey)
    {
        initialized = true;
    }

    // Answers with the unconsumed purchases it holds and the skus asked for, as ids only.
    public static void queryInventory(string[] skus)
    {
        if (!initialized) { GoogleIABManager.Raise(() => GoogleIABManager.OnQueryInventoryFailed("Billing service is not set up: call init first")); return; }
        List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
        List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
        foreach (string sku in skus ?? new string[0]) infos.Add(new GoogleSkuInfo { productId = sku });
        GoogleIABManager.Raise(() => GoogleIABManager.OnQueryInventorySucceeded(purchases, infos));
    }

    public static void purchaseProduct(string sku, string developerPayload)
    {
        if (!initialized || !paid) { GoogleIABManager.Raise(() => GoogleIABManager.OnPurchaseFailed("Purchase failed: billing is unavailable for " + sku)); return; }
        GooglePurchase p = new GooglePurchase { productId = sku };
        owned.Add(p);
        GoogleIABManager.Raise(() => GoogleIABManager.OnPurchaseSucceeded(p));
    }

    public static void consumeProduct(string sku)
    {
        owned.RemoveAll(p => p.productId == sku);
    }
}

// Raises the billing events a frame later, from the engine loop, as the device plug-in does.
public class GoogleIABManager : MonoBehaviour
{
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;

    static readonly Queue<Action> pending = new Queue<Action>();
    static GoogleIABManager instance;

    internal static void Raise(Action a)
    {
        pending.Enqueue(a);
        if (instance == null)
        {
            GameObject go = new GameObject("GoogleIABManager");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<GoogleIABManager>();
        }
    }

    internal static void OnQueryInventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
    internal static void OnQueryInventoryFailed(string e) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(e); }
    internal static void OnPurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
    internal static void OnPurchaseFailed(string e) { if (purchaseFailedEvent != null) purchaseFailedEvent(e); }

    void Update()
    {
        int n = pending.Count;
        while (n-- > 0 && pending.Count > 0) pending.Dequeue()();
    }
}
