// Part of the stand-in for the Unity engine: Resources (text assets and placeholder prefabs from the Resources folder) and TextAsset.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string root = Locations.Resources;
			if (root == null || string.IsNullOrEmpty(path)) return null;
			string dir = Path.GetDirectoryName(Path.Combine(root, path));
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f).FirstOrDefault();
			return file == null ? null : Asset(Path.GetFileName(file), File.ReadAllBytes(file), systemTypeInstance);
		}

		// A shipped file is a TextAsset, or a blank texture when a texture is asked for; a .prefab file is a prefab.
		internal static Object Asset(string file, byte[] bytes, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			if (Path.GetExtension(file) == ".prefab") return type == null || type.IsAssignableFrom(typeof(GameObject)) ? Prefab(name, new TextAsset(bytes).text) : null;
			if (type == null || type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(bytes) { name = name };
			if (type.IsAssignableFrom(typeof(Texture2D))) return new Texture2D(2, 2) { name = name };
			return null;
		}

		// A placeholder prefab, one object a line: its path under the root ("." the root; parents first), then its
		// components, each followed by its field=path settings (a GameObject field gets the object at that path).
		// Like a prefab asset it is outside the scene: nothing of it runs until it is instantiated.
		static GameObject Prefab(string name, string text)
		{
			var root = new GameObject(name) { activeSelfValue = false };
			string[][] lines = text.Split('\n').Select(l => l.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0).ToArray();
			Func<string, GameObject> at = p => p == "." ? root : root.transform.Find(p).gameObject;
			foreach (string[] w in lines.Where(w => w[0] != ".")) {
				int slash = w[0].LastIndexOf('/');
				new GameObject(w[0].Substring(slash + 1)).transform.SetParent(slash < 0 ? root.transform : at(w[0].Substring(0, slash)).transform);
			}
			foreach (string[] w in lines) {
				Component c = null;
				foreach (string t in w.Skip(1)) {
					int eq = t.IndexOf('=');
					if (eq < 0) { c = at(w[0]).AddComponent(t); continue; }
					c.GetType().GetField(t.Substring(0, eq), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, at(t.Substring(eq + 1)));
				}
			}
			foreach (GameObject g in GameObject.Subtree(root)) {
				EngineLoop.objects.Remove(g);
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>()) EngineLoop.behaviours.Remove(mb);
			}
			root.activeSelfValue = true;
			return root;
		}

		public static void UnloadAsset(Object assetToUnload) { }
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
