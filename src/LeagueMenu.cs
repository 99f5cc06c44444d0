/*
 * Runs the league menu screen. Awake caches the panel and its GUIInfo lookups, and every other
 * method depends on them, so it must run before OnEnable. Each OnEnable hides the panel and the
 * optional buttons, then rebuilds the header, the grade and score labels, the recovery item
 * counts, and the boss stamp and event banner visibility. It then redraws the point reward panel,
 * either after a fresh network request or straight from values NetworkManager already holds.
 * Button handlers play a click sound and pass the work to manager classes. Update refreshes the
 * week time-left label roughly once a second.
 */
using System;
using System.Linq;
using UnityEngine;

public class LeagueMenu : MonoBehaviour
{
    /// <summary>
    /// Holds child objects of the league panel, each found once by a path relative to the given
    /// root, so later redraws do not repeat FindChild lookups.
    /// </summary>
    private class GUIInfo
    {
        public GameObject root;
        public GameObject rank;
        public GameObject point;
        public GameObject pointReward;
        public GameObject highScoreTp;
        public GameObject highScoreAp;
        public GameObject gradeUpBattleInfo;
        public GameObject weekTimeLeft;
        public GameObject goRecoverFullButton;
        public GameObject goRecoverHalfButton;
        public GameObject goBossStampButton;

        public UIButton eventBannerButton;

        public GUIInfo(GameObject root)
        {
            this.root = root;
            rank = root.FindChild("Rank");
            point = root.FindChild("Point");
            pointReward = root.FindChild("PointReward");
            highScoreTp = root.FindChild("HighScoreTP");
            highScoreAp = root.FindChild("HighScoreAP");
            gradeUpBattleInfo = root.FindChild("GradeUpBattleInfo");
            weekTimeLeft = root.FindChild("WeeklyHeader/TimeLeft");
            goRecoverFullButton = root.FindChild("Footer/RecoverFullButton");
            goRecoverHalfButton = root.FindChild("Footer/RecoverHalfButton");
            goBossStampButton = root.FindChild("BossStampButton");

            // Stored as a UIButton rather than a GameObject because OnEnable reads its UITexture
            // and also toggles its GameObject.
            eventBannerButton = root.GetComponent<UIButton>("EventBannerButton");
        }
    }

    /// <summary>
    /// Forces a network refresh of the reward info on the first OnEnable after this component is
    /// created.
    /// </summary>
    private bool isFirst = true;
    /// <summary>
    /// Starts one minute in the past. OnEnable compares it with the league start date, and
    /// UpdateBpBonusInfo sets it to now, so a league period that starts after the last redraw
    /// triggers a refetch.
    /// </summary>
    private DateTime prevAccessTime = DateTime.Now.AddMinutes(-1);
    private GUIInfo guiInfo = null;
    private GameObject goRoot = null;
    private GameObject goPanel = null;
    private GameObject goEventPanel = null;

    /// <summary>
    /// Target of the current web-page-link event, or empty when there is none.
    /// OnClickEventWebPageButton does nothing while this is null or empty.
    /// </summary>
    private string urlEventWebPageLink = null;

    private void Awake()
    {
        goRoot = gameObject.FindChild("Camera/Anchor/LeagueMenuPanel");
        goPanel = goRoot.FindChild("LeaguePanel");

        guiInfo = new GUIInfo(goPanel);
    }

    private void SetupMenuHeader()
    {
        MenuHeader.ShowPlayerStatus();
        MenuHeader.ShowHeader(true, false);
        MenuHeader.SetHeader("017_MenuLabel_ZenkokuTaisen");
        // Kept separate so OnCloseLeagueRanking can restore the back action without rebuilding the
        // whole header.
        SetupBackButtonDelegate();
    }

    private void SetupBackButtonDelegate()
    {
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
    }

