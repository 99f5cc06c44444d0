/*
 * Shows the player's mailbox as a scrolling list of inbox entries fetched from the server, and
 * lets the player claim one entry or every entry at once. Open sets up the header and panels and
 * requests the inbox; the success callback reloads the list, and the list's load handler rebuilds
 * entries and tallies equipment, items and "20001" amounts for the claim-all capacity checks.
 * Claiming snapshots gems and coins, sends the entry ids, then reports the difference and reward
 * lists in a dialog before refreshing the list. The list, panels, counters and snapshots are
 * static, so every instance and static entry point shares them.
 */
using System.Linq;
using UnityEngine;

public class MailBox : MonoBehaviour {

    // メールボックス内のアイテムの総数上限
    const int maxMailNum = 50;

    // リストビュー
    static readonly ListViewSingle<ListViewItem<NetworkManager.InboxInfo>> ListView
        = new ListViewSingle<ListViewItem<NetworkManager.InboxInfo>>();

    // リストアイテムのプレハブ
    public GameObject mailBoxListItemPrefab;

    // パネル
    static GameObject mailBoxFramePanel;
    /// <summary>
    /// Found once by name in OnEnable and kept while the objects exist; Open and HidePanel use them
    /// directly, so they must be assigned before either runs.
    /// </summary>
    static GameObject mailBoxListPanel;
    static GameObject mailBoxMaskPanel;

    // 受取前の所持数
    static int prevGems;
    /// <summary>
    /// Balances captured just before a claim request so OnReceived can show only the amount gained.
    /// </summary>
    static int prevCoins;

    //--------------------
    // 開く
    public static void Open () {
        // ヘッダー
        MenuHeader.headerIsEnable = false;
        // The back button delegate is registered on every open, so returning always routes through
        // BackButtonClick to hide the panels.
        MenuHeader.ShowHeader(true, true);
        MenuHeader.SetHeader("017_MenuLabel_MailBox", "017_MenuLabelImage_MailBox", true);
        MenuHeader.SetBackButtonDelegate(BackButtonClick);

        // 一度リストを無効化
        ListView.ClearItems();

        // Panels are shown before the request so the list area is visible while input is blocked
        // and the inbox loads.
        ShowPanel();
        GetInbox();
    }

    // データロード成功時
    static void OnLoad () {
        // Counters are reset on each load because they accumulate across every entry and are read
        // by RecieveAllItems.
        equipCount = 0;
        itemCount = 0;
        coinCount = 0;

        // 初期化
        NetworkManager.InboxInfo[] inboxs = NetworkManager.GetInboxInformations();
        for (int i = 0; i < inboxs.Length; i++) {
            ListView.AddNormalItem(
                new ListViewItem<NetworkManager.InboxInfo>() {
                    idx = i,
                    item = inboxs[i],
                    onUpdate = UpdateItem
                }
            );
            equipCount += inboxs[i].equips.Count;
            itemCount += inboxs[i].items.Count;
            foreach (var item in inboxs[i].items) {
                // Only items whose key is "20001" add to coinCount, summing their quantities
                // rather than counting entries.
                if (item.Key == "20001") {
                    coinCount += item.Value;
                }
            }
        }
    }

    // 戻るボタンを押したとき
    static void BackButtonClick () {
        MenuHeader.HideHeader();
        HidePanel();

        // Resets the scroll position so reopening starts from the top of the list.
        ListView.ResetScrollView(false);
    }

    // パネルを有効化
    static void ShowObject (GameObject go) {
        go.SetActive(true);
        // Alpha is forced to zero first so FadeIn starts from fully transparent even if the panel
        // was left visible.
        go.GetComponent<UIPanel>().alpha = 0f;
        go.FadeIn(0f);
    }

    // パネルを有効化
    static void ShowPanel () {
        ShowObject(mailBoxFramePanel);
        ShowObject(mailBoxListPanel);
        ShowObject(mailBoxMaskPanel);
    }

