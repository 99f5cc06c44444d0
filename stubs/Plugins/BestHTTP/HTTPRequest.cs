// Stand-in for the BestHTTP plugin's HTTPRequest: a real HTTP call made on a background thread to
// $GAME_SERVER, its callback run on the engine's main thread. It is also the coroutine that waits for it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post }

	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest : IEnumerator
	{
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		readonly OnRequestFinishedDelegate callback;
		HttpWebRequest web;
		bool done;

		readonly Uri uri;
		readonly HTTPMethods method;
		readonly TimeSpan timeout = TimeSpan.FromSeconds(60);

		public byte[] RawData { get; set; }
		public TimeSpan ConnectTimeout { get; set; }
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			this.method = method;
			this.callback = callback;
			ConnectTimeout = TimeSpan.FromSeconds(20);
		}

		public void SetHeader(string name, string value)
		{
			headers[name] = value;
		}

		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Queued;
			Uri target = Locations.Server(uri);
			if (target == null) {
				EngineLoop.Post(() => Finish(HTTPRequestStates.Error, null, Locations.Unreachable(uri)));
				return this;
			}
			State = HTTPRequestStates.Processing;
			EngineLoop.RunInBackground(() => Run(target));
			return this;
		}

		void Run(Uri target)
		{
			HTTPRequestStates state = HTTPRequestStates.Finished;
			HTTPResponse response = null;
			Exception error = null;
			try {
				web = (HttpWebRequest)WebRequest.Create(target);
				web.Method = method.ToString().ToUpperInvariant();
				web.Timeout = (int)(ConnectTimeout + timeout).TotalMilliseconds;
				web.ReadWriteTimeout = (int)timeout.TotalMilliseconds;
				web.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
				// A caller's Accept-Encoding header is dropped in this stub, and the decompression
				// set above chooses the encoding, whereas BestHTTP sends the headers as they were
				// set.
				foreach (var kv in headers) {
					if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
						web.ContentType = kv.Value;
					} else if (string.Equals(kv.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) {
						web.UserAgent = kv.Value;
					} else if (!string.Equals(kv.Key, "Accept-Encoding", StringComparison.OrdinalIgnoreCase)) {
						web.Headers[kv.Key] = kv.Value;
					}
				}
				if (RawData != null) {
					web.ContentLength = RawData.Length;
					using (var s = web.GetRequestStream()) {
						s.Write(RawData, 0, RawData.Length);
					}
				}
				HttpWebResponse res;
				try {
					res = (HttpWebResponse)web.GetResponse();
				} catch (WebException e) {
					if (e.Response == null) { throw; }
					res = (HttpWebResponse)e.Response;
				}
				using (res) {
					response = new HTTPResponse((int)res.StatusCode, res.Headers, ReadAll(res.GetResponseStream()));
				}
			} catch (WebException e) {
				error = e;
				state = e.Status == WebExceptionStatus.Timeout ? HTTPRequestStates.TimedOut
					: e.Status == WebExceptionStatus.RequestCanceled ? HTTPRequestStates.Aborted : HTTPRequestStates.Error;
			} catch (Exception e) {
				error = e;
				state = HTTPRequestStates.Error;
			}
			EngineLoop.Post(() => Finish(state, response, error));
		}

		static byte[] ReadAll(Stream s)
		{
			using (var ms = new MemoryStream()) {
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}

		void Finish(HTTPRequestStates state, HTTPResponse response, Exception error)
		{
			if (done) { return; }
			done = true;
			State = state;
			Exception = error;
			if (callback != null) { callback(this, response); }
		}

		public void Abort()
		{
			if (done || State < HTTPRequestStates.Queued) { return; }
			var w = web;
			if (w != null) { w.Abort(); }
			EngineLoop.Post(() => Finish(HTTPRequestStates.Aborted, null, null));
		}

		// As a coroutine the request waits until it has ended.
		public object Current { get { return null; } }
		public bool MoveNext() { return !done; }
		public void Reset() { }
	}
}
