// Part of the stand-in for the Unity engine: AssetBundle read from a zip (one entry per asset) and Caching of downloaded bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
		readonly Dictionary<string, string> files = new Dictionary<string, string>();

		internal static AssetBundle FromZip(byte[] data, string source)
		{
			try {
				var ab = new AssetBundle { name = source };
				using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries) {
						if (e.FullName.EndsWith("/")) continue;
						using (Stream s = e.Open())
						using (var ms = new MemoryStream()) {
							s.CopyTo(ms);
							ab.entries[Path.GetFileNameWithoutExtension(e.Name)] = ms.ToArray();
							ab.files[Path.GetFileNameWithoutExtension(e.Name)] = e.Name;
						}
					}
				return ab;
			} catch (Exception e) {
				Debug.LogError("The asset bundle '" + source + "' can't be loaded: " + e.Message);
				return null;
			}
		}

		// A bundle of a single entry has it as its main asset; a sound file (.ogg, .wav, .mp3) is an AudioClip.
		public Object mainAsset {
			get {
				if (entries.Count != 1) return null;
				string name = entries.Keys.First();
				return new[] { ".ogg", ".wav", ".mp3" }.Contains(Path.GetExtension(files[name])) ? new AudioClip { name = name } : Load(name);
			}
		}

		public bool Contains(string name) { return entries.ContainsKey(name); }
		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type)
		{
			byte[] b;
			return name != null && entries.TryGetValue(name, out b) ? Resources.Asset(files[name], b, type) : null;
		}

		/// <summary>
		/// The argument is ignored: entries are dropped but assets already loaded stay, as Unity
		/// does only when false is passed.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { entries = new Dictionary<string, byte[]>(); }
	}

	public static class Caching
	{
		/// <summary>
		/// This is always true in this stub, while Unity can report false until its cache is ready.
		/// </summary>
		public static bool ready { get { return true; } }

		static string Folder {
			get {
				string p = Path.Combine(Application.persistentDataPath, "AssetCache");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		internal static string FileFor(string url, int version)
		{
			using (SHA1 sha = SHA1.Create()) {
				string h = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
				return Path.Combine(Folder, h + "_" + version + ".bundle");
			}
		}

		public static bool IsVersionCached(string url, int version) { return File.Exists(FileFor(url, version)); }

		public static bool CleanCache()
		{
			foreach (string f in Directory.GetFiles(Folder)) File.Delete(f);
			return true;
		}
	}
}
