/*
 * Shows a banner for each mission rule result. Show queues an entry and starts DoShow unless a run
 * is active. DoShow drains the queue one entry at a time: it slides the background in once, swaps
 * only the text between entries, then hides and restarts itself if entries arrived during its
 * closing fade. All state is static and Awake fills the object references, so Show must not be
 * called before an instance has awoken.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ミッション達成NEWS
/// </summary>
public class MissionNews : MonoBehaviour
{
    //////////////////////////////////

    static readonly List<News> queue = new List<News>();

    static GameObject goRoot;
    static GameObject goBase;
    static GameObject goContent;
    static GameObject goStampSuccess;
    static GameObject goStampFailed;

    static UILabel labelMissionName;
    static UILabel labelMissionValue;

    // アニメーション
    static Animator animBase;
    static Animator animContent;

    void Awake()
    {
        goRoot = gameObject;

        goBase = goRoot.FindChild("Base");
        goContent = goRoot.FindChild("Content");

        goStampSuccess = goContent.FindChild("Stamp Success");
        goStampFailed = goContent.FindChild("Stamp Failed");

        labelMissionName = goContent.GetComponent<UILabel>("MissionName");
        labelMissionValue = goContent.GetComponent<UILabel>("MissionValue");

        animBase = goBase.GetComponent<Animator>();
        animContent = goContent.GetComponent<Animator>();
        // The animators stay off while idle and are switched on only during a run.
        animBase.enabled = false;
        animContent.enabled = false;

        goRoot.Hide();
    }

    //////////////////////////////////

    static bool isActive;
    class News
    {
        public string ruleText;
        public string valueText;
        public bool success;

        public News(string _rule, string _value, bool _success)
        {
            ruleText = _rule;
            valueText = _value;
            success = _success;
        }
    }

    //////////////////////////////////

    /// <summary>
    /// NEWS追加し必要なら再生
    /// </summary>
    /// <param name="rule"></param>
    /// <param name="success"></param>
    public static void Show(MissionRule rule, bool success, string valueText = "")
    {
        // valueText defaults to an empty string.
        queue.Add(new News(rule.ruleText, valueText, success));

        if (!isActive)
        {
            GameManager.StartCoroutine(DoShow());
        }
    }

    /// <summary>
    /// 演出再生
    /// </summary>
    /// <returns></returns>
    static IEnumerator DoShow()
    {
        // Guards against a second concurrent run or an empty queue.
        if (isActive || queue.Count == 0)
        {
            Debug.LogError("Error");
            yield break;
        }
        isActive = true;

        // なんとなく 初めの１度きり
        animBase.enabled = true;
        animContent.enabled = true;

        var first = true;
        while (queue.Count > 0)
        {
            // Entries play in the order they were added.
            var news = queue[0];
            queue.RemoveAt(0);

            Setup(news);

            // The first entry brings in the background and text together; later entries bring in
            // only the text.
            if (first)
            {
                first = false;

                goRoot.Show();

                // 背景＋文字
                animBase.SetBool("Show", true);
                animContent.SetBool("Show", true);
                yield return new WaitForSeconds(0.3f);
            }
            else
            {
                // 文字
                animContent.SetBool("Show", true);
                yield return new WaitForSeconds(0.3f);
            }

            // 見るだけ
            yield return new WaitForSeconds(2f);

            // The text fades between entries only when another one is waiting. Two entries take
            // 0.3 + 2 + 0.3 + 0.3 + 2 + 0.3 = 5.2 seconds.
            if (queue.Count > 0)
            {
                // 切り替え用 文字だけ消す
                animContent.SetBool("Show", false);
                yield return new WaitForSeconds(0.3f);
            }
        }

        // 終了
        animContent.SetBool("Show", false);
        animBase.SetBool("Show", false);
        yield return new WaitForSeconds(0.3f);

        // 見送り
        goRoot.Hide();

        animBase.enabled = false;
        animContent.enabled = false;
        isActive = false;

        // 追加分あり
        if (queue.Count > 0)
        {
            // Catches entries added after the loop ended, while isActive still blocked Show from
            // starting a run.
            GameManager.StartCoroutine(DoShow());
        }
    }

    /// <summary>
    /// 表示データをセット
    /// </summary>
    /// <param name="news"></param>
    static void Setup(News news)
    {
        // Exactly one of the two stamps is visible.
        goStampSuccess.SetActive(news.success);
        goStampFailed.SetActive(!news.success);

        // 目標値
        labelMissionName.text = news.ruleText;

        // 残り値
        labelMissionValue.text = news.valueText;
    }
}
