/*
 * Holds a word book: the readings in the order they were added, each stored with a converted form,
 * plus a per-reading use count and a cached trend summary. Add and Remove change both stores and
 * clear the cache; GetTrends either returns the cache or rebuilds it through CalcTrends. Hint
 * lookups filter the most recent entries by length, by prefix and by a final-character check on
 * the converted form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 単語帳
/// </summary>
public class WordBook
{
    /// <summary>
    /// タイトル
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// 追加する順に読みを保存するリスト
    /// </summary>
    private readonly List<KeyValuePair<string, string>> yomis = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// 使用回数を読みと紐付けて保存する辞書
    /// </summary>
    private readonly Dictionary<string, int> words = new Dictionary<string, int>();

    /// <summary>
    /// 各文字列の傾向データ
    /// </summary>
    private int[] trends;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WordBook()
    {
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WordBook(IEnumerable<string> yomis)
    {
        // Duplicate readings are each added to the list, but their count is set only once, to 1.
        foreach (var yomi in yomis)
        {
            Add(yomi);
        }
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WordBook(IEnumerable<uint> yomis)
        : this(yomis.Select(id => Dictionary.GetYomi(id)))
    {
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WordBook(Dictionary<string, int> words)
        : this(words.Select(word => Dictionary.GetYomi(uint.Parse(word.Key))))
    {
        // The base constructor has already added every reading with a count of 1. This then
        // replaces the counts with the given values, after turning each numeric id key into its
        // reading.
        this.words = words.ToDictionary(word => Dictionary.GetYomi(uint.Parse(word.Key)), word => word.Value);
    }

    /// <summary>
    /// 単語を追加する
    /// </summary>
    public void Add(string yomi)
    {
        // Any change to the contents drops the cached trends, so the next GetTrends recalculates
        // them.
        trends = null;
        yomis.Add(new KeyValuePair<string, string>(yomi, Chars.Unchange(yomi)));
        if (!words.ContainsKey(yomi))
        {
            words.Add(yomi, 1);
        }
    }

    /// <summary>
    /// 単語を削除する
    /// </summary>
    public void Remove(string yomi)
    {
        trends = null;
        // Removes only the first matching entry from the ordered list, but drops the reading's
        // count entirely.
        yomis.Remove(yomis.FirstOrDefault(y => y.Key == yomi));
        words.Remove(yomi);
    }

    /// <summary>
    /// 単語本にその読みが含まれているか
    /// </summary>
    public bool Contains(string yomi)
    {
        return yomis.Any(w => w.Key == yomi);
    }

    /// <summary>
    /// 単語帳の中から単語が使用された回数を返す
    /// </summary>
    public int GetUsedCount(string yomi)
    {
        return words.ContainsKey(yomi) ? words[yomi] : 0;
    }

    /// <summary>
    /// 単語の使用回数を増やす
    /// </summary>
    public void Use(string yomi)
    {
        if (words.ContainsKey(yomi))
        {
            // Readings not in the book are ignored, not added.
            words[yomi]++;
        }
    }

    /// <summary>
    /// 単語本に含まれる読みを配列で返す
    /// </summary>
    public IEnumerable<string> ToArray()
    {
        return yomis.Select(w => w.Key);
    }

    /// <summary>
    /// 条件にマッチする読みのうち最も得点の高いものを返す
    /// </summary>
    public string GetHintWord(string text, IList<char> buttons, int min, int max, int limit = 100)
    {
        // Keeps the first word with the strictly highest score, so ties go to the earlier entry.
        // If no score is above 0, the result stays empty.
        var words = SelectValidWords(text, buttons, min, max, limit).ToList();
        if (words.Any())
        {
            var hint = string.Empty;
            var max_score = 0;
            foreach (var word in words)
            {
                var score = Score.Calc(word);
                if (score > max_score)
                {
                    max_score = score;
                    hint = word;
                }
            }
            return hint;
        }
        return string.Empty;
    }

    /// <summary>
    /// 条件にマッチする単語本の読み一覧を返す（追加順）
    /// </summary>
    public IEnumerable<string> GetHintWords(string text, IList<char> buttons, int min, int max, int limit = 100)
    {
        return SelectValidWords(text, buttons, min, max, limit);
    }

    /// <summary>
    /// 条件にマッチする単語本の読み一覧を返す（追加順）
    /// </summary>
    private IEnumerable<string> SelectValidWords(string text, ICollection<char> buttons, int min, int max, int limit)
    {
        // 単語の読みの長さ
        var len = text.Length;

        // 直近に追加した limit 件
        var words = yomis.Skip(Math.Max(yomis.Count - limit, 0));

        // オプションを使って絞り込み
        words = words.Where(w => min <= w.Key.Length && w.Key.Length <= max);

        // 最後の 1 文字以外が先頭に一致するものに絞り込み
        if (len >= 2)
        {
            // For text of length 3, candidates must begin with its first 2 characters; the third
            // character is checked below at position 2.
            var start = text.Substring(0, len - 1);
            words = words.Where(w => w.Key.StartsWith(start));
        }

        // 最後の 1 文字で判定
        var unchanged = Chars.Unchange(text[len - 1]);
        // The check uses the converted form stored with each reading, together with the converted
        // last character of text.
        return words
            .Where(w => Dictionary.IsValid(w.Value, unchanged, buttons, len - 1))
            .Select(w => w.Key);
    }

    public int Count()
    {
        return yomis.Count;
    }

    /// <summary>
    /// 単語帳全体傾向を設定する
    /// </summary>
    public void SetTrends(int[] trends)
    {
        this.trends = trends;
    }

    /// <summary>
    /// 単語帳全体傾向を返す
    /// </summary>
    public int[] GetTrends()
    {
        return trends ?? CalcTrends();
    }

    /// <summary>
    /// 単語帳全体傾向を計算して返す
    /// </summary>
    public int[] CalcTrends()
    {
        // The cache is replaced as soon as the calculation starts.
        trends = new int[6];

        // 単語情報
        var wordInfos = yomis.Select(w => new WordInfo(w.Key, Dictionary.Convert(w.Key))).ToList();
        var wordTypeCounts = wordInfos.Select(info => info.GetWordTypeCounts()).ToList();

        // The first three entries add up the three word-type counts over all words.
        trends[0] = wordTypeCounts.Select(c => c[0]).Sum();
        trends[1] = wordTypeCounts.Select(c => c[1]).Sum();
        trends[2] = wordTypeCounts.Select(c => c[2]).Sum();

        // The last three entries count the short, middle and long words.
        trends[3] = wordInfos.Count(info => info.IsShort());
        trends[4] = wordInfos.Count(info => info.IsMiddle());
        trends[5] = wordInfos.Count(info => info.IsLong());
        // Returns a copy, so a caller's changes do not touch the cached array; GetTrends, however,
        // returns the cached array itself once it is set.
        return trends.ToArray();
    }
}
