// Part of the stand-in for the Unity engine: GameObject (components, activation, lookup, messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroy;
		internal bool dying;
		readonly Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			tr = new Transform();
			Attach(tr);
			EngineLoop.objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws a UnityException when the tag
		/// is not defined in the tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy {
			get { return activeSelfValue && !dying && !destroyed && (tr.parentT == null || tr.parentT.go.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			// On a destroyed object this returns silently, while Unity throws a
			// MissingReferenceException for any use of a destroyed GameObject.
			if (activeSelfValue == value || destroyed) return;
			activeSelfValue = value;
			EngineLoop.SyncTree(this);
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			var mb = c as MonoBehaviour;
			if (mb != null) EngineLoop.behaviours.Add(mb);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			// Only RequireComponent is honoured; DisallowMultipleComponent is not checked, so a
			// second copy of such a component is added where Unity refuses it.
			foreach (RequireComponentAttribute rc in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			var mb = c as MonoBehaviour;
			if (mb != null) mb.SyncState();
			return c;
		}

		// Type looked up by class name in the loaded assemblies (the engine's own in UnityEngine).
		public Component AddComponent(string className)
		{
			Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className, false) ?? a.GetType("UnityEngine." + className, false)).FirstOrDefault(x => x != null);
			if (t == null) {
				Debug.LogError("AddComponent: class '" + className + "' not found");
				return null;
			}
			return AddComponent(t);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var found = new List<Component>();
			Collect(this, type, includeInactive, found);
			return found.ToArray();
		}
		static void Collect(GameObject g, Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			found.AddRange(g.components.Where(type.IsInstanceOfType));
			foreach (Transform child in g.tr.children) Collect(child.go, type, includeInactive, found);
		}

		// Lookup of active objects by name or path ("a/b/c"); null when missing.
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string[] parts = name.TrimStart('/').Split('/');
			bool rootOnly = name.StartsWith("/");
			foreach (GameObject g in EngineLoop.objects.ToArray()) {
				if (g.destroyed || g.name != parts[0] || !g.activeInHierarchy || (rootOnly && g.tr.parentT != null)) continue;
				if (parts.Length == 1) return g;
				Transform t = g.tr.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			var list = new List<GameObject> { root };
			for (int i = 0; i < list.Count; i++)
				foreach (Transform c in list[i].tr.children) list.Add(c.go);
			return list;
		}

		static bool Deliver(GameObject g, string methodName, object value)
		{
			bool any = false;
			foreach (Component c in g.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				MethodInfo m = EngineLoop.FindMethod(mb.GetType(), methodName, value != null);
				if (m == null) continue;
				any = true;
				EngineLoop.Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
			return any;
		}
	}
}
