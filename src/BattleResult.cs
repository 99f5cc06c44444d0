/*
 * Runs the result screen of a versus battle as a queue of coroutine states, each started after the
 * one before it. Show collects the outcome into the shared static ResultInfo, sets up the panels
 * and queues the first states: the win or lose banner, an optional promotion or demotion effect,
 * then the enemy name, score, best word and buttons. HideUpDownPanel starts the result post, and
 * its completion flag gates the high-score icons, the battle log and the reward phase. Except in
 * duel battles, ShowGetButtons reads the rewards, fills the item slots and appends the reward
 * states to the same queue. Each state either advances itself or waits for a click or a dialog
 * callback, and the final state never ends, so the screen closes only through WillGoFinish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// MonoBehaviour for the result screen. One static ResultInfo and a few static flags are shared by
/// every instance and reset on each Show.
/// </summary>
public class BattleResult : MonoBehaviour
{
    /// <summary>
    /// Snapshot of one battle's outcome and rewards. The prev* fields hold the player's status from
    /// before the rewards were applied. The other fields hold the values to display, filled in two
    /// stages by SetupResultFirst and SetupResultSecond.
    /// </summary>
    public class ResultInfo
    {
        public int prevGems;
        public int prevButtons;
        public int prevPoints;
        public int prevWeeklyAp;
        public int prevWeeklyTp;
        public int prevBestAp;
        public int prevBestTp;
        public int winLoseStatus;
        public VersusManager.UpDownStatus upDownStatus;
        public VersusManager.Grade newGrade;
        public bool isNewClass;
        public string playerName;
        public int playerAp;
        public int playerTp;
        public string enemyName;
        public int enemyAp;
        public int enemyTp;
        public WordInfo bestWord;
        public int buttons;
        public int points;
        public List<PlayerVs.Equip> equips;
        /// <summary>
        /// One flag per item slot. Slots Item0 to Item4 are filled with equips first, so index i
        /// refers to equips[i].
        /// </summary>
        public bool[] isNewEquip;
        public Dictionary<int, int> items;
        /// <summary>
        /// The server's reward breakdown. Element 0 is treated as the base reward, and every later
        /// element is shown as a separate bonus.
        /// </summary>
        public NetworkManager.BattleReward[] battleReward;

        /// <summary>
        /// Starts empty. equips and items stay null until SetupResultSecond or SetDebugReward
        /// assigns them.
        /// </summary>
        public ResultInfo()
        {
            winLoseStatus = 0;
            upDownStatus = VersusManager.UpDownStatus.none;
            newGrade = null;
            isNewClass = false;
            playerName = string.Empty;
            playerAp = 0;
            playerTp = 0;
            enemyName = string.Empty;
            enemyAp = 0;
            enemyTp = 0;
            buttons = 0;
            points = 0;
            equips = null;
            // Five entries, matching the five item slots on the reward panel.
            isNewEquip = new bool[5];
            items = null;
            bestWord = null;
        }

        /// <summary>
        /// Sums the values stored under the coin item id. A Dictionary key is unique, so this is
        /// that one entry's value, or 0 if it is absent. items must be non-null.
        /// </summary>
        public int GetButtonsInRewardItems()
        {
            int prizeButtons = 0;
            foreach (var kvp in items)
            {
                // アイテムの中にボタンが入ってきたら、実体との差分として０ボタン処理を入れる
                if (kvp.Key == Const.ItemId.COIN)
                {
                    prizeButtons += kvp.Value;
                }
            }
            return prizeButtons;
        }

        /// <summary>
        /// Removing a missing key is a no-op, so this can run even when no coin entry exists.
        /// </summary>
        public void RemoveButtonsFromRewardItems()
        {
            // 実体と差分するので、アイテムリストから０ボタンのものは消しておく
            items.Remove(Const.ItemId.COIN);
        }

        /// <summary>
        /// The caller must run this before rewards are added to the player's status.
        /// SetupResultSecond, IsShowPoint and ShowScore work out the gains by comparing these
        /// fields with the live values.
        /// </summary>
        public void SavePrevStatusForResult()
        {
            prevGems = (int)GameManager.player.status.gems;
            prevButtons = (int)GameManager.player.status.coins;
            prevPoints = (int)GameManager.playerVs.battlePoint;
            prevWeeklyAp = GameManager.playerVs.WeeklyAP;
            prevWeeklyTp = GameManager.playerVs.WeeklyTP;
            prevBestAp = GameManager.playerVs.BestAP;
            prevBestTp = GameManager.playerVs.BestTP;
        }
    }

    /// <summary>
    /// When true, the screen uses SetDebugReward data and skips network calls, the result-post wait
    /// and the battle teardown in OnDisable. OnDisable sets it back to false.
    /// </summary>
    public static bool _debug = false;

    GameObject winLosePanel;
    GameObject upDownPanel;
    GameObject enemyNamePanel;
    GameObject scorePanel;
    GameObject vsResultPanel;
    GameObject crackerEffect;
    GameObject rankUpEffect;
    GameObject rankDownEffect;
    GameObject buttons;
    GameObject points;
    GameObject totalPoints;
    GameObject bonusTitle;
    GameObject bonusText;

    /// <summary>
    /// A single static instance, shared by all screens and overwritten on each Show. Other code can
    /// read the latest outcome from it.
    /// </summary>
    public static readonly ResultInfo result = new ResultInfo();
    /// <summary>
    /// Set by Show and cleared by OnDisable, so the battle teardown runs once per shown screen.
    /// </summary>
    static bool isActive = false;
    /// <summary>
    /// The state queue. A string key names a coroutine method that is started by name; a null key
    /// means the value is a prepared iterator, as used for the per-reward bonus states.
    /// </summary>
    List<KeyValuePair<string, IEnumerator>> ienums = new List<KeyValuePair<string, IEnumerator>>();
    System.Action OnFinish;
    private const string POINT_NAME = "ボーナスポイント";
    /// <summary>
    /// Set by OnFinishPostResult. Show resets it, and DoWaitForPostResult and OnClickShowLogButton
    /// poll it.
    /// </summary>
    private static bool bResultPosted = false;//リザルトの通信が終わったか
    /// <summary>
    /// True for duel battles. Such battles show no reward phase, and the go-to-next button closes
    /// the screen directly.
    /// </summary>
    private static bool bNoReward = false; //versus 勝敗無し バトルで使用
    /// <summary>
    /// Set when the log button is pressed before the post has finished, so that OnFinishPostResult
    /// opens the log afterwards.
    /// </summary>
    private bool needOpenLogDialog = false;
    /// <summary>
    /// Index into ienums of the state that is currently running.
    /// </summary>
    int currentState;
    /// <summary>
    /// Flips on every SetDebugReward call, so debug runs alternate between a promotion win and a
    /// demotion loss.
    /// </summary>
    bool debugRankUp = true;     // デバッグ用
    /// <summary>
    /// Guards WillGoFinish so the finish callback fires at most once per Show.
    /// </summary>
    bool isFinished;

    /// <summary>
    /// Tears down the battle only if the screen was shown outside debug mode. Both flags are then
    /// cleared so the next battle starts clean.
    /// </summary>
    void OnDisable()
    {
        if (!_debug && isActive)
        {
            BattleVs.FinishBattle();
            BattleVs.FinishDrawCharacters();
        }
        isActive = false;
        _debug = false;
    }

    /// <summary>
    /// Setup order matters. Panels must be found before results are read, and results must be read
    /// before labels are filled and hidden. The queue must be built before StartState runs its
    /// first entry.
    /// </summary>
    public void Show(System.Action onFinish = null)
    {
        // The duel check is made here, before SetupStateFirst, because it decides which states get
        // queued.
        bNoReward = VersusManager.IsDuelBattle();

        SetupPanels();
        SetupHeaderAndBg();
        SetupResultFirst();
        UpdateResultFirst();
        HideGuisFirst();
        SetupStateFirst();
        // The first state, ShowWin or ShowLose, yields before it advances. The flag assignments
        // below therefore take effect before any later state, including the result post in
        // HideUpDownPanel, can run.
        StartState();
        OnFinish = onFinish;
        isActive = true;
        isFinished = false;
        bResultPosted = false;
    }

    void SetupHeaderAndBg()
    {
        // ヘッダをとじる
        MenuHeader.HideHeader();
        MenuHeader.HidePlayerStatus();
    }

    /// <summary>
    /// Finds the panels by fixed child paths under Camera/Anchor, then deactivates the main ones.
    /// The effect panels are left for HideGuisFirst.
    /// </summary>
    void SetupPanels()
    {
        var anchor = gameObject.FindChild("Camera/Anchor");
        winLosePanel = anchor.FindChild("10_WinLosePanel");
        upDownPanel = anchor.FindChild("20_UpDownPanel");
        enemyNamePanel = anchor.FindChild("11_EnemyNamePanel");
        scorePanel = anchor.FindChild("30_ScoreAndBestwordPanel");
        vsResultPanel = anchor.FindChild("40_VsResultPanel");
        crackerEffect = anchor.FindChild("99_CrackerEffectPanel");
        rankUpEffect = anchor.FindChild("99_RankUpEffectPanel");
        rankDownEffect = anchor.FindChild("99_RankDownEffectPanel");
        Hide();
    }

    public void Hide()
    {
        winLosePanel.SetActive(false);
        upDownPanel.SetActive(false);
        enemyNamePanel.SetActive(false);
        scorePanel.SetActive(false);
        vsResultPanel.SetActive(false);
    }

    /// <summary>
    /// Gathers what the first half of the screen shows. The order inside the branch matters:
    /// GetNewGrade reads upDownStatus, and IsNewClass reads newGrade.
    /// </summary>
    void SetupResultFirst()
    {
        // 報酬in.
        if (!_debug)
        {
            result.winLoseStatus = VersusManager.GetResult();
            result.upDownStatus = VersusManager.GetUpDownStatus();
            result.newGrade = GetNewGrade();
            result.isNewClass = IsNewClass();
            result.playerName = GameManager.playerVs.GetName();
            result.playerAp = (int)GameManager.playerVs.AP;
            result.playerTp = (int)GameManager.playerVs.TP;
            result.enemyName = BattleVs.GetDispEnemyName();
            result.enemyAp = (int)GameManager.enemyVs.AP;
            result.enemyTp = (int)GameManager.enemyVs.TP;
            result.bestWord = VersusManager.GetBestWordOfRound();
        }
        else
        {
            SetDebugReward();
        }
        // 報酬info.off
    }

    /// <summary>
    /// Derives the grade to display from the current grade and the promotion direction. With no
    /// promotion or demotion, the current grade is returned unchanged.
    /// </summary>
    VersusManager.Grade GetNewGrade()
    {
        if (result.upDownStatus == VersusManager.UpDownStatus.up)
            return VersusManager.GetUpperGrade(VersusManager.GetCurrentGrade());
        else if (result.upDownStatus == VersusManager.UpDownStatus.down)
            return VersusManager.GetLowerGrade(VersusManager.GetCurrentGrade());
        else
            return VersusManager.GetCurrentGrade();
    }

    /// <summary>
    /// A class counts as new only on promotion, and only when the new grade's classId is above the
    /// highest class recorded by GetArrivedHigherClass. For example, promotion into class 3 when
    /// the highest reached is 2 gives true.
    /// </summary>
    bool IsNewClass()
    {
        if (result.upDownStatus == VersusManager.UpDownStatus.up && result.newGrade.classId > VersusManager.GetArrivedHigherClass())
            return true;
        return false;
    }

    /// <summary>
    /// Fills the reward half of ResultInfo. It runs from ShowGetButtons only after
    /// WaitForPostResult, so the player's status and NetworkManager already hold the posted
    /// results.
    /// </summary>
    void SetupResultSecond()
    {
        // 報酬in.
        if (bNoReward)
        {
            result.equips = new List<PlayerVs.Equip>();
            result.items = new Dictionary<int, int>();
            result.battleReward = new NetworkManager.BattleReward[0];
            result.buttons = 0;
            result.points = (int)GameManager.playerVs.battlePoint;
            return;
        }

        if (!_debug)
        {
            result.equips = NetworkManager.GetRewardEquips();
            result.items = NetworkManager.GetRewardItems();
            result.battleReward = NetworkManager.GetBattleRewards();
            // Any rise in gems since SavePrevStatusForResult is shown as a stone item alongside
            // the server's reward items.
            if (result.prevGems < (int)GameManager.player.status.gems)
            {
                // versus対戦勝利で獲得された石数を計算する（寿命回復ならば0になる）
                int winGotGems = (int)(GameManager.player.status.gems - result.prevGems);
                // プレゼントに石入れる
                result.items.Add(Const.ItemId.STONE, winGotGems); 
            }

            // A reward whose description contains the inbox phrase marks the inbox for a refresh.
            foreach (var reward in result.battleReward)
            {
                if (reward.description != null
                    && reward.description.Contains("受信箱"))
                {
                    TopMenu.NeedUpdateInbox();
                }
            }
        }
        else
        {
            // debug reward is already set.
        }

        // The buttons counter starts at the base reward, and AddBonus later adds each bonus. To
        // make it end at the real gain, this takes the gain, adds back element 0's coin, and then
        // subtracts every reward's coin, element 0 included. For example, a gain of 5000 with
        // rewards of 2500, 1200, 1200 and 100 gives 5000 + 2500 − 5000 = 2500, and the bonuses
        // raise it to 5000.
        if ((int)(GameManager.player.status.coins - result.prevButtons) > 0)
        {
            result.buttons = (int)(GameManager.player.status.coins - result.prevButtons
                + result.battleReward.ElementAt(0).coin);
            foreach (var reward in result.battleReward)
            {
                result.buttons -= reward.coin;
            }
        }
        else
        {
            result.buttons = 0;
        }

        // The shown points are always the base reward's bp. When the stored total has dropped
        // below prevPoints, prevPoints is set to 0 so the total counter in ShowGetPoints starts
        // from 0.
        if (GameManager.playerVs.battlePoint - result.prevPoints >= 0)
        {
            result.points = result.battleReward.ElementAt(0).bp;
        }
        else 
        {
            result.prevPoints = 0;
            result.points = result.battleReward.ElementAt(0).bp;
        }
        // 報酬info.off
    }

    /// <summary>
    /// Fills labels and chooses which win/lose variant is shown. The panels are activated only
    /// while this runs, and HideGuisFirst then hides them again until their states fade them in.
    /// </summary>
    void UpdateResultFirst()
    {
        vsResultPanel.SetActive(true);
        upDownPanel.SetActive(true);
        scorePanel.SetActive(true);
        enemyNamePanel.SetActive(true);

        // For ordinary battles, the WinA/B/C sub-banner follows winLoseStatus. The lose banner
        // switches to the KO variant when the enemy league has the boss event, the player still
        // has hit points, and the battle was lost.
        if (!VersusManager.IsMissionBattle())
        {
            winLosePanel.FindChild("Result Win").SetActive(result.winLoseStatus != (int)VersusManager.BattleResultStatus.Lose);
            winLosePanel.FindChild("Result Win/WinA").SetActive(result.winLoseStatus == (int)VersusManager.BattleResultStatus.WinA);
            winLosePanel.FindChild("Result Win/WinB").SetActive(result.winLoseStatus == (int)VersusManager.BattleResultStatus.WinB);
            winLosePanel.FindChild("Result Win/WinC").SetActive(result.winLoseStatus == (int)VersusManager.BattleResultStatus.WinC);
            winLosePanel.FindChild("Result Win/Mission Success").SetActive(false);
            var isKO = _debug ? false : EventManager.IsRannyuBossEvent(GameManager.enemyVs.League.id) && GameManager.playerVs.HitPoint > 0 && result.winLoseStatus == (int)VersusManager.BattleResultStatus.Lose;
            winLosePanel.FindChild("Result Lose").SetActive(result.winLoseStatus == (int)VersusManager.BattleResultStatus.Lose);
            winLosePanel.FindChild("Result Lose/Lose").SetActive(!isKO);
            winLosePanel.FindChild("Result Lose/KO Failed").SetActive(isKO);
            winLosePanel.FindChild("Result Lose/Mission Failed").SetActive(false);
        }
        else
        {
            var isSuccess = VersusManager.Rule.IsMissionSuccess;
            winLosePanel.FindChild("Result Win").SetActive(isSuccess);
            winLosePanel.FindChild("Result Win/WinA").SetActive(false);
            winLosePanel.FindChild("Result Win/WinB").SetActive(false);
            winLosePanel.FindChild("Result Win/WinC").SetActive(false);
            winLosePanel.FindChild("Result Win/Mission Success").SetActive(isSuccess);
            winLosePanel.FindChild("Result Lose").SetActive(!isSuccess);
            winLosePanel.FindChild("Result Lose/Lose").SetActive(false);
            winLosePanel.FindChild("Result Lose/KO Failed").SetActive(false);
            winLosePanel.FindChild("Result Lose/Mission Failed").SetActive(!isSuccess);
        }

        string text1 = string.Empty;
        string newClassText = string.Empty;

        // Both texts stay empty when there is no promotion or demotion; the panel is never shown
        // in that case.
        if (result.upDownStatus == VersusManager.UpDownStatus.up)
        {
            text1 = "昇格戦に勝利！\nあなたの階級は";
            newClassText = DrawUtil.GetClassGradeTextCommon(result.newGrade, isColored: false);
        }
        if (result.upDownStatus == VersusManager.UpDownStatus.down)
        {
            text1 = "降格戦に敗北…\nあなたの階級は";
            newClassText = DrawUtil.GetClassGradeTextCommon(result.newGrade, isColored: false);
        }

        upDownPanel.SetLabel("Text/NewRank", newClassText);
        upDownPanel.SetLabel("Text/Text1", text1);
        enemyNamePanel.SetLabel("Title/Text", result.enemyName, GetMark() != Mark.None, 16);
        enemyNamePanel.SetLabel("Title/Text/TextShadow", result.enemyName);
        enemyNamePanel.SetLabelFont("Title/Text");
        enemyNamePanel.SetLabelFont("Title/Text/TextShadow");
        enemyNamePanel.FindChild("Title/Mark").SetActive(false);
        upDownPanel.SetLabelFont("GoToNext/Label");

        // bestWord must be non-null. A null reading gives an empty ruby, and a null word shows the
        // fallback text.
        string bestWordRuby = GameManager.playerVs.HowDoYouRead(result.bestWord.yomi);
        string bestWord = GameManager.playerVs.HowDoYouSay(result.bestWord.yomi);
        scorePanel.SetLabel("BestWord/Ruby", bestWordRuby == null ? string.Empty : bestWordRuby);
        scorePanel.SetLabel("BestWord/Word", bestWord == null ? "なし" : bestWord);
        scorePanel.SetLabelFont("BestWord/Word");

        // The label reads "finish" in duels, where the button closes the screen, and "next"
        // otherwise.
        scorePanel.SetLabel("GoToNext/Label", bNoReward ? "終了" : "次へ");
        scorePanel.SetLabelFont("GoToNext/Label");

        scorePanel.SetLabelFont("ShowLog/Label");
    }

    /// <summary>
    /// Hides every element that a later state reveals, so each Show… state can fade its part in
    /// from nothing.
    /// </summary>
    void HideGuisFirst()
    {
        DrawUtil.Hide(winLosePanel);
        DrawUtil.HideWithChildren(upDownPanel.FindChild("Text"));
        DrawUtil.HideWithChildren(upDownPanel.FindChild("TextBase"));
        DrawUtil.HideWithChildren(upDownPanel.FindChild("GoToNext"));
        DrawUtil.HideWithChildren(enemyNamePanel.FindChild("Title"));
        DrawUtil.HideWithChildren(scorePanel.FindChild("ScoreTP"));
        DrawUtil.HideWithChildren(scorePanel.FindChild("ScoreAP"));
        DrawUtil.HideWithChildren(scorePanel.FindChild("BestWord"));
        DrawUtil.HideWithChildren(scorePanel.FindChild("ShowLog"));
        DrawUtil.HideWithChildren(scorePanel.FindChild("GoToNext"));
        scorePanel.FindChild("BestScoreIconAP").SetActive(false);
        scorePanel.FindChild("BestScoreIconTP").SetActive(false);
        scorePanel.FindChild("HighScoreIconAP").SetActive(false);
        scorePanel.FindChild("HighScoreIconTP").SetActive(false);
        UpdateShareButton(/* disp */ false);

        vsResultPanel.SetActive(false);
        upDownPanel.SetActive(false);
        enemyNamePanel.SetActive(false);
        scorePanel.SetActive(false);
        crackerEffect.SetActive(false);
        rankUpEffect.SetActive(false);
        rankDownEffect.SetActive(false);
    }

    /// <summary>
    /// Draws the reward icons into slots Item0 to Item4. Equips come first, then every non-coin
    /// item. For example, 2 equips and 1 stone fill Item0 and Item1 with equips and Item2 with the
    /// stone, and hide Item3 and Item4.
    /// </summary>
    void UpdateResultSecond()
    {
        vsResultPanel.SetLabelFont("GetBonus/Title");
        bonusTitle = vsResultPanel.FindChild("GetBonus/Title");
        bonusText = vsResultPanel.FindChild("GetBonus/Text");

        int count = 0;
        for (; count < result.equips.Count(); count++)
        {
            vsResultPanel.FindChild("Item" + count).SetActive(true);
            // The new-equip flag is read from NetworkManager, except in debug mode. ShowGetItems
            // uses it to open the new-equip dialog.
            if (!_debug)
            {
                result.isNewEquip[count] = NetworkManager.IsNew(result.equips[count]);
            }
            else
            {
                result.isNewEquip[count] = false;
            }
            DrawItemIconVs.Draw(vsResultPanel.FindChild("Item" + count), new DrawItemIconVs.DrawInfo() { equip = result.equips[count], isNew = result.isNewEquip[count] });
        }

        foreach (KeyValuePair<int, int> reward in result.items)
        {
            if (reward.Key != Const.ItemId.COIN)
            {
                vsResultPanel.FindChild("Item" + count).SetActive(true);
                DrawUtil.UpdateIcon(vsResultPanel.FindChild("Item" + count), 
                                    reward.Key, reward.Value,
                                    /* showType */ DrawUtil.ItemIconShowType.itemList);
                count++;
            }
        }

        // これ以降も表示するのでhide
        for (int i = count; i < 5; i++)
        {
            vsResultPanel.FindChild("Item" + i).SetActive(false);
        }

        // With the coin entry removed, items.Count equals the number of item slots drawn here.
        // ShowGetItems and FixGetItems rely on this count.
        result.RemoveButtonsFromRewardItems();
    }

    /// <summary>
    /// Hides the reward panel parts before their states reveal them one at a time.
    /// </summary>
    void HideGuisSecond()
    {
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("GetButtons"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("GetPoints"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("GetBonusBase"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("GetBonus"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("GetItems"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("Item0"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("Item1"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("Item2"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("Item3"));
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("Item4"));
    }

    /// <summary>
    /// The movie button needs recording to be enabled. The share button needs the best word to have
    /// a reading. Passing false hides both.
    /// </summary>
    void UpdateShareButton(bool disp = true)
    {
        bool isExistYomi = !string.IsNullOrEmpty(result.bestWord.yomi);
        bool isMovieOn = SnsPostUtil.IsMovieOn;
        scorePanel.FindChild("MovieButton").SetActive(disp && isMovieOn);
        scorePanel.FindChild("TwitterButton").SetActive(disp && isExistYomi);
    }
    /// <summary>
    /// Builds the first half of the queue. It always ends with WaitForPostResult and then either
    /// the reward entry states or, in a duel, the endless wait.
    /// </summary>
    void SetupStateFirst()
    {
        ResetState();
        InputCanceler.SetActive(true);
        winLosePanel.SetActive(true);
        upDownPanel.SetActive(true);
        enemyNamePanel.SetActive(true);
        // Statuses above Lose count as wins, so the result enum is ordered with Lose below every
        // win value.
        if (result.winLoseStatus > (int)VersusManager.BattleResultStatus.Lose)
        {
            AddState("ShowWin");
        }
        else
        {
            AddState("ShowLose");
        }
        // ShowGoToNextButton doesn't advance by itself. The player's click on the up/down panel
        // moves on to HideUpDownPanel.
        if (result.upDownStatus != VersusManager.UpDownStatus.none)
        {
            AddState("ShowUpDownEffect");
            AddState("ShowGoToNextButton");
        }
        AddState("HideUpDownPanel");
        AddState("ShowEnemyName");
        AddState("ShowScore");
        AddState("ShowBestWord");
        // This state also waits for a click. The next-button click moves on to WaitForPostResult,
        // or in a duel finishes the screen directly.
        AddState("ShowGoToNextAndShowLogButton");
        AddState("WaitForPostResult");

        if (!bNoReward)
        {
            AddState("HideScorePanel");
            AddState("ShowGetButtons");
            AddState("FixGetButtons");
        }
        else
        {
            // デュエル バトルは報酬なし
            AddState("WaitForBackToMenu");
        }
    }

    /// <summary>
    /// Appended while ShowGetButtons runs, after rewards are known, so it extends the queue that is
    /// already running.
    /// </summary>
    void SetupStateSecond()
    {
        // 報酬が異なるときに表示する
        if (IsShowPoint())
        {
            AddState("ShowGetPoints");
            AddState("FixGetPoints");
        }

        // The bonus backdrop is shown and hidden only when there are bonuses beyond the base
        // reward in element 0.
        if (result.battleReward.Length > 1)
        {
            AddState("ShowBonusBase");
        }
        // Skip(1) leaves out the base reward. Each bonus gets four prepared iterators: show, fix
        // show, add to counters, fix counters. They are created now but only run when the queue
        // reaches them.
        foreach (NetworkManager.BattleReward reward in result.battleReward.Skip(1))
        {
            AddState(ShowBonus(reward));
            AddState(FixShowBonus(reward));
            AddState(AddBonus(reward));
            AddState(FixAddBonus(reward));
        }
        if (result.battleReward.Length > 1)
        {
            AddState("HideBonusBase");
        }

        AddState("ShowGetItems");
        AddState("FixGetItems");
        AddState("Wait");

        if (!string.IsNullOrEmpty(NetworkManager.GetMessage()))
        {
            AddState("ShowResultMessage");
        }
        // The boss-event progress panel is queued only after a win, and only when the enemy league
        // has such an event.
        if (result.winLoseStatus > (int)VersusManager.BattleResultStatus.Lose && !_debug)
        {
            EventManager.EventInfo rannyuEvent = EventManager.GetRannyuBossEventInfo(GameManager.enemyVs.League.id);
            if (rannyuEvent != null)
            {
                AddState("ShowRannyuBossProgressPanel");
            }
        }
        // The friend invitation is offered when a companion helped and isn't already a friend,
        // except after a lost tutorial battle.
        if (!VersusManager.LoseInTutorialBattle() && GameManager.playerVs.Companion != null && !IsFriendCompanion())
        {
            AddState("ShowFriendDialogForInvitation");
        }
        // This final state never ends. Only WillGoFinish, reached through the skip button, closes
        // the screen.
        AddState("WaitForBackToMenu");
    }

    /// <summary>
    /// Points are shown when the total differs from before the battle, or when the player was
    /// disqualified in a league battle, where the drop itself must be shown.
    /// </summary>
    bool IsShowPoint()
    {
        if (result.prevPoints != (int)GameManager.playerVs.battlePoint)
            return true;
        if (VersusManager.isShikkaku && VersusManager.IsLeagueBattle()) // 陥落したとき表示する
            return true;

        return false;
    }

    /// <summary>
    /// Plays the win banner. For example, an ordinary win waits 2 + 0.5 + 1 + 1.1 + 1 = 5.6 seconds
    /// before advancing. Mission battles skip the first wait, and boss battles use 2.7 seconds for
    /// it.
    /// </summary>
    IEnumerator ShowWin()
    {
        MusicPlayer.Stop();

        if (!_debug)
            yield return new WaitForSeconds(VersusManager.IsMissionBattle() ? 0 : VersusManager.IsBossBattle() ? 2.7f : 2);
        else
            yield return new WaitForSeconds(2);

        GameManager.PlaySFX("se_battle_win_a");
        DrawUtil.FadeIn(winLosePanel);
        DrawUtil.FadeInWithChildren(winLosePanel.FindChild("Result Win"), 1.5f, 2f, 0.5f);
        yield return new WaitForSeconds(0.5f);
        MusicPlayer.Play(MusicPlayer.Musics.BattleResult);
        yield return new WaitForSeconds(1f);
        // Outside missions the voice clip depends on the win grade. In missions it plays only on
        // success.
        if (!VersusManager.IsMissionBattle())
        {
            switch (result.winLoseStatus)
            {
            case (int)VersusManager.BattleResultStatus.WinC:
                GameManager.PlaySFX("Sys_Men01_008");
                break;
            case (int)VersusManager.BattleResultStatus.WinB:
                GameManager.PlaySFX("Sys_Men01_009");
                break;
            case (int)VersusManager.BattleResultStatus.WinA:
                GameManager.PlaySFX("Sys_Men01_010");
                break;
            }
        }
        else if (VersusManager.Rule.IsMissionSuccess)
        {
            GameManager.PlaySFX("Sys_Men01_037");
        }
        yield return new WaitForSeconds(1.1f);
        GameManager.PlaySFX("se_battle_win_b");
        yield return new WaitForSeconds(1f);
        GoToNextState();
    }

    /// <summary>
    /// Plays the lose jingle at 80% of the sound-effect volume and advances after 3.5 seconds.
    /// </summary>
    IEnumerator ShowLose()
    {
        MusicPlayer.Stop();
        GameManager.PlaySFX("JINGLE_03", 0.8f * Settings.seVolume);
        DrawUtil.FadeIn(winLosePanel);
        DrawUtil.FadeInWithChildren(winLosePanel.FindChild("Result Lose"), 1.5f, 2f, 1f);
        yield return new WaitForSeconds(3.5f);
        GoToNextState();
    }

    /// <summary>
    /// Plays the promotion or demotion effect. A promotion takes 2.3 + 0.9 + 2.1 + 0.3 = 5.6
    /// seconds and a demotion 1.5 + 0.3 + 0.3 = 2.1 seconds. The text animation runs as a separate
    /// named coroutine, outside the queue.
    /// </summary>
    IEnumerator ShowUpDownEffect()
    {
        // 録画を自動停止
        if (SnsPostUtil.IsMovieOn)
        {
            SnsPostUtil.MovieRecStop();
        }

        DrawUtil.Show(upDownPanel);
        DrawUtil.HideWithChildren(upDownPanel.FindChild("GoToNext"));

        switch (result.upDownStatus)
        {
        case VersusManager.UpDownStatus.up:
            MusicPlayer.Stop();
            rankUpEffect.SetActive(true);
            GameManager.PlaySFX("se_battle_win_a");
            yield return new WaitForSeconds(2.3f);
            GameManager.PlaySFX("se_battle_win_b");
            GameManager.PlaySFX("se_result_levelup");
            GameManager.PlaySFX("Sys_Men01_017");
            GameManager.PlaySFX("JINGLE_12", 0.8f * Settings.seVolume);
            // Confetti is added only when the grade above the current one has gradeId 1.
            if (VersusManager.GetUpperGrade(VersusManager.GetCurrentGrade()).gradeId == 1)
            {
                crackerEffect.SetActive(true);
            }
            yield return new WaitForSeconds(0.9f);
            StartCoroutine("ShowUpDownText");
            yield return new WaitForSeconds(2.1f);
            break;

        case VersusManager.UpDownStatus.down:
            MusicPlayer.Stop();
            rankDownEffect.SetActive(true);
            GameManager.PlaySFX("Sys_Men01_019");
            yield return new WaitForSeconds(1.5f);
            StartCoroutine("ShowUpDownText");
            yield return new WaitForSeconds(0.3f);
            break;
        }
        MusicPlayer.Play(MusicPlayer.Musics.BattleResult);
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Opens the text backing by fading its alpha and growing its vertical scale from 0 to full
    /// over 0.1 seconds, slides the text in, and then plays the item sound.
    /// </summary>
    IEnumerator ShowUpDownText()
    {
        var goTextBase = upDownPanel.FindChild("TextBase");
        TweenAlpha.Begin(goTextBase, 0, 0);
        TweenAlpha.Begin(goTextBase, 0.1f, 1);
        TweenScale.Begin(goTextBase, 0, new Vector3(1, 0, 1));
        TweenScale.Begin(goTextBase, 0.1f, Vector3.one);
        SlideInGui(upDownPanel.FindChild("Text"));
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
    }

    /// <summary>
    /// Shows the teacher message for the new grade and fades in the next button. It never calls
    /// GoToNextState, so the queue waits for OnClickGoToNextButton.
    /// </summary>
    IEnumerator ShowGoToNextButton()
    {
        Teacher.ShowGradeUpDown(result.newGrade.classId, result.newGrade.gradeId, result.upDownStatus, result.isNewClass);

        FadeInGui(upDownPanel.FindChild("GoToNext"));
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        yield return null;
    }

    /// <summary>
    /// Advances before it posts, so ShowEnemyName starts at once while the post runs.
    /// OnFinishPostResult reports completion through bResultPosted.
    /// </summary>
    IEnumerator HideUpDownPanel()
    {
        InputCanceler.SetActive(true);
        DrawUtil.Hide(upDownPanel);
        rankUpEffect.SetActive(false);
        rankDownEffect.SetActive(false);
        GoToNextState();

        BattleVs.PostResult(OnFinishPostResult);
        yield return null;
    }

    /// <summary>
    /// Callback for the result post. If the log button was pressed while waiting, the log opens
    /// here.
    /// </summary>
    private void OnFinishPostResult()
    {
        bResultPosted = true;
        if (needOpenLogDialog)
        {
            LoadingIcon.Hide();
            BattleVs.ShowBattleLog();
            needOpenLogDialog = false;
        }
    }


    /// <summary>
    /// Badge shown next to the enemy name. SetMark turns on exactly one label, or hides the badge
    /// for None.
    /// </summary>
    enum Mark
    {
        None,
        DoubleUp,
        Mission,
        BattleUp,
        BattleDown,
    }

    void SetMark(Mark mark)
    {
        var obj = enemyNamePanel.FindChild("Title/Mark");
        obj.SetActive(mark != Mark.None);
        obj.FindChild("LabelDoubleUp").SetActive(mark == Mark.DoubleUp);
        obj.FindChild("LabelMission").SetActive(mark == Mark.Mission);
        obj.FindChild("LabelBattleUp").SetActive(mark == Mark.BattleUp);
        obj.FindChild("LabelBattleDown").SetActive(mark == Mark.BattleDown);
    }

    /// <summary>
    /// Checks in priority order: double-up, mission, grade-up battle, grade-down battle. The first
    /// match wins.
    /// </summary>
    Mark GetMark()
    {
        if (VersusManager.isDoubleUp)
        {
            return Mark.DoubleUp;
        }

        if (VersusManager.IsMissionBattle())
        {
            return Mark.Mission;
        }

        if (VersusManager.IsGradeUpBattle(-1)) // null参照するので動的に取得する
        {
            return Mark.BattleUp;
        }

        if (VersusManager.IsGradeDownBattle(-1)) // null参照するので動的に取得する
        {
            return Mark.BattleDown;
        }

        return Mark.None;
    }

    IEnumerator ShowEnemyName()
    {
        FadeInGui(enemyNamePanel.FindChild("Title"));
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        SetMark(GetMark());
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Counts the player and enemy scores up from 0. After a league battle with id 99 or below,
    /// where either score beats the previous weekly best, it waits for the post and marks records
    /// using the server-updated weekly and all-time values.
    /// </summary>
    IEnumerator ShowScore()
    {
        scorePanel.SetActive(true);
        DrawUtil.Show(scorePanel);
        DrawUtil.HideWithChildren(scorePanel.FindChild("ShowLog"));
        DrawUtil.HideWithChildren(scorePanel.FindChild("GoToNext"));

        DrawUtil.AnimCounterInit(scorePanel.FindChild("ScoreTP/PlayerValue"), "{0:N0}", 0);
        DrawUtil.AnimCounterInit(scorePanel.FindChild("ScoreTP/EnemyValue"), "{0:N0}", 0);
        DrawUtil.AnimCounterInit(scorePanel.FindChild("ScoreAP/PlayerValue"), "{0:N0}", 0);
        DrawUtil.AnimCounterInit(scorePanel.FindChild("ScoreAP/EnemyValue"), "{0:N0}", 0);

        FadeInGui(scorePanel.FindChild("ScoreTP"));
        FadeInGui(scorePanel.FindChild("ScoreAP"));
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        yield return new WaitForSeconds(0.3f);
        DrawUtil.AnimCounterBegin(scorePanel.FindChild("ScoreTP/PlayerValue"), result.playerTp, false);
        DrawUtil.AnimCounterBegin(scorePanel.FindChild("ScoreTP/EnemyValue"), result.enemyTp, false);
        DrawUtil.AnimCounterBegin(scorePanel.FindChild("ScoreAP/PlayerValue"), result.playerAp, true);
        DrawUtil.AnimCounterBegin(scorePanel.FindChild("ScoreAP/EnemyValue"), result.enemyAp, true);
        yield return new WaitForSeconds(1f + 0.2f);
        
        // Only league ids up to 99 are treated as ordinary leagues that keep weekly scores.
        var isNormalLeagueBattle = GameManager.enemyVs.League.id <= 99;
        var overWeeklyHighScore = result.playerTp > result.prevWeeklyTp || result.playerAp > result.prevWeeklyAp;
        if (isNormalLeagueBattle && overWeeklyHighScore)
        {
            // The weekly and best values on playerVs change only after the post completes, so the
            // icons below can't be decided before this wait.
            yield return StartCoroutine(DoWaitForPostResult());

            var isHighScore = false;
            var playerVs = GameManager.playerVs;

            if (playerVs.WeeklyTP > result.prevWeeklyTp)
            {
                scorePanel.FindChild("HighScoreIconTP").SetActive(true);
                GameManager.PlaySFX("se_sys_highscore");
                yield return new WaitForSeconds(0.1f);
                isHighScore = true;
            }

            if (playerVs.WeeklyAP > result.prevWeeklyAp)
            {
                scorePanel.FindChild("HighScoreIconAP").SetActive(true);
                GameManager.PlaySFX("se_sys_highscore");
                isHighScore = true;
            }

            // All-time best icons follow the weekly ones after a 0.9-second pause, and only when a
            // weekly record was set.
            if (isHighScore)
            {
                var isBestStoreTp = playerVs.BestTP > result.prevBestTp;
                var isBestStoreAp = playerVs.BestAP > result.prevBestAp;
                if (isBestStoreTp || isBestStoreAp)
                {
                    // 往復
                    yield return new WaitForSeconds(0.9f);
                }
                if (isBestStoreTp)
                {
                    scorePanel.FindChild("BestScoreIconTP").SetActive(true);
                    GameManager.PlaySFX("se_sys_highscore");
                    yield return new WaitForSeconds(0.1f);
                }
                if (isBestStoreAp)
                {
                    scorePanel.FindChild("BestScoreIconAP").SetActive(true);
                    GameManager.PlaySFX("se_sys_highscore");
                }
                yield return new WaitForSeconds(0.6f);
            }
        }

        GoToNextState();
    }

    /// <summary>
    /// Reveals the best word and, now that it is visible, the share and movie buttons.
    /// </summary>
    IEnumerator ShowBestWord()
    {
        FadeInGui(scorePanel.FindChild("BestWord"));
        UpdateShareButton();

        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Reveals the next and log buttons and re-enables input. It doesn't advance; a button click
    /// moves the queue on.
    /// </summary>
    IEnumerator ShowGoToNextAndShowLogButton()
    {
        DrawUtil.FadeInWithChildren(scorePanel.FindChild("GoToNext"), 0.9f, 0.1f, 0);
        DrawUtil.FadeInWithChildren(scorePanel.FindChild("ShowLog"), 0.9f, 0.1f, 0.04f);
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();

        // 録画が終了しているかもしれないので念のため
        if (SnsPostUtil.IsMovieOn)
        {
            SnsPostUtil.MovieRecStop();
        }

        // 陥落メッセージの際は昇降格画面を入れないので、バトルログ終了後に多面Teacherを持ってくる
        if (result.upDownStatus == VersusManager.UpDownStatus.none
            && ((VersusManager.IsGradeUpBattle(-1) && result.newGrade.gradeId == 5) // null参照するので動的に取得する
            || (VersusManager.IsGradeDownBattle(-1) && result.newGrade.gradeId == 1))) // null参照するので動的に取得する
        {
            Teacher.ShowGradeUpDown(result.newGrade.classId, result.newGrade.gradeId, result.upDownStatus, result.isNewClass);
        }
        InputCanceler.SetActive(false);
        
        // After a mission, the tips dialog opens when the mission failed or the mission card id is
        // 3 or below, provided the mission has a nonzero tipsId.
        if (VersusManager.IsMissionBattle())
        {
            Mission mission = VersusManager.mission;
            bool success = VersusManager.Rule.IsMissionSuccess;

            if (!success || mission.card.id <= 3)
            {
                if (mission.tipsId != 0)
                {
                    MessageDialog.Open(mission.tipsId);
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Queue state that waits for the post to finish, then advances.
    /// </summary>
    IEnumerator WaitForPostResult()
    {
        yield return StartCoroutine(DoWaitForPostResult());
        GoToNextState();
    }

    /// <summary>
    /// Polls the post flag every 0.3 seconds and shows the loading icon while waiting. In debug
    /// mode it returns at once. Either way the icon is hidden at the end.
    /// </summary>
    IEnumerator DoWaitForPostResult()
    {
        if (!_debug)
        {
            if(!bResultPosted) LoadingIcon.Show();

            while (!bResultPosted)
            {
                yield return new WaitForSeconds(0.3f);
            }
        }


        LoadingIcon.Hide();
    }

    /// <summary>
    /// Records the battle in play history, then hides the score panel. The queue reaches this state
    /// once per Show, so each battle is counted once.
    /// </summary>
    IEnumerator HideScorePanel()
    {
        UpdatePlayHistory();

        DrawUtil.Hide(scorePanel);
        GoToNextState();
        yield return null;
    }

    /// <summary>
    /// Counts only league battles that aren't boss-event battles: a win or a loss, plus one battle.
    /// </summary>
    void UpdatePlayHistory()
    {
        if (VersusManager.IsLeagueBattle() && !VersusManager.IsRannyuBattle())
        {
            if (result.winLoseStatus > (int)VersusManager.BattleResultStatus.Lose)
            {
                PlayHistory.AddHistory(PlayHistory.PlayHistoryType.WinCountAll, 1);
            }
            else
            {
                PlayHistory.AddHistory(PlayHistory.PlayHistoryType.LoseCountAll, 1);
            }
            PlayHistory.AddHistory(PlayHistory.PlayHistoryType.BattleCountAll, 1);
        }
    }

    /// <summary>
    /// Entry to the reward phase. The order is required: rewards are read, slots are drawn, the
    /// slots are hidden, and the rest of the queue is appended before the buttons counter is
    /// animated.
    /// </summary>
    IEnumerator ShowGetButtons()
    {
        vsResultPanel.SetActive(true);
        SetupResultSecond();
        UpdateResultSecond();
        HideGuisSecond();
        SetupStateSecond();

        buttons = vsResultPanel.FindChild("GetButtons/Value");
        DrawUtil.AnimCounterInit(buttons, "{0:N0}", 0);
        vsResultPanel.SetLabelFont("GetButtons/Value");
        // The counter target is the base coin amount. AddBonus adds each bonus on top later.
        DrawUtil.AnimCounterAddTarget(buttons, result.buttons);

        FadeInGui(vsResultPanel.FindChild("GetButtons"));
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        yield return new WaitForSeconds(0.3f);
        DrawUtil.AnimCounterContinue(buttons, true);
        yield return new WaitForSeconds(1f);
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Reached after ShowGetButtons finishes or is skipped. It snaps the panel visible and the
    /// counter to its target.
    /// </summary>
    IEnumerator FixGetButtons()
    {
        FixGui(vsResultPanel.FindChild("GetButtons"));
        DrawUtil.AnimCounterEnd(buttons);
        GoToNextState();
        yield return null;
    }

    /// <summary>
    /// The gained-points counter starts at 0, and the total counter starts at prevPoints. Both add
    /// result.points. For example, prevPoints 1200 and points 100 move the total from 1200 to 1300
    /// before bonuses.
    /// </summary>
    IEnumerator ShowGetPoints()
    {
        points = vsResultPanel.FindChild("GetPoints/Value");
        totalPoints = vsResultPanel.FindChild("GetPoints/TotalValue");
        vsResultPanel.SetLabel("GetPoints/Label", POINT_NAME);
        DrawUtil.AnimCounterInit(points, "{0:N0}", 0);
        DrawUtil.AnimCounterInit(totalPoints, "{0:N0}", result.prevPoints);
        vsResultPanel.SetLabelFont("GetPoints/Value");
        vsResultPanel.SetLabelFont("GetPoints/TotalValue");
        DrawUtil.AnimCounterAddTarget(points, result.points);
        DrawUtil.AnimCounterAddTarget(totalPoints, result.points);

        FadeInGui(vsResultPanel.FindChild("GetPoints"));
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        yield return new WaitForSeconds(0.3f);
        DrawUtil.AnimCounterContinue(points, true);
        DrawUtil.AnimCounterContinue(totalPoints, true);
        yield return new WaitForSeconds(1f);
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Snaps both point counters to their targets, whether the animation ended or was skipped.
    /// </summary>
    IEnumerator FixGetPoints()
    {
        FixGui(vsResultPanel.FindChild("GetPoints"));
        DrawUtil.AnimCounterEnd(points);
        DrawUtil.AnimCounterEnd(totalPoints);
        GoToNextState();
        yield return null;
    }

    /// <summary>
    /// Opens the bonus backdrop by growing its vertical scale from 0 over 0.1 seconds, and advances
    /// without waiting.
    /// </summary>
    IEnumerator ShowBonusBase()
    {
        var goGetBonusBase = vsResultPanel.FindChild("GetBonusBase");
        TweenAlpha.Begin(goGetBonusBase, 0, 0);
        TweenAlpha.Begin(goGetBonusBase, 0.1f, 1);
        TweenScale.Begin(goGetBonusBase, 0, new Vector3(1, 0, 1));
        TweenScale.Begin(goGetBonusBase, 0.1f, Vector3.one);

        GoToNextState();
        yield return null;
    }

    /// <summary>
    /// The reverse of ShowBonusBase: the backdrop shrinks and fades over 0.1 seconds before the
    /// queue moves on.
    /// </summary>
    IEnumerator HideBonusBase()
    {
        var goGetBonusBase = vsResultPanel.FindChild("GetBonusBase");
        TweenAlpha.Begin(goGetBonusBase, 0, 1);
        TweenAlpha.Begin(goGetBonusBase, 0.1f, 0);
        TweenScale.Begin(goGetBonusBase, 0, Vector3.one);
        TweenScale.Begin(goGetBonusBase, 0.1f, new Vector3(1, 0, 1));

        yield return new WaitForSeconds(0.1f);
        GoToNextState();
    }

    /// <summary>
    /// Fills the shared bonus title and text with this reward, slides the panel in, and plays the
    /// reward's own sound if it has one.
    /// </summary>
    IEnumerator ShowBonus(NetworkManager.BattleReward reward)
    {
        bonusTitle.SetLabel(reward.name);
        bonusText.SetLabel(reward.description);

        SlideInGui(vsResultPanel.FindChild("GetBonus"));

        yield return new WaitForSeconds(0.1f);
        if (reward.se != null)
        {
            GameManager.PlaySFX(reward.se);
        }
        PlayFixSe();
        yield return new WaitForSeconds(0.2f);
        GoToNextState();
    }

    /// <summary>
    /// Sets the labels again and snaps both panels into place, so skipping ShowBonus early still
    /// shows this reward correctly.
    /// </summary>
    IEnumerator FixShowBonus(NetworkManager.BattleReward reward)
    {
        bonusTitle.SetLabel(reward.name);
        bonusText.SetLabel(reward.description);

        FixGui(vsResultPanel.FindChild("GetBonusBase"));
        FixSlideInGui(vsResultPanel.FindChild("GetBonus"));

        GoToNextState();
        yield return null;
    }

    /// <summary>
    /// Raises the counters by this bonus and animates them. For example, a buttons counter at 2500
    /// with a 1200-coin bonus moves to 3700. bp goes to both point counters. Rewards with zero coin
    /// or bp leave that counter alone.
    /// </summary>
    IEnumerator AddBonus(NetworkManager.BattleReward reward)
    {
        if (reward.coin > 0)
        {
            DrawUtil.AnimCounterAddTarget(buttons, reward.coin);
        }
        if (reward.bp > 0)
        {
            DrawUtil.AnimCounterAddTarget(points, reward.bp);
            DrawUtil.AnimCounterAddTarget(totalPoints, reward.bp);
        }

        yield return new WaitForSeconds(0.3f);
        if (reward.coin > 0)
        {
            DrawUtil.AnimCounterContinue(buttons, true);
        }
        if (reward.bp > 0)
        {
            DrawUtil.AnimCounterContinue(points, true);
            DrawUtil.AnimCounterContinue(totalPoints, true);
        }
        yield return new WaitForSeconds(1f);
        yield return new WaitForSeconds(0.6f);
        SlideOutGui(vsResultPanel.FindChild("GetBonus"));
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Snaps the counters this bonus touched and hides the bonus panel, so the next bonus slides in
    /// from hidden.
    /// </summary>
    IEnumerator FixAddBonus(NetworkManager.BattleReward reward)
    {
        if (reward.coin > 0)
        {
            DrawUtil.AnimCounterEnd(buttons);
        }
        if (reward.bp > 0)
        {
            DrawUtil.AnimCounterEnd(points);
            DrawUtil.AnimCounterEnd(totalPoints);
        }
        DrawUtil.HideWithChildren(vsResultPanel.FindChild("GetBonus"));
        GoToNextState();
        yield return null;
    }

    /// <summary>
    /// Reveals the drawn slots one at a time. For each new equip it opens the item dialog and waits
    /// until the dialog closes.
    /// </summary>
    IEnumerator ShowGetItems()
    {
        FadeInGui(vsResultPanel.FindChild("GetItems"));
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        yield return new WaitForSeconds(0.3f);
        for (int i = 0; i < result.equips.Count() + result.items.Count(); i++)
        {
            FadeInGui(vsResultPanel.FindChild("Item" + i));
            yield return new WaitForSeconds(0.1f);
            PlayFixSe();
            yield return new WaitForSeconds(0.3f);
            // Only the first equips.Count slots hold equips, so isNewEquip is read only for those.
            if (i < result.equips.Count() && result.isNewEquip[i])
            {
                ItemInfoDialogVs.Open(result.equips[i], null, ItemInfoDialogVs.Mode.NewGet, true, null);
                while (MessageDialog.menuDialogActive) { yield return null; }
            }
        }
        GoToNextState();
    }

    /// <summary>
    /// Snaps every drawn slot visible after the reveal ends or is skipped.
    /// </summary>
    IEnumerator FixGetItems()
    {
        for (int i = 0; i < result.equips.Count() + result.items.Count(); i++)
        {
            FixGui(vsResultPanel.FindChild("Item" + i));
        }
        GoToNextState();
        yield return null;
    }

    /// <summary>
    /// Shows the server message. The dialog's close button advances the queue.
    /// </summary>
    IEnumerator ShowResultMessage()
    {
        MessageDialog.OneButtonLong(string.Empty, NetworkManager.GetMessage(), "閉じる", GoToNextState);
        yield return null;
    }

    /// <summary>
    /// Short pause. OnClickSkipButton ignores skips while this state runs.
    /// </summary>
    IEnumerator Wait()
    {
        yield return new WaitForSeconds(0.3f);
        GoToNextState();
    }

    /// <summary>
    /// Accepting asks the companion for friendship. Three of the request's outcome callbacks
    /// advance the queue, and the other restarts this coroutine by name to reopen the dialog.
    /// Declining advances.
    /// </summary>
    IEnumerator ShowFriendDialogForInvitation()
    {
        var companion = GameManager.playerVs.Companion;
        FriendDialog.Open(FriendDialog.Mode.Invitation, companion,
            left: () =>
            {
                // The restart is started outside the queue, so currentState still points at this
                // state and a later GoToNextState moves on normally.
                FriendManager.AskCompanion(companion, GoToNextState, GoToNextState, () => { StartCoroutine("ShowFriendDialogForInvitation"); }, GoToNextState);
            },
            right: GoToNextState);
        yield return null;
    }

    /// <summary>
    /// Checks the boss event again when the state runs, and advances directly if it is no longer
    /// available.
    /// </summary>
    IEnumerator ShowRannyuBossProgressPanel()
    {
        EventManager.EventInfo rannyuEvent = EventManager.GetRannyuBossEventInfo(GameManager.enemyVs.League.id);

        if (rannyuEvent != null)
        {
            VsBossProgressPanel.Show(rannyuEvent, true, GoToNextState);
        }
        else
        {
            GoToNextState();
        }
        yield break;
    }

    /// <summary>
    /// Reveals the next and log buttons and restores input like ShowGoToNextAndShowLogButton, but
    /// without the recording and tips steps. It doesn't advance.
    /// </summary>
    IEnumerator ShowBackToMenuButton()
    {
        DrawUtil.FadeInWithChildren(scorePanel.FindChild("GoToNext"), 0.9f, 0.1f, 0);
        DrawUtil.FadeInWithChildren(scorePanel.FindChild("ShowLog"), 0.9f, 0.1f, 0.04f);
        yield return new WaitForSeconds(0.1f);
        PlayFixSe();
        InputCanceler.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Never completes. As the last queue entry it is never stopped by GoToNextState, and the
    /// screen closes through WillGoFinish.
    /// </summary>
    IEnumerator WaitForBackToMenu()
    {
        while (true)
        {
            yield return null;
        }
    }

    void FadeInGui(GameObject go)
    {
        DrawUtil.FadeInWithChildren(go, 1.1f, 0.1f, 0);
    }

    void FixGui(GameObject go)
    {
        DrawUtil.ShowWithChildren(go);
    }

    /// <summary>
    /// Moves the element to x = 200, fades it in, and tweens it back to x = 0 over 0.1 seconds. y
    /// and z are kept.
    /// </summary>
    void SlideInGui(GameObject go)
    {
        var pos = go.transform.localPosition;
        go.transform.localPosition = new Vector3(200, pos.y, pos.z);
        DrawUtil.FadeInWithChildren(go, 1.1f, 0.1f, 0);
        TweenPosition.Begin(go, 0.1f, new Vector3(0, pos.y, pos.z));
    }

    /// <summary>
    /// Fades the element out while tweening it to x = −50. FixSlideInGui or SlideInGui later resets
    /// x.
    /// </summary>
    void SlideOutGui(GameObject go)
    {
        var pos = go.transform.localPosition;
        DrawUtil.FadeOutWithChildren(go, 1, 0.1f, 0);
        TweenPosition.Begin(go, 0.1f, new Vector3(-50, pos.y, pos.z));
    }

    /// <summary>
    /// Final state for a slid-in element: fully visible at x = 0.
    /// </summary>
    void FixSlideInGui(GameObject go)
    {
        DrawUtil.ShowWithChildren(go);
        go.transform.localPosition = new Vector3(0, go.transform.localPosition.y, go.transform.localPosition.z);
    }

    /// <summary>
    /// Sound played each time a result item appears.
    /// </summary>
    void PlayFixSe()
    {
        GameManager.PlaySFX("se_result_koumoku");
    }

    bool IsFriendCompanion()
    {
        return GameManager.playerVs.Companion != null && GameManager.playerVs.Companion.IsFriend();
    }

    /// <summary>
    /// Empties the queue and points it at index 0. It must run before AddState, as SetupStateFirst
    /// does.
    /// </summary>
    void ResetState()
    {
        ienums.Clear();
        currentState = 0;
    }

    /// <summary>
    /// Starts a queue entry. A named entry starts through MonoBehaviour's string overload, which
    /// finds the method by name and calls it without arguments. An iterator entry is started as it
    /// is.
    /// </summary>
    new void StartCoroutine(KeyValuePair<string, IEnumerator> coroutine)
    {
        if (coroutine.Key != null)
        {
            base.StartCoroutine(coroutine.Key);
        }
        else
        {
            base.StartCoroutine(coroutine.Value);
        }
    }

    /// <summary>
    /// A named entry is stopped by name, which stops every coroutine started under that name. This
    /// includes ShowUpDownText or a restarted dialog coroutine sharing the name.
    /// </summary>
    void StopCoroutine(KeyValuePair<string, IEnumerator> coroutine)
    {
        if (coroutine.Key != null)
        {
            base.StopCoroutine(coroutine.Key);
        }
        else
        {
            base.StopCoroutine(coroutine.Value);
        }
    }

    void AddState(string state)
    {
        ienums.Add(new KeyValuePair<string, IEnumerator>(state, null));
    }

    void AddState(IEnumerator state)
    {
        ienums.Add(new KeyValuePair<string, IEnumerator>(null, state));
    }

    /// <summary>
    /// Runs the entry at currentState. After ResetState and AddState this is the first state
    /// queued.
    /// </summary>
    void StartState()
    {
        StartCoroutine(ienums[currentState]);
    }

    /// <summary>
    /// Stops the running state and starts the next one. At the last index it does nothing, so extra
    /// clicks or callbacks can't run past the end. States appended by SetupStateSecond are picked
    /// up because the bound is read on each call.
    /// </summary>
    void GoToNextState()
    {
        if (currentState >= ienums.Count - 1)
            return;
        StopCoroutine(ienums[currentState]);
        StartCoroutine(ienums[++currentState]);
    }

    /// <summary>
    /// Iterates over a copy, so the queue can't change underneath the loop.
    /// </summary>
    void StopAllState()
    {
        foreach (var state in ienums.ToArray())
        {
            StopCoroutine(state);
        }
    }


    /// <summary>
    /// In duels the button closes the screen. Otherwise it advances, which is how
    /// ShowGoToNextButton and ShowGoToNextAndShowLogButton move on.
    /// </summary>
    public void OnClickGoToNextButton()
    {
        if (bNoReward)
        {
            WillGoFinish();
            return;
        }
        GoToNextState();
    }

    /// <summary>
    /// Skipping normally jumps to the next state, which for Show… states is its Fix… partner. The
    /// Wait state ignores skips, and the final wait closes the screen.
    /// </summary>
    public void OnClickSkipButton()
    {
        switch (ienums[currentState].Key)
        {
            case "Wait":
                break;
            case "WaitForBackToMenu":
                WillGoFinish();
                break;
            default:
                GoToNextState();
                break;
        }
    }

    /// <summary>
    /// Calls the finish callback passed to Show at most once, even if several clicks arrive.
    /// </summary>
    private void WillGoFinish()
    {
        if (isFinished)
            return;

        if (OnFinish != null)
            OnFinish();
        isFinished = true;
    }

    /// <summary>
    /// If the post hasn't finished, it shows the loading icon and lets OnFinishPostResult open the
    /// log later.
    /// </summary>
    public void OnClickShowLogButton()
    {
        if (_debug)
        {
            return;
        }

        if (!bResultPosted)
        {
            LoadingIcon.Show();
            needOpenLogDialog = true;
            return;
        }

        BattleVs.ShowBattleLog();
    }

    /// <summary>
    /// Builds the share text from the enemy name, the best word and a win or defeat phrase. The
    /// local variable result here is that phrase, not the shared ResultInfo.
    /// </summary>
    public void OnClickTweetButton()
    {
        WordInfo word = VersusManager.GetBestWordOfRound();

        string result = "勝利！";
        if (VersusManager.HasPlayerWin() == false)
        {
            result = "敗北。";
        }
        
        string text = SnsPostUtil.GetTweetText(string.Format("{0}に【{1}】で{2}", GameManager.enemyVs.GetName(), GameManager.playerVs.HowDoYouSay(word.yomi), result));
        SnsPostUtil.text = text;
        SnsPostUtil.word = word.yomi;
        SnsPostUtil.PostTweet();
    }

    public void OnClickMovieButton()
    {
        SnsPostUtil.MoviePost();
    }

    /// <summary>
    /// Fills ResultInfo with fixed sample values and four rewards: a base reward and three bonuses.
    /// prevPoints is set 100 below the current total, so IsShowPoint returns true and the points
    /// block is shown.
    /// </summary>
    public void SetDebugReward()
    {
        result.winLoseStatus = debugRankUp ? (int)VersusManager.BattleResultStatus.WinA : (int)VersusManager.BattleResultStatus.Lose;
        result.upDownStatus = debugRankUp ? VersusManager.UpDownStatus.up : VersusManager.UpDownStatus.down;
        result.newGrade = VersusManager.GetGrade(5, 5);
        debugRankUp = !debugRankUp;

        result.playerName = GameManager.playerVs.GetName();
        result.playerAp = 100000;
        result.playerTp = 50000;
        result.enemyName = "デバッグさん";
        result.enemyAp = 200000;
        result.enemyTp = 80000;
        result.equips = _DebugSettings.GetRandomEquips(2);
        result.items = _DebugSettings.GetRandomItems(2);
        result.bestWord = new WordInfo("しょぎょうむじょう", "諸行無常");
        result.prevButtons = (int)(GameManager.player.status.coins - 1000);
        result.prevPoints = (int)(GameManager.playerVs.battlePoint - 100);

        // Element 0 acts as the base reward. Elements 1 to 3 produce the bonus states in
        // SetupStateSecond.
        int rewardCnt = 4;
        result.battleReward = new NetworkManager.BattleReward[rewardCnt];
        for (int i = 0; i < rewardCnt; i++)
        {
            result.battleReward[i] = new NetworkManager.BattleReward();
        }

        result.battleReward[0].name = string.Empty;
        result.battleReward[0].bp = 100;
        result.battleReward[0].coin = 2500;
        result.battleReward[0].items = null;
        result.battleReward[0].eqs = null;
        result.battleReward[0].description = "基礎点";
        result.battleReward[0].se = null;
        result.battleReward[0].words = null;

        result.battleReward[1].name = "[FF3232]大勝利[-]ボーナス！";
        result.battleReward[1].bp = 50;
        result.battleReward[1].coin = 1200;
        result.battleReward[1].items = null;
        result.battleReward[1].eqs = null;
        result.battleReward[1].description = "[F4F0BA]+1200[-] ボタン\n[4FDCFF]+50[-] pts";
        result.battleReward[1].se = "Sys_Men01_011";
        result.battleReward[1].words = null;

        result.battleReward[2].name = "[FF3232]完全勝利[-]ボーナス！";
        result.battleReward[2].bp = 50;
        result.battleReward[2].coin = 1200;
        result.battleReward[2].items = null;
        result.battleReward[2].eqs = null;
        result.battleReward[2].description = "[F4F0BA]+1200[-] ボタン\n[4FDCFF]+50[-] pts";
        result.battleReward[2].se = "Sys_Men01_012";
        result.battleReward[2].words = null;

        result.battleReward[3].name = "[FF3232]助っ人[-]ボーナス！";
        result.battleReward[3].bp = 0;
        result.battleReward[3].coin = 100;
        result.battleReward[3].items = null;
        result.battleReward[3].eqs = null;
        result.battleReward[3].description = "助っ人：[4BDA48]リもコーン[-]（フレンド）\n[F4F0BA]+500[-] ボタン\n";
        result.battleReward[3].se = "Sys_Men01_047";
        result.battleReward[3].words = null;
    }
}
