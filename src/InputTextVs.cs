/*
 * Drives the word-entry button of a versus word game. The label holds the word being built; under
 * the head rule its final character is fixed and new characters go in front of it. Each Update
 * counts frames and enables the button when the text length is in range or the hint can be used.
 * When the text has changed and the panel is not mid-change, Update recolours the confirm icon and
 * picks the best hint across the player's word books. A press may first swap in the hint, spending
 * one flash-fix, then accepts the word if it is known and not yet said.
 */
using UnityEngine;
using System.Linq;
using EncryptedValues;
using System.Collections.Generic;
using System;

public partial class InputTextVs : MonoBehaviour
{
    /// <summary>
    /// A candidate hint word. whose is the index of the source word book, in the HintColorType
    /// order, so it doubles as the colour index.
    /// </summary>
    public class Hint : IComparable
    {
        public int whose;
        public string yomi;
        public int score;

        /// <summary>
        /// Orders higher scores first: with this.score 5 and other.score 8 the result is 3, so this
        /// sorts after other. A null other counts as smaller, and any non-Hint throws.
        /// </summary>
        public int CompareTo(object other)
        {
            if(other == null) return 1;
            if(this.GetType() != other.GetType())
            {
                throw new ArgumentException("Hint 型ではない", "other");
            }

            return ((Hint)other).score - this.score;
        }

    }

    /// <summary>
    /// The constructor values are replaced in OnEnable by the player's counts. flashFixCnt is the
    /// number of hint uses left; the other two bound the valid word length in IsValid and in the
    /// hint search.
    /// </summary>
    readonly EncryptedInt flashFixCnt = new EncryptedInt(498, 0);
    readonly EncryptedInt fixableMinCnt = new EncryptedInt(78943, 0);
    readonly EncryptedInt fixableMaxCnt = new EncryptedInt(5701, 0);

    /// <summary>
    /// Static, so it is shared by all instances; it is incremented once per Update and passed to
    /// Said with each word.
    /// </summary>
    public static int frames = 0;

    UILabel label;
    UILabel hintLabel;
    UIButton button;
    InitInputPanelVs initInputPanelVs;
    TextInputPanelVs textInputPanelVs;
    UISprite ketteiIcon;
    /// <summary>
    /// Key is the hint word and Value is an index into HintColorTypes; the empty key with 0 means
    /// no hint.
    /// </summary>
    KeyValuePair<string, int> hintWordInfo = new KeyValuePair<string, int>(string.Empty, 0);

    private enum HintColorType
    {
        Default,
        Equip,
        Companion,
        History,
        System,
    }
    /// <summary>
    /// The array order matches the enum, so the whose values 0 to 4 from GetHint2 map to Default,
    /// Equip, Companion, History and System.
    /// </summary>
    private static readonly HintColorType[] HintColorTypes = new[] { HintColorType.Default, HintColorType.Equip, HintColorType.Companion, HintColorType.History, HintColorType.System };

    private static readonly Color32 HintColorDefaultTop = new Color32(0x00, 0x67, 0xDA, 255);
    private static readonly Color32 HintColorDefaultBottom = new Color32(0x0A, 0xDA, 0xFF, 0xFF);
    private static readonly Color32 HintColorEquipTop = new Color32(0x44, 0x90, 0x00, 0xFF);
    private static readonly Color32 HintColorEquipBottom = new Color32(0xB6, 0xD3, 0x1C, 0xFF);
    private static readonly Color32 HintColorCompanionTop = new Color32(0xEF, 0x26, 0x26, 0xFF);
    private static readonly Color32 HintColorCompanionBottom = new Color32(0xF8, 0xBD, 0x67, 0xFF);
    private static readonly Color32 HintColorHistoryTop = new Color32(0xB6, 0xB6, 0x44, 0xFF);
    private static readonly Color32 HintColorHistoryBottom = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
    private static readonly Color32 HintColorSystemTop = new Color32(0xDA, 0x67, 0xEF, 0xFF);
    private static readonly Color32 HintColorSystemBottom = new Color32(0xFF, 0xDA, 0xF8, 0xFF);
    /// <summary>
    /// Update compares lastUpdatedText with the label to set bChangedInputText. bUpdateFavWord asks
    /// for the hint effect to be refreshed once a new hint is stored.
    /// </summary>
    private string lastUpdatedText = string.Empty;
    private bool bChangedInputText = false;
    private bool bUpdateFavWord = false;

