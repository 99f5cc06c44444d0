// Stand-in for the Prime31 Google in-app billing plugin (GoogleIAB calls, GoogleIABManager events).
// Billing answers unpaid: a purchase fails as cancelled, nothing is owned. Only a test may set
// testPurchaseSucceeds. Results come as events on the main thread in the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
	public string orderId;
	public string purchaseToken;
	public string signature;
}

public class GoogleSkuInfo
{
	public string title;
	public string price;
	public string type;
	public string description;
	public string productId;
}

public static class GoogleIABManager
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string, int> purchaseFailedEvent;
	public static Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static Action<string> consumePurchaseFailedEvent;
}

public static class GoogleIAB
{
	// Set only by a test's own call: purchases then succeed with test receipts.
	public static bool testPurchaseSucceeds;

	static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

	public static void init(string publicKey)
	{
		Debug.Log("GoogleIAB.init (stand-in store, no payments)");
		EngineLoop.Post(() => GoogleIABManager.billingSupportedEvent?.Invoke());
	}

	public static void enableLogging(bool on) { }

	public static void setAutoVerifySignatures(bool on) { }

	public static void unbindService()
	{
		Debug.Log("GoogleIAB.unbindService");
	}

	// The stand-in store lists each asked product without a price; only test purchases are owned.
	public static void queryInventory(string[] skus)
	{
		var details = skus.Select(id => new GoogleSkuInfo { productId = id, title = id + " (stand-in store)", price = "0", type = "inapp", description = string.Empty }).ToList();
		var purchases = owned.Values.Where(p => skus.Contains(p.productId)).ToList();
		EngineLoop.Post(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, details));
	}

	public static void purchaseProduct(string sku)
	{
		Debug.Log("GoogleIAB.purchaseProduct " + sku);
		if (!testPurchaseSucceeds) {
			EngineLoop.Post(() => GoogleIABManager.purchaseFailedEvent?.Invoke("User canceled. (stand-in store: not paid)", 1));
			return;
		}
		// A test receipt (token and signature) begins with its product id, from which the server counts the gems.
		var p = new GooglePurchase { productId = sku, orderId = "TEST." + Guid.NewGuid().ToString("N"), purchaseToken = sku + "." + Guid.NewGuid().ToString("N"), signature = sku + ".test-signature" };
		owned[sku] = p;
		EngineLoop.Post(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(p));
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase p;
		if (owned.TryGetValue(sku, out p)) {
			owned.Remove(sku);
			EngineLoop.Post(() => GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(p));
		} else {
			EngineLoop.Post(() => GoogleIABManager.consumePurchaseFailedEvent?.Invoke("Item not owned: " + sku));
		}
	}
}
