/*
 * Shows modal message dialogs built from a table of rows, each giving an id, a name, a button
 * count, a title, a message format, button texts and an optional image name. Awake caches the
 * scene panels, hides them, sets Instance and loads the table if no table is loaded yet. Open by
 * name or id formats the message and routes to one of six show methods. Each show method fills the
 * shared static state (button count, the two actions and the active panels), marks the dialog
 * active and plays a sound. A button click or ForceClose then runs DelayAction on Instance, which
 * fades out, clears the state and only then invokes the chosen action. Awake must have run before
 * any static call, since every panel field and Instance are filled there.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Message dialogs with four layouts. Only one can be open at a time: each Open variant returns at
/// once while isActive is set.
/// </summary>
public class MessageDialog : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. ForceClose needs it because coroutines run on an instance, and Open by name
    /// returns it, which is null if no instance has woken.
    /// </summary>
    private static MessageDialog Instance = null;
    /// <summary>
    /// Set to true by the common tail of every show method and set back to false only in
    /// DelayAction, after the fade-out delay.
    /// </summary>
    public static bool isActive { get; private set; }
    /// <summary>
    /// Null until LoadDialog runs. Every lookup uses First on it, so lookups before loading throw.
    /// </summary>
    private static Dialog[] dialogs= null;
    /// <summary>
    /// Nothing in this class sets it; it is only read by isAnyDialogActive.
    /// </summary>
    public static bool menuDialogActive = false;
    /// <summary>
    /// Set to 1 or 2 by the show methods. _ForceClose uses it to choose which action counts as
    /// dismissal.
    /// </summary>
    private static int buttonCount = 0;
    /// <summary>
    /// Holds the action for the single button or for the left button.
    /// </summary>
    private static Action actionPositive;
    /// <summary>
    /// Holds the action for the right button. One-button layouts set it to null.
    /// </summary>
    private static Action actionNegative;
    /// <summary>
    /// Holds the panel faded out on close. Every layout sets it before isActive becomes true.
    /// </summary>
    private static GameObject activeGo = null;
    /// <summary>
    /// Holds the scrolling text panel of the long and image layouts. Short layouts leave it alone,
    /// but DelayAction nulls it after each close, so it is null for them.
    /// </summary>
    private static GameObject activeGo2 = null;

    /// <summary>
    /// Panels are found by scene object name in Awake, so renaming them in the scene breaks these
    /// lookups.
    /// </summary>
    private static GameObject msgDialog1ButtonPanel;
    private static GameObject msgDialog2ButtonPanel;

    private static GameObject msgDialogLongBasePanel;
    private static GameObject msgDialogLongTextPanel;

    private static GameObject msgDialogWithImageBasePanel;
    private static GameObject msgDialogWithImageTextPanel;

    /// <summary>
    /// Holds one table row, built by LoadDialog from one line of the table.
    /// </summary>
    private class Dialog
    {
        public int id;
        public string name;
        /// <summary>
        /// A value of 1 selects a one-button layout; any other value, including 0 or 3, selects a
        /// two-button layout.
        /// </summary>
        public int buttons;
        public string title;
        public string message;
        public string leftButtonText;
        public string rightButtonText;
        /// <summary>
        /// Holds a bare file name that GetImageUrl appends to a fixed storage path. An empty value
        /// means the text-only layouts are used.
        /// </summary>
        public string imageUrl;

        public Dialog(int id, string name, int buttons, string title, string message, string leftButtonText, string rightButtonText, string imageUrl)
        {
            this.id = id;
            this.name = name;
            this.buttons = buttons;
            this.title = title;
            this.message = message;
            this.leftButtonText = leftButtonText;
            this.rightButtonText = rightButtonText;
            this.imageUrl = imageUrl;
        }
    }

    public static bool isAnyDialogActive()
    {
        // One check across every dialog type in the game, used for example to block the hardware
        // Back key.
        return isActive || menuDialogActive || WordInfoDialog.isActive || GemStoreDialog.isActive || InputDialog.isActive || VsMenu.bActiveWordBookPanel || MissionDialog.isActive;
    }

    /// <summary>
    /// Resolves the name to an id and then looks the id up again. With duplicate names or ids, the
    /// first matching row wins at each step.
    /// </summary>
    public static MessageDialog Open(string name, Action actionLeft = null, Action actionRight = null, string[] messages = null, bool isLong = false)
    {
        // First throws when no row has this name, and the table must already be loaded.
        var dialog = dialogs.First(d => d.name == name);
        MessageDialog.Open(dialog.id, actionLeft, actionRight, messages, isLong);
        return Instance;
    }

    /// <summary>
    /// Each element is turned into text with ToString. A null array throws in Select here, unlike
    /// the string overload, which substitutes one empty string.
    /// </summary>
    public static void Open<T>(string name, Action actionLeft, Action actionRight, T[] messages, bool isLong = false)
    {
        MessageDialog.Open(name, actionLeft, actionRight, messages.Select(i => i.ToString()).ToArray(), isLong);
    }

    /// <summary>
    /// For example, a row message "Score {0}" with messages {"5"} shows "Score 5". Formatting
    /// happens even when a dialog is already open, and then the show method drops the request.
    /// </summary>
    public static void Open(int id, Action actionLeft=null, Action actionRight=null, string[] messages=null, bool isLong = false)
    {
        var dialog = dialogs.First(d => d.id == id);
        // The table message is a format string. With no arguments one empty string fills {0}; a
        // {1} with too few arguments makes Format throw.
        string message = string.Format(dialog.message, messages ?? new string[] { string.Empty });
        // Layout choice runs in order: image name first, then isLong, then the plain panel.
        if (dialog.buttons == 1)
        {
            // A row with an image name always uses the image layout and ignores isLong.
            if (dialog.imageUrl != string.Empty)
            {
                // Image dialogs opened through the table always use the large font, because
                // smallFont is passed as false.
                OneButtonWithImage(dialog.title, message, dialog.leftButtonText, actionLeft, false, dialog.imageUrl);
            }
            else if (isLong)
            {
                MessageDialog.OneButtonLong(dialog.title, message, dialog.leftButtonText, actionLeft);
            }
            else
            {
                MessageDialog.OneButton(dialog.title, message, dialog.leftButtonText, actionLeft);
            }
        }
        else
        {
            if (dialog.imageUrl != string.Empty)
            {
                TwoButtonWithImage(dialog.title, message, dialog.leftButtonText, dialog.rightButtonText, actionLeft, actionRight, false, dialog.imageUrl);
            }
            else if (isLong)
            {
                MessageDialog.TwoButtonLong(dialog.title, message, dialog.leftButtonText, dialog.rightButtonText, actionLeft, actionRight);
            }
            else
            {
                MessageDialog.TwoButton(dialog.title, message, dialog.leftButtonText, dialog.rightButtonText, actionLeft, actionRight);
            }
        }
    }

    /// <summary>
    /// Both short layouts keep their title and text labels at these fixed paths under Root.
    /// </summary>
    private static void SetTitleAndText(GameObject panel, string title, string text)
    {
        panel.SetLabel("Root/DialogTitle", title);
        panel.SetLabel("Root/DialogText", text);
    }

    /// <summary>
    /// The font is re-applied after the text changes, and the caller supplies the label path.
    /// </summary>
    private static void SetButton(GameObject panel, string path, string text)
    {
        panel.SetLabel(path, text);
        panel.SetLabelFont(path);
    }

    // 1ボタンダイアログ
    public static void OneButton(string title, string text, string buttonLabel="OK", Action action=null)
    {
        // A second request while a dialog is open is dropped entirely, including its actions, with
        // no queueing.
        if (isActive) return;
        msgDialog1ButtonPanel.FadeIn(0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        // The input blocker is started as the panel appears, and is what MenuHeader checks before
        // treating Escape as Back.
        InputCanceler.SetActive(0.2f);

        SetTitleAndText(msgDialog1ButtonPanel, title, text);
        SetButton(msgDialog1ButtonPanel, "Root/Button/ButtonLabel", buttonLabel);
        buttonCount = 1;
        actionPositive = action;
        actionNegative = null;
        activeGo = msgDialog1ButtonPanel;
        // isActive is set only after the actions and panel are stored, so a close cannot pick up
        // stale state.
        isActive = true;
        
        GameManager.PlaySFX("se_sys_dialog");
    }

    // 2ボダンダイアログ
    public static void TwoButton(string title, string text, string buttonLabelLeft = "OK", string buttonLabelRight = "CANCEL", Action actionLeft = null, Action actionRight = null)
    {
        if (isActive) return;
        msgDialog2ButtonPanel.FadeIn(0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        SetTitleAndText(msgDialog2ButtonPanel, title, text);
        SetButton(msgDialog2ButtonPanel, "Root/ButtonLeft/ButtonLabelLeft", buttonLabelLeft);
        SetButton(msgDialog2ButtonPanel, "Root/ButtonRight/ButtonLabelRight", buttonLabelRight);
        // Left maps to positive and right to negative. This is why ForceClose on a two-button
        // dialog runs the right-hand action.
        buttonCount = 2;
        actionPositive = actionLeft;
        actionNegative = actionRight;
        activeGo = msgDialog2ButtonPanel;
        isActive = true;
        
        GameManager.PlaySFX("se_sys_dialog");
    }

    /// <summary>
    /// Shared tail of both long layouts. It does not check isActive itself, so callers must return
    /// early first.
    /// </summary>
    private static void LongCommon(string title, string text, bool smallFont)
    {
        msgDialogLongBasePanel.FadeIn(0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        msgDialogLongTextPanel.FadeIn(0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        msgDialogLongBasePanel.SetLabel("Root/DialogTitle", title);
        // The padding newlines let the last line scroll clear of the panel edge.
        msgDialogLongTextPanel.SetLabel("Root/DialogText", "\n" + text + "\n \n ");
        // 22 or 32 point, picked by smallFont.
        msgDialogLongTextPanel.transform.Find("Root/DialogText").GetComponent<UILabel>().fontSize = smallFont ? 22 : 32;
        // Scrolls the text back to the top, so a previous long dialog's scroll offset does not
        // carry over to the new text.
        msgDialogLongTextPanel.GetComponent<UIScrollView>().ResetPosition();
        activeGo = msgDialogLongBasePanel;
        activeGo2 = msgDialogLongTextPanel;
        isActive = true;
        
        GameManager.PlaySFX("se_sys_dialog");
    }

    // 長文 1ボタンダイアログ
    public static void OneButtonLong(string title, string text, string buttonLabel = "OK", Action action = null, bool smallFont = false, Texture image = null)
    {
        if (isActive) return;

        // One shared long panel serves both button layouts, so the buttons that aren't needed are
        // switched off each time.
        msgDialogLongBasePanel.transform.Find("Root/Button").gameObject.SetActive(true);
        msgDialogLongBasePanel.transform.Find("Root/ButtonLeft").gameObject.SetActive(false);
        msgDialogLongBasePanel.transform.Find("Root/ButtonRight").gameObject.SetActive(false);
        // The image slot is shown only when a texture is passed. Whatever texture was set is
        // cleared on close by DelayAction.
        msgDialogLongBasePanel.transform.Find("Root/DialogTextBase/Image").gameObject.SetActive(image != null);
        if (null != image)
        {
            msgDialogLongBasePanel.transform.Find("Root/DialogTextBase/Image").GetComponent<UITexture>().SetTexture(image);
        }
        // Only the single button child fades in here; the rest of the panel fades in inside
        // LongCommon.
        msgDialogLongBasePanel.FadeIn("Root/Button", 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        SetButton(msgDialogLongBasePanel, "Root/Button/ButtonLabel", buttonLabel);
        buttonCount = 1;
        actionPositive = action;
        actionNegative = null;

        // Button state is set before LongCommon, which marks the dialog active and shows the
        // panels.
        LongCommon(title, text, smallFont);
    }

    // 長文 2ボタンダイアログ
    public static void TwoButtonLong(string title, string text, string buttonLabelLeft = "OK", string buttonLabelRight = "CANCEL", Action actionLeft = null, Action actionRight = null, bool smallFont = false, Texture image = null)
    {
        // An open dialog makes this call a no-op, just as in the other show methods.
        if (isActive) return;

        msgDialogLongBasePanel.transform.Find("Root/Button").gameObject.SetActive(false);
        msgDialogLongBasePanel.transform.Find("Root/ButtonLeft").gameObject.SetActive(true);
        msgDialogLongBasePanel.transform.Find("Root/ButtonRight").gameObject.SetActive(true);
        msgDialogLongBasePanel.transform.Find("Root/DialogTextBase/Image").gameObject.SetActive(image != null);
        if (null != image)
        {
            msgDialogLongBasePanel.transform.Find("Root/DialogTextBase/Image").GetComponent<UITexture>().SetTexture(image);
        }
        msgDialogLongBasePanel.FadeIn("Root/ButtonLeft", 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        msgDialogLongBasePanel.FadeIn("Root/ButtonRight", 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        SetButton(msgDialogLongBasePanel, "Root/ButtonLeft/ButtonLabelLeft", buttonLabelLeft);
        SetButton(msgDialogLongBasePanel, "Root/ButtonRight/ButtonLabelRight", buttonLabelRight);
        buttonCount = 2;
        actionPositive = actionLeft;
        actionNegative = actionRight;

        LongCommon(title, text, smallFont);
    }

    /// <summary>
    /// Does the same work as LongCommon, but for the image panels, with the same padding and font
    /// sizes.
    /// </summary>
    private static void WithImageCommon(string title, string text, bool smallFont)
    {
        msgDialogWithImageBasePanel.FadeIn(0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        msgDialogWithImageTextPanel.FadeIn(0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        msgDialogWithImageBasePanel.SetLabel("Root/DialogTitle", title);
        msgDialogWithImageTextPanel.SetLabel("Root/DialogText", "\n" + text + "\n \n ");
        msgDialogWithImageTextPanel.transform.Find("Root/DialogText").GetComponent<UILabel>().fontSize = smallFont ? 22 : 32;
        msgDialogWithImageTextPanel.GetComponent<UIScrollView>().ResetPosition();
        activeGo = msgDialogWithImageBasePanel;
        activeGo2 = msgDialogWithImageTextPanel;
        isActive = true;

        GameManager.PlaySFX("se_sys_dialog");
    }

    // 1ボタンダイアログ
    public static void OneButtonWithImage(string title, string text, string buttonLabel = "OK", Action action = null, bool smallFont = false, string url="")
    {
        if (isActive) return;

        msgDialogWithImageBasePanel.transform.Find("Root/Button").gameObject.SetActive(true);
        msgDialogWithImageBasePanel.transform.Find("Root/ButtonLeft").gameObject.SetActive(false);
        msgDialogWithImageBasePanel.transform.Find("Root/ButtonRight").gameObject.SetActive(false);

        if (url != string.Empty)
        {
            // The image loads asynchronously from the fixed storage path; an empty name leaves the
            // old texture, but DelayAction clears it on close.
            msgDialogWithImageBasePanel.transform.Find("Root/Image").GetComponent<UITexture>().Download(GetImageUrl(url), null);
        }
        msgDialogWithImageBasePanel.FadeIn("Root/Button", 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        SetButton(msgDialogWithImageBasePanel, "Root/Button/ButtonLabel", buttonLabel);
        buttonCount = 1;
        actionPositive = action;
        actionNegative = null;

        WithImageCommon(title, text, smallFont);
    }

    // 2ボダンダイアログ
    public static void TwoButtonWithImage(string title, string text, string buttonLabelLeft = "OK", string buttonLabelRight = "CANCEL", Action actionLeft = null, Action actionRight = null, bool smallFont = false, string url="")
    {
        // An open dialog makes this call a no-op, and the download below is then not started
        // either.
        if (isActive) return;

        msgDialogWithImageBasePanel.transform.Find("Root/Button").gameObject.SetActive(false);
        msgDialogWithImageBasePanel.transform.Find("Root/ButtonLeft").gameObject.SetActive(true);
        msgDialogWithImageBasePanel.transform.Find("Root/ButtonRight").gameObject.SetActive(true);

        if (url != string.Empty)
        {
            msgDialogWithImageBasePanel.transform.Find("Root/Image").GetComponent<UITexture>().Download(GetImageUrl(url), null);
        }
        msgDialogWithImageBasePanel.FadeIn("Root/ButtonLeft", 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        msgDialogWithImageBasePanel.FadeIn("Root/ButtonRight", 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        SetButton(msgDialogWithImageBasePanel, "Root/ButtonLeft/ButtonLabelLeft", buttonLabelLeft);
        SetButton(msgDialogWithImageBasePanel, "Root/ButtonRight/ButtonLabelRight", buttonLabelRight);
        buttonCount = 2;
        actionPositive = actionLeft;
        actionNegative = actionRight;

        WithImageCommon(title, text, smallFont);
    }

    /// <summary>
    /// The file name is concatenated unchanged, with no escaping, onto a fixed storage base path.
    /// </summary>
    private static string GetImageUrl(string fileName) {
        return "https://storage.googleapis.com/example_prod_dl/DialogImage/" + fileName;
    }

    public static string GetDialogTitle(int id)
    {
        // Throws when no row has this id, just as Open does.
        var dialog = dialogs.First(d => d.id == id);
        return dialog.title;
    }

    // 閉じる
    public static void ForceClose()
    {
        // Needs Instance to be set by Awake, because the close runs as a coroutine on it.
        Instance._ForceClose();
    }
    private void _ForceClose()
    {
        // A forced close runs the single button's action, or the right-hand (negative) action of a
        // two-button dialog, just as if it had been pressed.
        Action action = buttonCount < 2 ? actionPositive : actionNegative;
        // With no dialog open, DelayAction's isActive check makes this a no-op, so ForceClose can
        // be called freely.
        StartCoroutine(DelayAction(action));
    }

    /// <summary>
    /// Wired to the dialog buttons in the scene. Clicks that arrive while no dialog is marked
    /// active are ignored.
    /// </summary>
    public void MsgDialogButtonClick()
    {
        if (isActive)
        {
            // Picks the action by the pressed button's GameObject name, so the scene names must
            // match these strings.
            switch (UIButton.current.name)
            {
                // A single button and a left button both run the positive action with the confirm
                // sound, while the right button plays the back sound.
                case "Button":      // 1ボタンの場合
                    StartCoroutine(DelayAction(actionPositive));
                    GameManager.PlaySFX("se_sys_kettei02");
                    break;
                case "ButtonLeft":  // 2ボタンのLeft or CENTERの場合
                    StartCoroutine(DelayAction(actionPositive));
                    GameManager.PlaySFX("se_sys_kettei02");
                    break;
                case "ButtonRight": // 2ボタンのRightの場合
                    StartCoroutine(DelayAction(actionNegative));
                    GameManager.PlaySFX("se_sys_back");
                    break;
            }
        }
    }

    private IEnumerator DelayAction(Action action)
    {
        // Guards against a second click or ForceClose during the 0.2 s fade, which would otherwise
        // run an action twice.
        if (!isActive) yield break;
        // Fades the base panel for every layout; a second panel exists only for the long and image
        // layouts.
        activeGo.FadeOut(0.9f, 0.2f, 0f, UITweener.Method.EaseOut);
        if (null != activeGo2)
        {
            activeGo2.FadeOut(0.9f, 0.2f, 0f, UITweener.Method.EaseOut);
            activeGo2 = null;
        }

        // During a scene transition input stays blocked until the transition ends, not for a fixed
        // 0.25 s.
        if (SceneManager.IsTransitting())
        {
            InputCanceler.SetActiveInTransit();
        }
        else
        {
            // Input stays blocked slightly longer than the 0.2 s fade below, so a tap cannot land
            // on the half-faded panel.
            InputCanceler.SetActive(0.25f);
        }

        yield return new WaitForSeconds(0.2f);
        // Cleared before the action runs so the action itself can open a new dialog.
        isActive = false;
        // Both image slots are cleared on every close, whichever layout was open, so the next
        // dialog never shows a stale image.
        msgDialogLongBasePanel.transform.Find("Root/DialogTextBase/Image").GetComponent<UITexture>().SetTexture(null);
        msgDialogWithImageBasePanel.transform.Find("Root/Image").GetComponent<UITexture>().SetTexture(null);
        // A null action simply closes the dialog. The action runs after the fade, not at the
        // moment of the click.
        if (action != null) action();
    }

    private void Awake()
    {
        // Only one instance is expected. If several wake, the last one replaces Instance, while
        // the panels are re-found by name.
        Instance = this;

        msgDialog1ButtonPanel = GameObject.Find("MsgDialog1ButtonPanel");
        DrawUtil.Hide(msgDialog1ButtonPanel);

        msgDialog2ButtonPanel = GameObject.Find("MsgDialog2ButtonPanel");
        DrawUtil.Hide(msgDialog2ButtonPanel);

        msgDialogLongBasePanel = GameObject.Find("MsgDialogLongBasePanel");
        msgDialogLongTextPanel = GameObject.Find("MsgDialogLongTextPanel");
        DrawUtil.Hide(msgDialogLongBasePanel);
        DrawUtil.Hide(msgDialogLongTextPanel);

        msgDialogWithImageBasePanel = GameObject.Find("MsgDialogWithImageBasePanel");
        msgDialogWithImageTextPanel = GameObject.Find("MsgDialogWithImageTextPanel");
        DrawUtil.Hide(msgDialogWithImageBasePanel);
        DrawUtil.Hide(msgDialogWithImageTextPanel);

        // A table already loaded, for example from an asset bundle, is not reloaded from
        // Resources.
        if (dialogs == null)
        {
            MessageDialog.LoadDialog();
        }
    }

    /// <summary>
    /// Replaces the whole table, so it can be called again with a bundle to swap out the table
    /// Awake loaded from Resources.
    /// </summary>
    public static void LoadDialog(AssetBundle assetBundle=null)
    {
        // A bundle without a "Dialog" asset leaves the current table as it is.
        if (assetBundle != null && !assetBundle.Contains("Dialog"))
        {
            return;
        }

        // Rows collect into a local list, and dialogs is replaced only after the load call
        // returns, so lookups never see a half-filled table.
        var results = new List<Dialog>();
        // Called with the split columns of each row. A row with fewer than eight columns throws in
        // ElementAt.
        Action<IEnumerable<string>> f = delegate(IEnumerable<string> cols)
        {
            // Eight columns: id, name, buttons, title, message, left text, right text, image name.
            // A non-numeric id or button count throws.
            results.Add(new Dialog(int.Parse(cols.First()), cols.ElementAt(1),
                                   int.Parse(cols.ElementAt(2)), cols.ElementAt(3),
                                   cols.ElementAt(4), cols.ElementAt(5),
                                   cols.ElementAt(6), cols.ElementAt(7)));
        };

        // The asset name "Dialog" must match the name checked with Contains above.
        GameManager.InitFromAssetBundleOrResources(
                assetBundle,
                "Dialog",
                f,
                GameManager.SplitColByComma);
        // Order is kept from the source rows, which is why First returns the earliest row for a
        // duplicate name or id.
        dialogs = results.ToArray();
    }
}