    public string GetText()
    {
        return label.text;
    }

    public char SetHead(char? c)
    {
        // A null head is replaced by a random head character from Chars, and that character is
        // returned.
        if(c == null)
        {
            var head = Chars.GetRandomHead();
            this.label.text = head.ToString();
            return head;
        }
        this.label.text = c.ToString();
        return c.Value;
    }

    public void SetHead(string text)
    {
        this.label.text = text;
    }

    public char GetHead()
    {
        // Throws on an empty label.
        return this.label.text[0];
    }

    public bool BackSpace()
    {
        var currentText = this.label.text;
        // Returns false when there is nothing to remove, so a single head character is never
        // deleted.
        if(currentText.Length <= 1) return false;
        switch(QuestManager.GetRule())
        {
            case QuestManager.GameRule.Head:
                // The head rule removes the character before the fixed final one: "abc" becomes
                // "ac".
                this.label.text = string.Format("{0}{1}",
                    currentText.Substring(0, currentText.Length - 2),
                    currentText[currentText.Length - 1]);
                break;
            case QuestManager.GameRule.TwoChars:
                // The two-character rule never deletes its first two characters: "ab" returns
                // false and "abc" becomes "ab".
                if(currentText.Length > 2)
                {
                    this.label.text = currentText.Substring(0, currentText.Length - 1);
                }
                else { return false; }
                break;
            default:
                this.label.text = currentText.Substring(0, currentText.Length - 1);
                break;
        }
        return true;
    }

    public bool AddChar(char c)
    {
        // Text is capped at 10 characters; beyond that the character is refused and false is
        // returned.
        if(this.label.text.Length < 10)
        {
            if(QuestManager.GetRule() == QuestManager.GameRule.Head)
            {
                // Inserts before the fixed final character: "xc" plus 'y' gives "xyc".
                this.label.text = this.label.text.Insert(this.label.text.Length - 1, c.ToString());
            }
            else
            {
                this.label.text += c;
            }
            return true;
        }
        return false;
    }

    public char GetLastChar()
    {
        // Under the head rule the last editable character is the second to last; otherwise it is
        // the last one.
        return this.label.text[this.label.text.Length - (QuestManager.GetRule() == QuestManager.GameRule.Head ? 2 : 1)];
    }

    public void ReplaceLast(char newChar)
    {
        var currentText = this.label.text;
        // Keeps the same layout as AddChar: only the last editable character is swapped, and the
        // fixed final character stays in place.
        this.label.text = (QuestManager.GetRule() == QuestManager.GameRule.Head) ?
            currentText.Substring(0, currentText.Length - 2) + newChar + currentText[currentText.Length - 1] :
            currentText.Substring(0, currentText.Length - 1) + newChar;
    }

    public bool Finish(string text)
    {
        // Accepts only a word that is known and not yet said. Otherwise one of two sounds is
        // played, which tells an already-said word apart from an unknown one.
        if(GameManager.playerVs.DoYouKnow(text) && !GameManager.playerVs.HaveYouSaid(text))
        {
            return true;
        }
        else if(GameManager.playerVs.DoYouKnow(text))
        {
            GameManager.PlaySFX(nameof(Se_Battle.Kengo_029));
        }
        else
        {
            GameManager.PlaySFX(nameof(Se_Battle.Kengo_027));
        }
        return false;
    }

    private void ChangeColor()
    {
        this.label.color = Color.black;
        // The icon starts gray. It turns orange for a valid, known, unsaid word shorter than 3
        // characters or ending in "ん", and blue for any other such word.
        this.ketteiIcon.spriteName = "002_InputPanel_OK_Gray";
        if(IsValid(this.label.text))
        {
            if(GameManager.playerVs.DoYouKnow(this.label.text) && !GameManager.playerVs.HaveYouSaid(this.label.text))
            {
                this.ketteiIcon.spriteName = this.label.text.Length < 3 || this.label.text.EndsWith("ん") ?
                    "002_InputPanel_OK_Orange" : "002_InputPanel_OK_Blue";
            }
        }
        // Preloads by the first character for up to length plus 1 entries, capped at 10; First()
        // throws on an empty label.
        Database.PreloadForId(this.label.text.First(), Mathf.Min(this.label.text.Length + 1, 10));
    }

