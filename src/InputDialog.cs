/*
 * Opens one of several named dialog panels at a time and stores the callbacks for its buttons in
 * static fields. On a button click it fades the panel out and calls the matching callback with the
 * text typed into it. Each opener returns at once when a dialog is already open; otherwise it
 * fades its panel in, blocks input for 0.2 s through InputCanceler and plays a sound. Awake must
 * run first, because it looks up every panel by name and hides it. ButtonClick dispatches on the
 * clicked button's name, and DelayAction clears the input references, waits out the fade and then
 * frees the way for the next dialog.
 */
using System;
using UnityEngine;

public class InputDialog : MonoBehaviour
{
    /// <summary>
    /// 宣言入力ダイアログ用の情報クラス
    /// </summary>
    public class InputDialogInfo
    {
        public string title;
        public string description;
        public string currentText;
        public string leftButtonLabel;
        public string rightButtonLabel;
        public Action<string> leftButtonAction;
        public Action<string> rightButtonAction;

        /// <summary>
        /// startingValue goes to the input's defaultText, while currentText becomes its value.
        /// </summary>
        public string startingValue;
        public int charLimit;
        public UIInput.InputType inputType;
        public UIInput.Validation validation;
        public UIInput.KeyboardType keyboardType;

        /// <summary>
        /// Every argument is optional; the character limit defaults to 10, and the input,
        /// validation and keyboard types default to their standard values.
        /// </summary>
        public InputDialogInfo(
            string _title = "", 
            string _description = "", 
            string _currentText = "", 
            string _lButtonLabel = "", 
            string _rButtonLabel = "", 
            Action<string> _lButtonAction = null, 
            Action<string> _rButtonAction = null,
            string _startingValue = "",
            int _charLimit = 10,
            UIInput.InputType _inputType = UIInput.InputType.Standard,
            UIInput.Validation _validation = UIInput.Validation.None,
            UIInput.KeyboardType _keyboardType = UIInput.KeyboardType.Default
        )
        {
            title = _title;
            description = _description;
            currentText = _currentText;
            leftButtonLabel = _lButtonLabel;
            rightButtonLabel = _rButtonLabel;
            leftButtonAction = _lButtonAction;
            rightButtonAction = _rButtonAction;
            startingValue = _startingValue;
            charLimit = _charLimit;
            inputType = _inputType;
            validation = _validation;
            keyboardType = _keyboardType;
        }
    }

    /// <summary>
    /// Set by each opener and cleared only in DelayAction after the close fade, so a second open
    /// request in between is dropped rather than queued.
    /// </summary>
    public static bool isActive;
    /// <summary>
    /// Button names map to these slots: Button and ButtonLeft run actionPositive, ButtonRight
    /// actionNegative, ButtonUnknown actionThird.
    /// </summary>
    private static Action<string> actionPositive;
    private static Action<string> actionNegative;
    private static Action<string> actionThird;
    /// <summary>
    /// When set, inputFirst gates the positive button, and both inputs supply the string passed to
    /// the callback; DelayAction resets both to null on close.
    /// </summary>
    private static UIInput inputFirst = null;
    private static UIInput inputSecond = null;
    private static InputDialogInfo info = new InputDialogInfo(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, null, null, String.Empty, 10, UIInput.InputType.Standard, UIInput.Validation.None, UIInput.KeyboardType.Default);
    /// <summary>
    /// The panel that DelayAction fades out when any closing button is clicked.
    /// </summary>
    private static GameObject activeGo;
    static GameObject commonInputDialogPanel;
    static GameObject gameStartDialogPanel;
    static GameObject nameSettingDialogPanel;
    static GameObject codeInputDialogPanel;
    static GameObject sexSettingDialogPanel;
    static GameObject eulaCheckDialogPanel;
    static GameObject dataRestoreDialogPanel;
    static GameObject restoreInfoDialogPanel;

