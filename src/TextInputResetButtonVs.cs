/*
 * Runs the reset button of the versus text input panel and the recover button that buys the resets
 * back with gems. A press on the reset button (OnPress) uses up one reset. It first tries up to
 * GetResetCntUntilFlash times to build a 25-character set for which InputTextVs finds a hint; if
 * none is found it replaces the unused buttons instead. It then updates the remaining-count label
 * and the recover button. Recover refills the resets to the maximum and charges a gem price that
 * rises with each use. All state is static, so TimeCounterVs can call UpdateRecoverButton every
 * frame, and OnEnable resets that state for each round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TextInputResetButtonVs : MonoBehaviour {

    /// <summary>
    /// OnPress does nothing while this is false; it is cleared after each accepted press and set
    /// again in OnEnable.
    /// </summary>
    public static bool isEnable = false;

    static UILabel labelRemainResetCount;
    static GameObject goResetButton;
    static GameObject goRecoverButton;
    static UIButton resetButton;
    static UIButton recoverButton;
    static BoxCollider coliResetButton;

    /// <summary>
    /// Gem price of a recover, indexed by useResetCount: the first recover costs 1, the second 2,
    /// and the fifth and every later one 20.
    /// </summary>
    static readonly int[] NeedGemTable = { 1, 2, 5, 10, 20 };

    static EncryptedInt resetLeftNum = new EncryptedInt(67431, 5);
 
    /// <summary>
    /// Stays within 0..NeedGemTable.Length-1 because Recover stops incrementing at the last index,
    /// so NeedGemTable[useResetCount] never goes out of range.
    /// </summary>
    static int useResetCount = 0;        // 連続使用回数
    /// <summary>
    /// Whether the recover button is currently shown; Show and Hide check it so the fade tweens
    /// start only on a change of state and not on every frame.
    /// </summary>
    static bool isActive = false;
    /// <summary>
    /// While true, UpdateRecoverButton keeps the recover button hidden; OnEnable clears it.
    /// </summary>
    static bool isCanceled = false;
    /// <summary>
    /// Text at the last partial replacement; a second reset on the same text switches to a complete
    /// replacement.
    /// </summary>
    static string lastText;

    static InputTextVs inputTextVs;

    InitInputPanelVs initInputPanelVs;

    System.Action updater;

    /// <summary>
    /// The button shows only when every reset is used up, it is not canceled and the rule allows
    /// resets, when the mode is not Time or more than 3 seconds remain, and when the player can pay
    /// the current price. Example: no resets left, useResetCount 1, 1 gem; the price is 2, so it
    /// hides.
    /// </summary>
    public static void UpdateRecoverButton()
    {
        bool disableRecoverButton = resetLeftNum > 0 || isCanceled || VersusManager.Rule.DisableReset;
        if (disableRecoverButton)
        {
            Hide();
        }
        else if (TimeCounterVs.GetTime() > 3 || GameManager.playerVs.GetInputType() != PlayerVs.InputType.Time)
        {
            bool enableRecoverButton = GameManager.player.GetGems() >= NeedGemTable[useResetCount];
            if (enableRecoverButton)
            {
                Show(NeedGemTable[useResetCount]);
            }
            else
            {
                Hide();
            }
        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// Checks the gems again at click time and logs the use with a 1-based two-digit suffix, e.g.
    /// useResetCount 0 gives "RecoverInputPanel_01".
    /// </summary>
    public void OnClickItemRecoverButton()
    {
        if (GameManager.player.GetGems() >= NeedGemTable[useResetCount])
        {
            Analyzer.TrackUseGem(Analyzer.DiaType.Other, "RecoverInputPanel_" + (useResetCount + 1).ToString("00"), NeedGemTable[useResetCount]);
            Recover();
        }
    }

    /// <summary>
    /// Writes the price into the button label, makes the button clickable and fades it in.
    /// </summary>
    private static void Show(int needGemNum)
    {
        if (!isActive)
        {
            DrawUtil.SetLabel(goRecoverButton, "ItemRecoverIcon/IconAndLabel/Label", needGemNum.ToString());
            recoverButton.enabled = true;
            recoverButton.defaultColor = Color.white;
            DrawUtil.FadeInWithChildren(goRecoverButton, 0.8f, 0.2f, 0.0f, UITweener.Method.EaseOutBack);
            isActive = true;
        }
    }

    private static void Hide()
    {
        if (isActive)
        {
            // A clear disabled colour keeps the button invisible once it is disabled during the
            // fade-out.
            recoverButton.disabledColor = Color.clear;
            recoverButton.enabled = false;
            DrawUtil.FadeOutWithChildren(goRecoverButton, 1.2f, 0.1f, 0.0f, UITweener.Method.EaseOut);
            isActive = false;
        }
    }

    /// <summary>
    /// The refill sets resetLeftNum above zero, so the UpdateRecoverButton call below hides the
    /// recover button, and the next recover costs the next table entry.
    /// </summary>
    private void Recover()
    {
        // リセット
        resetLeftNum.value = GameManager.playerVs.GetMaxResetCount();
        // ジェム消費
        int usedGem = NeedGemTable[useResetCount];
        // Deducts the gems from the local status and reports the same amount to VersusManager.
        GameManager.player.status.gems -= usedGem;
        VersusManager.UseGem(usedGem);
        // 連続使用回数
        if (useResetCount < NeedGemTable.Length - 1) useResetCount++;

        // 表示更新
        UpdateRecoverButton();
        UpdateResetRemain();
        TextInputPanelVs.UpdateGemStatus();

        GameManager.PlaySFX("se_sys_itemmax");
    }

    private void UpdateResetRemain()
    {
        // The label is capped at 99, so 150 resets show as 99. The collider is switched off at
        // zero resets, so the reset button stops receiving presses.
        labelRemainResetCount.text = Mathf.Min(resetLeftNum, 99).ToString() + "回";
        coliResetButton.enabled = resetLeftNum > 0;
    }

    void OnPress(bool isDown)
    {
        // Acts only on press-down, so a press-and-release counts as a single reset.
        if (isDown)
        {
            if (isEnable && resetLeftNum > 0)
            {
                InitInputPanelVs.HideFavWordHints();

                string currentText = inputTextVs.GetText();
                // A default pair has a null Key, which the IsNullOrEmpty checks below treat as "no
                // candidate found".
                var mustChars = new KeyValuePair<string, int>();

                // 1~3回仕掛けるまでの間は、単語が仕掛られたら必ず最後の一文字以外がその単語になるように25文字をセットする
                int resetUntilFlash = GameManager.playerVs.GetResetCntUntilFlash();
                if (resetUntilFlash > 0)
                {
                    // Characters still in use for the current text are always kept in every
                    // candidate set.
                    var baseUsedChars = InitInputPanelVs.GetUsedButtonChars(currentText).ToArray();
                    // Each try draws new random samples to fill the set up to 25. If every try
                    // fails, mustChars stays empty and the fallback below runs; for example, a
                    // value of 3 allows up to three tries.
                    for (; resetUntilFlash > 0; resetUntilFlash--)
                    {
                        // 仕掛ける候補決定
                        var sampleChars = new Chars.Supplier(baseUsedChars);
                        var chars = new List<char>(baseUsedChars);
                        while (chars.Count < 25) chars.Add(sampleChars.Sample());
                        mustChars = inputTextVs.GetHint2(chars);
                        // 候補が見つかったらリセットして終了
                        if (!string.IsNullOrEmpty(mustChars.Key))
                        {
                            // Replaces all buttons at once with the chosen set, so the hinted word
                            // becomes buildable.
                            StartCoroutine(initInputPanelVs.SpecifiedReplaceSimultaneously(chars));
                            // Remembering the text
                            // lets a second reset on the same input replace tiles completely.
                            TextInputResetButtonVs.lastText = currentText;
                            break;
                        }
                    }
                }

                // 候補が見つからなかったら差し替えるだけ
                if (string.IsNullOrEmpty(mustChars.Key))
                {
                    // A different text gets a partial replacement and is remembered; the same text
                    // pressed again gets every unused button replaced.
                    if (TextInputResetButtonVs.lastText != currentText)
                    {
                        initInputPanelVs.ReplaceNotUsedButtonsWithTween(currentText);
                        TextInputResetButtonVs.lastText = currentText;
                    }
                    else
                    {
                        initInputPanelVs.ReplaceNotUsedButtonsCompletelyWithTween(currentText);
                    }
                }
                // Blocks further resets until OnEnable runs again.
                isEnable = false;
                // Under the NoLimitReset rule the count never drops, so the reset button stays
                // usable.
                if (!VersusManager.Rule.NoLimitReset) resetLeftNum--;

                // Resetting can fulfil mission rules, so they are checked after every reset.
                MissionManager.CheckRules(VersusManager.mission, MissionManager.RuleCheckAt.TextInput_Reset, null, false);

                UpdateResetRemain();
                UpdateRecoverButton();

                GameManager.PlaySFX("se_shiritori_item_01");
                GameManager.playerVs.AddUsedItem(1);
            }
        }
    }

    /// <summary>
    /// Caches scene objects by name. If any named object is missing, Find returns null and the
    /// GetComponent call throws, so this GameObject must be created alongside them.
    /// </summary>
    void Awake()
    {
        initInputPanelVs = GameObject.Find("textInputPanelVs").GetComponent<InitInputPanelVs>();
        inputTextVs = GameObject.Find("TextInputButton").GetComponent<InputTextVs>();

        goResetButton = GameObject.Find("PanelResetButton/ResetButton");
        goRecoverButton = GameObject.Find("PanelResetButton/RecoverButton");
        resetButton = goResetButton.GetComponent<UIButton>();
        coliResetButton = goResetButton.GetComponent<BoxCollider>();
        recoverButton = goRecoverButton.GetComponent<UIButton>();
        labelRemainResetCount = goResetButton.GetComponent<UILabel>("RemainCount");
    }

    /// <summary>
    /// Starts a round with the full reset count, the first gem price and the recover button hidden
    /// at once rather than faded.
    /// </summary>
    void OnEnable()
    {
        resetLeftNum.value = GameManager.playerVs.GetMaxResetCount();
        useResetCount = 0;
        UpdateResetRemain();
        recoverButton.disabledColor = Color.clear;
        recoverButton.enabled = false;
        DrawUtil.HideWithChildren(goRecoverButton);
        isActive = false;
        isCanceled = false;
        isEnable = true;
        lastText = string.Empty;
    }

    void Update()
    {
        if (updater != null)
        {
            updater();
        }
    }
}
