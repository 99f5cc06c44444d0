using UnityEngine;

/// <summary>
/// Hexagon radar graph of six values from 0 to 1 with a centre colour and one colour per axis.
/// Values move to new targets over the tween time; nothing is drawn here.
/// </summary>
public class UIHexSprite : UIWidget
{
	public Color32 centerColor;
	public Color32[] colors = new Color32[6];
	public float[] values = new float[6];

	float[] from = new float[6];
	float[] to = new float[6];
	float tweenTime;
	float elapsed;

	public void SetCenterColor(Color32 color)
	{
		centerColor = color;
	}

	public void SetTweenTime(float time)
	{
		tweenTime = time;
	}

	/// <summary>
	/// A null argument keeps what is set; with anim the values move from the current ones.
	/// </summary>
	public void SetValuesAndColors(float[] newValues, Color32[] newColors, bool anim = true)
	{
		if (newColors != null) {
			newColors.CopyTo(colors, 0);
		}
		if (newValues != null) {
			values.CopyTo(from, 0);
			newValues.CopyTo(to, 0);
			elapsed = anim ? 0f : tweenTime;
			Apply();
		}
	}

	void Update()
	{
		if (elapsed < tweenTime) {
			elapsed += Time.deltaTime;
			Apply();
		}
	}

	void Apply()
	{
		float t = tweenTime > 0f ? Mathf.Clamp01(elapsed / tweenTime) : 1f;
		for (int i = 0; i < values.Length; i++) {
			values[i] = Mathf.Lerp(from[i], to[i], t);
		}
	}
}
