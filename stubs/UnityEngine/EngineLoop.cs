// Part of the stand-in for the Unity engine: the headless frame loop (stand-in only API) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal sealed class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float at;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Queue<Action> posted = new Queue<Action>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static readonly List<string> logLines = new List<string>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrameEnd;
		static int busy;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Every line written through Debug since the start or the last Reset.</summary>
		public static string[] Logs { get { lock (logLines) return logLines.ToArray(); } }

		/// <summary>Runs an action on the main thread at the start of the next frame (thread-safe).</summary>
		public static void Post(Action action) { lock (posted) posted.Enqueue(action); }

		/// <summary>Runs work on a background thread; while any runs, RunFrames/RunUntil keep real-time pace.</summary>
		public static void RunInBackground(Action work)
		{
			Interlocked.Increment(ref busy);
			ThreadPool.QueueUserWorkItem(_ => {
				try { work(); } catch (Exception e) { Debug.LogException(e); } finally { Interlocked.Decrement(ref busy); }
			});
		}

		public static void Tick(float deltaSeconds)
		{
			Time.Advance(deltaSeconds);
			RunPosted();
			RunStarts();
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.isOn && mb.started) Send(mb, "Update");
			RunInvokes();
			RunRoutines(false);
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.isOn && mb.started) Send(mb, "LateUpdate");
			RunRoutines(true);
			RunDestroys();
		}

		public static void RunFrames(int n, float dt = 1f / 30f)
		{
			for (int i = 0; i < n; i++) PacedTick(dt);
		}

		public static bool RunUntil(Func<bool> done, float timeoutSeconds, float dt = 1f / 30f)
		{
			for (float t = 0f; !done(); t += dt) {
				if (t >= timeoutSeconds) return false;
				PacedTick(dt);
			}
			return true;
		}

		// Frames run as fast as they can, but at real-time pace while background work is running.
		static void PacedTick(float dt)
		{
			if (Volatile.Read(ref busy) > 0) {
				int wait = (int)((lastFrameEnd + dt - clock.Elapsed.TotalSeconds) * 1000);
				if (wait > 0) Thread.Sleep(Math.Min(wait, (int)(dt * 1000)));
			}
			Tick(dt);
			lastFrameEnd = clock.Elapsed.TotalSeconds;
		}

		/// <summary>Destroys every object and clears the engine's static state.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.transform.parentT == null) DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			invokes.Clear();
			routines.Clear();
			destroyQueue.Clear();
			lock (posted) posted.Clear();
			lock (logLines) logLines.Clear();
			QuitRequested = false;
			Time.ResetTime();
			Application.ResetState();
			PlayerPrefs.ResetState();
		}

		internal static void WriteLog(string line)
		{
			Console.WriteLine(line);
			lock (logLines) logLines.Add(line);
		}

		static void RunPosted()
		{
			Action[] actions;
			lock (posted) { actions = posted.ToArray(); posted.Clear(); }
			foreach (Action a in actions) {
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8; pass++) {
				MonoBehaviour[] pending = behaviours.Where(b => b.isOn && !b.started).ToArray();
				if (pending.Length == 0) return;
				foreach (MonoBehaviour mb in pending) {
					if (mb.started || !mb.isOn) continue;
					mb.started = true;
					Send(mb, "Start");
				}
			}
		}

		// Calls a lifecycle message if the behaviour declares it (private ones too); an IEnumerator Start runs as a coroutine.
		internal static void Send(MonoBehaviour mb, string message)
		{
			MethodInfo m = FindMethod(mb.GetType(), message, false);
			if (m == null) return;
			var routine = Call(mb, m, null) as IEnumerator;
			if (routine != null && message == "Start") StartRoutine(mb, routine, null);
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
				// When no method has the wanted parameter count, the other one is taken, so a
				// one-parameter Update or Start is called by Call with the parameter type's
				// default value, while Unity reports a script error that the message cannot take
				// parameters.
				found = ms.FirstOrDefault(m => m.GetParameters().Length == (withArg ? 1 : 0)) ?? ms.FirstOrDefault();
			}
			methods[key] = found;
			return found;
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 1 && args == null)
				args = new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
			else if (ps.Length == 0)
				args = null;
			try {
				return m.Invoke(mb, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException(e);
			}
			return null;
		}

		internal static void SyncTree(GameObject root)
		{
			foreach (GameObject g in GameObject.Subtree(root))
				foreach (Component c in g.components.ToArray()) {
					var mb = c as MonoBehaviour;
					if (mb != null) mb.SyncState();
				}
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) {
				Debug.LogError("Coroutine couldn't be started: routine is null");
				return null;
			}
			if (owner.go == null || !owner.go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine, method = method };
			routines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			c.inner = null;
			bool more = false;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
			}
			if (!more || c.owner.destroyed) {
				c.done = true;
				return;
			}
			object y = c.current = c.routine.Current;
			if (y is WaitForSeconds)
				c.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator && !(y is CustomYieldInstruction))
				c.inner = StartRoutine(c.owner, (IEnumerator)y, null);
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object y = c.current;
			if (y is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (y is WaitForSeconds) return Time.time >= c.resumeAt;
			if (y is Coroutine) return ((Coroutine)y).done;
			if (c.inner != null) return c.inner.done;
			if (y is CustomYieldInstruction) return !((CustomYieldInstruction)y).keepWaiting;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			return true;
		}

		static void RunRoutines(bool endOfFrame)
		{
			foreach (Coroutine c in routines.ToArray())
				if (!c.done && Ready(c, endOfFrame)) Advance(c);
			routines.RemoveAll(c => c.done);
		}

		internal static void StopRoutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in routines)
				if (c.owner == (object)owner && !c.done && (match == null || match(c))) Stop(c);
		}

		static void Stop(Coroutine c)
		{
			c.done = true;
			if (c.inner != null) Stop(c.inner);
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float time)
		{
			if (FindMethod(target.GetType(), method, false) == null) {
				Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			invokes.Add(new Invocation { target = target, method = method, at = Time.time + time });
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray()) {
				if (i.target.destroyed) { invokes.Remove(i); continue; }
				if (Time.time < i.at || !invokes.Contains(i)) continue;
				invokes.Remove(i);
				Call(i.target, FindMethod(i.target.GetType(), i.method, false), null);
			}
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void RunDestroys()
		{
			for (int pass = 0; pass < 8; pass++) {
				KeyValuePair<Object, float>[] due = destroyQueue.Where(d => d.Value <= Time.time).ToArray();
				if (due.Length == 0) return;
				destroyQueue.RemoveAll(d => d.Value <= Time.time);
				foreach (KeyValuePair<Object, float> d in due) DestroyNow(d.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			var g = obj as GameObject;
			if (g != null) {
				List<GameObject> tree = GameObject.Subtree(g);
				foreach (GameObject x in tree) x.dying = true;
				foreach (GameObject x in tree) SyncTreeNode(x);
				foreach (GameObject x in tree)
					foreach (Component c in x.components.ToArray()) EndComponent(c);
				foreach (GameObject x in tree) {
					x.destroyed = true;
					objects.Remove(x);
				}
				Transform p = g.transform.parentT;
				if (p != null) p.children.Remove(g.transform);
				g.transform.parentT = null;
				return;
			}
			var comp = obj as Component;
			if (comp is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			} else if (comp != null) {
				var mb = comp as MonoBehaviour;
				if (mb != null && mb.isOn) {
					mb.isOn = false;
					Send(mb, "OnDisable");
				}
				EndComponent(comp);
				if (comp.go != null) comp.go.components.Remove(comp);
			} else {
				obj.destroyed = true;
			}
		}

		static void SyncTreeNode(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb != null) mb.SyncState();
			}
		}

		static void EndComponent(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb != null) {
				StopRoutines(mb, null);
				invokes.RemoveAll(i => i.target == (object)mb);
				if (mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		internal static void DestroyScene()
		{
			foreach (GameObject g in objects.ToArray())
				if (g.transform.parentT == null && !g.dontDestroy) QueueDestroy(g, 0f);
		}

		internal static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.destroyed || !mb.go.activeInHierarchy) continue;
				MethodInfo m = FindMethod(mb.GetType(), message, arg != null);
				if (m != null) Call(mb, m, arg != null ? new[] { arg } : null);
			}
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// realtimeSinceStartup grows by the simulated dt of each Tick and not by wall-clock time
		/// as in Unity, so a frame that finishes in a millisecond still adds its full dt, e.g. 1/30
		/// s.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			realtimeSinceStartup += dt;
			// deltaTime is dt times timeScale with no upper limit, whereas Unity caps deltaTime at
			// Time.maximumDeltaTime (a third of a second by default); a Tick of 2 seconds at
			// timeScale 1 moves time forward by 2 here but by about 0.333 in Unity.
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void ResetTime()
		{
			time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
