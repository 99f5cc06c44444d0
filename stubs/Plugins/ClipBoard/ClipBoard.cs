// Stand-in for the native clipboard plugin: there is no device clipboard here; the text is logged.
using UnityEngine;

public static class ClipBoard
{
	public static void ExportString(string text)
	{
		Debug.Log("ClipBoard.ExportString: " + text);
	}
}
