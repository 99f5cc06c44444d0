using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests
{
	// Transits and, once the scenes are asked for, makes the roots of those not cached.
	static GameObject[] Transit(string button, params string[] roots)
	{
		bool finished = false;
		SceneManager.Transit(button, false, null, null, () => finished = true);
		Assert.True(EngineLoop.RunUntil(() => !SceneManager.IsTransitBeforeWaitLoading(), 5f));
		var scenes = roots.Select(root => GameObject.Find("/" + root) ?? new GameObject(root)).ToArray();
		Assert.True(EngineLoop.RunUntil(() => finished, 5f), "transit to " + roots[0] + " did not finish");
		EngineLoop.RunFrames(3);
		return scenes;
	}

	// Job 2: an unknown name falls back to a fade to that scene; the table routes a button from the
	// shown scene, the old scene is hidden into the cache and shown again from there.
	[Fact]
	public void TransitRoutesByTableHidesAndShowsCachedScenes()
	{
		GameRun.Start();
		GameRun.CreateUi();
		var list = Transit("allItemList", "allItemList")[0];   // no row from boot: the name is the target
		Assert.Equal("allItemList", SceneManager.GetCurrentSceneName());
		Assert.Contains(EngineLoop.Logs, line => line.Contains("\"allItemList\"") && line.Contains("not shipped"));

		var debug = Transit("VGoToDebugSettings", "debugSettings")[0];
		Assert.Equal("debugSettings", SceneManager.GetCurrentSceneName());
		Assert.Equal("_allItemList", list.transform.parent.name);
		Assert.False(list.activeInHierarchy);

		Assert.Same(list, Transit("VGoToAllItemList", "allItemList")[0]);
		Assert.Null(list.transform.parent);
		Assert.True(list.activeInHierarchy);
		Assert.Equal("_debugSettings", debug.transform.parent.name);
		Assert.Equal(1, EngineLoop.Logs.Count(line => line.Contains("\"allItemList\"") && line.Contains("not shipped")));
	}

	// Job 2: a row with several targets shows the first and overlays the others; the next transit
	// takes the overlays off before the scene under them is left.
	[Fact]
	public void OverlaysComeAndGoWithTheirScene()
	{
		GameRun.Start();
		GameRun.CreateUi();
		Transit("topMenu", "topMenu");
		var scenes = Transit("VGoToVsMatch", "vsMatch", "battleVsAvatars");
		Assert.True(SceneManager.IfCurrentIs("vsMatch") && SceneManager.IfCurrentIs("battleVsAvatars"));
		Assert.Equal("battleVsAvatars", SceneManager.GetCurrentSceneName());
		Assert.True(scenes.All(s => s.activeInHierarchy));

		Transit("VGoToTopMenu", "topMenu");
		Assert.Equal("topMenu", SceneManager.GetCurrentSceneName());
		Assert.False(SceneManager.IfCurrentIs("vsMatch") || SceneManager.IfCurrentIs("battleVsAvatars"));
		Assert.True(scenes.All(s => !s.activeInHierarchy));
	}

	// Job 2 rule: a table saved with CRLF line ends and a blank row routes as the shipped one, and a
	// row's async overlay ("$x") ends its transit once that scene is there.
	[Fact]
	public void TableSavedWithCrlfRoutesAndAsyncOverlaysEnd()
	{
		GameRun.WithTable("transitions.txt", table => table.Replace("\n", "\r\n") + "\r\ntopMenu\tVGoToAsyncMatch\tvsMatch $battleVsAvatars\tfade\r\n", () => {
			GameRun.Start();
			GameRun.CreateUi();
			Transit("topMenu", "topMenu");
			var scenes = Transit("VGoToAsyncMatch", "vsMatch", "battleVsAvatars");
			Assert.True(SceneManager.IfCurrentIs("vsMatch"));
			Assert.True(scenes.All(s => s.activeInHierarchy));
			Transit("VGoToTopMenu", "topMenu");
			Assert.Equal("topMenu", SceneManager.GetCurrentSceneName());
		});
	}

	// Job 2: the first SceneMerger of the session clears the overlay and merges its scenes
	// additively; a later one merges nothing.
	[Fact]
	public void SceneMergerMergesOncePerSession()
	{
		GameRun.Start();
		var overlay = new GameObject("_overlay");
		foreach (var scenes in new[] { new[] { "common", "topMenu" }, new[] { "gacha" } }) {
			var go = new GameObject("merger");
			go.SetActive(false);
			go.AddComponent<SceneMerger>().mergeScenes = scenes;
			go.SetActive(true);
		}
		Assert.True(overlay == null);
		Assert.Contains(EngineLoop.Logs, line => line.Contains("LoadLevelAdditive(\"common\")"));
		Assert.Contains(EngineLoop.Logs, line => line.Contains("LoadLevelAdditive(\"topMenu\")"));
		Assert.DoesNotContain(EngineLoop.Logs, line => line.Contains("\"gacha\""));
	}
}