    private void ResetHint()
    {
        // Clears the stored hint before UpdateHintEffect reads it, so the effect is refreshed with
        // an empty word.
        this.hintWordInfo = new KeyValuePair<string, int>(string.Empty, 0);
        this.ResetHintLabel();
        this.UpdateHintEffect();
    }

    private void ResetHintLabel()
    {
        this.hintLabel.text = string.Empty;
    }

    private void SetHintLabel(string word, HintColorType hintColorType)
    {
        // An empty or null word only clears the label, and the gradient is left unchanged.
        if(string.IsNullOrEmpty(word))
        {
            this.ResetHintLabel();
            return;
        }
        this.hintLabel.text = word;

        switch(hintColorType)
        {
            // Any value that has no case of its own falls through to the default colours.
            default:
            case HintColorType.Default:
                this.hintLabel.gradientTop = HintColorDefaultTop;
                this.hintLabel.gradientBottom = HintColorDefaultBottom;
                break;
            case HintColorType.Equip:
                this.hintLabel.gradientTop = HintColorEquipTop;
                this.hintLabel.gradientBottom = HintColorEquipBottom;
                break;
            case HintColorType.Companion:
                this.hintLabel.gradientTop = HintColorCompanionTop;
                this.hintLabel.gradientBottom = HintColorCompanionBottom;
                break;
            case HintColorType.History:
                this.hintLabel.gradientTop = HintColorHistoryTop;
                this.hintLabel.gradientBottom = HintColorHistoryBottom;
                break;
            case HintColorType.System:
                this.hintLabel.gradientTop = HintColorSystemTop;
                this.hintLabel.gradientBottom = HintColorSystemBottom;
                break;
        }
        this.hintLabel.color = Color.white;
    }

    private void SetNewTheme(string text)
    {
        // Each rule derives the next theme from the current label, which still holds the accepted
        // word at this point. The head rule takes a new head from its tail, and the two-character
        // rule sets a two-character string.
        switch(QuestManager.GetRule())
        {
            case QuestManager.GameRule.Head:
                char? newHead = Chars.ChangeForTail(this.label.text);
                this.SetHead(newHead);
                break;
            case QuestManager.GameRule.TwoChars:
                string new2Head = Chars.ChangeForHead2(this.label.text);
                this.SetHead(new2Head);
                break;
            default:
                char? tail = Chars.ChangeForHead(this.label.text);
                this.SetHead(tail);
                break;
        }
    }

    // "OK" ボタンとして使われた場合の処理
    private void ResetTextPanel(string text)
    {
        // SetNewTheme comes last because it reads the accepted word from the label before
        // overwriting it.
        this.ResetHint();
        this.initInputPanelVs.ReplaceUsedButtonsWithTween(text);
        this.SetNewTheme(text);
    }
    void OnPress(bool isDown)
    {
        // Only the press-down edge is handled, and nothing happens after time-up.
        if(!isDown) return;

        if(TimeCounterVs.TimeUp()) return;

        // Checked before the label is overwritten. A usable hint replaces the text, uses up one
        // flash-fix and sends the new count to the panel.
        bool isFixable = this.IsFixable();
        if(isFixable)
        {
            this.label.text = this.hintLabel.text;
            --this.flashFixCnt.value;
            TextInputPanelVs.SetFlashFixCount(this.flashFixCnt);
        }

        // After a fix this is the hint word, so the hint is what gets judged.
        var currentText = this.label.text;
        if(this.Finish(currentText))
        {
            var player = GameManager.playerVs;
            var type = player.GetInputType();
            switch(type)
            {
                case PlayerVs.InputType.Word:
                    TimeCounterVs.SubWord(1);
                    break;
                default:
                    break;
            }
            // The first accepted word starts the stopwatch, unpauses the background effect and
            // starts the battle music.
            if(GameManager.stopwatch.IsRunning == false)
            {
                GameManager.stopwatch.Start();
                TextInputBgEffect.Pause(false);
                BattleVs.PlayBattleMusic(false);
            }
            this.ResetTextPanel(currentText);
            var wordInfo = player.Said(currentText, frames);
            var scoreTotal = wordInfo.score.GetTotalScore();
            this.textInputPanelVs.SetTextInputEffect(scoreTotal, currentText.Length);
            // isFixable tells the mission rules whether the entered word came from the hint.
            MissionManager.CheckRules(VersusManager.mission, MissionManager.RuleCheckAt.TextInput_Enter, wordInfo, isFixable);
        }
        else if(!GameManager.playerVs.HaveYouSaid(currentText))
        {
            GameManager.playerVs.Said(currentText, frames);
        }
    }

