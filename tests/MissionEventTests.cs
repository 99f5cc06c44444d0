using System.Linq;
using UnityEngine;
using Xunit;

public class MissionEventTests
{
	static void NewAccount(string name)
	{
		GameRun.NewAccount(name);
		// The tables the program reads after its asset download (ResourceManager), from Resources.
		ItemManager.Load();
		VersusManager.LoadGrade();
		VersusManager.LoadLeague();
		MissionManager.LoadMission();
		GameRun.Call(done => NetworkManager.GetInfo(done));
	}

	// The matching a menu starts (VersusManager.ReadyToBattle), run until the opponent is set.
	static void Match(System.Action start)
	{
		PlayerVs before = GameManager.enemyVs;
		start();
		Assert.True(EngineLoop.RunUntil(() => GameManager.enemyVs != before || NetworkManager.HasErrorOccurred(), 20f), "no opponent");
		Assert.False(NetworkManager.HasErrorOccurred(), NetworkManager.GetLastReceived());
	}

	// A word the player completes, as InputTextVs reports it to the mission rules.
	static void Enter(Mission mission, string yomi, string word, int chain = 0, bool flash = false)
	{
		MissionManager.CheckRules(mission, MissionManager.RuleCheckAt.TextInput_Enter, new WordInfo(yomi, 0, 0, 0, 0, chain, word), flash);
	}

	// A won battle as BattleVs ends it: judged on the hit points, the mission's battle-end rules
	// checked, the result posted.
	static void Win()
	{
		GameManager.enemyVs.SetInitialDamage(1000000);
		VersusManager.Judge(false, true, false);
		if (VersusManager.IsMissionBattle()) {
			MissionManager.BattleFinished(VersusManager.mission);
			MissionManager.CheckRules(VersusManager.mission, MissionManager.RuleCheckAt.BattleEnd);
		}
		GameRun.Call(done => BattleVs.PostResult(done));
	}

	// Job 18: a mission of the card is matched, its rules judged through the battle, and the
	// success posted clears it on the card, first clear, pays the reward its dialog shows, and the
	// server keeps it.
	[Fact]
	public void MissionClearedAfterItsRulesAreMet()
	{
		NewAccount("ミッション");
		MissionMenu.SetNormalMissionCards();
		Mission mission = MissionManager.GetMission(101);
		Assert.False(mission.cleared);

		Match(() => VersusManager.StartMissionBattle(mission));
		MissionManager.CheckRules(mission, MissionManager.RuleCheckAt.BattleStart);
		foreach (string w in new[] { "りんご", "ごりら", "らっぱ" }) {
			Enter(mission, w, w);
		}
		MissionManager.CheckRules(mission, MissionManager.RuleCheckAt.TextInputEnd);
		int coins = (int)GameManager.player.status.coins;
		Win();

		Assert.True(VersusManager.Rule.IsMissionSuccess);
		Assert.True(mission.cleared);
		Assert.True(mission.IsFirstClear);
		NetworkManager.BattleReward[] rewards = NetworkManager.GetBattleRewards();
		Assert.Contains(rewards, r => mission.reward.reward.items.All(i => r.items.ContainsKey(i.Key) && r.items[i.Key] == i.Value));
		Assert.Equal(coins + rewards.Sum(r => r.coin + r.items.Where(i => i.Key == "20001").Sum(i => i.Value)), (int)GameManager.player.status.coins);
		GameRun.Call(done => NetworkManager.GetInfo(done));
		Assert.Equal(1, mission.card.eventInfo.GetCleared(mission.index));
	}

