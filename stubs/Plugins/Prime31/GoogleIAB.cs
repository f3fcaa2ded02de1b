// Stand-in for Prime31's GoogleIAB (Google Play billing): a store that takes no payment. init reports billing
// supported, queryInventory finds no purchases and lists each product asked for at the one price "2.99",
// purchaseProduct and consumeProduct fail. Every answer comes on the next frame through GoogleIABManager, as the
// real service answers asynchronously.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GoogleIAB
{
    private static bool s_logging;
    private static GoogleIABRunner s_runner;

    public static void enableLogging(bool shouldEnable)
    {
        s_logging = shouldEnable;
    }

    public static void init(string publicKey)
    {
        Answer("init", GoogleIABManager.OnBillingSupported);
    }

    public static void queryInventory(string[] skus)
    {
        Answer("queryInventory " + string.Join(",", skus),
            () => GoogleIABManager.OnQueryInventorySucceeded(new List<GooglePurchase>(),
                skus.Select(sku => new GoogleSkuInfo { productId = sku, price = "2.99" }).ToList()));
    }

    public static void purchaseProduct(string sku)
    {
        Answer("purchaseProduct " + sku, () => GoogleIABManager.OnPurchaseFailed("no payment taken for " + sku));
    }

    public static void consumeProduct(string sku)
    {
        Answer("consumeProduct " + sku, () => GoogleIABManager.OnConsumePurchaseFailed("nothing owned to consume: " + sku));
    }

    private static void Answer(string call, Action answer)
    {
        if (s_logging)
            Debug.Log("GoogleIAB " + call);
        if (!s_runner)
        {
            GameObject go = new GameObject("GoogleIABRunner");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<GoogleIABRunner>();
        }
        s_runner.StartCoroutine(NextFrame(answer));
    }

    private static IEnumerator NextFrame(Action answer)
    {
        yield return null;
        answer();
    }
}

// Hidden object whose coroutines deliver GoogleIAB's answers.
public class GoogleIABRunner : MonoBehaviour
{
}
