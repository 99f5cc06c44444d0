using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DownloadTests
{
	// Job 26: the asset list and bundles come from the server, the version is kept, a bundle's
	// asset is loaded, a table comes row by row through DownLoader, and the next start is served
	// from the saved list and cache alone.
	[Fact]
	public void AssetBundlesDownloadAndStayCached()
	{
		GameRun.NewAccount("アセット");   // the answer names the asset list's version and address
		GameRun.LoadTables();

		Assert.Equal(1, GameManager.PrefsGetInt("assetBundleVersion"));
		Assert.True(File.Exists(NetworkManager.LastLocalListFilePath));
		Assert.True(new NetworkManager.AssetBundleInfo("WordBook", 1).IsCaching());
		ReffedObject icons = ResourceManager.LoadResource("Icons");
		Assert.True(icons.loadFromAssetBundle && icons.obj is TextAsset);
		ResourceManager.UnloadResource(icons);

		var leagues = new List<string[]>();
		GameObject.Find("common").AddComponent<DownLoader>().Download("League", (IEnumerable<string> cols) => leagues.Add(cols.ToArray()));
		Assert.True(EngineLoop.RunUntil(() => EngineLoop.Logs.Contains("League finished."), 20));
		Assert.Equal(new[] { "1", "見習い" }, leagues[0].Take(2));
		Assert.Equal("IconAll2", ResourceManager.GetFileName("Asset/IconAll2", true));

		string server = Environment.GetEnvironmentVariable("GAME_SERVER");
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		try {
			GameRun.LoadTables();
			// a newer list announced but out of reach: the cached list serves, the version stays
			typeof(NetworkManager).GetProperty("NewAssetBundleVersion").SetValue(null, 2);
			GameRun.LoadTables();
			Assert.Equal(1, GameManager.PrefsGetInt("assetBundleVersion"));
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER", server);
		}
	}

	// Job 26 rule: Boot's cache clear drops the dictionary, the saved list and the cached bundles,
	// so the next start downloads them again.
	[Fact]
	public void CacheClearForcesNewDownload()
	{
		GameRun.NewAccount("アセット");
		GameRun.LoadTables();
		var wordBook = new NetworkManager.AssetBundleInfo("WordBook", 1);

		Dictionary.Uninitialize(true);
		ResourceManager.ResourcesAllClear(true);
		Assert.False(Database.CheckStored());
		Assert.False(File.Exists(NetworkManager.LastLocalListFilePath));
		Assert.False(wordBook.IsCaching());

		GameRun.LoadTables();
		Assert.True(Database.CheckStored());
		Assert.True(File.Exists(NetworkManager.LastLocalListFilePath));
		Assert.True(wordBook.IsCaching());
	}
}
