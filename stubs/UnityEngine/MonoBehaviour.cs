// Part of the stand-in for the Unity engine: MonoBehaviour (lifecycle state, coroutines, Invoke).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, isOn, started;

		// Brings Awake/OnEnable/OnDisable in line with the object's activity and the enabled flag.
		internal void SyncState()
		{
			if (destroyed || go == null) return;
			if (!awoken && go.activeInHierarchy) {
				awoken = true;
				EngineLoop.Send(this, "Awake");
				if (destroyed) return;
			}
			bool act = go.activeInHierarchy, on = act && enabled && awoken;
			if (on && !isOn) {
				isOn = true;
				EngineLoop.Send(this, "OnEnable");
			} else if (!on && isOn) {
				isOn = false;
				EngineLoop.Send(this, "OnDisable");
			}
			if (!go.activeInHierarchy) EngineLoop.StopRoutines(this, null);
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value != null);
			if (m == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = EngineLoop.Call(this, m, value != null ? new[] { value } : null) as IEnumerator;
			return routine == null ? null : EngineLoop.StartRoutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) { EngineLoop.StopRoutines(this, c => c.routine == routine); }
		public void StopCoroutine(string methodName) { EngineLoop.StopRoutines(this, c => c.method == methodName); }

		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time); }
		public void CancelInvoke(string methodName) { EngineLoop.invokes.RemoveAll(i => i.target == this && i.method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
