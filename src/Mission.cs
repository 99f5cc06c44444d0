/*
 * Holds one small mission built from a table row, resolving its four rule ids through
 * MissionManager and reading clear state from the owning card's event info rather than storing it
 * here. Set must run before rules or any card-based property is used. Matching runs as a cycle:
 * CheckResetMatch or Reset clears rule results and matchParams, then SetupMatch builds one fresh
 * matchParams from every rule. Rule results left from an earlier round are only logged, never
 * rejected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Mission : ICacheable
{
    /// <summary>
    /// While true, cleared reads false even when the event info records a clear.
    /// </summary>
    public bool clearedInBattle = false;
    public MissionManager.MissionMatchParams matchParams = null; // マッチング
    public MissionRuleEquips ruleEquips = null; // 属性ルール装備

    public Mission(){}

    public Mission(IList<string> cols)
    {
        Set(cols);
    }

    public int id { get; private set; }
    public int cardId { get; private set; } // 大ミッションID
    public int panelId { get; private set; } // 小ミッションID
    public string name { get; private set; }
    public string description { get; private set; }
    public int difficulty { get; private set; } // 難易度
    public int victory { get; private set; } // 判定値100
    public MissionRule[] rules { get; private set; } // ルール
    public EventManager.RewardJson reward { get; private set; } // 報酬
    public int tipsId { get; private set; }

    // 大ミッション取得
    public MissionCard card
    {
        get { return MissionManager.GetMissionCard(cardId); }
    }

    // ミッション番号
    public int index
    {
        // Position used as the key into eventInfo; e.g. indexOffset 20 and panelId 3 give 20 + 2 =
        // 22.
        get { return card.indexOffset + panelIndex; }
    }

    // panel配列indexに変換
    public int panelIndex
    {
        get { return panelId - 1; }
    }

    // ボスか
    public bool IsBoss
    {
        // The boss is panelId 10, so its panelIndex is 9.
        get { return panelId == 10; }
    }

    // クリア済みか
    public bool cleared
    {
        get {
            // A stored value above zero counts as cleared; IsFirstClear below checks for exactly
            // 1.
            return card.eventInfo != null && !clearedInBattle && card.eventInfo.GetCleared(index) > 0;
        }

        set {
            // With no event info the assignment is dropped and nothing is recorded.
            if (card.eventInfo != null){
                card.eventInfo.SetCleared(index, value);
            }
        }
    }

    // 初クリアか
    public bool IsFirstClear
    {
        get { return card.eventInfo != null && card.eventInfo.GetCleared(index) == 1; }
    }

    // 読み込み
    public void Set(IList<string> cols)
    {
        // Columns 1 and 12 are not read; 8 to 11 hold rule ids, 13 the reward JSON and 14 the
        // optional tips id.
        id          = int.Parse(cols[0]);
        cardId      = int.Parse(cols[2]);
        panelId     = int.Parse(cols[3]);
        name        = Util.String.ReplaceCR(cols[4]);
        description = Util.String.ReplaceCR(cols[5]);
        difficulty  = int.Parse(cols[6]);
        victory     = int.Parse(cols[7]);

        // Exactly four rule slots per row.
        int[] ruleIds = new[]{ int.Parse(cols[8]), int.Parse(cols[9]), int.Parse(cols[10]), int.Parse(cols[11]) };
        var rules = new List<MissionRule>();
        foreach (var ruleId in ruleIds) {
            var rule = MissionManager.GetMissionRule(ruleId);
            if (rule == null) {
                Debug.LogError("Error: " + ruleId);
            }
            
            // 空要素は除外
            if (rule.ruleType.id != 0) {
                rules.Add(rule);
            }

            if (rule.ruleType.id == 24) { // 属性ルールとの特別処理
                // If several slots have type 24, the last one's equips JSON is kept.
                ruleEquips = NetworkManager.FromJson<MissionRuleEquips>(rule.equipsJSON);
            }
        }
        this.rules = rules.ToArray();
        reward = NetworkManager.FromJson<EventManager.RewardJson>(cols[13]);
        // Rows with 14 or fewer columns get tipsId 0.
        tipsId = cols.Count > 14 ? int.Parse(cols[14]) : 0;
    }

    // パネル画面を開いて最初はパネルをクリックする時に、リセットがあるべき
    public void CheckResetMatch()
    {
        // Leftover match or rule state is only logged; the Reset call below clears it either way.
        if (matchParams != null) {
            Debug.LogError("Error: not reset");
        }

        foreach (var rule in rules) {
            if (rule.result != MissionRule.Result.None) {
                Debug.LogError("Error: not reset");
            }
        }

        // ルール判定もここでリセット
        Reset();
    }

    // パネル画面を開いて小ミッション選択するとき
    // パネル画面を開いてマッチングの再割り振りするとき
    // パネル画面を開いて再バトルしたら、もう一回マッチングを再割り振りするとき
    public void SetupMatch()
    {
        // Always replaces matchParams; rules should already be None, otherwise only an error is
        // logged.
        matchParams = new MissionManager.MissionMatchParams();
        foreach (var rule in rules) {
            // 割り振るの前に、ルールをリセットしているべき
            if (rule.result != MissionRule.Result.None) {
                Debug.LogError("Error: not reset");
            }

            // Every rule writes into the same matchParams object, so all rules combine into one
            // match setup.
            MissionManager.SetupMatchParams(matchParams, rule);
        }
    }

    // ルール判定リセット
    void ResetRuleResults()
    {
        foreach (var rule in rules) {
            rule.ClearResult();
        }
    }

    // 全部まとめてリセット
    public void Reset()
    {
        // Clears rule results first, then drops matchParams, leaving the state CheckResetMatch and
        // SetupMatch expect.
        ResetRuleResults();
        matchParams = null;
    }
}