    // "TextInputButton"
	void Awake()
    {
        this.label = DrawUtil.GetLabel("TextInputButton/Label");
        this.hintLabel = DrawUtil.GetLabel("TextInputButton/HintLabel");
        this.button = this.GetComponent<UIButton>();
        this.initInputPanelVs = GameObject.Find("textInputPanelVs").GetComponent<InitInputPanelVs>();
        this.textInputPanelVs = GameObject.Find("textInputPanelVs").GetComponent<TextInputPanelVs>();
        this.ketteiIcon = GameObject.Find("TextInputButton/Kettei").GetComponent<UISprite>();
    }

    void OnEnable()
    {
        // Under the head rule the label is anchored on the right, where its fixed final character
        // sits.
        this.label.pivot = QuestManager.GetRule() == QuestManager.GameRule.Head ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;

        this.Reset();

        // These counts are reloaded from the player every time the component is enabled.
        this.flashFixCnt.value = GameManager.playerVs.GetFlashFixCnt();
        this.fixableMinCnt.value = GameManager.playerVs.GetFixableMinCnt();
        this.fixableMaxCnt.value = GameManager.playerVs.GetFixableMaxCnt();

        if(VersusManager.IsDuelBattle())
        {
            // リセット
            DuelUtil.ResetCheckEnemyAttack();
        }
    }

    void OnDisable()
    {
        this.Reset();
    }

    private void Reset()
    {
        this.lastUpdatedText = string.Empty;
        this.bChangedInputText = false;
        this.bUpdateFavWord = false;
        this.hintWordInfo = new KeyValuePair<string, int>(string.Empty, 0);
    }

    private bool IsValid(string text)
    {
        // Both bounds are inclusive.
        return this.fixableMinCnt <= text.Length && text.Length <= this.fixableMaxCnt;
    }

    private KeyValuePair<string, int> GetHint()
    {
        // Uses every button character as the set the hint may draw from.
        return this.GetHint2(InitInputPanelVs.GetButtonTextAll().ToList());
    }

