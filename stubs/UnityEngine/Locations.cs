// Part of the stand-ins, linked into the engine, the plugins and the server: where the project's files
// and the game server are (the GAME_RESOURCES and GAME_SERVER settings of the README).
using System;
using System.IO;
using System.Net;

internal static class Locations
{
	static string found;

	// GAME_RESOURCES, else the first Resources folder above the current or the program's directory.
	public static string Resources {
		get {
			string env = Environment.GetEnvironmentVariable("GAME_RESOURCES");
			return !string.IsNullOrEmpty(env) ? env : found ?? (found = Find("Resources"));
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

	// $GAME_SERVER with the path and query of an absolute http(s) address: the stand-in clients send
	// every request there. Null when GAME_SERVER is unset or not an absolute URL.
	public static Uri Server(Uri uri)
	{
		string server = Environment.GetEnvironmentVariable("GAME_SERVER");
		Uri baseUri;
		return string.IsNullOrEmpty(server) || !Uri.TryCreate(server, UriKind.Absolute, out baseUri) ? null : new Uri(server.TrimEnd('/') + uri.PathAndQuery);
	}

	// BestHTTP's error for a request when no game server is configured.
	public static Exception Unreachable(Uri uri)
	{
		return new WebException("Network unreachable: no game server configured (GAME_SERVER) for " + uri.Host, WebExceptionStatus.ConnectFailure);
	}
}