    /// <summary>
    /// 共通ダイアログを開く
    /// </summary>
    public static void Open(InputDialogInfo dialogInfo)
    {
        if (isActive) return;

        isActive = true;
        info = dialogInfo;
        activeGo = commonInputDialogPanel;
        actionPositive = info.leftButtonAction;
        actionNegative = info.rightButtonAction;

        // 値を設定
        inputFirst = activeGo.FindChild("Root/Input").GetComponent<UIInput>();
        inputFirst.value = info.currentText;
        inputFirst.defaultText = info.startingValue;
        inputFirst.characterLimit = info.charLimit;
        inputFirst.inputType = info.inputType;
        inputFirst.validation = info.validation;
        inputFirst.keyboardType = info.keyboardType;

        activeGo.SetLabel("Root/DialogTitle", info.title);
        activeGo.SetLabel("Root/DialogText", info.description);

        // An empty right label chooses the single-button layout, so only actionPositive can be
        // triggered; any other label shows the left and right pair.
        if (info.rightButtonLabel == string.Empty)
        {
            activeGo.FindChild("Root/Button").SetActive(true);
            activeGo.FindChild("Root/ButtonLeft").SetActive(false);
            activeGo.FindChild("Root/ButtonRight").SetActive(false);
            activeGo.SetLabel("Root/Button/ButtonLabel", info.leftButtonLabel);
        }
        else
        {
            activeGo.FindChild("Root/Button").SetActive(false);
            activeGo.FindChild("Root/ButtonLeft").SetActive(true);
            activeGo.FindChild("Root/ButtonRight").SetActive(true);
            activeGo.SetLabel("Root/ButtonLeft/ButtonLabel", info.leftButtonLabel);
            activeGo.SetLabel("Root/ButtonRight/ButtonLabel", info.rightButtonLabel);
        }
        
        DrawUtil.FadeIn(activeGo, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        // Blocks input for 0.2 s while the panel appears.
        InputCanceler.SetActive(0.2f);
        GameManager.PlaySFX("se_sys_dialog");
    }

    /// <summary>
    /// ゲーム開始ダイアログを開く(新規作成/データ復旧)
    /// </summary>
    public static void GameStart(Action<string> createAccountAction = null, Action<string> dataRestoreAction = null)
    {
        if (isActive) return;

        DrawUtil.FadeIn(gameStartDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);
        
        // No input is looked up, so inputFirst remains null from the last close, and the create
        // button is never refused for empty text.
        actionPositive = createAccountAction;
        actionNegative = dataRestoreAction;

        isActive = true;
        activeGo = gameStartDialogPanel;
        GameManager.PlaySFX("se_sys_dialog");
    }

    /// <summary>
    /// 名前入力ダイアログを開く(名前登録/変更)
    /// </summary>
    public static void NameSetting(string currentName, Action<string> action)
    {
        if (isActive) return;

        inputFirst = nameSettingDialogPanel.transform.FindChild("Root/Input").GetComponent<UIInput>();
        DrawUtil.FadeIn(nameSettingDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);
        
        // The current name is shown as defaultText; the positive button stays refused until a
        // non-blank name is typed.
        inputFirst.defaultText = currentName;
        actionPositive = action;

        isActive = true;
        activeGo = nameSettingDialogPanel;
        GameManager.PlaySFX("se_sys_dialog");
    }
    
    /// <summary>
    /// コード入力ダイアログを開く
    /// </summary>
    public static void CodeInput(Action<string> actionLeft = null, Action<string> actionRight = null, int limitation = 12)
    {
        if (isActive) return;

        inputFirst = codeInputDialogPanel.transform.FindChild("Root/Input").GetComponent<UIInput>();
        inputFirst.characterLimit = limitation;
        DrawUtil.FadeIn(codeInputDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        actionPositive = actionLeft;
        actionNegative = actionRight;
        isActive = true;
        activeGo = codeInputDialogPanel;
        GameManager.PlaySFX("se_sys_dialog");
    }

    /// <summary>
    /// 性別設定ダイアログを開く
    /// </summary>
    public static void SexSetting(Action<string> maleAction = null, Action<string> femaleAction = null, Action<string> unknownAction = null)
    {
        if (isActive) return;

        DrawUtil.FadeIn(sexSettingDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        // Male, female and unknown map to the positive, negative and third slots, in that order.
        actionPositive = maleAction;
        actionNegative = femaleAction;
        actionThird = unknownAction;

        isActive = true;
        activeGo = sexSettingDialogPanel;
        GameManager.PlaySFX("se_sys_dialog");
    }

    /// <summary>
    /// EULA確認ダイアログを開く
    /// </summary>
    public static void EulaCheck(Action<string> acceptAction = null)
    {
        if (isActive) return;

        DrawUtil.FadeIn(eulaCheckDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);
        
        actionPositive = acceptAction;

        isActive = true;
        activeGo = eulaCheckDialogPanel;
        GameManager.PlaySFX("se_sys_dialog");
    }

    /// <summary>
    /// データ復旧ダイアログを開く
    /// </summary>
    public static void DataRestore(Action<string> restoreAction, Action<string> cancelAction)
    {
        if (isActive) return;

        inputFirst = dataRestoreDialogPanel.transform.FindChild("Root/SupportIdInput").GetComponent<UIInput>();
        inputSecond = dataRestoreDialogPanel.transform.FindChild("Root/PasswordInput").GetComponent<UIInput>();
        
        DrawUtil.FadeIn(dataRestoreDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        // Only the password input is cleared on each open; the support-ID input keeps its previous
        // contents.
        inputSecond.defaultText = String.Empty;
        inputSecond.value = String.Empty;
        
        actionPositive = restoreAction;
        actionNegative = cancelAction;

        isActive = true;
        activeGo = dataRestoreDialogPanel;
        GameManager.PlaySFX("se_sys_dialog");
    }

    /// <summary>
    /// 復旧IDとパスワードの表示ダイアログを開く
    /// </summary>
    public static void RestoreInfo(string supportId, string password, string expireDate, Action<string> sendMailAction = null)
    {
        if (isActive) return;

        DrawUtil.FadeIn(restoreInfoDialogPanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);

        DrawUtil.SetLabel(restoreInfoDialogPanel.transform.FindChild("Root").gameObject, "SupportId", supportId);
        DrawUtil.SetLabel(restoreInfoDialogPanel.transform.FindChild("Root").gameObject, "Password", password);
        DrawUtil.SetLabel(restoreInfoDialogPanel.transform.FindChild("Root").gameObject, "ExpireDate", "有効期限： " + expireDate);

        // With no callback, closing just fades the dialog out; the mail button is handled
        // separately in ButtonClick.
        actionPositive = null;

        isActive = true;
        activeGo = restoreInfoDialogPanel;
        GameManager.PlaySFX("se_sys_dialog");
    }
    
    /// <summary>
    /// ボタンのクリックイベント
    /// </summary>
    public void ButtonClick()
    {
        if (!isActive) return;

        // UIButton.current is the button whose click is being dispatched, so its GameObject name
        // picks the branch; unknown names do nothing.
        switch (UIButton.current.name)
        {
            case "Button":
                if (IsPositiveButtonValid())
                {
                    StartCoroutine(DelayAction(actionPositive));
                    GameManager.PlaySFX("se_sys_kettei02");
                }
                else
                {
                    GameManager.PlaySFX("se_sys_error");
                }
                break;
            case "ButtonLeft":
                if (IsPositiveButtonValid())
                {
                    StartCoroutine(DelayAction(actionPositive));
                    GameManager.PlaySFX("se_sys_kettei02");
                }
                else
                {
                    GameManager.PlaySFX("se_sys_error");
                }
                break;
            case "ButtonRight":
                StartCoroutine(DelayAction(actionNegative));
                GameManager.PlaySFX("se_sys_kettei02");
                break;
            case "ButtonUnknown":
                StartCoroutine(DelayAction(actionThird));
                GameManager.PlaySFX("se_sys_kettei02");
                break;
            // These two cases open other screens without closing this dialog.
            case "OpenEulaButton":
                ServerMessageUtil.ShowEula();
                break;
            case "SendMailButton":
                ServerMessageUtil.ShowRestorePasswordMail();
                break;
            case "DataRestoreButton":
                // Restore proceeds only when the trimmed support ID has exactly 9 characters and
                // the trimmed password exactly 6; for example, 8 and 6 plays the error sound and
                // keeps the dialog open.
                if (inputFirst.value.Trim().Length == 9 && inputSecond.value.Trim().Length == 6)
                {
                    StartCoroutine(DelayAction(actionPositive));
                    GameManager.PlaySFX("se_sys_kettei02");
                }
                else
                {
                    GameManager.PlaySFX("se_sys_error");
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// ポジティブボタンが有効か判定
    /// </summary>
    private static bool IsPositiveButtonValid()
    {
        // Returns false only when an input is set and its trimmed value is empty, so dialogs
        // without an input field always pass; a value of only spaces counts as empty.
        return !((inputFirst != null && inputFirst.value.Trim() == String.Empty));
    }

    /// <summary>
    /// ダイアログを閉じるのとアクションを少し遅延する
    /// </summary>
    static System.Collections.IEnumerator DelayAction(System.Action<string> action)
    {
        // The callback string is the first input's value, then a slash and the second value if a
        // second input exists: support ID 123456789 with password abcdef gives "123456789/abcdef",
        // a single input gives its value alone, and with no inputs the null parts concatenate to
        // an empty string.
        string actionStr = (inputFirst != null ? inputFirst.value : null) + (inputSecond != null ? "/" + inputSecond.value : null);
        // Clearing the references before the wait keeps this dialog's inputs from gating or
        // feeding the next one.
        inputSecond = null;
        inputFirst = null;

        DrawUtil.FadeOut(activeGo, 0.9f, 0.2f, 0f, UITweener.Method.EaseOut);
        // isActive stays true until the wait ends, so during the fade ButtonClick's own guard does
        // not stop a second click; the 0.2 s input block spans that wait.
        InputCanceler.SetActive(0.2f);

        yield return new WaitForSeconds(0.2f);

        // isActive is cleared before the callback so the callback can open another dialog; openers
        // return at once while it is true.
        isActive = false;

        if (action != null) {
            action(actionStr);
        }
    }
    
    void Awake()
    {
        // Panels are looked up by exact GameObject name and hidden; an opener called before this
        // Awake would find a null panel.
        commonInputDialogPanel = GameObject.Find("CommonInputDialogPanel");
        gameStartDialogPanel = GameObject.Find("GameStartDialogPanel");
        nameSettingDialogPanel = GameObject.Find("NameSettingDialogPanel");
        codeInputDialogPanel = GameObject.Find("CodeInputDialogPanel");
        sexSettingDialogPanel = GameObject.Find("SexSettingDialogPanel");
        eulaCheckDialogPanel = GameObject.Find("EulaCheckDialogPanel");
        dataRestoreDialogPanel = GameObject.Find("DataRestoreDialogPanel");
        restoreInfoDialogPanel = GameObject.Find("RestoreInfoDialogPanel");

        DrawUtil.Hide(commonInputDialogPanel);
        DrawUtil.Hide(gameStartDialogPanel);
        DrawUtil.Hide(nameSettingDialogPanel);
        DrawUtil.Hide(codeInputDialogPanel);
        DrawUtil.Hide(sexSettingDialogPanel);
        DrawUtil.Hide(eulaCheckDialogPanel);
        DrawUtil.Hide(dataRestoreDialogPanel);
        DrawUtil.Hide(restoreInfoDialogPanel);
    }

    /// <summary>
    /// Applies the game font every frame through GameManager.
    /// </summary>
    void Update()
    {            
        // フォントの変更
        GameManager.SetFont(this);
    }
}
