// Stand-in for the Metaps offer-wall and analytics plugins: each call logs a line; the offer wall
// shows nothing and grants no points.
using System;
using UnityEngine;

public static class MetapsPluginAndroid
{
	public class Offer
	{
		public string AppName;
	}

	public static Action<int, Offer> retrievePoints;
	public static Action<Offer> finalizeOfferOnError;

	public static int SdkModeTest()
	{
		return 1;
	}

	public static void Initialize(string applicationId, bool useRewardDialog, int sdkMode)
	{
		Debug.Log("Metaps (stand-in): Initialize " + applicationId + " mode " + sdkMode);
	}

	public static void LaunchOfferWall(string userId, string scenario)
	{
		Debug.Log("Metaps (stand-in): LaunchOfferWall for '" + userId + "': no offers");
	}
}

public static class MetapsAnalyticsScript
{
	public static void TrackEvent(string category, string label)
	{
		Debug.Log("Metaps (stand-in): event " + category + " / " + label);
	}

	public static void TrackSpend(string category, string label, int amount)
	{
		Debug.Log("Metaps (stand-in): spend " + category + " / " + label + " x" + amount);
	}

	public static void TrackPurchase(string itemId, double price, string currency)
	{
		Debug.Log("Metaps (stand-in): purchase " + itemId + " " + price + " " + currency);
	}
}
