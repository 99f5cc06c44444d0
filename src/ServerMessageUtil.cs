/*
 * Shows server-driven content to the player: web pages in an embedded web view panel, info and
 * activity lists in dialogs, present and invite code results, and prefilled support mails.
 * Campaign, Invite and InviteCode do not wait for a callback. They set the static updater and
 * successAction, and Update calls updater every frame until WaitForServerAccess sees the request
 * finish. Awake must run first, because it finds the web view panel and computes the margins that
 * every web view call uses. All state is static, so a newer request replaces the success action of
 * one still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ServerMessageUtil : MonoBehaviour
{
    private static ServerMessageUtil Instance;
    private static GameObject webViewPanel;
    private static string presentCode;
    /// <summary>
    /// Update calls this once per frame while it is non-null. The code requests set it to
    /// WaitForServerAccess, and it is cleared when the request ends with code 0 or with one of
    /// ErrorCodes.
    /// </summary>
    private static Action updater;
    /// <summary>
    /// Runs once, from WaitForServerAccess, when the pending request ends with error code 0.
    /// </summary>
    private static Action successAction;
    private static Action closeAction;
    /// <summary>
    /// True from ShowWebViewPanel or ShowWebViewPanelForRawData until CloseWebViewPanel; Update
    /// reads it to decide whether Escape closes the panel.
    /// </summary>
    public static bool webViewIsActive = false;
    /// <summary>
    /// Error codes that stop polling without running successAction; the error is reset so later
    /// requests do not see it.
    /// </summary>
    private static readonly int[] ErrorCodes = new int[]
    {
        3203,
        3204,
        3205,
        3206,
        3601,
        3602,
        3603,
        3701,
        3702,
        3703,
        3704,
        3705,
        3706,
        3707,
        3708,
        3709,
    };

    private static string infoText = string.Empty;
    private static string activityText = string.Empty;
    /// <summary>
    /// Info and activity texts are cached. A new fetch happens when the last fetch is more than a
    /// minute old, when the cached text is empty, or, for info only, when a refresh is forced.
    /// </summary>
    private static DateTime prevInfoGetTime = DateTime.Now;
    private static DateTime prevActivityGetTime = DateTime.Now;
    /// <summary>
    /// Web view insets in pixels, computed once in Awake from the screen size.
    /// </summary>
    private static int webViewMarginTopBottom = 0;
    private static int webViewMarginLeftRight = 0;

    #region Errors
    /// <summary>
    /// While the request is still in flight this returns at once. Code 0 stops polling and runs
    /// successAction; a code in ErrorCodes stops polling and resets the error; any other non-zero
    /// code leaves updater set, so the check repeats on the next frame.
    /// </summary>
    private static void WaitForServerAccess()
    {
        if (NetworkManager.IsCommunicating())
        {
            return;
        }

        int errorCode = NetworkManager.GetLastErrorCode();
        if (errorCode == 0)
        {
            updater = null;

            if (successAction != null)
            {
                successAction();
            }
        }
        else if (Array.Exists(ErrorCodes, code => code == errorCode))
        {
            updater = null;
            NetworkManager.ResetError();
        }
    }
    #endregion //Errors

    #region WebViewPanels
    public static void ShowSupport()
    {
        ShowWebViewPanel("http://game-site.example/sp/vssupport/");
    }

    public static void ShowBanchoTweets()
    {
        ShowWebViewPanel("http://www.game-site.example/sp/twall/");
    }

    public static void ShowEula()
    {
        ShowWebViewPanel(GetGcsUrl("StaticPages/eula.html"));
    }

    public static void ShowSyotori()
    {
        ShowWebViewPanel(GetGcsUrl("StaticPages/syotori.html"));
    }

    public static void ShowCredit()
    {
        ShowWebViewPanel(GetGcsUrl("StaticPages/credit.html"));
    }

    public static void ShowPlayVideo()
    {
        Application.OpenURL("https://play.lobi.co/app/YOUR_LOBI_APP_ID");
    }

    public static void ShowGachaVsInfo()
    {
        ShowWebViewPanel(GetGcsUrl("Pages/slot.html"));
    }

    public static void ShowBattleGuide()
    {
        ShowWebViewPanel(GetGcsUrl("StaticPages/guide.html"));
    }

    public static void ShowLpRewardInfo()
    {
        ShowWebViewPanel(GetGcsUrl("Pages/bp_point_reward.html"));
    }

    public static void ShowRankingMatchInfo(int leagueId)
    {
        // The page name embeds the id, e.g. leagueId 3 gives Pages/rankingreward3.html.
        ShowWebViewPanel(GetGcsUrl("Pages/rankingreward" + leagueId + ".html"));
    }

    public static void ShowClassGradeInfo(int classId)
    {
        ShowWebViewPanel(GetGcsUrl("StaticPages/class" + classId + ".html"));
    }

    public static void ShowLpRanking()
    {
        ShowWebViewPanel(GetGcsUrl("LpRanking/LP_Ranking.html"));
    }

    public static void ShowApRanking()
    {
        ShowWebViewPanel(GetGcsUrl("LpRanking/ap_ranking.html"));
    }
    public static void ShowTpRanking()
    {
        ShowWebViewPanel(GetGcsUrl("LpRanking/tp_ranking.html"));
    }

    /// お助けデュエルのヘルプ
    public static void ShowDuelHelp()
    {
        ShowWebViewPanel("https://storage.googleapis.com/bancho_prod_dl/Pages/duel.html");
    }

    /// 口先番長VS-静的ファイル配信-_
    private static string GetGcsUrl(string childPath = "")
    {
        // Joins the child path onto the Google Cloud Storage bucket base; an empty path gives the
        // bucket root.
        return "http://storage.googleapis.com/bancho_prod_dl/" + childPath;
    }
    #endregion //WebViewPanels

    #region Activity

    /// <summary>
    /// When it fetches, onFinish goes on to OnFinishGetInfo on success or is called directly on
    /// error; when the cache is used, it becomes the dialog's close callback.
    /// </summary>
    public static void OpenInfoDialog(bool isForceUpdate = false, Action onFinish = null)
    {
        // Example: a fetch 30 seconds ago with non-empty text and no force shows the cached
        // dialog, while a fetch 90 seconds ago triggers a new one.
        if (isForceUpdate || prevInfoGetTime < DateTime.Now.AddMinutes(-1) || infoText == string.Empty)
        {
            NetworkManager.GetInfo(() =>
            {
                if (NetworkManager.GetLastErrorCode() == 0)
                {
                    // A forced refresh becomes isSkipWhenEmpty, so nothing is shown when the
                    // server returns no entries.
                    OnFinishGetInfo(onFinish, isForceUpdate ? true : false);
                }
                else if (onFinish != null)
                {
                    onFinish();
                }
            }, true);
        }
        else
        {
            MessageDialog.OneButtonLong("お知らせ", infoText, "閉じる", onFinish, true);
        }
    }

    /// <summary>
    /// Needs the local dictionary database; without it, the user is led through a dictionary
    /// download instead of seeing the info.
    /// </summary>
    private static void OnFinishGetInfo(Action onFinish = null, bool isSkipWhenEmpty = false)
    {
        if (Database.CheckStored())
        {
            ShowInfoCommon("お知らせ", out infoText, NetworkManager.GetInformations(), onFinish, isSkipWhenEmpty);
            // The timestamp moves only after the entries are shown, so a failed fetch does not
            // start the one-minute cache window.
            prevInfoGetTime = DateTime.Now;
        }
        else
        {
            MessageDialog.Open("dlgDictionaryDownload", () =>
            {
                Dictionary.Uninitialize();
                // On Android the completion dialog's callback quits the application; on other
                // platforms it reopens the info dialog with a forced refresh, which passes
                // onFinish along again.
                if (Application.platform == RuntimePlatform.Android)
                {
                    Dictionary.Init(() =>
                    {
                        MessageDialog.Open("dlgDictionaryDownloadCompleteRestart", () => { Application.Quit(); });
                    });
                }
                else
                {
                    Dictionary.Init(() =>
                    {
                        MessageDialog.Open("dlgDictionaryDownloadComplete", () =>
                        {
                            OpenInfoDialog(true, onFinish);
                        });
                    });
                }
            });
        }
    }

    /// <summary>
    /// Uses the same one-minute cache as info, but prevActivityGetTime is set when the request is
    /// sent rather than when it succeeds, and there is no forced refresh; ResetActivity empties the
    /// text so the next open fetches.
    /// </summary>
    public static void OpenActivityDialog()
    {
        if (prevActivityGetTime < DateTime.Now.AddMinutes(-1) || activityText == string.Empty)
        {
            NetworkManager.GetPrivateInfo(NetworkManager.OnSuccess(() =>
            {
                ShowInfoCommon("アクティビティ", out activityText, NetworkManager.GetActivities());
            }), true);
            prevActivityGetTime = DateTime.Now;
        }
        else
        {
            MessageDialog.OneButtonLong("アクティビティ", activityText, "閉じる", closeAction, true);
        }
    }

    public static void ResetActivity()
    {
        activityText = string.Empty;
    }

    /// <summary>
    /// Calls onFinish before anything else, then turns the entries into dialog text or opens the
    /// first one in the web view. text is assigned on every normal return, and the caller's cache
    /// field receives it.
    /// </summary>
    private static void ShowInfoCommon(string title, out string text, NetworkManager.Information[] infos, Action onFinish = null, bool isSkipWhenEmpty = false)
    {
        if (onFinish != null)
        {
            onFinish();
        }

        // Ids are strings sorted numerically, and int.Parse throws on an id that is not an
        // integer. Example: ids "10" and "2" sort as 2, 10, whereas a string sort would put 10
        // first.
        infos = infos.OrderBy(info => int.Parse(info.id)).ToArray();
        text = string.Empty;
        if (infos.Length > 0)
        {
            if (!OpenWebViewInfo(infos))
            {
                // Each entry is prepended, so the dialog lists the highest id first: ids 1, 2, 3
                // give the texts 3, 2, 1, each followed by a blank line.
                foreach (NetworkManager.Information info in infos)
                {
                    text = info.text + "\n\n" + text;
                }
                isSkipWhenEmpty = false; //テキスト内容がある為、お知らせが表示される
            }
        }
        else
        {
            // With no entries the text says there is nothing for this title; it is shown unless
            // isSkipWhenEmpty is set.
            text = string.Format("現在、{0}はありません。", title);
        }

        // When the web view opened, text stays empty, so no dialog appears and the cache stays
        // empty, which makes the next open fetch again.
        if (text != string.Empty && !isSkipWhenEmpty)
        {
            MessageDialog.OneButtonLong(title, text, "閉じる", null, true);
        }
    }

    /// <summary>
    /// Looks only at the first entry after sorting. When its text contains "http" after position 0,
    /// everything from that point on is browsed as the address.
    /// </summary>
    static bool OpenWebViewInfo(NetworkManager.Information[] infos)
    {
        if (infos[0].text.IndexOf("http") > 0)
        {
            ShowWebViewPanel(infos[0].text.Substring(infos[0].text.IndexOf("http")), false);
            return true;
        }

        return false;
    }

    #endregion //Activity

    #region code

    /// <summary>
    /// Checks a present code locally before sending it. Blank input is ignored. A code whose first
    /// two characters match a prefix stored under jizenCode is refused, and any other code must
    /// parse as a long and pass CodeCheck. Either refusal reopens the code input with Campaign as
    /// the callback.
    /// </summary>
    public static void Campaign(string code)
    {
        if (string.IsNullOrEmpty(code.Trim()))
        {
            return;
        }

        if (GameManager.PrefsHasKey("jizenCode"))
        {
            List<string> jizenCode = new List<string>(GameManager.PrefsGet<string[]>("jizenCode"));
            // A code shorter than two characters skips the prefix check.
            if (code.Length >= 2 && jizenCode.Contains(code.Substring(0, 2)))
            {
                MessageDialog.Open("dlgErrorEntryCodeReceived", () =>
                {
                    InputDialog.CodeInput(Campaign);
                });
                return;
            }
        }

        long codeValue;
        if (long.TryParse(code, out codeValue) && CodeCheck.Verify(codeValue))
        {
            // Kept so that ShowPresentMessage can record its prefix after the server accepts it.
            presentCode = code;
            NetworkManager.Campaign(code, false, null, true);
            // The result arrives through polling: Update calls WaitForServerAccess each frame
            // until the request finishes.
            updater = WaitForServerAccess;
            successAction = () =>
            {
                if (NetworkManager.GetLastErrorCode() == 0)
                {
                    ShowPresentMessage();
                    TopMenu.NeedUpdateInbox();
                }
                else
                {
                    InputDialog.CodeInput(Campaign);
                }
            };
        }
        else
        {
            MessageDialog.Open("dlgErrorEntryCodeInput", () =>
            {
                InputDialog.CodeInput(Campaign);
            });
        }
    }

    /// <summary>
    /// Appends the accepted code's first two characters to the stored prefix list, which Campaign
    /// then uses to refuse later codes with the same prefix, and shows the server's message.
    /// </summary>
    private static void ShowPresentMessage()
    {
        List<string> jizenCode = GameManager.PrefsHasKey("jizenCode") ? new List<string>(GameManager.PrefsGet<string[]>("jizenCode")) : new List<string>();
        jizenCode.Add(presentCode.Substring(0, 2));
        GameManager.PrefsSet("jizenCode", jizenCode.ToArray());
        MessageDialog.OneButtonLong("プレゼント", NetworkManager.GetMessage(), "閉じる");
    }

    #endregion //code

    #region invite

    /// <summary>
    /// Asks the server for this player's invite code; the analytics event and the dialog only
    /// happen after a result of 0.
    /// </summary>
    public static void Invite()
    {
        NetworkManager.Invite(null, true);
        updater = WaitForServerAccess;
        successAction = () =>
        {
            if (NetworkManager.GetLastErrorCode() == 0)
            {
                Analyzer.TrackEvent(Analyzer.Category.Menu, "InviteCode_Output");
                ShowInviteMessage();
            }
        };
    }

    private static void ShowInviteMessage()
    {
        MessageDialog.OneButtonLong("招待コード", NetworkManager.GetMessage(), "閉じる");
    }

    /// <summary>
    /// Only blank input is rejected locally. On success it logs an analytics event, shows the
    /// server message and flags the inbox for an update.
    /// </summary>
    public static void InviteCode(string code)
    {
        if (string.IsNullOrEmpty(code.Trim()))
        {
            return;
        }

        NetworkManager.InviteCode(code, null, true);
        updater = WaitForServerAccess;
        successAction = () =>
        {
            if (NetworkManager.GetLastErrorCode() == 0)
            {
                Analyzer.TrackEvent(Analyzer.Category.Menu, "InviteCode_Input");
                ShowInviteCodeMessage();
                TopMenu.NeedUpdateInbox();
            }
            else
            {
                InputDialog.CodeInput(InviteCode);
            }
        };
    }

    private static void ShowInviteCodeMessage()
    {
        MessageDialog.OneButtonLong("招待コード入力", NetworkManager.GetMessage(), "閉じる");
    }

    #endregion //invite

    #region gem

    /// <summary>
    /// The server's raw text is rendered as HTML in the web view through a temporary file.
    /// </summary>
    public static void OpenGemTradeHistoryDialog()
    {
        NetworkManager.GetGemInfo(NetworkManager.OnSuccess(() =>
        {
            ShowWebViewPanelForRawData(NetworkManager.GetRawText());
        }), true);
    }

    #endregion //gem

    #region Mail

    /// <summary>
    /// Prefills the support id, device model and OS. Without a player name, the body asks the user
    /// to write their nickname; otherwise it already contains the name.
    /// </summary>
    public static void ShowSupportMail()
    {
        string subject = "口先番長VSお問い合わせ";
        string body;
        if (string.IsNullOrEmpty(GameManager.player.GetName()))
        {
            body = string.Format("口先番長VS\n\nサポートID:[{0}]\n-------------------------------------------------\n下記を記載して下さい。\n＜ユーザー名(ニックネーム)＞※必須\n\n＜発生日時＞\n\n＜内容＞\n\n\n\n＜端末情報＞\n{1}\n{2}\n-------------------------------------------------"
                , GameManager.player.supportId
                , SystemInfo.deviceModel
                , SystemInfo.operatingSystem);
        }
        else
        {
            body = string.Format("口先番長VS\n\nサポートID:[{0}]\nニックネーム:[{1}]\n-------------------------------------------------\nここから下にお問い合わせ内容を記載して下さい。\n＜発生日時＞\n\n\n＜内容＞\n\n\n\n＜端末情報＞\n{2}\n{3}\n-------------------------------------------------"
                , GameManager.player.supportId
                , GameManager.player.GetName()
                , SystemInfo.deviceModel
                , SystemInfo.operatingSystem);
        }

        string to = "support@game-site.example";

        WebView.SendMail(to, subject, body);
    }

    /// <summary>
    /// The recipient is empty, so the user addresses the mail; the body carries the support id and
    /// the password and expiry currently held by NetworkManager.
    /// </summary>
    public static void ShowRestorePasswordMail()
    {
        string subject = "「口先番長VS」データ引き継ぎコード発行";
        string body = string.Format("■引き継ぎ画面にて下記コードを入力することでデータを引き継ぎ可能です。\n\t※パスワードの有効期限は発行から1週間です。\n\n・サポートID\n{0}\n・パスワード\n{1}\n・引き継ぎ期間\n{2}まで\n\n■引き継ぎ方法\n\n①データの移行先となる新しい端末側に「口先番長VS」をインストールします。\n②初回起動時に「データ引き継ぎ」を選択します。\n③上記、サポートIDとパスワードを入力します。\n④確認画面で自分のデータに間違いがないか確認した上で、「はい」を押せば移行完了です。\n\nご不明な点がございましたら、サポートまでお問い合わせ下さい。\nhttp://www.game-site.example/pc/vssupport/\n"
            , GameManager.player.supportId
            , NetworkManager.Password
            , NetworkManager.Expires);

        string to = string.Empty;

        WebView.SendMail(to, subject, body);
    }

    #endregion //Mail

    #region WebViewPanel

    /// <summary>
    /// Requires Awake to have run, since webViewPanel and the margins come from it. InputCanceler
    /// briefly blocks input while the panel fades in.
    /// </summary>
    public static void ShowWebViewPanel(string url, bool openInEditor = true)
    {
        InputCanceler.SetActive(0.1f);
        webViewPanel.SetActive(true);
        DrawUtil.FadeIn(webViewPanel);
        WebView.Browse(url, webViewMarginLeftRight, webViewMarginTopBottom, webViewMarginLeftRight, webViewMarginTopBottom);
        webViewIsActive = true;
    }

    public static void ShowWebViewPanelForRawData(string htmlRawText)
    {
        InputCanceler.SetActive(0.1f);
        webViewPanel.SetActive(true);
        DrawUtil.FadeIn(webViewPanel);
        // Same sequence as ShowWebViewPanel, but the content is given as HTML text under a
        // temporary file name instead of an address.
        WebView.BrowseTemporary(htmlRawText, "gemTradeHist.html", true, webViewMarginLeftRight, webViewMarginTopBottom, webViewMarginLeftRight, webViewMarginTopBottom);
        webViewIsActive = true;
    }

    /// <summary>
    /// Replaces the current page with a blank one, then hides the native view, fades out the panel
    /// and blocks input for longer than on open.
    /// </summary>
    public void CloseWebViewPanel()
    {
        string commonEmptyHtmlText = "<html>\n<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />\n<title></title>\n</body>\n</html>\n";
        WebView.BrowseTemporary(commonEmptyHtmlText, "_blank.html", false, webViewMarginLeftRight, webViewMarginTopBottom, webViewMarginLeftRight, webViewMarginTopBottom);

        WebView.GetInstance().SetVisibility(false);
        DrawUtil.FadeOut(webViewPanel);
        InputCanceler.SetActive(0.2f);
        webViewIsActive = false;
    }

    public void OnClickBackButton()
    {
        // Passes the same margins again, so the view keeps its placement while it goes back in
        // history.
        WebView.BrowseBack(webViewMarginLeftRight, webViewMarginTopBottom, webViewMarginLeftRight, webViewMarginTopBottom);
    }
    #endregion //WebViewPanel

    /// <summary>
    /// Drives polling of pending server requests. It closes the web view on Escape, which Unity
    /// also reports for the Android back button, but only when no dialog is open and input is not
    /// blocked.
    /// </summary>
    private void Update()
    {
        if (updater != null)
        {
            updater();
        }

        if (Input.GetKeyDown(KeyCode.Escape) && webViewIsActive
            && !MessageDialog.isAnyDialogActive() && !InputCanceler.IsActive())
        {
            CloseWebViewPanel();
        }
    }

    #region Input
    /// <summary>
    /// Finds the panel and hides it, then sizes the web view. When height divided by width is below
    /// 1.5 it uses 88.888% of the screen width, otherwise the full width; the height is 1.25 times
    /// that width, centred vertically.
    /// </summary>
    void Awake()
    {
        Instance = this;
        webViewPanel = GameObject.Find("WebViewPanel");
        webViewPanel.SetActive(false);
        int width;
        if ((float)Screen.height / Screen.width < 1.5f)
        {
            width = (int)(Screen.width * 0.88888f); //16:9 canvasにはみ出さないギリギリ
        }
        else
        {
            width = (int)(Screen.width * 1.0f);
        }

        // Example 1080x1920: ratio 1.78, width 1080, left/right 0, top/bottom (1920 - 1350) / 2 -
        // 1 = 284. Example 1536x2048: ratio 1.33, width 1365, left/right 171 / 2 = 85 by integer
        // division, top/bottom (2048 - 1706) / 2 - 1 = 170.
        webViewMarginLeftRight = Mathf.FloorToInt((Screen.width - width) / 2);
        webViewMarginTopBottom = Mathf.FloorToInt((Screen.height - (Mathf.Floor(width * 1.25f))) / 2); //横フル幅に対しアスペクト4:5の高さにしているので、width = 横幅 / 上下幅 はほぼ4 / 5
        webViewMarginTopBottom -= 1;
    }

    /// <summary>
    /// Checksum on numeric codes: the last decimal digit must equal a digit derived from the
    /// remaining digits.
    /// </summary>
    private static class CodeCheck
    {
        public static bool Verify(long value)
        {
            long lastValue = value % 10;
            value /= 10;
            long sum = GetSumBytes(value, 16);
            return lastValue == sum;
        }

        /// <summary>
        /// Runs exponent + 1 rounds, which is 17 for 16. Each round adds (val % 255) XOR 255, which
        /// equals 255 minus the remainder, then divides val by 256. Example 12347: last digit 7,
        /// rest 1234; the rounds add 41, then 251 for 4, then fifteen times 255 for 0, total 4117,
        /// and 4117 % 10 = 7, so it verifies, while 12345 does not.
        /// </summary>
        private static long GetSumBytes(long val, int exponent)
        {
            long sum = 0;
            for (int i = 1; i < exponent + 2; i++)
            {
                sum += (val % 255) ^ 255;
                val /= 256;
            }
            return sum % 10;
        }
    }
    #endregion //Input
}
