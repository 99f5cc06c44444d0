// Part of the stand-in for the Unity engine: screen, input, device info, animator, colliders, ScriptableObject, Android bridge (plain values).
using System;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 640 by 1136 here, while Unity reports the real screen or window
		/// size.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	// No device input in the headless engine.
	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetKeyDown(KeyCode key) { return false; }
	}

	public enum KeyCode { Escape = 27, UpArrow = 273, DownArrow = 274 }

	public static class SystemInfo
	{
		public static string operatingSystem { get { return "Android OS (headless)"; } }
		public static string deviceModel { get { return "Headless"; } }
		public static int systemMemorySize { get { return 2048; } }
		public static string processorType { get { return Environment.Is64BitProcess ? "x86_64" : "x86"; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
	}

	public class ScriptableObject : Object { }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>
		/// Always misses and leaves hitInfo empty, unlike Unity, which tests the ray against the
		/// collider's shape.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
	}

	public struct RaycastHit { }

	public class Animator : Behaviour
	{
		AnimatorStateInfo state;
		readonly System.Collections.Generic.Dictionary<string, float> floats = new System.Collections.Generic.Dictionary<string, float>();

		public int layerCount { get { return 1; } }

		// Without animation clips, a played state is finished at once.
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { state = new AnimatorStateInfo(stateName, 1f); }
		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) { Play(stateName, layer, normalizedTime); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
		public bool IsInTransition(int layerIndex) { return false; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
		/// <summary>
		/// SetInteger and SetBool drop their values here, while Unity stores them as animator
		/// parameters.
		/// </summary>
		public void SetInteger(string name, int value) { }
		public void SetBool(string name, bool value) { }
	}

	// Legacy animation: without clips, a played animation is over at once.
	public class Animation : Behaviour
	{
		public bool isPlaying { get { return false; } }
		public bool Play() { return true; }
		public bool Play(string animation) { return true; }
	}

	public class ParticleSystem : Component
	{
		public float emissionRate { get; set; } = 10f;
	}

	public struct AnimatorStateInfo
	{
		readonly string stateName;

		internal AnimatorStateInfo(string name, float time) { stateName = name; normalizedTime = time; }

		public float normalizedTime { get; private set; }
		public bool loop { get { return false; } }
		public bool IsName(string name) { return stateName == name; }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
	}
}
