/*
 * Keeps the static state for one versus battle, plus the grade and league tables around it.
 * StartEventBattle, StartMissionBattle or ReadyToBattle first set the mode and event ids.
 * ReadyToBattle then checks inventory and coins, may offer to resume a suspended match, and starts
 * network matching, which ends in GoBattle. BattleSetup records the grade, ratio and best class
 * before play. Judge turns hit points and end flags into a WinLoseStatus, which the grade-up, boss
 * and result queries read, and BattleEnd clears the per-battle state. LoadGrade and LoadLeague
 * fill Grade and League rows from tab-separated tables, and the nested Rule class exposes
 * mission-only battle restrictions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

public class VersusManager
{
	public static readonly int MaxPlayersInLeagueGroup = 30;
	/// <summary>
	/// Length of a ranking round in days. GetStartDate subtracts it from the end date, and
	/// GetEndDate adds it when rolling over to the next round.
	/// </summary>
	public static readonly int RankingPeriod = 7;

	/// <summary>
	/// History of values returned by GameManager.ResetRandom. SetupBattleTicks trims it to 10
	/// entries before adding one, so it holds at most 11 entries.
	/// </summary>
	public static List<int> battleTicks = new List<int>();

	/// <summary>
	/// Words said during the current battle, in order. Reset clears them.
	/// </summary>
	private static readonly List<WordInfo> Words = new List<WordInfo>();
	/// <summary>
	/// Written only by Judge and read by every result query below.
	/// </summary>
	private static WinLoseStatus winLoseStatus = WinLoseStatus.None;
	/// <summary>
	/// These three snapshots are taken in BattleSetup. IsGradeUpBattle, IsGradeDownBattle and
	/// IsArrivedHigherClass compare against them after the battle.
	/// </summary>
	private static Grade gradeBeforeBattle;
	private static int bestClassBeforeBattle;
	private static float ratioBeforeBattle;
	/// <summary>
	/// -1 means no event is selected. SetEventId sets these values and Reset restores -1.
	/// </summary>
	private static int currentEventId = -1;
	private static int currentEventRankParam = -1;
	/// <summary>
	/// SetupMatch replaces a null argument with a fresh instance, so this field is never set to
	/// null.
	/// </summary>
	private static PlayerVs.MatchParams _matchParams = new PlayerVs.MatchParams();

	public static DateTime startTime;
	public static DateTime endTime;
	public static bool isShikkaku = false;
	public static bool isFinished = false;
	public static bool isOverKill = false;
	/// <summary>
	/// Set in Judge when the enemy belongs to a boss event. It makes NeedHantei return false.
	/// </summary>
	private static bool isForceJudge = false;

	/// <summary>
	/// Grades in table load order. GetLowerGrade and GetUpperGrade treat list position as the rank
	/// order. Reloading overwrites existing entries in place, so their positions stay fixed.
	/// </summary>
	private static readonly List<Grade> Grades = new List<Grade>();
	private static readonly Dictionary<int, League> Leagues = new Dictionary<int, League>();

	/// <summary>
	/// Null until SetRanking is called, and again after ClearRanking.
	/// </summary>
	private static IEnumerable<PlayerVs> ranks = null;

    public static char FirstTheme { set; get; }

	public static BattleMode battleMode { get; private set; }

	public static void SelectBattleMode(BattleMode mode)
	{
		battleMode = mode;
	}

	public static bool IsEventBattle()
	{
		return battleMode == BattleMode.Event;
	}

	public static bool IsLeagueBattle()
	{
		return battleMode == BattleMode.Ranking;
	}

	public static bool IsMissionBattle()
	{
		return battleMode == BattleMode.Mission;
	}

	public static bool IsDuelBattle()
	{
		return battleMode == BattleMode.Duel;
	}

	/// <summary>
	/// True for a league battle whose enemy league id is 1000 or more.
	/// </summary>
	public static bool IsRannyuBattle()
	{
		return IsLeagueBattle() &&
				GameManager.enemyVs.League != null &&
				GameManager.enemyVs.League.IsEventLeague();
	}

	/// <summary>
	/// Duel is the only mode that returns false.
	/// </summary>
	public static bool NeedPostResult()
	{
		switch (battleMode)
		{
		case BattleMode.Ranking:
		case BattleMode.Event:
		case BattleMode.Mission:
			return true;
		default:
			return false;
		}
	}

	public static bool isDoubleUp { get; private set; }

	public static void SetDoubleUp(bool on)
	{
		isDoubleUp = on;
	}

	/// <summary>
	/// -1 is a sentinel meaning "use the pre-battle ratio", so -1 itself can't be tested. With a
	/// ratio of 1.0 in a non-Rannyu league battle this returns true.
	/// </summary>
	public static bool IsGradeUpBattle(float ratio = -1)
	{
		if (ratio == -1)
		{
			ratio = ratioBeforeBattle;
		}
		return IsLeagueBattle() && !IsRannyuBattle() &&
				ratio >= 1;
	}

	/// <summary>
	/// Mirror of IsGradeUpBattle. Here a ratio of 0 or below marks the battle.
	/// </summary>
	public static bool IsGradeDownBattle(float ratio = -1)
	{
		if (ratio == -1)
		{
			ratio = ratioBeforeBattle;
		}
		return IsLeagueBattle() && !IsRannyuBattle() &&
				ratio <= 0;
	}

	/// <summary>
	/// Drops the oldest entries so that at most limit remain. For example, with 12 entries and a
	/// limit of 10, Skip(2) keeps the last 10.
	/// </summary>
	private static void LimitBattleTicks(int limit)
	{
		var excess = battleTicks.Count - limit;
		if (excess > 0)
		{
			battleTicks = battleTicks.Skip(excess).ToList();
		}
	}

	/// <summary>
	/// A ticks value already in the history is not reused unless bForce is set. In that case
	/// ResetRandom runs without an argument. Either way, the value it returns is what gets
	/// recorded.
	/// </summary>
	public static void SetupBattleTicks(int ticks, bool bForce = false)
	{
		LimitBattleTicks(10);

		battleTicks.Add(
			!bForce && battleTicks.Contains(ticks) ?
			GameManager.ResetRandom() :
			GameManager.ResetRandom(ticks));
	}

	/// <summary>
	/// Returns the most recently recorded value, or 0 when the history is empty.
	/// </summary>
	public static int GetBattleTicks()
	{
		return battleTicks.Count > 0 ?
				battleTicks.Last(t => true) : 0;
	}

	/// <summary>
	/// Clears the per-battle state. ResetMission runs only when the current mode is Mission, but
	/// the mission reference is dropped in every mode.
	/// </summary>
	private static void Reset()
	{
		Words.Clear();
		isDoubleUp = false;
		currentEventId = -1;
		currentEventRankParam = -1;
		if (battleMode == BattleMode.Mission &&
				mission != null)
		{
			MissionManager.ResetMission(mission);
		}
		mission = null;
	}

	/// <summary>
	/// Must run before the battle. GetUpDownStatus and the grade checks rely on these snapshots
	/// rather than on the player's updated ratio.
	/// </summary>
	public static void BattleSetup()
	{
		gradeBeforeBattle = GetCurrentGrade();
		ratioBeforeBattle = GameManager.playerVs.Ratio;
		bestClassBeforeBattle = GameManager.playerVs.BestClassId;
	}

	public static void BattleStart()
	{
	}

	/// <summary>
	/// Setting the ratio to 0.5 matches neither ratio &gt;= 1 nor ratio &lt;= 0. After this call,
	/// grade-up and grade-down checks that use the stored ratio return false, so GetUpDownStatus
	/// must be read before it.
	/// </summary>
	public static void BattleEnd()
	{
		Reset();
		gradeBeforeBattle = null;
		ratioBeforeBattle = 0.5f;
		DrawPlayerStatus.UpdatePlayerStatus();
	}

	public static void PlayerSaid(WordInfo word)
	{
		Words.Add(word);
	}

	/// <summary>
	/// Skips words with id 0. Because the comparison uses &lt;=, a later word wins a tie. A fresh
	/// WordInfo is returned when no word replaces it.
	/// </summary>
	public static WordInfo GetBestWordOfRound()
	{
		WordInfo bestWord = new WordInfo();
		foreach (var word in Words.Where(w => w.id != 0))
		{
			if (bestWord.score.baseScore <= word.score.baseScore)
			{
				bestWord = word;
			}
		}
		return bestWord;
	}

	public static DateTime GetStartDate()
	{
		return GetEndDate().AddDays(-RankingPeriod);
	}

	/// <summary>
	/// Rounds end on Wednesday at 14:00 local time, where DayOfWeek runs from Sunday=0 to
	/// Wednesday=3. On Monday (1), 3 - 1 gives 2 days ahead. On Thursday (4), 3 becomes 10, so the
	/// end is 6 days ahead. On a Wednesday before 14:00 the end is today, otherwise 7 days later.
	/// With a period of 1, the end day is always today.
	/// </summary>
	public static DateTime GetEndDate()
	{
		int period = RankingPeriod;
		DateTime nowTime = System.DateTime.Now;
		int nowRoundDay = (int)nowTime.DayOfWeek;
		int roundEndDay = 3; //3:Wednesday in a week
		int endHour = 14;
		if (period == 1)
		{
			roundEndDay = (int) nowTime.DayOfWeek;
		}
		if (nowRoundDay == roundEndDay)
		{
			if (nowTime < new System.DateTime(nowTime.Year, nowTime.Month, nowTime.Day, endHour, 0, 0, 0))
			{
				return new System.DateTime(nowTime.Year, nowTime.Month, nowTime.Day, endHour, 0, 0, 0);
			}
			else
			{
				return new System.DateTime(nowTime.AddDays(period).Year, nowTime.AddDays(period).Month, nowTime.AddDays(period).Day, endHour, 0, 0, 0);

			}
		}
		if (roundEndDay < nowRoundDay)
		{
			roundEndDay = roundEndDay + period;
		}

		return new System.DateTime(nowTime.AddDays(roundEndDay - nowRoundDay).Year, nowTime.AddDays(roundEndDay - nowRoundDay).Month, nowTime.AddDays(roundEndDay - nowRoundDay).Day, endHour, 0, 0, 0);

	}

	/// <summary>
	/// Chooses the two largest non-zero units. For example, 2 days 5 hours shows days and hours, 3
	/// hours 10 minutes shows hours and minutes, and anything under an hour shows minutes only.
	/// </summary>
	public static string GetRemainLeagueTime()
	{
		DateTime ResetTime = VersusManager.GetEndDate();
		DateTime CurrentTime = System.DateTime.Now;

		TimeSpan RemainTimeSpan = ResetTime.Subtract(CurrentTime);

		if (RemainTimeSpan.Days > 0)
		{
			return RemainTimeSpan.Days.ToString() + "日と" + RemainTimeSpan.Hours.ToString() + "時間";
		}
		else if (RemainTimeSpan.Hours > 0)
		{
			return RemainTimeSpan.Hours.ToString() + "時間" + RemainTimeSpan.Minutes.ToString() + "分";
		}
		else
		{
			return RemainTimeSpan.Minutes.ToString() + "分";
		}
	}

	public static WinLoseStatus GetWinLoseStatus()
	{
		return winLoseStatus;
	}

	/// <summary>
	/// Checks run in a fixed order. Disqualification always loses. Equal hit points also lose, so
	/// 50 against 50 is a loss. In a boss event, an enemy left with any hit points is a loss.
	/// Otherwise overKill beats finished, which beats a plain Win. This call also expects the enemy
	/// league to be set when the player has more hit points.
	/// </summary>
	public static void Judge(bool shikkaku, bool finished, bool overKill)
	{
		isShikkaku = shikkaku;
		isFinished = finished;
		isOverKill = overKill;
		isForceJudge = false;

		if (isShikkaku)
		{
			winLoseStatus = WinLoseStatus.Lose;
		}
		else
		{
			if (GameManager.playerVs.HitPoint <= GameManager.enemyVs.HitPoint)
			{
				winLoseStatus = WinLoseStatus.Lose;
			}
			else
			{
				if (EventManager.IsRannyuBossEvent(GameManager.enemyVs.League.id))
				{
					// isForceJudge is set here and is cleared at the start of each Judge call.
					isForceJudge = true;
					if (GameManager.enemyVs.HitPoint != 0)
					{
						winLoseStatus = WinLoseStatus.Lose;
						return;
					}
				}

				if (isOverKill)
				{
					winLoseStatus = WinLoseStatus.PerfectWin;
				}
				else
				{
					if (isFinished)
					{
						winLoseStatus = WinLoseStatus.GreatWin;
					}
					else
					{
						winLoseStatus = WinLoseStatus.Win;
					}
				}
			}
		}
	}

	/// <summary>
	/// Integer form of the status: None 0, Lose 1, Win 2, GreatWin 3, PerfectWin 4. These match
	/// BattleResultStatus.
	/// </summary>
	public static int GetResult()
	{
		return (int)winLoseStatus;
	}

	public static bool HasPlayerWin()
	{
		return winLoseStatus == WinLoseStatus.Win ||
				winLoseStatus == WinLoseStatus.GreatWin ||
				winLoseStatus == WinLoseStatus.PerfectWin;
	}

	public static bool HasEnemyWin()
	{
		return winLoseStatus == WinLoseStatus.Lose;
	}

	/// <summary>
	/// True only for a plain Win or Lose that ended without a finish and without the boss-event
	/// forced judgement.
	/// </summary>
	public static bool NeedHantei()
	{
		return !isFinished && !isForceJudge &&
			(winLoseStatus == WinLoseStatus.Lose ||
			winLoseStatus == WinLoseStatus.Win);
	}

	public static bool LoseInTutorialBattle()
	{
		return !VsScenario.IsEndAllTutorialScenarios() &&
				HasEnemyWin();
	}

	/// <summary>
	/// League battles count boss progress and grade-up or grade-down battles. Event battles count
	/// only the two boss event kinds. In Mission mode, mission must be set.
	/// </summary>
	public static bool IsBossBattle()
	{
		if (IsLeagueBattle())
		{
			var info = EventManager.GetBossInfoAtProgress(GameManager.enemyVs.League.id);
			if (info != null && info.IsBoss())
			{
				return true;
			}
			if (IsGradeUpBattle() || IsGradeDownBattle())
			{
				return true;
			}
		}
		else if (IsEventBattle())
		{
			var eventInfo = GetEventInfo();
			if (eventInfo != null)
			{
				if (eventInfo.IsGekihaBossEvent() && VsBossEvent.IsBossBattle())
				{
					return true;
				}
				if (eventInfo.IsProgressRaidBattleEvent() &&
						VsBossRaidEvent.IsBossBattle())
				{
					return true;
				}
			}
		}
		else if (IsMissionBattle() && mission.IsBoss)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// With no rank given, the rank parameter returns to -1.
	/// </summary>
	public static void SetEventId(int id, int rank = -1)
	{
		currentEventId = id;
		currentEventRankParam = rank;
	}

	public static void SetEventRankParam(int rank)
	{
		currentEventRankParam = rank;
	}

	public static int GetEventId()
	{
		return currentEventId;
	}

	public static int GetEventRankParam()
	{
		return currentEventRankParam;
	}

	public static EventManager.EventInfo GetEventInfo()
	{
		return EventManager.GetInfoFromAllEvents(currentEventId);
	}

	public static Mission mission { get; private set; }

	public static void SetMission(Mission _mission)
	{
		mission = _mission;
	}

	public static PlayerVs.MatchParams matchParams
	{
		get
		{
			return _matchParams;
		}
	}

	/// <summary>
	/// A null argument gives default match parameters rather than leaving the previous ones in
	/// place.
	/// </summary>
	public static void SetupMatch(PlayerVs.MatchParams _params)
	{
		if (_params != null)
		{
			_matchParams = _params;
		}
		else
		{
			_matchParams = new PlayerVs.MatchParams();
		}
	}

	/// <summary>
	/// Unlike Reset, this resets the mission in any mode, but only when one is set.
	/// </summary>
	public static void CancelMission()
	{
		if (mission != null)
		{
			MissionManager.ResetMission(mission);
			mission = null;
		}
	}

	public static IEnumerable<PlayerVs> GetRanking()
	{
		return ranks;
	}

	public static void SetRanking(IEnumerable<PlayerVs> ranks)
	{
		VersusManager.ranks = ranks;
	}

	public static void ClearRanking()
	{
		ranks = null;
	}

	/// <summary>
	/// Returns null when no row has both ids.
	/// </summary>
	public static Grade GetGrade(int classId, int gradeId)
	{
		return Grades.FirstOrDefault(e => e.classId == classId && e.gradeId == gradeId);
	}

	public static Grade GetCurrentGrade()
	{
		return GameManager.playerVs.Grade;
	}

	public static League GetLeagueFromClassId(int classId)
	{
		return Grades.FirstOrDefault(e => e.classId == classId).league;
	}

	public static string GetClassName(int classId)
	{
		return GetLeagueFromClassId(classId).name;
	}

	/// <summary>
	/// Neighbours are found by list position. The first grade has no lower grade and the last has
	/// no upper grade, so both return null.
	/// </summary>
	public static Grade GetLowerGrade(Grade grade)
	{
		var index = Grades.IndexOf(grade);
		return index > 0 ? Grades[index - 1] : null;
	}

	public static Grade GetUpperGrade(Grade grade)
	{
		var index = Grades.IndexOf(grade);
		return index < Grades.Count - 1 ? Grades[index + 1] : null;
	}

	public enum UpDownStatus
	{
		none,
		up,
		down,
	}

	/// <summary>
	/// Up requires a grade-up battle that was won, and down requires a grade-down battle that was
	/// lost. A draw never occurs, because Judge gives ties to the enemy.
	/// </summary>
	public static UpDownStatus GetUpDownStatus()
	{
		if (IsGradeUpBattle(ratioBeforeBattle) && HasPlayerWin())
		{
			return UpDownStatus.up;
		}
		if (IsGradeDownBattle(ratioBeforeBattle) && HasEnemyWin())
		{
			return UpDownStatus.down;
		}
		return UpDownStatus.none;
	}

	public static int GetArrivedHigherClass()
	{
		return GameManager.playerVs.BestClassId;
	}

	/// <summary>
	/// True only when a grade-up battle raised the best class above the value stored in
	/// BattleSetup.
	/// </summary>
	public static bool IsArrivedHigherClass()
	{
		if (IsGradeUpBattle() && bestClassBeforeBattle < GameManager.playerVs.BestClassId)
		{
			return true;
		}
		else return false;
	}

	/// <summary>
	/// Requires at most one avatar slot and a best class id of at least 3.
	/// </summary>
	public static bool CanFreeExpandChara2()
	{
		return GameManager.playerVs.GetAvatarSlotNum() <= 1 &&
				GetArrivedHigherClass() >= 3;
	}

	/// <summary>
	/// Duel falls through and returns an empty string. Mission mode reads through mission, so a
	/// mission must be set.
	/// </summary>
	public static string GetCurrentBattleGradeName()
	{
		switch (battleMode)
		{
		case BattleMode.Ranking:
			return DrawUtil.GetCurrentClassGradeText();
		case BattleMode.Event:
			return EventManager.GetEventName(GetEventId());
		case BattleMode.Mission:
			return mission.card.eventInfo.GetLeague().name;
		}
		return string.Empty;
	}

	public static League GetLeague(int id)
	{
		if (Leagues.ContainsKey(id))
		{
			return Leagues[id];
		}
		return null;
	}

	/// <summary>
	/// Raid events pass a rank parameter: 0 for menu raids, otherwise the current progress. Other
	/// events keep -1. The mode is set before ReadyToBattle because the matching branch is chosen
	/// by battleMode.
	/// </summary>
	public static void StartEventBattle(
			EventManager.EventInfo e,
			Func<bool> isStartScenario = null,
			Action onCancel = null)
	{
		if (e == null)
		{
			return;
		}

		if (e.IsRaidBattleEvent())
		{
			if (e.IsMenuRaidBattleEvent())
			{
				SetEventId(e.id, 0);
			}
			else
			{
				SetEventId(e.id, e.progress.progress);
			}
		}
		else
		{
			SetEventId(e.id);
		}
		SelectBattleMode(BattleMode.Event);

		ReadyToBattle(
				isStartScenario,
				() => { if (onCancel != null) { onCancel(); } },
				GoBattle);
	}

	/// <summary>
	/// SetMission must come before SetEventId, because the rank parameter is read from
	/// mission.index.
	/// </summary>
	public static void StartMissionBattle(
			Mission _mission,
			Func<bool> isStartScenario = null,
			Action onCancel = null)
	{
		var eventInfo = _mission.card.eventInfo;
		if (eventInfo == null)
		{
			return;
		}

		SetMission(_mission);
		SetEventId(eventInfo.id, mission.index);

		MissionManager.SetupMatch(_mission);

		SelectBattleMode(BattleMode.Mission);

		ReadyToBattle(
				isStartScenario,
				() => { if (onCancel != null) { onCancel(); } },
				GoBattle);
	}

	/// <summary>
	/// With zero coins, opens a dialog whose follow-up is the stamina recovery dialog, and blocks
	/// the battle.
	/// </summary>
	public static bool CheckVsCoins()
	{
		if (GameManager.playerVs.GetVsCoins() == 0)
		{
			MessageDialog.Open(
					"dlgGemUseBattleCoinLack",
					StaminaRecoverDialog.Open);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Steps run in order. A full coin count or full equipment slots each show a store dialog and
	/// stop. Next a matching delegate is built for the current mode. Then either the resume dialog
	/// is shown or a coin check runs before fresh matching. Duel mode builds no delegate, so
	/// nothing is matched.
	/// </summary>
	public static void ReadyToBattle(
			Func<bool> isStartScenario = null,
			Action onCancel = null,
			Action onStart = null)
	{
		if (DrawUtil.IsCoinFull())
		{
			MessageDialog.TwoButton(
					string.Empty,
					"ボタンがいっぱいです。\n購買部で強化などを\n行ってください。",
					"購買部へ",
					"閉じる",
					() =>
					{
						SceneManager.Transit("VGoToItemStoreVs");
						InputCanceler.SetActiveInTransit();
					});
			return;
		}
		if (UseGemProcessUtil.IsEquipSlotFull())
		{
			string mess = String.Format(
					"装備品がいっぱいです。\n" +
					"購買部でアイテムの売却または\n" +
					"強化を行ってください。\n" +
					"\n" +
					"[4d9a08]装備品所持数 [-][FF0000]{0}[-][4d9a08]/{1}[-]",
					UseGemProcessUtil.GetEquipCountWithoutNoEquip(),
					GameManager.playerVs.GetMaxEquip()
					);
			MessageDialog.TwoButton(
					string.Empty,
					mess,
					"購買部へ",
					"閉じる",
					() =>
					{
						SceneManager.Transit("VGoToItemStoreVs");
						InputCanceler.SetActiveInTransit();
					});
			return;
		}

		// Runs after a successful match. It falls back to GoBattle when no onStart is given, then
		// updates the coin recovery speed.
		Action selectFriendAfterMatching = () =>
		{
			InputCanceler.SetActive(true);
			if (onStart != null)
			{
				onStart();
			}
			else
			{
				GoBattle();
			}
			EventManager.UpdateVsCoinRecoverSpeed();
		};

		// A resumed (hot) start skips the scenario check. If the scenario callback returns true,
		// matching is abandoned.
		Func<bool, Func<bool>, bool> checkScenario =
				(bHotStart, _isStartScenario) =>
				{
					if (!bHotStart && _isStartScenario != null)
					{
						if (_isStartScenario())
						{
							return true;
						}
					}
					return false;
				};

		Action<bool> doMatching = null;
		bool isShowSuspendedMatchingDialog = false;
		switch (battleMode)
		{
		case BattleMode.Event:
			doMatching = bHotStart =>
			{
				if (checkScenario(bHotStart, isStartScenario))
				{
					return;
				}

				// Registers the handler for error 6011 before each event matching request.
				NetworkManager.RegisterErrorHandler(
						6011,
						() =>
						{
							NetworkManager.ResetError();
							MessageDialog.Open("dlgEventDisable");
						});

				NetworkManager.EventMatching(
						GetEventId(),
						GetEventRankParam(),
						bHotStart,
						NetworkManager.OnSuccess(selectFriendAfterMatching),
						true);
			};
			// Resume is offered only for a non-tutorial event whose id matches the suspended
			// match.
			isShowSuspendedMatchingDialog =
				!GetEventInfo().IsTutorial() &&
				NetworkManager.SuspendedMatchingCnt > 0 &&
				GetEventId() == NetworkManager.SuspendedEventId;

			break;
		case BattleMode.Ranking:
			doMatching = bHotStart =>
			{
				if (checkScenario(bHotStart, isStartScenario))
				{
					return;
				}

				Action onSuccess = NetworkManager.OnSuccess(selectFriendAfterMatching);
				NetworkManager.RankingMatching(
						bHotStart, 0, onSuccess);
			};
			// Ranking resume requires the suspended event id to be 0.
			isShowSuspendedMatchingDialog =
				NetworkManager.SuspendedMatchingCnt > 0 &&
				NetworkManager.SuspendedEventId == 0;
			break;
		case BattleMode.Mission:
			doMatching = bHotStart =>
			{
				if (checkScenario(bHotStart, isStartScenario))
				{
					return;
				}

				NetworkManager.RegisterErrorHandler(
						6011,
						() =>
						{
							NetworkManager.ResetError();
							MessageDialog.Open("dlgEventDisable");
						});

				NetworkManager.MissionMatching(
						GetEventId(),
						GetEventRankParam(),
						bHotStart,
						NetworkManager.OnSuccess(selectFriendAfterMatching),
						true);
			};
			isShowSuspendedMatchingDialog = false;
			break;
		}

		// Resuming does a hot start with no coin check. Declining clears the suspended count, then
		// does a coin-checked fresh match.
		if (isShowSuspendedMatchingDialog)
		{
			MessageDialog.TwoButton(
					string.Empty,
					"前回のバトルを再開できます。\n\n再開しますか？", 
					"再開する", 
					"再開しない",
					() => { doMatching(true); },
					() =>
					{
						NetworkManager.SuspendedMatchingCnt = 0;
						if (CheckVsCoins())
						{
							doMatching(false);
						}
					});
		}
		else
		{
			// The coin check runs first. If it fails, matching never starts.
			if (CheckVsCoins() && doMatching != null)
			{
				doMatching(false);
			}
		}
	}

	public static void GoBattle()
	{
		SceneManager.Transit("VGoToVsMatch",
				true);
		InputCanceler.SetActiveInTransit();
	}

	public static void RecoverVsCoinFull(Action onSuccess = null)
	{
		RecoverVsCoinCommon(true, onSuccess);
	}

	public static void RecoverVsCoinHalf(Action onSuccess = null)
	{
		RecoverVsCoinCommon(false, onSuccess);
	}

	/// <summary>
	/// A coin count of exactly 6 only shows a dialog. Full recovery uses AP_RECOVER and request 1,
	/// and half recovery uses item 20004 and request 2. If the item is missing, only an error sound
	/// plays. onSuccess runs from the final dialog.
	/// </summary>
	private static void RecoverVsCoinCommon(bool isUseFull, Action onSuccess)
	{
		if (GameManager.playerVs.GetVsCoins() == 6)
		{
			MessageDialog.Open("dlgBattleCoinMax");
			return;
		}

		if (isUseFull)
		{
			if (GameManager.player.GetItemCount(Const.ItemId.AP_RECOVER) > 0)
			{
				MessageDialog.Open(
						"dlgFullBottleUseBattleCoin",
						() =>
						{
							NetworkManager.RecoverVs(1, NetworkManager.OnSuccess(() =>
							{
								Analyzer.TrackUseItem("RecoverMedal_02");
								MessageDialog.Open(
										"dlgBattleCoinFull",
										onSuccess);
							}));
						});
			}
			else
			{
				GameManager.PlaySFX("se_sys_error");
			}
		}
		else
		{
			if (GameManager.player.GetItemCount(20004) > 0)
			{
				MessageDialog.Open(
						"dlgHalfBottleUseBattleCoin",
						() =>
						{
							NetworkManager.RecoverVs(2, NetworkManager.OnSuccess(() =>
							{
								Analyzer.TrackUseItem("RecoverMedal_01");
								MessageDialog.Open(
										"dlgBattleCoinHalf",
										onSuccess);
							}));
						});
			}
			else
			{
				GameManager.PlaySFX("se_sys_error");
			}
		}
	}

	/// <summary>
	/// This method and the ones below pass straight through to QuestManager.
	/// </summary>
	public static void SetInitGems(int n)
	{
		QuestManager.SetInitGems(n);
	}

	public static int GetInitGems()
	{
		return QuestManager.GetInitGems();
	}

	public static void UseGem(int n)
	{
		QuestManager.UseGem(n);
	}

	public static void UseItem(int id)
	{
		QuestManager.UseItem(id);
	}

	public static int GetUsedGems()
	{
		return QuestManager.GetUsedGems();
	}

	public static void SetInitItems()
	{
		QuestManager.SetInitItems();
	}

	public static Dictionary<string, int> GetInitItems()
	{
		return QuestManager.GetInitItems();
	}

	public static void ClearUsed()
	{
		QuestManager.ClearUsed();
	}

	public static bool IsAnythingUnsent()
	{
		return QuestManager.IsAnythingUnsent();
	}

	/// <summary>
	/// Each row has "\t\t" replaced by "\t \t" so an empty field becomes a space, then is trimmed
	/// and split on tabs, keeping empty entries. For example, "1\t\t3" gives "1", " ", "3". A run
	/// of three tabs still leaves one empty field. An existing grade with the same class and grade
	/// ids is overwritten rather than duplicated.
	/// </summary>
	public static void LoadGrade(AssetBundle assetBundle = null)
	{
		GameManager.InitFromAssetBundleOrResources(
				assetBundle,
				"Class_Grade",
				cols => 
				{
					var grade = new Grade(cols.ToArray());
					var existingGrade = GetGrade(grade.classId, grade.gradeId);
					if (existingGrade != null)
					{
						existingGrade.Set(grade);
					}
					else
					{
						Grades.Add(grade);
					}
				},
				row => row.Replace("\t\t", "\t \t").Trim().Split(new string[]{"\t"}, 0));
	}

	/// <summary>
	/// Rows are split in the same way as in LoadGrade, and the first column is the key. A repeated
	/// id updates the existing League object in place.
	/// </summary>
	public static void LoadLeague(AssetBundle assetBundle = null)
	{
		GameManager.InitFromAssetBundleOrResources(
				assetBundle,
				"League",
				cols =>
				{
					var id = int.Parse(cols.First());
					if (Leagues.ContainsKey(id))
					{
						Leagues[id].Set(cols.ToArray());
					}
					else
					{
						Leagues[id] = new League(cols.ToArray());
					}
				},
				row => row.Replace("\t\t", "\t \t").Trim().Split(new string[]{"\t"}, 0));
	}

	/// <summary>
	/// Mission-only switches. Outside Mission mode each returns false or 0, except IsCompanion,
	/// which reads the match parameters in every mode.
	/// </summary>
	public static class Rule
	{
		public static bool IsCompanion
		{
			get
			{
				return VersusManager.matchParams.companion;
			}
		}

		public static bool IsMissionSuccess
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
						MissionManager.IsSuccess(VersusManager.mission) :
						false;
			}
		}

		public static bool UseMissionEquip
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.useMissionEquip :
					false;
			}
		}

		public static bool HideRemainTime
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
						VersusManager.mission.matchParams.hideRemainTime :
						false;
			}
		}

		public static bool NoLimitTime
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
						VersusManager.mission.matchParams.noLimitTime :
						false;
			}
		}

		public static bool NoLimitReset
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.noLimitReset :
					false;
			}
		}

		public static bool DisableReset
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.disableReset :
					false;
			}
		}

		public static int DisablePanelLine
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.disablePanelLine :
					0;
			}
		}

		public static bool DisableAllFuncButtons
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.DisableAllFuncButtons :
					false;
			}
		}

		public static bool DisableFunc01Button
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.DisableFunc01Button :
					false;
			}
		}

		public static bool DisableFunc02Button
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.DisableFunc02Button :
					false;
			}
		}

		public static bool DisableFunc03Button
		{
			get
			{
				return VersusManager.IsMissionBattle() ?
					VersusManager.mission.matchParams.DisableFunc03Button :
					false;
			}
		}

		/// <summary>
		/// Passes mission as it stands, without a mode check.
		/// </summary>
		public static int GetInvalidAvatarCount()
		{
			return MissionManager.GetInvalidAvatarCount(VersusManager.mission, GameManager.playerVs);
		}

		public static bool IsInvalidAvatar(List<PlayerVs.Equip> invalidEquipList = null)
		{
			return MissionManager.IsInvalidAvatar(
				VersusManager.mission,
				GameManager.playerVs.avatar,
				invalidEquipList);
		}
	}

	/// <summary>
	/// One row of the Class_Grade table. Code packs class and grade together, so class 3 grade 2
	/// gives 302.
	/// </summary>
	public class Grade
	{
		public int classId;
		public int gradeId;
		public float winRatio;
		public float loseRatio;
		public int leagueId;
		public int score;

		private League _league = null;

		public Grade(IList<string> cols)
		{
			Set(cols);
		}

		public int Code
		{
			get
			{
				return classId * 100 + gradeId;
			}
		}

		/// <summary>
		/// Caches the league and looks it up again when the cache is empty or leagueId has changed.
		/// Returns null if that league is not loaded.
		/// </summary>
		public League league
		{
			get
			{
				if (_league == null || _league.id != leagueId)
				{
					_league = VersusManager.GetLeague(leagueId);
				}
				return _league;
			}
		}

		/// <summary>
		/// Reads columns 0 to 5. The ratios are parsed with the invariant culture, so "0.5" parses
		/// the same on any device locale.
		/// </summary>
		public void Set(IList<string> cols)
		{
			classId = int.Parse(cols[0]);
			gradeId = int.Parse(cols[1]);
			winRatio = float.Parse(cols[2], CultureInfo.InvariantCulture);
			loseRatio = float.Parse(cols[3], CultureInfo.InvariantCulture);
			leagueId = int.Parse(cols[4]);
			score = int.Parse(cols[5]);
		}

		/// <summary>
		/// Copies the values only, so the reloaded object keeps its place in Grades.
		/// </summary>
		public void Set(Grade grade)
		{
			classId = grade.classId;
			gradeId = grade.gradeId;
			winRatio = grade.winRatio;
			loseRatio = grade.loseRatio;
			leagueId = grade.leagueId;
			score = grade.score;
		}

		public Grade LowerGrade
		{
			get
			{
				return VersusManager.GetLowerGrade(this);
			}
		}

		public Grade UpperGrade
		{
			get
			{
				return VersusManager.GetUpperGrade(this);
			}
		}
	}

	/// <summary>
	/// Values rise from loss to the best win. Judge chooses among them and GetResult sends them as
	/// integers.
	/// </summary>
	public enum WinLoseStatus
	{
		None,
		Lose,
		Win,
		GreatWin,
		PerfectWin,
	}

	/// <summary>
	/// The result screen's names for WinLoseStatus: WinC, WinB and WinA are Win, GreatWin and
	/// PerfectWin.
	/// </summary>
	public enum BattleResultStatus
	{
		None = WinLoseStatus.None,
		Lose = WinLoseStatus.Lose,
		WinC = WinLoseStatus.Win,
		WinB = WinLoseStatus.GreatWin,
		WinA = WinLoseStatus.PerfectWin,
	}

	public enum BattleMode
	{
		Ranking,
		Event,
		Mission,
		Duel,
	}

	/// <summary>
	/// One row of the League table. Columns 3, 4 and 7 are not read, and the two scenario ids after
	/// firstLeagueUpScenarioId come only from event league rows.
	/// </summary>
	public class League
	{
		public int id;
		public string name;
		public string description;
		public string scene;
		public int menuSceneId;
		public int firstLeagueUpScenarioId;
		public int repeatScenarioId;
		public int afterScenarioId;

		public League(IList<string> cols)
		{
			Set(cols);
		}

		/// <summary>
		/// repeatScenarioId and afterScenarioId are assigned only for event leagues. Otherwise they
		/// keep their previous values.
		/// </summary>
		public void Set(IList<string> cols)
		{
			id = int.Parse(cols[0]);
			name = cols[1];
			description = cols[2];
			scene = cols[5];
			menuSceneId = int.Parse(cols[6]);
			firstLeagueUpScenarioId = int.Parse(cols[8]);
			if (IsEventLeagueId(id))
			{
				repeatScenarioId = int.Parse(cols[14]);
				afterScenarioId = int.Parse(cols[15]);
			}
		}

		public bool IsEventLeague()
		{
			return IsEventLeagueId(id);
		}

		/// <summary>
		/// The split point is 1000: 999 is a normal league and 1000 is an event league.
		/// </summary>
		public static bool IsEventLeagueId(int leagueId)
		{
			return leagueId >= 1000;
		}
	}
}
