using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// クエスト管理と、クエストで使用したゲーム内通貨・アイテムの記録
/// </summary>
public class QuestManager : MonoBehaviour {
  /// <summary>
  /// ステージリスト
  /// </summary>
  private static Dictionary<int, Stage> stages;

  /// <summary>
  /// クエストリスト
  /// </summary>
  private static IEnumerable<Quest> quests;

  /// <summary>
  /// 現在のクエストインデックス
  /// </summary>
  private static int currentIdx;

  /// <summary>
  /// 現在のステージ ID
  /// </summary>
  private static int currentStageId;

  /// <summary>
  /// 現在のバトル
  /// </summary>
  private static int currentBattle;

  /// <summary>
  /// 現在のステージのクエストリスト
  /// </summary>
  private static IEnumerable<Quest> currentSet;

  /// <summary>
  /// 対戦ルールテーブル (ルール名, 説明)
  /// </summary>
  private static string[][] rules;

  public static int battleTicks = 0;

  /// <summary>
  /// ユーザーの発言
  /// </summary>
  private static readonly List<WordInfo> Words = new List<WordInfo>();

  /// <summary>
  /// 各クエストにて使用したゲーム内通貨
  /// </summary>
  private static EncryptedInt usedGems = new EncryptedInt(28723, 0);

  /// <summary>
  /// 使用したアイテムのIDのリスト
  /// </summary>
  private static readonly List<int> UsedItems = new List<int>();

  /// <summary>
  /// ゲームのルール
  /// </summary>
  public enum GameRule {
    None,
    Normal,
    TwoChars,
    Head,
    Sandwich,
    UnderThreeChars,
    NoLimitation
  };

  /// <summary>
  /// ゲームのサブルール
  /// </summary>
  public enum GameSubRule {
    None,                 // 何もなし
    NoReset,
    NoResetRecover,
    NoTimeExtend,         // 制限時間延長不可
    NoHitPointRecover,    // HP回復不可
    NoTimeLimitExtend,
    Equip0,
    Equip1,
    Equip2,
    Equip3,
    NoWordBookHint,       // ワードブックによるヒント表示不可
    NoChainBonus,         // チェインボーナス加算されない
    NoDelete,             // 削除キーなし
    NoPrejudge,
    EquipTimeFreeze
  }

  /// <summary>
  /// ルール番号とルールの対応表
  /// </summary>
  private static readonly GameRule[] RuleTable = {
    GameRule.None,
    GameRule.Normal,
    GameRule.TwoChars,
    GameRule.Head,
    GameRule.Sandwich,
    GameRule.UnderThreeChars,
    GameRule.NoLimitation
  };

  /// <summary>
  /// 適用中のサブルール
  /// </summary>
  private static readonly List<GameSubRule> SubRules = new List<GameSubRule>();

  /// <summary>
  /// 最初のお題の文字
  /// </summary>
  public static char FirstTheme { get; set; }

  /// <summary>
  /// クエスト開始時のゲーム内通貨数を記録
  /// </summary>
  /// <param name="n">ゲーム内通貨数</param>
  public static void SetInitGems(int n) {
    GameManager.PrefsSet("QuestInitGems", n);
  }

  /// <summary>
  /// クエスト開始時のゲーム内通貨数を取得
  /// </summary>
  /// <returns></returns>
  public static int GetInitGems() {
    return GameManager.PrefsGet<int>("QuestInitGems");
  }

  /// <summary>
  /// 使用したゲーム内通貨を記録
  /// </summary>
  /// <param name="n">使用したゲーム内通貨数</param>
  public static void UseGem(int n) {
    // The running total is written to prefs on every call, so the stored value is always the sum
    // for the whole quest, not the last amount.
    usedGems += n;
    GameManager.PrefsSet("QuestGems", usedGems.value);
  }

  /// <summary>
  /// 使用したアイテムを記録
  /// </summary>
  /// <param name="id"></param>
  public static void UseItem(int id) {
    // Duplicates are kept, so an item used twice appears twice in the stored list.
    UsedItems.Add(id);
    GameManager.PrefsSet("QuestItems", UsedItems);
  }

  /// <summary>
  /// 使用したゲーム内通貨数を取得
  /// </summary>
  /// <returns>ゲーム内通貨数</returns>
  public static int GetUsedGems() {
    return (int)usedGems;
  }

