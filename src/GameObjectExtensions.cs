/*
 * Provides shorthand helpers on GameObject for NGUI widgets, child lookup, fades, legacy Animation
 * playback and reparenting. Most helpers take a child path relative to the object and resolve it
 * through GetComponent<T>(name) or FindChild, and both return null when the path does not exist.
 * Sprite and atlas setters do nothing when the sprite is missing, while the label setters pass the
 * lookup result straight to UILabelExtensions.
 */
using UnityEngine;

internal static class GameObjectExtensions
{
	public static T GetComponent<T>(this GameObject go, string name) where T : Component
	{
		// Transform.FindChild accepts slash-separated paths such as Status/Degree/Title and
		// searches only below this object.
		Transform transform = go.transform.FindChild(name);
		return (!(transform == null)) ? transform.GetComponent<T>() : null;
	}

	public static void SetLabel(this GameObject go, string text)
	{
		UILabelExtensions.SetText(go.GetComponent<UILabel>(), text);
	}

	public static void SetLabel(this GameObject go, string name, string text)
	{
		UILabelExtensions.SetText(go.GetComponent<UILabel>(name), text);
	}

	public static void SetLabel(this GameObject go, string name, string text, bool enableXScale, int maxLength)
	{
		UILabelExtensions.SetText(go.GetComponent<UILabel>(name), text, enableXScale, maxLength);
	}

	public static void SetLabel(this GameObject go, string name, string text, int maxLineCount)
	{
		UILabel label = go.GetComponent<UILabel>(name);
		label.maxLineCount = maxLineCount;
		UILabelExtensions.SetText(label, text);
	}

	public static void SetLabelColor(this GameObject go, string name, Color color)
	{
		go.GetComponent<UILabel>(name).color = color;
	}

	/// <summary>
	/// Clearing goes through SetLabel, so the same child lookup applies.
	/// </summary>
	public static void ResetLabel(this GameObject go, string name)
	{
		go.SetLabel(name, string.Empty);
	}

	public static void SetSprite(this GameObject go, string spriteName)
	{
		UISprite component = go.GetComponent<UISprite>();
		if (!(component == null))
		{
			component.spriteName = spriteName;
		}
	}

	public static void SetSprite(this GameObject go, string name, string spriteName)
	{
		UISprite component = go.GetComponent<UISprite>(name);
		if (!(component == null))
		{
			component.spriteName = spriteName;
		}
	}

	public static void SetSpriteAtlas(this GameObject go, string spriteName, UIAtlas atlas)
	{
		UISprite component = go.GetComponent<UISprite>();
		if (!(component == null))
		{
			component.atlas = atlas;
			component.spriteName = spriteName;
		}
	}

	/// <summary>
	/// Leaving out atlas assigns null, so ResetSpriteAtlas clears both the atlas and the sprite
	/// name.
	/// </summary>
	public static void SetSpriteAtlas(this GameObject go, string name, string spriteName, UIAtlas atlas = null)
	{
		UISprite component = go.GetComponent<UISprite>(name);
		if (!(component == null))
		{
			component.atlas = atlas;
			component.spriteName = spriteName;
		}
	}

	public static void SetAtlas(this GameObject go, UIAtlas atlas)
	{
		UISprite component = go.GetComponent<UISprite>();
		if (!(component == null))
		{
			component.atlas = atlas;
		}
	}

	public static void SetAtlas(this GameObject go, string name, UIAtlas atlas)
	{
		UISprite component = go.GetComponent<UISprite>(name);
		if (!(component == null))
		{
			component.atlas = atlas;
		}
	}

	public static void SetSpriteColor(this GameObject go, string name, Color color)
	{
		UISprite component = go.GetComponent<UISprite>(name);
		if (!(component == null))
		{
			component.color = color;
		}
	}

	public static void SetSpriteAlpha(this GameObject go, string name, float alpha)
	{
		UISprite component = go.GetComponent<UISprite>(name);
		if (!(component == null))
		{
			component.alpha = alpha;
		}
	}

