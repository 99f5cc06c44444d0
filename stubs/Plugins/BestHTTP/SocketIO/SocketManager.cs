// Stand-in for the BestHTTP plugin's Socket.IO SocketManager: holds one Socket per namespace and the
// client id they share; speaks the plain HTTP polling protocol of the stand-in server at $GAME_SERVER.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace BestHTTP.SocketIO
{
	public class SocketManager
	{
		public enum States { Closed, Open }

		readonly Uri uri;
		readonly Dictionary<string, Socket> sockets = new Dictionary<string, Socket>();
		internal readonly string Sid = Guid.NewGuid().ToString("N");

		public States State { get; private set; }

		public SocketManager(Uri uri)
		{
			this.uri = uri;
			State = States.Closed;
		}

		public void Open()
		{
			if (State == States.Open) { return; }
			State = States.Open;
			foreach (var s in sockets.Values) { s.Connect(); }
		}

		public void Close()
		{
			foreach (var s in sockets.Values.ToList()) { s.Disconnect(); }
			State = States.Closed;
		}

		public Socket GetSocket(string nsp)
		{
			Socket s;
			if (!sockets.TryGetValue(nsp, out s)) { s = sockets[nsp] = new Socket(this, nsp); }
			if (State == States.Open) { s.Connect(); }
			return s;
		}

		internal void Remove(Socket s)
		{
			sockets.Remove(s.Nsp);
		}

		// One call of the wire protocol: "connect", "emit", "poll", "disconnect" under the socket
		// URL's path (".../socket.io/"), sent to $GAME_SERVER. Throws on any failure.
		internal string Call(string action, string query, string body)
		{
			string path = uri.AbsolutePath.TrimEnd('/');
			if (!path.EndsWith("/socket.io")) { path += "/socket.io"; }
			var target = Locations.Server(new Uri(uri, path + "/" + action + query));
			if (target == null) { throw Locations.Unreachable(uri); }
			var web = (HttpWebRequest)WebRequest.Create(target);
			web.Timeout = 15000;
			if (body != null) {
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				web.Method = "POST";
				web.ContentType = "application/json; charset=utf-8";
				web.ContentLength = bytes.Length;
				using (var s = web.GetRequestStream()) { s.Write(bytes, 0, bytes.Length); }
			}
			using (var res = (HttpWebResponse)web.GetResponse())
			using (var r = new StreamReader(res.GetResponseStream(), Encoding.UTF8)) {
				return r.ReadToEnd();
			}
		}
	}
}
