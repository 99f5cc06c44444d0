/*
 * Shows a versus match's battle log as a scrolling list with one entry per attack sequence, and
 * lets the player favourite a logged word or look it up. Show filters the sequences and measures
 * every entry's top and height with a throwaway pooled item. It then registers OnListScrolled,
 * which builds entries from two capped object pools only while DrawUtil reports them visible and
 * returns the rest. Entries placed during scrolling get only their sizes, and Update fills their
 * labels one per frame once scrolling has stopped. All state is static and shared, with Instance
 * kept only to run a coroutine. A favourite change sets a flag that makes CloseBattleLog save the
 * word book before the panels fade out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class LogDialogVs : MonoBehaviour
{
    /// <summary>
    /// Pool 件数に上限設定
    /// </summary>
    private const int maxPoolCount = 30;

    /// <summary>
    /// Set in Awake; the static code uses it only to start the LateUpdateVisibility coroutine.
    /// </summary>
    private static LogDialogVs Instance;
    /// <summary>
    /// Inspector prefabs, copied into static fields in Awake so static methods can reach them; the
    /// player prefab also supplies the font for every label.
    /// </summary>
    public GameObject logPrefabPlayer;
    public GameObject logPrefabEnemy;

    #region private static フィールド
    /// <summary>
    /// 自身が左プレイヤーの場合のログPrefab
    /// </summary>
    private static GameObject logPrefabForPlayer;
    /// <summary>
    /// Prefab for entries whose sequence is not on the player side; it feeds listItemEnemyPool.
    /// </summary>
    private static GameObject logPrefabForEnemy;

    private static GameObject logBasePanelVs;
    private static GameObject logListPanelVs;
    private static GameObject logRoot;
    /// <summary>
    /// One finish-line marker for the whole list; AddFinishLine moves it under the first finished
    /// entry that is set up, and Show or CloseBattleLog turns it off again.
    /// </summary>
    private static GameObject goLogFinished;

    /// <summary>
    /// Only attack sequences, in log order; every per-entry array below uses the same index.
    /// </summary>
    private static List<BattleSequence> battleSequences = null;

    private static UIScrollView scrollView;
    private static GameObject[] listItems; // null アイテム＝動的生成前。
    /// <summary>
    /// Filled by DrawUtil's visibility pass through SetVisibleList, then read by OnListScrolled.
    /// </summary>
    private static bool[] visibleList;
    /// <summary>
    /// True where an entry was placed during scrolling and still waits for its labels;
    /// requestSetupCount is kept equal to the number of true flags.
    /// </summary>
    private static bool[] listRequestSetupIndex;
    private static int listCount;                 // listItems の総数
    private static int requestSetupCount;         // Setupリクエスト済みの数
    private static int scrollStopFrameCount;      // スクロール停止カウンタ

    // リストアイテム動的生成用
    private static GameObjectPool listItemPlayerPool;
    private static GameObjectPool listItemEnemyPool;
    /// <summary>
    /// Top and height of each entry, computed up front so an entry can be placed before its labels
    /// are filled.
    /// </summary>
    private static DrawUtil.ListItemPosInfo[] posInfoList;
    #endregion

    #region デバッグログ表示
    private static GameObject _debugLogTextGo = null;
    private static string _debugLogText = string.Empty;
    #endregion

    /// <summary>
    /// ワード詳細 用
    /// </summary>
    static int openedWordInfoIdx = 0;
    /// <summary>
    /// Set when the word book changed while the log was open; CloseBattleLog then saves before
    /// closing.
    /// </summary>
    static bool isFavChange = false;

    /// <summary>
    /// Hex RGB values without a leading hash, inserted into NGUI color tags such as [{0}]text[-] in
    /// GetLog.
    /// </summary>
    private static Dictionary<string, string> FontColors = new Dictionary<string, string>();

    /// <summary>
    /// Dictionary.Add throws on a key already present, so this must run only once while the static
    /// dictionary lives.
    /// </summary>
    private static void SetupColors()
    {
        FontColors.Add("Red", "ff7e00");
        FontColors.Add("Green", "8df20a");
        FontColors.Add("Blue", "00eaff");
        FontColors.Add("Yellow", "eef283");
        FontColors.Add("Purple", "f17dff");
    }

    /// <summary>
    /// Caches scene objects in static fields and hides both panels; every static method here relies
    /// on Awake having run first.
    /// </summary>
    void Awake ()
    {
        Instance = this;
        logBasePanelVs = GameObject.Find("LogBasePanelVs");
        logListPanelVs = GameObject.Find("LogListPanelVs");
        logRoot = logListPanelVs.FindChild("Root");
        goLogFinished = logRoot.FindChild("LogFinished");
        scrollView = logListPanelVs.GetComponent<UIScrollView>();

        DrawUtil.Hide(logBasePanelVs);
        DrawUtil.Hide(logListPanelVs);
        goLogFinished.SetActive(false);

        logPrefabForPlayer = logPrefabPlayer;
        logPrefabForEnemy = logPrefabEnemy;

        SetupColors();
    }

    #region static member

    // バトルログ表示
    public static void Show(IEnumerable<BattleSequence> battleSequences_) {
        // Tears down any list left from an earlier Show before the static arrays are rebuilt.
        ResetScrollView();

        goLogFinished.SetActive(false);
        InputCanceler.SetActive(0.3f);
        DrawUtil.FadeIn(logBasePanelVs, 0.0f);
        DrawUtil.FadeIn(logListPanelVs, 0.0f);
        logBasePanelVs.GetComponent<BoxCollider>("Mask").enabled = true;
        // ワードに対する攻撃のみ表示
        battleSequences = battleSequences_.Where(seq => seq.IsAttack()).ToList();
        // From here on listCount equals the length of every per-entry array.
        listCount = battleSequences.Count();
        // リストに表示する左右のプレイヤーログ数を調べる
        int playerLogCount = 0;
        int enemyLogCount = 0;
        for (int i = 0; i < listCount; i++)
        {
            var battleSeq = battleSequences.ElementAt(i);
            if (battleSeq.IsPlayerSide())
            {
                playerLogCount++;
            }
            else
            {
                enemyLogCount++;
            }
        }

        // pool 件数は、一件分のPrefabを+する
        scrollView.ResetPosition();
        // Each pool is capped at maxPoolCount: 45 player logs give Min(46, 30) = 30 objects, so
        // longer lists depend on OnListScrolled recycling entries that leave the view.
        listItemPlayerPool = GameObjectPool.Create(Mathf.Min(1 + playerLogCount, maxPoolCount), logPrefabForPlayer, logRoot);
        listItemEnemyPool = GameObjectPool.Create(Mathf.Min(enemyLogCount, maxPoolCount), logPrefabForEnemy, logRoot);
        listItems = new GameObject[listCount];
        visibleList = new bool[listCount];
        listRequestSetupIndex = new bool[listCount];
        requestSetupCount = 0;
        posInfoList = new DrawUtil.ListItemPosInfo[listCount];

        // A throwaway entry is filled with each sequence in turn to measure heights, then returned
        // to the pool.
        GameObject tmpLogObj = listItemPlayerPool.GetNewObject();
        CalcEachPositions(tmpLogObj);
        listItemPlayerPool.DestroyObject(tmpLogObj);

        // The first and last entries are built while the scroll view is reset and set up, so it
        // has content at both ends of the list; with zero entries these calls return at once.
        OnVisibleListItem(0, true);
        OnVisibleListItem(listCount - 1, true);

        scrollView.ResetPosition();
        SetupScrollView(listCount);

        // They are hidden again right away; the delayed OnListScrolled started by SetupScrollView
        // then builds whatever is actually in view.
        OnVisibleListItem(0, false);
        OnVisibleListItem(listCount - 1, false);
    }

    /// <summary>
    /// 各ログのYの位置を事前に計算するメソッド(OnVisibleListItem()内でのチラつきを防ぐため)
    /// </summary>
    private static void CalcEachPositions(GameObject go)
    {
        // Tops accumulate from 0: heights 240 and 348 give tops 0 and 240, and LogSetup places
        // each entry at minus its top.
        float curMinY = 0;
        for (int i = 0; i < listCount; i++)
        {
            BattleSequence battleSeq = battleSequences[i];
            float logHeight = SetupListLabel(go, battleSeq, true);
            posInfoList[i].top = curMinY;
            posInfoList[i].height = logHeight;

            curMinY += logHeight;
        }
        // Empties the measuring object's labels before it goes back to the pool.
        ResetListLabel(go);
    }

    private static void LogInstantiate(int idx, BattleSequence bs, GameObject prefab)
    {
        GameObject go = (GameObject) Instantiate(prefab);
        LogSetup (idx, bs, go);
    }

    /// <summary>
    /// Places an entry at its precomputed position; while scrolling, only sprite sizes are set and
    /// the label work is queued for Update, otherwise the labels are filled now.
    /// </summary>
    private static void LogSetup(int idx, BattleSequence bs, GameObject go)
    {
        go.transform.parent = logRoot.transform;
        go.transform.localPosition = new Vector3 (
            0,
            -posInfoList[idx].top,
            0
        );
        go.transform.localScale = Vector3.one;

        if (IsScrolling ())
        {
            // The request is counted once per index, even if the entry is placed again before
            // Update serves it.
            if (! listRequestSetupIndex [idx])
            {
                ResetListLabel (go);

                listRequestSetupIndex [idx] = true;
                requestSetupCount++;
            }
            PreSetupListPanel (go, posInfoList [idx]);
        }
        else
            SetupListLabel (go, bs,false);

        EventDelegate.Add (go.GetComponent<UIButton> ().onClick, OnClickWord);
        // The Log{idx} name must be set before UpdateFavIcon, which finds the icon by that name
        // under logRoot; OnClickWord also reads the index back from it.
        SetName (true, go, idx);
        go.FindChild("Root/NewIcon").SetActive(false);

        // Fav系
        UpdateFavIcon(idx);

    }

    /// <summary>
    /// 各種ラベルをセットする前に、ScrollView でのパネル位置計算に必要な情報だけセットする
    ///
    /// こうしないとリスト生成時にラベルが画面外のY位置までふっとぶので、ScrollViewが限界位置に移動して停止してしまう
    /// </summary>
    private static void PreSetupListPanel(GameObject go, DrawUtil.ListItemPosInfo posInfo)
    {
        // The log background is the entry height less 70, undoing the +70 that SetupListLabel adds
        // on top of the background.
        go.GetComponent<UISprite> ("Root/Log").height = Mathf.FloorToInt (posInfo.height -
                                                                                70
        );

        go.GetComponent<UISprite>().height = Mathf.FloorToInt (posInfo.height);
    }


    /// <summary>
    /// Fills the four labels, sizes the background and the entry from the log label's height, and
    /// returns the entry height that CalcEachPositions stores.
    /// </summary>
    private static float SetupListLabel(GameObject go, BattleSequence bs, bool forCalcHeight=false)
    {
        UILabel wordLabel = DrawUtil.GetLabel(go, "Root/Word");
        UILabel rubyLabel = DrawUtil.GetLabel(go, "Root/Ruby");
        UILabel scoreLabel = DrawUtil.GetLabel(go, "Root/Score");
        UILabel logLabel = DrawUtil.GetLabel(go, "Root/Log/Label");

        // Attack runs before GetLog, which reads the attacker's and defender's damage fields.
        int dmg = bs.GetAttacker().Attack(bs.GetDefender(), bs.GetWordInfo());
        // Weak-point words get the [4444ff] color tag on both word and reading.
        if (bs.action == (int)BattleSequence.Action.AttackWeakPoint)
        {
            wordLabel.text = string.Format("[4444ff]{0}[-]", bs.GetAttacker().HowDoYouSay(bs.yomi));
            rubyLabel.text = string.Format("[4444ff]{0}[-]", bs.GetAttacker().HowDoYouRead(bs.yomi));
        }
        else
        {
            wordLabel.text = bs.GetAttacker().HowDoYouSay(bs.yomi);
            rubyLabel.text = bs.GetAttacker().HowDoYouRead(bs.yomi);
        }

        scoreLabel.text = string.Format("{0}ダメージ({1}点)", dmg, bs.baseScore + bs.chainScore);
        logLabel.text = GetLog(bs);
        // Every label takes the font of the player prefab's Word label, whichever pool the entry
        // came from; ResetListLabel sets the fonts back to null.
        var fontDefault = DrawUtil.GetLabel(logPrefabForPlayer, "Root/Word").trueTypeFont;
        wordLabel.trueTypeFont = rubyLabel.trueTypeFont = scoreLabel.trueTypeFont = logLabel.trueTypeFont = fontDefault;

        // Worked sizes: a log label 100 high gives a background of 170 and an entry of 240.
        int maxLabelH = go.GetComponent<UILabel>("Root/Log/Label").height;
        int maxBgH = maxLabelH + 70;
        go.GetComponent<UISprite>("Root/Log").height = maxBgH;

        int maxH = maxBgH + 70;
        go.GetComponent<UISprite>().height = maxH;

        // In the height pass goParent is null, so the 108 for the finish line is counted but the
        // marker is neither moved nor shown.
        if (!goLogFinished.activeSelf && bs.finished)
            maxH = AddFinishLine(bs, (forCalcHeight ? null : go), maxH);

        return maxH;
    }

    private static int AddFinishLine(BattleSequence bs, GameObject goParent, int parentHeight)
    {
        int maxH = parentHeight;
        if (!goLogFinished.activeSelf && bs.finished && goParent != null)
        {
            Debug.LogWarning("Add Finish Line: " + bs.word);
            goLogFinished.SetActive(true);
            // The marker joins the entry's parent directly below it, at the entry's y minus the
            // entry's height.
            goLogFinished.transform.parent = goParent.transform.parent;
            goLogFinished.transform.localPosition = new Vector3 (
                0,
                goParent.transform.localPosition.y + -parentHeight,
                0
            );
            goLogFinished.transform.localScale = Vector3.one;
            goLogFinished.transform.localEulerAngles = Vector3.zero;
        }

        const int FinishLineHeight = 108;// 「たたかいがおわった」＋エフェクト
        maxH += FinishLineHeight;
        return maxH;
    }

    /// <summary>
    /// ログ文字列の生成
    /// </summary>
    static string GetLog(BattleSequence bs)
    {
        // Builds the breakdown line by line in NGUI color markup: weak-point bonus, N-skill
        // penalty cancel, base damage, chain damage, the attacker's equipment bonuses, then the
        // defender's equipment reductions.
        var attacker = bs.GetAttacker();
        var defender = bs.GetDefender();
        string log = string.Empty;

        // 弱点ワードでボーナスあるようだったら入れる
        if (bs.action == (int)BattleSequence.Action.AttackWeakPoint)
        {
            log += string.Format("[{0}]弱点ワード[-]でダメージUp！\n\n", FontColors["Red"]);
        }

        // The penalty-cancel line appears only for a word whose reading ends in ん when the
        // attacker's accessory targets N.
        if (bs.GetWordInfo().yomi.EndsWith("ん") && attacker.avatar.Accessory != null && attacker.avatar.Accessory.GetSkillType().target == SkillTarget.N)
        {
            log += string.Format("[{0}]{1}[-]の[{2}]【{3}】[-]で[{4}]ペナルティ無効！[-]\n", FontColors["Green"], attacker.GetName(), FontColors["Yellow"], DrawUtil.GetSkillName(attacker.avatar.Accessory),FontColors["Blue"]);
        }

        // The base line shows BaseDamage plus AdditionalDamage.
        log += string.Format("[{0}]【単語】[-][{1}]{2}ダメージ！[-]\n", FontColors["Yellow"], FontColors["Purple"],attacker.BaseDamage + attacker.AdditionalDamage);
        if (attacker.ChainDamage > 0)
        {
            // Both chain-skill amounts are taken out of the chain damage shown: ChainDamage 50
            // with attacker and defender ChainSkillDamage 10 and 5 gives 50 - (10 - -5) = 35.
            int chainDamage = attacker.ChainDamage - (attacker.ChainSkillDamage - -defender.ChainSkillDamage);
            log += string.Format("[{0}]【チェイン】[-]で[{1}]＋{2}ダメージ！[-]\n", FontColors["Yellow"], FontColors["Blue"] ,chainDamage);
        }
        var attackerEqs = new PlayerVs.Equip[]{ attacker.avatar.Head, attacker.avatar.Body, attacker.avatar.Accessory };
        var weakPlayer = attacker;
        // Indices 0, 1 and 2 are Head, Body and Accessory. They match skillDamages[i]. An empty slot
        // and equipment whose target is N are skipped.
        for (int i = 0; i < 3; i++)
        {
            if (attackerEqs[i] == null || attackerEqs[i].GetSkillType().target == SkillTarget.N)
                continue;
            if (!weakPlayer.skillDamages[i].effective)
                continue;

            // Only the Head slot shows the WeakSkillRatio multiplier, and only when it is not 1.
            if (i == 0 && weakPlayer.WeakSkillRatio != 1.0f)
            {
                log += string.Format("[{0}]{1}[-]の[{2}]【{3}】[-]{6}で[{4}]＋{5}ダメージ！[-]\n", FontColors["Green"],weakPlayer.GetName(), FontColors["Yellow"] ,DrawUtil.GetSkillName(attackerEqs[i]) + " " + Util.String.ColoredText( FontColors["Red"], DrawUtil.GetSkillValue(attackerEqs[i], false, weakPlayer.WeakSkillRatio))  ,FontColors["Blue"], Mathf.Abs(weakPlayer.skillDamages[i].DamageByRatio) ,  Util.String.ColoredText( FontColors["Red"], string.Format("（特攻{0}倍）",(weakPlayer.WeakSkillRatio)))
                );
            }
            else
            {
                log += string.Format("[{0}]{1}[-]の[{2}]【{3}】[-]で[{4}]＋{5}ダメージ！[-]\n", FontColors["Green"],weakPlayer.GetName(), FontColors["Yellow"] ,DrawUtil.GetSkillName(attackerEqs[i]) + " " + DrawUtil.GetSkillValue(attackerEqs[i])  ,FontColors["Blue"], Mathf.Abs(weakPlayer.skillDamages[i].DamageByRatio) );
            }
        }
        // The special-attack line appears only for a positive DamageByWeakEquipValue.
        if (weakPlayer.DamageByWeakEquipValue > 0)
        {
            log += string.Format("[{0}]{1}[-]の[{2}]【{3}】[-]で[{4}]＋{5}ダメージ！[-]\n", FontColors["Green"],weakPlayer.GetName(), FontColors["Red"] ,"特殊攻撃",FontColors["Blue"], weakPlayer.DamageByWeakEquipValue );

        }

        var defenderEqs = new PlayerVs.Equip[] { defender.avatar.Head, defender.avatar.Body, defender.avatar.Accessory };
        // The same variable now holds the defender, so the loop and the check after it read the
        // defender's skillDamages and values.
        weakPlayer = defender;
        for (int i = 0; i < 3; i++)
        {
            if (defenderEqs[i] == null || defenderEqs[i].GetSkillType().target == SkillTarget.N)
                continue;
            if (!weakPlayer.skillDamages[i].effective)
                continue;

            // Only the Body slot shows the WeakenSkillRatio multiplier when it is not 1; otherwise
            // a positive DamageByRatio is shown as a weak point with a plus, and any other value
            // shows the skill with a minus when negative and a plus at zero.
            if (i == 1 && weakPlayer.WeakenSkillRatio != 1.0f)
            {
                log += string.Format("[{0}]{1}[-]の[{2}]【{3}】[-]{6}で[{4}]ー{5}ダメージ！[-]\n",FontColors["Green"], weakPlayer.GetName(),FontColors["Yellow"] ,DrawUtil.GetSkillName(defenderEqs[i]) + " " + Util.String.ColoredText(FontColors["Red"], DrawUtil.GetSkillValue(defenderEqs[i], false, weakPlayer.WeakenSkillRatio)) ,FontColors["Blue"], Mathf.Abs(weakPlayer.skillDamages[i].DamageByRatio),Util.String.ColoredText(FontColors["Red"], string.Format("（特防{0}倍）", weakPlayer.WeakenSkillRatio))
                );
            }
            else if (weakPlayer.skillDamages[i].DamageByRatio > 0)
            {
                log += string.Format("[{0}]{1}[-]の[{2}]{3}[-]で[{4}]{5}{6}ダメージ！[-]\n",FontColors["Green"], weakPlayer.GetName(),FontColors["Red"] ,"弱点" ,FontColors["Blue"],"＋" , Mathf.Abs(weakPlayer.skillDamages[i].DamageByRatio));
            }
            else
            {
                log += string.Format("[{0}]{1}[-]の[{2}]【{3}】[-]で[{4}]{5}{6}ダメージ！[-]\n",FontColors["Green"], weakPlayer.GetName(), FontColors["Yellow"], DrawUtil.GetSkillName(defenderEqs[i]) + " " + DrawUtil.GetSkillValue(defenderEqs[i]),FontColors["Red"]  ,weakPlayer.skillDamages[i].DamageByRatio < 0 ? "ー" : "＋" , Mathf.Abs(weakPlayer.skillDamages[i].DamageByRatio));
            }
        }
        if (weakPlayer.DamageByWeakenEquipValue > 0)
        {
            log += string.Format("[{0}]{1}[-]の[{2}]【{3}】[-]で[{4}]ー{5}ダメージ！[-]\n",FontColors["Green"], weakPlayer.GetName(),FontColors["Red"],"特殊防御",FontColors["Blue"] , weakPlayer.DamageByWeakenEquipValue);
        }
        return log;
    }

    /// <summary>
    /// Empties text and font of the four labels; used on the measuring object, on entries queued
    /// while scrolling, and on entries returned to a pool.
    /// </summary>
    private static void ResetListLabel(GameObject go)
    {
        var wordLabel = DrawUtil.GetLabel(go, "Root/Word");
        var rubyLabel = DrawUtil.GetLabel(go, "Root/Ruby");
        var scoreLabel = DrawUtil.GetLabel(go, "Root/Score");
        var logLabel = DrawUtil.GetLabel(go, "Root/Log/Label");

        wordLabel.trueTypeFont = rubyLabel.trueTypeFont = scoreLabel.trueTypeFont = logLabel.trueTypeFont = null;
        wordLabel.text = rubyLabel.text = scoreLabel.text = logLabel.text = string.Empty;
    }

    /// <summary>
    /// Shared click handler for every entry; the index comes from the button's name, and
    /// openedWordInfoIdx keeps it for the favourite callbacks that run later.
    /// </summary>
    public static void OnClickWord()
    {
        var btn = UIButton.current;
        int openedIdx = GetIndexFromLogName(btn.name);
        if (openedIdx == -1)
            Debug.LogError("Invalid Index");
        openedWordInfoIdx = openedIdx;

        // サイトへボタン関連の場合は処理を変える必要あり
        RaycastHit rch;
        // Each collider is enabled only around its Raycast; a hit on the favourite button wins
        // over the web search button, and a click on neither opens the word detail dialog.
        Ray ray = DrawUtil.mainCamera.ScreenPointToRay(Input.mousePosition);
        // fav btn
        var favBtnCollider= btn.gameObject.GetComponent<BoxCollider>("Root/FavButton");
        if (favBtnCollider != null)
        {
            favBtnCollider.enabled = true;
            bool isHitFavButton = favBtnCollider.Raycast (ray, out rch, 100.0f);
            favBtnCollider.enabled = false;
            if (isHitFavButton)
            {
                OnClickFavButtonInWordInfo();
                GameManager.PlaySFX("se_sys_kettei02");
                return;
            }
        }
        // web btn
        var webSiteSearchBtnCollider= btn.gameObject.GetComponent<BoxCollider>("Root/WebSearchButton");;
        webSiteSearchBtnCollider.enabled = true;
        bool isHitWebSearchButton= webSiteSearchBtnCollider.Raycast (ray, out rch, 100.0f);
        webSiteSearchBtnCollider.enabled = false;
        if (isHitWebSearchButton)
        {
            var seq = battleSequences[openedIdx];
            var targetYomi = seq.GetActorPlayer().HowDoYouSay(seq.yomi);
            // Searches for the word as the acting player says it, URL-escaped.
            ServerMessageUtil.ShowWebViewPanel( string.Format("https://www.google.co.jp/search?q={0}",WWW.EscapeURL (targetYomi)) ,true);
            return;
        }

        // ワード詳細を開く
        var book = GameManager.playerVs.GetWordBook();
        // OnClickFavButtonInWordInfo is passed so the dialog can toggle the favourite for this
        // same index.
        WordInfoDialog.Open(
            battleSequences[openedIdx].yomi, // 読み
            battleSequences[openedIdx].IsPlayerSide(), // 先攻か
            book.Contains(battleSequences[openedIdx].yomi), // お気に入りか
            OnClickFavButtonInWordInfo, // ワード詳細Openと同時に、詳細窓からお気に入り処理を呼べるように
            true // isVs = true
        );
    }

    /// <summary>
    /// Toggles the word at openedWordInfoIdx; adding is allowed only while the book holds fewer
    /// words than GetWordSlotNumVs, so with 10 slots a book of 10 words shows the full-book dialog
    /// instead.
    /// </summary>
    public static void OnClickFavButtonInWordInfo()
    {
        var book = GameManager.playerVs.GetWordBook();

        //  ボトルワードの最大数を超えるならダメ
        if (book.Contains(battleSequences[openedWordInfoIdx].yomi))
            DelFavAndUpdateWordInfo();
        else
        {
            if (book.Count() < PlayerVs.GetWordSlotNumVs())
            {
                AddFavAndUpdateWordInfo();
            }
            else
                MessageDialog.Open("dlgVsWordFull");
        }
    }

    private static void AddFavAndUpdateWordInfo()
    {
        var book = GameManager.playerVs.GetWordBook();
        book.Add(battleSequences[openedWordInfoIdx].yomi);

        UpdateWordInfoCommon();
    }

    private static void DelFavAndUpdateWordInfo()
    {
        var book = GameManager.playerVs.GetWordBook();
        book.Remove(battleSequences[openedWordInfoIdx].yomi);

        UpdateWordInfoCommon();
    }

    /// <summary>
    /// Closes an open detail dialog, refreshes the icons of every built entry, and marks the book
    /// as changed for CloseBattleLog.
    /// </summary>
    private static void UpdateWordInfoCommon()
    {
        if (WordInfoDialog.isActive)
            WordInfoDialog.Close();

        UpdateAllFavIcons();

        isFavChange = true;
    }

    /// <summary>
    /// 指定インデックスのお気に入りアイコンを更新
    /// </summary>
    private static void UpdateFavIcon(int idx)
    {
        var book = GameManager.playerVs.GetWordBook();
        // The icon is found by path under logRoot, so the entry must already carry the name
        // Log{idx}.
        var ic = logRoot.GetComponent<UISprite>(GetLogName(idx) + "/Root/FavButton/Icon");
        ic.spriteName = book.Contains(battleSequences[idx].yomi) ? "029_FavoriteMark_1" : "029_FavoriteMark_0";
    }

    /// <summary>
    /// お気に入り更新
    /// </summary>
    private static void UpdateAllFavIcons()
    {
        // Entries that are not built or not active are skipped; LogSetup sets their icon when they
        // are built later.
        if (listItems == null)
            return;
        foreach (var item in listItems)
        {
            if (item == null)
                continue;
            if (!item.activeSelf)
                continue;

            int idx = GetIndexFromLogName(item.name);
            if (idx == -1)
                Debug.LogError("Invalid Index");

            UpdateFavIcon(idx);
        }
    }

    /// <summary>
    /// After a favourite change this runs twice: the first pass saves the word book, and on success
    /// OnFinishSaveWords clears the flag and calls it again, which fades the panels out. The list
    /// is torn down in both passes.
    /// </summary>
    public static void CloseBattleLog()
    {
        goLogFinished.SetActive(false);
        ResetScrollView();

        if (isFavChange==true)
        {
            NetworkManager.SaveWordsVs(NetworkManager.OnSuccess(()=>{
                Analyzer.TrackEvent (Analyzer.Category.Menu, "WordBook");
                OnFinishSaveWords();
            }), true);
        }
        else
        {
            InputCanceler.SetActive(0.3f);
            DrawUtil.FadeOut(logBasePanelVs, 0.0f);
            DrawUtil.FadeOut(logListPanelVs, 0.0f);
            logBasePanelVs.GetComponent<BoxCollider>("Mask").enabled = false;
            DestroyPrefabs ();
        }
    }

    public static void OnFinishSaveWords()
    {
        isFavChange = false;
        CloseBattleLog();
    }

    private static void DestroyPrefabs() {
        // リストが破棄されてもUIパネルのRootさえ存在すればInstantiateできる（テスト済）
        for (int i = 0; i < listCount; i++)
            GameObject.DestroyObject (logRoot.FindChild (GetLogName (i)));
    }
    #endregion

    #region リストアイテム

    /// <summary>
    /// ドラッグ中、または惰性スクロール中か？
    /// </summary>
    private static bool IsScrolling()
    {
        // Remaining vertical momentum counts as scrolling even after the drag ends.
        return scrollView.isDragging || scrollView.currentMomentum.y != 0f;
    }

    /// <summary>
    /// スクロールビューの設定と、リストアイテムの更新コールバックの登録
    /// </summary>
    private static void SetupScrollView(int count)
    {
        // Scroll events now go to OnListScrolled, and LateUpdateVisibility runs the first
        // visibility pass one frame later.
        listCount = count;

        scrollView.UpdateAndSetDisableCalculateBounds(true);
        scrollView.panel.onClipMove = OnListScrolled;

        Instance.StartCoroutine("LateUpdateVisibility");
    }

    /// <summary>
    /// The callback is cleared first so no scroll event reaches the arrays while they are torn
    /// down; built entries go back to their pools and per-entry state is cleared, while
    /// battleSequences and posInfoList stay until the next Show.
    /// </summary>
    private static void ResetScrollView()
    {
        // コールバックの解除
        scrollView.panel.onClipMove = null;

        // ゲームオブジェクトの破棄
        if (listItems != null)
        {
            for (int i = 0; i < listCount; i++)
                OnVisibleListItem(i, false);
        }

        GameObjectPool.Release (ref listItemPlayerPool);
        GameObjectPool.Release (ref listItemEnemyPool);

        listRequestSetupIndex = null;
        visibleList = null;
        listItems = null;
        listCount = 0;
        requestSetupCount = 0;
        // Bound calculation is switched back on, undoing SetupScrollView.
        scrollView.clippingByBoxCollider = true;
        scrollView.UpdateAndSetDisableCalculateBounds(false);
    }

    private IEnumerator LateUpdateVisibility()
    {
        // Waits one frame before the first visibility pass.
        yield return null;

        OnListScrolled(scrollView.panel);
    }

    #region リストアイテム用ヘルパー

    private static string GetLogName(int index)
    {
        return string.Format("Log{0}", index);
    }

    /// <summary>
    /// Inverse of GetLogName: "Log12" gives 12, and a name whose rest is not an integer gives -1.
    /// </summary>
    private static int GetIndexFromLogName(string name)
    {
        int result;
        return int.TryParse(name.Replace("Log", string.Empty), out result) ? result : -1;
    }

    /// <summary>
    /// Renames only when enable is true; a false call leaves the name unchanged.
    /// </summary>
    private static void SetName(bool enable, GameObject go, int index)
    {
        if (enable)
            go.name = GetLogName(index);
    }

    /// <summary>
    /// リストインスタンスの復帰メソッド
    /// </summary>
    private static void OnVisibleListItem(int index, bool visible)
    {
        // With no entries this returns at once, which also covers Show passing index -1 for an
        // empty list.
        if (listCount == 0)
            return;
        GameObject go = listItems[index];
        if (visible)
        {
            // A missing entry is taken from the pool for its side and fully set up; an existing
            // one is only reactivated and renamed.
            if (go == null)
            {
                var battleSeq = battleSequences.ElementAt(index);
                if (battleSeq.IsPlayerSide())
                    go = listItemPlayerPool.GetNewObject();
                else
                    go = listItemEnemyPool.GetNewObject();
                LogSetup(index, battleSeq, go);
                listItems[index] = go;
            }
            else
            {
                if (!go.activeSelf)
                    go.SetActive(true);
                SetName(true, go, index);
            }
        }
        else if (go != null)
        {
            SetName(false, go, index);

            bool resetSet = false;
            // A hidden entry goes back to the player pool if it belongs there, otherwise to the
            // enemy pool; its labels are emptied and its slot set to null so the next show sets it
            // up again.
            if (listItemPlayerPool.IsInPool(go))
            {
                listItemPlayerPool.DestroyObject(go);
                resetSet = true;
            }
            else
            {
                listItemEnemyPool.DestroyObject(go);
                resetSet = true;
            }

            if (resetSet)
            {
                ResetListLabel (go);
                listItems[index] = null;
            }
            go.SetActive(false);

            // A pending label request is dropped with the entry, keeping requestSetupCount equal
            // to the number of true flags.
            if (listRequestSetupIndex [index]) {
                listRequestSetupIndex [index] = false;
                requestSetupCount--;
            }
        }
    }

    private static void SetVisibleList(int index, bool visible)
    {
        visibleList[index] = visible;
    }

    /// <summary>
    /// スクロールしたら呼ばれるコールバック
    /// </summary>
    private static void OnListScrolled(UIPanel panel)
    {
        float limitYmin = 0.0f;
        float limitYmax = 1136.0f * 5;

        // 表示 on / off
        DrawUtil.OnVisibleListItem setVisibleList = SetVisibleList;
        // DrawUtil decides visibility from the precomputed positions and reports each result
        // through SetVisibleList.
        DrawUtil.UpdateListItemsVisibility (
            scrollView,    // スクロールビュー
            listCount,     // リスト件数
            limitYmin,     // リストアイテム押し出し最小値
            limitYmin,     // リストアイテム押し出し最小値
            limitYmax,     // リストアイテム押し出し最大値
            null,          // リストアイテム制限値
            posInfoList,   // リストアイテム計算済Y
            setVisibleList // on / off時のコールバック
        );

        // All hiding runs before any showing, so objects freed by entries that left the view are
        // back in the capped pools before new entries ask for them.
        for (int i = 0; i < listCount; i++)
        {
            if (!visibleList[i])
                OnVisibleListItem(i, false);
        }

        for (int i = 0; i < listCount; i++)
        {
            if (visibleList[i])
                OnVisibleListItem(i, true);
        }
    }
    #endregion

    /// <summary>
    /// Counts frames without scrolling: the count resets to 0 while scrolling, and isStopScroll
    /// turns true on the fourth still frame in a row (1, 2, 3, then stop).
    /// </summary>
    private void Update()
    {
        // スクロールビューが停止しているかどうか
        bool isStopScroll = false;
        if (IsScrolling())
        {
            scrollStopFrameCount = 0;
        }
        else
        {
            if (scrollStopFrameCount < 3)
                scrollStopFrameCount++;
            else
                isStopScroll = true;
        }
        // Once stopped, at most one queued entry per frame, the lowest index, gets its labels
        // filled and its request cleared.
        if (requestSetupCount > 0 && isStopScroll)
        {
            for (int i = 0; i < listCount; ++i)
            {
                if (listRequestSetupIndex[i])
                {
                    var battleSeq = battleSequences.ElementAt(i);
                    SetupListLabel(listItems[i], battleSeq, false);

                    listRequestSetupIndex[i] = false;
                    requestSetupCount--;
                    break;
                }
            }
        }
    }
    #endregion

}
