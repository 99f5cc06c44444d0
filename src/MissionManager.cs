/*
 * Holds the mission tables in four static dictionaries (rule types, rules, missions and cards) and
 * runs a mission's rules through a match. LoadMission fills or updates these tables from
 * tab-separated data and then links each card to its missions and boss. When a mission is picked,
 * SetupMatch prepares it and hands its matchParams to the versus objects, after SetupMatchParams
 * has turned each rule type into a match constraint. During play, callers report events through
 * CheckRules. Each event updates the shared Work counters in mission.matchParams and fixes each
 * undecided rule as Success or Failed; IsSuccess then needs every rule at Success.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionManager
{
	#region Static Fields
	/// <summary>
	/// Keyed by the id in each row's first column. Later loads update the stored objects rather
	/// than adding duplicates.
	/// </summary>
	private static readonly CachedDictionary<int, Mission> missions = new CachedDictionary<int, Mission>();
	private static readonly CachedDictionary<int, MissionRule> rules = new CachedDictionary<int, MissionRule>();
	private static readonly CachedDictionary<int, MissionRuleType> ruleTypes = new CachedDictionary<int, MissionRuleType>();
	/// <summary>
	/// Every card, including cards that are not normal missions. GetAllCardCount counts this whole
	/// table.
	/// </summary>
	private static readonly CachedDictionary<int, MissionCard> allCards = new CachedDictionary<int, MissionCard>();
	#endregion

	#region Static Methods
	#region Initialize
	// ミッション全体の読込
	public static void LoadMission(AssetBundle assetBundle = null)
	{
		// Resource or asset-bundle names for the four tables. They are read in the order rule
		// types, rules, missions, cards.
		const string fileName_mission = "Mission_v230";
		const string fileName_rule = "MissionRule_v230";
		const string fileName_ruleType = "MissionRuleType_v230";
		const string fileName_card = "MissionCard_v230";

		// Each row is split on tabs after two adjacent tabs get a space between them, so an empty
		// middle column comes through as " ". Trim runs on the whole row first, so empty columns
		// at either end of a row are dropped, not kept as blanks.
		GameManager.InitFromAssetBundleOrResources(
			assetBundle,
			fileName_ruleType,
			cols =>
		{
			// int.Parse throws on a row whose first column is not an integer, which stops the rest
			// of the load.
			int id = int.Parse(cols.First());
			// An id that is already known is updated through Set on the same object. Anything that
			// already holds that object then sees the new values without having to look it up
			// again.
			if (ruleTypes.ContainsKey(id))
			{
				MissionRuleType ruleType = ruleTypes[id];
				ruleType.Set(cols.ToArray());
			}
			else
			{
				ruleTypes[id] = new MissionRuleType(cols.ToArray());
			}
		},
			row => row.Replace("\t\t", "\t \t").Trim().Split(new string[] { "\t" }, StringSplitOptions.None));

		GameManager.InitFromAssetBundleOrResources(
			assetBundle,
			fileName_rule,
			cols =>
		{
			int id = int.Parse(cols.First());
			if (rules.ContainsKey(id))
			{
				MissionRule rule = rules[id];
				rule.Set(cols.ToArray());
			}
			else
			{
				rules[id] = new MissionRule(cols.ToArray());
			}
		},
			row => row.Replace("\t\t", "\t \t").Trim().Split(new string[] { "\t" }, StringSplitOptions.None));

		// Missions load after rules and rule types, and cards load last. The linking loop below
		// needs both the missions table and the cards table filled.
		GameManager.InitFromAssetBundleOrResources(
			assetBundle,
			fileName_mission,
			cols =>
		{
			int id = int.Parse(cols.First());
			if (missions.ContainsKey(id))
			{
				Mission mission = missions[id];
				mission.Set(cols.ToArray());
			}
			else
			{
				missions[id] = new Mission(cols.ToArray());
			}
		},
			row => row.Replace("\t\t", "\t \t").Trim().Split(new string[] { "\t" }, StringSplitOptions.None));

		GameManager.InitFromAssetBundleOrResources(
			assetBundle,
			fileName_card,
			cols =>
		{
			int id = int.Parse(cols.First());
			if (allCards.ContainsKey(id))
			{
				MissionCard card = allCards[id];
				card.Set(cols.ToArray());
			}
			else
			{
				allCards[id] = new MissionCard(cols.ToArray());
			}
		},
			row => row.Replace("\t\t", "\t \t").Trim().Split(new string[] { "\t" }, StringSplitOptions.None));

		// Runs after all four tables are loaded, so it also re-links cards that an earlier call
		// had already filled.
		foreach (MissionCard card in allCards.Values)
		{
			// Normal-mission cards get an offset ten times their id minus one. For example, card
			// id 3 gives (3-1)*10 = 20. Every other card gets 0.
			card.SetIndexOffset(card.IsNormalMission ? (card.id - 1) * 10 : 0);
			// The card's missions are those whose card id matches, in the order the missions table
			// gives them. A card with no matching missions gets an empty array.
			card.SetMissions(missions.Values.Where(mission => mission.card.id == card.id).ToArray());
			// The first boss mission among them, or null if the card has none.
			card.SetBoss(card.missions.FirstOrDefault(mission => mission.IsBoss));
		}
	}

	public static void Init() {}
	#endregion

	#region Methods
	// 実績モード起動前に実行
	public static void CheckResetMatch()
	{
		// Lets every loaded mission run its own reset check before the mode starts, not just the
		// mission that was last played.
		foreach (Mission mission in missions.Values)
		{
			mission.CheckResetMatch();
		}

		// ミッションクリア判定中にエラーが起きた場合、VersusManager.missionがnullにならない
		if (VersusManager.mission != null)
		{
			// VersusManager.mission still being set at this point means an earlier clear check did
			// not finish. This call only logs that; it does not clear the value.
			Debug.LogError("Error: not reset");
		}
	}

	public static Mission GetMission(int missionId)
	{
		// This lookup and the three after it log an error and return null for an unknown id, so
		// callers need to handle null.
		if (missions.ContainsKey(missionId)) return missions[missionId];

		Debug.LogError("存在しないミッションです id=" + missionId);
		return null;
	}

	public static MissionRule GetMissionRule(int ruleId)
	{
		if (rules.ContainsKey(ruleId)) return rules[ruleId];

		Debug.LogError("存在しないルールです id=" + ruleId);
		return null;
	}

	public static MissionRuleType GetMissionRuleType(int ruleTypeId)
	{
		if (ruleTypes.ContainsKey(ruleTypeId)) return ruleTypes[ruleTypeId];

		Debug.LogError("存在しないルールタイプです id=" + ruleTypeId);
		return null;
	}

	public static MissionCard GetMissionCard(int cardId)
	{
		if (allCards.ContainsKey(cardId)) return allCards[cardId];

		Debug.LogError("存在しないカードです id=" + cardId);
		return null;
	}

	public static int GetAllCardCount()
	{
		return allCards.Count;
	}

	public static void SetAllCardCleared(bool cleared)
	{
		// The two branches touch different data. Passing true marks every panel on every card as
		// cleared. Passing false leaves the cards alone and clears the stored cleared state of
		// each current mission event.
		if (cleared)
		{
			foreach (MissionCard card in allCards.Values)
			{
				card.SetAllPanelCleared(cleared);
			}
		}
		else
		{
			foreach (EventManager.EventInfo info in EventManager.GetCurrentEventInfos().Where(e=>e.IsMission()))
			{
				info.progress.cleared = null;
			}
		}
	}

	// 挑戦するミッション決定時
	public static void SetupMatch(Mission mission)
	{
		// A null mission only logs, and no versus setup happens.
		if (mission == null)
		{
			Debug.LogError("Error");
			return;
		}

		// mission.SetupMatch runs first, so matchParams is ready before it is passed to
		// VersusManager and the player. The enemy side gets null rather than the mission's
		// parameters.
		mission.SetupMatch();

		VersusManager.SetupMatch(mission.matchParams);
		GameManager.playerVs.SetupMatch(mission.matchParams);
		GameManager.enemyVs.SetupMatch(null);
	}

	// 挑戦を辞めた場合
	public static void ResetMission(Mission mission)
	{
		// Quitting a challenge only resets the mission itself. No versus state is touched here.
		if (mission == null) return;

		mission.Reset();
	}

	// クリアできたかチェック
	public static bool IsSuccess(Mission mission)
	{
		if (mission == null)
		{
			Debug.LogError("Error");
			return false;
		}

		// Any rule that is still None or is Failed makes the check fail. A mission with no rules
		// counts as a success.
		foreach (MissionRule rule in mission.rules)
		{
			if (rule.result != MissionRule.Result.Success) return false;
		}

		return true;
	}

	public static void SetupMatchParams(MissionMatchParams _params, MissionRule rule)
	{
		// Turns one rule into match constraints by writing to _params and, for type 24, to the
		// player's equipment. Rule types not listed leave _params unchanged. Types that assign
		// disabledEquips or wbSetting overwrite each other, so when a mission has several of them
		// the last rule applied wins.
		switch (rule.ruleType.id)
		{
			// 特殊ルール“作成中のテキストを表示しない"
			case 1:
				{
					_params.resetCount = 999;	// 本来は非表示にするための回数だが、今回は表示しないのが目的なので回避
					_params.noLimitReset = true;
					break;
				}
			// 特殊ルール“消去回数0回"
			case 4:
				{
					_params.resetCount = -100;
					_params.disableReset = true;
					break;
				}
			// 指定装備で挑戦する
			case 24:
				{
					_params.useMissionEquip = true;
					// Replaces the player's equipment with the mission's own set. SetMissionEquip
					// reads rule.mission.ruleEquips without a null check.
					SetMissionEquip(rule);
					break;
				}
			// ヘッド変更禁止
			case 25:
				{
					_params.disabledEquips = new Equipment.Position[] {
						Equipment.Position.Head,
						Equipment.Position.HeadSub,
					};
					break;
				}
			// ラペル変更禁止
			case 26:
				{
					_params.disabledEquips = new Equipment.Position[] {
						Equipment.Position.Body,
						Equipment.Position.BodySub,
					};
					break;
				}
			// アクセサリ変更禁止
			case 27:
				{
					_params.disabledEquips = new Equipment.Position[] {
						Equipment.Position.Accessory,
						Equipment.Position.AccessorySub,
					};
					break;
				}
			// 辞典変更禁止
			case 28:
				{
					_params.disabledEquips = new Equipment.Position[] {
						Equipment.Position.Dictionary,
						Equipment.Position.DictionarySub,
					};
					break;
				}
			// 装備変更禁止
			case 29:
				{
					// All values of Equipment.Position, so every slot is locked, including the
					// Dictionary and Sub slots.
					_params.disabledEquips = Enum.GetValues(typeof(Equipment.Position)) as Equipment.Position[];
					break;
				}
			// スキル停止ワード
			case 37:
				{
					// wbSetting is a bit mask: types 37, 38 and 39 set the single bits 1, 2 and 4.
					// Type 40 sets bits 1 through 16 together, a total of 31.
					_params.wbSetting = 1;
					break;
				}
			// スキル停止ワード: “アルファベット"
			case 38:
				{
					_params.wbSetting = 2;
					break;
				}
			// スキル停止ワード: “数字"
			case 39:
				{
					_params.wbSetting = 4;
					break;
				}
			// スキル停止ワード: “アルファベットと数字"
			case 40:
				{
					_params.wbSetting = 1 + 2 + 4 + 8 + 16;
					break;
				}
			// 指定のパネルのみ選択
			case 41:
				{
					// The rule's param is truncated to an int. The same cast is used for every
					// numeric setting below.
					_params.disablePanelLine = (int)rule.param;
					break;
				}
			// 指定のボタンを使用不可
			case 42:
				{
					// Cases 42 to 44 OR in one bit each, so several of these rules add up. Case 45
					// assigns all three bits at once.
					_params.typeSetting |= 4;
					break;
				}
			// 指定のボタンを使用不可
			case 43:
				{
					_params.typeSetting |= 2;
					break;
				}
			// 指定のボタンを使用不可
			case 44:
				{
					_params.typeSetting |= 1;
					break;
				}
			// 指定のボタンを使用不可
			case 45:
				{
					_params.typeSetting = 1 + 2 + 4;
					break;
				}
			// 試合制限時間を指定秒に
			case 46:
				{
					_params.baseTime = (int)rule.param;
					break;
				}
			// 制限時間で入力できる文字数
			case 47:
				{
					_params.wordCnt = (int)rule.param;
					break;
				}
			// 制限時間内に入力できる文字数
			case 48:
				{
					_params.charCnt = (int)rule.param;
					break;
				}
			// 最低1回は消去する
			case 49:
				{
					_params.minCnt = (int)rule.param;
					break;
				}
			// 消去回数5回まで
			case 50:
				{
					_params.maxCnt = (int)rule.param;
					break;
				}
			// 残り時間を非表示
			case 51:
				{
					_params.hideRemainTime = true;
					break;
				}
			// 消去回数を指定回数
			case 52:
				{
					// Sets the minimum and the maximum to the same value, so the reset count has
					// to be exactly param.
					_params.minCnt = _params.maxCnt = (int)rule.param;
					break;
				}
			// 指定のワードで入力する
			case 13:
				{
					// Both this text and the one in case 14 use param3 and are stored in work.
					// UpdateWork compares them against each entered word's reading.
					_params.work.wordStartsWithText = rule.param3;
					break;
				}
			// 指定のテキストを含むワードで入力する
			case 14:
				{
					_params.work.wordEndsWithText = rule.param3;
					break;
				}
			// パネルの文字数が指定した文字数のパネルだけで構成される
			case 54:
				{
					// Any value above 0 makes UpdateWork count entered words whose reading is
					// exactly this many characters long.
					_params.work.ruleWordLength = (int)rule.param;
					break;
				}
		}
	}

	/// <summary>
	/// Updates the counters for the event first, then tests each undecided rule. It returns only
	/// the rules this call decided, or null if none were decided or the mission is null.
	/// </summary>
	public static MissionRule[] CheckRules(Mission mission, RuleCheckAt checkAt, WordInfo wordInfo = null, bool useFlash = false)
	{
		if (mission == null) return null;

		MissionMatchParams _params = mission.matchParams;
		// Counters change before any rule is tested, so the word or reset that triggered this call
		// is already counted in the comparisons.
		UpdateWork(_params.work, checkAt, wordInfo, useFlash);

		List<MissionRule> decidedRules = new List<MissionRule>();
		foreach (MissionRule rule in mission.rules)
		{
			// A rule that is already Success or Failed is never tested again, so each rule is
			// decided at most once.
			if (rule.result != MissionRule.Result.None) continue;

			bool decided = CheckRules(_params.work, rule, checkAt);
			if (decided) decidedRules.Add(rule);
		}

		return decidedRules.Count > 0 ? decidedRules.ToArray() : null;
	}

	/// <summary>
	/// Only the reset and enter events change counters. Other check points leave the work
	/// untouched.
	/// </summary>
	private static void UpdateWork(MissionMatchParams.Work work, RuleCheckAt checkAt, WordInfo wordInfo, bool useFlash)
	{
		switch (checkAt)
		{
			case RuleCheckAt.TextInput_Reset:
				{
					work.resetCount++;
					break;
				}

			case RuleCheckAt.TextInput_Enter:
				{
					// wordInfo is dereferenced with no null check, so the enter event needs a
					// WordInfo.
					work.wordCount++;
					if (useFlash) work.flashCount++;
					// Keeps the highest chain seen in the match rather than the latest one.
					if (wordInfo.score.chainCount > 0) work.chainCount = Math.Max(work.chainCount, wordInfo.score.chainCount);
					// The category tests are independent, so one word can raise several counters
					// at once.
					if (wordInfo.IsShort()) work.shortWordCount++;
					if (wordInfo.IsMiddle()) work.middleWordCount++;
					if (wordInfo.IsLong()) work.longWordCount++;
					if (wordInfo.IsKakakana()) work.katakanaWordCount++;
					if (wordInfo.IsKanji()) work.kanjiWordCount++;
					if (wordInfo.IsOthers()) work.hiraganaWordCount++;
					if (wordInfo.ContainedInWordBook()) work.useMyDicCount++;
					if (wordInfo.ContainedInEquip()) work.useEquipDicCount++;
					if (wordInfo.ContainedInCompanion()) work.useFriendDicCount++;
					// An empty start or end text turns that count off. The comparison uses the
					// word's reading (yomi), not its display text.
					if (!string.IsNullOrEmpty(work.wordStartsWithText) && wordInfo.yomi.StartsWith(work.wordStartsWithText)) work.wordStartsWithCount++;
					if (!string.IsNullOrEmpty(work.wordEndsWithText) && wordInfo.yomi.EndsWith(work.wordEndsWithText)) work.wordEndsWithCount++;
					if (work.ruleWordLength > 0 && wordInfo.yomi.Length == work.ruleWordLength) work.ruleWordCount++;
					break;
				}
		}
	}

	/// <summary>
	/// Decides one rule for one check point. It writes the result into rule.result and returns true
	/// only when the rule became Success or Failed.
	/// </summary>
	private static bool CheckRules(MissionMatchParams.Work work, MissionRule rule, RuleCheckAt checkAt)
	{
		bool isSuccess = false;
		bool isFailed = false;
		bool hideNews = false;
		string reason = string.Empty;

		switch (checkAt)
		{
			case RuleCheckAt.BattleStart:
				{
					switch (rule.ruleType.id)
					{
						// 達成済み
						case 1: case 4: case 24: case 25: case 26: case 27: case 28: case 29: case 30:
						case 31: case 32: case 33: case 34: case 35: case 36: case 37: case 38: case 39:
						case 40: case 41: case 42: case 43: case 44: case 45: case 46: case 47: case 48:
						case 49: case 50: case 51: case 52: case 53:
							{
								// These types are settled when the battle starts. They are
								// constraints put in place by SetupMatchParams, or entry checks
								// covered by IsInvalidAvatarCheck.
								isSuccess = true;
								break;
							}
					}
					// Results decided at battle start or battle end show no MissionNews.
					hideNews = true;
					break;
				}

			case RuleCheckAt.TextInput_Reset:
				{
					switch (rule.ruleType.id)
					{
						// バースト中に消去した文字の数がX文字以上
						case 2:
							{
								// Succeeds as soon as the reset counter reaches param.
								if (work.resetCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// バースト中に消去した文字の数がX文字以上
						case 3:
							{
								// Type 3 fails here once resets go past param. With param 5, the
								// sixth reset fails it. If it is still undecided at TextInputEnd,
								// it succeeds there. Type 12 follows the same pattern for word
								// count.
								if (work.resetCount > (int)rule.param) isFailed = true;
								break;
							}
					}
					break;
				}

			case RuleCheckAt.TextInput_Enter:
				{
					switch (rule.ruleType.id)
					{
						// バースト消去による完了単語数がX単語以上
						case 5:
							{
								if (work.flashCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 試合終了時のTPがXTP以上
						case 6:
							{
								if (BattleVs.totalScore >= (int)rule.param) isSuccess = true;
								break;
							}
						// チェイン数がX以上
						case 8:
							{
								// The stored chain count is one higher than the number the rule
								// uses. With chainCount 4 and param 3, 4-1 >= 3 succeeds.
								// GetRuleResultValue subtracts the same 1.
								if (work.chainCount - 1 >= (int)rule.param) isSuccess = true;
								break;
							}
						// 消去した文字の数がX文字以上
						case 10:
							{
								int cur = GameManager.playerVs.GetExPointPercent();
								// param is a fraction turned into a whole percent. For example,
								// 0.5 becomes 50 and is compared with the player's current
								// percentage.
								int required = Mathf.FloorToInt(rule.param * 100f);
								if (cur >= required) isSuccess = true;
								break;
							}
						// 完了した単語数がX単語以上
						case 11:
							{
								if (work.wordCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 完了した単語数がX単語以内
						case 12:
							{
								if (work.wordCount > (int)rule.param) isFailed = true;
								break;
							}
						// 完了した単語の最初の文字が“X”
						case 13:
							{
								if (work.wordStartsWithCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 完了した単語に“X”を含む
						case 14:
							{
								if (work.wordEndsWithCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 単語の長さX文字以下消去
						case 15:
							{
								if (work.shortWordCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 単語の長さX～Y文字で消去
						case 16:
							{
								if (work.middleWordCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 単語の長さX文字以上消去
						case 17:
							{
								if (work.longWordCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// カタカナを含む単語をX個踏む
						case 18:
							{
								if (work.katakanaWordCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 漢字を含む単語をX個踏む
						case 19:
							{
								if (work.kanjiWordCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// ひらがなのみで構成される単語を踏む X個踏む
						case 20:
							{
								if (work.hiraganaWordCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 自分の辞典の単語をX個踏む
						case 21:
							{
								if (work.useMyDicCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 装備辞典の単語をX個踏む
						case 22:
							{
								if (work.useEquipDicCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// 友人辞典の単語をX個踏む
						case 23:
							{
								if (work.useFriendDicCount >= (int)rule.param) isSuccess = true;
								break;
							}
						// ミッションルール「指定のワードのみで構成される」用
						case 54:
							{
								// Unlike the other count rules, the needed count for type 54 comes
								// from param2. Its param sets the word length in SetupMatchParams.
								if (work.ruleWordCount >= (int)rule.param2) isSuccess = true;
								break;
							}
					}
					break;
				}

			case RuleCheckAt.TextInputEnd:
				{
					switch (rule.ruleType.id)
					{
						// 消去する回数がX回以下
						case 3:
							{
								// Reached only if no reset pushed the count past param during
								// input, since a rule already decided is skipped.
								if (work.resetCount <= (int)rule.param) isSuccess = true;
								break;
							}
						// 完了した単語数がX単語以内
						case 12:
							{
								if (work.wordCount <= (int)rule.param) isSuccess = true;
								break;
							}
					}
					break;
				}

			case RuleCheckAt.BattleEnd:
				{
					switch (rule.ruleType.id)
					{
						// 試合終了時のAPがXAP以上
						case 7:
							{
								// Each battle-end rule is always decided, either Success or
								// Failed, never left at None.
								if (GameManager.playerVs.AP >= (int)rule.param) isSuccess = true;
								else isFailed = true;
								break;
							}

						// 試合終了時に残存させたパネルがX割以上
						case 9:
							{
								// hpPercent is written by BattleFinished, so BattleFinished needs
								// to run before this check. Otherwise the check sees whatever
								// value work held before.
								int cur = work.hpPercent;
								int required = Mathf.FloorToInt(rule.param * 100f);
								if (cur >= required) isSuccess = true;
								else isFailed = true;
								break;
							}

						case 1000:	// 指定の対戦結果になる
							{
								// Passes when the versus result value is at least the rule's
								// param.
								int r = VersusManager.GetResult();
								if (r >= (int)rule.param) isSuccess = true;
								else isFailed = true;
								break;
							}
					}
					hideNews = true;
					break;
				}
		}

		// When neither flag is set, the rule stays None and will be tested again at later check
		// points.
		if (isSuccess || isFailed)
		{
			// reason stays empty in every branch, so the news is always shown without a reason
			// text.
			rule.result = isSuccess ? MissionRule.Result.Success : MissionRule.Result.Failed;
			if (!hideNews) MissionNews.Show(rule, isSuccess, reason);
			return true;
		}

		return false;
	}

	// ミッションを完了した場合（普通に完了した場合はかならず呼び出す。ゲームの中断、クリアを諦めた場合は呼び出さない）
	public static void BattleFinished(Mission mission)
	{
		// Records the player's remaining HP ratio as a whole percent. For example, a ratio of
		// 0.736 is floored to 73.
		if (mission == null) return;

		MissionMatchParams.Work work = mission.matchParams.work;
		work.hpPercent = Mathf.FloorToInt(GameManager.playerVs.GetHitPointRatio() * 100f);
	}

	/// <summary>
	/// Gives the current progress value and its display format for a rule. mission must not be
	/// null, because its matchParams is read without a check.
	/// </summary>
	public static void GetRuleResultValue(Mission mission, MissionRule rule, out int resultValue, out string resultValueFmt)
	{
		resultValue = 0;
		// This default format is kept by the word-count cases (11 to 23 and 54), which set only
		// the value.
		resultValueFmt = "{0}単語";

		MissionMatchParams.Work work = mission.matchParams.work;
		switch (rule.ruleType.id)
		{
			// Rule types without a progress value get 0 and an empty format.
			default:
				{
					resultValue = 0;
					resultValueFmt = string.Empty;
					break;
				}
			case 2:
			case 3:
				{
					resultValue = work.resetCount;
					resultValueFmt = "{0}回";
					break;
				}
			case 5:
				{
					resultValue = work.flashCount;
					resultValueFmt = "{0}回";
					break;
				}
			case 6:
				{
					resultValue = (int)GameManager.playerVs.TP;
					resultValueFmt = "{0:N0} TP";
					break;
				}
			case 7:
				{
					resultValue = (int)GameManager.playerVs.AP;
					resultValueFmt = "{0:N0} AP";
					break;
				}
			case 8:
				{
					// Subtracts 1 the same way the type 8 check does, so the shown value matches
					// what was compared.
					resultValue = work.chainCount - 1;
					resultValueFmt = "{0}チェイン";
					break;
				}
			case 9:
				{
					resultValue = work.hpPercent;
					resultValueFmt = "{0}%";
					break;
				}
			case 10:
				{
					resultValue = GameManager.playerVs.GetExPointPercent();
					resultValueFmt = "{0}%";
					break;
				}
			case 11: resultValue = work.wordCount; break;
			case 12: resultValue = work.wordCount; break;
			case 13: resultValue = work.wordStartsWithCount; break;
			case 14: resultValue = work.wordEndsWithCount; break;
			case 15: resultValue = work.shortWordCount; break;
			case 16: resultValue = work.middleWordCount; break;
			case 17: resultValue = work.longWordCount; break;
			case 18: resultValue = work.katakanaWordCount; break;
			case 19: resultValue = work.kanjiWordCount; break;
			case 20: resultValue = work.hiraganaWordCount; break;
			case 21: resultValue = work.useMyDicCount; break;
			case 22: resultValue = work.useEquipDicCount; break;
			case 23: resultValue = work.useFriendDicCount; break;
			case 54: resultValue = work.ruleWordCount; break;
		}
	}

	// チームの性別が不正であるかどうか
	public static int GetInvalidAvatarCount(Mission mission, PlayerVs playerVs)
	{
		if (mission == null) return 0;

		int cnt = 0;
		// Counts only the first GetAvatarSlotNum entries of Avatars.
		for (int i = 0; i < playerVs.GetAvatarSlotNum(); i++)
		{
			if (IsInvalidAvatar(mission, playerVs.Avatars[i])) cnt++;
		}

		return cnt;
	}

	// 性別が不正であるかどうか
	public static bool IsInvalidAvatar(Mission mission, PlayerVs.AvatarVs avatarVs, List<PlayerVs.Equip> invalidEquipList = null)
	{
		// A null mission means no restrictions apply, so this returns false.
		if (mission == null) return false;

		bool invalid = false;

		// Only the head, body and accessory equips and their Sub slots are checked. The dictionary
		// is handled separately by rule 22.
		PlayerVs.Equip[] equips = new PlayerVs.Equip[] {
			avatarVs.Head, avatarVs.Body, avatarVs.Accessory,
			avatarVs.HeadSub, avatarVs.BodySub, avatarVs.AccessorySub,
		};

		// Every rule is checked, with no early exit, so invalidEquipList collects offending equips
		// from all rules.
		foreach (MissionRule rule in mission.rules)
		{
			if (IsInvalidAvatarCheck(rule, avatarVs, equips, invalidEquipList)) invalid = true;
		}

		return invalid;
	}

	/// <summary>
	/// Tests one entry restriction. For the rules that track equips, the offending equips go into
	/// invalidEquipList without duplicates. Rule types not listed never make the avatar invalid.
	/// </summary>
	private static bool IsInvalidAvatarCheck(MissionRule rule, PlayerVs.AvatarVs avatarVs, PlayerVs.Equip[] equips, List<PlayerVs.Equip> invalidEquipList = null)
	{
		bool invalid = false;
		IEnumerable<PlayerVs.Equip> lastError = null;

		switch (rule.ruleType.id)
		{
			// LV制限付きワードバースト
			case 30:
				{
					lastError = equips.Where(e => e.GetLevel() < (int)rule.param);
					// Invalid only when no equip reaches the level. With 6 equips and 2 below it,
					// 6-2 = 4, so the avatar passes and lastError is cleared, so nothing is
					// reported.
					if (equips.Length - lastError.Count() == 0) invalid = true; else lastError = null;
					break;
				}

			// 装備のレア度制限付ワードバースト X以上
			case 31:
				{
					lastError = equips.Where(e => e.GetRarity() < (int)rule.param);
					if (equips.Length - lastError.Count() == 0) invalid = true; else lastError = null;
					break;
				}

			// LV制限付きワードバースト X以下
			case 32:
				{
					lastError = equips.Where(e => e.GetLevel() > (int)rule.param);
					// For these upper-limit rules, a single equip above param is enough to make
					// the avatar invalid, and every such equip is reported.
					invalid = lastError.Count() > 0;
					break;
				}

			// 装備のレア度制限付ワードバースト X以下
			case 33:
				{
					lastError = equips.Where(e => e.GetRarity() > (int)rule.param);
					invalid = lastError.Count() > 0;
					break;
				}

			// 所持ワード数制限付ワードバースト
			case 34:
				{
					// Counts the words in the avatar's own word book.
					invalid = avatarVs.GetWordBook().Count() < (int)rule.param;
					break;
				}

			// 女性だけが戦えるワードバースト
			case 35:
				{
					invalid = avatarVs.Sex != AvatarSex.Female;
					break;
				}

			// 男性だけが戦えるワードバースト
			case 36:
				{
					invalid = avatarVs.Sex != AvatarSex.Male;
					break;
				}

			// 星3以上3つのみ
			case 53:
				{
					lastError = equips.Where(e => e.GetRarity() < (int)rule.param);
					// At least three of the six equips must reach the rarity param. With 2 below
					// it, 6-2 = 4, so the avatar passes.
					invalid = (equips.Length - lastError.Count()) < 3;
					break;
				}

			// 消去強化効果付ワードバースト
			case 5:
				{
					// A flash count from the mission's own equips takes priority. Only when that
					// is 0 or missing are the avatar's FlashFix skill values summed, each one
					// rounded.
					int missionVal = rule.mission.ruleEquips != null ? rule.mission.ruleEquips.GetFlashCount() : 0;
					if (missionVal == 0)
					{
						missionVal = equips.Select(e => e.GetSkillType().target == SkillTarget.FlashFix ? Mathf.RoundToInt(e.GetSkill().value) : 0).Sum();
					}
					invalid = missionVal < (int)rule.param;
					break;
				}

			// 装備辞典禁止
			case 22:
				{
					// Invalid when the avatar's dictionary has no equip panel and the mission does
					// not supply a dictionary of its own.
					invalid = avatarVs.Dictionary.IsNoEquipPanel() && (rule.mission.ruleEquips == null || !rule.mission.ruleEquips.IsDictionary());
					break;
				}
		}

		// lastError is a deferred query, so it is evaluated again here against the same equips.
		if (lastError != null && invalidEquipList != null)
		{
			foreach (var equip in lastError)
			{
				if (!invalidEquipList.Contains(equip)) invalidEquipList.Add(equip);
			}
		}

		return invalid;
	}

	// 装備を上書きする
	private static void SetMissionEquip(MissionRule rule)
	{
		MissionRuleEquips ruleEquips = rule.mission.ruleEquips;
		// Called from SetupMatchParams for rule type 24. It needs the mission to have ruleEquips.
		GameManager.playerVs.SetRuleEquips(ruleEquips.equips);
	}
	#endregion
	#endregion

	#region Enums
	/// <summary>
	/// The points in a match at which CheckRules is called. Each rule type is decided only at the
	/// points that its switch case covers.
	/// </summary>
	public enum RuleCheckAt
	{
		BattleStart,
		TextInput_Reset,
		TextInput_Enter,
		TextInputEnd,
		BattleEnd,
	}
	#endregion

	#region Classes
	/// <summary>
	/// Match settings for a mission challenge. typeSetting, wbSetting and the count fields are
	/// inherited from PlayerVs.MatchParams.
	/// </summary>
	public class MissionMatchParams : PlayerVs.MatchParams
	{
		/// <summary>
		/// Counters filled by UpdateWork and BattleFinished and read by the rule checks and by
		/// GetRuleResultValue. One Work object lives with each MissionMatchParams.
		/// </summary>
		public class Work
		{
			public int resetCount;			// 文字消去回数
			public int wordCount;			// ワード踏破数
			public int chainCount;			// チェイン数
			public int flashCount;			// フラッシュ回数
			public int shortWordCount;		// 短いワード踏破数
			public int middleWordCount;		// 中くらいのワード踏破数
			public int longWordCount;		// 長いワード踏破数
			public int katakanaWordCount;	// カタカナワード踏破数
			public int kanjiWordCount;		// 漢字ワード踏破数
			public int hiraganaWordCount;	// ひらがなワード踏破数
			public int useMyDicCount;	// 自辞典使用ワード数
			public int useEquipDicCount;	// 装備辞典使用ワード数
			public int useFriendDicCount;	// 友人辞典使用ワード数
			public string wordStartsWithText;
			public int wordStartsWithCount;	// ワード始点踏破数
			public string wordEndsWithText;
			public int wordEndsWithCount;	// ワード終点踏破数
			public int ruleWordLength;
			public int ruleWordCount;	// ミッションルール「指定のワードのみで構成される」用
			public int hpPercent;	// ミッション終了時に残っていたパネルの割合(0～100)
		}

		#region Fields
		public bool useMissionEquip;
		public bool hideRemainTime;     // 残り試合時間の非表示
		public bool noLimitTime;        // 時間がきても強制終了しない
		public bool noLimitReset;
		public bool disableReset;       // 文字消去無効（フラッシュ限定でも文字消去は発生する）
		public int disablePanelLine;    // 使用不可パネルライン
		/// <summary>
		/// Created together with the params. Nothing in this class resets it between matches.
		/// </summary>
		public Work work = new Work();	// ミッション挑戦中に使用する作業用パラメーター
		#endregion

		/// <summary>
		/// True only when all three bits (1, 2 and 4) are set, as case 45 sets them, or when cases
		/// 42 to 44 have all been applied.
		/// </summary>
		public bool DisableAllFuncButtons { get { return typeSetting == (1 + 2 + 4); } }
		/// <summary>
		/// The single-button properties return false when all three bits are set, so that state is
		/// reported only through DisableAllFuncButtons. Bit 1 maps to Func01, bit 2 to Func02 and
		/// bit 4 to Func03.
		/// </summary>
		public bool DisableFunc01Button { get { return typeSetting != (1 + 2 + 4) && (typeSetting & 1) != 0; } }
		public bool DisableFunc02Button { get { return typeSetting != (1 + 2 + 4) && (typeSetting & 2) != 0; } }
		public bool DisableFunc03Button { get { return typeSetting != (1 + 2 + 4) && (typeSetting & 4) != 0; } }
	}
	#endregion
}