	public static void ResetSprite(this GameObject go, string name)
	{
		// An empty sprite name clears the sprite but keeps its atlas.
		go.SetSprite(name, string.Empty);
	}

	public static void ResetSpriteAtlas(this GameObject go, string name)
	{
		go.SetSpriteAtlas(name, string.Empty, null);
	}

	public static void SetLabelFont(this GameObject go, string name)
	{
		DrawUtil.SetLabelFont(go.GetLabel(name));
	}

	public static GameObject FindChild(this GameObject go, string name)
	{
		Transform transform = go.transform.FindChild(name);
		return (!(transform != null)) ? null : transform.gameObject;
	}

	public static UILabel GetLabel(this GameObject go, string name)
	{
		return go.GetComponent<UILabel>(name);
	}

	public static string GetPath(this GameObject go)
	{
		// Builds the path recursively from the root. For example, Time under Line4b under the root
		// Degree gives Degree/Line4b/Time, and a root object returns just its name.
		return ((!(go.transform.parent != null)) ? string.Empty : (go.transform.parent.gameObject.GetPath() + "/")) + go.name;
	}

	public static void Hide(this GameObject go)
	{
		DrawUtil.FadeOut(go, 1f, 0f, 0f, UITweener.Method.Linear);
	}

	public static void Show(this GameObject go)
	{
		DrawUtil.FadeIn(go, 1f, 0f, 0f, UITweener.Method.Linear);
	}

	public static void Show(this GameObject go, bool disp)
	{
		if (disp)
		{
			go.Show();
		}
		else
		{
			go.Hide();
		}
	}

	public static void FadeIn(this GameObject go, float delay = 0f)
	{
		// Tweens alpha to 1 over 0.3 seconds, and delay postpones the start by that many seconds.
		TweenAlpha tweenAlpha = TweenAlpha.Begin(go, 0.3f, 1f);
		tweenAlpha.delay = delay;
	}

	public static void FadeOut(this GameObject go, float delay = 0f)
	{
		TweenAlpha tweenAlpha = TweenAlpha.Begin(go, 0.3f, 0f);
		tweenAlpha.delay = delay;
	}

	public static void UpdateIcon(this GameObject go, int itemId, int itemNum = 0, DrawUtil.ItemIconShowType showType = DrawUtil.ItemIconShowType.itemList)
	{
		DrawUtil.UpdateIcon(go, itemId, itemNum, showType);
	}

	public static TweenAlpha BeginTweenAlpha(this GameObject go, string name, float duration, float alpha)
	{
		// name must resolve to an existing child, because the result of Find is dereferenced
		// directly.
		return TweenAlpha.Begin(go.transform.Find(name).gameObject, duration, alpha);
	}

	public static TweenPosition BeginTweenPosition(this GameObject go, string name, float duration, Vector3 pos)
	{
		return TweenPosition.Begin(go.transform.Find(name).gameObject, duration, pos);
	}

	public static bool Play(this GameObject go, string animation)
	{
		// Requires a legacy Animation component on the object. The return value is
		// Animation.Play's result, which is false when the clip cannot be played.
		return go.GetComponent<Animation>().Play(animation);
	}

	public static bool IsPlaying(this GameObject go)
	{
		return go.GetComponent<Animation>().isPlaying;
	}

	public static void SetParentAndKeepTransform(this GameObject go, GameObject parent)
	{
		Vector3 localPosition = go.transform.localPosition;
		Quaternion localRotation = go.transform.localRotation;
		Vector3 localScale = go.transform.localScale;
		// Assigning transform.parent keeps the world pose and rewrites the local values. The saved
		// local position, rotation and scale are restored afterwards so the object keeps the same
		// placement relative to the new parent.
		go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		go.transform.localRotation = localRotation;
		go.transform.localScale = localScale;
	}
}
