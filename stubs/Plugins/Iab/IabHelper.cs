// Stand-in for the store's in-app billing helper (IabHelper component, its callback interface and
// result types). Billing answers unpaid: set-up and inventory succeed with nothing owned, a purchase
// ends cancelled, a consume finds nothing. Callbacks come on the main thread in the next frame.
using UnityEngine;

public enum DemoItemType { PRODUCT, SUBSCRIPTION }

public interface IabHelperCallback
{
	void OnIabSetupFinished(IabResult result);
	void OnIabQueryInventoryFinished(IabResult result, IabInventory inventory);
	void OnIabPurchaseFinished(IabResult result, IabPurchase purchase);
	void OnIabSubscriptionPurchaseFinished(IabResult result, IabPurchase purchase);
	void OnIabConsumeFinished(IabResult result, IabPurchase purchase);
}

public class IabResult
{
	readonly bool success;
	readonly string message;

	internal IabResult(bool success, string message)
	{
		this.success = success;
		this.message = message;
	}

	public override string ToString()
	{
		return (success ? "success: " : "failure: ") + message;
	}
}

public class IabInventory
{
	public override string ToString()
	{
		return "inventory: no purchases";
	}
}

public class IabPurchase { }

public class IabSkuDetails { }

public class IabHelper : MonoBehaviour
{
	IabHelperCallback callback;

	/// <summary>
	/// base64PublicKey is ignored in this stub, while Android billing helpers use that key to check
	/// purchase signatures.
	/// </summary>
	public void SetUp(IabHelperCallback callback, string base64PublicKey)
	{
		this.callback = callback;
		EngineLoop.Post(() => callback.OnIabSetupFinished(new IabResult(true, "setup done (stand-in store, no payments)")));
	}

	public void QueryInventory()
	{
		if (!Ready("QueryInventory")) { return; }
		EngineLoop.Post(() => callback.OnIabQueryInventoryFinished(new IabResult(true, "inventory"), new IabInventory()));
	}

	public void LaunchPurchaseFlow(string sku, string payload)
	{
		if (!Ready("LaunchPurchaseFlow")) { return; }
		EngineLoop.Post(() => callback.OnIabPurchaseFinished(new IabResult(false, "User canceled. (not paid) " + sku), null));
	}

	public void LaunchSubscriptionPurchaseFlow(string sku, string payload)
	{
		if (!Ready("LaunchSubscriptionPurchaseFlow")) { return; }
		EngineLoop.Post(() => callback.OnIabSubscriptionPurchaseFinished(new IabResult(false, "User canceled. (not paid) " + sku), null));
	}

	public void Consume(string sku)
	{
		if (!Ready("Consume")) { return; }
		EngineLoop.Post(() => callback.OnIabConsumeFinished(new IabResult(false, "Item not owned: " + sku), null));
	}

	bool Ready(string action)
	{
		if (callback != null) { return true; }
		Debug.Log("IabHelper." + action + ": not set up");
		return false;
	}
}
