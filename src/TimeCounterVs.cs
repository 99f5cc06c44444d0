/*
 * Counts down the versus input limit in one of three modes (seconds, characters or words), draws
 * the remaining count and reports the end to BattleVs once. OnEnable loads the limit for the
 * current mode, and Update calls that mode's updater every frame. Time mode adds up stopwatch
 * deltas against maxTime, while the character and word counters fall through SubChar and SubWord.
 * UpdateCnt redraws only when the count changes; it turns the number red at 10 or less and shows
 * flames at 3 or less, which the FireAnim coroutine animates.
 */
using UnityEngine;
using System.Collections;
 
public class TimeCounterVs : MonoBehaviour {
    readonly static System.TimeSpan ZeroTime = new System.TimeSpan (0, 0, 0);
 
    private static TimeCounterVs Instance;
    private static System.TimeSpan maxTime;
    private static System.TimeSpan lastUpdatedTime;
    private static System.TimeSpan accumulatedTime;
    private static EncryptedInt charCnt = new EncryptedInt(196, 0);
    private static EncryptedInt wordCnt = new EncryptedInt(13546, 0);
    private static UILabel labelBlue;
    private static UILabel labelRed;
    private static GameObject fire;
    private static GameObject fireFront;
    private static bool bShow;
    private static bool bTimeUp;
    private static int oldCnt;
    private static int maxTimeCnt;

    /// <summary>
    /// Shortens the time limit directly; the next UpdateTime reflects the change.
    /// </summary>
    public static System.TimeSpan SubTime(System.TimeSpan time)
    {
        maxTime = maxTime.Subtract(time);
        return maxTime;
    }

    /// <summary>
    /// Returns the count last drawn by UpdateCnt: whole seconds in Time mode, the remaining
    /// characters or words in the other modes.
    /// </summary>
    public static int GetTime()
    {
        return oldCnt;
    }

    public static bool TimeUp()
    {
        return bTimeUp;
    }

    public static int SubChar(int cnt)
    {
        // The stored count is decremented and the new remaining value is returned.
        charCnt -= cnt;
        return charCnt;
    }

    public static int GetCharCnt()
    {
        return charCnt;
    }

    public static int SubWord(int cnt)
    {
        wordCnt -= cnt;
        return wordCnt;
    }

    public static int GetWordCnt()
    {
        return wordCnt;
    }
 
    void Awake()
    {
        Instance = this;
        labelBlue = transform.Find("Label").GetComponent<UILabel>();
        labelRed = transform.Find("LabelRed").GetComponent<UILabel>();
        fire = transform.Find("Fire").gameObject;
        fireFront = transform.Find("FireFront").gameObject;
    }

    void OnEnable()
    {
        switch (GameManager.playerVs.GetInputType())
        {
            case PlayerVs.InputType.Time:
                maxTimeCnt = GameManager.playerVs.GetInputTime();
                // A duel adds the start wait to the limit; UpdateCnt clamps the drawn count, so
                // the wait is never displayed.
                if (VersusManager.IsDuelBattle()) maxTime = new System.TimeSpan(0, 0, maxTimeCnt + DuelUtil.GetStartWaitTime());
                else maxTime = new System.TimeSpan(0, 0, maxTimeCnt);
                // Both are zeroed so the first UpdateTime measures from the stopwatch's zero
                // point.
                accumulatedTime = ZeroTime;
                lastUpdatedTime = ZeroTime;
                break;
            case PlayerVs.InputType.Char:
                charCnt.value = GameManager.playerVs.GetInputCharCnt();
                break;
            case PlayerVs.InputType.Word:
                wordCnt.value = GameManager.playerVs.GetInputWordCnt();
                break;
            default:
                break;
        }
        if (VersusManager.Rule.HideRemainTime) gameObject.Hide();
        else gameObject.Show();
        bShow = false;
        bTimeUp = false;
        // Started by name, so deactivating the object stops it and OnEnable starts a fresh one.
        StartCoroutine("FireAnim");
    }

