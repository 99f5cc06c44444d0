/*
 * Wraps analytics calls so that events, spends and purchases are sent only when the connected host
 * name contains "prod". Public methods turn enums or item ids into category strings and labels,
 * then pass them to the private string-based TrackEvent and TrackSpend, which make the
 * MetapsAnalyticsScript calls. A spend is sent both as an event and as a spend.
 */
using UnityEngine;

/// <summary>
/// Metaps分析のラッパー
/// </summary>
public class Analyzer
{
    #region　外部から呼び出すメソッド
    /// <summary>
    /// Event系分析の送信
    /// </summary>
    public static void TrackEvent(Category category, string label)
    {
        // The enum name becomes the category, for example Category.Item sends "Item".
        TrackEvent(category.ToString(), label);
    }

    /// <summary>
    /// 消費系イベントの送信
    /// </summary>
    public static void TrackSpend(Category category, string label, int amount)
    {
        TrackSpend(category.ToString(), label, amount);
    }

    /// <summary>
    /// 課金イベントの送信
    /// </summary>
    public static void TrackPurchase(int amount)
    {
        System.Collections.Generic.Dictionary<string, double> gemDic = new System.Collections.Generic.Dictionary<string, double>() {
            {"GEM10", 200 },
            {"GEM27", 500 },
            {"GEM55", 1000 },
            {"GEM175", 3000 },
            {"GEM333", 5000 },
        };

        // Only ids in the table are sent: amount 27 gives "GEM27", which is found, so 500 is
        // passed with "JPY"; amount 20 gives "GEM20", not found, so nothing is sent.
        var itemid = "GEM" + amount;
        if (    gemDic.ContainsKey(itemid)
            && NetworkManager.GetConnectingHost().Contains("prod"))
        {
            MetapsAnalyticsScript.TrackPurchase(itemid, gemDic[itemid], "JPY");
        }
    }

    /// <summary>
    /// ダイヤ消費を送信
    /// 消費先-個数
    /// ガチャ(抽選)、道具-スピードアタップ、道具-トレーニングプレイ
    /// 石像-1体目、石像-2体目、石像-3体目、魔王
    /// 魔王(1)、魔王(2)、魔王(3)、魔王(4)、魔王(5)
    /// </summary>
    public static void TrackUseGem(DiaType diaType, string label, int amount)
    {
        // The category joins Dia and the type name, for example DiaType.Slot gives "Dia_Slot".
        TrackSpend(GetDiaCategory(diaType), label, amount);
    }

    /// <summary>
    /// ボタン消費を送信
    /// 内容-個数
    /// 名前変更、メルアド登録、キャンペーンコード
    /// </summary>
    public static void TrackUseButton(string label, int amount)
    {
        TrackSpend(Category.Button, label, amount);
    }

    /// <summary>
    /// アイテム消費を送信
    /// "アイテム名"
    /// 
    /// </summary>
    public static void TrackUseItem(string label)
    {
        TrackEvent(Category.Item, label);
    }

    /// <summary>
    /// 乱入召喚を送信
    /// </summary>
    /// <param name="itemId">消費アイテムID</param>
    public static void TrackRannyuCall(int itemId, int amount)
    {
        // Only a call paid with Const.ItemId.STONE is tracked, as a Dia_Other spend labelled
        // CallEnemy; any other item id sends nothing.
        string label = "CallEnemy";
        // ダイヤの場合
        if (itemId == Const.ItemId.STONE)
        {
            TrackUseGem(DiaType.Other, label, amount);
        }
    }

    /// <summary>
    /// バトル開始を送信
    /// </summary>
    public static void TrackBattleStart()
    {
        switch (VersusManager.battleMode)
        {
            // Ranking shares the default branch, so any mode not listed below is also sent as
            // StartBattle.
            case VersusManager.BattleMode.Ranking:
            default:
                TrackEvent(Category.Progress_01, "StartBattle");
                break;
            case VersusManager.BattleMode.Event:
                TrackEvent(Category.Progress_01, "StartEvent");
                break;
            case VersusManager.BattleMode.Mission:
                TrackEvent(Category.Progress_01, "StartMission");
                break;
            case VersusManager.BattleMode.Duel:
                TrackEvent(Category.Progress_01, "StartDuel");
                break;
        }
    }

    #endregion

    #region 分析する関数
    /// <summary>
    /// 分析で使用するカテゴリ
    /// </summary>
    public enum Category
    {
        Button,
        Dia,
        Item,
        Progress,
        Progress_01,
        BossProgress3000,
        BossProgress3001,
        Menu,
        Friend,
    }

    /// <summary>
    /// ダイヤ消費先種別
    /// </summary>
    public enum DiaType
    {
        Slot,           //!<ガチャ
        Extention,      //!<道具
        Other           //!<その他
    }

    static string GetDiaCategory(DiaType diaType)
    {
        return string.Format("{0}_{1}", Category.Dia.ToString(), diaType.ToString());
    }

    /// <summary>
    /// Event分析のWrapper
    /// </summary>
    static void TrackEvent(string category, string label)
    {
        // The host check comes first, so on a host without "prod" in its name nothing is sent.
        if (NetworkManager.GetConnectingHost().Contains("prod"))
        {
            MetapsAnalyticsScript.TrackEvent(category, label);
        }
    }

    /// <summary>
    /// 消費系分析のWrapper
    /// </summary>
    static void TrackSpend(string category, string label, int amount)
    {
        if (NetworkManager.GetConnectingHost().Contains("prod"))
        {
            // A spend is sent twice: first as a plain event under the same category and label,
            // then as a spend carrying the amount.
            MetapsAnalyticsScript.TrackEvent(category, label);
            MetapsAnalyticsScript.TrackSpend(category, label, amount);
        }
    }
    #endregion
}