  /// <summary>
  /// 使用したアイテムの現在の所持数を記録
  /// </summary>
  public static void SetInitItems() {
    // Distinct gives one entry per item ID, and the string keys match what GetInitItems and
    // IsAnythingUnsent read back. Only items already in UsedItems are captured, so this has to run
    // after they are recorded.
    var items = UsedItems.Distinct().ToDictionary(id => id.ToString(), id => GameManager.player.GetItemCount(id));
    GameManager.PrefsSet("QuestInitItems", items);
  }

  /// <summary>
  /// 記録したアイテム所持数を取得
  /// </summary>
  /// <returns></returns>
  public static Dictionary<string, int> GetInitItems() {
    return GameManager.PrefsTryGet<Dictionary<string, int>>("QuestInitItems");
  }

  /// <summary>
  /// すべて削除する
  /// </summary>
  public static void ClearUsed() {
    // The prefs keys and the in-memory totals are cleared together, so a later UseGem or UseItem
    // starts again from zero.
    GameManager.PrefsDeleteKey("QuestInitGems");
    GameManager.PrefsDeleteKey("QuestGems");
    GameManager.PrefsDeleteKey("QuestInitItems");
    GameManager.PrefsDeleteKey("QuestItems");

    usedGems.Clear();
    UsedItems.Clear();
  }

  /// <summary>
  /// 未送信の使用記録があるか
  /// </summary>
  /// <returns></returns>
  public static bool IsAnythingUnsent() {
    // Any recorded spending means a record exists; if the starting gem count was never stored, it
    // counts as unsent.
    if (GameManager.PrefsHasKey("QuestGems")) {
      // With a start record, the result depends only on comparing the stored start count with the
      // player's current gems.
      return GameManager.PrefsHasKey("QuestInitGems") ? (GetInitGems() == (int)GameManager.player.status.gems) : true;
    } else if (GameManager.PrefsHasKey("QuestItems")) {
      // Item keys were stored as strings by SetInitItems, so they are parsed back to ints here;
      // any item whose current count differs from its start count makes this true.
      return GameManager.PrefsHasKey("QuestInitItems") ? GetInitItems().Any(item => GameManager.player.GetItemCount(int.Parse(item.Key)) != item.Value) : true;
    }
    // No spending key at all means nothing is pending, whatever the start records hold.
    return false;
  }

  /// <summary>
  /// 現在のクエストのルール
  /// </summary>
  /// <returns></returns>
  public static GameRule GetRule() {
    // The rule number from the table indexes RuleTable directly, so it must be from 0 to 6.
    return RuleTable[GetRuleNumber()];
  }

  /// <summary>
  /// ゲームのルール番号
  /// </summary>
  /// <returns></returns>
  public static int GetRuleNumber() {
    // currentSet is a deferred query over quests, so ElementAt walks it again on each call.
    // currentIdx must be below the quest count of the current stage.
    return currentSet.ElementAt(currentIdx).rule;
  }

  /// <summary>
  /// ゲームのルール名
  /// </summary>
  /// <returns></returns>
  public static string GetRuleName() {
    return rules[GetRuleNumber()][0];
  }

  /// <summary>
  /// ゲームのルールの説明
  /// </summary>
  /// <returns></returns>
  public static string GetRuleDescription() {
    return rules[GetRuleNumber()][1];
  }

  /// <summary>
  /// サブルールが含まれているか
  /// </summary>
  /// <returns></returns>
  public static bool SubRuleContains(GameSubRule rule) {
    return SubRules.Contains(rule);
  }

  /// <summary>
  /// 対戦ルールテーブルをロード
  /// </summary>
  private static void LoadRules() {
    // The rule table is loaded only once; later Init calls keep the first table.
    if (rules != null) {
      return;
    }

    var rs = new List<string[]>();
    GameManager.InitFromResources("対戦ルール", cols => {
      rs.Add(new[] { cols.ElementAt(0), cols.ElementAt(1), cols.ElementAt(2) });
    });

    // The array has one slot per row plus one and is indexed by the number in column 0. Rule
    // numbers must therefore lie from 0 to the row count. A number that is skipped leaves a null
    // entry, and GetRuleName throws for it.
    rules = new string[rs.Count() + 1][];
    foreach (var r in rs) {
      rules[int.Parse(r[0])] = new[] { r[1], r[2] };
    }
  }

