/*
 * Holds one word entry: its reading in yomi, the display word, ruby, timing, flag bits, which side
 * played it and its Score. Constructors build an entry from text columns, from a play scored
 * through PlayerVs, or from given score parts, and the shorter ones chain into the (id, yomi,
 * word, isPlayer) one. GetWord fills word from Dictionary.Convert(id) when it is empty and keeps
 * the result, and the character-type checks read the word through it. The length checks read yomi
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class WordInfo : ICacheable
{
    public uint id;
    public string yomi;
    public string word;
    public string ruby;
    public int time;
    public int frames;
    /// <summary>
    /// Bit set tested with the WordFlag masks in the ContainedIn methods.
    /// </summary>
    public int flag;
    public bool isPlayer;
    public Score score;

    public WordInfo() 
    {
        score = new Score();
    }

    public WordInfo(IList<string> cols)
    {
        Set(cols);
    }

    /// <summary>
    /// Entry from a play: isPlayer comes from IsPlayerAttack(flag), ruby from the player's reading
    /// of yomi, and the score is computed with whether a word was passed.
    /// </summary>
    public WordInfo(string yomi, uint id, int msec, int frames, int flag, PlayerVs man, string word = null)
        : this(id, yomi, word, man.IsPlayerAttack(flag))
    {
        this.ruby = man.HowDoYouRead(yomi);
        this.time = msec;
        this.frames = frames;
        this.flag = flag;
        this.score = Score.Calc(man, yomi, word != null, null, 0);
    }

    /// <summary>
    /// Score parts are given directly, so ruby, frames and flag keep their defaults.
    /// </summary>
    public WordInfo(string yomi, uint id, int msec, int baseScore, int chainScore, int chainCount, string word = null, bool isPlayer = true)
        : this(id, yomi, word, isPlayer)
    {
        this.time = msec;
        this.score = new Score()
        {
            baseScore = baseScore,
            chainScore = chainScore,
            chainCount = chainCount,
        };
    }

    public WordInfo(string yomi, string word)
        : this(0, yomi, word)
    { }

    public WordInfo(uint id, string yomi, string word = null, bool isPlayer = true)
    {
        this.id = id;
        this.yomi = yomi;
        this.word = word;
        this.isPlayer = isPlayer;
    }

    /// <summary>
    /// Copies each field one by one; score is assigned, not built anew.
    /// </summary>
    public WordInfo(WordInfo other)
    {
        id = other.id;
        yomi = other.yomi;
        word = other.word;
        ruby = other.ruby;
        time = other.time;
        frames = other.frames;
        flag = other.flag;
        isPlayer = other.isPlayer;
        score = other.score;
    }

    public Boolean IsValid()
    {
        // An entry counts as valid only when its score has at least one chain.
        return (score.chainCount > 0);
    }

    public void Set(IList<string> cols)
    {
        // The first column is parsed as a signed int and then cast, so in the default unchecked
        // context "-1" becomes uint.MaxValue; fewer than three columns throws.
        id = (uint)(int.Parse(cols[0]));
        yomi = cols[1];
        word = cols[2];
        score = new Score();
    }

    public string GetWord()
    {
        // A null or empty word triggers the lookup, and the result is stored so later calls skip
        // it.
        return string.IsNullOrEmpty(word) ? (word = Dictionary.Convert(id)) : word;
    }

    public bool ContainedInWordBook()
    {
        return ((flag & (int)WordFlag.WORD_BOOK) != 0);
    }

    public bool ContainedInCompanion()
    {
        return ((flag & (int)WordFlag.COMPANION) != 0);
    }

    public bool ContainedInEquip()
    {
        return ((flag & (int)WordFlag.EQUIP) != 0);
    }

    /// <summary>
    /// Length bands on yomi: 2 to 4 is short, 5 to 7 is middle and 8 or more is long, so a length
    /// of 0 or 1 is in no band.
    /// </summary>
    public bool IsShort()
    {
        int length = yomi.Length;
        return (2 <= length && length <= 4);
    }

    public bool IsMiddle()
    {
        int length = yomi.Length;
        return (5 <= length && length <= 7);
    }

    public bool IsLong()
    {
        int length = yomi.Length;
        return (8 <= length);
    }

    public bool IsOdd()
    {
        int length = yomi.Length;
        return (length % 2 != 0);
    }

    public bool IsEven()
    {
        int length = yomi.Length;
        return (length % 2 == 0);
    }

    // 片仮名の文字数が一番多いかどうか
    public bool IsKakakana()
    {
        // Ties pass, so more than one of these checks can be true; for "カ漢" the counts are {0, 1,
        // 1}, making IsKakakana and IsKanji both true.
        int[] counts = GetWordTypeCounts();
        return (counts[1] >= counts[0] && counts[1] >= counts[2]);
    }

    // 漢字の文字数が一番多いかどうか
    public bool IsKanji()
    {
        int[] counts = GetWordTypeCounts();
        return (counts[2] >= counts[0] && counts[2] >= counts[1]);
    }

    // その他の文字数が一番多いかどうか
    public bool IsOthers()
    {
        int[] counts = GetWordTypeCounts();
        return (counts[0] >= counts[1] && counts[0] >= counts[2]);
    }

    // 各文字数のカウントをリストで返す
    public int[] GetWordTypeCounts()
    {
        // Index 0 counts other characters, 1 katakana and 2 kanji, matching the values
        // CheckCharType returns.
        int[] counts = new int[3];
        string word = GetWord();
        char c;
        for (int i = 0; i < word.Length; ++i)
        {
            c = word[i];
            ++counts[CheckCharType(c)];
        }
        return counts;
    }

    // カタカナなら1、漢字なら2、それ以外なら0を返す
    private static int CheckCharType(char c)
    {
        if (IsKatakana(c))
        {
            return 1;
        }
        else if (IsKanji(c))
        {
            return 2;
        }
        else
        {
            return 0;
        }
    }

    // 指定文字がカタカナかどうか調べる
    private static bool IsKatakana(char c)
    {
        // Matches the Katakana Unicode block, so the long sound mark ー counts as katakana, while
        // half-width katakana falls under others.
        return Regex.IsMatch(c.ToString(), @"[\p{IsKatakana}]");
    }

    // 指定文字が漢字かどうか調べる
    private static bool IsKanji(char c)
    {
        return Regex.IsMatch(c.ToString(), @"[\p{IsCJKUnifiedIdeographs}" + // CJK統合漢字 U+4E00  - U+9FFF
            @"\p{IsCJKCompatibilityIdeographs}" + // CJK互換漢字 U+F900  - U+FAFF
            @"\p{IsCJKUnifiedIdeographsExtensionA}" + // CJK拡張A   U+3400  - U+4DBF
            @"]" + 
            @"|[\uD840-\uD869][\uDC00-\uDFFF]|\uD869[\uDC00-\uDEDF]" // CJK拡張B   U+20000 - U+2A6DF
            );
    }

    public override string ToString()
    {
        // The score's string is appended to the JSON with no separator.
        string json = NetworkManager.ToJson(this);
        json += score.ToString();
        return json;
    }
}
