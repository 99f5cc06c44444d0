using UnityEngine;

internal static class ColorExtensions
{
	public static Color ScaleRGB(this Color color, float scale)
	{
		// Alpha is left unchanged; only the color channels are scaled.
		color.r *= scale;
		color.g *= scale;
		color.b *= scale;
		return color;
	}
}
