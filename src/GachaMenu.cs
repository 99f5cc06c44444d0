/*
 * Builds the slot (gacha) menu screen: three tabs, for gem, coin and ticket costs, each with a
 * scrolling panel of banners. On enable it destroys the old banners. It fetches the gacha list
 * from the server on the first showing, when the list differs from the cached copy, or when the
 * last layout is over five minutes old; otherwise it reuses the static cache. Entries are split
 * into tabs by cost type and given hidden banners whose images start downloading. Update then
 * polls once per frame through the updater delegate until every image has arrived, and lays the
 * banners out. Banner buttons find their entry by GameObject, check equipment space and held cost,
 * confirm, then send the draw and move to the result scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Awake expects children named Camera/Anchor, GachaMenuPanel-0..2 (each with a Root child) and
/// Header/Tab-0..2 under that anchor.
/// </summary>
public class GachaMenu : MonoBehaviour
{
    /// <summary>
    /// Instantiated once per entry by NewBanner; needs a UITexture on its root, UIButtons at
    /// Menu/InfoButton and Menu/StartButton, and Group-Coin, Group-Gem and Group-Ticket under
    /// StartButton.
    /// </summary>
    public GameObject bannerPrefab;
    public GameObject spacerPrefab;

    /// <summary>
    /// False until the first complete layout in UpdateButtonTexture; while false, UpdateBanners
    /// always goes to the server.
    /// </summary>
    private bool bUpdatedBanners;
    /// <summary>
    /// Sent with the draw request; the confirm callback reads it when pressed, after
    /// OnClickStartButton has assigned the clicked slot's id.
    /// </summary>
    private int currentGachaId;
    /// <summary>
    /// Seconds since image downloads began; reset in OnEnable and SetupGachaDatas and compared with
    /// 180 in UpdateButtonTexture.
    /// </summary>
    private float deltaTime = 0.0f;

    private const float buttonWidth = 620f;
    /// <summary>
    /// Height used until the downloaded texture's real height replaces it during layout.
    /// </summary>
    private const float defaultButtonHeight = 294f;
    /// <summary>
    /// Vertical gap added between consecutive banners in the layout.
    /// </summary>
    private const float spacerHeight = 10f;

    /// <summary>
    /// Time of the last finished layout; NeedUpdateButtons forces a refetch once it is more than
    /// five minutes old.
    /// </summary>
    private DateTime prevServerAccessTime = DateTime.Now;
    /// <summary>
    /// Static, so it outlives menu instances; SetupGachaDatas reads only this array, so it must be
    /// set before that method runs.
    /// </summary>
    private static NetworkManager.GachaInfo[] prevGachaInfos = null;

    private DrawUtil.TabGroup tabGroup;
    /// <summary>
    /// Per-frame callback run by Update; holds UpdateButtonTexture while images download and is
    /// null otherwise.
    /// </summary>
    private System.Action updater;

    /// <summary>
    /// One banner entry, copied from a server GachaInfo, together with the banner object created
    /// for it.
    /// </summary>
    public class GachaData
    {
        public int id;                      // ガチャID
        public string name;                 // スロット名
        public DateTime expireDate;         // 有効期限
        public int expenseTypeOrItemId;     // 消費アイテム
        public int expenseCost;             // 消費量
        public string imageUrl;             // バナー画像
        public string target;               // リンク先
        public int sortOrder;               // ソート順

        // Active 状態 / 非Active の際は非表示
        public GameObject buttonGo;         // ボタン
        /// <summary>
        /// Assigned in SetupGachaDatas; its mainTexture stays null until the download completes,
        /// and UpdateButtonTexture polls for exactly that.
        /// </summary>
        public UITexture tex;
        public float buttonHeight;
        //UpdateButtonTexture で、更新

        public GachaData(
            NetworkManager.GachaInfo info,
            GameObject _go = default(GameObject),
            float _height = defaultButtonHeight)
        {
            id = info.id;
            name = info.name;
            expireDate = DateTime.Now.AddDays(7);
            expenseTypeOrItemId = info.expenseType;
            expenseCost = info.expenseCost;
            imageUrl = info.image;
            target = info.target;
            sortOrder = info.sort;

            buttonGo = _go;
            tex = null;
            buttonHeight = _height;
        }
    }

    /// <summary>
    /// Per-tab state: the panel to show or hide, the Root that banners are parented to, the tab
    /// header and the tab's entries.
    /// </summary>
    class SlotListInfo
    {
        public GameObject goPanel;
        public GameObject goRoot;
        public GameObject goTab;
        public List<GachaData> list = new List<GachaData>();

        /// <summary>
        /// Appends without clearing, since UpdateBanners empties the list first, then sorts
        /// ascending by sortOrder, e.g. 3, 1, 2 becomes 1, 2, 3. List.Sort is unstable, so the
        /// relative order of entries with equal sortOrder is not fixed.
        /// </summary>
        public void SetList(NetworkManager.GachaInfo[] gachaInfos)
        {
            foreach (var info in gachaInfos)
            {
                list.Add((new GachaData(info)));
            }
            list.Sort ((gb, ga) => gb.sortOrder-ga.sortOrder);
        }
    }

    /// <summary>
    /// Index 0 holds gem slots, 1 coin slots and 2 ticket slots, as filled in SetupGachaDatas; the
    /// elements are created in Awake.
    /// </summary>
    private readonly SlotListInfo[] slotListInfos = new SlotListInfo[SlotTabCount];
    /// <summary>
    /// Static, so the last selected tab is restored when the menu is shown again.
    /// </summary>
    public static int tabIndex = 0;
    private const int SlotTabCount = 3;

    /// <summary>
    /// Cost description built by GetSlotInfo from an expense type or item id, including the
    /// player's holding at the moment it was built.
    /// </summary>
    class SlotInfo
    {
        public enum CostType
        {
            Gem,
            Coin,
            SlotTicket,
        }

        public CostType costType;   // コスト
        public int itemId;          // アイテムID
        public string name;         // 名前
        public string unit;         // 単位
        public string analyzeLabel; // 解析用ラベル
        public string bannerLabel;  // バナー上のラベル
        public string bannerSpriteName;  // バナー上のスプライト名
        /// <summary>
        /// A snapshot taken when GetSlotInfo ran; it does not follow later changes.
        /// </summary>
        public int costCount;       // 所持数

        public bool IsGemSlot() {
            return costType == CostType.Gem;
        }

        public bool IsCoinSlot() {
            return costType == CostType.Coin;
        }

        public bool IsTicketSlot() {
            return costType == CostType.SlotTicket;
        }

        /// <summary>
        /// Appended to ticket dialogs: two blank lines, then the count and the unit, e.g. 3 and 枚
        /// gives "現在の所持数 3枚".
        /// </summary>
        public string GetCostCountText() {
            return
                string.Format ("\n\n現在の所持数 {0}{1}",
                costCount,
                unit);
        }

        /// <summary>
        /// Only the STONE and COIN constants are recognised; every other value, including any item
        /// id, is classed as a ticket.
        /// </summary>
        public static CostType GetCostType (int typeOrItemId)
        {
            if (typeOrItemId == Const.ItemType.STONE) {
                return CostType.Gem;
            } else if (typeOrItemId == Const.ItemType.COIN) {
                return CostType.Coin;
            } else {
                return CostType.SlotTicket;
            }
        }
    }

    /// <summary>
    /// SearchGachaData searches only this list, so a click is matched against the selected tab.
    /// </summary>
    private SlotListInfo currentSlotListInfo {
        get {
            return slotListInfos[tabIndex];
        }
    }

    readonly string[] UnLoadSceneNameForGachaVsResult = new string[]{ "gachaVs" };

    /// <summary>
    /// Wires each tab's objects by naming convention and starts the tab group on the static
    /// tabIndex; the ticket tab shows 0 until data arrives.
    /// </summary>
    void Awake()
    {
        var goCamera = GameObjectExtensions.FindChild(gameObject, "Camera/Anchor");
        for (var i = 0; i < SlotTabCount; ++i) {
            slotListInfos[i] = new SlotListInfo();
            slotListInfos[i].goPanel = GameObjectExtensions.FindChild(goCamera, "GachaMenuPanel-" + i);
            slotListInfos[i].goRoot = GameObjectExtensions.FindChild(slotListInfos[i].goPanel, "Root");
            slotListInfos[i].goTab = GameObjectExtensions.FindChild(goCamera, "Header/Tab-" + i);
        }
        tabGroup = new DrawUtil.TabGroup (
            slotListInfos.Select (e => e.goTab).ToArray (), tabIndex);

        UpdateTicketSlotTabLabel ();
    }

    /// <summary>
    /// Only tab 2, the ticket tab, carries a count, which is the summed ticket holding from
    /// SetupGachaDatas.
    /// </summary>
    void UpdateTicketSlotTabLabel(int ticketCount = 0)
    {
        slotListInfos [2].goTab.SetLabel ("Label", 
        string.Format("チケット({0})", ticketCount));
    }

    /// <summary>
    /// Clearing updater stops a layout pending from an earlier enable from running before the new
    /// rebuild starts.
    /// </summary>
    void OnEnable()
    {
        MenuHeader.headerIsEnable = false;
        SetupHeader();
        updater = null;
        UpdateBanners();
        deltaTime = 0.0f;

        // スロットバナー表示時にしか使わないシーンは強制破棄
        SceneManager.Remove (UnLoadSceneNameForGachaVsResult);
    }

    void OnDisable()
    {
    }

    void Update()
    {
        if (updater != null) {
            updater();
        }
    }

    void SetupHeader()
    {
        MenuHeader.ShowHeader(true, true);
        MenuHeader.ShowPlayerStatus();
        MenuHeader.SetHeader("017_MenuLabel_Slot", string.Empty, true);
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
        BgManager.SetBg(BgManager.CommonBg.topMenu);
    }

    /// <summary>
    /// Values of SlotTabCount or more are logged and ignored; otherwise the tab is stored and only
    /// its panel is left active.
    /// </summary>
    void SetSlotTab(int n, bool playSE = true)
    {
        if (n >= SlotTabCount) {
            Debug.LogError ("Error");
            return;
        }
        tabIndex = n;
        if (playSE) {
            GameManager.PlaySFX ("se_sys_kettei02");
        }
        tabGroup.SetTab (n);
        for (var i = 0; i < SlotTabCount; ++i) {
            slotListInfos[i].goPanel.SetActive (i == tabIndex);
        }
    }

    /// <summary>
    /// The lock is set after Show and cleared before Hide, so the icon is locked only while shown.
    /// </summary>
    void ShowLoadingIcon(bool active)
    {
        if (active) {
            LoadingIcon.Show();
            LoadingIcon.isLock = true;
        } else {
            LoadingIcon.isLock = false;
            LoadingIcon.Hide();
        }
    }

    /// <summary>
    /// Both button handlers find the banner as the clicked button's grandparent, so the
    /// Menu/InfoButton and Menu/StartButton nesting must stay.
    /// </summary>
    GameObject NewBanner(GameObject goRoot)
    {
        var go = Instantiate(bannerPrefab) as GameObject;
        go.SetParentAndKeepTransform(goRoot);
        EventDelegate.Add(go.GetComponent<UIButton>("Menu/InfoButton").onClick, OnClickBanner);
        EventDelegate.Add(go.GetComponent<UIButton>("Menu/StartButton").onClick, OnClickStartButton);
        return go;
    }

    GachaData SearchGachaData(GameObject go)
    {
        return currentSlotListInfo.list.FirstOrDefault( e => e.buttonGo == go );
    }

    /// <summary>
    /// Compares JSON text of the cached list with NetworkManager's current list; any difference
    /// triggers a refresh, and so does age: with the last layout at 10:00, a check at 10:06 has a
    /// threshold of 10:01, which is later, so it returns true.
    /// </summary>
    bool NeedUpdateButtons()
    {
        if ((NetworkManager.ToJson(prevGachaInfos) != NetworkManager.ToJson(NetworkManager.GetGachaInfos()))) {
            return true;
        } else if ( prevServerAccessTime < DateTime.Now.AddMinutes(-5) ) {
            return true;
        }
        return false;
    }

    void UpdateBanners()
    {
        // Decided before the lists are cleared below; the clearing does not affect the check.
        var forceUpdate = !bUpdatedBanners || NeedUpdateButtons();

        // 新しいデータを取得する前に、古いバナー群を削除
        for(var i = 0; i < SlotTabCount; ++i) {
            var info = slotListInfos[i];
            foreach (var slot in info.list)
            {
                Destroy (slot.buttonGo);
            }
            info.list.Clear();
        }

        if (forceUpdate) {
            ShowLoadingIcon(true);
            // Only on error code 0 is the cache replaced and the list rebuilt; on any other code
            // the loading icon is hidden and the tabs stay empty.
            NetworkManager.GachaInfoVs(() => {
                ShowLoadingIcon(false);
                if (NetworkManager.GetLastErrorCode () == 0) {
                    prevGachaInfos = NetworkManager.GetGachaInfos();
                    SetupGachaDatas ();
                }
            }, true);
        } else {
            // Rebuilds from the cached list without a network call.
            SetupGachaDatas ();
        }
    }

    /// <summary>
    /// Splits the cached list into the three tabs, creates hidden banners, starts their image
    /// downloads, then hands over to per-frame polling.
    /// </summary>
    void SetupGachaDatas()
    {
        var ticketCount = 0;
        var ticketIds = new List<int> ();

        // 各タブのスロット情報に、 typeOrItemId に対応しているスロットを追加
        slotListInfos [0].SetList (prevGachaInfos.Where (e => SlotInfo.GetCostType (e.expenseType) == SlotInfo.CostType.Gem).ToArray());
        // Tabs 0 and 1 take exactly the gem-cost and coin-cost entries.
        slotListInfos [1].SetList (prevGachaInfos.Where (e => SlotInfo.GetCostType (e.expenseType) == SlotInfo.CostType.Coin).ToArray());
        // Ticket entries appear only when the player holds at least one of that ticket. Holdings
        // are summed once per distinct item id: two slots costing item A with 4 held, plus one
        // costing item B with 0 held, give a count of 4, and the tab shows both item A slots.
        slotListInfos [2].SetList (prevGachaInfos.Where (e => {
            var info = GetSlotInfo (e.expenseType);
            if (info.IsTicketSlot()) {
                // チケットスロットは所持数を合計
                if (!ticketIds.Any(ticketId => (ticketId == info.itemId))) {
                    ticketIds.Add (info.itemId);
                    ticketCount += info.costCount;
                }
                return (info.costCount > 0);
            }
            return false;
        }).ToArray());

        UpdateTicketSlotTabLabel (ticketCount);
        
        // 各スロットのバナー生成
        for(var i = 0; i < SlotTabCount; ++i) {
            var info = slotListInfos[i];
            foreach(var slot in info.list) {
                // Lists were cleared and refilled with new entries, so buttonGo is null here and a
                // banner is created.
                if (slot.buttonGo == null)
                slot.buttonGo = NewBanner(info.goRoot);
                slot.tex = slot.buttonGo.GetComponent<UITexture>();
                // Clearing the texture makes null mean "not downloaded yet" for the polling step.
                slot.tex.mainTexture = null;
                slot.tex.Download(slot.imageUrl);
                slot.buttonGo.SetActive(false);
            }
        }

        // Restarts the 180-second timeout and lets Update drive UpdateButtonTexture from the next
        // frame.
        deltaTime = 0f;
        updater = UpdateButtonTexture;
    }

    /// <summary>
    /// Called every frame until all images have arrived, then performs the layout once; after 180
    /// seconds without completion it shows an error dialog whose button returns to the store scene.
    /// </summary>
    void UpdateButtonTexture()
    {
        var allDownloaded = true;

        deltaTime += Time.deltaTime;
        if (deltaTime > 180f) {
            ShowLoadingIcon(false);
            MessageDialog.OneButton(
                string.Empty,
                "情報が取得できませんでした。",
                "戻る",
                BackButtonClick);
            updater = null;
            return;
        }

        // Any missing texture in any tab keeps the wait going; the break leaves only the inner
        // loop.
        for(var i = 0; i < SlotTabCount; ++i) {
            var info = slotListInfos[i];
            if (info.list.Count > 0) {
                foreach(var slot in info.list) {
                    if (slot.tex.mainTexture == null) {
                        allDownloaded = false;
                        break;
                    }
                }
            }
        }

        // Each tab stacks banners downward from 0, each offset by the previous heights plus 10:
        // with heights 300 and 280, they sit at 0 and -310, and a third at -600.
        if (allDownloaded) {
            for(var i = 0; i < SlotTabCount; ++i) {
                var info = slotListInfos[i];
                var y = 0f;
                foreach(var slot in info.list) {
                    var slotInfo = GetSlotInfo(slot.expenseTypeOrItemId);
                    slot.buttonGo.SetActive(true);
                    slot.tex.height = slot.tex.mainTexture.height;
                    slot.buttonHeight = slot.tex.height;
                    slot.buttonGo.transform.localPosition = new Vector3(0f, -y, 0f);

                    // ボタン部分の初期化
                    var goMenu = GameObjectExtensions.FindChild(slot.buttonGo, "Menu");
                    var goStartButton = GameObjectExtensions.FindChild(goMenu, "StartButton");
                    // Places the button row directly below the banner image.
                    goMenu.transform.localPosition = new Vector3(0, -slot.buttonHeight, 0f);
                    // All three cost groups are hidden first, then only the one named by the
                    // slot's bannerLabel is shown.
                    goStartButton.FindChild("Group-Coin").SetActive(false);
                    goStartButton.FindChild("Group-Gem").SetActive(false);
                    goStartButton.FindChild("Group-Ticket").SetActive(false);

                    if (slotInfo != null) {
                        var goLabel = goStartButton.FindChild(slotInfo.bannerLabel);
                        goLabel.SetActive (true);
                        // The cost uses thousands separators, so 1500 shows as "1,500 )".
                        goLabel.SetLabel ("LabelR", string.Concat(slot.expenseCost.ToString ("#,0")," )"));
                        goStartButton.SetSpriteAtlas (slotInfo.bannerLabel + "/Sprite", slotInfo.bannerSpriteName, DrawItemIconVs.GetIconAtlas ());
                    }
                    y += slot.buttonHeight + spacerHeight;
                }
                // Done after all children are placed, so the scroll view starts at the top of the
                // new content.
                info.goPanel.GetComponent<UIScrollView> ().ResetPosition ();
            }
            // Shows the remembered tab without the tab sound.
            SetSlotTab (tabIndex, false);

            updater = null;
            allDownloaded = false;
            ShowLoadingIcon(false);
            // Marks completion, so later enables can reuse the cache until it differs or ages past
            // five minutes.
            bUpdatedBanners = true;
            prevServerAccessTime = DateTime.Now;

            Debug.Log ("Update Finished");
        }
    }

    public void OnClickTab0()
    {
        SetSlotTab (0);
    }

    public void OnClickTab1()
    {
        SetSlotTab (1);
    }

    public void OnClickTab2()
    {
        SetSlotTab (2);
    }

    /// <summary>
    /// The clicked button's parent is Menu and its grandparent is the banner root. When target is
    /// null a fixed page address is used instead.
    /// </summary>
    public void OnClickBanner()
    {
        var go = UIButton.current.gameObject.transform.parent.parent.gameObject;
        var slot = SearchGachaData(go);
        var url = slot.target ?? "http://static.example/Pages/slot.html";
        ServerMessageUtil.ShowWebViewPanel(url, true);
    }

    /// <summary>
    /// Checks equipment space before cost; a full inventory stops the draw even when the cost is
    /// held.
    /// </summary>
    public void OnClickStartButton()
    {
        var go = UIButton.current.gameObject.transform.parent.parent.gameObject;
        var slot = SearchGachaData(go);

        if (UseGemProcessUtil.IsEquipSlotFull()) {
            var message =
                string.Format(
                    "装備品がいっぱいです。\n" +
                    "購買部でアイテムの売却または\n" +
                    "強化を行ってください。\n\n" +
                    "[{0}]装備品所持数 [-][FF0000]{1}[-][{0}]/{2}[-]",
                    "4d9a08",
                    UseGemProcessUtil.GetEquipCountWithoutNoEquip(),
                    GameManager.playerVs.GetMaxEquip());
            // The first button calls BackButtonClick, which moves to the store scene.
            MessageDialog.TwoButton(
                string.Empty,
                message,
                "購買部へ",
                "閉じる",
                () => {
                    BackButtonClick ();
                });
            return;
        }

        var slotInfo = GetSlotInfo(slot.expenseTypeOrItemId);
        // Affordable path: confirm, register the error handler, then send the draw when the user
        // answers yes.
        if ((slot.expenseCost <= slotInfo.costCount)) {
            var message = string.Format("「{0}」に\n{1} {2}{3}で\n挑戦しますか？", slot.name, slotInfo.name, slot.expenseCost, slotInfo.unit);
            if (slotInfo.IsTicketSlot()) {
                message += slotInfo.GetCostCountText ();
            }
            // For this error code the handler resets the error and shows a closed-slot dialog
            // whose button rebuilds the banners.
            NetworkManager.RegisterErrorHandler(4902, () =>
            {
                NetworkManager.ResetError();
                // サーバークローズ
                MessageDialog.OneButton(
                    string.Empty,
                    "このスロットは\nすでに終了しています。",
                    "閉じる",
                    UpdateBanners);
            });

            MessageDialog.TwoButton(string.Empty, message, "はい", "いいえ", () => {
                NetworkManager.GachaVs(currentGachaId, NetworkManager.OnSuccess(() => {

                    // The slot id is padded to three digits, e.g. id 7 gives "Slot_007"; ticket
                    // draws use the label from GetSlotInfo instead.
                    var analyzeLabel = "Slot_" + (slot.id).ToString("000");
                    switch(slotInfo.costType) {
                        case SlotInfo.CostType.Gem:
                            Analyzer.TrackUseGem(Analyzer.DiaType.Slot, analyzeLabel, slot.expenseCost);
                            break;
                        case SlotInfo.CostType.Coin:
                            Analyzer.TrackUseButton(analyzeLabel, slot.expenseCost);
                            break;
                        case SlotInfo.CostType.SlotTicket:
                            Analyzer.TrackUseItem(slotInfo.analyzeLabel);
                            break;
                    }

                    GoToResult();
                }), true);
            });
            // Set while the dialog is open, so the yes callback sends this slot's id.
            currentGachaId = slot.id;
        } else {
            var message = string.Format("「{0}」には\n{1} {2}{3}が必要です。", slot.name, slotInfo.name, slot.expenseCost, slotInfo.unit);
            if (slotInfo.IsTicketSlot()) {
                message += slotInfo.GetCostCountText ();
            }
            // Only gem slots offer a purchase button; coin and ticket shortfalls get a single
            // close button.
            if (slotInfo.IsGemSlot ()) {
                MessageDialog.TwoButton(
                    string.Empty,
                    message,
                    "ダイヤ購入",
                    "閉じる",
                    GemStoreDialog.OpenDialog);
            } else {
                MessageDialog.OneButton(
                    string.Empty,
                    message
                    , "閉じる");
            }
        }
    }

    /// <summary>
    /// Reads the draw results from NetworkManager and passes them to GachaVs; input stays locked
    /// from this point until the transit callback unlocks it.
    /// </summary>
    void GoToResult()
    {
        var getItem = NetworkManager.GetGachaItems();
        var getEquip = NetworkManager.GetGachaEquips();
        SceneManager.Transit("VGoToGachaVs",false,null,null,()=>{
            InputCanceler.isLock = false;
            InputCanceler.SetActive(false);
        });
        InputCanceler.SetActive(true);
        InputCanceler.isLock = true;
        GachaVs.SetGetItems(getItem);
        GachaVs.SetGetEquips(getEquip);
    }

    public void OnClickOpenInfoButton()
    {
        ServerMessageUtil.ShowGachaVsInfo();
    }

    /// <summary>
    /// Leaves for the store scene, hiding the loading icon first so it does not remain over the
    /// transition.
    /// </summary>
    void BackButtonClick()
    {
        ShowLoadingIcon(false);
        SceneManager.Transit("VGoToItemStoreVs", false);
        InputCanceler.SetActiveInTransit();
        MenuHeader.headerIsEnable = false;
    }

    /// <summary>
    /// Builds a new SlotInfo on every call, so held counts reflect the player's state at that
    /// moment.
    /// </summary>
    static SlotInfo GetSlotInfo (int typeOrItemId)
    {
        var info = new SlotInfo ();

        // アイテムIDの取得
        info.itemId = ItemManager.GetItemIdFromTypeOrItemId (typeOrItemId);

        // コストの種別
        info.costType = SlotInfo.GetCostType (typeOrItemId);

        // Listed ticket ids get fixed analytics labels; any other id gets one built from the id,
        // e.g. 20030 gives "Slot_Ticket_ID_20030". The STONE and COIN cases leave the label null.
        switch(info.itemId) {
            case Const.ItemId.STONE:
                break;
            case Const.ItemId.COIN:
                break;
            case 20007:
                info.analyzeLabel = "Slot_Ticket_01";
                break;
            case 20008:
                info.analyzeLabel = "Slot_Ticket_01_M";
                break;
            case 20009:
                info.analyzeLabel = "Slot_Ticket_01_F";
                break;
            case 20010:
                info.analyzeLabel = "Slot_Ticket_SR";
                break;
            case 20011:
                info.analyzeLabel = "Slot_Ticket_SR_M";
                break;
            case 20012:
                info.analyzeLabel = "Slot_Ticket_SR_F";
                break;
            case 20013:
                info.analyzeLabel = "Slot_Ticket_UR";
                break;
            case 20014:
                info.analyzeLabel = "Slot_Ticket_UR_M";
                break;
            case 20015:
                info.analyzeLabel = "Slot_Ticket_UR_F";
                break;
            case 20016:
                info.analyzeLabel = "Slot_Ticket_UR_5%_M";
                break;
            case 20017:
                info.analyzeLabel = "Slot_Ticket_UR_5%_F";
                break;
            case 20018:
                info.analyzeLabel = "Slot_Ticket_UR_NEW_5%_M";
                break;
            case 20019:
                info.analyzeLabel = "Slot_Ticket_UR_NEW_5%_F";
                break;
            case 20020:
                info.analyzeLabel = "Slot_Ticket_Head_M";
                break;
            case 20021:
                info.analyzeLabel = "Slot_Ticket_Head_F";
                break;
            case 20022:
                info.analyzeLabel = "Slot_Ticket_Body_M";
                break;
            case 20023:
                info.analyzeLabel = "Slot_Ticket_Body_F";
                break;
            case 20024:
                info.analyzeLabel = "Slot_Ticket_Acce_M";
                break;
            case 20025:
                info.analyzeLabel = "Slot_Ticket_Acce_F";
                break;
            case 20026:
                info.analyzeLabel = "Slot_Ticket_Voice";
                break;
            case 20027:
                info.analyzeLabel = "Slot_Ticket_R_Wordbook";
                break;

            default:
                info.analyzeLabel = "Slot_Ticket_ID_" + info.itemId;
                break;
        }

        // Gem and coin counts come from player status, cast to int; ticket counts and display
        // names come from the item itself.
        switch (info.costType) {
            case SlotInfo.CostType.Gem: /*ダイヤ*/
                info.costCount = (int) GameManager.player.status.gems;
                info.name = "本気のダイヤ";
                info.unit = "個";
                info.bannerLabel = "Group-Gem";
                info.bannerSpriteName = ItemManager.GetItemIconSpriteName (info.itemId);
                break;
            case SlotInfo.CostType.Coin: /*ボタン*/
                info.costCount = (int) GameManager.player.status.coins;
                info.name = "ボタン";
                info.unit = "個";
                info.bannerLabel = "Group-Coin";
                info.bannerSpriteName = ItemManager.GetItemIconSpriteName (info.itemId);
                break;
            case SlotInfo.CostType.SlotTicket: /*ガチャスロットチケット*/
                // チケットアイテムの所持数を取得
                info.costCount =
                    GameManager.player.GetItemCount (info.itemId);
                info.name = ItemManager.GetItemInfo (info.itemId).name;
                info.unit = "枚";
                info.bannerLabel = "Group-Ticket";
                info.bannerSpriteName = ItemManager.GetItemIconSpriteName (info.itemId);
                break;
            default:
                break;
        }
        return info;
    }
}
