// Stand-in for the WebViewObject plugin component (a native web view over the game): draws nothing;
// LoadURL logs the address and keeps it in Url, with its own back history; mail and SSTouch only log.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	readonly Stack<string> history = new Stack<string>();

	public string Url { get; private set; }
	public bool Visible { get; private set; }

	public void LoadURL(string url)
	{
		Debug.Log("WebViewObject.LoadURL " + url);
		if (Url != null) { history.Push(Url); }
		Url = url;
	}

	public void GoBack()
	{
		if (history.Count > 0) { Url = history.Pop(); }
		Debug.Log("WebViewObject.GoBack " + Url);
	}

	public void SetMargins(int left, int top, int right, int bottom) { }

	public void SetVisibility(bool visible)
	{
		Visible = visible;
	}

	public void SendMail(string mailTo, string subject, string body)
	{
		Debug.Log("WebViewObject.SendMail to " + mailTo + ": " + subject);
	}

	public void PlaySSTouch(string data)
	{
		Debug.Log("WebViewObject.PlaySSTouch " + data);
	}

	public void StartSSTouch(int timeout, Action<string> onReceived)
	{
		Debug.Log("WebViewObject.StartSSTouch: no sound data on this machine");
	}
}
