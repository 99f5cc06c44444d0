/*
 * Sets NGUI label text after passing it through Util.String.ReplaceCR, and can squeeze long text
 * horizontally.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using static Util;

internal static class UILabelExtensions
{
	private const string narrowChars = "0123456789ABCDEFGHIJKLNPRSTUVXYZabcdefghijklnopqrstuvxyz ";

	public static void SetText(this UILabel label, string text)
	{
		label.text = Util.String.ReplaceCR(text);
	}

	public static void SetText(this UILabel label, string text, bool enableXScale, int maxLength)
	{
		label.SetText(text);
		text = Regex.Replace(text, "\\[[a-zA-Z0-9\\-]*\\]", string.Empty);
		// Tags like [ff0000] are stripped before counting, and characters outside narrowChars
		// count double. For example, three narrow plus two wide characters weigh 7, so with
		// maxLength 5 the x scale becomes 5/7.
		int weightedLength = text.Length;
		foreach (char c in text)
		{
			if (!narrowChars.Contains(c.ToString()))
			{
				weightedLength++;
			}
		}
		if (enableXScale && weightedLength > maxLength)
		{
			label.transform.localScale = new Vector3((float)maxLength / (float)weightedLength, 1f, 1f);
		}
		else
		{
			label.transform.localScale = Vector3.one;
		}
	}
}
