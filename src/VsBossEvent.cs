/*
 * Drives a vertical list screen of event opponents: the player fights them in order, earns a stamp
 * for each win and can rematch any opponent already beaten. Awake caches child objects into static
 * fields. OnEnable starts DoOnEnable, which pauses scene transitions, loads atlases, reads the
 * boss table and progress from the static eventInfo, builds one entry per opponent plus an
 * optional loop entry, and lays out and scrolls the list. It then either starts a battle queued
 * before a scenario transit or plays the win-stamp sequence in DoStamp. Tapping an entry goes
 * through OnSelectList, a confirmation dialog and StartEventBattle into VersusManager, and
 * OnDisable unloads atlases and destroys the built entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VsBossEvent : MonoBehaviour
{
    /// <summary>
    /// Instantiated for entries whose Info.IsBoss() is true; prefabZako is used for every other
    /// regular opponent.
    /// </summary>
    public GameObject prefabBoss;
    public GameObject prefabZako;

    /// <summary>
    /// Holds the UIScrollView that SetupList lays out and scrolls; it is found in Awake.
    /// </summary>
    static GameObject goListPanel;
    static GameObject goListRoot;
    static UIScrollView scrollView;

    /// <summary>
    /// Shared stamp animation objects under goListRoot; DoStamp moves them onto the won entry, and
    /// DoStamp and OnDisable move them back to goListRoot.
    /// </summary>
    static GameObject goGekihaStampAnim;
    static GameObject goGekihaStamp2Anim;
    static GameObject goKakutokuStampAnim;

    /// <summary>
    /// Scene panel reused as the loop entry instead of being instantiated; DoOnEnable renames it to
    /// its entry number, so nameLoopPanel keeps the name OnDisable restores.
    /// </summary>
    static GameObject goLoopPanel;
    static string nameLoopPanel;

    // for VersusManager.EventInfo
    public static EventManager.EventInfo eventInfo;
    /// <summary>
    /// Scenario ids of the chosen opponent, captured in the dialog callback just before the battle
    /// starts.
    /// </summary>
    public static int beforeBattleScenarioId;
    public static int afterBattleScenarioId;
    /// <summary>
    /// Index of an already beaten, non-loop opponent picked for a rematch, or -1 for the progress
    /// battle. Example: with 3 wins, tapping button "2" gives rankParam 1, which is below 3, so the
    /// value is 1.
    /// </summary>
    public static int battleEventRankParam;
    /// <summary>
    /// Set by BattleWin for non-rematch wins; makes GetWinCount subtract one until DoStamp clears
    /// it.
    /// </summary>
    public static bool afterBattleWin;
    /// <summary>
    /// Set before transiting back to this screen after a pre-battle scenario; DoOnEnable consumes
    /// it and starts the battle.
    /// </summary>
    static bool autoStartEventBattle;

    /// <summary>
    /// Blocks taps and the back button once a transition or scenario has started; cleared in
    /// OnDisable and DoOnEnable.
    /// </summary>
    bool leaving;
    /// <summary>
    /// Entries indexed by opponent index (0 is the first opponent); when HasLoop, the last slot is
    /// the loop panel.
    /// </summary>
    GameObject[] goList;

    static EventManager.Boss.BossTable bossTable;
    static EventManager.EventProgress progress;
    static Dictionary<string, int> bis;

    /*********************************************************************
     * Debug functions
     ********************************************************************/
    static readonly string[] UnLoadSceneNameList = new string[]{};

    /// <summary>
    /// When true, every entry including the loop is shown and selectable, and selecting one
    /// rewrites progress; StartEventBattle turns it off when the battle begins.
    /// </summary>
    static bool bEnableDebugFunctions = false;

        /// <summary>
        /// デバッグ機能を有効化するかを設定
        /// </summary>
        /// <param name="enable">設定する値</param>
        public static void SetEnableDebugFunctions(bool enable)
        {
            bEnableDebugFunctions = enable;
        }

        /// <summary>
        /// デバッグ機能の有効化設定をトグル
        /// </summary>
        public static void ToggleEnableDebugFunctions()
        {
            bEnableDebugFunctions = bEnableDebugFunctions ? false : true;
        }

        /// <summary>
        /// デバッグ機能が有効か
        /// </summary>
        /// <returns>デバッグ機能の有効化設定</returns>
        public static bool GetEnableDebugFunctions()
        {
            return bEnableDebugFunctions;
        }
    /*********************************************************************/

    static int EnemyListCount = 1;
    /// <summary>
    /// Both counts are refreshed from bossTable in DoOnEnable before any list code runs.
    /// </summary>
    static bool HasLoop = false;

    static int MaxListCount {
        // Example: 5 opponents and a loop give 6 slots; without a loop, 5.
        get { return EnemyListCount + (HasLoop ? 1 : 0); }
    }

    static int DisplayListCount {
        // The loop entry is only listed once the player has reached it, or in debug mode.
        get { return bEnableDebugFunctions || IsInLoop() ? MaxListCount : EnemyListCount; }
    }

    static int GetWinCount()
    {
        // 勝数は「次に戦う相手リストのインデックス」と一致する
        // 敗北すると勝数は初期化されるので、現在の勝数（進行度）は
        // 負けたときはおよそ前回の値（最大の値）となり
        // 勝ったときは現在の勝数から1引く
        return Mathf.Max(0, progress.progress + (afterBattleWin ? -1 : 0));
    }

    static int GetLoopGekihaCount()
    {
        // Wins beyond the regular list. Example: 5 opponents, progress 8 right after a win gives a
        // win count of 7, so 2 loop wins.
        return Mathf.Max(0, GetWinCount() - EnemyListCount);
    }

    static int GetCurrentIndex()
    {
        // Example: 5 opponents with a loop and a win count of 7 clamps to 5, the loop slot;
        // without a loop, a win count of 5 clamps to 4, the last opponent.
        return Mathf.Clamp(GetWinCount(), 0, MaxListCount-1);
    }

    static bool IsLastEnemyIndex(int index) {
        // Also true for any index past the end, so the loop slot counts as well.
        return index >= EnemyListCount-1;
    }

    static bool IsLoopIndex(int index) {
        return HasLoop && index >= EnemyListCount;
    }

    static bool IsInLoop() {
        return IsLoopIndex(GetCurrentIndex());
    }

    public static bool IsBossBattle() {
        // A rematch asks about the chosen opponent; otherwise about the current one.
        int param = battleEventRankParam != -1 ? battleEventRankParam : GetCurrentIndex();
        return bossTable.GetInfo(param).IsBoss();
    }

    public static bool IsReMatch() {
        return battleEventRankParam != -1;
    }

    public static int GetCurrentBattle() {
        return IsReMatch() ? battleEventRankParam : GetWinCount();
    }

    string GetDialogText(int index)
    {
        // The loop slot has no opponent name, so it gets the generic text.
        if (index < EnemyListCount) {
            EventManager.Boss.Info ebi = bossTable.GetInfo(index);
            return string.Format("【{0}】\n\n{1}との対戦を\n開始します。よろしいですか？", eventInfo.name, ebi.charName);
        }

        return string.Format("【{0}】\n\n対戦を開始します。\nよろしいですか？", eventInfo.name);
    }

    public void OnSelectList()
    {
        if (leaving) {
            return;
        }

        if (eventInfo == null) {
            return;
        }

        // Entry names are 1-based entry numbers assigned in DoOnEnable, so rankParam is the
        // 0-based opponent index.
        int buttonId = int.Parse(UIButton.current.name);
        int rankParam = buttonId-1;
        // Only beaten regular opponents become rematches; the loop entry always runs as the
        // progress battle.
        battleEventRankParam = !IsLoopIndex(rankParam) && rankParam < GetWinCount() ? rankParam : -1;

        // Entries beyond the current one are locked unless debug is on.
        if (!bEnableDebugFunctions && rankParam > GetCurrentIndex()) {
            return;
        }

        GameManager.PlaySFX("se_sys_kettei02");

        // In debug, picking a regular entry makes it the current battle by moving progress there;
        // progress is saved even for the loop entry.
        if (bEnableDebugFunctions) {
            if (buttonId <= EnemyListCount) {
                progress.progress = rankParam;
                battleEventRankParam = -1;
            }
            EventManager.SetEventProgress(eventInfo.id, progress);
        }

        string dialogText = GetDialogText(rankParam);

        MessageDialog.TwoButton(string.Empty, dialogText, "はい", "いいえ",
            () => {
                // The callback returns whether it started a pre-battle scenario, which takes over
                // the flow.
                StartEventBattle(eventInfo, battleEventRankParam,
                    () => {
                        // battleEventRankParam was already set above, so this resolves to the
                        // rematch or the progress index.
                        int index = GetCurrentBattle();
                        EventManager.Boss.Info ebi = bossTable.GetInfo(index);
                        beforeBattleScenarioId = ebi.scenario;
                        afterBattleScenarioId  = ebi.afterScenario;
                        if (VsScenario.IsValidScenarioId(beforeBattleScenarioId)) {
                            // Runs after the scenario ends: it re-registers the event and returns
                            // to this screen with autoStartEventBattle set, so DoOnEnable starts
                            // the battle.
                            Action action = () => {
                                VersusManager.SetEventId(eventInfo.id, battleEventRankParam);

                                autoStartEventBattle = true;    // OnEnable 側で戦闘開始する
                                SceneManager.Transit("VGoToBossEvent", false);
                                InputCanceler.SetActiveInTransit();
                                leaving = true;
                            };
                            VsScenario.StartScenario(beforeBattleScenarioId, false, false, null, action);
                            // Set at once so taps made while the scenario is playing are ignored.
                            leaving = true;
                            return true;
                        }
                        return false;
                    }
                );
            },
            null/*no operation*/
        );
    }

    void StartEventBattle(EventManager.EventInfo e, int rankParam, Func<bool> isStartScenario = null)
    {
        if (e == null) {
            return;
        }

        // Registers the event and mode before ReadyToBattle; its final callback turns off debug,
        // enters battle and marks the screen as leaving.
        VersusManager.SetEventId(e.id, rankParam);
        VersusManager.SelectBattleMode(VersusManager.BattleMode.Event);
        VersusManager.ReadyToBattle(isStartScenario, SetupMenuHeader, () => {
            SetEnableDebugFunctions(false);
            VersusManager.GoBattle();
            leaving = true;
        });
    }

    void SetupGekihaCount(GameObject goBase, int count)
    {
        if (goBase == null) {
            return;
        }
        goBase.SetLabel("WinCounter", count.ToString());
    }

    void SetupInfo(int index, GameObject go, EventManager.Boss.Info info)
    {
        if (go == null) {
            return;
        }

        GameObject goBase = go.FindChild("Base");

        // The 1-based number shown on regular plates, matching the entry name set in DoOnEnable.
        int buttonId = 1 + index;

        bool isBoss = info.IsBoss();

        // Example: with 2 wins, indices 0 and 1 are won, index 2 is next and the rest are dimmed.
        // In the loop, only the loop slot is next, and every regular index is below the win count.
        bool isWin = index < GetWinCount();
        bool isNext = IsInLoop() ? IsLoopIndex(index) : index == GetWinCount();
        bool isEnable = isWin || isNext;

        float brightness = isEnable ? 1f : 0.5f;

        Color textColor = isEnable ? Color.white : Color.gray;
        // Multiplied by textColor below, so a disabled entry's gray darkens this green as well.
        Color valueColor = new Color32(30, 138, 9, 255);

        // ラベル：数値は各テキストのカラーワークを参考に決定
        UIWidget[] widgets = goBase.GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgets) {
            switch (widget.name) {
            case "PlayerTitle":
                widget.GetComponent<UILabel>().effectColor = textColor;
                break;
            case "PlayerName":
                widget.color = textColor;
                break;
            case "ItemName":
                break;  // not support
            case "ItemInfo":
                widget.color = valueColor * textColor;
                break;
            default:
                widget.color = textColor;
                break;
            }
        }

        // The loop entry shows only the retry sprite and the loop win count; it has no number,
        // reward or stamps.
        if (IsLoopIndex(index)) {
            goBase.SetSprite("160_BossVsList_Retry_Base");
            SetupGekihaCount(goBase, GetLoopGekihaCount());
        } else {
            UILabel labelNumber = goBase.GetComponent<UILabel>("Number");
            labelNumber.text = buttonId.ToString();
            labelNumber.color = textColor;

            goBase.SetSprite(info.listData);
            goBase.SetLabel("Plate/PlayerTitle", info.title);
            goBase.SetLabel("Plate/PlayerName", info.charName);

            GameObject goItemIcon = goBase.FindChild("Item/Icon");
            string itemName = string.Empty;

            int[] equipIds = info.reward.equipIds;
            // The first equipment reward is shown if there is one; otherwise the first item reward
            // is used, so itemIds must be non-empty in that case.
            if (equipIds.Length > 0) {
                Equipment einfo = EquipmentManager.GetInfo(equipIds[0]);
                itemName = einfo.name;

                DrawItemIconVs.Draw(goItemIcon, new DrawItemIconVs.DrawInfo {
                        equip = new PlayerVs.Equip(einfo),
                        mode = DrawItemIconVs.Mode.iconAndFrame
                    });

                DrawItemIconVs.SetBrightness(DrawItemIconVs.GetIconObject(goItemIcon), brightness);
            } else {
                Item iinfo = ItemManager.GetItemInfo(info.reward.itemIds[0]);
                itemName = iinfo.name;

                DrawUtil.UpdateIcon(goItemIcon, iinfo.id, 1, DrawUtil.ItemIconShowType.itemInfo);
                DrawUtil.SetIconBrightness(goItemIcon, brightness);
            }

            goBase.SetLabel("Item/ItemName", itemName);
            goBase.SetLabel("Item/ItemInfo", info.description);

            goBase.SetSpriteAtlas("Chara", info.iconData, DrawUtil.GetAssetBundledAtlas("BossEventCharaAll"));
            // Beaten entries show their stamps statically; DoStamp animates only the newest win.
            go.FindChild("KakutokuStamp").SetActive(isWin);
            go.FindChild("GekihaStamp").SetActive(isWin);
        }
    }

    /// <summary>
    /// Places the item's top at posy and returns posy moved down by the collider height. Example:
    /// posy 0 with height 120 places the item at 0 and returns -120.
    /// </summary>
    static float LayoutListItem(GameObject go, float posy, BoxCollider box)
    {
        Vector3 pos = go.transform.localPosition;
        float sizey = box.size.y;
        pos.y = posy;
        go.transform.localPosition = pos;
        posy -= sizey;
        return posy;
    }

    void SetupList(bool scrollAnim = false)
    {
        // Only logs, then carries on.
        if (bossTable==null) {
            Debug.LogError("Error");
        }

        GameObjectExtensions.SetLabel(gameObject, "Title/Text", string.Empty);
        GameObjectExtensions.SetLabel(gameObject, "Title/Text/TextShadow", string.Empty);
        GameObjectExtensions.SetLabelFont(gameObject, "Title/Text");
        GameObjectExtensions.SetLabelFont(gameObject, "Title/Text/TextShadow");
        GameObjectExtensions.SetLabel(gameObject, "Title/Text", eventInfo.name);
        GameObjectExtensions.SetLabel(gameObject, "Title/Text/TextShadow", eventInfo.name);

        scrollView = goListPanel.GetComponent<UIScrollView>();
        scrollView.clippingByBoxCollider = true;
        scrollView.UpdateAndSetDisableCalculateBounds(false);   // listItem Update時に余白サイズを再計算する

        GameObject go;
        float posy = 0f;

        go = goListRoot.FindChild("TopSpacer");
        posy = LayoutListItem(go, posy, GameObjectExtensions.GetComponent<BoxCollider>(go, "Spacer")); // Note: 上部のスペーサー

        if (HasLoop) {
            // The loop panel is active only while the list displays it.
            goList[MaxListCount-1].SetActive(DisplayListCount>=MaxListCount);
        }
        // Lays out from the highest index down, so later opponents sit on top and the first
        // opponent ends up at the bottom.
        for (int i = DisplayListCount-1; i>=0; i--) {
            go = goList[i];
            posy = LayoutListItem(go, posy, go.GetComponent<BoxCollider>());
            SetupInfo(i, go, bossTable.GetInfo(i));
        }

        scrollView.UpdateAndSetDisableCalculateBounds(true);    // スクロールサイズの再計算を有効にする
        // The list is scrolled so the current entry is in view.
        GameObject goNext = goList[GetCurrentIndex()];
        float nextSizeY = goNext.GetComponent<BoxCollider>().size.y;
        float nextPosY = -goNext.transform.localPosition.y;     // 座標はマイナスで下にいくけど、計算しやすいように反転して計算する

        UIPanel panel = scrollView.gameObject.GetComponent<UIPanel>();
        float panelHeight = panel.height;
        float contentHeight = -posy;
        float halfHeight = panelHeight * 0.5f;
        // Example: panel 800 (half 400), content 2000, entry height 200. An entry at 300 keeps the
        // top. An entry at 1400 or below hits 2000 - 600 and stops at the bottom, 1200 plus
        // softness. An entry at 1000 becomes 1000 - 300 = 700, centred.
        if (nextPosY < halfHeight) {
            nextPosY = 0;   // データの一番上のほうにいるので位置補正しない
        } else if (nextPosY >= (contentHeight - (halfHeight + nextSizeY))) {
            nextPosY = contentHeight - panelHeight + panel.clipSoftness.y;  // データの一番下のほうにいるので、一番下の位置で止める
        } else {
            nextPosY -= halfHeight - nextSizeY * 0.5f;  // 座標が真ん中になるようにする
        }

        if (scrollAnim) {
            // Converts the pixel distance into a relative Scroll amount, scaled by screenScale and
            // divided by panel height.
            float distance = nextPosY - scrollView.gameObject.transform.localPosition.y;
            float amount = -distance / DrawUtil.screenScale;
            float vel = amount / panelHeight;
            scrollView.Scroll(vel);
        } else {
            scrollView.ResetPosition();
            scrollView.MoveRelative(new Vector3(0, nextPosY, 0));
        }
    }

    Vector3 GetStampPosition() { return Vector3.zero; }
    Vector3 GetStampAngle() { return Vector3.zero; }

    IEnumerator DoStamp()
    {
        if (IsReMatch()) {
            yield break;
        }

        // Captured before afterBattleWin is cleared, because clearing it raises GetWinCount by
        // one; wasLastEnemy means the opponent just beaten was the last regular one.
        bool wasInLoopBattle = IsInLoop();
        bool wasLastEnemy = IsLastEnemyIndex(GetWinCount());
        InputCanceler.SetActive(true);

        while (SceneManager.IsTransitting()) {
            yield return null;      // Wait scenario
        }

        // Blocked again after the wait, in case the transition released input.
        InputCanceler.SetActive(true);

        // While afterBattleWin is set, the current index is the opponent just beaten.
        GameObject goNow = goList[GetCurrentIndex()];

        yield return new WaitForSeconds(1f);

        // A regular win plays the defeat stamp and then the reward stamp; a loop win plays the
        // second defeat stamp and bumps the shown counter.
        if (!wasInLoopBattle) {
            GameObject goGekihaStamp = goNow.FindChild("GekihaStamp");

            goGekihaStampAnim.SetActive(true);
            goGekihaStampAnim.SetParentAndKeepTransform(goNow);
            goGekihaStampAnim.transform.eulerAngles = goGekihaStamp.transform.eulerAngles + GetStampAngle();
            goGekihaStampAnim.transform.localPosition = GetStampPosition();
            goGekihaStampAnim.transform.position = goGekihaStamp.transform.position;
            yield return new WaitForSeconds(0.25f);

            GameManager.PlaySFX("se_battle_serifu01_01");
            GameManager.PlaySFX(IsBossBattle() ? "Sys_Men01_065" : "Sys_Men01_064");

            // Squash-and-bounce: 0.98, then 1.03, then 1 over two 0.05 s tweens.
            goNow.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
            TweenScale.Begin(goNow, 0.05f, new Vector3(1.03f, 1.03f, 1.03f));
            yield return new WaitForSeconds(0.05f);
            TweenScale.Begin(goNow, 0.05f, Vector3.one);

            // Bosses get a longer pause, 2 s instead of 1.
            yield return new WaitForSeconds(IsBossBattle()?2:1);

            GameObject goKakutokuStamp = goNow.FindChild("KakutokuStamp");

            goKakutokuStampAnim.SetActive(true);
            goKakutokuStampAnim.SetParentAndKeepTransform(goNow);
            goKakutokuStampAnim.transform.eulerAngles = goKakutokuStamp.transform.eulerAngles + GetStampAngle();
            goKakutokuStampAnim.transform.localPosition = GetStampPosition();
            goKakutokuStampAnim.transform.position = goKakutokuStamp.transform.position;
            yield return new WaitForSeconds(0.25f);

            GameManager.PlaySFX("se_battle_serifu01_01");
            GameManager.PlaySFX("Sys_Men01_062");

            goNow.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
            TweenScale.Begin(goNow, 0.05f, new Vector3(1.03f, 1.03f, 1.03f));
            yield return new WaitForSeconds(0.05f);
            TweenScale.Begin(goNow, 0.05f, Vector3.one);

            yield return new WaitForSeconds(1.5f);
        } else {
            GameObject goGekihaStamp = goNow.FindChild("GekihaStamp");

            goGekihaStamp2Anim.SetActive(true);
            goGekihaStamp2Anim.SetParentAndKeepTransform(goNow);
            goGekihaStamp2Anim.transform.eulerAngles = goGekihaStamp.transform.eulerAngles + GetStampAngle();
            goGekihaStamp2Anim.transform.localPosition = GetStampPosition();
            goGekihaStamp2Anim.transform.position = goGekihaStamp.transform.position;
            yield return new WaitForSeconds(0.25f);

            int winCount = GetLoopGekihaCount();
            // GetLoopGekihaCount still excludes this win while afterBattleWin is set, so one is
            // added for display.
            SetupGekihaCount(goNow.FindChild("Base"), winCount + 1);

            GameManager.PlaySFX("se_battle_serifu01_01");
            GameManager.PlaySFX(IsBossBattle() ? "Sys_Men01_065" : "Sys_Men01_064");

            goNow.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
            TweenScale.Begin(goNow, 0.05f, new Vector3(1.03f, 1.03f, 1.03f));
            yield return new WaitForSeconds(0.05f);
            TweenScale.Begin(goNow, 0.05f, Vector3.one);

            yield return new WaitForSeconds(1.5f);
        }

        // detect reward
        if (bossTable.GetInfo(GetCurrentIndex()).reward.IsReward()) {
            MessageDialog.Open("dlgRewardNotice", null);
            while (MessageDialog.isAnyDialogActive()) {
                yield return null;
            }
            InputCanceler.SetActive(true);
            yield return new WaitForSeconds(0.5f);
        }

        // Once cleared, GetWinCount equals progress, so SetupList highlights and scrolls to the
        // next opponent; it is skipped for the loop, whose entry stays current.
        afterBattleWin = false;
        if (!wasInLoopBattle) {
            SetupList(!wasLastEnemy);
        }

        yield return null;

        // Stamp objects go back to the list root so they are not left on, or destroyed with, an
        // entry.
        goGekihaStampAnim.SetParentAndKeepTransform(goListRoot);
        goKakutokuStampAnim.SetParentAndKeepTransform(goListRoot);
        goGekihaStamp2Anim.SetParentAndKeepTransform(goListRoot);
        goGekihaStampAnim.SetActive(false);
        goGekihaStamp2Anim.SetActive(false);
        goKakutokuStampAnim.SetActive(false);

        InputCanceler.SetActive(false);
    }

    public void BackButtonClick()
    {
        if (leaving) {
            return;
        }

        // Leaves only after the league check calls back; its argument is not used.
        VsMenu.WantToGoLeagueEvent(bShowRankingMatchResult =>
        {
            SceneManager.Transit("VGoToEventMenu", false);
            InputCanceler.SetActiveInTransit();
            leaving = true;
        });
    }

    /// <summary>
    /// Called from outside; rematch wins are ignored so stamps and the win-count shift only follow
    /// progress battles.
    /// </summary>
    static public void BattleWin()
    {
        if (!IsReMatch()) {
            afterBattleWin = true;
        }
    }

    void SetupMenuHeader()
    {
        MenuHeader.ShowPlayerStatus();
        MenuHeader.ShowHeader(true, true);
        MenuHeader.SetHeader("017_MenuLabel_KOstamp", string.Empty, true);
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
    }

    void OnEnable()
    {
        StartCoroutine(DoOnEnable());
    }

    IEnumerator DoOnEnable()
    {
        // ローディングを止める
        SceneManager.IsPauseTransit = true;

        // Both atlases are loaded before any entry is assigned them.
        yield return DrawUtil.LoadAssetBundledAtlas("BossEventCharaAll");
        yield return DrawUtil.LoadAssetBundledAtlas("BossEventPanels");

        yield return null;

        // eventInfo must be set before this screen is enabled.
        bossTable = eventInfo.bossTable;
        progress = eventInfo.progress;

        EnemyListCount = bossTable.GetListCount();
        HasLoop = bossTable.HasLoop();

        // Built from the highest entry number down, then reversed. Example: 3 opponents plus a
        // loop give MaxListCount 4; i=0 is entry 4 (the loop panel) and i=1 is entry 3 (info 2);
        // after reversing, goList holds entries 1,2,3,4 at indices 0 to 3.
        List<GameObject> list = new List<GameObject>(MaxListCount);

        for (int i=0; i<MaxListCount; i++) {
            int entryNumber = MaxListCount-i;

            GameObject go;
            if (HasLoop && entryNumber == MaxListCount) {
                go = goLoopPanel;
            } else {
                EventManager.Boss.Info ebi = bossTable.GetInfo(entryNumber-1);
                if (ebi.IsBoss()) {
                    go = Instantiate(prefabBoss) as GameObject;
                } else {
                    go = Instantiate(prefabZako) as GameObject;
                }
            }

            go.SetParentAndKeepTransform(goListRoot);
            go.SetAtlas("Base", DrawUtil.GetAssetBundledAtlas("BossEventPanels"));
            list.Add(go);
            go.name = entryNumber.ToString();

            // Every entry routes its click to OnSelectList, which parses the entry name set above.
            EventDelegate.Add(go.GetComponent<UIButton>().onClick, OnSelectList);
        }

        list.Reverse();
        goList = list.ToArray();

        // BGロード
        int bgId = eventInfo.GetLeague().menuSceneId;
        // A league menu scene id of 0 means there is none, so a fixed image is used.
        if (bgId != 0) {
            BgManager.SetBg(bgId);
        } else {
            BgManager.SetBgImage("160_BossVsList_BG");  // fallback
        }

        SetupMenuHeader();
        VsMenu.PlayBGM();

        leaving = false;

        // Hidden here; SetupList reactivates it when it is displayed.
        goLoopPanel.SetActive(false);

        goGekihaStampAnim.SetActive(false);
        goGekihaStamp2Anim.SetActive(false);
        goKakutokuStampAnim.SetActive(false);

        // The list is laid out first so DoStamp finds entries already in place.
        SetupList();

        if (autoStartEventBattle) {
            autoStartEventBattle = false;
            // Uses the event info VersusManager stored before the transit and keeps any rematch
            // index.
            StartEventBattle(VersusManager.GetEventInfo(), battleEventRankParam);
        } else if (afterBattleWin && !IsReMatch()) {
            StartCoroutine(DoStamp());
        }

        SceneManager.DeferredRemove(UnLoadSceneNameList);

        // ローディングの再開条件
        while (BgManager.IsChangingBg) {
            yield return null;
        }

        // ローディングを再開する
        SceneManager.IsPauseTransit = false;
    }

    void OnDisable()
    {
        leaving = false;

        if (goList != null) {
            foreach (GameObject go in goList) {
                // Sprite atlases are detached before the bundles are unloaded below.
                go.ResetSpriteAtlas("Base");
                go.ResetSpriteAtlas("Base/Chara");
            }
        }

        DrawUtil.UnloadAssetBundledAtlas("BossEventCharaAll");
        DrawUtil.UnloadAssetBundledAtlas("BossEventPanels");

        // Stamps are moved off the entries before the entries are destroyed, so they survive as
        // children of goListRoot.
        goGekihaStampAnim.SetParentAndKeepTransform(goListRoot);
        goKakutokuStampAnim.SetParentAndKeepTransform(goListRoot);
        goGekihaStamp2Anim.SetParentAndKeepTransform(goListRoot);

        // Restores the original name so the loop panel, renamed to its entry number, is recognised
        // and not destroyed.
        goLoopPanel.name = nameLoopPanel;

        if (goList != null) {
            foreach (GameObject go in goList) {
                if (go == null || go.name == goLoopPanel.name) {
                    continue;
                }

                Destroy(go);
            }
            goList = null;
        }
    }

    void Awake()
    {
        // Caches scene objects into statics used by the rest of the screen and hides the loop
        // panel and the two entry templates.
        goListPanel = gameObject.FindChild("ListPanel");
        goListRoot = goListPanel.FindChild("ListRoot");

        goGekihaStampAnim = goListRoot.FindChild("GekihaStamp");
        goGekihaStamp2Anim = goListRoot.FindChild("GekihaStamp2");
        goKakutokuStampAnim = goListRoot.FindChild("KakutokuStamp");

        goLoopPanel = goListRoot.FindChild("BossEvent_LastBoss");
        nameLoopPanel = goLoopPanel.name;
        goLoopPanel.SetActive(false);

        goListRoot.FindChild("BossEvent_Boss").SetActive(false);
        goListRoot.FindChild("BossEvent_Zako").SetActive(false);
    }
}
