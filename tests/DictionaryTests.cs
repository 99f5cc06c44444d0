using UnityEngine;
using Xunit;

public class DictionaryTests
{
	// A new account, then StartUp's Dictionary.Init: a fresh data folder has no dictionary, so it is
	// downloaded (the progress bar it shows is made here).
	static void Login(string name)
	{
		GameObject common = GameRun.Start();
		var bar = new GameObject("ProgressBar");
		foreach (var path in new[] { "Text", "Base/Bar", "Base/Value", "Base/Count" }) {
			GameObject parent = bar;
			foreach (var part in path.Split('/')) {
				Transform t = parent.transform.Find(part);
				parent = t != null ? t.gameObject : new GameObject(part) { transform = { parent = parent.transform } };
			}
			parent.AddComponent<UILabel>();
		}
		new GameObject("InputCanceler").AddComponent<InputCanceler>();
		common.AddComponent<ProgressBar>();
		common.AddComponent<Dictionary>();
		GameManager.player.sex = 0;
		GameManager.player.name = GameManager.playerVs.name = name;
		GameRun.Call(done => NetworkManager.Create(done));
		Dictionary.Uninitialize();
		bool ready = false;
		Dictionary.Init(() => ready = true);
		Assert.True(EngineLoop.RunUntil(() => ready, 60) && Database.CheckStored(), string.Join("\n", EngineLoop.Logs));
	}

	// Job 8: the dictionary comes from the server and the game looks words up in it; NG words are
	// censored where the game shows a reading or a word.
	[Fact]
	public void DictionaryDownloadsAndLooksUpWords()
	{
		Login("辞書");

		PlayerVs player = GameManager.playerVs;
		Assert.True(player.DoYouKnow("りんご"));
		Assert.True(player.DoYouKnow("ほっかいどうだいがく"));
		Assert.False(player.DoYouKnow("りんごあめ"));
		Assert.False(player.DoYouKnow(""));
		Assert.Equal("林檎", player.HowDoYouSay("りんご"));
		Assert.Equal("きんぎょ", player.HowDoYouRead(Dictionary.GetId("きんぎょ")));
		Assert.Equal("金魚", new WordInfo(Dictionary.GetId("きんぎょ"), "きんぎょ").GetWord());
		Assert.Equal("ＸＸ", player.HowDoYouRead("ばか"));
		Assert.Equal("ＸＸ", player.HowDoYouSay("ばか"));
		Assert.True(player.DoYouKnow("ばか"));
	}
}