    private void OnEnable()
    {
        BgManager.SetBg(GameManager.playerVs.Grade.league.menuSceneId);
        MenuHeader.ShowPlayerStatus();
        DrawUtil.SetLabelFont(goPanel.GetComponent<UILabel>("GoBattleButton/Label"));

        VsMenu.PlayBGM();

        // Setup turns the panel back on. The boss stamp button and the banner stay hidden unless
        // the event checks below turn them on again.
        goPanel.SetActive(false);
        guiInfo.goBossStampButton.SetActive(false);
        guiInfo.eventBannerButton.gameObject.SetActive(false);

        Setup();
        UpdateGradeAndScoreInfo();
        UpdateRecoverItemButton();

        // Shows the button when at least one current event uses the boss progress dialog.
        guiInfo.goBossStampButton.SetActive(EventManager.GetCurrentEventInfos().Any(e => e.UseBossProgressDialog()));
        var eventWebPageInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.type == EventManager.EventType.WebPageLink);
        if (eventWebPageInfo != null)
        {
            var button = guiInfo.eventBannerButton;
            var uiTexture = button.GetComponent<UITexture>();
            urlEventWebPageLink = eventWebPageInfo.mainTarget;
            // The banner is made visible only in the download's completion callback, so it never
            // shows without its image. The link is stored before the download starts.
            uiTexture.Download(eventWebPageInfo.mainImage, () =>
            {
                guiInfo.eventBannerButton.gameObject.SetActive(true);
            });
        }
        else
        {
            urlEventWebPageLink = string.Empty;
        }

