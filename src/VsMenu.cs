/*
 * Runs the versus-mode main menu. It finds the scene's panels once, shows the selected avatar
 * slot's model, stats and background, and routes button clicks to equipment lists, the word-book
 * panel, mode selection and scene transits. GuiInfo holds the UI references, and its nested
 * EquipGroup and Item objects turn twelve equipment slots into icon buttons whose userId and param
 * encode category and position. Every scene transit started here runs inside a PostUpdateAvatar
 * callback, so a changed avatar is saved first. Static flags such as bActiveEquipPanel,
 * bActiveWordBookPanel and bCharaView survive a disable, and OnEnable rebuilds the view from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VsMenu : MonoBehaviour
{
    // アバター編集：必要なジェム数

    public static readonly int needGemsForChangeAvatar = 5;

    /// <summary>
    /// Holds the menu's panels and widgets, each looked up once by child path. Several lookups
    /// start from panels found a few lines earlier in the constructor, so the order of the
    /// assignments there matters.
    /// </summary>
    class GuiInfo
    {
        public GameObject topMenuPanel;     //TopMenuPanelオブジェクト
        public GameObject bannerPanel;      //BannerPanelオブジェクト
        public GameObject vsMenuPanel;      //対戦メニューのパネル
        public GameObject slotPanel;        //アバタースロットのパネル
        public GameObject equipPanel;       //装備選択のパネル
        public GameObject avatarPanel;      //キャラクタースロットのパネル
        public GameObject modeSelectPanel;  //対戦モードの選択パネル
        public GameObject goDebugSettings;  //デバッグメニュー

        public GameObject playerLayer;      //対戦メニューのコンテンツのレイヤー
        public GameObject menuLayer;        //対戦ボタンとか、メニューのレイアウトのレイヤー
        public GameObject dicPanel;
        public GameObject hitPoint;
        public GameObject attack;
        public GameObject charaCustomizeButton;

        public GameObject goEquipPanel;
        public GameObject goEquipPanelButton;
        public GameObject goEquipPanelNew;
        public GameObject equipBar;

        public GameObject goItemSetSelectPanel;
        public GameObject goSlotButtons;

        /// <summary>
        /// In character view, avatar is tweened between the position and scale of avatarBase and
        /// those of avatarZoom.
        /// </summary>
        public GameObject avatar;
        public GameObject avatarBase;
        public GameObject avatarZoom;
        public GameObject noPlayer;

        public GameObject goEquip1;
        public GameObject goEquip2;
        public GameObject goEquipMain;
        public GameObject goEquipSub;
        public GameObject goEquipAppearance;
        public GameObject goEquipCustom;

        /// <summary>
        /// Five word-book rows. The constructor loop and UpdateWordBookInfo both walk exactly five
        /// entries.
        /// </summary>
        public GameObject[] dics = new GameObject[5];

        // Equip： メイン、サブ、見た目
        public EquipGroup[] equips = new EquipGroup[] { new EquipGroup(), new EquipGroup(), new EquipGroup() };


        /// <summary>
        /// Must run after VsMenu.Instance is assigned, because Item.Init, reached through
        /// equips[..].Init, registers click handlers through Instance.
        /// </summary>
        public GuiInfo(GameObject root)
        {
            topMenuPanel = root.FindChild("TopMenuPanel");
            bannerPanel = root.FindChild("BannerPanel");

            vsMenuPanel = root.FindChild("VsMenuPanel");
            slotPanel = root.FindChild("VsSlotPanel");
            avatarPanel = root.FindChild("AvatarPanel");
            equipPanel = root.FindChild("VsEquipPanel");
            modeSelectPanel = root.FindChild("ModeSelectPanel");
            goDebugSettings = topMenuPanel.FindChild("_debugSettings");

            playerLayer = vsMenuPanel.FindChild("Player");
            menuLayer = vsMenuPanel.FindChild("Menu");

            charaCustomizeButton = root.FindChild("VsMenuPanel-NoMove/GoCharaCustomize");

            dicPanel = vsMenuPanel.FindChild("DicPanel");
            hitPoint = vsMenuPanel.FindChild("Player/Status/Degree/Line3a/Value");
            attack = vsMenuPanel.FindChild("Player/Status/Degree/Line3b/Value");

            goEquipPanel = vsMenuPanel.FindChild("GoEquipPanel");
            goEquipPanelButton = goEquipPanel.FindChild("GoEquipButton");
            goEquipPanelNew = goEquipPanelButton.FindChild("New");

            // The scene names the rows Dic1 to Dic5, so index i maps to Dic(i + 1) and to
            // word-book icon i.
            for (int i = 0; i < 5; i++)
            {
                dics[i] = dicPanel.FindChild("PanelBase/List/Root/Dic" + (1 + i));
                dics[i].SetSprite("Info/Icon", DrawUtil.GetWordBookIconSprite(i));

                var editButton = dics[i].FindChild("Info/EditButton");
                if (editButton != null)
                {
                    // The row number becomes the last character of the name, for example
                    // EditButton3. OnClickDicPanelButton parses that single digit back, which
                    // covers rows 1 to 5.
                    editButton.name = "EditButton" + (1 + i);
                }

                var renameButton = dics[i].FindChild("Info/RenameButton");
                if (renameButton != null)
                {
                    renameButton.name = "RenameButton" + (1 + i);
                }
            }

            equipBar = slotPanel.FindChild("EquipBar");
            goItemSetSelectPanel = equipBar.FindChild("ItemSetSelectPanel");
            goSlotButtons = slotPanel.FindChild("SlotButtons");

            avatar = avatarPanel.FindChild("avatar");
            avatarBase = avatarPanel.FindChild("avatar_base");
            avatarZoom = avatarPanel.FindChild("avatar_zoom");
            noPlayer = avatarPanel.FindChild("no player");

            goEquip1 = equipPanel.FindChild("Equip1");
            goEquip2 = equipPanel.FindChild("Equip2");
            goEquipMain = goEquip1.FindChild("EquipMain");
            goEquipSub = goEquip2.FindChild("EquipSub");
            goEquipAppearance = goEquip2.FindChild("EquipAppearance");
            goEquipCustom = goEquip2.FindChild("EquipCustom");

            // 装備選択

            equips[0].Init(0, goEquipMain);
            // Category 0 above is the main group. Item.Init makes categories 1 and 2 lockable and
            // gives them lock and New markers.
            equips[1].Init(1, goEquipSub);
            equips[2].Init(2, goEquipAppearance);

            // The label shows the gem cost. The button starts hidden and is faded in only when
            // character view is entered.
            charaCustomizeButton.SetLabel("CharaChangeDiaNum", needGemsForChangeAvatar.ToString());
            charaCustomizeButton.Hide();
        }

        /// <summary>
        /// Each getter builds a new array, so callers can convert and extend the result without
        /// changing GuiInfo. OpenEquipPanel slides these panels to y = scrollRange (382), and
        /// CloseEquipPanel slides them back to their menu offset.
        /// </summary>
        public GameObject[] scroll1Panels
        {
            get
            {
                return new GameObject[]
                {
                    topMenuPanel,
                    bannerPanel,
                    vsMenuPanel,
                    slotPanel,
                    equipPanel,
                };
            }
        }

        /// <summary>
        /// Moved by the smaller scroll2Range (100) instead of scrollRange when the equip panel
        /// opens.
        /// </summary>
        public GameObject[] scroll2Panels
        {
            get
            {
                return new GameObject[]
                {
                    goEquip2,
                };
            }
        }

        /// <summary>
        /// Faded out at once when the equip panel opens and faded back in when it closes.
        /// SetupCharaView also leaves these alone while the equip panel is open.
        /// </summary>
        public GameObject[] hidePanels
        {
            get
            {
                return new GameObject[]
                {
                    bannerPanel,
                    menuLayer,
                };
            }
        }

        /// <summary>
        /// When IsMenuOffset is true, UpdateMenuOffset lifts these panels by 55 units and the
        /// offset2Panels by 30. Otherwise it puts both sets at the origin.
        /// </summary>
        public GameObject[] offset1Panels
        {
            get
            {
                return new GameObject[]
                {
                    goDebugSettings,
                    playerLayer,
                    goEquipPanel,
                    slotPanel,
                    goEquip1,
                };
            }
        }

        public GameObject[] offset2Panels
        {
            get
            {
                return new GameObject[]
                {
                    bannerPanel,
                };
            }
        }

        //========
        // 装備グループ (セットでパネルを管理)
        
        public class EquipGroup
        {
            // 装備カテゴリ: メイン、サブ、見た目
            
            public int category;
            /// <summary>
            /// Root object of one category. OpenEquipPanel and CloseEquipPanel toggle only
            /// equips[0].goGroup.
            /// </summary>
            public GameObject goGroup;
            /// <summary>
            /// Four buttons per category. UpdateEquips fills them in the order Head, Body,
            /// Accessory, Dictionary.
            /// </summary>
            public Item[] items = new Item[] { new Item(), new Item(), new Item(), new Item() };

            public void Init(int category_, GameObject go_)
            {
                this.category = category_;
                this.goGroup = go_;

                // タブ毎に それぞれ4つのアイテムボタンを作成

                for (int i = 0; i < 4; i++)
                {
                    // The scene names the children Item1 to Item4, one per body position.
                    items[i].Init(category, i, goGroup.FindChild("Item" + (1 + i)));
                }
            }

            //========
            // アイテムボタン
            
            public class Item
            {
                public int      index;      // カテゴリ内の番号
                public int      userId;     // アイテムのID
                public int      param;      // アイテムの情報
                public bool     lockable;   // ロック可能

                public GameObject goLocked;
                public GameObject goNew;
                public GameObject goItem;
                public ItemIconVsButton button;

                /// <summary>
                /// Picked from equipPartsList by category. Setup uses it to decide whether status
                /// is shown and skills are hidden.
                /// </summary>
                PlayerVs.Equip.Parts equipPart;
                static readonly PlayerVs.Equip.Parts[] equipPartsList = { PlayerVs.Equip.Parts.Main, PlayerVs.Equip.Parts.Sub, PlayerVs.Equip.Parts.Appearance, };

                public void Init(int category_, int index_, GameObject go_)
                {
                    var key = category_;

                    // Sub (1) and appearance (2) slots can be locked behind a purchase. Main (0)
                    // slots cannot.
                    lockable = key == 1 || key == 2;
                    index = index_;
                    // userId packs category and index into 0..11. For example, category 2 with
                    // index 1 gives (2 << 2) + 1 = 9, which OnClickItemButton maps to
                    // BodyAppearance.
                    userId = (key << 2) + index;
                    // param numbers only the lockable slots, starting from 0: sub slots get 0..3
                    // and appearance slots 4..7. For example, category 2 with index 3 gives (1 <<
                    // 2) + 3 = 7. This is the slot number passed to GetSubEquipSlotPrice and to
                    // the gem purchase.
                    param = lockable
                        ? ((key - 1) << 2) + index
                        : 0;

                    goItem = go_;
                    // Indexed by category, so the category must be 0, 1 or 2.
                    equipPart = equipPartsList[key];

                    // The button is created with an empty DrawInfo. Setup draws the real equipment
                    // into it later.
                    button = ItemIconVsButton.Create(goItem, new ItemIconVsButton.DrawInfo());

                    // Only lockable categories get lock and New markers, so goLocked and goNew
                    // stay null for main slots. Setup null-checks both.
                    if (key > 0)
                    {
                        goLocked = goItem.FindChild("EquipLock");
                        // The lock button carries param as its name. OnClickLockEquipIcon reads it
                        // back with int.Parse to know which slot to buy.
                        goLocked.name = param.ToString();
                        // The sprite number counts up from 2 + index for appearance slots and down
                        // from 9 - index for sub slots, padded to two digits. At index 0 this
                        // gives "02" and "09".
                        goLocked.SetSprite("ClassIcon", "111_Class_" + (key == 2 ? (2 + index) : (9 - index)).ToString("00"));

                        EventDelegate.Add(goLocked.GetComponent<UIButton>().onClick, VsMenu.Instance.OnClickLockEquipIcon);

                        goNew = goItem.FindChild("New");

                        // Both markers stay hidden until Setup decides whether the slot is locked.
                        goLocked.SetActive(false);
                        goNew.SetActive(false);
                    }
                }

                /// <summary>
                /// A null equip counts as locked even when unlocked is passed as true. Example: a
                /// sub slot with unlocked false and a price of 0 shows the lock and the New marker.
                /// With a non-zero price it shows only the lock.
                /// </summary>
                public void Setup(PlayerVs.Equip equip, bool unlocked = true)
                {
                    unlocked = unlocked && (equip != null);
                    bool locked = !unlocked;
                    bool newItem = lockable && locked && GameManager.playerVs.GetSubEquipSlotPrice(param) == 0;

                    // The icon is visible only for unlocked slots. A main slot with no equipment
                    // therefore shows nothing, since it has no lock marker.
                    button.gameObject.SetActive(unlocked);

                    if (goLocked != null)
                    {
                        goLocked.SetActive(locked);
                    }
                    if (goNew != null)
                    {
                        goNew.SetActive(newItem);
                    }
                    // With no equip the button is not redrawn, but it is already hidden by the
                    // line above.
                    if (equip != null)
                    {
                        // Sub items show their status, and appearance items hide their skill.
                        bool subEquip = (equipPart == PlayerVs.Equip.Parts.Sub);
                        bool cosAccessory = (equipPart == PlayerVs.Equip.Parts.Appearance);
                        button.UpdateButton(new ItemIconVsButton.DrawInfo
                        {
                            userId = userId,
                            iconVsInfo = new DrawItemIconVs.DrawInfo()
                            {
                                equip = equip,
                                bDispStatus = subEquip,
                                bHideSkill = cosAccessory,
                                bSubEquip = subEquip,
                            },
                            onClick = VsMenu.Instance.OnClickItemButton,
                        });
                    }
                }
            }
        }
    }

    GuiInfo guiInfo;
    VsAvatarSlot vsAvatarSlot;

    /// <summary>
    /// Shared by the equip-panel scroll tweens, the input block during those tweens, and the avatar
    /// zoom in character view.
    /// </summary>
    const float   scrollDuration = 0.3f;
    const float   scrollRange    = 382;
    const float  scroll2Range    = 100;

    /// <summary>
    /// Set in Awake. The Item buttons use it to reach the live menu's click handlers.
    /// </summary>
    static VsMenu Instance;

    /// <summary>
    /// While non-null, Update calls it each frame instead of GameManager.SetFont.
    /// </summary>
    static System.Action updater = null;

    /// <summary>
    /// One-shot request read in OnEnable. The word-book panel opens once TopMenu is idle and the
    /// flag is cleared, unless a vsMenu tutorial starts instead.
    /// </summary>
    public static bool openWordBookPanelOnEnable;
    /// <summary>
    /// Holds the word-book title from before a rename, so RegisterRenameWordBookError can put it
    /// back.
    /// </summary>
    private string prevWordBookName = string.Empty;
    /// <summary>
    /// Parents of the five custom icons, keyed by name. SetupGameObjects fills this when the equip
    /// panel opens, and it is cleared when the panel finishes closing. UpdateItems needs it filled.
    /// </summary>
    private Dictionary<string, GameObject> itemButtons = new Dictionary<string, GameObject>();

    //==============================
    //==============================
    //
    // 機能：ボタン入力を無効化、選択済装備を登録
    //

    private bool IsEnableVsMenu
    {
        // Buttons are ignored while a WaitingForFinishTopMenuWork coroutine is pending or while
        // TopMenu reports busy.
        get
        {
            return (!waitingForTopMenuWork && !TopMenu.IsBusy);
        }
    }
    /// <summary>
    /// Set on any change of equipment, slot or word book. PostUpdateAvatar sends the avatar to the
    /// server only while it is true, and clears it on success.
    /// </summary>
    public static bool bChangedAvatar = false;
    /// <summary>
    /// Asks OnDisable to pull slotIndex back inside the avatar range. PostUpdateAvatar sets it, and
    /// OnClickAddSlotButton clears it when the selection must stay on the new slot.
    /// </summary>
    private static bool bResetValidAvatar = false;

    /// <summary>
    /// Returns true when a save was sent; onFinish then runs only from the server success callback.
    /// Otherwise onFinish runs at once and the method returns false. currentAvatar is read before
    /// SetValidAvatar may move slotIndex, and SelectAvatar reselects it after the request is
    /// issued.
    /// </summary>
    public static bool PostUpdateAvatar(System.Action onFinish = null, bool bIcon = true)
    {
        bResetValidAvatar = true;

        if (bChangedAvatar)
        {
            int currentAvatar = GameManager.playerVs.currentAvatar;
            SetValidAvatar();

            NetworkManager.SetAvatar(NetworkManager.OnSuccess(() =>
            {
                bChangedAvatar = false;
                if (onFinish != null)
                {
                    onFinish();
                }
            }), bIcon);

            GameManager.playerVs.SelectAvatar(currentAvatar);

            // サーバが本番以外の時には最後にブチ込んだ装備を「変更済」とする。
            // 行動確認で装備変更しながら、スロットを切り替えながらの確認が行われ、
            // 装備登録に時間がかかることが原因で失敗する問題が発見されていることで行った修正
            // ( 2015/10/29 )
            if (NetworkManager.GetConnectingHost().Contains("prod") == false)
            {
                bChangedAvatar = false;
            }
            return true;
        }

        if (onFinish != null)
        {
            onFinish();
        }
        return false;
    }
    //
    //
    //==============================
    //==============================

    //==============================
    //==============================
    //
    // システムメソッド：初期化、オブジェクト取得
    //
    private void Awake()
    {
        // Assigned before GuiInfo is built, because the Item buttons register their handlers
        // through Instance.
        Instance = this;

        // GuiInfo searches from this parent, so VsMenu must sit directly under the object that
        // holds all the menu panels.
        var go = transform.parent.gameObject;
        guiInfo = new GuiInfo(go);

        // Both panels start inactive. OpenEquipPanel and OpenModeSelectPanel activate them.
        guiInfo.equipPanel.SetActive(false);
        guiInfo.modeSelectPanel.SetActive(false);

        // The word-book panel is left active but hidden. OpenWordBookPanel and CloseWordBookPanel
        // fade it instead of toggling it active.
        guiInfo.dicPanel.SetActive(true);
        guiInfo.dicPanel.Hide();

        // OnEnable subscribes to this component's events and OnDisable removes the handlers.
        vsAvatarSlot = guiInfo.slotPanel.GetComponent<VsAvatarSlot>();
    }

    void SetupMenuHeader()  { TopMenu.SetupHeaderAndScene(); }
    void SetupBg()      {
        // アバターが所持している背景を取得できない場合は既定値をセットする。
        var bgName = ( VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount )
                     ? GameManager.playerVs.avatar.GetBgImageName()
                     : null;
        
        // An empty slot (slotIndex not below avatarCount) and a null name from the avatar both
        // fall back to the default wallpaper.
        BgManager.SetBgImage(bgName ?? "VsWallpaper_Grad_001_Col1");
    }
    void SetupBgAndMenuHeader()  { SetupBg(); SetupMenuHeader(); }

    void SetupGoEquipPanelButtonLabel(bool openEquipPanel = false)
    {
        // 見た目装備・カスタマイズを開く/閉じるボタン: ボタンのラベルを更新

        guiInfo.goEquipPanelButton.SetLabel("Label", (!openEquipPanel) ? "見た目装備/カスタム" : "閉じる");

        // The marker lights when at least one of the four appearance slots is neither usable nor
        // priced. Slots 4..7 are the param values Item.Init gives appearance slots, so this
        // matches the New markers inside the open panel. While the panel is open the marker stays
        // off.
        bool hasNewItem = false;

        if (!openEquipPanel)
        {
            var p = GameManager.playerVs;
            hasNewItem = !(
                (p.CanUseHeadAppearance() || p.GetSubEquipSlotPrice(4) != 0) &&
                (p.CanUseBodyAppearance() || p.GetSubEquipSlotPrice(5) != 0) &&
                (p.CanUseAccessoryAppearance() || p.GetSubEquipSlotPrice(6) != 0) &&
                (p.CanUseDictionaryAppearance() || p.GetSubEquipSlotPrice(7) != 0)
            );
        }

        guiInfo.goEquipPanelNew.SetActive(hasNewItem);
    }

    /// <summary>
    /// The player layer stays active either way. With disp false the stats read 0 and 0, the menu
    /// layer and banners hide, and the no-player marker shows.
    /// </summary>
    void DispMenuAndPlayerInfo(bool disp = true)
    {
        guiInfo.playerLayer.SetActive(true);
        if (!disp)
        {
            UpdatePlayerInfo(0, 0);
        }
        guiInfo.menuLayer.SetActive(disp);
        TopMenu.ShowBanners(disp);
        guiInfo.noPlayer.SetActive(!disp);
    }

	public static void PlayBGM()
	{
		MusicPlayer.Play(MusicPlayer.Musics.VsMenu);
	}

    /// <summary>
    /// Rebuilds the view from shared state: slot contents, background, header, equip panel, word
    /// book and character view. The handlers added to vsAvatarSlot here are removed in OnDisable,
    /// so each enable adds each handler once.
    /// </summary>
    void OnEnable()
    {
        MissionManager.CheckResetMatch();

        // A static callback, reassigned on each enable so that it points at this instance.
        VsAvatarSlot.onClickDicButton = OnClickDicButton;

        // Slots at or past avatarCount are empty. With 2 avatars, slot 2 shows the no-player
        // state.
        bool hasPlayer = VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount;

        if (hasPlayer) { GameManager.playerVs.ResetPlayerForMenu(); }
        
        DispMenuAndPlayerInfo(hasPlayer);
        SetupBgAndMenuHeader();

        SetupGoEquipPanelButtonLabel(bActiveEquipPanel);
        // UpdateMenuOffset returns early while the equip panel is open, so panels scrolled by
        // OpenEquipPanel keep their positions.
        UpdateMenuOffset();

        VsFriendSelectList.ResetLastSelected();
        vsAvatarSlot.onChangeSlot      += OnChangeSlot;
        vsAvatarSlot.onClickAddSlotButton += OnClickAddSlotButton;
        vsAvatarSlot.onSelectItem      += OnSelectItem;

        SetupPlayerAvatar(guiInfo.avatarPanel);

        if (hasPlayer)
        {
            UpdatePlayerInfo(GameManager.playerVs);
        }

        vsAvatarSlot.UpdatePanel(bActiveEquipPanel);

        if (bActiveWordBookPanel)
        {
            UpdateWordBookInfo();
        }

        // A pending vsMenu tutorial takes priority. openWordBookPanelOnEnable is then left set for
        // a later enable.
        if (Tutorial.WillStartTutorial(Tutorial.TutorialType.vsMenu))
        {
            StartCoroutine(WaitingForFinishTopMenuWork(() =>
                {
                    Tutorial.StartTutorial(Tutorial.TutorialType.vsMenu);
                }));
        }
        else if (openWordBookPanelOnEnable)
        {
            StartCoroutine(WaitingForFinishTopMenuWork(() =>
                {
                    openWordBookPanelOnEnable = false;
                    OpenWordBookPanel();
                }));
        }

        if (bActiveEquipPanel)
        {
            UpdateEquips();
            UpdateItems();
        }

        // bCharaView is static, so character view survives a disable. Only the button that belongs
        // to the active view stays visible.
        if (bCharaView)
        {
            guiInfo.goEquipPanelButton.Hide();
        }
        else
        {
            guiInfo.charaCustomizeButton.Hide();
        }
    }

    // トップメニュー処理 終了待ち

    bool waitingForTopMenuWork = false;
    /// <summary>
    /// The do/while yields at least one frame before testing TopMenu.IsBusy, so onFinish runs no
    /// earlier than the next frame. The flag makes IsEnableVsMenu false for the whole wait.
    /// </summary>
    IEnumerator WaitingForFinishTopMenuWork(System.Action onFinish)
    {
        waitingForTopMenuWork = true;
        do { yield return null; }
        while (TopMenu.IsBusy);
        onFinish();
        waitingForTopMenuWork = false;
    }


    void OnDisable()
    {
        // A running wait coroutine stops with the object, so its flag is cleared here. OnEnable
        // starts the wait again when it is still needed.
        waitingForTopMenuWork = false;

        vsAvatarSlot.onChangeSlot       -= OnChangeSlot;
        vsAvatarSlot.onClickAddSlotButton  -= OnClickAddSlotButton;
        vsAvatarSlot.onSelectItem       -= OnSelectItem;

        if (VersusManager.mission != null)
        {
            MissionManager.ResetMission(VersusManager.mission);
        }

        // Set only by PostUpdateAvatar. This keeps slotIndex pointing at an existing avatar after
        // the menu leaves.
        if (bResetValidAvatar)
        {
            SetValidAvatar();
            bResetValidAvatar = false;
        }
    }

    /// <summary>
    /// Shows the model only when go is non-null and currentAvatar is below the slot count.
    /// Otherwise every player model is hidden, which is how an empty slot ends up with no model.
    /// </summary>
    static void ShowPlayerModel(GameObject go, string nodeName)
    {
        if ((go != null) && (GameManager.playerVs.currentAvatar < GameManager.playerVs.GetAvatarSlotNum()))
        {
            ModelManager.player.ShowAndDefaultMotion(go, nodeName);
        }
        else
        {
            ModelManager.HideAllPlayers();
        }
    }

    /// <summary>
    /// Example: with avatarCount 2 and slotIndex 3 the index becomes 1, and with avatarCount 0 the
    /// clamp gives 0. Indexes already in range are left alone.
    /// </summary>
    static void SetValidAvatar()
    {
        if (VsAvatarSlot.slotIndex >= VsAvatarSlot.avatarCount)
        {
            VsAvatarSlot.slotIndex = Mathf.Clamp(VsAvatarSlot.avatarCount - 1, 0, 3);
        }
    }

    /// <summary>
    /// Binds each avatar to the model with the same index, hides every model, then shows only the
    /// current one. With go null, all models stay hidden.
    /// </summary>
    public static void SetupPlayerAvatar(GameObject go = null)
    {
        for (int i=0; i<GameManager.playerVs.GetAvatarSlotNum(); i++)
        {
            GameManager.playerVs.Avatars[i].SetModel(ModelManager.players[i]);
        }

        ModelManager.HideAllModels();
        ShowPlayerModel(go, "avatar");
    }

    /// <summary>
    /// Cancel path of the equipment list. It restores the header and background and redraws the
    /// slots without changing the avatar.
    /// </summary>
    void OnCloseItemList()
    {
        VsItemSelectList.Hide();
        SetupBgAndMenuHeader();
        vsAvatarSlot.UpdatePanel(bActiveEquipPanel);
        if (bActiveEquipPanel)
        {
            UpdateEquips();
        }
    }

    /// <summary>
    /// A null or empty selection unequips the position stored in vsAvatarSlot.selectingItemPos.
    /// Otherwise only the first selected item is equipped there. Either way bChangedAvatar is set,
    /// so the next PostUpdateAvatar sends the change.
    /// </summary>
    public void OnSelectedItemList(PlayerVs.Equip[] selectedItems)
    {
        VsItemSelectList.Hide();
        SetupMenuHeader();

        bChangedAvatar = true;

        var avatar = GameManager.playerVs.avatar;

        if ((selectedItems == null) || (selectedItems.Length == 0))
        {
            avatar.PutOff(vsAvatarSlot.selectingItemPos);
        }
        else
        {
            var equip = selectedItems[0];
            avatar.Set(equip, vsAvatarSlot.selectingItemPos);
        }

        UpdatePlayerInfo(GameManager.playerVs);
        vsAvatarSlot.UpdatePanel(bActiveEquipPanel);

        if (bActiveEquipPanel)
        {
            UpdateEquips();
        }

        // The model is refreshed last, once the avatar holds its new equipment.
        GameManager.playerVs.avatar.UpdateModel();
    }

    void OnSelectItem(Equipment.Position equipPos, ItemIconVsButton itemButton)
    {
        VsItemSelectList.Show(VsItemSelectList.Mode.Equip, OnCloseItemList, OnSelectedItemList, null, equipPos);
    }

    void UpdatePlayerInfo(int hp, int str)
    {
        guiInfo.hitPoint.SetLabel(hp.ToString());
        guiInfo.attack.SetLabel(str.ToString());
    }
    
    /// <summary>
    /// Shows the max hit points and strength of GameManager.playerVs.
    /// </summary>
    void UpdatePlayerInfo(PlayerVs playerVs)
    {
        UpdatePlayerInfo(GameManager.playerVs.MaxHitPoint, GameManager.playerVs.GetStrength());
    }

    /// <summary>
    /// Gates the offset layout through IsMenuOffset and every GetMenuOffsetY overload.
    /// </summary>
    public static bool IsDispSubSkill()
    {
        return false;
    }

    bool IsMenuOffset()
    {
        return IsDispSubSkill();
    }

    /// <summary>
    /// When IsMenuOffset is true, num 1 gives 55 and any other num gives 30. Otherwise the result
    /// is 0.
    /// </summary>
    float GetMenuOffsetY(int num = 1)
    {
        return IsMenuOffset()
               ? ((num == 1) ? 55 : 30)
               : 0;
    }

    Vector3 GetMenuOffset(int num = 1)
    {
        return new Vector3(0, GetMenuOffsetY(num), 0);
    }

    /// <summary>
    /// offset1Panels is checked first. Panels in neither list, and every panel while offsets are
    /// off, get 0.
    /// </summary>
    float GetMenuOffsetY(GameObject go)
    {
        if (IsMenuOffset())
        {
            if (guiInfo.offset1Panels.Contains(go))
            {
                return GetMenuOffsetY(1);
            }
            else if (guiInfo.offset2Panels.Contains(go))
            {
                return GetMenuOffsetY(2);
            }
        }
        return 0;
    }

    /// <summary>
    /// Base1 backs the normal layout and Base2 backs the offset layout. Exactly one of them is
    /// active.
    /// </summary>
    void UpdateEquipBasePanel()
    {
        bool offset = IsMenuOffset();

        guiInfo.equipBar.FindChild("Base1").SetActive(!offset);
        guiInfo.equipBar.FindChild("Base2").SetActive(offset);
    }

    /// <summary>
    /// Assigns the whole localPosition, so x and z are set to 0 as well as y.
    /// </summary>
    void UpdateMenuOffset()
    {
        if (bActiveEquipPanel) { return; }

        bool offset = IsMenuOffset();

        if (offset)
        {
            var offset1 = GetMenuOffset(1);
            foreach (var go in guiInfo.offset1Panels) { go.transform.localPosition = offset1; }

            var offset2 = GetMenuOffset(2);
            foreach (var go in guiInfo.offset2Panels) { go.transform.localPosition = offset2; }
        }
        else
        {
            Vector3 zero = Vector3.zero;
            foreach (var go in guiInfo.offset1Panels) { go.transform.localPosition = zero; }
            foreach (var go in guiInfo.offset2Panels) { go.transform.localPosition = zero; }
        }

        UpdateEquipBasePanel();
    }
	
    /// <summary>
    /// bChangedAvatar is set only for a valid slot that differs from the current one.
    /// </summary>
    void OnChangeSlot(int slot)
    {
        if ((slot < VsAvatarSlot.slotCount) && (slot != VsAvatarSlot.slotIndex))
        {
            bChangedAvatar = true;
        }

        // The uint cast turns negative slots into huge values, so -1 also lands here and is
        // clamped to 0. With slotCount 4, slot 7 becomes 3.
        if (unchecked((uint)slot) >= VsAvatarSlot.slotCount)
        {
            Debug.LogError("VsMenu: Invalid slot id: " + slot);
            slot = Mathf.Clamp(slot, 0, VsAvatarSlot.slotCount - 1);
        }

        // Models are hidden before the index changes. ShowPlayerModel below brings back the new
        // slot's model only when it holds an avatar.
        ModelManager.HideAllPlayers();
        VsAvatarSlot.slotIndex = slot;
        bool hasPlayer = VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount;

        DispMenuAndPlayerInfo(hasPlayer);
        SetupBg();

        if (hasPlayer)
        {
            ShowPlayerModel(guiInfo.avatarPanel, "avatar");
            UpdatePlayerInfo(GameManager.playerVs);
        }

        if (bActiveEquipPanel)
        {
            UpdateEquips();
            UpdateItems();
        }
    }

    /// <summary>
    /// count is the number of the slot being added. The character-edit transit happens only when
    /// the player has fewer slots than that, and only after any pending save. Clearing
    /// bResetValidAvatar stops OnDisable from clamping the selection back onto an existing avatar.
    /// </summary>
    void OnClickAddSlotButton(int count)
    {
        if (!IsEnableVsMenu)
        {
            return;
        }

        PostUpdateAvatar(() =>
        {
            if (GameManager.playerVs.GetAvatarSlotNum() < count)
            {
                GameManager.playerVs.SelectAvatar(count - 1);
                bResetValidAvatar = false;
                VsCharacterEdit.SetEditMode(VsCharacterEdit.EditMode.Add);

                SceneManager.Transit("VGoToCharacterEdit");
                InputCanceler.SetActiveInTransit();
            }
        });
    }

	public void OnClickVersusButton()
    {
        OpenModeSelectPanel();
    }


    /// <summary>
    /// Shared exit for the mode buttons. Nothing happens, not even the sound, while the menu is
    /// disabled. Otherwise the avatar is saved, the league check runs, and then the given transit
    /// starts with input blocked.
    /// </summary>
    void LeaveMenu(System.Action transit)
    {
        if (!IsEnableVsMenu)
        {
            return;
        }

        GameManager.PlaySFX("se_sys_kettei02");

		// The bool from WantToGoLeagueEvent is ignored here, and the transit runs in every case.
		PostUpdateAvatar(() => WantToGoLeagueEvent(bShowRankingMatchResult =>
		{
			transit();
			InputCanceler.SetActiveInTransit();
		}));
    }

	public void OnClickRankingBattleButton()
    {
        if (!IsEnableVsMenu)
        {
            return;
        }

        LeaveMenu(() =>
        {
            // Passed to Transit as a callback that closes the mode panel without the cancel sound
            // or header reset.
            System.Action hide = () => CloseModeSelectPanel(false);
            SceneManager.Transit("VGoToLeagueMenu", false, null, hide);
        });
    }

	public void OnClickFriendBattleButton()
	{
        if (!IsEnableVsMenu)
        {
            return;
        }

        if (TopMenu.IsTutorial())
        {
            TopMenu.ShowIsTutorialMessage();
            return;
        }

        LeaveMenu(() =>
        {
            System.Action hide = () => CloseModeSelectPanel(false);
            SceneManager.Transit("VGoToDuelMenu", false, null, hide);
        });
	}

	public void OnClickEventBattleButton()
	{
        if (!IsEnableVsMenu)
        {
            return;
        }

        if (TopMenu.IsTutorial())
        {
            TopMenu.ShowIsTutorialMessage();
            return;
        }

        LeaveMenu(() =>
        {
            System.Action hide = () => CloseModeSelectPanel(false);
            SceneManager.Transit("VGoToEventMenu", false, null, hide);
        });
	}

	public void OnClickMissionButton()
	{
        if (!IsEnableVsMenu)
        {
            return;
        }

        if (TopMenu.IsTutorial())
        {
            TopMenu.ShowIsTutorialMessage();
            return;
        }

        LeaveMenu(() =>
        {
            MissionMenu.SetNormalMissionCards();
            System.Action hide = () => CloseModeSelectPanel(false);
            SceneManager.Transit("VGoToMissionMenu", false, null, hide);
        });
	}

	/// <summary>
	/// GoToLeagueEvent reports false to onFinish synchronously, so LeaveMenu's transit follows
	/// straight after the save.
	/// </summary>
	public static void WantToGoLeagueEvent(System.Action<bool> onFinish)
	{
        GoToLeagueEvent(onFinish);
	}

	private static void GoToLeagueEvent(System.Action<bool> onFinish)
	{
		onFinish(false);
	}

    public void OnClickCustomizeButton()
    {
        if (!IsEnableVsMenu)
        {
            return;
        }

        // An empty slot has nothing to equip, so only the error sound plays.
        if (VsAvatarSlot.slotIndex >= VsAvatarSlot.avatarCount)
        {
            GameManager.PlaySFX("se_sys_error");
            return;
        }

        GameManager.PlaySFX("se_sys_kettei02");

        // Toggles the equip panel. The flag itself flips inside OpenEquipPanel, and inside the
        // delayed part of CloseEquipPanel.
        if (!bActiveEquipPanel)
        {
            OpenEquipPanel();
        }
        else
        {
            CloseEquipPanel();
        }
    }

	public void OnClickItemStoreVsButton()
	{
        if (!IsEnableVsMenu)
        {
            return;
        }

        // Unlike the other mode buttons, the confirm sound plays before the tutorial check.
        GameManager.PlaySFX("se_sys_kettei02");

        if (TopMenu.IsTutorial())
        {
            TopMenu.ShowIsTutorialMessage();
            return;
        }

        PostUpdateAvatar(() =>
        {
            SceneManager.Transit("VGoToItemStoreVs");
            InputCanceler.SetActiveInTransit();
        });
	}

	public void OnClickTangochoButton()
	{
        if (!IsEnableVsMenu)
        {
            return;
        }

        if (TopMenu.IsTutorial())
        {
            TopMenu.ShowIsTutorialMessage();
            return;
        }

        OpenWordBookPanel();
    }

    /// <summary>
    /// Only the current avatar's dic button opens the panel. Clicks from other slots are ignored.
    /// </summary>
    void OnClickDicButton(int avatarSlot)
    {
        if (!IsEnableVsMenu)
        {
            return;
        }

        if (avatarSlot == GameManager.playerVs.currentAvatar)
        {
            OpenWordBookPanel();
        }
    }

	public void OnClickGuideButton()
	{
        if (!IsEnableVsMenu)
        {
            return;
        }

		GameManager.PlaySFX("se_sys_kettei02");

		ServerMessageUtil.ShowBattleGuide();
	}

    static bool bCharaView = false;

    // 「キャラビュー」ボタンを押した時の処理
    public void OnClickCharaViewButton()
    {
        // Ignored while the menu is busy and, by the check below, for an empty current slot, so
        // bCharaView cannot flip there.
        if (!IsEnableVsMenu)
        {
            return;
        }
        // 切り替え先のスロットにプレイヤーモデルが存在しない場合、全く動かない
        if (GameManager.playerVs.currentAvatar >= GameManager.playerVs.GetAvatarSlotNum())
        {
            return;
        }

        // The sound is chosen from the state before the toggle: back when leaving character view,
        // confirm when entering it.
        GameManager.PlaySFX(bCharaView ? "se_sys_back" : "se_sys_kettei02");

        bCharaView = !bCharaView;

        StartCoroutine(SetupCharaView(bCharaView));
    }
    
    /// <summary>
    /// Blocks input for the fades and tweens, then waits max(0.1, scrollDuration) = 0.3 s before
    /// releasing it.
    /// </summary>
    IEnumerator SetupCharaView(bool enable)
    {
        InputCanceler.SetActive(true);

        // 通常・キャラビューの表示/非表示切り替えとモデルの移動
        
        if (enable)
        {
            DrawUtil.FadeOut(TopMenu.goMenuPanel, 0.1f, 0f);
            DrawUtil.FadeOut(TopMenu.goBannerPanel, 0.1f, 0f);
            DrawUtil.FadeOut(guiInfo.playerLayer, 0.1f, 0f);
            DrawUtil.FadeOut(guiInfo.menuLayer, 0.1f, 0f);
            DrawUtil.FadeOut(guiInfo.slotPanel, 0.1f, 0f);
            DrawUtil.FadeOut(guiInfo.goEquipPanelButton, 0.1f, 0f);
            DrawUtil.FadeOut(guiInfo.equipPanel, 0.1f, 0f);
            DrawUtil.FadeIn(guiInfo.charaCustomizeButton, 0.1f, 0f);

            // The avatar is snapped to the base pose first, so the zoom tween starts from there.
            guiInfo.avatar.transform.localPosition = guiInfo.avatarBase.transform.localPosition;
            guiInfo.avatar.transform.localScale = guiInfo.avatarBase.transform.localScale;

            TweenPosition.Begin(guiInfo.avatar, scrollDuration, guiInfo.avatarZoom.transform.localPosition).method = UITweener.Method.EaseInOut;
            TweenScale.Begin(guiInfo.avatar, scrollDuration, guiInfo.avatarZoom.transform.localScale).method = UITweener.Method.EaseInOut;
        }
        else
        {
            DrawUtil.FadeIn(TopMenu.goMenuPanel, 0.1f, 0f);
            DrawUtil.FadeIn(guiInfo.playerLayer, 0.1f, 0f);
            DrawUtil.FadeIn(guiInfo.slotPanel, 0.1f, 0f);
            DrawUtil.FadeIn(guiInfo.goEquipPanelButton, 0.1f, 0f);
            DrawUtil.FadeIn(guiInfo.equipPanel, 0.1f, 0f);

            // With the equip panel open, the banner and menu layer stay hidden, in line with
            // hidePanels.
            if (!bActiveEquipPanel)
            {
                DrawUtil.FadeIn(TopMenu.goBannerPanel, 0.1f, 0f);
                DrawUtil.FadeIn(guiInfo.menuLayer, 0.1f, 0f);
            }

            DrawUtil.FadeOut(guiInfo.charaCustomizeButton, 0.1f, 0f);

            TweenPosition.Begin(guiInfo.avatar, scrollDuration, guiInfo.avatarBase.transform.localPosition).method = UITweener.Method.EaseInOut;
            TweenScale.Begin(guiInfo.avatar, scrollDuration, guiInfo.avatarBase.transform.localScale).method = UITweener.Method.EaseInOut;
        }

        // 表示待機

        yield return new WaitForSeconds(Mathf.Max(0.1f, scrollDuration));
        InputCanceler.SetActive(false);
    }

    //
    //==============================
    //==============================

    void Update()
    {
        // Runs the static updater when one is set. Otherwise it applies the game font to this
        // component each frame.
        if (updater != null)
        {
            updater();
        }
        else
        {
            GameManager.SetFont(this);
        }
    }

    public static bool bActiveModeSelectPanel = false;
    /// <summary>
    /// A second call while the panel is open returns at once. The header's back button closes the
    /// panel with cancel set.
    /// </summary>
    void OpenModeSelectPanel()
    {
        if (bActiveModeSelectPanel)
        {
            return;
        }

        MenuHeader.ShowHeader();
        MenuHeader.SetHeader("017_MenuLabel_VsModeSelect", "017_MenuLabelImage_Zenkoku");
        MenuHeader.SetBackButtonDelegate(() => CloseModeSelectPanel(true));
        MenuHeader.ShowPlayerStatus();
        guiInfo.modeSelectPanel.SetActive(true);

        float in_duration = 0.1f;
        float scale = 0.95f;

        guiInfo.modeSelectPanel.FindChild("Root").FadeIn(scale, in_duration, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);
        GameManager.PlaySFX("se_sys_dialog");

        bActiveModeSelectPanel = true;
    }

    /// <summary>
    /// Only a cancel plays the back sound and restores the header. Closes started by a transit skip
    /// both.
    /// </summary>
    void CloseModeSelectPanel(bool cancel = false)
    {
        if (!bActiveModeSelectPanel)
        {
            return;
        }

        if (cancel)
        {
            GameManager.PlaySFX("se_sys_back");
        }

        if (cancel)
        {
            SetupMenuHeader();
        }

        float out_duration = 0.2f;
        float scale = 0.9f;

        guiInfo.modeSelectPanel.FindChild("Root").FadeOut(scale, out_duration, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        bActiveModeSelectPanel = false;
        // The panel is deactivated after the 0.2 s fade only if it was not reopened in the
        // meantime.
        Util.DelayAction(0.2f, () =>
            {
                if (!bActiveModeSelectPanel)
                {
                    guiInfo.modeSelectPanel.SetActive(false);
                }
            });
    }


    // 単語帳欄　

    public static bool bActiveWordBookPanel = false;

    /// <summary>
    /// If the word-history tutorial starts, the method returns before setting bActiveWordBookPanel,
    /// so OnEnable will not refresh the panel later.
    /// </summary>
    void OpenWordBookPanel()
    {
        UpdateWordBookInfo();
        float in_duration = 0.1f;
        float scale = 0.95f;

        guiInfo.dicPanel.FadeIn(scale, in_duration, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);
        GameManager.PlaySFX("se_sys_dialog");

        if (Tutorial.StartTutorial(Tutorial.TutorialType.vsWordHistory)) return;

        bActiveWordBookPanel = true;
    }

    void CloseWordBookPanel(bool playSe = true)
    {
        if (playSe)
            GameManager.PlaySFX("se_sys_back");
        
        float out_duration = 0.2f;
        float scale = 0.9f;

        guiInfo.dicPanel.FadeOut(scale, out_duration, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        bActiveWordBookPanel = false;
    }

    /// <summary>
    /// Rows below MaxWordBook show their info, and the others show the locked view. With
    /// MaxWordBook 3, rows 0..2 are unlocked and rows 3..4 are locked. The equip marker sits on the
    /// row equal to avatar.WordBook, and Text2 shows the word count over the slot count.
    /// </summary>
    void UpdateWordBookInfo()
    {
        var playerVs = GameManager.playerVs;
        for (int i = 0; i < 5; i++)
        {
            var dic = guiInfo.dics[i];
            bool unlock = i < playerVs.MaxWordBook;

            // ●：単語帳情報
            dic.FindChild("Info").SetActive(unlock);
            // ●：未取得時：未取得の表示
            dic.FindChild("Unlock").SetActive(!unlock);

            if (unlock)
            {
                dic.FindChild("Info/Equip").SetActive(playerVs.avatar.WordBook == i);
                dic.SetLabel("Info/Text", DrawUtil.GetWordBookTitle(GameManager.playerVs, i));
                dic.SetLabel("Info/Text2", string.Format("{0}/{1}", playerVs.GetWordBook(i).Count(),
                                                         PlayerVs.GetWordSlotNumVs()));
            }
        }
    }

    /// <summary>
    /// Picking a locked row starts the slot expansion instead. Its callback writes back the
    /// word-book index from before and redraws.
    /// </summary>
    void SelectWordBook(int index)
    {
        if (index < GameManager.playerVs.MaxWordBook)
        {
            GameManager.PlaySFX("se_sys_kettei02");
            GameManager.playerVs.avatar.WordBook = index;
            bChangedAvatar = true;

            UpdatePlayerInfo(GameManager.playerVs);
            UpdateWordBookInfo();
            vsAvatarSlot.UpdateMyDic();
        }
        else
        {
            var lastIndex = GameManager.playerVs.avatar.WordBook;
            UseGemProcessUtil.WordBookSlotExpand(() =>
                                                   {
                                                       GameManager.playerVs.avatar.WordBook =
                                                           lastIndex;
                                                       UpdateWordBookInfo();
                                                   });
        }
    }

    void EditWordBook(int index)
    {
        GameManager.PlaySFX("se_sys_kettei02");

        // The avatar is saved before the word-history scene opens on the chosen book.
        PostUpdateAvatar(() =>
        {
            WordHistoryVs.SetEditingWordBookIndex(index);
            System.Action hide = () => CloseWordBookPanel(false);
            SceneManager.Transit("VGoToWordHistoryVs", false, null, hide);

            InputCanceler.SetActiveInTransit();
        });
    }

    /// <summary>
    /// The row being renamed. The dialog callback receives only the text, so DoRenameWordBook and
    /// the error handler read the row from here.
    /// </summary>
    int selectWordBookIdx = 0;

    void RenameWordBook(int index)
    {
        GameManager.PlaySFX("se_sys_kettei02");
        selectWordBookIdx = index;
        // The chained assignment stores the current title in prevWordBookName while it fills the
        // dialog.
        InputDialog.Open(new InputDialog.InputDialogInfo
        {
            description = "単語帳の名前を設定してください。\n（最大10文字）",
            currentText = prevWordBookName = DrawUtil.GetWordBookTitle(GameManager.playerVs, index),
            charLimit = 10,
            leftButtonLabel = "更新する",
            leftButtonAction = DoRenameWordBook,
            rightButtonLabel = "キャンセル"
        });
    }

    /// <summary>
    /// An unchanged title skips the network. The new title is set locally before saving, and the
    /// error handler registered next puts prevWordBookName back if the server rejects it.
    /// </summary>
    void DoRenameWordBook(string str)
    {
        if (GameManager.playerVs.GetWordBook(selectWordBookIdx).Title == str)
        {
            return;
        }

        GameManager.playerVs.GetWordBook(selectWordBookIdx).Title = str;
        RegisterRenameWordBookError();
        NetworkManager.SaveWordsVs(() =>
        {
            UpdateWordBookInfo();
            vsAvatarSlot.UpdateMyDic();
        }, true);
    }

    void RegisterRenameWordBookError()
    {
        NetworkManager.RegisterErrorHandler(6021, () =>
        {
            NetworkManager.ResetError();
            MessageDialog.OneButton(string.Empty, "この名前は使用できません。", "閉じる", null);
            GameManager.playerVs.GetWordBook(selectWordBookIdx).Title = prevWordBookName;
            UpdateWordBookInfo();
            vsAvatarSlot.UpdateMyDic();
        });
    }

    /// <summary>
    /// Example: "RenameButton4" gives n = 4 and idx = 3, which calls RenameWordBook(3). A name
    /// whose last character is not a digit does nothing.
    /// </summary>
    public void OnClickDicPanelButton()
    {
        var button = UIButton.current;

        if (button.name == "CloseButton")
        {
            CloseWordBookPanel();
        }
        else
        {
            int n;
            if (int.TryParse(button.name.Substring(button.name.Length - 1, 1), out n))
            {
                int idx = n - 1;

                if (button.name.StartsWith("Dic"))
                {
                    SelectWordBook(idx);
                }
                else if (button.name.StartsWith("Edit"))
                {
                    EditWordBook(idx);
                }
                else if (button.name.StartsWith("Rename"))
                {
                    RenameWordBook(idx);
                }
            }
        }
    }

    //==============================
    //==============================
    //
    // 装備選択　
    //
    
    public static bool bActiveEquipPanel = false;

    /// <summary>
    /// The flag is set first, so UpdateMenuOffset and OnEnable treat the panel as open.
    /// SetupGameObjects must run before UpdateItems, which reads itemButtons.
    /// </summary>
    void OpenEquipPanel()
    {
        bActiveEquipPanel = true;
        TopMenu.PauseSlideBanners(true);

        guiInfo.equipBar.Hide();
        guiInfo.equipPanel.SetActive(true);

        guiInfo.equips[0].goGroup.SetActive(true);

        vsAvatarSlot.UpdatePanel(true);
        SetupGameObjects();

        SetupGoEquipPanelButtonLabel(true);

        UpdateEquips();
        UpdateItems();
  
        var scrollPanels = guiInfo.scroll1Panels.ToList();
        scrollPanels.AddRange(guiInfo.scroll2Panels);

        var allPanels = guiInfo.offset1Panels.ToList();
        allPanels.AddRange(guiInfo.offset1Panels);

        // Only y changes: scroll1 panels slide to y = 382, and scroll2 panels to 100, over 0.3 s.
        foreach (var go in guiInfo.scroll1Panels)
        {
            var pos = go.transform.localPosition;
            pos.y = scrollRange;

            TweenPosition.Begin(go, scrollDuration, pos).method = UITweener.Method.EaseInOut;
        }

        foreach (var go in guiInfo.scroll2Panels)
        {
            var pos = go.transform.localPosition;
            pos.y = scroll2Range;

            TweenPosition.Begin(go, scrollDuration, pos).method = UITweener.Method.EaseInOut;
        }

        foreach (var go in guiInfo.hidePanels)
        {
            go.FadeOut(0);
        }

        // While offsets are on, offset panels that are not being scrolled are tweened back to the
        // origin.
        if (IsMenuOffset())
        {
            foreach (var go in allPanels.Where(e => !scrollPanels.Contains(e)))
            {
                TweenPosition.Begin(go, scrollDuration, Vector3.zero).method = UITweener.Method.EaseInOut;
            }
        }

        // Input stays blocked for the length of the scroll tween.
        InputCanceler.SetActive(scrollDuration);
        Util.DelayAction(scrollDuration, () =>
        {

        });
    }

    /// <summary>
    /// bActiveEquipPanel stays true until the 0.3 s delay ends. At that point the panel is
    /// deactivated, the banners resume sliding and itemButtons is cleared.
    /// </summary>
    void CloseEquipPanel()
    {
        guiInfo.equips[0].goGroup.SetActive(false);

        guiInfo.equipBar.Show();
        vsAvatarSlot.UpdatePanel(false);
        SetupGoEquipPanelButtonLabel(false);

        UpdateEquipBasePanel();
        var scrollPanels = guiInfo.scroll1Panels.ToList();
        scrollPanels.AddRange(guiInfo.scroll2Panels);

        var allPanels = guiInfo.offset1Panels.ToList();
        allPanels.AddRange(guiInfo.offset1Panels);

        foreach (var go in guiInfo.scroll1Panels)
        {
            var pos = go.transform.localPosition;
            // The target y is the panel's menu offset, which is 0 unless IsMenuOffset is true.
            pos.y = GetMenuOffsetY(go);

            TweenPosition.Begin(go, scrollDuration, pos).method = UITweener.Method.EaseInOut;
        }

        foreach (var go in guiInfo.scroll2Panels)
        {
            var pos = go.transform.localPosition;
            pos.y = GetMenuOffsetY(go);

            TweenPosition.Begin(go, scrollDuration, pos).method = UITweener.Method.EaseInOut;
        }

        foreach (var go in guiInfo.hidePanels)
        {
            go.FadeIn(0);
        }

        // With offsets on, the remaining offset panels return to their offset height instead of
        // the origin.
        if (IsMenuOffset())
        {
            foreach (var go in allPanels.Where(e => !scrollPanels.Contains(e)))
            {
                var pos = Vector3.zero;
                pos.y = GetMenuOffsetY(go);

                TweenPosition.Begin(go, scrollDuration, pos).method = UITweener.Method.EaseInOut;
            }
        }

        InputCanceler.SetActive(scrollDuration);
        Util.DelayAction(scrollDuration, () =>
        {
            guiInfo.equipPanel.SetActive(false);
            TopMenu.PauseSlideBanners(false);
            itemButtons.Clear();
            bActiveEquipPanel = false;
        });
    }

    void SetupGameObjects()
    {
        // Cleared first because Dictionary.Add throws on a duplicate key, and the equip panel can
        // be opened more than once.
        itemButtons.Clear();
        itemButtons.Add("title", guiInfo.goEquipCustom.FindChild("IconTitle"));
        itemButtons.Add("bg", guiInfo.goEquipCustom.FindChild("IconBg"));
        itemButtons.Add("greeting", guiInfo.goEquipCustom.FindChild("IconGreeting"));
        itemButtons.Add("cutin", guiInfo.goEquipCustom.FindChild("IconCutIn"));
        itemButtons.Add("winmessage", guiInfo.goEquipCustom.FindChild("IconWinMessage"));
    }

    /// <summary>
    /// The button under goParent is created on the first call and redrawn after that. userId 0..4
    /// picks the custom position in ShowItemList.
    /// </summary>
    void CreateCustomItemIcon(GameObject goParent, int userId, PlayerVs.Equip equip)
    {
        ItemIconVsButton.Create(goParent, new ItemIconVsButton.DrawInfo
        {
            userId = userId,
            iconVsInfo = new DrawItemIconVs.DrawInfo()
            {
                equip = equip
            },
            onClick = ShowItemList,
        });
    }

    void UpdateItems()
    {
        var title = GameManager.playerVs.avatar.Title;
        var bg = GameManager.playerVs.avatar.BackGround;
        var greeting = GameManager.playerVs.avatar.Greeting;
        var cutIn = GameManager.playerVs.avatar.CutIn;
        var winMessage = GameManager.playerVs.avatar.Victory;

        // The userId values 0..4 line up with the cases in ShowItemList.
        CreateCustomItemIcon(itemButtons["title"], 0, title);
        CreateCustomItemIcon(itemButtons["bg"], 1, bg);
        CreateCustomItemIcon(itemButtons["greeting"], 2, greeting);
        CreateCustomItemIcon(itemButtons["cutin"], 3, cutIn);
        CreateCustomItemIcon(itemButtons["winmessage"], 4, winMessage);
    }

    void UpdateEquips()
    {
        var p = GameManager.playerVs;
        var a = p.avatar;

        // Main slots pass no permission flag, so only a missing item locks them.
        guiInfo.equips[0].items[0].Setup(a.Head);
        guiInfo.equips[0].items[1].Setup(a.Body);
        guiInfo.equips[0].items[2].Setup(a.Accessory);
        guiInfo.equips[0].items[3].Setup(a.Dictionary);

        // Sub and appearance slots also depend on the player's permission checks, which decide
        // whether each one shows its lock.
        guiInfo.equips[1].items[0].Setup(a.HeadSub, p.CanUseHeadSub());
        guiInfo.equips[1].items[1].Setup(a.BodySub, p.CanUseBodySub());
        guiInfo.equips[1].items[2].Setup(a.AccessorySub, p.CanUseAccessorySub());
        guiInfo.equips[1].items[3].Setup(a.DictionarySub, p.CanUseDictionarySub());

        guiInfo.equips[2].items[0].Setup(a.HeadAppearance, p.CanUseHeadAppearance());
        guiInfo.equips[2].items[1].Setup(a.BodyAppearance, p.CanUseBodyAppearance());
        guiInfo.equips[2].items[2].Setup(a.AccessoryAppearance, p.CanUseAccessoryAppearance());
        guiInfo.equips[2].items[3].Setup(a.DictionaryAppearance, p.CanUseDictionaryAppearance());
    }

    public void ShowItemList(string buttonName, ItemIconVsButton itemButton)
    {
        var pos = Equipment.Position.Title;
        // Any unknown id falls to the default, which shares case 0 and opens the Title list.
        switch (itemButton.info.userId)
        {
            default:
            case 0:
                pos = Equipment.Position.Title;
                break;
            case 1:
                pos = Equipment.Position.BG;
                break;
            case 2:
                pos = Equipment.Position.Greeting;
                break;
            case 3:
                pos = Equipment.Position.CutIn;
                break;
            case 4:
                pos = Equipment.Position.Victory;
                break;
        }

        VsItemSelectList.Show(VsItemSelectList.Mode.Equip, OnEquipCloseItemList, OnEquipSelectedItemList, null, pos);
    }

    void OnEquipSelectedItemList(PlayerVs.Equip[] selectedItems)
    {
        // The item is placed at its own position, not at one chosen by the button. bChangedAvatar
        // is set, so the next PostUpdateAvatar sends it.
        var equip = selectedItems[0];

        bChangedAvatar = true;
        GameManager.playerVs.avatar.Set(equip, equip.GetPosition());

        OnEquipCloseItemList();

        // A background change also reapplies the wallpaper.
        if (equip.GetPosition() == Equipment.Position.BG)
        {
            SetupBg();
        }
    }

    void OnEquipCloseItemList()
    {
        VsItemSelectList.Hide();
        SetupBgAndMenuHeader();
        UpdateItems();
    }

    // 装備のロックをクリックした時の処理
    void OnClickLockEquipIcon()
    {
        // 選択したオブジェクトをUIButtonにキャストし、
        // 名前属性に格納するインデックスを取得をする。
        var button = UIButton.current;
        // Item.Init set this name to the slot's param, a value from 0 to 7.
        var param = int.Parse(button.name);

        // アバター情報を保存(失敗するとNWメッセージが表示される)
        PostUpdateAvatar(() =>
        {
            // The slot purchase starts only after the avatar save. On completion, the offsets and
            // equip buttons are redrawn to show the unlocked slot.
            UseGemProcessUtil.StartProcess(UseGemProcessUtil.UseGemMode.ExpandSubEquipSlot, param,
                                           () =>
                                           {
                                               UpdateMenuOffset();
                                               UpdateEquips();
                                           });
        });
    }

    void OnClickItemButton(string buttonName, ItemIconVsButton itemButton)
    {
        Equipment.Position pos;
        // Cases 0..11 undo Item.Init's userId = category * 4 + index: 0..3 are main, 4..7 are sub
        // and 8..11 are appearance.
        switch (itemButton.info.userId)
        {

            case 0:
                pos = Equipment.Position.Head;
                break;
            case 1:
                pos = Equipment.Position.Body;
                break;
            case 2:
                pos = Equipment.Position.Accessory;
                break;
            case 3:
                pos = Equipment.Position.Dictionary;
                break;
            case 4:
                pos = Equipment.Position.HeadSub;
                break;
            case 5:
                pos = Equipment.Position.BodySub;
                break;
            case 6:
                pos = Equipment.Position.AccessorySub;
                break;
            case 7:
                pos = Equipment.Position.DictionarySub;
                break;
            case 8:
                pos = Equipment.Position.HeadAppearance;
                break;
            case 9:
                pos = Equipment.Position.BodyAppearance;
                break;
            case 10:
                pos = Equipment.Position.AccessoryAppearance;
                break;
            case 11:
                pos = Equipment.Position.DictionaryAppearance;
                break;
            default:
                pos = Equipment.Position.None;
                break;
        }

        // Stored so that OnSelectedItemList knows which position to fill or empty.
        vsAvatarSlot.selectingItemPos = pos;

        VsItemSelectList.Show(VsItemSelectList.Mode.Equip, OnCloseItemList, OnSelectedItemList, null, pos);
    }

    // 「キャラクタ編集」ボタンを押したときの処理
    public void OnCharaCustomizeButtonClick()
    {
        // The dialog's confirm callback saves the avatar and opens character edit only when the
        // player has enough gems. Otherwise it offers the gem store.
        GameManager.PlaySFX("se_sys_kettei02");

        MessageDialog.Open("dlgAvatarEdit", () =>
        {
            // ジェムが必要数以上ある場合はキャラクタ編集へ遷移し、
            // 足りない場合はジェム購入を促す
            if (GameManager.playerVs.GetGems() >= needGemsForChangeAvatar)
            {
                // そのまま処理を遷移
                PostUpdateAvatar(() =>
                {
                    VsCharacterEdit.SetEditMode(VsCharacterEdit.EditMode.Customize);
                    SceneManager.Transit("VGoToCharacterEdit");
                    InputCanceler.SetActiveInTransit();
                });
            }
            else
            {
                // ジェム購入を促す
                MessageDialog.Open("dlgGemLackBuy", GemStoreDialog.OpenDialog, null);
            }
        });
    }

}
