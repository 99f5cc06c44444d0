/*
 * Drives the mission card screen. Static setters choose which cards to show and which cleared
 * mission to celebrate. Awake clones one card panel for each card MissionManager reports. OnEnable
 * then activates as many clones as there are current cards, fills them and centres the scroll on
 * the first card not yet complete. If a cleared mission was registered, it also plays that
 * mission's clear or boss animation. The card lists and the pending mission are static, so
 * SetNormalMissionCards or SetEventMissionCard and SetSucceededMission must run before the menu is
 * enabled for their effect to show. Each UICardPanel wraps nine UIMissionPanel cells that share
 * one background texture cut into a 3x3 grid.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SocialPlatforms;


public class MissionMenu : MonoBehaviour
{
    //----------------------------------------------------------------------

    // カード移動アニメーション時間
    const float durationSlideAnim = 0.33333334f;

    // スタンプアニメーション時間
    const float durationStampAnim = 0.33333334f;

    // スタンプが着地してから変化するまで時間
    const float durationStampOn = 0.16666667f;

    //----------------------------------------------------------------------
    public static void SetSucceededMission(Mission mission, bool force = false)
    {
        // 初回時のみ成功ミッション登録
        if (force || mission.IsFirstClear)
        {
            // Registers the mission only on its first clear unless force is set; a later call
            // replaces an earlier pending mission.
            succeededMissionInBattle = mission;
            // This flag stays true until StartClearMission or StartClearBoss resets it at the end
            // of its animation.
            succeededMissionInBattle.clearedInBattle = true;
        }
    }

    //----------------------------------------------------------------------
    private GameObject goRoot;
    private GameObject goFooter;
    private GameObject goCardList;
    private GameObject goRecoverFullButton;
    private GameObject goRecoverHalfButton;
    private UICenterOnChild uicoc;

    /// <summary>
    /// Mission waiting for its clear animation; static, so a value set while the menu is inactive
    /// is still there at the next OnEnable.
    /// </summary>
    static Mission succeededMissionInBattle = null;
    /// <summary>
    /// Cards to display, in order; index i belongs to cardPanels[i], which is also
    /// allCardPanels[i].
    /// </summary>
    static readonly List<MissionCard> currentCards = new List<MissionCard>();
    /// <summary>
    /// One panel for each card MissionManager knows, built in Awake and reused for both normal and
    /// event cards.
    /// </summary>
    static readonly List<UICardPanel> allCardPanels = new List<UICardPanel>();
    /// <summary>
    /// The first currentCards.Count entries of allCardPanels, rebuilt on each OnEnable; arrows,
    /// scrolling and index lookups use this list.
    /// </summary>
    static readonly List<UICardPanel> cardPanels = new List<UICardPanel>();

    // 通常ミッションのカードをセット
    public static void SetNormalMissionCards()
    {
        currentCards.Clear();
        // Card ids are 1-based, so paramsAsInt 3 loads cards 1, 2 and 3.
        var cardCount = EventManager.GetNormalMissionEventInfo().paramsAsInt;
        for (var i = 1; i <= cardCount; i++)
        {
            currentCards.Add(MissionManager.GetMissionCard(i));
        }
    }

    // イベントミッションのカードをセット
    public static void SetEventMissionCard(MissionCard[] eventMissionCards)
    {
        currentCards.Clear();
        currentCards.AddRange(eventMissionCards);
    }

    void Awake()
    {
        goRoot = gameObject.FindChild("Camera/Anchor");
        goFooter = goRoot.FindChild("Footer");
        goCardList = goRoot.FindChild("CardList");
        goRecoverFullButton = goFooter.FindChild("RecoverFullButton");
        goRecoverHalfButton = goFooter.FindChild("RecoverHalfButton");

        // The template panel is only cloned and is hidden once the clones exist.
        var goBasePanel = goCardList.FindChild("Root/MissionCardBase");
        var count = MissionManager.GetAllCardCount();
        // Reserves room before the loop adds panels. If Awake runs again, the panels from the
        // earlier run are dropped from the static list first.
        allCardPanels.Clear();
        allCardPanels.Capacity = count;
        for (var i = 0; i < count; i++)
        {
            var instCardPanel = Instantiate(goBasePanel) as GameObject;
            instCardPanel.transform.parent = goBasePanel.transform.parent;
            // Clones sit 640 units apart along x, so the third clone (i = 2) is 1280 to the right
            // of the template; GetScrollCursorIndex relies on these positions.
            instCardPanel.transform.localPosition = goBasePanel.transform.localPosition + new Vector3(640 * i, 0, 0);
            instCardPanel.transform.localScale = goBasePanel.transform.localScale;

            allCardPanels.Add(new UICardPanel(instCardPanel));
        }
        goBasePanel.SetActive(false);

        // SetScroll uses this component to centre the list on a chosen panel.
        uicoc = goCardList.FindChild("Root").GetComponent<UICenterOnChild>();
    }

    static bool IsNormalMission
    {
        get
        {
            // An empty list counts as normal; otherwise only the first card's event info is
            // checked.
            return currentCards.Count == 0 || currentCards.First().eventInfo.IsNormalMission();
        }
    }

    void OnEnable()
    {
        SetupMenuHeader();

        VsMenu.PlayBGM();

        MissionManager.CheckResetMatch();


        // リカバリーアイテム
        UpdateRecoverItemButton();

        // Cards up to and including this index are playable; later cards are shown locked.
        var nowCardIndex = GetNowCardIndex();

        // 必要なカードだけセットアップ
        cardPanels.Clear();
        var acpLength = allCardPanels.Count;
        var csLength = currentCards.Count;
        // Panels beyond the card count are hidden; e.g. 5 panels and 3 cards activates panels 0 to
        // 2 and hides 3 and 4.
        for (var i = 0; i < acpLength; i++)
        {
            var card = allCardPanels[i];
            if (i < csLength)
            {
                cardPanels.Add(card);
                card.SetActive(true);
            }
            else
            {
                card.SetActive(false);
            }
        }

        for (var i = 0; i < cardPanels.Count; i++)
        {
            var card = cardPanels[i];
            // init is true here, so reward icons are rebuilt from the current missions instead of
            // reused.
            card.Setup(i, currentCards[i], i <= nowCardIndex, true);
            card.ResetBg();

            // Only the current card loads its background now; the others are loaded by
            // LoadCardBgsAfterTransit.
            if (i == nowCardIndex)
            {
                // カード選択時は背景ロード
                allCardPanels[i].LoadBg();
            }
        }

        // 少し間を空けて中央に寄せる
        Util.DelayAction(0.1f, () => 
        {
            // fast raises the spring strength so the list jumps to the card instead of sliding.
            SetScroll(nowCardIndex, true);
        });

        // Tutorial
        if (Tutorial.StartTutorial(Tutorial.TutorialType.vsMission)) return;

        // Debugボタン隠す
        goFooter.FindChild("For Debug").SetActive(false);

        // 後続カード
        // レイアウト確認のため一拍おく
        StartCoroutine(LoadCardBgsAfterTransit());

        // 成功体験演出
        if (succeededMissionInBattle != null)
        {
            // The pending mission is cleared before its animation so a later OnEnable does not
            // replay it; a tutorial start returns earlier and leaves it pending.
            var mission = succeededMissionInBattle;
            succeededMissionInBattle = null;

            if (!mission.IsBoss)
            {
                StartCoroutine(StartClearMission(mission));
            }
            else
            {
                StartCoroutine(StartClearBoss(mission));
            }
        }
    }

    // カード背景ロードタイミング調整
    IEnumerator LoadCardBgsAfterTransit()
    {
        while (SceneManager.IsTransitBeforeWaitLoading()) yield return null;

        // First loads from the centred card back to the first, then walks every card from the
        // start; LoadBg on a panel that already has its texture only recolours it.
        var cardCount = cardPanels.Count;
        var index = GetScrollCursorIndex();

        // ロードしてるカード以前はその場でロード
        for (var i = index; 0 <= i; i--)
        {
            cardPanels[i].LoadBg();
        }

        // 以降はなるべくスクロールに影響無いようにロード
        for (var i = 0; i < cardCount; i++)
        {
            cardPanels[i].LoadBg();
        }
    }

    void OnDisable()
    {
        // Unloads each visible panel's background so the next OnEnable starts without textures.
        var length = cardPanels.Count;
        for (var i = 0; i < length; i++)
        {
            cardPanels[i].ResetBg();
        }
    }

    // 現在挑戦すべきカードIndex
    int GetNowCardIndex()
    {
        // With cards 0 and 1 complete and card 2 not, this gives 2; when all are complete it gives
        // the last index.
        var card = currentCards.FirstOrDefault(card2 => !card2.IsComplete) ?? currentCards.Last();
        return currentCards.IndexOf(card);
    }

    void UpdateAllCards()
    {
        // Runs Setup without init, so existing reward icons are kept; after a clear animation this
        // unlocks the next card.
        var length = cardPanels.Count;
        var cardIndex = GetNowCardIndex();
        for (var i = 0; i < length; i++)
        {
            cardPanels[i].Setup(i, currentCards[i], i <= cardIndex, false);
            cardPanels[i].UpdateBg();
        }
    }

    void SetupMenuHeader()
    {
        MenuHeader.ShowPlayerStatus(); // 必要
        MenuHeader.ShowHeader(true, false);
        MenuHeader.SetHeader(IsNormalMission ? "017_MenuLabel_Mission" : "017_MenuLabel_EventMission", string.Empty, true);
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
        BgManager.SetBgImage("163_CardPanel_BG_01", false, false);
    }

    void BackButtonClick()
    {
        // Cancels the mission before starting the transit, and input is blocked while the transit
        // runs.
        VersusManager.CancelMission();
        SceneManager.Transit("VGoToTopMenu");
        InputCanceler.SetActiveInTransit();
    }

    int GetScrollCursorIndex()
    {
        // The list content moves opposite to the view, so the negated x of CardList is the view
        // centre in panel coordinates. With the template at x 0 and CardList at -1300, panel 2 at
        // 1280 is nearest (distance 20).
        var x = -goCardList.transform.localPosition.x;
        var minIndex = 0;
        // Any panel within 10000 units beats this start value; if none is that close, index 0 is
        // returned.
        var minDistance = 10000f;
        var length = cardPanels.Count;
        for (var i = 0; i < length; i++)
        {
            var card = cardPanels[i];
            var distance = Mathf.Abs(card.goCardPanel.transform.localPosition.x - x);
            if (distance < minDistance)
            {
                minDistance = distance;
                minIndex = i;
            }
        }

        return minIndex;
    }

    bool SetScroll(int cardIndex, bool fast = false)
    {
        // Out-of-range indexes are clamped, so -1 goes to the first card and Count to the last,
        // and the method still returns true.
        if (cardIndex < 0 || cardIndex >= cardPanels.Count)
        {
            cardIndex = Mathf.Clamp(cardIndex, 0, cardPanels.Count - 1);
        }
        var cardPanel = cardPanels[cardIndex];
        if (cardPanel != null)
        {
            var old_strength = uicoc.springStrength;

            if (fast)
            {
                // The previous spring strength is restored right after CenterOn.
                uicoc.springStrength = 100000f;
            }

            uicoc.CenterOn(cardPanel.goCardPanel.transform);
            uicoc.springStrength = old_strength;

            return true;
        }

        return false;
    }

    public void OnClickCardLeftButton()
    {
        // Moves one card left of the panel nearest the view and then blocks input for 0.2 seconds.
        var index = GetScrollCursorIndex();

        if (SetScroll(index - 1))
        {
            InputCanceler.SetActive(0.2f);
        }
    }

    public void OnClickCardRightButton()
    {
        // Moves one card right of the panel nearest the view, with the same 0.2 second input
        // block.
        var index = GetScrollCursorIndex();

        if (SetScroll(index + 1))
        {
            InputCanceler.SetActive(0.2f);
        }
    }

    static void AdjustAfterSetClearedInCard(int index)
    {
        // Passes true to every card before index and false to every card after it, and leaves the
        // card at index alone. With index 2 of 4 cards, cards 0 and 1 get true and card 3 gets
        // false.
        var length = cardPanels.Count;

        // 自分以外を埋める
        for (var i = 0; i < length; i++)
        {
            var card = cardPanels[i].card;
            if (i == index)
            {
                continue;
            }

            card.SetAllPanelCleared(i < index);
        }
    }

    ///////////////////////////////////////////////////////////

    public void Debug__OnClickResetButton()
    {
    }

    public void Debug__OnClickCompleteButton()
    {
    }

    public void Debug__OnClickAllPanelOffButton()
    {
    }

    public void Debug__OnClickAllPanelOnButton()
    {
    }

    public void Debug__OnClickBossButton()
    {
    }

    public void Debug__OnClick8PanelsOnButton()
    {
    }

    public void Debug__OnClickSyncButton()
    {
    }

    ///////////////////////////////////////////////////////////
    // リカバリーアイテム

    public void OnClickRecoverVsCoinFullButton()
    {
        // Both recovery buttons pass OnSuccessRecoverVsCoin as the completion callback.
        VersusManager.RecoverVsCoinFull(OnSuccessRecoverVsCoin);
    }

    public void OnClickRecoverVsCoinHalfButton()
    {
        VersusManager.RecoverVsCoinHalf(OnSuccessRecoverVsCoin);
    }

    void OnSuccessRecoverVsCoin()
    {
        UpdateRecoverItemButton();
        EventManager.UpdateVsCoinRecoverSpeed();
    }

    void UpdateRecoverItemButton()
    {
        // Each button's Count label shows how many of its item the player holds.
        goRecoverFullButton.SetLabel("Count", GameManager.player.GetItemCount(Const.ItemId.AP_RECOVER).ToString());
        goRecoverHalfButton.SetLabel("Count", GameManager.player.GetItemCount(20004).ToString());
    }

    //----------------------------------------------------------------------
    [Serializable]
    public class UIMissionPanel
    {
        public GameObject go;
        public GameObject goItem;
        /// <summary>
        /// Background slice shown on the cleared side; UICardPanel.LoadBg sets its texture and
        /// uvRect.
        /// </summary>
        public UITexture texPiece;

        private Mission mission;
        public bool enable;
        /// <summary>
        /// Records whether goItem is an equip icon or an item icon, which decides how brightness is
        /// applied.
        /// </summary>
        private bool itemVs;

        public UIMissionPanel(GameObject go)
        {
            this.go = go;
            texPiece = go.GetComponent<UITexture>("PanelBack/TexPiece");
        }

        public void Setup(Mission _mission, bool enable, bool init = false)
        {
            // The mission is kept for OnClick, which reruns _Setup and opens the battle dialog.
            mission = _mission;

            _Setup(enable, init);
        }

        // enable = カードは解放された
        void _Setup(bool enable, bool init = false)
        {
            this.enable = enable;

            var cleared = mission.cleared;
            EventDelegate.Add(go.GetComponent<UIButton>().onClick, OnClick);
            // The front shows while the mission is uncleared, and the back with its background
            // slice shows once it is cleared.
            go.FindChild("PanelFront").SetActive(!cleared);
            go.FindChild("PanelBack").SetActive(cleared);
            go.SetSprite("PanelFront", mission.card.panelName);

            // 未クリア時表示
            if (!cleared)
            {
                // 報酬アイテム
                var goItem = go.FindChild("Item");

                // With init, the old icon is destroyed and rebuilt from the current reward;
                // without init, an existing icon is reused.
                if (init && this.goItem != null)
                {
                    this.goItem.transform.parent = null;
                    UnityEngine.Object.Destroy(this.goItem);
                    this.goItem = null;
                }

                if (this.goItem == null)
                {
                    // カスタム仕様　装備かアイテム
                    var reward = mission.reward.reward;
                    // An equip reward needs both dictionaries, and only the first entry of each is
                    // read.
                    if (reward.equips != null && reward.exp != null)
                    {
                        // 装備1つ
                        // リストは１つしか無いはずだが
                        var equipId = reward.equips.Keys.First();
                        var exp = reward.exp.Values.First();
                        // int.Parse throws if the id key is not numeric.
                        var equipVs = new PlayerVs.Equip(0, int.Parse(equipId), exp);

                        this.goItem = DrawItemIconVs.Draw(goItem, new DrawItemIconVs.DrawInfo() { equip = equipVs });
                        itemVs = true;
                    }
                    else if (reward.items != null)
                    {
                        // アイテム1つ
                        var itemId = reward.items.Keys.First();
                        var quantity = reward.items.Values.First();

                        this.goItem = DrawUtil.CreateIcon(goItem, DrawUtil.ItemIconShowType.itemList, int.Parse(itemId), quantity);

                        // 枠に隠れるので
                        foreach (var c in this.goItem.GetComponentsInChildren<UIWidget>())
                        {
                            // Raising each widget's depth by 5 draws the icon above the cell
                            // frame.
                            c.depth += 5;
                        }

                        itemVs = false;
                    }
                }

                this.goItem.SetActive(true);

                // Locked cards show their reward at half brightness.
                var brightness = enable ? 1f : 0.5f;
                if (itemVs)
                {
                    this.goItem.GetComponent<DrawItemIconVs>().SetBrightness(brightness);
                }
                else
                {
                    DrawUtil.SetIconBrightness(goItem, brightness);
                }
            }
            else
            {
                // 非表示
                if (goItem != null)
                {
                    // goItem here is the field, so a cleared cell hides any icon built earlier.
                    goItem.SetActive(false);
                }
            }
        }

        // クリック時
        void OnClick()
        {
            // A click on a locked cell only plays an error sound.
            if (!enable)
            {
                GameManager.PlaySFX("se_sys_error");
                return;
            }

            _Setup(enable, false);

            GoBattle(mission);
        }

        public static void GoBattle(Mission mission)
        {
            // The battle starts only from the dialog's callback.
            MissionDialog.Show(mission, () =>
            {
                VersusManager.StartMissionBattle(mission);
            });
        }
    }

    //----------------------------------------------------------------------
    [Serializable]
    public class UICardPanel
    {
        public GameObject goCardPanel { get; private set; }
        public GameObject goRoot { get; private set; }
        public GameObject goTitle;
        public GameObject goNoBoss;
        public GameObject goBoss;
        public GameObject goPanels;


        /// <summary>
        /// Nine cells in reading order, MissionPanel-01 to MissionPanel-09.
        /// </summary>
        public readonly UIMissionPanel[] panels = new UIMissionPanel[9];
        public MissionCard card { get; private set; }

        /// <summary>
        /// Loaded background resource; non-null means the slices already show it, and ResetBg
        /// releases it.
        /// </summary>
        private ReffedObject roBgTex;
        /// <summary>
        /// Tint for cards that are not complete.
        /// </summary>
        private static readonly Color darkBgColor = new Color(0.45f, 0.45f, 0.45f/* 114.75f/255 */);

        // .ctr
        public UICardPanel(GameObject goCardPanel_)
        {
            goCardPanel = goCardPanel_;
            goRoot = goCardPanel.FindChild("Root");

            goTitle = goRoot.FindChild("Title");

            goNoBoss = goRoot.FindChild("No Boss");
            goBoss = goRoot.FindChild("Boss");

            goPanels = goRoot.FindChild("Panels");
            for (var i = 0; i < 9; i++)
            {
                // The format 00 pads the number, so i = 0 finds MissionPanel-01.
                var panel = goPanels.FindChild(string.Format("MissionPanel-{0:00}", (1 + i)));
                panel.SetActive(true);
                panels[i] = new UIMissionPanel(panel);
            }
        }

        public void SetActive(bool active)
        {
            goCardPanel.SetActive(active);
        }

        public void Setup(int index, MissionCard card, bool enable, bool init = false)
        {
            this.card = card;

            var isComplete = card.IsComplete;

            var hasPrev = index > 0;
            // Reads the static cardPanels list, so that list must be filled first; with 3 cards,
            // index 0 shows only the right arrow.
            var hasNext = index < MissionMenu.cardPanels.Count - 1;
            goTitle.SetLabel("Label", card.name);
            goTitle.FindChild("ArrowLeft").SetActive(hasPrev);
            goTitle.FindChild("ArrowRight").SetActive(hasNext);
            goRoot.FindChild("CompleteStamp").SetActive(isComplete);

            UpdateBossPanel(card.BeBoss, card.boss.cleared);
            EventDelegate.Add(goBoss.GetComponent<UIButton>("Base").onClick, OnClickBossButton);

            for (var i = 0; i < 9; i++)
            {
                // card.missions must have at least nine entries.
                panels[i].Setup(card.missions[i], enable, init);
            }

            SetActive(true);
        }

        public void UpdateBossPanel(bool beBoss = false, bool cleared = false)
        {
            goNoBoss.SetActive(!beBoss);
            goBoss.SetActive(beBoss);

            if (beBoss)
            {
                var goSyutugen = goBoss.FindChild("MarkBossSyutugen");
                // The boss mark shows only while the boss is not yet cleared.
                goSyutugen.SetActive(!cleared);
                goSyutugen.Show(!cleared);
            }
        }

        public void ResetBg()
        {
            // Does nothing when no texture is loaded; otherwise the slices are emptied before the
            // resource is unloaded.
            if (roBgTex != null)
            {
                for (var i = 0; i < 9; i++)
                {
                    panels[i].texPiece.SetTexture(null);
                }

                ResourceManager.UnloadResource(roBgTex, false);
                roBgTex = null;
            }
        }

        public void LoadBg()
        {
            // With the texture already loaded, only the tint is refreshed.
            if (roBgTex != null)
            {
                UpdateBg();
                return;
            }

            // roBgTex is assigned only inside the load callback.
            BgManager.LoadSceneTexture(card.sceneId, ro =>
            {
                roBgTex = ro;
                var bgTex = ro.obj as Texture2D;

                var uvX = 1f;
                var uvY = 0.44014084f;

                // The slices cover the full width and a vertically centred band of height uvY;
                // offsetY is the margin above and below that band.
                var offsetY = (1f - uvY) / 2f;
                var uvWidth = uvX / 3;
                var uvHeight = uvY / 3;

                for (var i = 0; i < 9; i++)
                {
                    var tex = panels[i].texPiece;

                    var column = i % 3;
                    var row = i / 3;

                    // uvRect y counts from the bottom, so row 0 is the top slice. Cell 0 gets y ≈
                    // 1 − (0.2799 + 0.1467) ≈ 0.5734, and cell 8 (row 2, column 2) gets x ≈
                    // 0.6667, y ≈ 0.2799.
                    tex.uvRect = new Rect(uvWidth * column, 1f - (offsetY + uvHeight * (row + 1)), uvWidth, uvHeight);
                    tex.SetTexture(bgTex);
                }

                UpdateBg();
            });
        }

        public void UpdateBg(bool anim = false)
        {
            // Complete cards, or a card during its clear stamp (anim true), are white; the rest
            // are dark.
            var bgColor = card.IsComplete || anim ? Color.white : darkBgColor;
            for (var i = 0; i < 9; i++)
            {
                panels[i].texPiece.color = bgColor;
            }
        }

        public void OnClickBossButton()
        {
            // With the boss available the dialog starts a battle; otherwise it opens without a
            // callback.
            if (card.BeBoss)
            {
                // 新しく挑戦できる
                UIMissionPanel.GoBattle(card.boss);
            }
            else
            {
                // ボスへの挑戦権を得るには全て最初から
                MissionDialog.Show(card.boss);
            }
        }
    }

    //////////////////////////////////////////

    /// <summary>
    /// ミッションクリア演出
    /// </summary>
    IEnumerator StartClearMission(Mission mission)
    {
        // Input stays blocked and locked for the whole animation and is released at the end.
        InputCanceler.SetActive(true);
        InputCanceler.isLock = true;

        var cardPanel = cardPanels.FirstOrDefault(e => e.card == mission.card);
        var go = cardPanel.goRoot;

        var missionPanel = cardPanel.panels[mission.panelIndex];

        // Eight or more cleared cells on the card trigger the boss appearance after the cell flip.
        var bossAppears = mission.card.GetClearedCount() >= 8;

        // ボスモード
        cardPanel.goNoBoss.SetActive(true);
        // Forces the no-boss state so the boss appearance can be animated from it.
        cardPanel.goBoss.SetActive(false);

        yield return new WaitForSeconds(1.5f);

        // パネルアニメ
        var goPanel = missionPanel.go;
        var goPanelFront = goPanel.FindChild("PanelFront");
        var goPanelBack = goPanel.FindChild("PanelBack");

        goPanel.transform.localScale = Vector3.one;
        // Flip: the cell shrinks to zero width, swaps front for back, then grows back to full
        // width.
        TweenScale.Begin(goPanel, 0.30f, new Vector3(0, 1, 1)).method = UITweener.Method.EaseIn;
        yield return new WaitForSeconds(0.30f);

        missionPanel.goItem.SetActive(false);
        goPanelFront.SetActive(false);
        goPanelBack.SetActive(true);

        TweenScale.Begin(goPanel, 0.30f, Vector3.one).method = UITweener.Method.EaseOut;
        yield return new WaitForSeconds(0.30f);

        // Snaps the scale to exactly one after the tween.
        goPanel.transform.localScale = Vector3.one;

        // ボス演出
        yield return new WaitForSeconds(0.5f);
        if (bossAppears)
        {
            // 登場アニメ非再生時の板
            var animBossPanel = cardPanel.goBoss.GetComponent<Animator>();

            // タイトルバックに出現
            var animBossMark = go.GetComponent<Animator>("Boss/MarkBossSyutugen");
            animBossMark.gameObject.SetActive(false);
            cardPanel.goBoss.SetActive(true);
            // The boss panel animates for one stamp duration, then the mark stamps in;
            // durationStampOn later the card shakes and switches to its active boss state.
            animBossPanel.enabled = true;
            yield return new WaitForSeconds(durationStampAnim);

            animBossPanel.enabled = false;
            animBossMark.gameObject.SetActive(true);
            animBossMark.enabled = true;
            animBossMark.SetBool("Show", true);
            Util.DelayAction(durationStampOn, () => // カードの上で変化
            {
                DrawUtil.ShakePanel(go);

                cardPanel.UpdateBossPanel(true, false);
            });

            yield return new WaitForSeconds(durationStampAnim);

            animBossMark.enabled = false;
        }

        yield return new WaitForSeconds(1.5f);

        // Clears the flag before UpdateAllCards refreshes every card, so the next card unlocks.
        mission.clearedInBattle = false;

        UpdateAllCards();

        InputCanceler.isLock = false;
        InputCanceler.SetActive(false);
    }

    IEnumerator StartClearBoss(Mission mission)
    {
        InputCanceler.SetActive(true);
        InputCanceler.isLock = true;

        var cardPanel = cardPanels.FirstOrDefault(e => e.card == mission.card);
        var go = cardPanel.goRoot;

        // The boss mark is hidden because the boss is now cleared.
        go.FindChild("Boss/MarkBossSyutugen").SetActive(false);

        yield return new WaitForSeconds(1.5f);

        // クリアアニメ
        var animCompleteStamp = go.GetComponent<Animator>("CompleteStamp");
        animCompleteStamp.gameObject.SetActive(true);
        animCompleteStamp.enabled = true;
        animCompleteStamp.SetBool("Show", true);
        Util.DelayAction(durationStampOn, () =>
        {
            DrawUtil.ShakePanel(go);

            // UpdateBg(true) turns the card white even before it counts as complete.
            cardPanel.UpdateBg(true);
        });

        yield return new WaitForSeconds(1f);

        // 次カードへ
        yield return new WaitForSeconds(1.5f);

        animCompleteStamp.enabled = false;

        mission.clearedInBattle = false;

        UpdateAllCards();

        var cardIndex = cardPanels.IndexOf(cardPanel);
        // Scrolls to the next card; after the last card the index is clamped, so the view stays
        // put.
        SetScroll(cardIndex + 1);

        InputCanceler.isLock = false;
        InputCanceler.SetActive(false);
    }
}
