// Stand-in for the Prime31 Twitter plugin: nobody signs in (the login dialog reports failure in the
// next frame); a post is only logged and reported finished. Nothing reaches Twitter.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class TwitterManager
	{
		public static Action<string> loginSucceededEvent;
		public static Action<string> loginFailedEvent;
		public static Action<object> requestDidFinishEvent;
		public static Action<string> requestDidFailEvent;
	}

	public static class TwitterAndroid
	{
		public static void init(string consumerKey, string consumerSecret, string callbackUrlScheme)
		{
			Debug.Log("TwitterAndroid.init (stand-in)");
		}

		public static bool isLoggedIn()
		{
			return false;
		}

		public static void showLoginDialog(bool useExternalBrowser)
		{
			Debug.Log("TwitterAndroid.showLoginDialog: no Twitter sign-in here");
			EngineLoop.Post(() => TwitterManager.loginFailedEvent?.Invoke("not logged in (stand-in)"));
		}

		public static void logout() { }

		public static void postStatusUpdate(string status, byte[] image = null)
		{
			Debug.Log("TwitterAndroid.postStatusUpdate: " + status + (image != null ? " [image " + image.Length + " bytes]" : ""));
			EngineLoop.Post(() => TwitterManager.requestDidFinishEvent?.Invoke(new Dictionary<string, object> { { "text", status } }));
		}
	}
}
