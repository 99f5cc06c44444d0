/*
 * Assigns a UITexture's texture and marks it dirty, or hands a URL to NetworkManager to load one.
 */
using System;
using UnityEngine;

internal static class UITextureExtensions
{
	public static void SetTexture(this UITexture t, Texture tex)
	{
		t.mainTexture = tex;
		t.SetDirty();
	}

	public static void Download(this UITexture t, string url, Action onFinish = null)
	{
		NetworkManager.SetTexture(t, url, onFinish);
	}
}
