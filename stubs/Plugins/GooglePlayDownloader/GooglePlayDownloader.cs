// Stand-in for the Google Play expansion-file (OBB) downloader plugin: this is not an Android device,
// so there is no expansion storage (null path) and nothing to fetch.
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static void FetchOBB()
	{
		Debug.Log("GooglePlayDownloader.FetchOBB: not on Android, nothing to fetch");
	}
}
