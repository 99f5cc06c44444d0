// The start: does the Unity player's part and no more. It creates the first scene's common objects
// with the project's own managers, runs the engine stand-in's frame loop in real time and prints
// the log, until the game quits. Usage: Host.exe [--seconds S | --frames N] (stops earlier).
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	static int Main(string[] args)
	{
		float seconds = float.MaxValue;
		int frames = int.MaxValue;
		for (int i = 0; i + 1 < args.Length; i++) {
			if (args[i] == "--seconds") { seconds = float.Parse(args[i + 1]); }
			if (args[i] == "--frames") { frames = int.Parse(args[i + 1]); }
		}

		CreateCommon();

		var clock = Stopwatch.StartNew();
		double last = 0;
		for (int frame = 0; frame < frames && clock.Elapsed.TotalSeconds < seconds && !EngineLoop.QuitRequested; frame++) {
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.Tick((float)(now - last));
			last = now;
			Thread.Sleep(33);
		}
		return 0;
	}

	// The objects of the "common" scene that the code finds by path (common/SFX/..., the web view on
	// common) and the managers that live on it from the start (Dictionary's Update drives its download).
	public static GameObject CreateCommon()
	{
		var common = new GameObject("common");
		var sfx = new GameObject("SFX");
		sfx.transform.parent = common.transform;
		foreach (var name in new[] { "Counter", "Hit0", "Hit1", "Hit2", "Hit3", "Read" }) {
			var child = new GameObject(name);
			child.transform.parent = sfx.transform;
			child.AddComponent<AudioSource>();
		}
		foreach (var name in new[] { "CameraBg", "CameraChara" }) {
			var camera = new GameObject(name);
			camera.transform.parent = common.transform;
			camera.AddComponent<Camera>();
		}
		common.AddComponent<WebViewObject>();
		common.AddComponent<GameManager>();
		common.AddComponent<NetworkManager>();
		common.AddComponent<MusicPlayer>();
		common.AddComponent<Dictionary>();
		common.AddComponent<SceneManager>();
		return common;
	}
}
