// Part of the stand-in for the Unity engine: yield instructions, Coroutine and AsyncOperation.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal object current;
		internal float resumeAt;
		internal Coroutine inner;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	// A finished operation held with allowSceneActivation = false is not done until it is allowed.
	public class AsyncOperation : YieldInstruction
	{
		internal bool finished;
		public bool isDone { get { return finished && allowSceneActivation; } }
		public bool allowSceneActivation { get; set; } = true;
	}
}
