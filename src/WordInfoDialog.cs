/*
 * Shows a single shared dialog with the details of one word. Awake finds the panel and hides it,
 * and the static Open then fills its labels from the player or enemy side. Open also stores the
 * reading and the favourite callback in static fields that the button handlers read later.
 * isActive blocks a second Open until Close runs.
 */
using UnityEngine;
using System;

public class WordInfoDialog : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Open and Close depend on it having run first.
    /// </summary>
    private static GameObject wordInfoDialogPanel;
    /// <summary>
    /// Run by the favourite button; a null callback shows that button disabled.
    /// </summary>
    public static Action currentFavAction = null;
    /// <summary>
    /// Kept so the share button can post the word that is currently shown.
    /// </summary>
    private static string currentYomi = String.Empty;

    private void Awake()
    {
        wordInfoDialogPanel = GameObject.Find("WordInfoDialogPanel");
        DrawUtil.Hide(wordInfoDialogPanel);
    }

    public static bool isActive { get; private set; }

    public static void Open(string yomi, bool isPlayer, bool isFav=false, Action favAction=null, bool bShowCount=true)
    {
        // A call made while the dialog is open is ignored, and the stored reading and callback
        // stay as they were.
        if (isActive)
        {
            return;
        }

        currentYomi = yomi;
        currentFavAction = favAction;

        InputCanceler.SetActive(0.2f);

        Human man = isPlayer ? GameManager.playerVs : GameManager.enemyVs;
        string word = man.HowDoYouSay(yomi);
        string ruby = man.HowDoYouRead(yomi);

        DrawUtil.FadeIn(wordInfoDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        Transform transform = wordInfoDialogPanel.transform;

        DrawUtil.SetLabel(transform, "Root/WordRuby", ruby);
        // The point value comes from the reading alone, whichever side opened the dialog.
        DrawUtil.SetLabel(transform, "Root/WordPointValue", string.Format("{0}点", Score.Calc(yomi)));
        if (isPlayer)
        {
            // The usage count comes from the player's word book with 回 appended; with bShowCount
            // false it shows "---", and for the enemy it is always "----".
            SetTextAndCount(transform, word, bShowCount ? GameManager.playerVs.GetWordBook().GetUsedCount(yomi) + "回" : "---");
            EnableTwitterButton(transform);
        }
        else
        {
            SetTextAndCount(transform, word, "----");
            DisableTwitterButton(transform);
        }
        if (favAction == null)
        {
            DisableFavButton(transform);
        }
        else
        {
            EnableFavButton(transform, isFav);
        }

        isActive = true;

        GameManager.PlaySFX("se_sys_kettei02");
    }

    public static void Close()
    {
        InputCanceler.SetActive(0.2f);

        DrawUtil.FadeOut(wordInfoDialogPanel, 0.9f, 0.2f, 0f, UITweener.Method.EaseOut);
        isActive = false;

        GameManager.PlaySFX("se_sys_back");
    }

    public void TwitterButtonClick()
    {
        // The post always uses the player's name and the player's word for currentYomi.
        string text = SnsPostUtil.GetTweetText(String.Format("{0}の辞書には【{1}】という文字がある。",
                                                  GameManager.playerVs.GetName(),
                                                  GameManager.playerVs.HowDoYouSay(currentYomi)));
        SnsPostUtil.text = text;

        SnsPostUtil.word = currentYomi;

        SnsPostUtil.PostTweet();
    }

    public void FavButtonClick()
    {
        if (currentFavAction != null)
        {
            currentFavAction();
        }
    }

    public void CloseButtonClick()
    {
        Close();
    }

    /// <summary>
    /// Toggles the UIButton component and swaps in the OFF sprite along with a grey label without
    /// an outline; the effect colour is black in both states.
    /// </summary>
    private static void SetButton(Transform transform, string name, bool isEnabled)
    {
        transform.FindChild(string.Format("Root/{0}", name)).GetComponent<UIButton>().enabled  =  isEnabled;
        UISprite bg = transform.FindChild(string.Format("Root/{0}/Background", name)).GetComponent<UISprite>();
        UILabel lb = transform.FindChild(string.Format("Root/{0}/Label", name)).GetComponent<UILabel>();
        bg.spriteName = isEnabled ? "023_Button1_Base" : "023_Button1_Base_OFF";
        lb.color = isEnabled ? Color.white : new Color(0.16f, 0.16f, 0.16f);
        lb.effectStyle = isEnabled ? UILabel.Effect.Outline : UILabel.Effect.None;
        lb.effectColor = isEnabled ? Color.black : Color.black;
    }

    private static void SetFavButton(Transform transform, bool isFav, bool isEnabled)
    {
        SetButton(transform, "FavButton", isEnabled);
        DrawUtil.SetLabel(transform, "Root/FavButton/Label", isFav ? "登録解除" : "単語登録");
        // The icon shows ON when the word is registered and also whenever the button is disabled.
        DrawUtil.SetSprite(transform, "Root/FavButton/FavIcon",
                           (isFav || (!isEnabled) ? "028_TapButtonIcon_Favorite_ON" : "028_TapButtonIcon_Favorite_OFF"));
    }

    private static void EnableTwitterButton(Transform transform)
    {
        SetButton(transform, "TwitterButton", true);
    }

    private static void DisableTwitterButton(Transform transform)
    {
        SetButton(transform, "TwitterButton", false);
    }

    private static void EnableFavButton(Transform transform, bool isFav)
    {
        SetFavButton(transform, isFav, true);
    }

    private static void DisableFavButton(Transform transform)
    {
        // isFav is false, so a disabled button carries the register label.
        SetFavButton(transform, false, false);
    }

    private static void SetTextAndCount(Transform transform, string word, string count)
    {
        DrawUtil.SetLabel(transform, "Root/WordText", word);
        DrawUtil.SetLabel(transform, "Root/WordCountValue", count);
    }
}
