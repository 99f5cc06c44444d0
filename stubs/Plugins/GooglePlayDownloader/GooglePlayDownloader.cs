// Stand-in for the Google Play expansion-file (OBB) downloader plugin: the expansion storage is a
// folder under Application.persistentDataPath, and the fetch writes a blank main file there.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "obb")).FullName;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return Existing(Path.Combine(expansionFilePath, "main.obb"));
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return Existing(Path.Combine(expansionFilePath, "patch.obb"));
	}

	public static void FetchOBB()
	{
		File.WriteAllBytes(Path.Combine(GetExpansionFilePath(), "main.obb"), new byte[0]);
	}

	static string Existing(string file)
	{
		return File.Exists(file) ? file : null;
	}
}