    private bool IsFixable()
    {
        // A hint is usable only if its length is in range, a flash-fix is left, and it is
        // non-empty and different from the current text.
        string hint = this.hintLabel.text;
        if(IsValid(hint) == false)
        {
            return false;
        }
        if(this.flashFixCnt <= 0 || hint == string.Empty || hint == this.label.text)
        {
            return false;
        }

        var disableLine = VersusManager.Rule.DisablePanelLine;
        if(disableLine > 0)
        {
            // ラインアウトしている
            string unchanged = Chars.Unchange(hint);
            if(InitInputPanelVs.GetButtonTextAll().Skip((disableLine - 1) * 5).Take(5).Any(c => unchanged.Contains(c)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Takes one hint from the player's own book, then one from each enabled book in the order
    /// equip, companion, history, system. A later hint replaces the best one when its score is at
    /// least the best score known when that book is queried.
    /// </summary>
    public KeyValuePair<string, int> GetHint(IList<char> buttons)
    {
        var player = GameManager.playerVs;
        string hint = player.CanUseMyWordBook ?
            player.GetWordBook().GetHintWord(label.text, buttons, this.fixableMinCnt, this.fixableMaxCnt, 100) :
            string.Empty;
        hint = player.HaveYouSaid(hint) ? string.Empty : hint;
        string hintBest = hint;
        var scoreBest = Score.Calc(hintBest);

        string equipHint = null;
        string companionHint = null;
        string historyHint = null;
        string systemHint = null;
        Func<WordBook, int, string> getHintAndCheckScore = (wb, highScore) =>
        {
            string newHint = new string(wb.GetHintWord(label.text, buttons, this.fixableMinCnt, this.fixableMaxCnt, 100).ToCharArray());
            if(player.HaveYouSaid(newHint) == false)
            {
                var score = Score.Calc(newHint);
                if(score >= highScore)
                {
                    hintBest = newHint;
                    scoreBest = score;
                }
            }
            return newHint;
        };

        var equipWBHolder = player.GetEquippedWordBook();
        if(player.CanUseEquipWordBook && equipWBHolder != null)
            equipHint = getHintAndCheckScore(equipWBHolder, scoreBest);
        if(player.CanUseCompanionWordBook && player.Companion != null)
            companionHint = getHintAndCheckScore(player.Companion.GetWordBook(), scoreBest);
        if(player.CanUseHistoryWordBook && player.GetHistoryBookCnt() > 0)
            historyHint = getHintAndCheckScore(player.HistoryBook, scoreBest);
        if(player.CanUseSystemWordBook && player.SystemWordBook.Count() > 0)
            systemHint = getHintAndCheckScore(player.SystemWordBook, scoreBest);

        if(string.IsNullOrEmpty(hintBest))
            return new KeyValuePair<string, int>(string.Empty, 0);
        // Orders the hints by source, depending on which word-book skills the equipment has. The
        // colour then comes from the first entry equal to hintBest, compared by reference.
        var hints = (player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerMyWordBook) ||
            player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerCompanionWordBook)) ?
            (player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerEquipWordBook) ?
                new[] { systemHint, hint, equipHint, historyHint, companionHint } :
                new[] { systemHint, hint, historyHint, companionHint, equipHint }) :
            (player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerEquipWordBook) ?
                new[] { systemHint, equipHint, historyHint, companionHint, hint } :
                new[] { systemHint, historyHint, companionHint, equipHint, hint });
        int target = 0;
        string r = hints.FirstOrDefault(o => o == hintBest);
        if(object.ReferenceEquals(r, systemHint)) target = (int)HintColorType.System;
        else if(object.ReferenceEquals(r, historyHint)) target = (int)HintColorType.History;
        else if(object.ReferenceEquals(r, companionHint)) target = (int)HintColorType.Companion;
        else if(object.ReferenceEquals(r, equipHint)) target = (int)HintColorType.Equip;
        else target = (int)HintColorType.Default;

        return new KeyValuePair<string, int>(hintBest, target);
    }

    /// <summary>
    /// A stable insertion sort. For Hint it puts the highest scores first and keeps ties in their
    /// insertion order: scores [3,7,7] become [7,7,3], with the two 7s in their original order.
    /// </summary>
    private static void InsertSort<T>(IList<T> a) where T : IComparable
    {
        int N = a.Count;
        for(int i = 1; i < N; i++)
        {
            for(int j = i; j >= 1 && a[j - 1].CompareTo(a[j]) > 0; j--)
            {
                T b = a[j];
                a[j] = a[j - 1];
                a[j - 1] = b;
            }
        }
    }

