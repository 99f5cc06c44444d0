/*
 * Shows the player's word book next to the list of words they have been asked, and lets them add
 * or remove words from the book. OnEnable sets up the shared static list, blocks input and
 * requests the history. On success, SetupList loads the list, and OnLoad fills its special side
 * from the editing word book and its normal side from the history. Each add or remove updates the
 * editing WordBook, rebuilds it from the special items and sets isChanged. BackButtonClick saves
 * only when isChanged is set. SetEditingWordBookIndex must be called before the screen opens,
 * because every lookup goes through editingWordBookIndex.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// カスタム単語帳
/// </summary>
internal class MyWordInfo : WordInfo
{
    /// <summary>
    /// How many times this word has been used, read from the editing word book; 0 when the book
    /// does not hold the word.
    /// </summary>
    public int count;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public MyWordInfo(string yomi)
    {
        var player = GameManager.player;
        this.yomi = yomi;
        id = Dictionary.GetId(yomi);
        ruby = player.HowDoYouRead(id);
        word = player.HowDoYouSay(id);
        // Depends on editingWordBookIndex, so items built before the index is set read the counts
        // of a different book.
        count = WordHistoryVs.GetEditingWordBook().GetUsedCount(yomi);
        score = Score.Calc(player, yomi, true, null, 0);
    }

    public override string ToString()
    {
        return NetworkManager.ToJson(this);
    }
}

/// <summary>
/// 使った単語リスト（vs）
/// </summary>
public class WordHistoryVs : MonoBehaviour
{
    public GameObject wordListItemPrefab;

    private enum SortBy
    {
        Score, Text, Count, MaxCount
    }

    /// <summary>
    /// Static, so the chosen book index stays set across openings of the screen until
    /// SetEditingWordBookIndex changes it.
    /// </summary>
    private static int editingWordBookIndex;
    /// <summary>
    /// Reset in OnEnable and set by UpdateWordInfoCommon; BackButtonClick saves to the server only
    /// when it is true.
    /// </summary>
    private static bool isChanged;

    /// <summary>
    /// Static and shared by every instance; the special items are the registered words, and the
    /// normal items are the words from the history.
    /// </summary>
    private static readonly ListViewFav<ListViewItemFav<MyWordInfo>> ListView = new ListViewFav<ListViewItemFav<MyWordInfo>>();
    private static SortBy sortBy = SortBy.Score;

    private static readonly Color HalfGray = new Color(0.25f, 0.25f, 0.25f);

    /// <summary>
    /// Higher baseScore comes first; for example, 30 against 50 gives 20, so the 50-point item
    /// sorts ahead.
    /// </summary>
    private static readonly System.Comparison<ListViewItemFav<MyWordInfo>> SortByScore = (a, b) => b.item.score.baseScore - a.item.score.baseScore;
    private static readonly System.Comparison<ListViewItemFav<MyWordInfo>> SortByText = (a, b) => string.Compare(a.item.yomi, b.item.yomi);
    /// <summary>
    /// Higher use count comes first, in the same way as SortByScore.
    /// </summary>
    private static readonly System.Comparison<ListViewItemFav<MyWordInfo>> SortByCount = (a, b) => b.item.count - a.item.count;

    /// <summary>
    /// Runs each comparison in turn and returns the first non-zero result, so later entries only
    /// break ties. For example, with Score then Text, two 40-point items are ordered by yomi.
    /// </summary>
    private static readonly System.Func<ListViewItemFav<MyWordInfo>, ListViewItemFav<MyWordInfo>, System.Comparison<ListViewItemFav<MyWordInfo>>[], int> Sorts = (a, b, sortList) =>
    {
        foreach (var sort in sortList)
        {
            var r = sort(a, b);
            if (r != 0)
            {
                return r;
            }
        }
        return 0;
    };

    /// <summary>
    /// 編集対象の単語本を決める
    /// </summary>
    public static void SetEditingWordBookIndex(int index)
    {
        editingWordBookIndex = index;
    }

    /// <summary>
    /// 編集対象の単語本を返す
    /// </summary>
    public static WordBook GetEditingWordBook()
    {
        return GameManager.playerVs.GetWordBook(editingWordBookIndex);
    }

    /// <summary>
    /// 編集対象の単語本を更新する
    /// </summary>
    private static void SetEditingWordBook()
    {
        // Rebuilds the stored book from the special items in their current list order, keeping
        // only the title. Each use count starts from the value WordBook.Add gives.
        GameManager.playerVs.SetWordBook(new WordBook(ListView.GetSpecialItems().Select(item => item.item.yomi)) { Title = GetEditingWordBook().Title}, editingWordBookIndex);
    }

    //-------------------------------------------------------------------------
    // Events
    // ・ソートボタン / 左ボタン / 右ボタン
    //-------------------------------------------------------------------------

    public void OnTapSortButton()
    {
        // MaxCount is 3, so the mode cycles Score, Text, Count and back to Score, and it never
        // lands on MaxCount.
        sortBy = (SortBy)(((int)sortBy + 1) % (int)SortBy.MaxCount);
        ListView.Update(true, true);
        GameManager.PlaySFX("se_sys_kettei02");
    }

    public void OnTapModeButtonLeft()
    {
        OnTapModeButtonCommon(ListViewDouble<ListViewItemFav<MyWordInfo>>.Mode.Normal);
    }

    public void OnTapModeButtonRight()
    {
        OnTapModeButtonCommon(ListViewDouble<ListViewItemFav<MyWordInfo>>.Mode.Special);
    }

    /// <summary>
    /// Called from the dialog and from the list's fav icon. A new registration is refused with a
    /// dialog once the special list has reached the Vs slot count.
    /// </summary>
    public static void OnTapFavButtonInWordInfo()
    {
        if (ListView.Selected.isFav)
        {
            DelFavAndUpdateWordInfo();
        }
        else
        {
            if (ListView.GetSpecialItems().Count >= PlayerVs.GetWordSlotNumVs())
            {
                MessageDialog.Open("dlgVsWordFull");
            }
            else
            {
                AddFavAndUpdateWordInfo();
            }
        }
    }

    private static void OnTapModeButtonCommon(ListViewDouble<ListViewItemFav<MyWordInfo>>.Mode mode)
    {
        // Tapping the button that is already active skips the toggle and redraw but still plays
        // the sound.
        if (ListView.mode != mode)
        {
            ListView.ToggleMode();
            ListView.Update(true, true);
        }
        GameManager.PlaySFX("se_sys_kettei02");
    }

    private static void AddFavAndUpdateWordInfo()
    {
        ListView.Fav();
        UpdateWordInfoCommon();
    }

    private static void DelFavAndUpdateWordInfo()
    {
        ListView.UnFav();
        UpdateWordInfoCommon();
    }

    /// <summary>
    /// The book is rebuilt before the redraw, so the button label and the stored book match the
    /// special list after Fav or UnFav.
    /// </summary>
    private static void UpdateWordInfoCommon()
    {
        SetEditingWordBook();
        if (WordInfoDialog.isActive)
        {
            WordInfoDialog.Close();
        }
        ListView.Update(false, true);
        isChanged = true;
    }

    private static void BackButtonClick()
    {
        if (isChanged)
        {
            // The analytics event is sent only from the save's success callback.
            NetworkManager.SaveWordsVs(NetworkManager.OnSuccess(() => Analyzer.TrackEvent(Analyzer.Category.Menu, "WordBook")), true);
        }
        // The screen changes right away and does not wait for the save to finish.
        SceneManager.Transit("VGoToTopMenu");
        InputCanceler.SetActiveInTransit();
        MenuHeader.headerIsEnable = false;
    }

    /// <summary>
    /// Returns the editing book's word count and the Vs slot count as strings, in that order.
    /// </summary>
    private static string[] GetDialogParam()
    {
        return new string[]
        {
            GetEditingWordBook().ToArray().Count().ToString(),
            PlayerVs.GetWordSlotNumVs().ToString()
        };
    }

    private static void WebSearchButtonClick()
    {
        // The selected item's displayed word is URL-escaped and appended as the search query.
        ServerMessageUtil.ShowWebViewPanel("https://www.google.co.jp/search?q=" + WWW.EscapeURL(ListView.Selected.item.word), true);
        GameManager.PlaySFX("se_sys_kettei02");
    }

    //-------------------------------------------------------------------------
    // ListView Callbacks
    //-------------------------------------------------------------------------

    private static void OnLoad()
    {
        //-------------------------------------------------------------------------
        // 登録単語一覧を更新
        //-------------------------------------------------------------------------

        var wordBook = GetEditingWordBook().ToArray().ToArray();

        // Registered words go in first with isFav set, because the history loop below works out
        // each history item's flag by looking in this special list.
        for (var i = 0; i < wordBook.Count(); i++)
        {
            var word = new MyWordInfo(wordBook[i]);
            ListView.AddSpecialItem(new ListViewItemFav<MyWordInfo>
            {
                idx = i,
                isFav = true,
                item = word,
                onUpdate = UpdateItem,
                onFav = (item) => OnFav(item),
                onUnFav = (item) => OnUnFav(item),
            });
        }

        //-------------------------------------------------------------------------
        // 出題された単語一覧を更新
        //-------------------------------------------------------------------------

        var histories = GameManager.WordHistoryVs.GetHistories();
        // Distinct keeps the first occurrence of each yomi, so the order of the histories is kept
        // and repeats are dropped.
        var historyYomis = histories.Select(i => i.yomi).Distinct().ToArray();

        // At most Player.GetWordSlotMax() history words are shown; for example, 150 distinct words
        // with a maximum of 100 leaves 100 items.
        var min = Mathf.Min(historyYomis.Length, Player.GetWordSlotMax());
        for (var i = 0; i < min; i++)
        {
            var yomi = historyYomis[i];
            var isFav = ListView.IsFav(fav => fav.item.yomi == yomi);
            var word = new MyWordInfo(yomi);

            ListView.AddNormalItem(new ListViewItemFav<MyWordInfo>
            {
                idx = i,
                isFav = isFav,
                item = word,
                onUpdate = UpdateItem,
                onFav = (item) => OnFav(item),
                onUnFav = (item) => OnUnFav(item),
            });
        }
    }

    private static void UpdateButtons()
    {
        var footer = GameObject.Find("HistoryListFramePanel/Footer");
        // MaxCount is never reached by the cycle, so the last branch only stands for Count.
        footer.SetLabel("SortMode", sortBy == SortBy.Score ? "得点順" : sortBy == SortBy.Text ? "50音順" : "使用回数順");

        var leftButton = GameObject.Find("Header/LeftButton");
        var rightButton = GameObject.Find("Header/RightButton");
        leftButton.SetSprite(ListView.IsNormalMode() ? "028_TapButton_Base_ON" : "028_TapButton_Base_OFF");
        rightButton.SetSprite(ListView.IsNormalMode() ? "028_TapButton_Base_OFF" : "028_TapButton_Base_ON");
        leftButton.SetLabelColor("Label", ListView.IsNormalMode() ? Color.white : HalfGray);
        rightButton.SetLabelColor("Label", ListView.IsNormalMode() ? HalfGray : Color.white);
        rightButton.SetSprite("FavIcon", ListView.IsNormalMode() ? "028_TapButtonIcon_Favorite_ON" : "028_TapButtonIcon_Favorite_OFF");
        // Shows the registered count against the slot limit, for example 12/30.
        rightButton.SetLabel("Label", string.Format("登録単語 {0}/{1}", ListView.GetSpecialItems().Count, PlayerVs.GetWordSlotNumVs()));
    }

    private static void UpdateItem(ListViewItemFav<MyWordInfo> item, GameObject normalGo)
    {
        normalGo.SetLabel("Info/Ruby", item.item.ruby);
        normalGo.SetLabel("Info/Text", item.item.word);
        normalGo.SetLabel("Info/Score", string.Format("{0}点", item.item.score.baseScore));
        // The use count is shown only on the registered-word side.
        normalGo.SetLabel("Info/WordCount", ListView.IsNormalMode() ? string.Empty : string.Format("{0}回使用", item.item.count));
        normalGo.SetSprite("FavIcon", item.isFav ? "029_FavoriteMark_1" : "029_FavoriteMark_0");
    }

    /// <summary>
    /// Adds the yomi to the stored book first, and only then updates the list items.
    /// </summary>
    private static void OnFav(MyWordInfo item)
    {
        GetEditingWordBook().Add(item.yomi);
        if (ListView.IsNormalMode())
        {
            // 出題履歴の場合はカスタム単語帳に単語を追加する
            var word = new MyWordInfo(item.yomi);
            // Adding from the history side appends a new registered item at the end, using the
            // current special count as its idx.
            ListView.AddSpecialItem(new ListViewItemFav<MyWordInfo>
            {
                idx = ListView.GetSpecialItems().Count,
                isFav = true,
                item = word,
                onUpdate = UpdateItem,
                onFav = (temp) => OnFav(temp),
                onUnFav = (temp) => OnUnFav(temp),
            });
        }
        else
        {
            // カスタム単語帳の場合は表示順を変えない
        }
    }

    /// <summary>
    /// Runs in either mode. On the registered side it also clears the flag on matching history
    /// items, so they no longer show as registered.
    /// </summary>
    private static void OnUnFav(MyWordInfo item)
    {
        GetEditingWordBook().Remove(item.yomi);
        if (!ListView.IsNormalMode())
        {
            // 出題履歴に単語があれば登録フラグを外しておく
            var normalItems = ListView.GetNormalItems();
            foreach (var normalItem in normalItems.Where(i => i.item.yomi == item.yomi))
            {
                normalItem.isFav = false;
            }
        }

        // カスタム単語帳から検索して削除
        var specialItems = ListView.GetSpecialItems();
        // The matches are copied with ToArray before removal, so the special list is not changed
        // while it is being enumerated, and every duplicate entry for the yomi is removed.
        var found = specialItems.Where(i => i.item.yomi == item.yomi).ToArray();
        foreach (var specialItem in found)
        {
            ListView.GetSpecialItems().Remove(specialItem);
        }
    }

    /// <summary>
    /// Refreshes the header and footer, then sorts by the chosen key with the other two keys as
    /// tie-breakers; the Count case tie-breaks by score and then by text.
    /// </summary>
    private static void OnUpdate()
    {
        UpdateButtons();

        switch (sortBy)
        {
            case SortBy.Score: ListView.Sort((a, b) => Sorts(a, b, new[] { SortByScore, SortByText, SortByCount })); break;
            case SortBy.Text:  ListView.Sort((a, b) => Sorts(a, b, new[] { SortByText, SortByScore, SortByCount })); break;
            case SortBy.Count: ListView.Sort((a, b) => Sorts(a, b, new[] { SortByCount, SortByScore, SortByText })); break;
        }
    }

    private void OnOpen(ListViewItemFav<MyWordInfo> selected)
    {
        RaycastHit hit;
        var ray = DrawUtil.mainCamera.ScreenPointToRay(Input.mousePosition);

        // The tap's screen half decides which hidden button is tested: the fav icon on the left,
        // or the web-search button on the right.
        if (Input.mousePosition.x < Screen.width * 0.5f)
        {
            // 左側の登録/解除ボタンがあったら処理を行う
            var infoButtonCol = UIButton.current.transform.FindChild("ListItem/Normal/FavIcon").GetComponent<BoxCollider>();
            // The collider is turned on only around the Raycast, since Collider.Raycast does not
            // hit a disabled collider, and it is turned off again right after.
            infoButtonCol.enabled = true;
            var isHit = infoButtonCol.Raycast(ray, out hit, 100.0f);
            infoButtonCol.enabled = false;
            if (isHit)
            {
                // The fav handler acts on ListView.Selected, not on the selected argument.
                OnTapFavButtonInWordInfo();
                GameManager.PlaySFX("se_sys_kettei02");
                return;
            }
        }
        else
        {
            // 右側の Web 検索ボタンがあったら処理を行う
            var wsButtonCol = UIButton.current.transform.FindChild("ListItem/Normal/WebSearchButton").GetComponent<BoxCollider>();
            wsButtonCol.enabled = true;
            var isHit = wsButtonCol.Raycast(ray, out hit, 100.0f);
            wsButtonCol.enabled = false;
            if (isHit)
            {
                WebSearchButtonClick();
                return;
            }
        }

        // A tap that misses both buttons opens the word dialog, which is told the item's fav state
        // and whether the registered side is showing.
        WordInfoDialog.Open(selected.item.yomi, true, selected.isFav, OnTapFavButtonInWordInfo, !ListView.IsNormalMode());
        GameManager.PlaySFX("se_sys_kettei02");
    }

    //-------------------------------------------------------------------------
    // Unity methods
    //-------------------------------------------------------------------------

    private void Awake()
    {
        // ListView is static, so these handlers are added to it again each time a new instance
        // wakes.
        ListView.OnUpdate += OnUpdate;
        ListView.OnOpen += OnOpen;
        ListView.OnLoad += OnLoad;
    }

    private void OnEnable()
    {
        ListView.scrollView = GameObject.Find("HistoryListPanel").GetComponent<UIScrollView>();
        ListView.listRoot = GameObject.Find("HistoryListPanel/Root");

        // Creates up to Player.GetWordSlotMax() rows. Each row's base sprite is numbered from the
        // book index plus one, in two digits, so index 0 gives a name ending in 01.
        ListView.Initialize(Player.GetWordSlotMax(), (idx) =>
        {
            var go = Instantiate(wordListItemPrefab, Vector3.zero, new Quaternion()) as GameObject;
            go.SetSprite("Normal/Base", "161_Mytango_TangoListBase_" + (1 + editingWordBookIndex).ToString("00"));
            return go;
        }, 640.0f, 110.0f, 110.0f, "Normal/Base", PlayerVs.GetWordSlotNumVs);

        MenuHeader.headerIsEnable = false;
        MenuHeader.ShowPlayerStatus();

        // ヘッダ等の文字列等を取得する
        MenuHeader.SetHeader("017_MenuLabel_TangochoMy", "017_MenuLabelImage_Tangocho");
        MenuHeader.SetHeaderSubText(DrawUtil.GetWordBookTitle(GameManager.playerVs, editingWordBookIndex));
        MenuHeader.ShowHeader();
        MenuHeader.SetBackButtonDelegate(BackButtonClick);

        // 背景
        BgManager.SetBgImage("161_Mytango_BG_" + (1 + editingWordBookIndex).ToString("00"));

        // BGM
        TopMenu.PlayBGM();

        // 操作停止 → 単語履歴取得
        InputCanceler.SetActive(true);
        // Cleared before the history request, so only edits made during this visit cause a save.
        isChanged = false;
        // SetupList runs only on success, so input stays blocked if the request fails.
        NetworkManager.WordHisVs(NetworkManager.OnSuccess(SetupList), true);
    }

    // ファイルのロードに成功したときだけ実行される
    private void SetupList()
    {
        // データをインターフェイスに乗せる
        ListView.Load();
        // Runs after Load so the first draw uses the loaded items; input is let through again only
        // after this.
        ListView.Update(true, false);

        // 操作再開
        InputCanceler.SetActive(false);
    }

    private void OnDisable()
    {
        // Resets the shared list's scrolling when the screen is disabled.
        ListView.ResetScrollView();
    }
}
