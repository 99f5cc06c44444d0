using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests
{
	// The fade and slide effect objects (two tweens each: out, in) that SceneChangeEffect finds.
	static void CreateEffects()
	{
		foreach (var name in new[] { "ScFadeAlpha", "ScSlideLeft" }) {
			var go = new GameObject(name);
			for (int i = 0; i < 2; i++) {
				var child = new GameObject(name + i);
				child.transform.parent = go.transform;
				child.AddComponent<TweenAlpha>().duration = 0.3f;
			}
		}
		new GameObject("effect").AddComponent<SceneChangeEffect>();
	}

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

	// Job 2: the table routes a button from the shown scene, the old scene is hidden into the cache,
	// an unknown name falls back to a fade to that scene, and a cached scene is shown again.
	[Fact]
	public void TransitRoutesByTableHidesAndShowsCachedScenes()
	{
		GameRun.Start();
		System.Console.Error.WriteLine("DBG phase=" + typeof(SceneManager).GetField("transitPhase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null) + " model=" + ModelManager.PlayerModel.IsAnyLoading() + " res=" + ResourceManager.IsLoading() + " pause=" + SceneManager.IsPauseTransit + " bg=" + BgManager.IsChangingBg);
		CreateEffects();
		var boot = new GameObject("boot");
		EngineLoop.RunFrames(2);

		var startUp = Transit("VGoToStartUp", "startUp")[0];
		Assert.Equal("startUp", SceneManager.GetCurrentSceneName());
		Assert.Equal("_boot", boot.transform.parent.name);
		Assert.False(boot.activeInHierarchy);
		Assert.Contains(EngineLoop.Logs, line => line.Contains("\"startUp\"") && line.Contains("not shipped"));

		// No row for "boot" from startUp: the name itself is the target.
		Assert.Same(boot, Transit("boot", "boot")[0]);
		Assert.Null(boot.transform.parent);
		Assert.True(boot.activeInHierarchy);
		Assert.Equal("_startUp", startUp.transform.parent.name);
		Assert.Equal("boot", SceneManager.GetCurrentSceneName());
	}

	// Job 2: a row with several targets shows the first and overlays the others; the next transit
	// takes the overlays off before the scene under them is left.
	[Fact]
	public void OverlaysComeAndGoWithTheirScene()
	{
		GameRun.Start();
		CreateEffects();
		new GameObject("boot");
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
}
