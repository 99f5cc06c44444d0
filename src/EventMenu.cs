/*
 * Shows the current battle events as a vertical stack of downloaded banner images, at most
 * fifteen, and sends a banner tap to a boss menu, a mission menu or a confirmed event battle.
 * OnEnable sets up the header and footer. It then either blocks the screen until the tutorials
 * end, starts a battle queued in autoStartEventBattle, or runs the UpdateEventList coroutine. That
 * coroutine fills the shared infos list, waits for the banner textures, lays the banners out by
 * their real heights and then turns on Update's periodic refresh of the time labels. The infos
 * list and the eventMenus array share indexes, so banner i shows infos[i].
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;
using System.Linq;

public class EventMenu : MonoBehaviour
{
	/// <summary>
	/// Number of banner objects prepared in Awake. The event list is cut to this many, because each
	/// entry needs its own banner.
	/// </summary>
	const int MaxEventCount = 15;
    /// <summary>
    /// Banner objects are named this base plus their index, e.g. EventBanner3. OnClickEventMenu
    /// strips the base to get the index back.
    /// </summary>
    const string BannerButtonNameBase = "EventBanner";

    /// <summary>
    /// True while UpdateEventList runs; BackButtonClick ignores presses during that time.
    /// </summary>
    bool bLoading;

    GameObject goListPanel;

    GameObject goFooterPanel;
    GameObject goRecoverFullButton;
    GameObject goRecoverHalfButton;

    /// <summary>
    /// Events currently on screen, in banner order. UpdateEventList rebuilds it, and UpdateLeftTime
    /// and OnClickEventMenu index it by banner position.
    /// </summary>
    List<EventManager.EventInfo> infos = new List<EventManager.EventInfo>();
    readonly GameObject[] eventMenus = new GameObject[MaxEventCount];


    GameObject goEventMenuRoot;

    /// <summary>
    /// Event id to start directly the next time this menu is enabled; zero means none. The scenario
    /// callback in OnClickEventMenu sets it before transiting back to this menu.
    /// </summary>
    public static int autoStartEventBattle = 0;

	void Awake()
	{
        goListPanel = gameObject.FindChild("Camera/Anchor/EventPanel");
        goEventMenuRoot = goListPanel.FindChild("Root");

        goFooterPanel = gameObject.FindChild("Camera/Anchor/FooterPanel");
        goRecoverFullButton = goFooterPanel.FindChild("Footer/RecoverFullButton");
        goRecoverHalfButton = goFooterPanel.FindChild("Footer/RecoverHalfButton");

        // Each lookup finds a child still named exactly EventBanner. Appending the index renames
        // that child, so the next iteration finds a different one. The root is expected to hold at
        // least fifteen such children.
        for(int i = 0; i < MaxEventCount; i++)
        {
            eventMenus[i] = goEventMenuRoot.FindChild(BannerButtonNameBase);
            eventMenus[i].name += i;
        }
	}

    /// <summary>
    /// Rebuilds the header, background and back-button delegate. It is also passed to battle starts
    /// as the action to run after the battle, so the menu header comes back.
    /// </summary>
    void SetupMenuHeader()
    {
        MenuHeader.ShowHeader(true, false);
        MenuHeader.SetHeader(
            "017_MenuLabel_Event",
            "",
            true);

        BgManager.SetBg(BgManager.CommonBg.fireVs);
        SetupBackButtonDelegate();
    }

    void SetupBackButtonDelegate()
    {
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
    }

	void OnEnable()
	{
        bLoading = false;

        MenuHeader.ShowPlayerStatus();
        VsMenu.PlayBGM();
		// The list panel stays hidden until UpdateEventList activates it.
		goListPanel.SetActive(false);

        SetupMenuHeader();

        UpdateRecoverItemButton();

        // チュートリアルが完了していないならば
        if (!VsScenario.IsEndAllTutorialScenarios())
        {
            // The list is not loaded in this case, so no banners appear and Update never refreshes
            // the labels.
            MessageDialog.Open(
                "dlgVsMenuClosed",
                null,
                null,
                null,
                false);

            return;
        }

        // autoStartEventBattle が指定されている場合は、対決シーンを開始する。
        if (autoStartEventBattle != 0)
        {
            // The value is cleared before the battle starts, so a later enable of this menu does
            // not start the same battle again.
            int id = autoStartEventBattle;
            autoStartEventBattle = 0;

            System.Action actionAfterBattleEnd = SetupMenuHeader;

            VersusManager.StartEventBattle(EventManager.GetInfoFromCurrentEvents(id), null, actionAfterBattleEnd);

            return;
        }

        StartCoroutine("UpdateEventList");
	}

    /// <summary>
    /// Keeps only battle events that are not tutorials, normal missions or Rannyu events, then
    /// sorts them by sort in ascending order; e.g. sort values 5, 1, 3 come out as 1, 3, 5.
    /// </summary>
    public static List<EventManager.EventInfo> GetCurrentBattleEvents()
    {
        // 対決イベントだけを抜き出す
        List<EventManager.EventInfo> infos = EventManager.GetCurrentEventInfos()
            // Battleイベント以外をはじく
            .Where(e => e.IsBattleEvent())
            // チュートリアルはここでははじかれる
            .Where(e => !e.IsTutorial())
            .Where(e => !e.IsNormalMission())
			.Where(e => !e.IsRannyuEvent())
            .ToList();
        
        infos.Sort((gb, ga) => gb.sort - ga.sort);

        return infos;
    }

    /// <summary>
    /// Adds up to two countdown entries to the battle events: the nearest EncountEnemyHasCoin and
    /// EncountEnemyHasExp events, when present. Each is renamed to info, gets a fixed sort of 90 or
    /// 91 and a countdown banner image. The name info later selects the time-until-start label and
    /// skips the battle confirmation. The combined list is sorted again by sort.
    /// </summary>
    public static List<EventManager.EventInfo> GetCurrentBattleEventsWithKinGinInfo()
    {
        List<EventManager.EventInfo> infos =  GetCurrentBattleEvents();
        
        EventManager.EventInfo infoKinkaku;
        infoKinkaku = EventManager.GetNearestEventInfo(EventManager.EventType.EncountEnemyHasCoin);
        
        if (infoKinkaku != null)
        {
            infoKinkaku.name = "info";
            infoKinkaku.sort = 90;
            infoKinkaku.mainImage = "http://cdn.example/Pages/banner/countdown_kinkaku.png";
            infos.Add(infoKinkaku);
        }
        
        EventManager.EventInfo infoGinkaku;
        infoGinkaku = EventManager.GetNearestEventInfo(EventManager.EventType.EncountEnemyHasExp);
        
        if (infoGinkaku != null)
        {
            infoGinkaku.name = "info";
            infoGinkaku.sort = 91;
            infoGinkaku.mainImage = "http://cdn.example/Pages/banner/countdown_ginkaku.png";
            infos.Add(infoGinkaku);
        }

        infos.Sort((gb, ga) => gb.sort - ga.sort);
        
        return infos;
    }

    /// <summary>
    /// Refreshes the label of each used banner. Entries named info show the time until start
    /// instead of the time left.
    /// </summary>
    void UpdateLeftTime()
    {
        for (int i = 0; i < MaxEventCount; ++i)
        {
            if (i < infos.Count)
            {
                GameObject go = eventMenus[i];
                EventManager.EventInfo info = infos[i];
                if (info.name != "info")
                {
                    go.SetLabel("LeftTime", info.GetLeftTimeText());
                }
                else
                {
                    go.SetLabel("LeftTime", info.GetLeftTimeForStartText());
                }
            }
        }
    }

    /// <summary>
    /// Loads and lays out the banners over several frames. It runs once per enable and ends by
    /// turning on the label refresh in Update.
    /// </summary>
    IEnumerator UpdateEventList()
    {
        bLoading = true;
        goListPanel.SetActive(true);
        LoadingIcon.Show();
        
        // Cutting the list keeps indexes within the fifteen banner objects; e.g. 18 sorted entries
        // become the first 15.
        infos = GetCurrentBattleEventsWithKinGinInfo();
        if (infos.Count > MaxEventCount)
        {
            infos.RemoveRange(MaxEventCount, infos.Count - MaxEventCount);
        }
        
        for (int i = 0; i < MaxEventCount; ++i)
        {
            GameObject go = eventMenus[i];

            go.SetActive(true);
            // Every banner starts hidden and without a boss badge. Banners reappear only through
            // the fade-in after a successful load.
            go.HideWithChildren();
            go.FindChild("BossEvent").SetActive(false);
            if (i < infos.Count)
            {
                EventManager.EventInfo info = infos[i];
                // First placement uses the fixed banner height; it is corrected later from the
                // downloaded texture heights.
                go.transform.localPosition = new Vector3(0, -singleBannerHeight * i, 0);

                // Clearing the texture first lets the wait loop below treat a null mainTexture as
                // a download still in progress.
                go.GetComponent<UITexture>().mainTexture = null;
                go.GetComponent<UITexture>().Download(info.mainImage);
                if (info.name != "info")
                {
                    go.SetLabel("LeftTime", info.GetLeftTimeText());
                }
                else
                {
                    go.SetLabel("LeftTime", info.GetLeftTimeForStartText());
                }
                go.transform.localScale = Vector3.one;
            }
            else
            {
                // Unused banners are collapsed to zero scale rather than deactivated.
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.zero;
            }
        }

        // hasError becomes true when the banners are not all downloaded within 30 seconds of this
        // point.
        bool hasError = false;
        DateTime startTime = DateTime.Now;

        if (infos.Count > 0)
        {
            bool isDownloading;

            // Polls once per frame until every used banner has a texture or the time limit passes.
            // With an empty list the loop is skipped.
            do
            {
                isDownloading = false;
                for(int i = 0; i < infos.Count; ++i)
                {
                    if (eventMenus[i].GetComponent<UITexture>().mainTexture == null)
                    {
                        isDownloading = true;
                    }
                }

                if (startTime.AddSeconds(30) < DateTime.Now)
                {
                    hasError = true;
                }

                yield return null;
            }
            while (isDownloading && !hasError);
        }

        yield return new WaitForSeconds(0.3f);

        // Layout waits for any scene transition to finish.
        while (SceneManager.IsTransitting())
        {
            yield return null;
        }
        
        if (!hasError)
        {
            // Stacks the banners top-down by each texture's real height. Banners of 300 and 250
            // pixels get y values of 0 and -300, and a third would go at -550.
            float posy = 0.0f;
            
            for (int i = 0; i < infos.Count; ++i)
            {
                EventManager.EventInfo info = infos[i];
                GameObject go = eventMenus[i];
                UITexture tex = go.GetComponent<UITexture>();
                
                int lastHeight = tex.height;
                int height = tex.mainTexture.height;
                tex.height = height;
                Vector3 pos = go.transform.localPosition;
                pos.y = posy;
                go.transform.localPosition = pos;
                GameObject goLeftTime = go.FindChild("LeftTime");
                pos = goLeftTime.transform.localPosition;
                // The widget takes the texture height, so the time label moves by the same amount;
                // e.g. a change from 294 to 320 moves it 26 down.
                pos.y -= (height - lastHeight);
                goLeftTime.transform.localPosition = pos;
                GameObject goBoss = go.FindChild("BossEvent");
                if (info.IsBossEvent())
                {
                    goBoss.SetActive(true);
                    // The badge sits at the origin when DispGekihaCountInEventBanner is true, and
                    // at a fixed offset otherwise.
                    goBoss.transform.localPosition = info.DispGekihaCountInEventBanner() ? Vector3.zero : new Vector3(-158.4962f, 66.41748f, 0);
                    
                    int winCount = info.GetBossEventWinCount();
                    goBoss.SetLabel("WinCount", winCount.ToString());
                }
                else
                {
                    goBoss.SetActive(false);
                }
                posy -= height;
            }
            
            for (int i = 0; i < infos.Count; ++i)
            {
                eventMenus[i].FadeInWithChildren(1.0f, 0.3f, 0f, UITweener.Method.EaseIn);
            }

            yield return new WaitForSeconds(0.3f);

            LoadingIcon.Hide();
        }
        else
        {
            LoadingIcon.Hide();
            // Shows a one-button error dialog. The banners stay hidden, but the flags below are
            // still set.
            MessageDialog.OneButton("", "情報が取得できませんでした。", "閉じる", null);
        }

        bLoading = false;
        // From here on, Update refreshes the time labels.
        isEventListEnable = true;
    }

    /// <summary>
    /// Starts a scene transition and blocks input while it runs.
    /// </summary>
    void TransitTo(string name)
    {
        SceneManager.Transit(name, false, null, null, null);
        InputCanceler.SetActiveInTransit();
    }

    /// <summary>
    /// Handles a banner tap. The banner's index comes from its name, so EventBanner4 selects
    /// infos[4].
    /// </summary>
    public void OnClickEventMenu()
    {
        GameManager.PlaySFX("se_sys_kettei02");
        int pos = int.Parse(UIButton.current.name.Replace(BannerButtonNameBase, ""));

        EventManager.EventInfo info = infos[pos];
 
        // Boss events store the event on the gekiha or raid menu class, then move to the matching
        // scene.
        if (info.UseBossMenu())
        {
            // 激破編
            if (info.UseBossGekihaMenu())
            {
                VsBossEvent.eventInfo = info;
            }
            // レイド編
            else if (info.UseBossRaidMenu())
            {
                VsBossRaidEvent.eventInfo = info;
            }
            
            var transitScene = info.UseBossGekihaMenu() ? "VGoToBossEvent" : "VGoToBossRaidEvent";
            
            System.Action actionAfterScenario = () => TransitTo(transitScene);
            // A false result leads to an immediate transition; with true, the transition is left
            // to actionAfterScenario.
            if (!VsScenario.StartScenarioIfNotShowed(info.GetLeague().firstLeagueUpScenarioId, false, null, actionAfterScenario))
            {
                TransitTo(transitScene);
            }
        }
        else if (info.IsEventMission())
        {
            // The event's integer parameter selects the mission card handed to the mission menu.
            var card = MissionManager.GetMissionCard(info.paramsAsInt);
            MissionMenu.SetEventMissionCard(new MissionCard[] { card });
            
            System.Action actionAfterScenario = () => TransitTo("VGoToMissionMenu");
            if (!VsScenario.StartScenarioIfNotShowed(info.GetLeague().firstLeagueUpScenarioId, false, null, actionAfterScenario))
            {
                TransitTo("VGoToMissionMenu");
            }
        }
           else if (info.name != "info")
        {
            var text = string.Format("{0}を開始します。\nよろしいですか？", info.name);
            MessageDialog.TwoButton("", text, "はい", "いいえ",
               () => {
                    VersusManager.StartEventBattle(
                       info,
                       () =>
                       {
                            // 対戦開始シナリオの確認
                            var firstLeagueUpScenarioId = info.GetLeague().firstLeagueUpScenarioId;
                            var repeatScenarioId = info.GetLeague().repeatScenarioId;

                            // Uses the first-league-up scenario when it is set and not yet shown,
                            // and the repeat scenario otherwise; e.g. a first id of 0 and a repeat
                            // id of 12 gives 12.
                            var scenarioId = 0;
                            if(firstLeagueUpScenarioId != 0 &&  ! VsScenario.AlreadyShowed(firstLeagueUpScenarioId))
                                scenarioId = firstLeagueUpScenarioId;
                            else
                                scenarioId = repeatScenarioId;

                            // After the scenario, the event id goes into autoStartEventBattle and
                            // the menu re-enters itself, so OnEnable starts the battle. The
                            // callback returns true when a scenario was started and false when
                            // none applies.
                            if( scenarioId != 0 && VsScenario.IsValidScenarioId(scenarioId)){
                                 System.Action actionAfterScenario = () => {
                                  autoStartEventBattle = info.id;
                                  TransitTo("VGoToEventMenu");
                                };
                                VsScenario.StartScenario(scenarioId, false, false, null, actionAfterScenario);
                                return true;
                            } else {
                                return false;
                            }
                       },
                       SetupMenuHeader
                       );
                },
                null
               );
        }
    }

    /// <summary>
    /// Both recover buttons use OnSuccessRecoverVsCoin as the success callback.
    /// </summary>
    public void OnClickRecoverVsCoinFullButton()
    {
        VersusManager.RecoverVsCoinFull(OnSuccessRecoverVsCoin);
    }

    public void OnClickRecoverVsCoinHalfButton()
    {
        VersusManager.RecoverVsCoinHalf(OnSuccessRecoverVsCoin);
    }

    void OnSuccessRecoverVsCoin()
    {
        // アイテムカウントの更新
        UpdateRecoverItemButton();

        // 残り時間が変更されるので、EventManagerを呼んでおく
        EventManager.UpdateVsCoinRecoverSpeed();
    }

    /// <summary>
    /// Writes the player's item counts into each button's Count label: Const.ItemId.AP_RECOVER for
    /// the full button and id 20004 for the half button.
    /// </summary>
    void UpdateRecoverItemButton()
    {
        goRecoverFullButton.SetLabel("Count",GameManager.player.GetItemCount(Const.ItemId.AP_RECOVER).ToString());
        goRecoverHalfButton.SetLabel("Count",GameManager.player.GetItemCount(20004).ToString());
    }
    
    /// <summary>
    /// Back is ignored while the list is loading.
    /// </summary>
    void BackButtonClick()
    {
        if (bLoading)
        {
            return;
        }

        TransitTo("VGoToTopMenu");
    }

    const float singleBannerHeight = 294.0f;
    /// <summary>
    /// Threshold for the label refresh in Update, compared with the accumulated count.
    /// </summary>
    const float updateInterval = 1.0f;

    float time;
    /// <summary>
    /// Set at the end of UpdateEventList; gates the label refresh in Update.
    /// </summary>
    bool isEventListEnable = false;

    void Update()
    {
        // The font is applied every frame, whatever the list state.
        GameManager.SetFont(this);

        // イベント一覧が表示されているなら
        if (isEventListEnable)
        {
            // カウントを進める
            time += Time.deltaTime * 1000f;

            // The count gains deltaTime times 1000 each frame. A 0.016-second frame adds 16, which
            // passes the threshold of 1 on every such frame.
            if (time >= updateInterval)
            {
                // カウントの表示を更新
                UpdateLeftTime();
                time = 0.0f;
            }
        }
    }
}
