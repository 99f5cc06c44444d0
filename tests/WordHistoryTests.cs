using System.Linq;
using UnityEngine;
using Xunit;

public class WordHistoryTests
{
	// Job 13: the words of a posted battle come back as the history, newest first, and as the
	// history book; a word book made from them (WordHistoryVs' favourites) is saved with its title
	// and comes back from vsWordHis with its trends, and hints its best word for a typed kana when
	// the panel holds the rest of its letters (the voiced mark is the dakuon key's). An NG title is
	// refused with 6021, as VsMenu's rename handles it.
	[Fact]
	public void HistoryAndWordBooksAreSavedAndGiveHints()
	{
		GameRun.Login("単語帳", false);
		PlayerVs player = GameManager.playerVs;
		VersusManager.SelectBattleMode(VersusManager.BattleMode.Ranking);
		GameRun.Call(done => VersusManager.ReadyToBattle(null, null, done));
		VersusManager.SetupMatch(null);
		player.SetupMatch(null);
		foreach (var word in new[] { "りんご", "ごりら", "こーひー" }) {
			player.Said(word, InputTextVs.frames);
		}
		VersusManager.Judge(false, false, false);
		GameRun.Call(done => BattleVs.PostResult(done));

		GameRun.Call(done => NetworkManager.WordHisVs(done));
		Assert.Equal(new[] { "こーひー", "ごりら", "りんご" }, GameManager.WordHistoryVs.GetHistories().Select(h => h.yomi));
		Assert.Equal(new[] { "こーひー", "ごりら", "りんご" }, player.HistoryBook.ToArray());

		player.SetWordBook(new WordBook(player.HistoryBook.ToArray()) { Title = "のみもの" }, 0);
		GameRun.Call(done => NetworkManager.SaveWordsVs(done));
		player.SetWordBook(new WordBook(), 0);
		GameRun.Call(done => NetworkManager.WordHisVs(done));
		WordBook book = player.GetWordBook();
		Assert.Equal("のみもの", book.Title);
		Assert.Equal(new[] { "こーひー", "ごりら", "りんご" }, book.ToArray());
		Assert.Equal(new[] { 0, 7, 2, 3, 0, 0 }, player.GetTrends());

		Assert.Equal("ごりら", book.GetHintWord("こ", "りらーひ".ToList(), 2, 10));
		Assert.Equal("こーひー", book.GetHintWord("こ", "ーひ".ToList(), 2, 10));
		Assert.Equal(new[] { "ごりら" }, book.GetHintWords("ご", "りらーひ".ToList(), 2, 3));
		Assert.Empty(book.GetHintWords("り", "かさ".ToList(), 2, 10));
		// A hint continues the input: the input's last letter stands at the same place in the word.
		Assert.Equal(new[] { "りんご" }, book.GetHintWords("りん", "んこ".ToList(), 2, 10));
		Assert.Empty(book.GetHintWords("ら", "こりら".ToList(), 2, 10));
		Assert.Empty(book.GetHintWords("ごら", "りら".ToList(), 2, 10));

		bool refused = false;
		NetworkManager.RegisterErrorHandler(6021, () => { NetworkManager.ResetError(); refused = true; });
		book.Title = "ばか";
		NetworkManager.SaveWordsVs();
		Assert.True(EngineLoop.RunUntil(() => refused, 10));
		GameRun.Call(done => NetworkManager.WordHisVs(done));
		Assert.Equal("のみもの", player.GetWordBook().Title);
	}
}
