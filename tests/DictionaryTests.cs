using UnityEngine;
using Xunit;

public class DictionaryTests
{
	// A new account, then StartUp's Dictionary.Init: a fresh data folder has no dictionary, so it is
	// downloaded.
	static void Login(string name)
	{
		GameRun.NewAccount(name);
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
