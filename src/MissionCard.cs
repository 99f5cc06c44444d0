/*
 * Represents a large mission read from a table row and then wired after loading through
 * SetIndexOffset, SetMissions and SetBoss. Progress is counted by asking each mission for its
 * cleared flag, which reads back through this card's eventInfo. Cards with id below 1000 use the
 * shared normal event info; others look theirs up by id. The bulk setters write clear state
 * through each mission into that same event info.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// 大ミッション
public class MissionCard : ICacheable
{
    public MissionCard() {}

    public MissionCard(IList<string> cols)
    {
        Set(cols);
    }

    public int id { get; private set; }
    public string name { get; private set; }
    public string description { get; private set; }
    public int sceneId { get; private set; } // 振り分け用DB！！ 1岩場、2ダンジョン、3火山、4海底。1~10がシナリオ、11~が本編採取分。機械的に読み込まないように
    public string panelName { get; private set; }
    public int indexOffset { get; private set; }
    public Mission[] missions { get; private set; }
    public Mission boss { get; private set; }

    // 一般ミッション
    public bool IsNormalMission
    {
        get { return id < 1000; }
    }

    // イベントミッション
    public bool IsEventMission
    {
        get { return !IsNormalMission; }
    }

    // 全クリ（ボス含む
    public bool IsComplete
    {
        // Needs all ten clears, while BeBoss needs nine; e.g. nine non-boss clears make BeBoss
        // true and IsComplete false.
        get { return GetClearedCount() == 10; }
    }

    // ボスを倒せる状態か（9まで
    public bool BeBoss
    {
        get { return GetClearedCount() >= 9; } // "全クリ"という定義を「ボス以外9クリア」に変更
    }

    // 計画書情報を取得
    public EventManager.EventInfo eventInfo
    {
        // Looked up again on every access, with no caching.
        get { return IsNormalMission ? EventManager.GetNormalMissionEventInfo() : EventManager.GetEventMissionEventInfo(id); }
    }

    // 読み込み
    public void Set(IList<string> cols)
    {
        // Only columns 0 to 4 are read; indexOffset, missions and boss stay unset until their
        // setters run.
        id           = int.Parse(cols[0]);
        name         = Util.String.ReplaceCR(cols[1]);
        description  = Util.String.ReplaceCR(cols[2]);
        sceneId      = int.Parse(cols[3]);
        panelName    = Util.String.ReplaceCR(cols[4]);
    }

    // DBロード後に設定する
    public void SetIndexOffset(int _indexOffset)
    {
        indexOffset = _indexOffset;
    }

    // DBロード後に設定する
    public void SetMissions(Mission[] _missions)
    {
        missions = _missions;
    }

    public void SetBoss(Mission _boss)
    {
        boss = _boss;
    }

    // クリア数カウント
    public int GetClearedCount()
    {
        // Requires SetMissions to have run first.
        return missions.Count(e => e.cleared);
    }

    // 小ミッションをすべてクリア状態にする
    // ボスも含む
    public void SetAllPanelCleared(bool cleared)
    {
        foreach (var mission in missions) {
            mission.cleared = cleared;
        }
    }

    // 小ミッションをすべてクリア状態にする
    // ボスを除く
    public void SetAllPanelClearedWithoutBoss()
    {
        foreach (var mission in missions) {
            // Marks the boss uncleared and every other mission cleared.
            mission.cleared = !mission.IsBoss;
        }
    }

    // 小ミッションを8つクリア状態にする
    // ボスを除く
    public void Set8PanelCleared()
    {
        foreach (var mission in missions) {
            // The first panel (panelId 1) and the boss are set uncleared; every other mission is
            // set cleared.
            mission.cleared = mission.panelIndex != 0 && !mission.IsBoss;
        }
    }
}