  /// <summary>
  /// クエストテーブルをロード
  /// </summary>
  /// <param name="text">クエストテーブルのテキスト(null ならリソースから)</param>
  public static void Init(string text = null) {
    var results = new List<Quest>();
    Action<IEnumerable<string>> gen_quests = cols => {
      // クエストの詳細
      const int QUEST_STAGE_ID = 0;
      const int QUEST_ID = 1;
      const int CHAR_ID = 3;
      const int CHAR_NAME = 5;
      const int CHAR_DESCRIPTION = 6;
      const int CHAR_SCENE = 7;
      const int QUEST_STAMINA = 8;
      const int QUEST_DIFFICULTY = 9;
      const int QUEST_SCENARIO_ID = 10;
      const int ENEMY_MSG = 11;
      const int PLAYER_MSG = 12;
      const int QUEST_AFTER_SCENARIO_ID = 14;
      const int RULE = 4;
      const int BOSS_BATTLE_NUM = 15;
      const int STICKER_ID = 16;
      const int QUEST_SCHOOL = 19;

      var stage = int.Parse(cols.ElementAt(QUEST_STAGE_ID));
      var quest = int.Parse(cols.ElementAt(QUEST_ID));
      var cId = int.Parse(cols.ElementAt(CHAR_ID));
      var sId = int.Parse(cols.ElementAt(QUEST_SCENARIO_ID));
      var asId = int.Parse(cols.ElementAt(QUEST_AFTER_SCENARIO_ID));
      // Rows sharing a stage and quest ID make up one quest. Only the first row supplies rule,
      // name, stamina, difficulty, boss count, sticker and school; later rows add only a
      // character, scenarios and messages.
      var qs = results.Where(q => (q.stageId == stage) && (q.id == quest));
      if (qs.Any()) {
        // 同じクエストの 2 行目以降はバトルを追加
        var q = qs.First();
        // num starts at 1 in the constructor, so three rows for one quest give num 3.
        q.num++;
        q.charIds.Add(cId);
        q.scenarioIds.Add(sId);
        q.afterScenarioIds.Add(asId);
        q.enemyMsgs.Add(cols.ElementAt(ENEMY_MSG));
        q.playerMsgs.Add(cols.ElementAt(PLAYER_MSG));
      } else {
        results.Add(new Quest(stage, quest, cId, int.Parse(cols.ElementAt(RULE)), cols.ElementAt(CHAR_NAME), cols.ElementAt(CHAR_DESCRIPTION), cols.ElementAt(CHAR_SCENE), int.Parse(cols.ElementAt(QUEST_STAMINA)), 1, int.Parse(cols.ElementAt(QUEST_DIFFICULTY)),
                              sId, cols.ElementAt(ENEMY_MSG), cols.ElementAt(PLAYER_MSG), asId, int.Parse(cols.ElementAt(BOSS_BATTLE_NUM)), int.Parse(cols.ElementAt(STICKER_ID)), cols.ElementAt(QUEST_SCHOOL)));
      }
    };

    if (text == null) {
      GameManager.InitFromResources("quest", gen_quests);
    }
    else {
      GameManager.InitFromText(text, gen_quests);
    }

    quests = results;

    // 修練ステージのクエストはすべて解放されている
    foreach (var q in quests.Where(i => i.stageId == 0)) {
      q.bUnlocked = true;
    }

    // 1 つ目は解放されている
    currentIdx = 0;

    // 修練以外のステージは先頭から解放
    foreach (var q in quests.SkipWhile(i => i.stageId == 0).Take(currentIdx + 1)) {
      q.bUnlocked = true;
    }

    currentStageId = quests.First().stageId - 1;
    // currentStageId is set to a value other than the first stage's ID so that selecting that stage
    // is not cut short by the early return in SelectStage.
    SelectStage(quests.First().stageId);

    LoadRules();
  }

  /// <summary>
  /// 現在のステージで解放済みのクエスト数
  /// </summary>
  /// <returns></returns>
  public static int GetUnlockedCnt() {
    // This counts every unlocked quest in the stage, not only a leading run of them.
    return currentSet.Count(q => q.bUnlocked);
  }

  /// <summary>
  /// 現在のステージを変更
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static bool SelectStage(int id) {
    // Selecting the stage that is already current changes neither currentSet nor currentIdx.
    if (currentStageId == id) {
      return true;
    }
    else {
      // The filter is stored unevaluated, so later reads see changes to quests and to their unlock
      // flags.
      var qs = System.Linq.Enumerable.Where(quests, q => q.stageId == id);
      if (qs.Any()) {
        currentStageId = id;
        currentSet = qs;

        // 解放済みの最後のクエストを選択
        currentIdx = Math.Max(GetUnlockedCnt() - 1, 0);

        return true;
      }
      else {
        // An unknown stage ID leaves the current stage and index unchanged.
        return false;
      }
    }
  }

