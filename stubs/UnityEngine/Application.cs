// Part of the stand-in for the Unity engine: Application (paths, platform, level loading without scenes, quit).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>
		/// This is always Android here, unlike Unity, which reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string loadedLevelName { get; private set; } = "";
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static string persistentDataPath {
			get {
				// Unlike Unity, this stub takes the folder from GAME_DATA_PATH when it is set.
				string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(p))
					p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "wordbattle");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		// No scene is shipped: level loads load nothing and say so.
		public static void LoadLevel(string name)
		{
			Debug.Log("Application.LoadLevel(\"" + name + "\"): scene is not shipped; nothing loaded");
			EngineLoop.DestroyScene();
			loadedLevelName = name;
		}

		public static void LoadLevelAdditive(string name)
		{
			Debug.Log("Application.LoadLevelAdditive(\"" + name + "\"): scene is not shipped; nothing loaded");
			loadedLevelName = name;
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			LoadLevelAdditive(name);
			return new AsyncOperation { finished = true };
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			if (!EngineLoop.QuitRequested) EngineLoop.Broadcast("OnApplicationQuit", null);
			EngineLoop.QuitRequested = true;
		}

		internal static void ResetState() { loadedLevelName = ""; }
	}

	public enum RuntimePlatform { Android = 11 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1 }
}
