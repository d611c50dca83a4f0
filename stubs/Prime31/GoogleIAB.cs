// Stand-in for Prime31's Google Play in-app billing plugin (GoogleIAB, GoogleIABManager events,
// GooglePurchase, GoogleSkuInfo), as IAPManager and the shop screens call it. There is no store here:
// init reports billing supported; queryInventory answers the products asked for (price unknown: "N/A")
// with no purchase; purchaseProduct answers purchaseFailedEvent, nothing is paid. Only a test's own call
// (GoogleIAB.CompleteNextPurchaseForTests) makes the next purchase complete; the item is then owned until
// consumeProduct. Events arrive on the engine loop (EngineLoop.Post), as the plugin's would. No signature
// or licence check is made and no key is used.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public GooglePurchase(Dictionary<string, object> dict)
	{
		productId = dict["productId"] as string;
		originalJson = dict["originalJson"] as string;
		signature = dict["signature"] as string;
	}

	public string productId { get; private set; }

	public string originalJson { get; private set; }

	public string signature { get; private set; }
}

public class GoogleSkuInfo
{
	public GoogleSkuInfo(string productId, string price)
	{
		this.productId = productId;
		this.price = price;
	}

	public string productId { get; private set; }

	public string price { get; private set; }
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void RaiseBillingSupported()
	{
		if (billingSupportedEvent != null)
			billingSupportedEvent();
	}

	internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null)
			queryInventorySucceededEvent(purchases, skus);
	}

	internal static void RaisePurchaseCompleteAwaitingVerification(GooglePurchase purchase)
	{
		if (purchaseCompleteAwaitingVerificationEvent != null)
			purchaseCompleteAwaitingVerificationEvent(purchase.originalJson, purchase.signature);
	}

	internal static void RaisePurchaseFailed(string message, int response)
	{
		if (purchaseFailedEvent != null)
			purchaseFailedEvent(message, response);
	}

	internal static void RaiseConsumeSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null)
			consumePurchaseSucceededEvent(purchase);
	}

	internal static void RaiseConsumeFailed(string message)
	{
		if (consumePurchaseFailedEvent != null)
			consumePurchaseFailedEvent(message);
	}
}

public static class GoogleIAB
{
	/// <summary>Google Play's "user canceled" response code.</summary>
	const int ResponseUserCanceled = 1;

	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	static Dictionary<string, object> nextPurchase;

	/// <summary>
	/// Test-only: the next purchaseProduct completes, raising purchaseCompleteAwaitingVerificationEvent with
	/// this receipt and signature; the product is then owned until consumed. Nothing in the game calls it.
	/// </summary>
	public static void CompleteNextPurchaseForTests(string originalJson, string signature)
	{
		nextPurchase = new Dictionary<string, object>();
		nextPurchase["originalJson"] = originalJson;
		nextPurchase["signature"] = signature;
	}

	public static void init(string publicKey)
	{
		EngineLoop.Post(GoogleIABManager.RaiseBillingSupported);
	}

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	public static void enableLogging(bool shouldEnable)
	{
	}

	public static void queryInventory(string[] skus)
	{
		List<GooglePurchase> purchases = owned.FindAll(purchase => Array.IndexOf(skus, purchase.productId) >= 0);
		List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			products.Add(new GoogleSkuInfo(sku, "N/A"));
		}
		EngineLoop.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, products));
	}

	public static void purchaseProduct(string sku)
	{
		if (nextPurchase == null)
		{
			EngineLoop.Post(() => GoogleIABManager.RaisePurchaseFailed("No store here: the purchase was not made", ResponseUserCanceled));
			return;
		}
		nextPurchase["productId"] = sku;
		GooglePurchase purchase = new GooglePurchase(nextPurchase);
		nextPurchase = null;
		owned.Add(purchase);
		EngineLoop.Post(() => GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = owned.Find(p => p.productId == sku);
		if (purchase == null)
		{
			EngineLoop.Post(() => GoogleIABManager.RaiseConsumeFailed("Item not owned: " + sku));
			return;
		}
		owned.Remove(purchase);
		EngineLoop.Post(() => GoogleIABManager.RaiseConsumeSucceeded(purchase));
	}
}
