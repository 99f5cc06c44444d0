// Part of the stand-in for the Unity engine: WWW over real HTTP, every absolute http(s) address sent to $GAME_SERVER.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly ManualResetEvent finished = new ManualResetEvent(false);
		volatile bool done;
		volatile HttpWebRequest request;
		byte[] data = new byte[0];
		string err;
		Dictionary<string, string> respHeaders = new Dictionary<string, string>();
		AssetBundle bundle;
		string cacheFile;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var h = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
			EngineLoop.RunInBackground(() => Fetch(postData, h));
		}

		WWW(string url, string cacheFile)
		{
			this.url = url;
			this.cacheFile = cacheFile;
		}

		// Reads (url, version) from the cache when there, else downloads and caches it.
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0)
		{
			// The crc argument is ignored here; Unity checks a nonzero crc against the downloaded
			// content before loading it.
			string file = Caching.FileFor(url, version);
			var w = new WWW(url, file);
			if (File.Exists(file)) {
				w.data = File.ReadAllBytes(file);
				w.Finish();
			} else {
				EngineLoop.RunInBackground(() => w.Fetch(null, new Dictionary<string, string>()));
			}
			return w;
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		/// <summary>
		/// Jumps from 0 to 1 at the end, while Unity reports partial progress as data arrives.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public override bool keepWaiting { get { return !done; } }

		// null until the download ends; reading the content before the end waits for it.
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { Wait(); return data; } }
		public string text {
			get {
				Wait();
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}
		public Dictionary<string, string> responseHeaders { get { return respHeaders; } }
		public AssetBundle assetBundle {
			get {
				Wait();
				if (bundle == null && err == null && data.Length > 0) bundle = AssetBundle.FromZip(data, url);
				return bundle;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		public void Dispose()
		{
			HttpWebRequest r = request;
			if (r != null && !done) r.Abort();
		}

		void Wait() { if (!done) finished.WaitOne(); }

		void Finish()
		{
			done = true;
			finished.Set();
		}

		void Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try {
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
					data = File.ReadAllBytes(new Uri(url).LocalPath);
					return;
				}
				var req = (HttpWebRequest)WebRequest.Create(Rewrite(url));
				request = req;
				req.Timeout = 60000;
				req.AutomaticDecompression = DecompressionMethods.None;
				req.Method = postData != null ? "POST" : "GET";
				foreach (KeyValuePair<string, string> kv in headers) SetHeader(req, kv.Key, kv.Value);
				if (postData != null) {
					if (req.ContentType == null) req.ContentType = "application/x-www-form-urlencoded";
					req.ContentLength = postData.Length;
					using (Stream s = req.GetRequestStream()) s.Write(postData, 0, postData.Length);
				}
				HttpWebResponse resp;
				try {
					resp = (HttpWebResponse)req.GetResponse();
				} catch (WebException e) {
					resp = e.Response as HttpWebResponse;
					if (resp == null) throw;
				}
				using (resp) {
					var h = new Dictionary<string, string>();
					h["STATUS"] = "HTTP/" + resp.ProtocolVersion + " " + (int)resp.StatusCode + " " + resp.StatusDescription;
					foreach (string k in resp.Headers.AllKeys) h[k.ToUpperInvariant()] = resp.Headers[k];
					using (Stream s = resp.GetResponseStream())
					using (var ms = new MemoryStream()) {
						s.CopyTo(ms);
						data = ms.ToArray();
					}
					respHeaders = h;
					int code = (int)resp.StatusCode;
					if (code < 200 || code >= 300) err = code + " " + resp.StatusDescription;
					else if (cacheFile != null) File.WriteAllBytes(cacheFile, data);
				}
			} catch (Exception e) {
				err = e.Message;
			} finally {
				request = null;
				Finish();
			}
		}

		static void SetHeader(HttpWebRequest req, string key, string value)
		{
			try {
				switch (key.ToLowerInvariant()) {
				case "content-type": req.ContentType = value; break;
				case "user-agent": req.UserAgent = value; break;
				case "accept": req.Accept = value; break;
				case "content-length": break;
				default: req.Headers[key] = value; break;
				}
			} catch (ArgumentException) {
			}
		}

		// Absolute http(s) addresses go to $GAME_SERVER, keeping path and query.
		internal static Uri Rewrite(string address)
		{
			return Locations.Server(new Uri(address)) ?? throw new WebException("Cannot resolve destination host (GAME_SERVER is not set)");
		}

		// application/x-www-form-urlencoded over UTF-8.
		public static string EscapeURL(string s)
		{
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s)) {
				char c = (char)b;
				if (b < 128 && (char.IsLetterOrDigit(c) || "*-._".IndexOf(c) >= 0)) sb.Append(c);
				else if (c == ' ') sb.Append('+');
				else sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
	}
}