    void UpdateCnt(int cnt)
    {
        if (VersusManager.IsDuelBattle() && GameManager.playerVs.GetInputType() == PlayerVs.InputType.Time)
        {
            // Example: with a limit of 60 and a 3-second start wait, a count of 63 is drawn as 60.
            cnt = Mathf.Clamp(cnt, 0, maxTimeCnt);
        }

        if (cnt == oldCnt) return;
        oldCnt = cnt;

        // Pads to at least two digits: 5 becomes "05", while 120 stays "120".
        string cntStr = cnt.ToString("00");

        labelRed.text = labelBlue.text = cntStr;

        TextInputBgEffect.SetBgEffect(cnt);
        // At 10 or less only the red label shows, and it fades in again on each change, giving a
        // pulse per step. The tick sound plays only in Time mode.
        if (cnt <= 10)
        {
            labelBlue.text = string.Empty;
            DrawUtil.FadeInWithChildren(labelRed.gameObject, 3.0f, 0.2f, 0.0f, UITweener.Method.EaseOutBack);
            if (GameManager.playerVs.GetInputType() == PlayerVs.InputType.Time)
            {
                GameManager.PlaySFX("se_shiritori_timecount");
            }
        }
        else
        {
            labelRed.gameObject.transform.localScale = Vector3.one;
            labelRed.text = string.Empty;
        }
        // Both flame objects show at 3 or less; fireFront tweens in once on activation and is reset to
        // zero scale when hidden.
        fire.SetActive(cnt <= 3);   // 残り3以下
        if (cnt <= 3)
        {
            if (!fireFront.activeSelf)
            {
                fireFront.SetActive(true);
                TweenColor.Begin(fireFront, 0.3f, new Color(0.3f, 0.3f, 0.3f));
                TweenScale.Begin(fireFront, 0.3f, Vector3.one).method = UITweener.Method.EaseOutBack;
            }
        }
        else
        {
            TweenColor.Begin(fireFront, 0f, Color.white);
            TweenScale.Begin(fireFront, 0f, Vector3.zero);
            fireFront.SetActive(false);
        }
    }

    /// <summary>
    /// bShow ensures BattleTimeUp is called only once per round, even though the count stays at
    /// zero over many frames.
    /// </summary>
    void SetTimeUp()
    {
        if (!bShow)
        {
            bTimeUp = true;
            GameObject.Find("battleVs").GetComponent<BattleVs>().BattleTimeUp();
            bShow = true;
        }
    }

    /// <summary>
    /// A partial second rounds up: 1 minute 4.2 seconds gives 65, while exactly 4.0 seconds gives
    /// 4.
    /// </summary>
    int GetCountFromTime(System.TimeSpan time)
    {
        return  time.Minutes * 60 + time.Seconds + (time.Milliseconds > 0 ? 1 : 0);
    }
 
    /// <summary>
    /// A backward jump of the stopwatch adds nothing and only moves the baseline, so resetting the
    /// stopwatch does not add time; a stopped stopwatch freezes the countdown.
    /// </summary>
    void UpdateTime()
    {
        System.TimeSpan timeNow = GameManager.stopwatch.Elapsed;
        System.TimeSpan delta = timeNow - lastUpdatedTime;
 
        if( timeNow >= lastUpdatedTime )
            accumulatedTime += delta;
 
        lastUpdatedTime = timeNow;
 
        System.TimeSpan diff = maxTime - accumulatedTime;
 
        // True once the remaining time is zero or negative; the display is then pinned at 0.
        if (diff.Hours <= 0 && diff.Minutes <= 0 && diff.Seconds <= 0 && diff.Milliseconds <= 0)
        {
            SetTimeUp();
            diff = ZeroTime;
        }
 
        UpdateCnt(GetCountFromTime(diff));
        
        // Refreshed every frame in Time mode, so the recover button hides as the count drops to 3
        // seconds.
        TextInputResetButtonVs.UpdateRecoverButton();
    }

    void UpdateChar()
    {
        // Runs every frame at zero or below, which is why SetTimeUp guards with bShow.
        if (GetCharCnt() <= 0) SetTimeUp();
        UpdateCnt(GetCharCnt());
    }

    void UpdateWord()
    {
        if (GetWordCnt() <= 0) SetTimeUp();
        UpdateCnt(GetWordCnt());
    }

    void Update()
    {
        switch (GameManager.playerVs.GetInputType())
        {
            case PlayerVs.InputType.Time:
                UpdateTime();
                break;
            case PlayerVs.InputType.Char:
                UpdateChar();
                break;
            case PlayerVs.InputType.Word:
                UpdateWord();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Cycles the flame frames 0000..0011 at about 30 frames per second, only while fire is active.
    /// Both flame objects share each frame, and id keeps its position while the flames are hidden.
    /// </summary>
    IEnumerator FireAnim()
    {
        int id = 0;
        while (true)
        {
            if (fire.activeSelf)
            {
                string name = "005_TimeCounter_Flame_" + id.ToString("0000");
                fire.SetSprite(name);
                fireFront.SetSprite(name);
                if (id == 11) id = 0;
                else id++;
            }
            yield return new WaitForSeconds(1f / 30f);
        }
    }
}
