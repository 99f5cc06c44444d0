// Stand-in for the game's server: the HTTP listener on 127.0.0.1, the router and Main. Downloads and
// the duel socket go to Content.Handle; every other "POST /{api}?uuid=.." is answered by the method
// named like the API (Api.cs), the body and the answer being Codec.Encode(json) as UTF-16BE bytes.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;

public partial class Server
{
	// A 1x1 PNG for the banner and slot images the answers point at (/img/...).
	static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

	HttpListener listener;
	readonly object gate = new object();

	public string Url { get; private set; }

	public static Server Start(int port = 0)
	{
		if (port == 0) {
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		var server = new Server { Url = "http://127.0.0.1:" + port, listener = new HttpListener() };
		server.listener.Prefixes.Add(server.Url + "/");
		server.listener.Start();
		server.Accept();
		return server;
	}

	public static void Main(string[] args)
	{
		int i = Array.IndexOf(args, "--port");
		Server server = Start(i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : 0);
		Console.WriteLine("GAME_SERVER=" + server.Url);
		Thread.Sleep(Timeout.Infinite);
	}

	void Accept()
	{
		try {
			listener.BeginGetContext(ar => {
				HttpListenerContext ctx;
				try {
					ctx = listener.EndGetContext(ar);
				} catch (Exception) {
					return; // stopped
				}
				Accept();
				Serve(ctx);
			}, null);
		} catch (Exception) {
			// stopped
		}
	}

	void Serve(HttpListenerContext ctx)
	{
		try {
			if (Content.Handle(ctx)) {
				return;
			}
			string path = ctx.Request.Url.AbsolutePath, name = path.Trim('/');
			MethodInfo api = ctx.Request.HttpMethod == "POST" && name.Length > 0 && char.IsLower(name[0]) ?
				GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Account), typeof(JsonData) }, null) : null;
			byte[] body = new byte[0];
			if (api != null) {
				string text;
				using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.BigEndianUnicode)) {
					text = reader.ReadToEnd();
				}
				JsonData q = JsonMapper.ToObject(Codec.Decode(text));
				// The debug screen's forced timeout: the request asks to be answered "delay" ms late.
				if (q.IsObject && q.ContainsKey("delay") && q["delay"].IsInt && (int)q["delay"] > 0) {
					Thread.Sleep((int)q["delay"]);
				}
				string answer = Answer(api, q);
				body = api.Name == "gemInfo" ? Encoding.UTF8.GetBytes(answer) : Encoding.BigEndianUnicode.GetBytes(Codec.Encode(answer));
			} else if (Regex.IsMatch(path, @"^/ClientData/tickerinfo(_test)?\.txt$")) {
				body = Encoding.UTF8.GetBytes(Ticker());
			} else if (path.StartsWith("/img/")) {
				body = Png;
			} else {
				ctx.Response.StatusCode = 404;
			}
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		} catch (Exception e) {
			Console.Error.WriteLine(e);
			ctx.Response.Abort();
		}
	}

	// Runs one API under the state lock: its answer with result {code, msg}, or the raw text it returns.
	string Answer(MethodInfo api, JsonData q)
	{
		lock (gate) {
			object r = null;
			int code = 0;
			string msg = string.Empty;
			try {
				r = api.Invoke(this, new object[] { Who(api.Name, q), q });
			} catch (Exception e) {
				var error = (e as TargetInvocationException)?.InnerException as ApiError ?? e as ApiError;
				if (error == null) {
					throw;
				}
				code = error.Code;
				msg = error.Message;
			}
			if (r is string) {
				return (string)r;
			}
			JsonData res = r == null ? new JsonData() : J(r);
			res["result"] = J(new { code, msg });
			return res.ToJson();
		}
	}

	class ApiError : Exception
	{
		public readonly int Code;

		public ApiError(int code, string msg) : base(msg)
		{
			Code = code;
		}
	}
}
