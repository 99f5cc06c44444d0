using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DownloadTests
{
	// The object at a path, made with its parents.
	static GameObject Node(string path, GameObject parent = null)
	{
		foreach (var name in path.Split('/')) {
			var go = new GameObject(name);
			go.transform.parent = parent == null ? null : parent.transform;
			parent = go;
		}
		return parent;
	}

	// A started game with the loading icon, input canceler and progress bar the downloads show,
	// logged in to a new account (the answer names the asset list's version and address).
	static GameObject StartAndLogin()
	{
		GameObject common = GameRun.Start();
		Node("LoadingIconPanel/LoadingIcon/Mask");
		Node("InputCanceler");
		var bar = Node("ProgressBar");
		Node("Text", bar).AddComponent<UILabel>();
		Node("Base/Bar", bar);
		foreach (var label in new[] { "Value", "Count" }) {
			Node(label, GameObject.Find("ProgressBar/Base")).AddComponent<UILabel>();
		}
		common.AddComponent<InputCanceler>();
		common.AddComponent<LoadingIcon>();
		common.AddComponent<ProgressBar>();
		common.AddComponent<Dictionary>();
		Dictionary.Uninitialize();
		GameManager.player.name = "アセット";
		GameRun.Call(done => NetworkManager.Create(done, false));
		return common;
	}

	// StartUp after login: the dictionary, then the asset bundles.
	static void StartUpDownloads()
	{
		bool ready = false;
		Dictionary.Init(() => ResourceManager.InitAssetBundle(() => ready = true));
		Assert.True(EngineLoop.RunUntil(() => ready, 60), string.Join("\n", EngineLoop.Logs));
	}

	// Job 26: the asset list and bundles come from the server, the version is kept, a bundle's
	// asset is loaded, a table comes row by row through DownLoader, and the next start is served
	// from the saved list and cache alone.
	[Fact]
	public void AssetBundlesDownloadAndStayCached()
	{
		GameObject common = StartAndLogin();
		StartUpDownloads();

		Assert.Equal(1, GameManager.PrefsGetInt("assetBundleVersion"));
		Assert.True(File.Exists(NetworkManager.LastLocalListFilePath));
		Assert.True(new NetworkManager.AssetBundleInfo("WordBook", 1).IsCaching());
		ReffedObject icons = ResourceManager.LoadResource("Icons");
		Assert.True(icons.loadFromAssetBundle && icons.obj is TextAsset);
		ResourceManager.UnloadResource(icons);

		var leagues = new List<string[]>();
		common.AddComponent<DownLoader>().Download("League", (IEnumerable<string> cols) => leagues.Add(cols.ToArray()));
		Assert.True(EngineLoop.RunUntil(() => EngineLoop.Logs.Contains("League finished."), 20));
		Assert.Equal(new[] { "1", "見習い" }, leagues[0].Take(2));

		string server = Environment.GetEnvironmentVariable("GAME_SERVER");
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		try {
			StartUpDownloads();
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER", server);
		}
	}

	// Job 26 rule: Boot's cache clear drops the dictionary, the saved list and the cached bundles,
	// so the next start downloads them again.
	[Fact]
	public void CacheClearForcesNewDownload()
	{
		StartAndLogin();
		StartUpDownloads();
		var wordBook = new NetworkManager.AssetBundleInfo("WordBook", 1);

		Dictionary.Uninitialize(true);
		ResourceManager.ResourcesAllClear(true);
		Assert.False(Database.CheckStored());
		Assert.False(File.Exists(NetworkManager.LastLocalListFilePath));
		Assert.False(wordBook.IsCaching());

		StartUpDownloads();
		Assert.True(Database.CheckStored());
		Assert.True(File.Exists(NetworkManager.LastLocalListFilePath));
		Assert.True(wordBook.IsCaching());
	}
}
