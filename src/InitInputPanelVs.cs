/*
 * Runs a 5×5 grid of kana input buttons. Start builds the grid once and fills it with a theme plus
 * sampled characters, and coroutines later swap characters with per-button animations. All shared
 * state is static: the button array, the InputTextVs reference, the busy flags and the in-flight
 * counter. The static helpers therefore work only after Start has run. Each replacement coroutine
 * starts one swap animation per affected button and polls changingWordCount until every label has
 * changed. It then lays the grid out in sorted order and calls UpdateHintText.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class InitInputPanelVs : MonoBehaviour
{
    public static bool isReplacing = false;
    public static bool isChanging = false;
    /// <summary>
    /// Counts swap coroutines that have started but not yet changed their label. It is shared by
    /// every swap, so overlapping replacements also wait for each other's buttons.
    /// </summary>
    public static int changingWordCount = 0;
    /// <summary>
    /// Multiplier on grid animation durations; with the default, a 0.3 s slide lasts about 0.2 s.
    /// The panel fades in ShowTextInputPanel and HideTextInputPanel ignore it.
    /// </summary>
    static float animTimeScale = 0.6666667f;

    void OnEnable() {
    }

    void OnDisable() {
    }

    public static void SetAnimTimeScale(float scale) {
        animTimeScale = scale;
    }

    //and add 「ん」 and 「ー」
    static readonly char[] Addition = { 'ん', 'ー' };

    /// <summary>
    /// Word last shown by ShowFavWordHints; empty means no hints are showing, and HideFavWordHints
    /// then does nothing.
    /// </summary>
    static string prevHintWord = string.Empty;

    /// <summary>
    /// Wraps one grid cell found by scene name. The local position cached at construction is the
    /// cell's home slot used by MoveButton, whatever tweens do later.
    /// </summary>
    class Button {
        public GameObject go;
        public UILabel label;
        public UISprite sprite;
        public Vector3 position;
        public string name;
        public GameObject favWordHintEffect;

        public Button(string name) {
            this.name = name;
            this.go = GameObject.Find(name);
            this.label = go.GetComponentInChildren<UILabel>();
            this.sprite = go.transform.FindChild("Background").GetComponent<UISprite>();
            var pos = go.transform.localPosition;
            this.position = new Vector3(pos.x, pos.y, pos.z);
            this.favWordHintEffect = go.transform.Find("FavWordHint").gameObject;
        }

        /// <summary>
        /// Recolours the background together with the text, so the sprite always matches the shown
        /// kana.
        /// </summary>
        public void SetText(char c) {
            this.label.text = c.ToString();
            this.sprite.spriteName = GetColorSprite(c);
        }

        /// <summary>
        /// An empty label makes First throw.
        /// </summary>
        public char GetText() {
            return this.label.text.First();
        }

        public void MoveTo(Vector3 dst) {
            this.go.transform.localPosition = dst;
        }

        public TweenPosition MoveToWithTween(Vector3 dst, float duration, UITweener.Method method = UITweener.Method.Linear) {
            TweenPosition tween = TweenPosition.Begin(this.go, duration, dst);
            tween.method = method;
            return tween;
        }

        public TweenScale ChangeScaleWithTween(float duration, Vector3 dst, UITweener.Method method = UITweener.Method.Linear) {
            TweenScale tween = TweenScale.Begin(this.go, duration, dst);
            tween.method = method;
            return tween;
        }

        /// <summary>
        /// The counter is raised before the first yield, so it is already counted when
        /// StartCoroutine returns to the caller. With the default scale it waits about 0.067 s,
        /// swaps the text, pops to 1.1 and shrinks back over about 0.133 s.
        /// </summary>
        public IEnumerator BounceAndReplaceWith(char c) {
            changingWordCount++;
            yield return new WaitForSeconds(0.1f * animTimeScale);
            this.SetText(c);
            changingWordCount--;
            this.go.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
            TweenScale.Begin(this.go, 0.2f * animTimeScale, Vector3.one);
        }

        /// <summary>
        /// Squeezes the button to zero width, swaps the character while it is flat, then widens it
        /// again. The counter drops at the swap, not when the widening ends.
        /// </summary>
        public IEnumerator OffAndReplaceWith(char c) {
            changingWordCount++;
            this.ChangeScaleWithTween(0.1f * animTimeScale, new Vector3(0.0f, 1f, 1f), UITweener.Method.EaseOut);
            yield return new WaitForSeconds(0.1f * animTimeScale);
            this.SetText(c);
            changingWordCount--;
            this.ChangeScaleWithTween(0.1f * animTimeScale, Vector3.one, UITweener.Method.EaseOut);
        }

        /// <summary>
        /// With colouring on, rows map to colours: the あ and や rows are red, か and ら are white, さ
        /// and わ are green, and so on. Characters outside these rows, such as ん and ー, get the
        /// plain sprite.
        /// </summary>
        static string GetColorSprite(char c) {
            if (!GameManager.IsColored)
                return "001_InputButton_01";
            switch(c) {
                case 'あ':
                case 'い':
                case 'う':
                case 'え':
                case 'お':
                    return "001_InputButton_01_Red";
                case 'か':
                case 'き':
                case 'く':
                case 'け':
                case 'こ':
                    return "001_InputButton_01_White";
                case 'さ':
                case 'し':
                case 'す':
                case 'せ':
                case 'そ':
                    return "001_InputButton_01_Green";
                case 'た':
                case 'ち':
                case 'つ':
                case 'て':
                case 'と':
                    return "001_InputButton_01_Blue";
                case 'な':
                case 'に':
                case 'ぬ':
                case 'ね':
                case 'の':
                    return "001_InputButton_01_Violet";
                case 'は':
                case 'ひ':
                case 'ふ':
                case 'へ':
                case 'ほ':
                    return "001_InputButton_01_Yellow";
                case 'ま':
                case 'み':
                case 'む':
                case 'め':
                case 'も':
                    return "001_InputButton_01_LightBlue";
                case 'や':
                case 'ゆ':
                case 'よ':
                    return "001_InputButton_01_Red";
                case 'ら':
                case 'り':
                case 'る':
                case 'れ':
                case 'ろ':
                    return "001_InputButton_01_White";
                case 'わ':
                    return "001_InputButton_01_Green";
            }
            return "001_InputButton_01";
        }
    }

    /// <summary>
    /// Row-major: index i + j * 5 is column i of row j.
    /// </summary>
    static Button[] gridButtons;
    static InputTextVs inputTextVs;

    /// <summary>
    /// Makes oldC appear to slide from slot srcIdx to slot dstIdx. The button at dstIdx jumps to
    /// srcIdx's home position, takes oldC, then tweens back to its own home.
    /// </summary>
    void MoveButton(int srcIdx, int dstIdx, char oldC) {
        var srcPos = gridButtons[srcIdx].position;
        var dst    = gridButtons[dstIdx];
        var dstPos = gridButtons[dstIdx].position;
        dst.MoveTo(srcPos);
        dst.SetText(oldC);
        dst.MoveToWithTween(dstPos, 0.3f * animTimeScale, UITweener.Method.EaseOut);
    }
    /// <summary>
    /// Hides each used character behind a squeeze and swaps in a sampled one in place. After every
    /// swap lands, it slides the characters into sorted order.
    /// </summary>
    IEnumerator ReplaceSequentially(IEnumerable<char> shouldBeReplaced, string text) {
        isReplacing = true;
        isChanging = true;
        var currentButtons = GetButtonText();
        var supplier = new Chars.Supplier(currentButtons);
        var oldOrder = new List<char>(currentButtons);
        var supplied = new List<char>();
        for (int i = 0; i < 25; i++) {
            // Contains re-runs the lazy query from GetUsedButtonChars for each slot.
            if (shouldBeReplaced.Contains(oldOrder[i])) {
                var newChar = supplier.Sample();
                oldOrder[i] = newChar;
                supplied.Add(newChar);
                StartCoroutine(gridButtons[i].OffAndReplaceWith(newChar));
            }
        }

        while(changingWordCount > 0)
            yield return null;

        // Example for the first three slots: oldOrder か,あ,さ sorts to あ,か,さ. Button 1 then shows か
        // sliding in from slot 0, button 0 shows あ from slot 1, and さ stays put.
        var newOrder = new List<char>(oldOrder);
        newOrder.Sort();

        int idx = 0;
        foreach (var oldC in oldOrder) {
            //should be replaced
            //search new position
            if (oldC != newOrder[idx])
            {
                // Target is the first sorted slot holding this character.
                int newIdx = newOrder.IndexOf(oldC);
                MoveButton(idx, newIdx, oldC);
            }
            ++idx;
        }

        inputTextVs.UpdateHintText();
        isChanging = false;
        // isChanging is already clear, but isReplacing stays set until the 0.3 * scale slide has
        // ended.
        yield return new WaitForSeconds(0.3f * animTimeScale);
        isReplacing = false;
    }

    // Fisher-Yates shuffle
    static IEnumerable<char> Shuffle(char[] array) {
        // Works in place and returns the same array, so the caller's array is reordered. Each pass
        // picks k in 0..n-1 and swaps it into the last unsettled slot.
        for (int n = array.Length; n > 1;) {
            int k = GameManager.rnd.Next(n);
            --n;
            char temp = array[k];
            array[k] = array[n];
            array[n] = temp;
        }
        return array;
    }

    /// <summary>
    /// Keeps used characters and replaces the rest with sampled ones. When bCompletely is set, the
    /// supplier gets the whole current grid and the grid is shuffled first.
    /// </summary>
    IEnumerator ReplaceSimultaneously(IEnumerable<char> usedChars, bool bCompletely) {
        isReplacing = true;
        isChanging = true;
        var currentButtons = GetButtonText().ToArray();
        var excludedChars = bCompletely ? currentButtons : usedChars;
        var supplier = new Chars.Supplier(excludedChars);
        var reorder = bCompletely ? Shuffle(currentButtons) : currentButtons;
        // A character survives if it is used, or if the supplier reports nothing left to sample.
        var newOrder = reorder
            .Select(c => usedChars.Contains(c) ? c : supplier.Any() ? supplier.Sample() : c)
            .ToList();

        yield return StartCoroutine(SpecifiedReplaceSimultaneously(newOrder));
    }

    /// <summary>
    /// Sorts the given list in place, changing the caller's list, and needs at least 25 entries.
    /// isReplacing clears right after the last label swap, before the 0.2 * scale bounce ends.
    /// </summary>
    public IEnumerator SpecifiedReplaceSimultaneously(List<char> newOrder) {
        isReplacing = true;
        isChanging = true;
        newOrder.Sort();

        for (int i = 0; i < 25; i++) {
            StartCoroutine(gridButtons[i].BounceAndReplaceWith(newOrder[i]));
        }
        while(changingWordCount > 0)
            yield return null;
        inputTextVs.UpdateHintText();
        isChanging = false;
        TextInputResetButtonVs.isEnable = true;
        isReplacing = false;
    }

    public static void ShowFavWordHints(string s) {
        // Example: previous word かさ, new word さと gives hints と and citations さ. Buttons showing と
        // fade in from zero, さ's effect keeps fading in, and all others fade out with white
        // labels.
        var hints = s.Where(c => !prevHintWord.Contains(c)).ToArray();
        var citations = s.Where(c => prevHintWord.Contains(c)).ToArray();
        prevHintWord = s;
        foreach (var button in gridButtons) {
            if (hints.Contains(button.label.text[0])) {
                FadeIn(button.favWordHintEffect);
                SetColorBlack(button.label);
            }
            else if (citations.Contains(button.label.text[0])) {
                DrawUtil.FadeInWithChildren(button.favWordHintEffect);
                SetColorBlack(button.label);
            }
            else {
                DrawUtil.StopTweenWithChildren(button.favWordHintEffect);
                FadeOut(button.favWordHintEffect);
                SetColorWhite(button.label);
            }
        }
        // ん and ー live on function buttons, not in the grid. A carried-over one is left as it is,
        // a new one fades in, and an absent one fades out.
        if (hints.Contains('ん'))
            FadeIn(TextInputPanelVs.funcButton2FavWordHintEffect);
        else if (!citations.Contains('ん'))
            FadeOut(TextInputPanelVs.funcButton2FavWordHintEffect);
        if (hints.Contains('ー'))
            FadeIn(TextInputPanelVs.funcButton3FavWordHintEffect);
        else if (!citations.Contains('ー'))
            FadeOut(TextInputPanelVs.funcButton3FavWordHintEffect);
    }

    public static void HideFavWordHints() {
        if (string.IsNullOrEmpty(prevHintWord))
            return;
        foreach (var button in gridButtons) {
            // Only effects whose x scale is above zero are stopped and faded.
            if (button.favWordHintEffect.transform.localScale.x > 0f) {
                DrawUtil.StopTweenWithChildren(button.favWordHintEffect);
                FadeOut(button.favWordHintEffect);
            }
            if (button.label.color != Color.white) {
                SetColorWhite(button.label);
            }
        }
        FadeOut(TextInputPanelVs.funcButton2FavWordHintEffect);
        FadeOut(TextInputPanelVs.funcButton3FavWordHintEffect);
        // Clearing the word makes the next ShowFavWordHints treat every character as new.
        prevHintWord = string.Empty;
    }

    static void FadeIn(GameObject go) {
        DrawUtil.FadeInWithChildren(go, 0f, 0.2f);
    }

    static void FadeOut(GameObject go) {
        DrawUtil.FadeOutWithChildren(go);
    }

    static void SetColorWhite(UILabel label) {
        label.color = Color.white;
    }

    static void SetColorBlack(UILabel label) {
        label.color = Color.black;
    }

    public static void ShowTextInputPanel() {
        // Starts from alpha 0 so the 0.3 s fade always runs from fully hidden.
        var panel = GameObject.Find("textInputPanelVs/Camera/Anchor/Panel");
        panel.GetComponent<UIPanel>().alpha = 0f;
        TweenAlpha.Begin(panel, 0.3f, 1f);
        var text = panel.transform.FindChild("TextInputPanel/_dummyText").gameObject;
        text.SetActive(true);
        text.SetActive(false);
    }

    public static void HideTextInputPanel() {
        HideFavWordHints();
        var panel = GameObject.Find("textInputPanelVs/Camera/Anchor/Panel");
        TweenAlpha.Begin(panel, 0.3f, 0f);
    }

    static void DebugDump(IEnumerable<char> chars) {
        StringBuilder sb = new StringBuilder();
        sb.Append(chars.ToArray());
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// i is the column, j the row.
    /// </summary>
    static Button GetButton(int i, int j) {
        return gridButtons[i + j * 5];
    }

    /// <summary>
    /// Needs at least 25 characters; ElementAt re-enumerates a lazy sequence for each cell.
    /// </summary>
    static void SetButtonText(IEnumerable<char> chars) {
        for (int j = 0; j < 5; j++) {
            for (int i = 0; i < 5; i++) {
                GetButton(i, j).SetText(chars.ElementAt(i + j * 5));
            }
        }
    }

    /// <summary>
    /// Returns the 25 labels in row-major order.
    /// </summary>
    public static IEnumerable<char> GetButtonText() {
        var chars = new List<char>(25);
        for (int j = 0; j < 5; j++) {
            for (int i = 0; i < 5; i++) {
                chars.Add(GetButton(i, j).GetText());
            }
        }
        return chars;
    }

    /// <summary>
    /// Appends ん and ー, giving 27 characters.
    /// </summary>
    public static IEnumerable<char> GetButtonTextAll() {
        var chars = GetButtonText();
        return chars.Concat(Addition);
    }

    /// <summary>
    /// Strips the theme part of the entered word. Under Head the last character goes, under
    /// TwoChars the first two, otherwise the first one. Example: りんご under the default rule leaves
    /// んご.
    /// </summary>
    static IEnumerable<char> RemoveTheme(string used) {
        switch(QuestManager.GetRule()) {
            case QuestManager.GameRule.Head:
                return used.Take(used.Count() - 1);
            case QuestManager.GameRule.TwoChars:
                return used.Skip(2);
            default://GameRule.Free
                return used.Skip(1);
        }
    }

    /// <summary>
    /// Except drops ー and ん and also removes duplicates. Each remaining character is mapped through
    /// Chars.Unchange, and Distinct removes any duplicates this creates. The result is lazy and
    /// recomputed on each use.
    /// </summary>
    public static IEnumerable<char> GetUsedButtonChars(string text) {
        return RemoveTheme(text)
            .Except("ーん")
            .Select(c => Chars.Unchange(c))
            .Distinct();
    }

    /// <summary>
    /// Used characters are swapped out one cell at a time and the grid is then re-sorted.
    /// </summary>
    public void ReplaceUsedButtonsWithTween(string text) {
        StartCoroutine(ReplaceSequentially(GetUsedButtonChars(text), text));
    }

    /// <summary>
    /// Used characters stay and the others are replaced, all cells bouncing together.
    /// </summary>
    public void ReplaceNotUsedButtonsWithTweenCommon(string text, bool bCompletely) {
        var usedChars = GetUsedButtonChars(text);
        StartCoroutine(ReplaceSimultaneously(usedChars, bCompletely));
    }

    public void ReplaceNotUsedButtonsWithTween(string text) {
        ReplaceNotUsedButtonsWithTweenCommon(text, false);
    }

    public void ReplaceNotUsedButtonsCompletelyWithTween(string text) {
        ReplaceNotUsedButtonsWithTweenCommon(text, true);
    }

    /// <summary>
    /// Pads to 25 with sampled characters, then sorts by char code, which for plain hiragana
    /// follows kana table order. Input already holding 25 or more characters is only sorted.
    /// </summary>
    static IEnumerable<char> SupplyButtons(IEnumerable<char> chars, Chars.Supplier supplier) {
        //ボタンをランダムな五十音で埋める
        var list = new List<char>(chars);
        while (list.Count < 25) {
            list.Add(supplier.Sample());
        }
        list.Sort();
        return list;
    }

    static void ReplaceCommon(IEnumerable<char> remains, IEnumerable<char> excepts) {
        var supplier = new Chars.Supplier(excepts);
        var chars = SupplyButtons(remains, supplier);
        SetButtonText(chars);
    }

    /// <summary>
    /// Builds a fresh board of 25 sampled characters, with the head character passed as the
    /// supplier's argument.
    /// </summary>
    public static void ShuffleButtons(char head) {
        ReplaceCommon(new List<char>(), new List<char>{head});
    }

    public static void ShuffleButtons(char head1, char head2) {
        ReplaceCommon(new List<char>(), new List<char>{head1, head2});
    }

    /// <summary>
    /// With a given head, chars must hold at least 25 characters for SetButtonText. Otherwise a
    /// random theme is drawn and the grid is refilled.
    /// </summary>
    static void SetNewTheme(char? head = null, IEnumerable<char> chars = null) {
        if (head != null) {//固定された文字が指定された
            inputTextVs.SetHead(head.Value);
            QuestManager.FirstTheme = head.Value;
            SetButtonText(chars);
        } else if (QuestManager.GetRule() == QuestManager.GameRule.TwoChars) {//2文字縛りだったら、
            // This branch sets a two-character head and leaves QuestManager.FirstTheme unchanged.
            var first  = Chars.GetRandomHead();
            var second = Chars.GetRandomHiragana();
            var text   = string.Format("{0}{1}", first, second);

            inputTextVs.SetHead(text);
            ShuffleButtons(first, second);
        } else {
            var c = Chars.GetRandomHead();
            inputTextVs.SetHead(c);
            QuestManager.FirstTheme = c;
            ShuffleButtons(c);
        }
        // Read back from the input field, so it holds the whole head text in every branch.
        GameManager.theme = inputTextVs.GetText();//現在のテーマを、GameManager.themeに入力
    }

    // Use this for initialization
    void Start()
    {
        // Caches the shared references that every static helper uses, then starts the first round.
        inputTextVs = GameObject.Find("TextInputButton").GetComponent<InputTextVs>();
        gridButtons = new Button[25];
        for (int j = 0; j < 5; j++) {
            for (int i = 0; i < 5; i++) {
                // The format puts the row first: i = 2, j = 0 gives InputButton13.
                var name = string.Format("InputButton{1}{0}", i + 1, j + 1);
                gridButtons[i + j * 5] = new Button(name);
            }
        }

        Restart();
    }

    /// <summary>
    /// The theme and buttons are set before the battle is reset.
    /// </summary>
    static void RestartWithButtons(char? head, char[] chars) {
        SetNewTheme(head, chars);
        GameManager.playerVs.ResetBattle();
    }

    /// <summary>
    /// Passing nulls selects the random-theme branches of SetNewTheme.
    /// </summary>
    void Restart() {
        RestartWithButtons(null, null);
    }
}