    // パネルを無効化
    static void HidePanel () {
        mailBoxFramePanel.SetActive(false);
        mailBoxListPanel.SetActive(false);
        mailBoxMaskPanel.SetActive(false);
    }

    // リストビュー更新処理
    static void OnUpdate () {
        // ヘッダーのテキスト変更
        MenuHeader.SetHeaderSubText(string.Format("{0}件", ListView.GetCurrentCount()));
    }

    // リストビューの項目の見た目を変更
    static void UpdateItem (ListViewItem<NetworkManager.InboxInfo> item, GameObject go) {
        string title = string.Empty;
        go.SetActive(true);
        // List item objects are reused, so both base variants and both icon kinds are set
        // explicitly on every update.
        go.transform.FindChild("ListItem/Base/BaseNormal").gameObject.SetActive(true);
        go.transform.FindChild("ListItem/Base/BaseFriendRequest").gameObject.SetActive(false);

        // When an entry has any equipment, its first equipment key decides the icon and title;
        // plain items are only used for the title when there is no equipment.
        if (item.item.equips.Count > 0) {
            // アイテムが装備品なら
            var equipKey = item.item.equips.Keys.ElementAt(0);
            var plus = item.item.equips[equipKey];
            int equipId = int.Parse(equipKey);
            var info = EquipmentManager.GetInfo(equipId);
            title = info.name;

            go.transform.FindChild("ListItem/Icon").gameObject.SetActive(false);
            go.transform.FindChild("ListItem/ItemIconVs").gameObject.SetActive(true);
            DrawItemIconVs.Draw(go.transform.FindChild("ListItem").gameObject,
                new DrawItemIconVs.DrawInfo() {
                    equip = new PlayerVs.Equip(info),
                    mode = DrawItemIconVs.Mode.iconAndFrame
                }
            );
        }
        else {
            // 装備品でなければ
            var itemKey = item.item.items.Keys.ElementAt(0);
            var count = item.item.items[itemKey];
            int itemId = int.Parse(itemKey);
            var info = ItemManager.GetItemInfo(itemId);
            // Coin entries put the count directly before the name, for example 300 coins becomes
            // "300" followed by the item name, while other items use the "name × count" form.
            if (itemId == Const.ItemId.COIN) {
                // Coinのとき
                title = count + info.name;
            }
            else {
                title = string.Format(
                    "{0} × {1}個",
                    info.name,
                    count
                );
            }
            go.transform.FindChild("ListItem/Icon").gameObject.SetActive(true);
            DrawUtil.UpdateIcon(go.transform.FindChild("ListItem").gameObject, itemId, count, DrawUtil.ItemIconShowType.itemInfo);
            go.transform.FindChild("ListItem/ItemIconVs").gameObject.SetActive(false);
        }
        // Adds the number of extra rewards beyond the one shown; an entry with 1 equipment and 2
        // items displays the equipment name plus a suffix with 3 − 1 = 2.
        if (item.item.equips.Count + item.item.items.Count > 1) {
            title += string.Format(
                "（他{0}件）",
                item.item.equips.Count + item.item.items.Count - 1
            );
        }
        go.SetLabel("ListItem/TitleLabel", title);
        go.SetLabel("ListItem/DescriptionLabel", item.item.description);

        go.SetLabel("ListItem/ExpireDateLabel", item.item.expires);
    }

    // meiboxの情報を取得
    static void GetInbox () {
        InputCanceler.SetActive(true);
        // Input stays blocked from here until OnListUpdate finishes after a successful response.
        NetworkManager.Inbox(NetworkManager.OnSuccess(() => {
            OnListUpdate();
        }), true);
    }

    // リストを更新する
    static void OnListUpdate () {
        // リスト初期化
        ListView.Load();
        // リストを最新状態に更新する
        ListView.Update(true, false);
        // Player status is redrawn because a claim may have changed gems, coins or equipment
        // before this refresh.
        DrawPlayerStatus.UpdatePlayerStatus();

        // The top menu's badge is set to the number of entries now in the list.
        TopMenu.SetMailNum(ListView.GetCurrentCount());
        TopMenu.UpdateMailNum();
        InputCanceler.SetActive(false);
    }

