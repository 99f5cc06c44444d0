using UnityEngine;

internal static class ColorExtensions
{
	/// <summary>
	/// Sets the color channels from 0-255 values; alpha is kept.
	/// </summary>
	public static Color SetFromRgb8(this Color color, int r, int g, int b)
	{
		return new Color(r / 255f, g / 255f, b / 255f, color.a);
	}

	public static Color ScaleRGB(this Color color, float scale)
	{
		// Alpha is left unchanged; only the color channels are scaled.
		color.r *= scale;
		color.g *= scale;
		color.b *= scale;
		return color;
	}
}