	// Job 19: the boss event's next opponent is matched; a win moves the progress to the next
	// opponent and pays the rewards the result shows, among them the reward of the opponent beaten
	// (the one VsBossEvent stamps 獲得).
	[Fact]
	public void BossEventWinAdvancesProgressAndPaysRewards()
	{
		NewAccount("イベント");
		EventManager.EventInfo ev = EventManager.GetCurrentEventInfos().First(e => e.IsGekihaBossEvent());
		Assert.Equal(0, ev.GetBossEventWinCount());

		// As EventMenu.OnClickEventMenu and VsBossEvent.OnSelectList/StartEventBattle.
		VsBossEvent.eventInfo = ev;
		VsBossEvent.battleEventRankParam = -1;
		Match(() => {
			VersusManager.SetEventId(ev.id, VsBossEvent.battleEventRankParam);
			VersusManager.SelectBattleMode(VersusManager.BattleMode.Event);
			VersusManager.ReadyToBattle(null, null, VersusManager.GoBattle);
		});
		Assert.True(VersusManager.IsEventBattle());
		int coins = (int)GameManager.player.status.coins;
		VsBossEvent.BattleWin();
		Win();

		Assert.Equal(1, ev.progress.progress);
		Assert.Equal(1, ev.GetBossEventWinCount());
		NetworkManager.BattleReward[] rewards = NetworkManager.GetBattleRewards();
		Assert.Equal(coins + rewards.Sum(r => r.coin + r.items.Where(i => i.Key == "20001").Sum(i => i.Value)), (int)GameManager.player.status.coins);
		EventManager.RewardDesc boss = ev.bossTable.GetInfo(ev.progress.progress - 1).reward;
		Assert.True(boss.IsReward());
		Assert.Contains(rewards, r => boss.items.All(i => r.items.ContainsKey(i.Key) && r.items[i.Key] == i.Value));
		GameRun.Call(done => NetworkManager.GetInfo(done));
		Assert.Equal(1, EventManager.GetInfoFromAllEvents(ev.id).progress.progress);
	}

	// Job 19: the raid's current boss is its table's row; a battle lost against it leaves the boss the
	// HP it ended with, which the raid's list reads and the next battle starts from.
	[Fact]
	public void RaidBossKeepsItsHitPointsBetweenBattles()
	{
		NewAccount("レイド");
		EventManager.EventInfo ev = EventManager.GetCurrentEventInfos().First(e => e.IsProgressRaidBattleEvent());
		EventManager.Boss.Info boss = ev.bossTable.GetInfo(0);
		System.Action start = () => { // as VsBossRaidEvent.OnSelectList/StartEventBattle on the current row
			VersusManager.SetEventId(ev.id, -1);
			VersusManager.SelectBattleMode(VersusManager.BattleMode.Event);
			VersusManager.ReadyToBattle(null, null, VersusManager.GoBattle);
		};
		Match(start);
		Assert.Equal(boss.charName, GameManager.enemyVs.name);
		Assert.Equal(boss.initHP, GameManager.enemyVs.HitPoint);

		GameManager.enemyVs.SetInitialDamage(GameManager.enemyVs.Damage + 700);
		GameManager.playerVs.SetInitialDamage(1000000);
		VersusManager.Judge(false, true, false);
		GameRun.Call(done => BattleVs.PostResult(done));
		Assert.Equal(0, ev.progress.progress);
		Assert.Equal(boss.initHP - 700, ev.progress.battles[boss.rank.ToString()].Last().hp);
		Match(start);
		Assert.Equal(boss.initHP - 700, GameManager.enemyVs.HitPoint);
	}

	// Job 19 rules: event progress. The boss table shown for the event ends on its boss; progress
	// past the end stays on the last row and completes the event; a boss event without a loop counts
	// at most its params wins; a panel's clear count grows with each success and drops to 0 on a failure.
	[Fact]
	public void EventProgressRules()
	{
		NewAccount("進行");
		EventManager.EventInfo ev = EventManager.GetCurrentEventInfos().First(e => e.IsGekihaBossEvent());
		EventManager.Boss.BossTable table = ev.bossTable;
		Assert.True(ev.IsGekihaBossNonLoop());
		Assert.True(table.infos.Last().IsBoss());
		Assert.False(EventManager.IsComplete(ev));

		ev.progress.progress = table.infos.Length + 2;
		Assert.Same(table.infos.Last(), table.GetInfo(ev.progress.progress));
		Assert.True(EventManager.IsComplete(ev));
		Assert.Equal(ev.paramsAsInt, ev.GetBossEventWinCount());

		ev.SetCleared(4, true);
		ev.SetCleared(4, true);
		Assert.Equal(new[] { 0, 0, 0, 0, 2 }, ev.progress.cleared);
		ev.SetCleared(4, false);
		Assert.Equal(0, ev.GetCleared(4));
		Assert.Equal(0, ev.GetCleared(9));
	}

