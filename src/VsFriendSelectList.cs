/*
 * Runs a single scrollable list of player cards whose source depends on the mode: friends,
 * candidates, pending friend requests or the league ranking. Show stores the caller's callbacks,
 * sets the header, sets up a list view of up to 100 rows and starts a load, either from the
 * network or from what the friend manager already holds. The load callback builds one info per
 * player, chooses card draw and render modes, fills the view and scrolls it. Picking a row records
 * it in lastSelected and calls the caller's callback. Hide runs a coroutine that drops the
 * callbacks, waits for rendering to stop, fades out and resets the view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class VsFriendSelectList : MonoBehaviour
{
    public enum Mode
    {
        Remove,
        RankingBattle,
        FriendBattle,
        Add,
        LeagueRanking,
    }

    /// <summary>
    /// Sets both the number of rows created in Open and the number of players kept after a load;
    /// players past the 100th are dropped.
    /// </summary>
    private const int MaxListNum = 100;

    private static readonly Vector3 listItemPanelSize = new Vector3(640f, 198f, 0f);
    private const float listItemViewWidth = 640f;
    /// <summary>
    /// Row spacing, which SetScrollPosition also uses to turn a row index into a scroll distance.
    /// </summary>
    private const float listItemOffsetY = 190f;

    /// <summary>
    /// Set in Awake, and every static entry point goes through it, so Awake must have run before
    /// Show, Hide, Reload or UpdateList is called.
    /// </summary>
    private static VsFriendSelectList Instance;
    /// <summary>
    /// Survives closing the list; it changes only when a row is opened or ResetLastSelected is
    /// called.
    /// </summary>
    public static VsFriendListItemInfo lastSelected { get; private set; }

    public static void ResetLastSelected()
    {
        lastSelected = null;
    }

    /// <summary>
    /// True while Open runs and while DoClose runs; OnListOpen ignores row clicks whenever it is
    /// set.
    /// </summary>
    private bool bActive = false;

    private Action onClickBackButton;
    private Action<VsFriendListItemInfo> onSelectedListItem;

    private GameObject goRootPanel = null;

    private GameObject goListBase = null;
    private GameObject goListPanel = null;
    private GameObject goListRoot = null;

    /// <summary>
    /// Sized to MaxListNum in Open, filled up to listCount on each load and set to null on close.
    /// </summary>
    private VsFriendListItemInfo[] infoList;
    private PlayerVs[] dataList;
    private int listCount;
    private Mode mode = Mode.RankingBattle;
    /// <summary>
    /// Row of the local player in dataList, which is 0 when no row matches.
    /// </summary>
    private int myIndex = 0;
    /// <summary>
    /// False only in league ranking mode; in that case closing also clears the rendered card photos
    /// and the header sub text.
    /// </summary>
    private bool bSetCache = false;
    private readonly ListViewSingle<ListViewItem<VsFriendListItemInfo>> ListView = new ListViewSingle<ListViewItem<VsFriendListItemInfo>>();
 
    /// <summary>
    /// Players match on name and battle point value only, so two different players who share both
    /// are treated as the same player.
    /// </summary>
    private bool IsSamePlayer(PlayerVs p1, PlayerVs p2)
    {
        if (p1.name != p2.name) { return false; }
        if (p1.battlePoint.value != p2.battlePoint.value) { return false; }
        return true;
    }

    /// <summary>
    /// Row update callback of the list view; it redraws the card from the info's draw data, and in
    /// league ranking mode it gives the local player's row a different base sprite.
    /// </summary>
    private void UpdateListItem(ListViewItem<VsFriendListItemInfo> item, GameObject go)
    {
        var info = item.item;
        go.SetActive(true);
        DrawVsPlayerCard.DrawUpdate(go.FindChild("ListItem"), info.drawInfo);

        // ランキングのときは背景色が微妙に違う
        if (mode == Mode.LeagueRanking)
        {
            if (item.idx == myIndex)
                go.SetSprite("ListItem/Base", "013_Box3_Base");
            else
                go.SetSprite("ListItem/Base", "013_Box1_Base");
        }


    }
    /// <summary>
    /// Registered as the view's load handler; it adds one item per loaded player, so infoList must
    /// be filled before ListView.Load runs, which OnFinishedLoadList takes care of.
    /// </summary>
    private void OnListLoad()
    {
        for (int i = 0; i < listCount; i++)
        {
            this.ListView.AddNormalItem(new ListViewItem<VsFriendListItemInfo>
            {
                idx = i,
                item = infoList[i],
                onUpdate = UpdateListItem,
            });
        }

    }
    private void OnListPostUpdate() { }

    /// <summary>
    /// Registered as the view's open handler; it records the row and plays the confirm sound before
    /// it calls the callback stored by Open.
    /// </summary>
    private void OnListOpen(ListViewItem<VsFriendListItemInfo> selected)
    {
        if (bActive) { return; }

        VsFriendListItemInfo info = selected.item;
        lastSelected = info;
        GameManager.PlaySFX("se_sys_kettei02");
        onSelectedListItem.Invoke(info);
    }

    private void BackButtonClick()
    {
        onClickBackButton.Invoke();
    }

    /// <summary>
    /// The first match wins; when none matches, the result stays 0, so row 0 is then highlighted
    /// and rendered as the local player's row.
    /// </summary>
    private int GetMyIndex()
    {
        int result = 0;

        for (int i = 0; i < listCount; i++)
        {
            if (IsSamePlayer(GameManager.playerVs, dataList[i]))
            {
                result = i;
                break;
            }
        }

        return result;
    }
    private void ResetFriendHeader()
    {
        MenuHeader.ClearHeaderSubText();
    }
    /// <summary>
    /// With 12 friends and a maximum of 50, the header shows "12 / 50".
    /// </summary>
    private void SetFriendHeader(int count)
    {
        var max = FriendManager.GetMax();
        var countText = string.Format("{0} / {1}", count, max);
        MenuHeader.SetHeaderSubText(countText);
    }
    /// <summary>
    /// Success callback for the network loads, or called directly when no fetch is needed; it
    /// gathers players for the mode, trims them, builds the infos, then loads, updates and scrolls
    /// the view.
    /// </summary>
    private void OnFinishedLoadList()
    {
        var drawMode = DrawVsPlayerCard.DrawMode.friendList;

        var players = new List<PlayerVs>();

        switch (mode)
        {
            case Mode.FriendBattle:
            case Mode.Remove:
                players.AddRange(FriendManager.GetFriends());
                break;

            case Mode.RankingBattle:
                drawMode = DrawVsPlayerCard.DrawMode.selectFriend;
                players.AddRange(FriendManager.GetCandidates());
                break;

            case Mode.Add:
                drawMode = DrawVsPlayerCard.DrawMode.friendAsking;
                players.AddRange(FriendManager.GetAskings());
                break;

            case Mode.LeagueRanking:
                players.AddRange(VersusManager.GetRanking());
                drawMode = DrawVsPlayerCard.DrawMode.leagueRanking;
                DrawPlayerStatus.UpdatePlayerStatus();
                break;
        }

        // Counted before trimming, so the header shows the full friend count even if only 100 rows
        // are listed.
        if (mode == Mode.Remove)
        {
            SetFriendHeader(players.Count);
        }

        // With 130 players, RemoveRange(100, 30) keeps the first 100.
        if (players.Count > MaxListNum)
        {
            players.RemoveRange(MaxListNum, players.Count - MaxListNum);
        }

        dataList = players.ToArray();
        listCount = dataList.Count();

        // Found after trimming, so a local player past the 100th row falls back to row 0.
        myIndex = GetMyIndex();

        for (int i = 0; i < listCount; i++)
        {
            // Bonus values are shown only when picking a partner for ranking battles; every other
            // mode passes 0.
            var bonus = mode == Mode.RankingBattle ? dataList[i].GetBonus() : 0;
            var req = VsRenderManager.RequestMode.Normal;

            // ランキングのときはマイランキング順目にイメージを撮るモードを変える
            if (mode == Mode.LeagueRanking)
            {
                // Rows more than 3 away from the own place use the cheaper render mode; for
                // example, with myIndex 10, rows 7 to 13 use Normal and the rest Fast.
                if (i == myIndex)
                {// 自分のカードは特殊イメージ
                    req = VsRenderManager.RequestMode.TroppyRankingWinTop;
                }
                else if (Mathf.Abs(i - myIndex) <= 3)
                {// 自分の前後にいる人は通常、相当しない人は影も映さない
                    req = VsRenderManager.RequestMode.Normal;
                }
                else
                {
                    req = VsRenderManager.RequestMode.Fast;
                }
            }

            // Each info is paired with the list view's row object at the same index.
            infoList[i] = new VsFriendListItemInfo(i, this.ListView.listItems[i], bonus, dataList[i], bSetCache, drawMode, req);
        }

        // Load fires OnListLoad, which needs the infos built above.
        this.ListView.Load();
        this.ListView.Update(true, false);
        SetScrollPosition();
    }
    /// <summary>
    /// The list keeps its reset position unless it is a league ranking taller than the panel. With
    /// a panel height of 600 and 20 rows (3800 tall), half is 300: row 1 (190) is below 205, so it
    /// scrolls 0; row 10 (1900) scrolls 1695; row 19 (3610) reaches 3405, so it scrolls 3200.
    /// </summary>
    private void SetScrollPosition()
    {
        this.ListView.scrollView.ResetPosition();
        if (mode != Mode.LeagueRanking) { return; }

        float currentHeight = this.ListView.GetCurrentCount() * listItemOffsetY;
        if (currentHeight <= this.ListView.scrollView.panel.height){ return; }

        // スクロールさせる。自分の順位が真ん中に来るようにする。
        float half = this.ListView.scrollView.panel.height * 0.5f;
        float offset = 95f;   // 半分よりも少しはみ出していると見栄えがいいので
        float myPos = myIndex * listItemOffsetY;

        if (myPos < half - offset)
        {
            myPos = 0f;    // 一番上まで
        }
        else if (myPos >= currentHeight - (half + offset))
        {
            myPos = currentHeight - this.ListView.scrollView.panel.height;    // 一番下まで
        }
        else
        {
            myPos -= (half - offset);   // 普通にスクロール
        }


        this.ListView.scrollView.MoveRelative(new Vector3(0f, myPos, 0f));
    }
    private void OnVisible(int index, bool visible)
    {
        var go = this.ListView.listItems[index];
        go.SetActive(visible);
    }

    /// <summary>
    /// League ranking always fetches from the network, ranking battle never does, and the friend
    /// and request modes fetch only when loadFriendList is true; Reload passes true and UpdateList
    /// passes false.
    /// </summary>
    private void LoadList(bool loadFriendList = false)
    {
        // Old photos and rows are cleared before the new data arrives.
        ResetPhotoRender();
        this.ListView.ResetList(true, false);

        switch (mode)
        {
            case Mode.FriendBattle:
            case Mode.Remove:
                if (loadFriendList)
                {
                    NetworkManager.LoadFriends(NetworkManager.OnSuccess(OnFinishedLoadList), true);
                }
                else
                {
                    OnFinishedLoadList();
                }
                break;

            case Mode.Add:
                if (loadFriendList)
                {
                    NetworkManager.FriendAskings(NetworkManager.OnSuccess(OnFinishedLoadList), true);
                }
                else
                {
                    OnFinishedLoadList();
                }
                break;

            case Mode.RankingBattle:
                OnFinishedLoadList();
                break;

            case Mode.LeagueRanking:
                NetworkManager.RankingVs(NetworkManager.OnSuccess(OnFinishedLoadList), true);
                break;
        }
    }

    /// <summary>
    /// Returns early when the view has no rows yet and skips null rows.
    /// </summary>
    private void ResetPhotoRender()
    {
        if (this.ListView.listItems == null || this.ListView.listItems.Count() == 0)
        {
            return;
        }
        // 生成済みのスクリーンショットをクリアする
        foreach (var item in this.ListView.listItems)
        {
            if (item == null) { continue; }
            DrawVsPlayerCard.ResetPhotoRender(item.FindChild("ListItem"));
        }
    }

    /// <summary>
    /// Runs in this order: callbacks, header and footer, a fresh infoList, list view setup and
    /// handlers, then the first load with a network fetch. Row clicks are ignored until the end.
    /// </summary>
    private void Open(Mode mode, Action onClickBackButton, Action<VsFriendListItemInfo> onSelectedListItem)
    {
        // コールバックをセットしてリストを開く
        bActive = true;

        this.mode = mode;
        this.onClickBackButton = onClickBackButton;
        this.onSelectedListItem = onSelectedListItem;
        this.bSetCache = mode != Mode.LeagueRanking;    // ランキング以外はキャッシュを残す


        // フッター
        var isWideLabel = mode == Mode.FriendBattle;
        // Only friend battle uses the wide label image.
        var nameSprite = isWideLabel ? "017_MenuLabelImage_FriendVs" : "017_MenuLabelImage_Friend";

        var isWideButton = true;

        var label = string.Empty;
        switch (mode)
        {
            case Mode.Add:
                label = "017_MenuLabel_FrendSelect";
                break;

            case Mode.Remove:
                label = "017_MenuLabel_FrendSelect2";
                break;

            case Mode.RankingBattle:
                label = "017_MenuLabel_SketoSentaku";
                break;

            case Mode.FriendBattle:
                label = "017_MenuLabel_FrendSelect";
                break;

            case Mode.LeagueRanking:
                label = "017_MenuLabel_Ranking";
                break;
        }
        MenuHeader.SetHeader(label, nameSprite, isWideButton);

        MenuHeader.ShowFooter(0.3f);
        ResetFriendHeader();

        MenuHeader.SetBackButtonDelegate(BackButtonClick);

        // リストを開く
        infoList = new VsFriendListItemInfo[MaxListNum];

        this.ListView.listRoot = goListRoot;
        this.ListView.scrollView = goListPanel.GetComponent<UIScrollView>();
        // Sets up 100 rows, each created as an empty card under the list root.
        this.ListView.Initialize(MaxListNum, idx => DrawVsPlayerCard.Draw(goListRoot, new DrawVsPlayerCard.DrawInfo() { mode = DrawVsPlayerCard.DrawMode.none }), listItemViewWidth, listItemPanelSize.y, listItemOffsetY, "Base");
        this.ListView.OnPostUpdate += OnListPostUpdate;
        this.ListView.OnLoad += OnListLoad;
        this.ListView.OnOpen += OnListOpen;

        LoadList(true);
        DrawUtil.FadeIn(goRootPanel, 0.0f);

        InputCanceler.SetActive(0.3f);

        GameManager.PlaySFX("se_sys_slide");

        bActive = false;
    }

    /// <summary>
    /// Dropping the callbacks first makes row clicks or back presses during the close do nothing.
    /// Render requests are cancelled every frame until rendering stops, and only then does onClosed
    /// run, before the data is cleared and the panel fades.
    /// </summary>
    private IEnumerator DoClose(float delay, bool fadeout, Action onClosed)
    {
        bActive = true;
        if (delay > 0) { yield return new WaitForSeconds(delay); }

        // コールバック破棄
        onClickBackButton = null;
        onSelectedListItem = null;

        // 描画中画像が作成し終わればリスト消去に移る
        while (VsRenderManager.bRendering)
        {
            VsRenderManager.CancelAllRequests();
            yield return null;
        }

        if (onClosed != null){ onClosed(); }

        // 見えなくして閉じる
        dataList = null;
        infoList = null;

        if (fadeout)
        {
            DrawUtil.FadeOut(goRootPanel, 0.0f);
            MenuHeader.HideFooter(0.3f);
            if (!InputCanceler.IsActive()) { InputCanceler.SetActive(0.3f); }
        }

        // The 0.3 second wait matches the fade and footer timings, so photos and the view are
        // cleared only after the panel has faded.
        yield return new WaitForSeconds(0.3f);
        if (!bSetCache)
        {
            ResetPhotoRender();
            ResetFriendHeader();
        }

        this.ListView.Reset();
        bActive = false;
    }


    private void Close(float delay = 0.0f, bool fadeout = true, Action onClosed = null)
    {
        // Runs on GameManager's coroutine runner, so the close finishes even though Close itself
        // returns at once.
        GameManager.StartCoroutine(DoClose(delay, fadeout, onClosed));
    }

    public static void Reload()
    {
        Instance.LoadList(true);
    }

    public static void UpdateList()
    {
        Instance.LoadList(false);
    }

    public static void Show(Mode mode, Action onClickBackButton, Action<VsFriendListItemInfo> onSelectedListItem)
    {
        Instance.Open(mode, onClickBackButton, onSelectedListItem);
    }

    public static void Hide(bool fadeout = true, float delay = 0.0f, Action onClosed = null)
    {
        Instance.Close(delay, fadeout, onClosed);
    }

    /// <summary>
    /// Looks up the panel and its list objects by name and hides the panel, so these objects must
    /// exist in the scene when this component awakes.
    /// </summary>
    private void Awake()
    {
        // シングルトン
        Instance = this;

        // UI部品
        goRootPanel = GameObject.Find("VsFriendSelectPanel");

        // リスト
        goListBase = goRootPanel.FindChild("VsFriendSelectList");
        goListPanel = goListBase.FindChild("ListPanel");
        goListRoot = goListPanel.FindChild("ListRoot");

        DrawUtil.Hide(goRootPanel);
    }

}
