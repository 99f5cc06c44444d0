// Part of the stand-ins, linked into the engine and the server: where the project's files are
// (the GAME_RESOURCES setting of the README).
using System;
using System.IO;

internal static class Locations
{
	static string found;

	// GAME_RESOURCES, else the first 002_part/Resources above the current or the program's directory.
	public static string Resources {
		get {
			string env = Environment.GetEnvironmentVariable("GAME_RESOURCES");
			return !string.IsNullOrEmpty(env) ? env : found ?? (found = Find("002_part/Resources"));
		}
	}

	// The first file or folder of that relative path walking up from the current directory, then from the program's.
	public static string Find(string relative)
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
			for (var d = new DirectoryInfo(start); d != null; d = d.Parent) {
				string p = Path.Combine(d.FullName, relative);
				if (File.Exists(p) || Directory.Exists(p)) return p;
			}
		return null;
	}
}
