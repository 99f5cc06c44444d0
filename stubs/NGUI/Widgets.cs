// Part of the stand-in for the NGUI widget library: the widgets hold their values and draw nothing.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { Left, Center, Right }

	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;
	public Pivot pivot = Pivot.Center;

	public override float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	public virtual Vector2 localSize { get { return new Vector2(width, height); } }

	// Bounds of the widget's rectangle (its size; the centre is not kept).
	public Bounds CalculateBounds()
	{
		Vector2 size = localSize;
		return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
	}

	// Nothing is drawn, so there is no geometry to rebuild.
	public void SetDirty() { }
}

public class UILabel : UIWidget
{
	public enum Effect { None, Outline }

	string mText = string.Empty;
	public int fontSize = 16;
	public int maxLineCount;
	public Effect effectStyle;
	public Color effectColor = Color.black;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public Font trueTypeFont;
	public UIFont bitmapFont;

	public string text {
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	// The printed size: colour tags such as [ff0000] and [-] take no room, a narrow (ASCII) character half the font size, any other a full one.
	public override Vector2 localSize {
		get {
			string[] lines = System.Text.RegularExpressions.Regex.Replace(mText, "\\[[0-9a-fA-F\\-]*\\]", string.Empty).Split('\n');
			float w = 0f;
			foreach (string line in lines) {
				float lw = 0f;
				foreach (char c in line) lw += c < 0x80 ? 0.5f : 1f;
				w = Mathf.Max(w, lw * fontSize);
			}
			return new Vector2(w, lines.Length * fontSize);
		}
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
	float mFill = 1f;

	public float fillAmount {
		get { return mFill; }
		set { mFill = Mathf.Clamp01(value); }
	}
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIFont : MonoBehaviour
{
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
}

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	float mAlpha = 1f;
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);
	public Vector2 clipOffset;
	public Vector2 clipSoftness = new Vector2(4f, 4f);
	public OnClippingMoved onClipMove;

	public override float alpha {
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public float height { get { return baseClipRegion.w; } }
}

public class UIRoot : MonoBehaviour
{
	public int activeHeight = 640;
}

// Nothing is drawn, so there are no frames to cycle; Reset restarts the animation.
public class UISpriteAnimation : MonoBehaviour
{
	public void Reset() { enabled = true; }
}