    public KeyValuePair<string, int> GetHint2(IList<char> buttons)
    {
        var player = GameManager.playerVs;

        Func<int, WordBook, Hint> filterAndGetHintAndCheckScore = (whose, wb) =>
        {
            // Drops words already said and scores the rest. After sorting, the top entry is kept,
            // or null if none is left.
            var hints = wb.GetHintWords(label.text, buttons, this.fixableMinCnt, this.fixableMaxCnt, 100)
                .Where(w => !player.HaveYouSaid(w))
                .Select(w => new Hint { whose = whose, yomi = w, score = Score.Calc(w) })
                .ToList();
            InsertSort(hints);
            return hints.FirstOrDefault();
        };

        // Books are added in whose order 0 to 4, so the stable sort keeps equal scores in that
        // order.
        var hintlist = new List<Hint>();

        if(player.CanUseMyWordBook)
            hintlist.Add(filterAndGetHintAndCheckScore(0, player.GetWordBook()));
        var equipWB = player.GetEquippedWordBook();
        if(player.CanUseEquipWordBook && equipWB != null)
            hintlist.Add(filterAndGetHintAndCheckScore(1, equipWB));
        if(player.CanUseCompanionWordBook && player.Companion != null)
            hintlist.Add(filterAndGetHintAndCheckScore(2, player.Companion.GetWordBook()));
        if(player.CanUseHistoryWordBook && player.GetHistoryBookCnt() > 0)
            hintlist.Add(filterAndGetHintAndCheckScore(3, player.HistoryBook));
        if(player.CanUseSystemWordBook && player.SystemWordBook.Count() > 0)
            hintlist.Add(filterAndGetHintAndCheckScore(4, player.SystemWordBook));

        // Books with no candidate add null, and these are removed here.
        hintlist.RemoveAll(h => h == null);

        if(hintlist.Any() == false)
            return new KeyValuePair<string, int>(string.Empty, 0);
        if(hintlist.Count == 1)
            return new KeyValuePair<string, int>(hintlist[0].yomi, hintlist[0].whose);

        InsertSort(hintlist);

        var best = hintlist.First();
        // All hints sharing the top score. With two or more, the source priority below decides.
        var bestHints = hintlist.Where(h => h.score == best.score).ToList();

        if(bestHints.Count() == 1)
            return new KeyValuePair<string, int>(best.yomi, best.whose);

        // Priority of sources by whose. The system book (4) always comes first. With an own-book
        // or companion skill plus an equip skill, for example, the order is 4, 0, 1, 3, 2.
        int[] priority = (player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerMyWordBook) ||
            player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerCompanionWordBook)) ?
            (player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerEquipWordBook) ?
                new[] { 4, 0, 1, 3, 2 } :
                new[] { 4, 0, 3, 2, 1 }) :
            (player.avatar.GetCurrentEquipmentsWithSkill().Any(EquipmentManager.IsSkillTargetPlayerEquipWordBook) ?
                new[] { 4, 1, 3, 2, 0 } :
                new[] { 4, 3, 2, 1, 0 });

        foreach(var whose in priority)
        {
            Hint h = bestHints.FirstOrDefault(_ => _.whose == whose);
            if(h != null)
                return new KeyValuePair<string, int>(h.yomi, h.whose);
        }

        return new KeyValuePair<string, int>(best.yomi, best.whose);
    }

    void Update()
    {
        ++frames;
        // The button is also enabled when the text is invalid but the hint can be used.
        button.isEnabled = IsValid(label.text) || IsFixable();
        if(this.lastUpdatedText != label.text)
        {
            this.bChangedInputText = true;
            this.lastUpdatedText = label.text;
        }

        if(this.bChangedInputText)
        {
            // While the panel is changing, the hint is not recomputed. It is kept only while it
            // still starts with the text, and the change flag stays set so the hint is rebuilt
            // once the change ends.
            if(InitInputPanelVs.isChanging == false)
            {
                this.UpdateHintText();
                this.bChangedInputText = false;
            }
            else if(!this.hintLabel.text.StartsWith(label.text))
            {
                this.ResetHint();
            }
        }
        // Set by UpdateHintText, so the effect follows the new hint in the same frame.
        if(this.bUpdateFavWord)
        {
            this.UpdateHintEffect();
        }

        if(VersusManager.IsDuelBattle())
        {
            // 敵からの攻撃チェック
            DuelUtil.CheckEnemyAttack();
        }
    }

    public void UpdateHintText()
    {
        // ChangeColor runs before the hint lookup. The hint's Value selects the colour from
        // HintColorTypes.
        this.ChangeColor();
        this.hintWordInfo = GetHint();
        this.SetHintLabel(this.hintWordInfo.Key, HintColorTypes[this.hintWordInfo.Value]);
        this.bUpdateFavWord = true;
    }

    private void UpdateHintEffect()
    {
        // Passes the hint word, or an empty string when there is none.
        this.UpdateFavWordHintEffect( (!string.IsNullOrEmpty(this.hintWordInfo.Key) ? this.hintWordInfo.Key : string.Empty) );
        this.bUpdateFavWord = false;
    }
}
