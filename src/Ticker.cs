/*
 * Downloads a list of ticker messages, each with a start and an expiry time, and hands them out
 * one at a time. After Init, the component's Update polls on a timer. The first request goes out
 * on the next frame, and later requests follow after 180 seconds on success or 30 seconds on
 * failure. No request is sent while more than 10 valid entries are stored. GetText removes and
 * returns the first stored message, but only after all tutorial scenarios have ended.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class Ticker : MonoBehaviour
{
    /// <summary>
    /// Poll intervals in seconds: the normal wait and the shorter retry wait after a failed
    /// request.
    /// </summary>
    private const float DEFAULT_INTERVAL = 180f;
    private const float SHORT_INTERVAL = 30f;

    public class TickerInfo
    {
        public DateTime startDate;
        public DateTime expireDate;
        public string text;

        public TickerInfo(DateTime _start, DateTime _expire, string _text)
        {
            startDate = _start;
            expireDate = _expire;
            text = _text;
        }
    }

    /// <summary>
    /// Static message list; CleanUpServerInfoList replaces it with a filtered copy rather than
    /// editing it in place.
    /// </summary>
    private static List<TickerInfo> infos = new List<TickerInfo>();
    /// <summary>
    /// Chosen once at static initialization: the "tickerinfo.txt" file when the connecting host
    /// contains "prod", otherwise "tickerinfo_test.txt".
    /// </summary>
    private static string url = "https://downloads.example/ClientData/" +
        (NetworkManager.GetConnectingHost().Contains("prod") ? "tickerinfo.txt" : "tickerinfo_test.txt");

    /// <summary>
    /// Starts at 0, so the first Update after Init sends a request right away.
    /// </summary>
    private static float serverAccessInterval = 0f;
    private float delta = 0f;
    private static bool isStarted = false;
    /// <summary>
    /// Set while a request is pending; Update pauses until OnRequestFinished clears it, so requests
    /// never overlap.
    /// </summary>
    private static bool isCommunicating = false;

    private void Update()
    {
        // Because delta does not advance during a request, the next interval is counted from when
        // the response arrives.
        if (!isStarted || isCommunicating) return;
        delta += Time.deltaTime;
        if (delta > serverAccessInterval)
        {
            GetDataFromServer();
            delta = 0f;
        }
    }

    public static void Init()
    {
        isStarted = true;
    }

    private static void GetDataFromServer()
    {
         // Expired entries are pruned first, so only still-valid entries count toward the limit of
         // more than 10 (11 or more).
         CleanUpServerInfoList();

        // 10件より多くストックがあったらGETリクエストを出さない

        if (infos.Count > 10){
            serverAccessInterval = DEFAULT_INTERVAL;
            return;
        }

        var request = new BestHTTP.HTTPRequest(new Uri(url), OnRequestFinished);
        request.Send();
        isCommunicating = true;
    }

    /// <summary>
    /// Callback for the request: res is checked for null before it is used, and success or failure
    /// sets the next poll interval.
    /// </summary>
    private static void OnRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res)
    {
        if (res != null)
        {
            Debug.Log(string.Format("TICKER INFO: UpdateDate: {0} CacheControl: {1}",
                res.GetFirstHeaderValue("date"),
                res.GetFirstHeaderValue("cache-control")));
        }

        if (res != null && res.IsSuccess)
        {
            // A successful response replaces the whole list instead of adding to it.
            infos.Clear();
            Action<IEnumerable<string>> addRow = delegate(IEnumerable<string> cols)
            {
                // Each row needs at least three columns: start date, expiry date, text;
                // a row with fewer columns or an unparsable date is skipped.
                var arr = cols.ToArray();
                DateTime start, expire;
                if (arr.Length < 3 || !DateTime.TryParse(arr[0], out start) || !DateTime.TryParse(arr[1], out expire)) return;
                string text = arr[2];
                infos.Add(new TickerInfo(start, expire, text));
            };
            // The body text and addRow are passed together to GameManager.InitFromText.
            GameManager.InitFromText(res.DataAsText, addRow);
            // Drops rows that are already expired or not started yet, so the list holds only
            // messages that can be shown now.
            CleanUpServerInfoList();

            serverAccessInterval = DEFAULT_INTERVAL;
        }
        else
        {
            serverAccessInterval = SHORT_INTERVAL;
        }

        isCommunicating = false;
    }

    /// <summary>
    /// Both comparisons are strict, so an entry whose start time equals the current time is dropped
    /// until a later pass.
    /// </summary>
    private static void CleanUpServerInfoList()
    {
        // 有効期限切れの / 表示開始時刻前の情報を削除
        infos = infos.Where(t => t.expireDate > DateTime.Now && t.startDate < DateTime.Now).ToList();
    }

    /// <summary>
    /// Each message is handed out once, from the front of the list; an empty string means there is
    /// nothing to show or the tutorials are not finished.
    /// </summary>
    public static string GetText()
    {
        if (!VsScenario.IsEndAllTutorialScenarios()) return string.Empty;
        string text = string.Empty;
        if (infos.Count > 0)
        {
            text = infos[0].text;
            infos.RemoveAt(0);
        }
        return text;
    }

    public static void _DebugPrint()
    {
        foreach (TickerInfo info in infos)
        {
            Debug.Log(string.Format("TICKER INFO: {0}/{1} : {2}",
                info.startDate.ToString(),
                info.expireDate.ToString(), info.text));
        }
    }
}
