// Part of the stand-in for the Unity engine: Resources (text assets from 002_part/Resources) and TextAsset.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static string found;

		// GAME_RESOURCES, else the first 002_part/Resources above the current or the assembly's directory.
		static string Folder {
			get {
				string env = Environment.GetEnvironmentVariable("GAME_RESOURCES");
				if (!string.IsNullOrEmpty(env)) return env;
				if (found != null) return found;
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
						string p = Path.Combine(d.FullName, "002_part", "Resources");
						if (Directory.Exists(p)) return found = p;
					}
				return null;
			}
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string root = Folder;
			if (root == null || string.IsNullOrEmpty(path)) return null;
			string dir = Path.GetDirectoryName(Path.Combine(root, path));
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f).FirstOrDefault();
			return file == null ? null : Asset(name, File.ReadAllBytes(file), systemTypeInstance);
		}

		// A shipped file is a TextAsset, or a blank texture when a texture is asked for.
		internal static Object Asset(string name, byte[] bytes, Type type)
		{
			if (type == null || type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(bytes) { name = name };
			if (type.IsAssignableFrom(typeof(Texture2D))) return new Texture2D(2, 2) { name = name };
			return null;
		}

		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { finished = true }; }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] data) { this.data = data; }

		public byte[] bytes { get { return data; } }
		public string text {
			get {
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}
		public override string ToString() { return text; }
	}
}
