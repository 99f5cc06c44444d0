using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
	static GameObject Child(GameObject parent, string name)
	{
		return new GameObject(name) { transform = { parent = parent.transform } };
	}

	// A ranking battle against a known rival: a new account's wordless result (its ghost, the next
	// player's opponent), then the player's account matched against it.
	static void StartBattle(string name)
	{
		GameRun.Login(name + "の相手");
		GameRun.Match();
		VersusManager.Judge(true, false, false);
		GameRun.Call(done => BattleVs.PostResult(done));
		GameRun.Login(name);
		GameRun.Match();
		Assert.Equal(name + "の相手", GameManager.enemyVs.name);
	}

	// The battle's input panel as InputTextVs and InitInputPanelVs find it: the text button with its
	// labels, the 25 letter buttons and the dakuon key; InitInputPanelVs.Start deals the first theme.
	static InputTextVs InputPanel()
	{
		new GameObject("textInputPanelVs").AddComponent<InitInputPanelVs>();
		var button = new GameObject("TextInputButton");
		Child(button, "Label").AddComponent<UILabel>();
		Child(button, "HintLabel").AddComponent<UILabel>();
		Child(button, "Kettei").AddComponent<UISprite>();
		for (int i = 0; i < 25; i++) {
			var key = new GameObject(string.Format("InputButton{0}{1}", i / 5 + 1, i % 5 + 1));
			Child(key, "Label").AddComponent<UILabel>();
			Child(key, "Background").AddComponent<UISprite>();
			Child(key, "FavWordHint");
		}
		button.AddComponent<UIButton>();
		var input = button.AddComponent<InputTextVs>();
		var dakuon = new GameObject("FuncButton01");
		Child(dakuon, "Label").AddComponent<UILabel>();
		dakuon.AddComponent<EachButtonVs>();
		EngineLoop.RunFrames(1);
		return input;
	}

	// The OK button; returns the next theme once the panel has settled.
	static string Enter(InputTextVs input, string text = null)
	{
		if (text != null) {
			input.SetHead(text);
		}
		input.SendMessage("OnPress", true);
		EngineLoop.RunFrames(30);
		return input.GetText();
	}

	// Job 9 (input) and the chain rules: the next head is the last kana, the long-vowel mark skipped
	// and a small kana read large; a word ending in ん draws a new head; an unknown or repeated word
	// is refused. The dakuon key steps a kana through its voiced and small forms.
	[Fact]
	public void EnteredWordsChainFromTheirTail()
	{
		StartBattle("しりとり");
		InputTextVs input = InputPanel();
		Assert.Equal(1, input.GetText().Length);

		Assert.Equal("ひ", Enter(input, "こーひー"));
		var dakuon = GameObject.Find("FuncButton01");
		input.SetHead("きんき");
		dakuon.SendMessage("OnPress", true);
		input.AddChar('よ');
		dakuon.SendMessage("OnPress", true);
		Assert.Equal("きんぎょ", input.GetText());
		Assert.Equal("よ", Enter(input));
		string head = Enter(input, "みかん");
		Assert.True(head.Length == 1 && head != "ん", head);
		Assert.Equal("こーひー", Enter(input, "こーひー"));
		Assert.Equal("りんごあめ", Enter(input, "りんごあめ"));

		Assert.Equal(new[] { "こーひー", "きんぎょ", "みかん" }, GameManager.playerVs.GetKnownWords().ToArray());
		Assert.Equal(new[] { "りんごあめ" }, GameManager.playerVs.GetUnknownWords().ToArray());
	}

	// Job 9: the words said in the input phase attack in time order after the enemy's, each hit
	// lowers the defender's HP by its damage, and the judge gives the winner (BattleVs'
	// SetupBattleResult and UpdateBattleSequence).
	[Fact]
	public void WordAttacksLowerHitPointsAndDecideTheWinner()
	{
		StartBattle("バトル");
		PlayerVs player = GameManager.playerVs, enemy = GameManager.enemyVs;
		GameManager.stopwatch.Reset();
		GameManager.stopwatch.Start();
		enemy.Said(Dictionary.GetId("とけい"), 100, 0);
		enemy.Said(Dictionary.GetId("いるか"), 3000, 0);
		foreach (var word in new[] { "りんご", "ごりら", "らっぱ", "ぱんだ", "だちょう", "うし", "しか", "からす", "すいか", "かめ", "めがね", "ねこ" }) {
			player.Said(word, InputTextVs.frames);
		}
		int playerHp = player.HitPoint, enemyHp = enemy.HitPoint;

		player.SetupBattle();
		enemy.SetupBattle();
		List<BattleSequence> sequences = BattleSequence.Unite(player, enemy).ToList();
		BattleSequence.AdjustTime(ref sequences);
		bool finished = false;
		int index = 0;
		for (; index < sequences.Count && !finished; index++) {
			BattleSequence bs = sequences[index];
			bs.damage = bs.GetAttacker().Attack(bs.GetDefender(), bs.GetWordInfo());
			finished = bs.GetDefender().Defeated();
		}
		foreach (var bs in sequences.Skip(index)) {
			bs.damage = bs.Attack();
		}
		VersusManager.Judge(!sequences.Any(s => s.IsPlayerSide() && s.IsAttack()), finished, false);

		Assert.Equal(14, sequences.Count(s => s.IsAttack() && s.damage > 0));
		Assert.All(sequences.Skip(1).Zip(sequences, (b, a) => b.time - a.time), gap => Assert.InRange(gap, 50, 1200));
		Assert.Equal(sequences.Where(s => s.IsPlayerSide()).Sum(s => s.damage), enemy.Damage);
		Assert.Equal(sequences.Where(s => !s.IsPlayerSide()).Sum(s => s.damage), player.Damage);
		Assert.Equal(playerHp - player.Damage, player.HitPoint);
		Assert.True(finished && enemy.HitPoint == 0 && enemy.Damage > enemyHp);
		Assert.Equal(VersusManager.WinLoseStatus.GreatWin, VersusManager.GetWinLoseStatus());
	}

	// Job 9 rules: an attack skill adds its ratio of the base damage only to the words it targets
	// (short-word headband: 2 to 4 kana), a defense skill on the defender takes its ratio off, and
	// the hit's skill shows as effective; a 5-kana word gets neither. An equip's level from its exp
	// sets its strength and hit points.
	[Fact]
	public void EquipmentSkillsChangeTheDamageOfTheWordsTheyTarget()
	{
		StartBattle("スキル");
		PlayerVs player = GameManager.playerVs, enemy = GameManager.enemyVs;
		player.avatar.Set(new PlayerVs.Equip(9001, 1001, 0), Equipment.Position.Head);
		Func<string, WordInfo> word = yomi => new WordInfo(yomi, Dictionary.GetId(yomi), 0, 0, 0, player);
		Func<WordInfo, int> str = w => w.score.baseScore * player.GetStrength() / 100;
		WordInfo shortWord = word("りんご"), middleWord = word("かぶとむし");

		Assert.Equal(Mathf.FloorToInt(str(shortWord) + str(shortWord) * 0.1f), player.Attack(enemy, shortWord));
		Assert.True(player.IsAnySkillDamage());
		Assert.Equal(str(middleWord), player.Attack(enemy, middleWord));
		Assert.False(player.IsAnySkillDamage());

		enemy.avatar.Set(new PlayerVs.Equip(9002, 1008, 0), Equipment.Position.Body);
		Assert.Equal(str(shortWord), PlayerVs.GetDamage(player, enemy, shortWord));

		// The equip's level from ExpTable (a ★1 item: Lv2 at 100 exp, Lv5 at most) sets its share
		// of strength (10 at Lv5) and hit points (100 at Lv5).
		Func<int, int[]> wear = exp => {
			player.avatar.Set(new PlayerVs.Equip(9100 + exp, 1001, exp), Equipment.Position.Head);
			return new[] { player.GetStrength(), player.MaxHitPoint };
		};
		int[] level1 = wear(99);
		Assert.Equal(new[] { level1[0] + 2, level1[1] + 20 }, wear(100));
		Assert.Equal(new[] { level1[0] + 8, level1[1] + 80 }, wear(99999));
	}
}