	static Mission Begin(int id)
	{
		Mission mission = MissionManager.GetMission(id);
		mission.Reset();
		MissionManager.SetupMatch(mission);
		return mission;
	}

	static MissionRule.Result Rule(Mission mission, int type)
	{
		return mission.rules.Single(r => r.ruleType.id == type).result;
	}

	// Job 18 rules: each kind is judged at its point of the battle. Word counts (by length, last
	// letter, length of three, flash, chain) succeed once reached; limits on resets fail as soon as
	// passed, word limits succeed at the end of input; panels left, AP and the result are judged at
	// the end; a rule once judged stays; the mission succeeds only when every rule did.
	[Fact]
	public void MissionRulesJudgeTheBattle()
	{
		GameRun.Start();
		MissionManager.LoadMission();
		var ok = MissionRule.Result.Success;
		var failed = MissionRule.Result.Failed;

		Mission m = Begin(102); // 2 short, 2 middle, 1 long
		Enter(m, "いぬ", "犬");
		Enter(m, "ねこ", "猫");
		Enter(m, "かたつむり", "蝸牛");
		Enter(m, "あさがお", "朝顔");
		Assert.Equal(ok, Rule(m, 15));
		Assert.Equal(MissionRule.Result.None, Rule(m, 16));
		Enter(m, "おおかまきり", "大蟷螂");
		Enter(m, "しりとりあそびうた", "尻取り遊び歌");
		Assert.Equal(new[] { ok, ok, ok }, m.rules.Select(r => r.result).ToArray());
		Assert.True(MissionManager.IsSuccess(m));

		m = Begin(107); // text hidden, ends with る, 2 words of 3 letters, 1 by flash
		MissionManager.CheckRules(m, MissionManager.RuleCheckAt.BattleStart);
		Assert.Equal(ok, Rule(m, 1));
		Enter(m, "さくら", "桜");
		Assert.False(MissionManager.IsSuccess(m));
		Enter(m, "かえる", "蛙", flash: true);
		Assert.True(MissionManager.IsSuccess(m));

		m = Begin(104); // 5 letters erased, at most 3 erasures, at most 10 words, half the panels left
		for (int i = 0; i < 4; i++) {
			MissionManager.CheckRules(m, MissionManager.RuleCheckAt.TextInput_Reset);
		}
		Assert.Equal(failed, Rule(m, 3));
		Assert.Equal(MissionRule.Result.None, Rule(m, 2));
		MissionManager.CheckRules(m, MissionManager.RuleCheckAt.TextInput_Reset);
		MissionManager.CheckRules(m, MissionManager.RuleCheckAt.TextInputEnd);
		MissionManager.BattleFinished(m);
		MissionManager.CheckRules(m, MissionManager.RuleCheckAt.BattleEnd);
		Assert.Equal(new[] { ok, failed, ok, ok }, m.rules.Select(r => r.result).ToArray());
		Assert.False(MissionManager.IsSuccess(m));

		m = Begin(103); // a chain of 2, 1000 TP, 500 AP
		Enter(m, "あめ", "雨", chain: 2);
		Assert.Equal(MissionRule.Result.None, Rule(m, 8));
		Enter(m, "めだか", "目高", chain: 3);
		Assert.Equal(ok, Rule(m, 8));
		MissionManager.CheckRules(m, MissionManager.RuleCheckAt.BattleEnd);
		Assert.Equal(failed, Rule(m, 7));

		m = Begin(101); // 3 words, a win: lost on time
		VersusManager.Judge(true, false, false);
		MissionManager.CheckRules(m, MissionManager.RuleCheckAt.BattleEnd);
		Assert.Equal(failed, Rule(m, 1000));

		m = Begin(101); // won on hit points when time ran out: exactly the win the rule asks for
		VersusManager.LoadLeague();
		GameManager.enemyVs.SetLeagueId(1);
		GameManager.enemyVs.SetInitialDamage(1000000);
		VersusManager.Judge(false, false, false);
		MissionManager.CheckRules(m, MissionManager.RuleCheckAt.BattleEnd);
		Assert.Equal(ok, Rule(m, 1000));
	}
}
