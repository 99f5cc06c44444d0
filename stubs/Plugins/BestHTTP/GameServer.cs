// Stand-in for BestHTTP's addressing: every absolute http/https request goes to $GAME_SERVER instead
// of the URL's own host, keeping path and query (see the shared settings).
using System;

namespace BestHTTP
{
	internal static class GameServer
	{
		// Null when GAME_SERVER is unset or not an absolute URL.
		public static Uri Rewrite(Uri uri)
		{
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			Uri baseUri;
			if (string.IsNullOrEmpty(server) || !Uri.TryCreate(server, UriKind.Absolute, out baseUri)) {
				return null;
			}
			return new Uri(server.TrimEnd('/') + uri.PathAndQuery);
		}

		public static Exception Unreachable(Uri uri)
		{
			return new System.Net.WebException("Network unreachable: no game server configured (GAME_SERVER) for " + uri.Host,
				System.Net.WebExceptionStatus.ConnectFailure);
		}
	}
}
