using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class VersusTests
{
	// The input phase's words, BattleVs' replay of both sides' attacks and its judge, then the
	// result as BattleResult posts it.
	static void Fight(params string[] words)
	{
		PlayerVs player = GameManager.playerVs, enemy = GameManager.enemyVs;
		foreach (var word in words) {
			player.Said(word, InputTextVs.frames);
		}
		player.SetupBattle();
		enemy.SetupBattle();
		List<BattleSequence> sequences = BattleSequence.Unite(player, enemy).ToList();
		BattleSequence.AdjustTime(ref sequences);
		sequences.ForEach(s => s.Attack());
		VersusManager.Judge(!sequences.Any(s => s.IsPlayerSide() && s.IsAttack()), player.Defeated() || enemy.Defeated(), false);
	}

	static void PostResult()
	{
		GameRun.Call(done => BattleVs.PostResult(done));
	}

	static readonly string[] Words = { "りんご", "ごりら", "らっぱ", "ぱんだ", "だちょう", "からす", "すいか", "かめ", "めがね", "ねこ", "こども", "もも" };

	// Job 10: LeagueMenu's point bonus info, then a ranking match: a battle coin is taken and the
	// rival is another player's last battle (its ghost) in the player's league; at half gauge it is
	// no grade battle. A rannyu call pays its cost and matches against its event's league instead.
	[Fact]
	public void RankingMatchFindsAnotherPlayersGhost()
	{
		GameRun.Login("ライバル");
		GameRun.Match();
		Fight();
		PostResult();
		GameRun.Login("挑戦者");
		GameRun.Call(done => NetworkManager.RankingMatchInfo(done));
		Assert.Equal(0, (int)GameManager.playerVs.battlePoint);
		Assert.Equal(100, NetworkManager.nextBp);
		int coins = GameManager.playerVs.GetVsCoins();

		GameRun.Match();

		Assert.Equal(coins - 1, GameManager.playerVs.GetVsCoins());
		Assert.Equal("ライバル", GameManager.enemyVs.name);
		Assert.Equal(GameManager.playerVs.League.id, GameManager.enemyVs.League.id);
		Assert.False(VersusManager.IsGradeUpBattle() || VersusManager.IsGradeDownBattle() || VersusManager.IsRannyuBattle());

		GameRun.Call(done => NetworkManager.GetInfo(done));
		EventManager.EventInfo rannyu = EventManager.GetCurrentCanCallRannyuEventInfos().First();
		int gems = GameManager.playerVs.GetGems();
		GameRun.Call(done => NetworkManager.RankingMatching(false, rannyu.id, done));
		Assert.True(VersusManager.IsRannyuBattle());
		Assert.Equal(gems - rannyu.costAmount, GameManager.playerVs.GetGems());
		Assert.Equal(rannyu.league, GameManager.enemyVs.League.id);
	}

	// Battle coins count alike on both sides: four by time, one taken per matching, as the server's
	// answer gives them; with none left the game's own check stops the matching.
	[Fact]
	public void BattleCoinsCountAlikeOnBothSides()
	{
		GameRun.NewAccount("コイン");
		EventManager.UpdateVsCoinRecoverSpeed(); // as the top menu does
		for (int n = 3; n >= 0; n--) {
			GameRun.Call(done => NetworkManager.RankingMatching(false, 0, done));
			Assert.Equal(n, GameManager.playerVs.GetVsCoins());
		}
		Assert.False(VersusManager.CheckVsCoins());
	}

	// Job 12: a loss pays the entry bonus and lowers the grade gauge; each win pays its coins and
	// battle points, adds its score to the week's and fills the gauge; a win at a full gauge
	// promotes to the grade BattleResult announces, and a doubled bet doubles the points; a loss at
	// an empty gauge demotes.
	[Fact]
	public void ResultsPayRewardsAndMoveTheGrade()
	{
		GameRun.Login("控え");
		GameRun.Match();
		int coins = (int)GameManager.player.status.coins;
		Fight();
		PostResult();
		Assert.Equal(VersusManager.WinLoseStatus.Lose, VersusManager.GetWinLoseStatus());
		Assert.Equal("参加ボーナス", NetworkManager.GetBattleRewards().Single().name);
		Assert.Equal(coins + 20, (int)GameManager.player.status.coins);
		Assert.Equal(2, (int)GameManager.playerVs.battlePoint);
		Assert.Equal(0.25f, GameManager.playerVs.Ratio);

		GameRun.Login("昇格");
		coins = (int)GameManager.player.status.coins;
		GameRun.Match();
		Fight(Words);
		PostResult();
		Assert.Equal(VersusManager.WinLoseStatus.GreatWin, VersusManager.GetWinLoseStatus());
		Assert.Equal("勝利ボーナス", NetworkManager.GetBattleRewards().Single().name);
		Assert.Equal(coins + 100, (int)GameManager.player.status.coins);
		Assert.Equal(10, (int)GameManager.playerVs.battlePoint);
		Assert.True(GameManager.playerVs.WeeklyAP > 0 && GameManager.playerVs.WeeklyAP == (int)GameManager.playerVs.AP);
		Assert.Equal(0.84f, GameManager.playerVs.Ratio, 3);
		GameRun.Match();
		Fight(Words);
		PostResult();
		Assert.Equal(1f, GameManager.playerVs.Ratio);

		VersusManager.Grade grade = VersusManager.GetCurrentGrade();
		GameRun.Match(true);
		Fight(Words);
		Assert.True(VersusManager.IsGradeUpBattle());
		Assert.Equal(VersusManager.UpDownStatus.up, VersusManager.GetUpDownStatus());
		VersusManager.Grade upper = VersusManager.GetUpperGrade(grade);
		PostResult();
		Assert.Same(upper, VersusManager.GetCurrentGrade());
		Assert.Equal(0.5f, GameManager.playerVs.Ratio);
		Assert.Equal(40, (int)GameManager.playerVs.battlePoint);

		GameRun.Call(done => NetworkManager.RecoverVs(0, done)); // the four coins spent, refilled for gems
		for (int i = 0; i < 2; i++) {
			GameRun.Match();
			Fight();
			PostResult();
		}
		Assert.Equal(0f, GameManager.playerVs.Ratio);
		GameRun.Match();
		Fight();
		Assert.True(VersusManager.IsGradeDownBattle());
		Assert.Equal(VersusManager.UpDownStatus.down, VersusManager.GetUpDownStatus());
		PostResult();
		Assert.Same(grade, VersusManager.GetCurrentGrade());
	}
}
