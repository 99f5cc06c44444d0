/*
 * Transform counterparts of the sprite and label setters. They dereference each lookup result
 * directly, so the child and its component must exist.
 */
using UnityEngine;

internal static class TransformExtensions
{
	public static void SetSprite(this Transform t, string spriteName)
	{
		t.GetComponent<UISprite>().spriteName = spriteName;
	}

	public static void SetSprite(this Transform t, string name, string spriteName)
	{
		t.FindChild(name).SetSprite(spriteName);
	}

	public static void SetLabel(this Transform t, string name, string text)
	{
		UILabelExtensions.SetText(t.FindChild(name).GetComponent<UILabel>(), text);
	}
}
