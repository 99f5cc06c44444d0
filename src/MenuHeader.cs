/*
 * Drives the shared menu header, back button, footer and player-status panel from static methods,
 * caching their objects once in Awake. SetHeader and SetHeaderTextLabel only stage the new title
 * and raise isUpdate; the next Update starts the HeaderChange coroutine, which slides the old
 * title and back button out, swaps sprites or label text, and slides them back in. A SetHeader
 * call that arrives while a change is pending or running is kept in the nextParam fields and
 * replayed when the coroutine ends. The Escape key is routed to BackButtonClick, which runs
 * whatever Action was last registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuHeader : MonoBehaviour
{
    /// <summary>
    /// Static so the static Show/Hide/Set methods can reach the objects cached by the instance;
    /// they all assume Awake has already run.
    /// </summary>
    private static GameObject goRoot = null;
    private static GameObject goBackButton;
    private static GameObject commonHeader;
    private static GameObject commonPlayerStatus;
    private static GameObject commonFooter;

    /// <summary>
    /// Resting position of the back button captured in Awake; each HeaderChange slides the button
    /// back here rather than to wherever it was when the change started.
    /// </summary>
    private static Vector3 backButtonBasePos;

    /// <summary>
    /// Raised by SetHeader/SetHeaderTextLabel and consumed by the next Update, so a header change
    /// starts at most once per frame.
    /// </summary>
    private static bool isUpdate = false;
    private static bool isAnimating = false;
    /// <summary>
    /// Stays false until the first HeaderChange, which then runs with zero duration so the initial
    /// header appears instantly.
    /// </summary>
    public static bool headerIsEnable = false;

    private static string _textSpriteName;
    private static string _imageSpriteName;
    private static string _labelHeaderText;
    private static bool _dispBackButton;

    /// <summary>
    /// Request queued while a change is in progress; an empty or null text sprite name here means
    /// nothing is queued.
    /// </summary>
    private static string nextParam_textSpriteName = null;
    private static string nextParam_imageSpriteName = null;
    private static bool nextParam_dispBackButton = true;

    public static Action backButtonAction = null;

    private static string headerSubText = string.Empty;

    void Awake()
    {
        goRoot = GameObject.Find("CommonHeaderPanel");
        goBackButton = goRoot.FindChild("CommonBack");
        commonHeader = goRoot.FindChild("CommonHeader");
        commonPlayerStatus = goRoot.FindChild("CommonPlayerStatus");
        commonFooter = goRoot.FindChild("CommonFooter");
        backButtonBasePos = goBackButton.transform.localPosition;
        HidePlayerStatus();
        HideHeader();
    }

    void Update()
    {
        // The flag is cleared even when an animation is running, so the request is not retried on
        // later frames by Update.
        if (isUpdate)
        {
            if (!isAnimating)
            {
                StartCoroutine(HeaderChange(_textSpriteName, _imageSpriteName, _dispBackButton));
            }
            isUpdate = false;
        }

        // Backキー押下
        if (Input.GetKeyDown(KeyCode.Escape) && goBackButton.activeSelf == true &&
                !MessageDialog.isAnyDialogActive() && !InputCanceler.IsActive() && !ServerMessageUtil.webViewIsActive)
        {
            // Only reached when the back button is visible and no dialog, input blocker or web
            // view is active.
            BackButtonClick();
        }
    }

    /// <summary>
    /// プレイヤーステータス表示
    /// </summary>
    public static void ShowPlayerStatus()
    {
        GameObjectExtensions.Show(commonPlayerStatus.transform.parent.gameObject);
        DrawPlayerStatus.EnablePlayerStatusUpdate();
        DrawPlayerStatus.UpdatePlayerStatus();
    }

    /// <summary>
    /// プレイヤーステータス非表示
    /// </summary>
    public static void HidePlayerStatus()
    {
        GameObjectExtensions.Hide(commonPlayerStatus.transform.parent.gameObject);
        DrawPlayerStatus.DisablePlayerStatusUpdate();
    }

    /// <summary>
    /// ヘッダー表示
    /// </summary>
    public static void ShowHeader(bool dispBackButton=true, bool withFooter = true)
    {
        commonHeader.FadeInWithChildren(1f, 0f, 0f, UITweener.Method.EaseOut);
        if(withFooter)
        {
            ShowFooter();
        } else
        {
            HideFooter();
        }
        // When false, the back button's current active state is left as it was.
        if (dispBackButton)
        {
            goBackButton.SetActive(dispBackButton);
            goBackButton.FadeInWithChildren(1f, 0f, 0f, UITweener.Method.EaseOut);
        }
    }

    /// <summary>
    /// ヘッダー非表示
    /// </summary>
    public static void HideHeader()
    {
        commonHeader.FadeOutWithChildren(1f, 0f, 0f, UITweener.Method.EaseOut);
        goBackButton.FadeOutWithChildren(1f, 0f, 0f, UITweener.Method.EaseOut);
        HideFooter();
        ClearHeaderSubText();
        // Deactivated right after the fade starts, so the button stops receiving Escape handling
        // in Update immediately.
        goBackButton.SetActive(false);
    }

    /// <summary>
    /// フッター表示
    /// </summary>
    public static void ShowFooter(float duration=0f)
    {
        commonFooter.FadeInWithChildren(1f, 0f, duration, UITweener.Method.EaseOut);
    }

    /// <summary>
    /// フッター非表示
    /// </summary>
    public static void HideFooter(float duration=0f)
    {
        commonFooter.FadeOutWithChildren(1f, 0f, duration, UITweener.Method.EaseOut);
    }

    /// <summary>
    /// ヘッダーのサブテキスト設定
    /// </summary>
    private static void UpdateHeaderSubText()
    {
        DrawUtil.SetLabel("HeaderTitle/TitleSprite/SubText", headerSubText);
    }

    public static void SetHeaderSubText(string text)
    {
        // The text is stored before it is drawn because HeaderChange redraws it from this field
        // after its slide-out phase.
        MenuHeader.headerSubText = text;
        UpdateHeaderSubText();
    }

    /// <summary>
    /// ヘッダーのサブテキストをとり消し
    /// </summary>
    public static void ClearHeaderSubText()
    {
        SetHeaderSubText(string.Empty);
    }

    public static void SetBackButtonDelegate(Action action)
    {
        backButtonAction = action;
    }

    /// <summary>
    /// Backボタンをクリック
    /// </summary>
    public void BackButtonClick()
    {
        // With no delegate registered the click does nothing, not even the sound effect.
        if (backButtonAction == null) return;
        backButtonAction();
        GameManager.PlaySFX("se_sys_back");
    }

    /// <summary>
    /// ヘッダー切り替え
    /// </summary>
    public static void SetHeader(string textSpriteName, string imageSpriteName = "", bool dispBackButton = true)
    {
        // 切り替えアニメーション中ではない場合は、そのまま切り替えを開始
        if (isUpdate == false && isAnimating == false)
        {
            _textSpriteName = textSpriteName;
            _imageSpriteName = imageSpriteName;
            // Clearing the label text makes HeaderChange use sprite mode.
            _labelHeaderText = null;
            _dispBackButton = dispBackButton;
            ClearHeaderSubText();
            isUpdate = true;
        }
        // 切り替えアニメーション中の場合は、切り替え情報を設定し、
        // アニメーション終了後に切り替え情報を再設定して切替動作を行う
        else if (textSpriteName != _textSpriteName
                    || imageSpriteName != _imageSpriteName
                    || dispBackButton != _dispBackButton)
        {
            nextParam_textSpriteName = textSpriteName;
            nextParam_imageSpriteName = imageSpriteName;
            nextParam_dispBackButton = dispBackButton;
        }
    }

    /// <summary>
    /// Switches to label mode; unlike SetHeader it does not check whether a change is already
    /// running and has no queue.
    /// </summary>
    public static void SetHeaderTextLabel(string text, bool dispBackButton=true)
    {
        _textSpriteName = null;
        _imageSpriteName = null;
        _labelHeaderText = text;
        _dispBackButton = dispBackButton;
        ClearHeaderSubText();
        isUpdate = true;
    }
    /// <summary>
    /// Changes the title text at once without animation and records it, so a later HeaderChange
    /// keeps label mode with this text.
    /// </summary>
    public static void UpdateHeaderTextLabel(string text)
    {
        var rootOfHeaderPanelGo = GameObject.Find("CommonHeaderPanel");
        var headerTitleGo = rootOfHeaderPanelGo.FindChild(
                "CommonHeader/Base/HeaderTitle");
        var headerTitleLabel = headerTitleGo.GetComponent<UILabel>("TitleLabel");
        _labelHeaderText = headerTitleLabel.text = text;
    }

    /// <summary>
    /// ヘッダー切り替え
    /// </summary>
    IEnumerator HeaderChange(string textSpriteName, string imageSpriteName, bool _dispBackButton)
    {
        isAnimating = true;

        var rootOfHeaderPanelGo = GameObject.Find("CommonHeaderPanel");
        var headerTitleGo = rootOfHeaderPanelGo.FindChild(
                "CommonHeader/Base/HeaderTitle");
        var headerImageGo = rootOfHeaderPanelGo.FindChild(
                "CommonHeader/Base/HeaderImage");
        var headerTitleSprite = headerTitleGo.GetComponent<UISprite>("TitleSprite");
        var headerTitleLabel = headerTitleGo.GetComponent<UILabel>("TitleLabel");
        var headerImage = headerImageGo.GetComponent<UISprite>();

        // Only the visible title object (label or sprite) is faded out and back in.
        var headerTitleObj = _labelHeaderText != null ?
                headerTitleLabel.gameObject : headerTitleSprite.gameObject;

        // 現在のバックボタンの位置
        Vector3 backButtonTartgetPos = new Vector3(
                goBackButton.transform.localPosition.x - 200, goBackButton.transform.localPosition.y, 0);

        // ヘッダーテキストの位置
        Vector3 textBasePos = headerTitleGo.transform.localPosition;
        // Title and image slide 50 units right while fading, then return to their base positions.
        Vector3 textTargetPos = new Vector3(
                headerTitleGo.transform.localPosition.x + 50, headerTitleGo.transform.localPosition.y, 0);

        // ヘッダーアイメージの位置
        Vector3 imageBasePos = headerImageGo.transform.localPosition;
        Vector3 imageTargetPos = new Vector3(
                headerImageGo.transform.localPosition.x + 50, headerImageGo.transform.localPosition.y, 0);

        // label型ならスプライトのアルファを0、labelのアルファを1に。
        if (_labelHeaderText != null)
        {
            headerTitleSprite.alpha = 0;
            headerTitleLabel.alpha = 1;
            // In label mode both sprite names become null, so the header image is cleared if it
            // had a sprite.
            imageSpriteName = null;
            textSpriteName = null;
        }
        else
        {
            headerTitleSprite.alpha = 1;
            headerTitleLabel.alpha = 0;
        }

        // headerIsEnable を初期値 false にすることで
        // 初回のみ duration=0.0 とし、アニメーションを高速化する。
        var duration = 0.2f;
        if (headerIsEnable == false)
        {
            duration = 0f;
            headerIsEnable = true;
        }

        // 現バックボタン移動アニメーション
        var tpBackButton = TweenPosition.Begin(
                goBackButton, duration, backButtonTartgetPos);
        tpBackButton.method = UITweener.Method.EaseOut;

        // ヘッダーテキスト移動アニメーション
        var tpText = TweenPosition.Begin(
                headerTitleGo, duration, textTargetPos);
        tpText.method = UITweener.Method.EaseOut;

        // テキスト、アイメージを消すアニメーション
        TweenAlpha.Begin(headerTitleObj, duration, 0f);
        // The image is animated only when its sprite actually changes; the same comparison is
        // repeated below before the name is reassigned, so both checks agree.
        if (headerImage.spriteName != imageSpriteName)
        {
            // ヘッダーアイメージ移動アニメーション
            var tpImage = TweenPosition.Begin(
                    headerImageGo, duration, imageTargetPos);
            tpImage.method = UITweener.Method.EaseOut;

            TweenAlpha.Begin(headerImageGo, duration, 0f);
        }

        // 画像と文字が引っ張られて消えようとする時間
        yield return new WaitForSeconds(duration);

        // ------------------------------------------------

        // 画像、テキストの差し替え
        UpdateHeaderSubText();
        // Visibility is applied only after the slide-out, so a hidden button still animates out
        // first.
        goBackButton.SetActive(_dispBackButton);
        if (_dispBackButton)
        {
            var tpBackReturn = TweenPosition.Begin(
                    goBackButton, 0.2f, backButtonBasePos);
            tpBackReturn.method = UITweener.Method.EaseOut;
        }

        var tpTextBack = TweenPosition.Begin(
                headerTitleGo, 0.2f, textBasePos);
        tpTextBack.method = UITweener.Method.EaseOut;

        TweenAlpha.Begin(headerTitleObj, 0.2f, 1f);
        if (headerImage.spriteName != imageSpriteName)
        {
            var tpImageBack = TweenPosition.Begin(
                    headerImageGo, 0.2f, imageBasePos);
            tpImageBack.method = UITweener.Method.EaseOut;

            TweenAlpha.Begin(headerImageGo, 0.2f, 1f);
        }

        // 画像、テキストの差し替え
        headerTitleSprite.spriteName = textSpriteName;
        if (headerImage.spriteName != imageSpriteName)
        {
            headerImage.spriteName = imageSpriteName;
        }
        if (_labelHeaderText != null)
        {
            headerTitleLabel.text = _labelHeaderText;
        }

        // 全体のアニメーション時間が 0.4 秒になるように調整
        yield return new WaitForSeconds(0.2f);

        // Cleared before replaying, otherwise SetHeader would queue the request again instead of
        // starting it.
        isAnimating = false;

        if (!string.IsNullOrEmpty(nextParam_textSpriteName))
        {
            SetHeader(nextParam_textSpriteName, nextParam_imageSpriteName, nextParam_dispBackButton);
            // Reset to empty so the IsNullOrEmpty check above does not replay the same request
            // twice.
            nextParam_textSpriteName = string.Empty;
            nextParam_imageSpriteName = string.Empty;
        }
    }
}
