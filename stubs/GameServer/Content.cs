// Stand-in for the game's server: the downloads (dictionary bundle, asset bundle list and bundles,
// Resources text files) and the duel socket relay. Bundles are zip archives, one entry per asset.
// duelMatching answers url = "<server url>/socket.io" and roomKey = SocketRelay.OpenRoom(param);
// login/info answer dictionary = { ver, url = "<server url>/Dic/130CowKBV8/" } (any ver works).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LitJson;

public static class Content
{
	// The bundles the asset list names; each is fetched as "<name>_r001.unity3d".
	static readonly string[] ListedBundles = { "Root", "WordBook", "Icons", "IconAll2" };

	public static bool Handle(HttpListenerContext ctx)
	{
		string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
		string name = path.Substring(path.LastIndexOf('/') + 1);
		byte[] body = null;
		Match m;
		if (path.StartsWith("/socket.io/")) {
			JsonData msg;
			if (ctx.Request.HttpMethod == "GET") {
				msg = new JsonData();
				msg["sid"] = ctx.Request.QueryString["sid"];
				msg["nsp"] = ctx.Request.QueryString["nsp"];
			} else {
				using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) {
					msg = JsonMapper.ToObject(reader.ReadToEnd());
				}
			}
			body = Encoding.UTF8.GetBytes(SocketRelay.Handle(name, msg));
		} else if (Regex.IsMatch(name, @"^dics\d+a\.unity3d$")) {
			body = DicBundle.Get();
		} else if (Regex.IsMatch(name, @"^_asset_bundle_file_list_\d+\.txt$")) {
			body = Encoding.UTF8.GetBytes(string.Concat(ListedBundles.Select(b => b + "\t1\n")));
		} else if ((m = Regex.Match(name, @"^(\w+?)(_r\d+|_\d+a)?\.unity3d$")).Success) {
			body = Bundle(m.Groups[1].Value);
		} else if (path.StartsWith("/Resources/") && Locations.Resources != null) {
			string file = Directory.GetFiles(Locations.Resources).FirstOrDefault(f => Path.GetFileName(f) == name || Path.GetFileNameWithoutExtension(f) == name);
			body = file == null ? null : File.ReadAllBytes(file);
		}
		if (body == null) {
			return false;
		}
		ctx.Response.ContentType = name.EndsWith(".unity3d") ? "application/octet-stream" : "application/json; charset=utf-8";
		ctx.Response.ContentLength64 = body.Length;
		ctx.Response.OutputStream.Write(body, 0, body.Length);
		ctx.Response.Close();
		return true;
	}

	// Each bundle has a blank main entry under its own name (music: <name>.ogg); "Root" adds every
	// text asset of Resources, a bundle named after a Resources subfolder its files.
	static byte[] Bundle(string name)
	{
		string dir = Locations.Resources;
		string sub = dir == null ? null : name == "Root" ? dir : Path.Combine(dir, name);
		var files = sub != null && Directory.Exists(sub) ? Directory.GetFiles(sub) : new string[0];
		return Zip(new[] { new KeyValuePair<string, byte[]>(name + (name.StartsWith("BGM_") ? ".ogg" : string.Empty), new byte[0]) }
			.Concat(files.Select(f => new KeyValuePair<string, byte[]>(Path.GetFileName(f), File.ReadAllBytes(f)))));
	}

	public static byte[] Zip(IEnumerable<KeyValuePair<string, byte[]>> entries)
	{
		var ms = new MemoryStream();
		using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
			foreach (var e in entries) {
				using (var s = zip.CreateEntry(e.Key).Open()) {
					s.Write(e.Value, 0, e.Value.Length);
				}
			}
		}
		return ms.ToArray();
	}
}
