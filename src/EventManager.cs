/*
 * Keeps static caches of event definitions, per-event progress and rewards, and answers queries
 * about them by type, id, league and current time. SetEventInfos replaces the event array, clears
 * the cached normal-mission lookup, registers boss tables from each boss event's json, and parses
 * each event's params into paramsAsInt. "Current" means start <= now <= end, both ends inclusive,
 * in local time. EventInfo reaches its progress and boss table through this class's static state,
 * so those lookups return null until SetEventProgresses and SetEventInfos have supplied data.
 * vsCoinRecoverSpeed stays at -1 until UpdateVsCoinRecoverSpeed runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class EventManager
{
	/// <summary>
	/// Holds -1 until UpdateVsCoinRecoverSpeed runs; after that it holds the active event's value,
	/// or 1.0 when no such event is running.
	/// </summary>
	private static float vsCoinRecoverSpeed = -1.0f;
	/// <summary>
	/// Starts as an empty array, so lookups made before the first SetEventInfos return null or
	/// empty results instead of failing.
	/// </summary>
	private static EventInfo[] eventInfos = new EventInfo[0];
	private static EventProgress[] eventProgresses = new EventProgress[0];
	private static EventReward[] eventRewards = new EventReward[0];

	/// <summary>
	/// Filled on first lookup and cleared when SetEventInfos replaces the array.
	/// </summary>
	private static EventInfo _normalMissionEventInfo = null;

	public static EventInfo[] GetEventInfos()
	{
		return eventInfos;
	}

	public static void SetEventInfos(EventInfo[] _eventInfos)
	{
		eventInfos = _eventInfos;
		// Reset so that GetNormalMissionEventInfo searches the new array instead of returning an
		// entry from the old one.
		_normalMissionEventInfo = null;

		foreach (EventInfo info in eventInfos)
		{
			// ランニューBOSS情報パース
			if (info.IsBossEvent() && !string.IsNullOrEmpty(info.json))
			{
				// Boss tables are not cleared here; SetBossInfo keeps the first table seen for a
				// league and ignores any later one for the same league.
				Boss.SetBossInfo(info.json);
			}

			// baseidパース
			if (!string.IsNullOrEmpty(info.@params))
			{
				// int.Parse throws on text that is not a plain integer. Events with empty params
				// keep whatever paramsAsInt they already held.
				info.paramsAsInt = int.Parse(info.@params);
			}
		}
	}

	public static EventProgress GetEventProgress(int eventId)
	{
		// Linear search that returns the first entry with this id, or null when there is none.
		return eventProgresses.FirstOrDefault(ep => ep.eventId == eventId);
	}

	public static EventProgress[] GetEventProgresses()
	{
		return eventProgresses;
	}

	public static void SetEventProgress(int eventId, EventProgress eventProgress)
	{
		// Only replaces an entry that already exists, the first one with this id. An id with no
		// entry is dropped, because the array is never grown here.
		for (int i = 0; i < eventProgresses.Count(); i++)
		{
			if (eventProgresses[i].eventId == eventId)
			{
				eventProgresses[i] = eventProgress;
				break;
			}
		}
	}

	public static void SetEventProgresses(EventProgress[] eventProgresses)
	{
		// Stores the caller's array itself, so SetEventProgress later writes into that same array.
		EventManager.eventProgresses = eventProgresses;
	}

	public static void SetRewards(EventRewardTmp[] rewards)
	{
		eventRewards = rewards.Select(reward => new EventReward(reward)).ToArray();
	}

	public static EventReward GetReward(int eventId)
	{
		return eventRewards.FirstOrDefault(ep => ep.eventId == eventId);
	}

	public static EventInfo GetEventInfoFromLeagueId(int leagueId)
	{
		// A league id of 0 returns null instead of matching events whose league field is 0.
		if (leagueId == 0)
		{
			return null;
		}

		return eventInfos.FirstOrDefault(e => e.league == leagueId);
	}

	public static float GetCurrentValue(EventType type, float defaultValue = 0f)
	{
		// The first running event of this type wins. For example, GetVsCoinRecoverPrice passes
		// 5.0, and gets 5.0 back when no such event is active.
		var info = GetCurrentEventInfos().FirstOrDefault(e => e.type == type);
		return info == null ? defaultValue : info.value;
	}

	public static EventInfo[] GetCurrentEventInfos()
	{
		var current = DateTime.Now;
		// GetStart and GetEnd are also in local time, so this comparison is made in one time zone.
		return eventInfos.Where(e => e.GetStart() <= current && current <= e.GetEnd()).ToArray();
	}

	private static EventInfo _GetEventInfoByLeagueId(EventInfo[] events, int leagueId = 0)
	{
		// A league id of 0 works as a wildcard and returns the first event whatever its league;
		// otherwise it returns the first event of that league.
		return events.FirstOrDefault(e => leagueId == 0 || e.GetLeagueId() == leagueId);
	}

	// =-=-=-=-=-=-
	public static EventInfo[] GetCurrentRannyuEventInfos()
	{
		return GetCurrentEventInfos().Where(e => e.IsRannyuEvent()).ToArray();
	}

	public static bool IsActiveRannyuEvent()
	{
		// The wildcard league means this is true when any rannyu event is running now.
		return _GetEventInfoByLeagueId(GetCurrentRannyuEventInfos()) != null;
	}

	// =-=-=-=-=-=-
	public static EventInfo[] GetAllRannyuBossEventInfos()
	{
		return eventInfos.Where(e => e.IsRannyuBossEvent()).ToArray();
	}

	public static EventInfo[] GetCurrentRannyuBossEventInfos()
	{
		return GetCurrentEventInfos().Where(e => e.IsRannyuBossEvent()).ToArray();
	}

	public static EventInfo GetRannyuBossEventInfo(int leagueId = 0)
	{
		return _GetEventInfoByLeagueId(GetAllRannyuBossEventInfos(), leagueId);
	}

	public static bool IsRannyuBossEvent(int leagueId)
	{
		// Searches all rannyu boss events regardless of their schedule; a league id of 0 makes it
		// true when any such event exists.
		return GetRannyuBossEventInfo(leagueId) != null;
	}

	public static bool IsActiveRannyuBossEvent()
	{
		return _GetEventInfoByLeagueId(GetCurrentRannyuBossEventInfos()) != null;
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	public static EventInfo[] GetCurrentCanCallRannyuEventInfos()
	{
		return GetCurrentEventInfos().Where(e => e.CanCallRannyuEvent()).ToArray();
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	public static EventInfo GetNearestEventInfo(EventType type)
	{
		// Returns null while an event of this type is running; it only looks for an upcoming one
		// when none is active.
		if (GetCurrentEventInfos().Any(e => e.type == type))
		{
			return null;
		}

		EventInfo info = null;
		foreach (EventInfo e in eventInfos)
		{
			// Skips events of other types and events whose start is not later than now.
			if (e.type != type || !(e.GetStart() > DateTime.Now))
			{
				continue;
			}

			if (info != null)
			{
				// Keeps the earliest start by comparing the raw millisecond values; on a tie the
				// first event found is kept. Clone is a shallow MemberwiseClone copy of the stored
				// event.
				if (info.start > e.start)
				{
					info = e.Clone();
				}
			}
			else
			{
				info = e.Clone();
			}
		}

		return info;
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	public static int GetCurrentTutorialEventId(int number)
	{
		var info = GetCurrentEventInfos().FirstOrDefault(e => e.IsTutorial(number));
		// Returns 0 when no current tutorial event has the matching name.
		return info != null ? info.id : 0;
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	private static EventInfo GetInfo(int id, IEnumerable<EventInfo> events)
	{
		if (events == null)
		{
			return null;
		}

		return events.FirstOrDefault(e => e.id == id);
	}

	public static EventInfo GetInfoFromCurrentEvents(int id)
	{
		return GetInfo(id, GetCurrentEventInfos());
	}

	public static EventInfo GetInfoFromAllEvents(int id)
	{
		return GetInfo(id, eventInfos);
	}

	public static EventInfo GetNormalMissionEventInfo()
	{
		// Only a found entry is cached. When no normal mission exists, every call searches the
		// array again.
		EventInfo info = _normalMissionEventInfo;
		if (info == null)
		{
			info = eventInfos.FirstOrDefault(e => e.IsNormalMission());
			_normalMissionEventInfo = info;
		}
		return info;
	}

	public static EventInfo GetEventMissionEventInfo(int cardId)
	{
		// Compares the card id with paramsAsInt, which SetEventInfos parsed from params.
		return GetCurrentEventInfos().FirstOrDefault(e => e.IsEventMission() && e.paramsAsInt == cardId);
	}

	public static string GetEventName(int id)
	{
		var ev = GetInfoFromAllEvents(id);
		return ev != null ? ev.name : string.Empty;
	}

	public static VersusManager.League GetLeague(int id)
	{
		var ev = GetInfoFromAllEvents(id);
		if (ev != null)
		{
			return ev.GetLeague();
		}

		return null;
	}

	public static bool IsBattleEvent(int id)
	{
		var ev = GetInfoFromAllEvents(id);
		if (ev != null)
		{
			return ev.IsBattleEvent();
		}

		return false;
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	public static void UpdateVsCoinRecoverSpeed()
	{
		// Uses 1.0 when no speed-up event is current.
		vsCoinRecoverSpeed = GetCurrentValue(EventType.VsCoinRecoverSpeedUp, 1.0f);
	}

	public static float GetVsCoinRecoverSpeed()
	{
		return vsCoinRecoverSpeed;
	}

	public static int GetVsCoinRecoverPrice()
	{
		// The cast truncates, so an event value of 2.7 gives a price of 2.
		return (int)GetCurrentValue(EventType.VsCoinRecoverCostReduce, 5.0f);
	}

	public static void Init()
	{
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	[Serializable]
	public class EventInfo
	{
		public int id; // event id
		public int league; //vs
		public EventType type;
		public string name; // name
		/// <summary>
		/// Milliseconds since the Unix epoch, as GetStart and GetEnd convert it; end uses the same
		/// unit.
		/// </summary>
		public long start; // start
		public long end; // end
		public string mainImage; // main image url
		public string mainTarget; // main target url
		public string bannerImage; // banner image url
		public string bannerTarget; // banner target url
		public float value; //機能毎の値
		public int costType; //0:ポイント,1:コイン
		public int costAmount; //払った際の量
		public int sort; //優先順位
		public string json; // optional parameter as a JSON
		public string @params;
		/// <summary>
		/// Parsed from params by SetEventInfos; stays at its default when params is empty.
		/// </summary>
		public int paramsAsInt;

		public int GetLeagueId()
		{
			return league;
		}

		public VersusManager.League GetLeague()
		{
			int leagueId = GetLeagueId();
			VersusManager.League lg = VersusManager.GetLeague(leagueId);
			if (lg != null)
			{
				return lg;
			}
			return null;
		}

		public EventInfo Clone()
		{
			return (EventInfo)MemberwiseClone();
		}

		public DateTime GetStart()
		{
			// The Unix epoch is converted to local time. start / 1000 drops the milliseconds, and
			// the later * 10^9 / 100 turns seconds into 100 ns ticks; for example, start 1500
			// gives 1 s, which is 10,000,000 ticks.
			return new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime() + new TimeSpan((start / 1000L * 1000L * 1000L * 1000L) / 100L);
		}

		public DateTime GetEnd()
		{
			return new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime() + new TimeSpan((end / 1000L * 1000L * 1000L * 1000L) / 100L);
		}

		public bool IsSyuren()
		{
			return type == EventType.EncountEnemy;
		}

		public bool IsTutorial()
		{
			return type == EventType.Tutorial;
		}

		public bool IsTutorial(int number)
		{
			// For example, number 3 matches an event named "tutorial3".
			return IsTutorial() && name == "tutorial" + number.ToString();
		}

		public bool IsNormalMission()
		{
			return type == EventType.NormalMission;
		}

		public bool IsEventMission()
		{
			return type == EventType.EventMission;
		}

		public bool IsMission()
		{
			return IsNormalMission() || IsEventMission();
		}

		public bool IsDropEquipBoost()
		{
			return type == EventType.DropEquipBoost;
		}

		public bool IsDropButtonBoost()
		{
			return type == EventType.DropCoinBoost;
		}

		public EventProgress progress
		{
			// Each access does a linear search through the manager's progress array and may return
			// null.
			get { return GetEventProgress(id); }
		}

		public Boss.BossTable bossTable
		{
			get { return Boss.GetBossTable(this); }
		}

		// =-=-=-=-=-=-=-=-=-=-=-
		public bool CanCallRannyuEvent()
		{
			// A rannyu event can be called only when it has a positive costAmount.
			return IsRannyuEvent() && costAmount > 0;
		}

		// =-=-=-=-=-=-=-=-=-=-=-
		public bool UseBossMenu()
		{
			return UseBossGekihaMenu() || UseBossRaidMenu();
		}

		public bool UseBossGekihaMenu()
		{
			return IsGekihaBossEvent();
		}

		public bool UseBossRaidMenu()
		{
			return IsProgressRaidBattleEvent();
		}

		public bool UseBossProgressDialog()
		{
			return IsRannyuBossEvent();
		}

		public bool DispGekihaCountInEventBanner()
		{
			return UseBossMenu();
		}

		public bool DispRemainDateTimeInEventBanner()
		{
			// Banners of EncountEnemy events and of boss events show no remaining time.
			return !IsSyuren() && !IsBossEvent();
		}

		public string GetLeftTimeText()
		{
			if (!DispRemainDateTimeInEventBanner())
			{
				return string.Empty;
			}

			var strtime = string.Empty;
			var span = GetEnd().Subtract(System.DateTime.Now);
			if (span.Duration() > System.TimeSpan.Zero)
			{
				// 残り時間文章生成
				strtime = "終了まで あと";
				// Only the largest non-zero unit is shown. For example, 1 day 5 hours gives "1日",
				// 3 hours 20 minutes gives "3時間", and 45 seconds gives "1分以内".
				if (span.Days > 0)
				{
					strtime += span.Days + "日";
					return strtime;
				}

				if (span.Hours > 0)
				{
					strtime += span.Hours + "時間";
					return strtime;
				}

				if (span.Minutes > 0)
				{
					strtime += span.Minutes + "分";
					return strtime;
				}

				strtime += "1分以内";
				return strtime;
			}
			else
			{
				return strtime;
			}
		}

		/// <summary>
		/// Unlike GetLeftTimeText, this joins every non-zero unit, so 1 hour 5 minutes gives
		/// "1時間5分".
		/// </summary>
		public string GetLeftTimeForStartText()
		{
			var strtime = string.Empty;
			var startTime = GetStart();
			var span = startTime.Subtract(System.DateTime.Now);
			if (span.Duration() > System.TimeSpan.Zero)
			{
				// 残り時間文章生成
				if (span.Days > 0)
				{
					strtime += span.Days + "日";
				}

				if (span.Hours > 0)
				{
					strtime += span.Hours + "時間";
				}

				if (span.Minutes > 0)
				{
					strtime += span.Minutes + "分";
				}
			}

			// The day label compares only the day of the month with today's. Minutes are padded to
			// two digits, but hours are not. An empty unit string becomes "1分以内".
			return string.Format("{0} {1}:{2} 襲来！（あと{3}）",
				startTime.Day != System.DateTime.Now.Day ? "明日" : "本日",
				startTime.Hour,
				GetStart().Minute.ToString("00"),
				strtime != string.Empty ? strtime : "1分以内");
		}

		// =-=-=-=-=-=-=-=-=-=-=-
		public bool IsBattleEvent()
		{
			switch (type)
			{
				case EventType.EncountEnemyHasCoin:
				case EventType.EncountEnemyHasExp:
				case EventType.EncountEnemy:
				case EventType.Tutorial:
				case EventType.Boss_Attack30_01:
				case EventType.JouKinkaku:
				case EventType.JouGinkaku:
				case EventType.SeitokaiMaleMiddle:
				case EventType.SeitokaiMaleTop:
				case EventType.SeitokaiMaleSuper:
				case EventType.SeitokaiFemaleMiddle:
				case EventType.SeitokaiFemaleTop:
				case EventType.SeitokaiFemaleSuper:
				case EventType.Boss_Rannyu_01:
				case EventType.Boss_Rannyu_02:
				case EventType.DebugBattle:
				case EventType.RannyuKinkaku:
				case EventType.RannyuJouKinkaku:
				case EventType.RannyuGinkaku:
				case EventType.RannyuJouGinkaku:
				case EventType.NormalMission:
				case EventType.Rannyu:
				case EventType.RaidBattle_Menu:
				case EventType.RaidBattle_Progress:
				case EventType.EventMission:
					return true;
			}

			return false;
		}

		public bool IsRannyuEvent()
		{
			switch (type)
			{
				case EventType.Boss_Rannyu_01:
				case EventType.Boss_Rannyu_02:
				case EventType.RannyuKinkaku:
				case EventType.RannyuJouKinkaku:
				case EventType.RannyuGinkaku:
				case EventType.RannyuJouGinkaku:
				case EventType.Rannyu:
					return true;
			}

			return false;
		}

		public bool IsBossEvent()
		{
			return IsGekihaBossEvent() || IsRannyuBossEvent() || IsRaidBattleEvent();
		}

		public bool IsGekihaBossNonLoop()
		{
			// Counts as non-loop when the boss table exists and none of its entries has a non-zero
			// loop.
			return IsGekihaBossEvent() && bossTable != null && !bossTable.HasLoop();
		}

		public int GetBossEventWinCount()
		{
			if (IsBossEvent())
			{
				// Reads progress without a null check, so a boss event needs a progress entry. For
				// a non-loop table with paramsAsInt 10 and progress 12, the result is 10.
				return IsGekihaBossNonLoop() ? Mathf.Min(progress.progress, paramsAsInt) : progress.progress;
			}

			return 0;
		}

		public bool IsGekihaBossEvent()
		{
			switch (type)
			{
				case EventType.Boss_Attack30_01:
					return true;
			}

			return false;
		}

		public bool IsRannyuBossEvent()
		{
			switch (type)
			{
				case EventType.Boss_Rannyu_01:
				case EventType.Boss_Rannyu_02:
					return true;
			}

			return false;
		}

		// =-=-=-=-=-=-=-=-=-=-=-
		public bool IsMenuRaidBattleEvent()
		{
			switch (type)
			{
				case EventType.RaidBattle_Menu:
					return true;
			}

			return false;
		}
		public bool IsProgressRaidBattleEvent()
		{
			switch (type)
			{
				case EventType.RaidBattle_Progress:
					return true;
			}

			return false;
		}
		public bool IsRaidBattleEvent()
		{
			return IsMenuRaidBattleEvent() || IsProgressRaidBattleEvent();
		}

		public int GetCleared(int index)
		{
			// Both GetCleared and SetCleared need a progress entry for this id.
			return progress.GetCleared(index);
		}

		public void SetCleared(int index, bool success)
		{
			progress.SetCleared(index, success);
		}
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	[Serializable]
	public class EventProgress
	{
		public int eventId; //event id
		public int leagueId; //vs
		public int progress;
		public int[] cleared;
		public Dictionary<string, int> wins;
		public Dictionary<string, int> loses;
		public Dictionary<string, EventEnemy[]> battles;
		public int bestTP;
		public int bestAP;

		public int GetCleared(int index)
		{
			if (cleared == null)
			{
				return 0;
			}

			// Returns 0 for a missing array or an index past its end, so uncleared stages read as
			// zero.
			if (index >= cleared.Length)
			{
				return 0;
			}

			return cleared[index];
		}

		public void SetCleared(int index, bool cleared_)
		{
			// The array grows to index + 1 and keeps its existing counts. For example,
			// SetCleared(2, true) on a null array gives [0,0,1].
			if (cleared == null)
			{
				cleared = new int[index + 1];
			}
			else if (index >= cleared.Length)
			{
				Array.Resize(ref cleared, index + 1);
			}

			// Success adds one to the stage's count, and failure resets it to 0.
			if (cleared_)
			{
				cleared[index]++;
			}
			else
			{
				cleared[index] = 0;
			}
		}
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	[Serializable]
	public class EventEnemy
	{
		public int rank;
		public string name;
		public int hp;
		public long lastBattle;
		public int battleCnt;
		public int defeatedCnt;
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	[Serializable]
	public class EventRewardTmp
	{
		public int eventId; //event id
		public int leagueId; //vs
		public string[][] rewards;
	}

	// =-=-=-=-=-=-=-=-=-=-=-
	[Serializable]
	public class EventReward
	{
		public int eventId; //event id
		public int leagueId; //vs
		public Dictionary<int, string[]> rewards;

		public EventReward(EventRewardTmp tmp)
		{
			eventId = tmp.eventId;
			leagueId = tmp.leagueId;
			rewards = new Dictionary<int, string[]>();

			if (tmp.rewards != null)
			{
				foreach (var reward in tmp.rewards)
				{
					// The first string in each row is parsed as the key, and the remaining strings
					// become the value; for example, ["3","a","b"] maps 3 to ["a","b"].
					// Dictionary.Add throws on a repeated key.
					rewards.Add(int.Parse(reward[0]), reward.Skip(1).ToArray());
				}
			}
		}
	}

	//
	// “event.json”:
	// {
	//     "reward": {
	//         "items": {
	//             "10": 1 // ulidのテーブルを参照すること
	//         },
	//         "equips": {
	//             "10": 1 // equipidのテーブルを参照すること
	//         }
	//     }
	// }
	//
	// パース用クラス
	[Serializable]
	public class RewardDesc
	{
		// ItemDb.Item.itemid が入ってて値がる期待する個数
		public Dictionary<string, int> items;
		// EquipDb.Equip.equipid が入ってて値がる期待する個数
		public Dictionary<string, int> equips;
		public Dictionary<string, int> exp; //未実装

		public bool IsReward()
		{
			// && binds tighter than ||, so this is true when either items or equips is non-empty;
			// exp is not checked.
			return items != null && items.Count > 0 || equips != null && equips.Count > 0;
		}

		public int[] itemIds
		{
			get
			{
				// Keys are parsed with int.Parse, so a non-numeric key throws. A null dictionary
				// gives an empty array.
				return items != null
					? items.Keys.Select(e => int.Parse(e)).ToArray()
					: new int[0];
			}
		}

		public int[] equipIds
		{
			get
			{
				return equips != null
					? equips.Keys.Select(e => int.Parse(e)).ToArray()
					: new int[0];
			}
		}
	}

	[Serializable]
	public class RewardJson
	{
		public RewardDesc reward;
	}
	
	// =-=-=-=-=-=-=-=-=-=-=-
	public enum EventType
	{
		Gacha,
		VsCoinRecoverSpeedUp, // vsコイン回復速度+
		EncountEnemyHasCoin, // 敵（バトル＋盗難）からの獲得コイン数増加
		ItemEnhanceBoost, // アイテムの強化にかかるコイン減少
		EncountEnemyHasExp, // 敵（バトル＋盗難）からの獲得経験値増加
		VsCoinRecoverCostReduce, // vsコイン回復にかかるポイント減少
		DropEquipBoost, // 装備ドロップUP
		DropCoinBoost, // コインドロップUP
		EncountEnemy, // 出会い
		Tutorial, // チュートリアル用

		Boss_Attack30_01,
		JouKinkaku,
		JouGinkaku,
		SeitokaiMaleMiddle,
		SeitokaiMaleTop,
		SeitokaiMaleSuper,
		SeitokaiFemaleMiddle,
		SeitokaiFemaleTop,
		SeitokaiFemaleSuper,


		Boss_Rannyu_01,
		Boss_Rannyu_02,

		DebugBattle,
		RannyuKinkaku,
		RannyuJouKinkaku,
		RannyuGinkaku,
		RannyuJouGinkaku,

		NormalMission, // 通常ミッション
		Rannyu, // 乱入
		TpBonus, // ログインTPボーナス
		HappyHourBonus, // ハッピーアワー
		LongWordBonus, // 10回以上達成ボーナス
		NewWordBonus, // ユニーク単語入力ボーナス
		BonusWord, // 特定単語入力ボーナス
		RaidBattle_Menu, // レイドバトル(受付)(on/off)
		RaidBattle_Progress, // レイドバトル

		EventMission,    // イベントミッション

		SystemWord,    // システムワード/画面出現単語
		DoubleBetRateUp, // ミッション報酬2倍
		EquipBonus, // 装備によるボーナス招来(BOOST)
		WebPageLink,    // WEBページ遷移

	}

	// =-=-=-=-=-=-=-=-=-=-=-
	public class Boss
	{
		// =-=-=-=-=-=-=-=-=-=-=-
		[Serializable]
		public class Info
		{
			public int rank;
			public string charName;
			public string title;
			public string iconData;
			public int boss;
			public int loop;
			public string description;
			public int scenario;
			public int[] scenarioCondition;
			public int[] scenarioGp;
			public int afterScenario;
			public string listData;
			public int initHP;
			public RewardDesc reward;

			public bool IsBoss()
			{
				return boss == 0;
			}
		}

		// =-=-=-=-=-=-=-=-=-=-=-
		[Serializable]
		public class BossTable
		{
			public int league;
			public Info[] infos;

			public bool IsComplete(int progress)
			{
				// Progress counts the entries already cleared, so the table is complete once
				// progress reaches infos.Length.
				return progress >= infos.Length;
			}

			public Info GetInfo(int progress)
			{
				// Once complete, the last entry is returned. For example, with 3 infos and
				// progress 5, the result is infos[2].
				return IsComplete(progress) ? infos.Last() : infos[progress];
			}

			public Info GetInfoByRank(int rank)
			{
				return infos.FirstOrDefault(info => info.rank == rank);
			}

			public int GetListCount()
			{
				// Counts only entries whose loop is 0.
				return infos.Count(info => info.loop == 0);
			}

			public bool HasLoop()
			{
				return infos.Any(info => info.loop != 0);
			}
		}

		// =-=-=-=-=-=-=-=-=-=-=-
		[Serializable]
		public class BossInfoParse
		{
			public BossTable display;
		}

		// =-=-=-=-=-=-=-=-=-=-=-
		private static Dictionary<int, BossTable> bossInfos = new Dictionary<int, BossTable>();

		public static void SetBossInfo(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}

			var parsed = NetworkManager.FromJson<BossInfoParse>(json);
			if (parsed != null)
			{
				// The first table registered for a league is kept; later ones are logged and
				// ignored.
				if (bossInfos.ContainsKey(parsed.display.league))
				{
					Debug.Log("BossInfo: Already Added: " + parsed.display.league);
					return;
				}

				bossInfos[parsed.display.league] = parsed.display;
			}
		}

		public static BossTable GetBossTable(EventInfo eventInfo)
		{
			int leagueId = eventInfo.GetLeagueId();
			// A missing league gives the default key/value pair, whose Value is null.
			return bossInfos.FirstOrDefault(e => e.Key == leagueId).Value;
		}
	}

	// ---------------------------
	public static bool IsComplete(EventInfo eventInfo)
	{
		// Returns false when the event, its progress or its boss table is missing.
		if (eventInfo == null)
		{
			return false;
		}

		var progress = eventInfo.progress;
		if (progress == null)
		{
			return false;
		}

		var bossTable = Boss.GetBossTable(eventInfo);
		if (bossTable == null)
		{
			return false;
		}

		return bossTable.IsComplete(progress.progress);
	}

	// ---------------------------
	// ランニューのボス進行状況をイベント日程に囚われず最新のものを取り扱う
	public static Boss.Info GetBossInfoAtProgress(EventInfo eventInfo)
	{
		if (eventInfo == null)
		{
			return null;
		}

		var progress = eventInfo.progress;
		if (progress == null)
		{
			return null;
		}

		var bossTable = Boss.GetBossTable(eventInfo);
		if (bossTable == null)
		{
			return null;
		}

		return bossTable.GetInfo(progress.progress);
	}

	// ---------------------------
	// ランニューのボス進行状況をイベント日程に囚われず最新のものを取り扱う
	public static Boss.Info GetBossInfoAtProgress(int leagueId, bool afterWin = false)
	{
		// Searches all rannyu boss events regardless of schedule; a league id of 0 takes the first
		// one.
		EventInfo eventInfo = _GetEventInfoByLeagueId(GetAllRannyuBossEventInfos(), leagueId);
		if (eventInfo == null)
		{
			return null;
		}

		var progress = eventInfo.progress;
		if (progress == null)
		{
			return null;
		}

		var bossTable = Boss.GetBossTable(eventInfo);
		if (bossTable == null)
		{
			return null;
		}

		// With afterWin the index steps back one, and Max keeps it at 0 or above. For example,
		// progress 3 gives infos[2], and progress 0 gives infos[0].
		return bossTable.GetInfo(Mathf.Max(0, progress.progress + (afterWin ? -1 : 0)));
	}
}
