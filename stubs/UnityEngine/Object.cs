// Part of the stand-in for the Unity engine: the base Object with Unity's null semantics, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = Interlocked.Increment(ref lastId);
		string objName = "";
		internal bool destroyed;

		public string name {
			get { var c = this as Component; return c != null && c.go != null ? c.go.name : objName; }
			set { var c = this as Component; if (c != null && c.go != null) c.go.name = value; else objName = value; }
		}

		public HideFlags hideFlags { get; set; }

		public override int GetHashCode() { return id; }
		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && !this; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj, float t = 0f) { if (obj) EngineLoop.QueueDestroy(obj, t); }
		public static void DestroyObject(Object obj, float t = 0f) { Destroy(obj, t); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { if (obj) EngineLoop.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).go : null);
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in EngineLoop.objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }
		public static Object Instantiate(Object original) { return Clone(original, null, null); }

		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var comp = original as Component;
			GameObject srcGo = original as GameObject ?? (comp != null ? comp.go : null);
			if (srcGo == null) {
				// Copied member by member, so reference fields are shared with the original; Unity
				// clones by serialization, so serialized lists and arrays become new copies.
				var copy = (Object)original.MemberwiseClone();
				copy.id = Interlocked.Increment(ref lastId);
				copy.objName = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(srcGo, null, map);
			root.name = srcGo.name + "(Clone)";
			root.transform.localPosition = position ?? srcGo.transform.position;
			root.transform.localRotation = rotation ?? srcGo.transform.rotation;
			root.transform.localScale = srcGo.transform.lossyScale;
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
			EngineLoop.SyncTree(root);
			return comp != null ? map[comp] : root;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go.activeSelfValue = src.activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			Transform st = src.transform, t = go.transform;
			map[src] = go;
			map[st] = t;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour) ((Behaviour)nc).enabledValue = ((Behaviour)c).enabledValue;
				go.Attach(nc);
				map[c] = nc;
			}
			foreach (Transform child in st.children.ToArray()) CloneTree(child.go, t, map);
			return go;
		}

		// Fields are copied shallowly; references into the cloned tree point at the clones.
		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			// Every instance field below MonoBehaviour is copied, private and non-serialized ones
			// included; Unity's Instantiate copies only serialized fields and leaves the others at
			// their defaults.
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object, mapped;
			if (o != null) return map.TryGetValue(o, out mapped) ? mapped : o;
			var arr = v as Array;
			if (arr != null && arr.Rank == 1 && !arr.GetType().GetElementType().IsValueType) {
				var copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			var list = v as IList;
			if (list != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in list) copy.Add(Remap(e, map));
				return copy;
			}
			return v;
		}
	}

	[Flags]
	public enum HideFlags { None = 0, HideAndDontSave = 61 }
}