    static int equipCount = 0;
    static int itemCount = 0;
    static int coinCount = 0;

    // 一括して受け取る
    public void RecieveAllItems () {
        // With no entries, only an error sound plays and nothing is sent.
        if (ListView.GetCurrentCount() > 0) {
            var normalItems = ListView.GetNormalItems();

            // 空きがなければ受け取れないメッセージ
            if (coinCount > 0 && DrawUtil.IsCoinFull()) {
                ShowCoinFullMsg();
                return;
            }

            // These checks use the totals from the last load, so one full inventory type blocks
            // the whole batch before any request.
            if (equipCount > 0 && UseGemProcessUtil.IsEquipSlotFull()) {
                ShowEquipFullMsg();
                return;
            }

            // Sends the ids of every entry currently in the list in one request.
            Receive(normalItems.Select(i => i.item.id).ToArray());
        }
        else GameManager.PlaySFX("se_sys_error");
    }

    #region 受取処理 --------------------

    // 1つだけ受け取る
    void ReceiveItem (ListViewItem<NetworkManager.InboxInfo> selected) {
        // 空きがなければ受け取れないメッセージ
        if (selected.item.items.Any(i => i.Key == "20001" && i.Value > 0) && DrawUtil.IsCoinFull()) {
            ShowCoinFullMsg();
            return;
        }

        // A single entry is checked the same way as the batch, but with its own coin quantities
        // and equipment count instead of the totals.
        if (selected.item.equips.Count > 0 && UseGemProcessUtil.IsEquipSlotFull()) {
            ShowEquipFullMsg();
            return;
        }

        Receive(new[] { selected.item.id });
    }

    // ボタン所持数上限メッセージ
    void ShowCoinFullMsg () {
        // The placeholder is filled with a newline so the message breaks into three lines.
        string message = string.Format(
            "ボタンがいっぱいです。{0}" +
            "購買部で強化などを{0}" +
            "行ってください。",
            "\n"
        );
        MessageDialog.TwoButton(
            string.Empty,
            message,
            "購買部へ",
            "閉じる",
            () => {
                BackButtonClick();
                // The mailbox is closed first so its header and panels are not left active behind
                // the store scene.
                SceneManager.Transit("VGoToItemStoreVs", false, null, null, null);
                InputCanceler.SetActiveInTransit();
            },
            null
        );
    }

    // 装備品所持数上限メッセージ
    void ShowEquipFullMsg () {
        // The bracketed codes colour the current equipment count red against the maximum.
        string message = string.Format(
            "装備品がいっぱいです。\n" +
            "購買部でアイテムの売却または\n" +
            "強化を行ってください。\n\n" +
            "[4d9a08]装備品所持数 [-][FF0000]{0}[-][4d9a08]/{1}[-]",
            UseGemProcessUtil.GetEquipCountWithoutNoEquip(),
            GameManager.playerVs.GetMaxEquip()
        );
        MessageDialog.TwoButton(
            string.Empty,
            message,
            "購買部へ",
            "閉じる",
            () => {
                BackButtonClick();
                SceneManager.Transit("VGoToItemStoreVs", false, null, null, null);
                InputCanceler.SetActiveInTransit();
            },
            null
        );
    }

    // 指定したアイテムを受け取る
    void Receive (params string[] ids) {
        // Snapshots are taken before the request; OnReceived relies on them to compute the gain.
        prevGems = (int)GameManager.player.status.gems;
        prevCoins = (int)GameManager.player.status.coins;
        // The sound plays as soon as the request is sent, not when the response arrives.
        NetworkManager.Receive(ids, NetworkManager.OnSuccess(OnReceived), true);
        GameManager.PlaySFX("se_sys_kettei02");
    }

