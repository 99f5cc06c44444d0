/*
 * Sets a UISprite's sprite name, or its atlas and then its sprite name, directly on the component.
 */
using UnityEngine;

internal static class UISpriteExtensions
{
	public static void SetSprite(this UISprite sprite, string spriteName)
	{
		sprite.spriteName = spriteName;
	}

	public static void SetSpriteAtlas(this UISprite sprite, string spriteName, UIAtlas atlas)
	{
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
	}
}