        // During the tutorial only the point label is drawn and the reward panel is left
        // untouched. If this is the first enable, or the league started after the last reward
        // redraw (for example prevAccessTime 10:00 and start 10:05), RankingMatchInfo is requested
        // and redraws through its callback. Otherwise the values already held are redrawn
        // directly.
        if (Tutorial.StartTutorial(Tutorial.TutorialType.vsWorldBattle))
        {
            UpdateBpInfo();
        }
        else if (isFirst || VersusManager.GetStartDate() > prevAccessTime)
        {
            NetworkManager.RankingMatchInfo(UpdateBpBonusInfo);
            // Cleared as soon as the request is sent, not inside the callback.
            isFirst = false;
        }
        else
        {
            UpdateBpBonusInfo();
        }
    }

    private void Setup()
    {
        SetupMenuHeader();
        goPanel.SetActive(true);
    }

    /// <summary>
    /// Builds the next-reward panel from NetworkManager.nextBp and nextBpReward. A negative nextBp
    /// shows the all-collected state with the clear icon. Otherwise an equip takes priority as the
    /// headline and everything else is counted as "others". For example, 2 equips and 3 items show
    /// the lowest-id equip, with otherItemCount = 1 + 3 = 4.
    /// </summary>
    private void UpdateBpBonusInfo()
    {
        var currentBp = GameManager.playerVs.battlePoint.value;
        var nextRewardBp = NetworkManager.nextBp;
        var rewards = NetworkManager.nextBpReward;
        var bpDiff = nextRewardBp - currentBp;

        var goIcon = guiInfo.pointReward.FindChild("Icon");
        var goClear = guiInfo.pointReward.FindChild("ClearIcon");

        string pointRewardTitle = string.Empty;
        string pointRewardMessage = string.Empty;
        int otherItemCount = 0;

        if (nextRewardBp >= 0)
        {
            var items = rewards.GetItems();
            var equips = rewards.GetEquips();

            goClear.SetActive(false);

            if (equips != null)
            {
                // Sorts ascending by id, so equips[0] is the equip with the lowest id.
                equips.Sort((e1, e2) => e1.id - e2.id);

                var equip = equips[0];

                // The text in square brackets is NGUI color markup closed by [-]. N0 adds group
                // separators, so 12345 becomes "12,345 pts".
                pointRewardTitle = string.Format("[dd4827]{0:N0} pts[-] 到達で", nextRewardBp);
                pointRewardMessage = equip.GetName();

                DrawItemIconVs.Draw(goIcon, new DrawItemIconVs.DrawInfo()
                {
                    equip = equip,
                    mode = DrawItemIconVs.Mode.iconAndFrame,
                });
                // The equip path shows the ItemIconVs child and hides the plain Icon child. The
                // item path does the reverse, so only one icon is visible.
                goIcon.FindChild("ItemIconVs").SetActive(true);

                var icon = goIcon.FindChild("Icon");
                if (icon != null) icon.SetActive(false);

                otherItemCount = equips.Count - 1;
            }

            if (items != null)
            {
                // An empty title means no equip was drawn, so an item becomes the headline.
                // Otherwise every item counts toward the others total.
                if (pointRewardTitle == string.Empty)
                {
                    var itemId = string.Empty;
                    var itemCount = 0;

                    if (items.ContainsKey("20002"))
                    {
                        itemId = "20002";
                        itemCount = items["20002"];
                    }
                    else
                    {
                        var orderedItems = items.ToList();
                        // Sorts by descending numeric key, so element 0 is the highest id. For
                        // example, keys "10", "30", "20" give "30".
                        orderedItems.Sort((i1, i2) => Int32.Parse(i2.Key) - Int32.Parse(i1.Key));

                        itemId = orderedItems.ElementAt(0).Key;
                        itemCount = orderedItems.ElementAt(0).Value;
                    }

                    // This id shows the count followed by fixed text. Other items show their
                    // ItemManager name, adding "× count" only when the count is above 1 (count 3
                    // gives "Name × 3").
                    if (itemId == "20001")
                    {
                        pointRewardMessage = string.Format("{0}ボタン", itemCount);
                    }
                    else
                    {
                        pointRewardMessage = itemCount > 1 ? string.Format("{0} × {1}", ItemManager.GetItemInfo(Int32.Parse(itemId)).name, itemCount) : ItemManager.GetItemInfo(Int32.Parse(itemId)).name;
                    }

                    pointRewardTitle = string.Format("[dd4827]{0:N0} pts[-] 到達で", nextRewardBp);

                    DrawUtil.UpdateIcon(goIcon, Int32.Parse(itemId), 1, DrawUtil.ItemIconShowType.itemInfo);
                    goIcon.FindChild("Icon").SetActive(true);

                    var icon = goIcon.FindChild("ItemIconVs");
                    if (icon != null) icon.SetActive(false);

                    // One item is the headline, so the rest are added to any equips already
                    // counted.
                    otherItemCount += items.Count - 1;
                }
                else
                {
                    otherItemCount += items.Count;
                }
            }
        }

        if (nextRewardBp < 0)
        {
            pointRewardTitle = "今週のポイント報酬は";
            pointRewardMessage = "すべて獲得済みです。";

            var icon = goIcon.FindChild("Icon");
            if (icon != null) icon.SetActive(false);

            icon = goIcon.FindChild("ItemIconVs");
            if (icon != null) icon.SetActive(false);

            goClear.SetActive(true);
        }
        else
        {
            // The headline is wrapped in a color tag, and the others total is appended only when
            // it is above zero.
            pointRewardMessage = otherItemCount > 0 ? string.Format("[4d9a08]{0}[-] ほか{1}点 獲得！", pointRewardMessage, otherItemCount) : string.Format("[4d9a08]{0}[-] 獲得！", pointRewardMessage);
        }

        guiInfo.pointReward.SetLabel("TitleLabel", pointRewardTitle);
        guiInfo.pointReward.SetLabel("TextLabel", pointRewardMessage, maxLineCount:30);

        // Records when the reward panel was last redrawn, for the next OnEnable comparison, then
        // refreshes the point label.
        prevAccessTime = DateTime.Now;
        UpdateBpInfo();
    }

    /// <summary>
    /// Draws the grade, the weekly and best TP/AP, and the grade-up marker. A Ratio in [0.8, 1.0)
    /// shows the first sprite, 1.0 or more shows the second, and below 0.8 hides the marker. For
    /// example, 0.85 shows BattleUp1.
    /// </summary>
    private void UpdateGradeAndScoreInfo()
    {
        guiInfo.rank.SetLabel("RankLabel", DrawUtil.GetCurrentClassGradeText(), true, 20);
        DrawUtil.DrawClassGradeIcon(guiInfo.rank.FindChild("ClassGradeIcon/Icon"), -1, -1);
        // The grade icon frame is hidden once tutorial scenario 1 has ended.
        guiInfo.rank.FindChild("ClassGradeIcon/Frame").SetActive(!VsScenario.IsEndTutorialScenario1());

        guiInfo.highScoreTp.SetLabel("WeeklyPT", string.Format("{0:N0} TP", GameManager.playerVs.WeeklyTP));
        guiInfo.highScoreAp.SetLabel("WeeklyPT", string.Format("{0:N0} AP", GameManager.playerVs.WeeklyAP));
        guiInfo.highScoreTp.SetLabel("TotalPT", string.Format("{0:N0} TP", GameManager.playerVs.BestTP));
        guiInfo.highScoreAp.SetLabel("TotalPT", string.Format("{0:N0} AP", GameManager.playerVs.BestAP));
        if (0.8f <= GameManager.playerVs.Ratio && GameManager.playerVs.Ratio < 1.0f)
        {
            guiInfo.gradeUpBattleInfo.SetActive(true);
            guiInfo.gradeUpBattleInfo.SetSprite("Icon", "157_RankingM_BattleUp1");
        }
        else if (1.0f <= GameManager.playerVs.Ratio)
        {
            guiInfo.gradeUpBattleInfo.SetActive(true);
            guiInfo.gradeUpBattleInfo.SetSprite("Icon", "157_RankingM_BattleUp2");
        }
        else
        {
            guiInfo.gradeUpBattleInfo.SetActive(false);
        }

        UpdateWeekLeftTime();
    }

    private void UpdateBpInfo()
    {
        guiInfo.point.SetLabel("PointLabel", string.Format("{0:N0} pts", GameManager.playerVs.battlePoint.value));
    }

    /// <summary>
    /// Sets the remaining-time text, then moves TimeLeftLabel left by the value label's width so it
    /// sits just before the value. For example, a width of 120 puts it at x = -120 and keeps its y
    /// and z.
    /// </summary>
    private void UpdateWeekLeftTime()
    {
        guiInfo.weekTimeLeft.SetLabel("TimeLeftValue", VersusManager.GetRemainLeagueTime());
        var timeLeftValueWidth = guiInfo.weekTimeLeft.FindChild("TimeLeftValue").GetComponent<UILabel>().width;
        var timeLeftLabelLocalPos = guiInfo.weekTimeLeft.FindChild("TimeLeftLabel").transform.localPosition;
        guiInfo.weekTimeLeft.FindChild("TimeLeftLabel").transform.localPosition = new Vector3(-timeLeftValueWidth, timeLeftLabelLocalPos.y, timeLeftLabelLocalPos.z);
    }

    /// <summary>
    /// Counts come from the player's inventory and are redrawn on enable and after each successful
    /// recovery.
    /// </summary>
    void UpdateRecoverItemButton()
    {
        guiInfo.goRecoverFullButton.SetLabel("Count", GameManager.player.GetItemCount(Const.ItemId.AP_RECOVER).ToString());
        guiInfo.goRecoverHalfButton.SetLabel("Count", GameManager.player.GetItemCount(20004).ToString());
    }

    /// <summary>
    /// Until tutorial scenario 2 ends, starts the tutorial event battle returned by EventManager.
    /// If there is none (id 0), it shows a dialog whose close action returns to the top menu. After
    /// the tutorial, it starts a ranking battle.
    /// </summary>
    public void OnClickGoBattleButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");

        if (!VsScenario.IsEndTutorialScenario2())
        {
            var eventBattleChapter = EventManager.GetCurrentTutorialEventId(2);

            if (eventBattleChapter != 0)
            {
                var eventInfo = EventManager.GetInfoFromCurrentEvents(eventBattleChapter);
                // Passed as the resume callback so the header and back button are rebuilt when
                // control comes back.
                var onCallBackResumeCanvas = new Action(SetupMenuHeader);

                VersusManager.StartEventBattle(eventInfo, null, onCallBackResumeCanvas);
            }
            else
            {
                MessageDialog.Open("dlgEventDisable", () =>
             {
                 SceneManager.Transit("VGoToTopMenu");
                 InputCanceler.SetActiveInTransit();
             });
            }

        }
        else
        {
            VersusManager.SelectBattleMode(VersusManager.BattleMode.Ranking);
            // The middle callback rebuilds the header, matching the resume handling in the
            // tutorial branch.
            VersusManager.ReadyToBattle(null, () => { SetupMenuHeader(); }, VersusManager.GoBattle);
        }
    }

    public void OnClickClassGradeInfoButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");
        ServerMessageUtil.ShowClassGradeInfo(GameManager.playerVs.Grade.classId);
    }

    public void OnClickEventWebPageButton()
    {
        // Returns without playing a sound when there is no event link.
        if (string.IsNullOrEmpty(urlEventWebPageLink)) return;

        GameManager.PlaySFX("se_sys_kettei02");
        ServerMessageUtil.ShowWebViewPanel(urlEventWebPageLink);
    }

    public void OnClickLeaguePointTotalRankingButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");
        ServerMessageUtil.ShowLpRanking();
    }

    public void OnClickTpRankingButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");
        ServerMessageUtil.ShowTpRanking();
    }

    public void OnClickApRankingButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");
        ServerMessageUtil.ShowApRanking();
    }

    public void OnClickLeaguePointRewardButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");
        ServerMessageUtil.ShowLpRewardInfo();
    }

    public void OnClickRecoverVsCoinFullButton()
    {
        // Item counts are redrawn only through the success callback.
        VersusManager.RecoverVsCoinFull(OnSuccessRecoverVsCoin);
    }

    public void OnClickRecoverVsCoinHalfButton()
    {
        VersusManager.RecoverVsCoinHalf(OnSuccessRecoverVsCoin);
    }

    /// <summary>
    /// Redraws the remaining item counts, then has EventManager recompute the coin recovery speed.
    /// </summary>
    private void OnSuccessRecoverVsCoin()
    {
        UpdateRecoverItemButton();
        EventManager.UpdateVsCoinRecoverSpeed();
    }

    public void OnClickLeagueRankingButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");

        // The ranking list and the boss stamp panel are both blocked until all tutorial scenarios
        // have ended.
        if (!VsScenario.IsEndAllTutorialScenarios())
        {
            MessageDialog.Open("dlgVsMenuClosed");
            return;
        }

        VsFriendSelectList.Show(VsFriendSelectList.Mode.LeagueRanking, OnCloseLeagueRanking, OnClickLeagueRankingListItem);
    }

    public void OnClickLeagueRankingListItem(VsFriendListItemInfo select)
    {
        // An empty action is passed as the dialog's center callback.
        Action cancel = () => { };

        FriendDialog.Open(FriendDialog.Mode.Info, select.playerVs, center: cancel);
    }

    /// <summary>
    /// Hides the list and points the back button at BackButtonClick again.
    /// </summary>
    private void OnCloseLeagueRanking()
    {
        VsFriendSelectList.Hide();
        SetupBackButtonDelegate();
    }

    public void OnClickBossStampButton()
    {
        GameManager.PlaySFX("se_sys_kettei02");

        if (!VsScenario.IsEndAllTutorialScenarios())
        {
            MessageDialog.Open("dlgVsMenuClosed");
            return;
        }

        // Only the first returned event is shown. An empty array does nothing.
        var events = EventManager.GetCurrentRannyuBossEventInfos();

        if (events.Length > 0)
        {
            var eventInfo = events[0];
            VsBossProgressPanel.Show(eventInfo);
        }
    }

    private void BackButtonClick()
    {
        SceneManager.Transit("VGoToTopMenu");
        InputCanceler.SetActiveInTransit();
    }

    /// <summary>
    /// Sets the font every frame. The time-left label is redrawn once the accumulated delta passes
    /// one second, then the accumulator resets to zero and any time beyond one second is dropped.
    /// </summary>
    private void Update()
    {
        GameManager.SetFont(this);

        timeSinceRefresh += Time.deltaTime;

        if (timeSinceRefresh > 1.0f)
        {
            UpdateWeekLeftTime();
            timeSinceRefresh = 0.0f;
        }
    }

    int debugCount = 0;
    /// <summary>
    /// Seconds since the last time-left refresh, read and reset only by Update.
    /// </summary>
    float timeSinceRefresh = 0f;
}
