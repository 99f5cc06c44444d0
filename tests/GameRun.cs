// Starts the program as the host does (the common objects with the managers) against the stand-in
// server, and runs the managers' calls to their end on the engine's frame loop.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameRun
{
	static Server server;

	public static Server Server { get { return server; } }

	// A fresh engine and data folder, then the first scene's objects as the host creates them.
	public static GameObject Start()
	{
		if (server == null) {
			server = Server.Start();
			Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
		}
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH",
			Path.Combine(Path.GetTempPath(), "wordbattle-tests", Guid.NewGuid().ToString("N")));
		NetworkManager.ResetError();
		GameObject common = Program.CreateCommon();
		EngineLoop.RunFrames(2);
		return common;
	}

	// Runs a NetworkManager call, handing it the callback that ends the wait; fails on an error.
	public static void Call(Action<Action> call, float timeoutSeconds = 20f)
	{
		bool done = false;
		call(() => done = true);
		bool ended = EngineLoop.RunUntil(() => done || NetworkManager.HasErrorOccurred(), timeoutSeconds);
		Assert.False(NetworkManager.HasErrorOccurred(), NetworkManager.GetLastAPI() + ": " + NetworkManager.GetLastReceived());
		Assert.True(ended, "no answer to " + NetworkManager.GetLastAPI());
	}
}
