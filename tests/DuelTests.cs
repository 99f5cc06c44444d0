using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.SocketIO;
using UnityEngine;
using Xunit;

public class DuelTests
{
	static void Wait(Func<bool> done)
	{
		Assert.True(EngineLoop.RunUntil(done, 20), string.Join("\n", EngineLoop.Logs));
	}

	// Job 11: DuelMenu makes a room (duelMatching, then the owner joins it); a friend's client
	// knocks and joins; with the equipment rule off, the battle button puts the fixed items on and
	// goes to vsMatch; each side's start, attack and finish reach the other: the friend's word
	// becomes the enemy's, the player's word reaches the friend. Leaving posts the duel's result.
	[Fact]
	public void DuelRelaysBothPlayersThroughOneRoom()
	{
		GameRun.Login("決闘");
		bool made = false;
		DuelUtil.DuelMatching(new PlayerVs.MatchParams { wbSetting = 0x1E, companion = false, ruleEquips = true }, () => made = true);
		Wait(() => made);
		Assert.True(DuelUtil.IsJoined && DuelUtil.IsOwner && !DuelUtil.IsEnemy);

		var got = new List<KeyValuePair<string, object[]>>();
		var manager = new SocketManager(new Uri(GameRun.Server.Url + "/socket.io"));
		manager.Open();
		Socket friend = manager.GetSocket("/duel");
		foreach (var name in new[] { "knock", "join", "start", "attack", "finish", "leave" }) {
			friend.On(name, (socket, packet, args) => got.Add(new KeyValuePair<string, object[]>(name, args)));
		}
		Func<string, object[]> last = name => got.Last(e => e.Key == name).Value;
		NetworkManager.BattleInfoVs info = GameManager.playerVs.GetBattleInfo();
		info.name = "フレンド";
		string friendInfo = Codec.Encode(NetworkManager.ToJson(info));

		friend.Emit("knock", DuelUtil.roomKey, "friend");
		Wait(() => got.Any(e => e.Key == "knock"));
		Assert.Equal("決闘", NetworkManager.FromJson<NetworkManager.BattleInfoVs>(Codec.Decode((string)last("knock")[1])).name);
		friend.Emit("join", DuelUtil.roomKey, "friend", friendInfo);
		Wait(() => DuelUtil.IsEnemy);
		Assert.Equal("フレンド", DuelUtil.EnemyName);

		SceneManager.Transit("duelMenu");
		GameObject screen = GameRun.Arrive("duelMenu");
		screen.SetActive(false);   // its panels are engine content; the battle button needs none
		screen.AddComponent<DuelMenu>().OnClickBattle();
		GameRun.Tap(GameRun.Node("dialogs"), "ButtonLeft");
		Wait(() => SceneManager.IfCurrentIs("vsMatch"));
		GameRun.Node("vsMatch");
		GameRun.Arrive("battleVsAvatars");
		PlayerVs.AvatarVs avatar = GameManager.playerVs.avatar;
		Assert.Equal(new[] { 19998, 25002, 39998, 49999 }, new[] { avatar.Head, avatar.Body, avatar.Accessory, avatar.Dictionary }.Select(e => e.eid));
		VersusManager.SetupMatch(DuelUtil.matchParam);
		GameManager.playerVs.SetupMatch(DuelUtil.matchParam);
		GameManager.enemyVs.SetupMatch(null);
		bool started = false;
		DuelUtil.StartDuel(() => started = true);
		friend.Emit("start", "friend", friendInfo);
		Wait(() => started);
		Assert.True(DuelUtil.SyncStartBattle);

		GameManager.playerVs.Said("りんご", InputTextVs.frames);
		Wait(() => got.Any(e => e.Key == "attack"));
		Assert.Equal(Dictionary.GetId("りんご"), NetworkManager.FromJson<WordInfo>(Codec.Decode((string)last("attack")[1])).id);
		friend.Emit("attack", "friend", Codec.Encode(NetworkManager.ToJson(new WordInfo(Dictionary.GetId("ごりら"), "ごりら") { time = 500 })));
		Wait(() => GameManager.enemyVs.GetWordInfos().Any());
		Assert.Equal(new[] { "ごりら" }, GameManager.enemyVs.GetWordInfos().Select(w => w.yomi));

		bool finished = false;
		DuelUtil.FinishDuel(() => finished = true);
		friend.Emit("finish", "friend", friendInfo);
		Wait(() => finished && DuelUtil.SyncFinishBattle && got.Any(e => e.Key == "finish" && (string)e.Value[0] != "friend"));

		bool left = false;
		DuelUtil.LeaveDuel(() => left = true);
		Wait(() => left && !NetworkManager.IsCommunicating());
		Assert.False(DuelUtil.IsJoined);
		Wait(() => got.Any(e => e.Key == "leave"));   // the friend's poll runs on its own thread
		Assert.Contains(got, e => e.Key == "leave");
		Assert.Equal("duelResult", NetworkManager.GetLastAPI());
		Assert.False(NetworkManager.HasErrorOccurred());
		manager.Close();
	}
}