  /// <summary>
  /// クエストリスト
  /// </summary>
  /// <returns></returns>
  public static IEnumerable<Quest> GetQuests() {
    return quests;
  }

  /// <summary>
  /// 現在のクエスト
  /// </summary>
  /// <returns></returns>
  public static Quest GetQuest() {
    return currentSet.ElementAt(currentIdx);
  }

  /// <summary>
  /// クエスト ID
  /// </summary>
  /// <returns></returns>
  public static int GetQuestId() {
    return GetQuest().id;
  }

  /// <summary>
  /// 現在開放されている最新のクエストID
  /// </summary>
  /// <returns></returns>
  public static int GetLatestUnlockedQuestId() {
    // This looks at the whole list, across stages, and stops at the first locked quest. First
    // throws InvalidOperationException if the very first quest is locked.
    return quests.TakeWhile(q => q.bUnlocked).Reverse().First().id;
  }

  /// <summary>
  /// 解放済みクエストのIDリスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<int> GetQuestIds(int n) {
    return GetQuestCommonsDistinct(n, q => q.id);
  }

  /// <summary>
  /// クエスト名リスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<string> GetQuestNames(int n) {
    return GetQuestCommonsDistinct(n, q => q.name);
  }

  /// <summary>
  /// クエスト説明文リスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<string> GetQuestDescriptions(int n) {
    return GetQuestCommonsDistinct(n, q => q.description);
  }

  /// <summary>
  ///必要なスタミナ
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<int> GetQuestStaminas(int n) {
    return GetQuestCommons(n, q => q.stamina);
  }

  /// <summary>
  /// バトル回数リスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<int> GetQuestBattleNums(int n) {
    return GetQuestCommons(n, q => q.num);
  }

  /// <summary>
  /// 難易度リスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<int> GetQuestDifficultys(int n) {
    return GetQuestCommons(n, q => q.difficulty);
  }

  /// <summary>
  /// ボス戦バトル回数リスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<int> GetQuestBossBattleNums(int n) {
    return GetQuestCommons(n, q => q.bossBattleNum);
  }

  /// <summary>
  /// ステッカー ID リスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<int> GetQuestStickerIds(int n) {
    return GetQuestCommons(n, q => q.stickerId);
  }

  /// <summary>
  /// 希望校リスト
  /// </summary>
  /// <param name="n"></param>
  /// <returns></returns>
  public static IEnumerable<string> GetQuestSchools(int n) {
    return GetQuestCommons(n, q => q.school);
  }

  /// <summary>
  /// 解放済みクエストの値を新しい順に n 件返す
  /// </summary>
  /// <param name="n"></param>
  /// <param name="selector"></param>
  /// <returns></returns>
  private static IEnumerable<T> GetQuestCommons<T>(int n, Func<Quest, T> selector) {
    // TakeWhile stops at the first locked quest, and Reverse puts the newest first. With A, B and
    // C unlocked, D locked and n=2, this yields C, B.
    return currentSet.TakeWhile(q => q.bUnlocked).Select(selector).Reverse().Take(n);
  }

  /// <summary>
  /// 解放済みクエストの値を重複を除いて新しい順に n 件返す
  /// </summary>
  /// <param name="n"></param>
  /// <param name="selector"></param>
  /// <returns></returns>
  private static IEnumerable<T> GetQuestCommonsDistinct<T>(int n, Func<Quest, T> selector) {
    // Distinct runs before Reverse, so a repeated value keeps its earliest position. With values
    // x, y, x this yields y, x.
    return currentSet.TakeWhile(q => q.bUnlocked).Select(selector).Distinct().Reverse().Take(n);
  }

  /// <summary>
  /// ユーザーがこれまでに発言した単語か(読み)
  /// </summary>
  /// <param name="yomi"></param>
  /// <returns></returns>
  public static bool HasPlayerSaid(string yomi) {
    return Words.Any(w => w.yomi == yomi);
  }

  /// <summary>
  /// ユーザーがこれまでに発言した単語か(ID)
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static bool HasPlayerSaid(uint id) {
    return Words.Any(w => w.id == id);
  }

  /// <summary>
  /// クエスト
  /// </summary>
  public class Quest {
    /// <summary>
    /// ステージ ID
    /// </summary>
    public int stageId;

    /// <summary>
    /// クエスト ID
    /// </summary>
    public int id;

    /// <summary>
    /// 相手キャラ
    /// </summary>
    public List<int> charIds;

    /// <summary>
    /// ゲームのルール
    /// </summary>
    public int rule;

    /// <summary>
    /// クエストのテキスト
    /// </summary>
    public string name;

    /// <summary>
    /// キャラのコメント
    /// </summary>
    public string description;

    /// <summary>
    /// キャラクターシーン
    /// </summary>
    public string scene;

    /// <summary>
    /// 必要なスタミナ
    /// </summary>
    public int stamina;

    /// <summary>
    /// バトル回数
    /// </summary>
    public int num;

    /// <summary>
    /// 相手の強さ
    /// </summary>
    public int difficulty;

    /// <summary>
    /// バトルごとのシナリオファイル ID
    /// </summary>
    public List<int> scenarioIds;

    /// <summary>
    /// クエスト終了後のシナリオファイル ID
    /// </summary>
    public List<int> afterScenarioIds;

    /// <summary>
    /// 対戦開始時と勝利時のキャラセリフ
    /// </summary>
    public List<string> enemyMsgs;

    /// <summary>
    /// 対戦開始時と勝利時のユーザーセリフ
    /// </summary>
    public List<string> playerMsgs;

    /// <summary>
    /// ボスキャラのバトル回数
    /// </summary>
    public int bossBattleNum;

    /// <summary>
    /// ステッカー ID
    /// </summary>
    public int stickerId;

    /// <summary>
    /// 希望校
    /// </summary>
    public string school;

    /// <summary>
    /// 解放済み
    /// </summary>
    public bool bUnlocked;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="stageId"></param>
    /// <param name="id"></param>
    /// <param name="charId"></param>
    /// <param name="rule"></param>
    /// <param name="name"></param>
    /// <param name="description"></param>
    /// <param name="scene"></param>
    /// <param name="stamina"></param>
    /// <param name="num"></param>
    /// <param name="difficulty"></param>
    /// <param name="scenarioId"></param>
    /// <param name="enemyMsg"></param>
    /// <param name="playerMsg"></param>
    /// <param name="afterScenarioId"></param>
    /// <param name="bossBattleNum"></param>
    /// <param name="stickerId"></param>
    /// <param name="school"></param>
    public Quest(int stageId, int id, int charId, int rule, string name, string description, string scene, int stamina, int num, int difficulty, int scenarioId, string enemyMsg, string playerMsg, int afterScenarioId, int bossBattleNum, int stickerId, string school) {
      this.stageId = stageId;
      this.id = id;
      // Each per-battle list starts with the first row's entry; Init appends one entry for each
      // further row.
      this.charIds = new List<int> { charId };
      this.rule = rule;
      this.name = name;
      this.description = description;
      this.scene = scene;
      this.stamina = stamina;
      this.num = num;
      this.difficulty = difficulty;
      this.scenarioIds = new List<int> { scenarioId };
      this.afterScenarioIds = new List<int> { afterScenarioId };
      this.enemyMsgs = new List<string> { enemyMsg };
      this.playerMsgs = new List<string> { playerMsg };
      this.bossBattleNum = bossBattleNum;
      this.stickerId = stickerId;
      this.school = school;

      // 未解放
      bUnlocked = false;
    }
  }

  /// <summary>
  /// ステージ
  /// </summary>
  public class Stage {
    /// <summary>
    /// ステージ ID
    /// </summary>
    public int id;

    /// <summary>
    /// ステージ名
    /// </summary>
    public string name;

    /// <summary>
    /// 簡単な導入文
    /// </summary>
    public string description;

    /// <summary>
    /// ステージごとの最初の会話ファイルID
    /// </summary>
    public int scenarioId;

    /// <summary>
    /// ステージ背景
    /// </summary>
    public string scene;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="cols"></param>
    public Stage(IEnumerable<string> cols) {
      // Columns 4 and 5 are not read.
      id = int.Parse(cols.ElementAt(0));
      name = cols.ElementAt(1);
      description = cols.ElementAt(2);
      scenarioId = int.Parse(cols.ElementAt(3));
      scene = cols.ElementAt(6);
    }
  }
}