    // 受け取り完了時
    void OnReceived () {
        InputCanceler.SetActive(true);
        string message = string.Empty;

        // Gains are the current balance minus the snapshot; with 100 coins before and 150 after,
        // the dialog lists 50.
        EncryptedInt gems = GameManager.player.status.gems - prevGems;
        EncryptedInt coins = GameManager.player.status.coins - prevCoins;
        if ((int)gems > 0) {
            message += string.Format("・本気のダイヤ {0}個\n", gems);
        }
        if ((int)coins > 0) {
            message += string.Format("・{0}ボタン\n", coins);
        }

        var equips = NetworkManager.GetRewardEquips();
        if (equips.Count > 0) {
            foreach (var equip in equips) {
                message += string.Format("・{0}（{1}）\n", equip.GetName(), DrawUtil.GetTypeName(equip));
            }
        }

        var items = NetworkManager.GetRewardItems();
        if (items.Count > 0) {
            foreach (var item in items) {
                message += string.Format("・{0} {1}個\n", ItemManager.GetItemInfo(item.Key).name, item.Value);
            }
        }

        // When anything was received, the list refresh runs when the dialog closes; otherwise it
        // refreshes immediately.
        if (message != string.Empty) {
            message = "以下のアイテムを受け取りました。\n\n" + message;
            MessageDialog.OneButtonLong(string.Empty, message, "閉じる", OnListUpdate, false, null);
        }
        else {
            OnListUpdate();
        }
        // Runs in both branches, so input is released even while the dialog is still open.
        InputCanceler.SetActive(false);
    }
    #endregion --------------------

    #region Unityのイベント関数 --------------------
    // ゲームオブジェクトが表示された時に呼ばれる
    // 起動時の順序は、Awake < OnEnable < Start < Update
    void OnEnable () {
        // The null check keeps the first found panels while they exist, so later enables skip the scene search.
        mailBoxFramePanel = mailBoxFramePanel != null ? mailBoxFramePanel : GameObject.Find("MailBoxFramePanel");
        mailBoxListPanel = mailBoxListPanel != null ? mailBoxListPanel : GameObject.Find("MailBoxListPanel");
        mailBoxMaskPanel = mailBoxMaskPanel != null ? mailBoxMaskPanel : GameObject.Find("MailBoxMaskPanel");

        // Panels start hidden; they only appear when Open calls ShowPanel.
        HidePanel();
        StartCoroutine(Init());
    }

    // 初期化処理
    System.Collections.IEnumerator Init () {
        // ListViewの初期化
        while (ListView.listRoot == null) {
            // Retries once per frame until the root exists, so the list is only configured after
            // the scene has created it.
            ListView.listRoot = GameObject.Find("MailBoxListPanel/Root");
            yield return null;
        }
        ListView.scrollView = mailBoxListPanel.GetComponent<UIScrollView>();
        // Up to maxMailNum rows are set up, each cloned from the prefab; the numeric arguments are
        // passed to the list for layout.
        ListView.Initialize(maxMailNum, (idx) => Instantiate(mailBoxListItemPrefab, Vector3.zero, new Quaternion()) as GameObject
            , 640f, 140f, 140f, "Base");
        // Handlers are added each time Init runs; OnDisable calls Reset and clears the root and
        // scroll view so the next enable sets the list up again.
        ListView.OnUpdate += OnUpdate;
        ListView.OnOpen += ReceiveItem;
        ListView.OnLoad += OnLoad;
    }

    // ゲームオブジェクトが非表示になった時に呼ばれる
    // シーン遷移
    void OnDisable () {
        // listを非表示に
        ListView.ResetScrollView(false);

        // ListViewのリセット
        ListView.Reset();

        // パネルの参照を解除
        ListView.listRoot = null;
        // Clearing the root makes the next Init search for it again, since the while loop only
        // runs when it is null.
        ListView.scrollView = null;
    }
    #endregion --------------------

    // --------------------
    void GoToFriendMenu () {
        // Hides the mailbox header and panels before the scene transition, and input is blocked
        // for the duration of the transition.
        MenuHeader.HideHeader();
        HidePanel();
        SceneManager.Transit("VGoToFriendMenu", false, null, null, null);
        InputCanceler.SetActiveInTransit();
    }
}
