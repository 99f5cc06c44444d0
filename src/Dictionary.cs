/*
 * Wraps Database for the game and adds an NG-word list. Init loads that list from a resource and
 * starts Database setup; if Database hands back a poll action, Update calls it each frame until
 * setup ends. Censor replaces a flagged word with the same number of full-width X letters. IsValid
 * checks a word against the buttons under the current QuestManager rule.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Dictionary : MonoBehaviour
{
    private static readonly HashSet<uint> NgIds = new HashSet<uint>();
    private static readonly HashSet<string> NgWords = new HashSet<string>();
    private const string NgWordFile = "ngword";
    private static bool bInitialized = false;
    private static Action updater;

    public static void Init(Action onFinish = null)
    {
        // When already set up, onFinish runs at once and nothing is reloaded.
        if (IsInitialized()) {
            if (onFinish != null) {
                onFinish();
            }
            return;
        }

        GameManager.InitFromResources(NgWordFile, (TextAsset ta) => {
            InitNgWords(ta.text);
        });

        // updater stays null when the files are already stored, since Database.Init then finishes
        // at once.
        updater = Database.Init(() => {
            bInitialized = true;
            if (onFinish != null) {
                onFinish();
            }
        });
    }

    public static bool IsInitialized()
    {
        return bInitialized;
    }

    /// <summary>
    /// Each line is read as id, a comma, the reading and a second comma, with the rest of the line
    /// ignored. For example "12,abc,x\n" adds 12 and "abc". Parsing stops at the first line with no
    /// comma or with no newline after it.
    /// </summary>
    private static void InitNgWords(string text)
    {
        NgIds.Clear();
        NgWords.Clear();

        for (int i = 0; i < text.Length; ) {
            var idx1 = text.IndexOf(',', i);
            if (idx1 < 0) {
                break;
            }
            var idx2 = text.IndexOf(',', idx1 + 1);
            string idStr = text.Substring(i, idx1 - i);
            string yomi = text.Substring(idx1 + 1, idx2 - (idx1 + 1));
            NgIds.Add(uint.Parse(idStr));
            NgWords.Add(yomi);
            var next = text.IndexOf('\n', idx2 + 1);
            if (next < 0) {
                break;
            }
            i = next + 1;
        }
    }

    /// <summary>
    /// Setting DIC_VER to "0" makes CheckStored fail, so the next Init fetches the dictionary
    /// again; bDebug also empties Unity's cache.
    /// </summary>
    public static void Uninitialize(bool bDebug = false)
    {
        bInitialized = false;
        updater = null;
        GameManager.PrefsSet("DIC_VER", "0");
        Database.CloseAll();
        Database.ClearCache();
        if (bDebug) {
            Caching.CleanCache();
        }
    }

    public static bool IsNgWord(uint id)
    {
        return NgIds.Contains(id);
    }

    public static bool IsNgWord(string word)
    {
        return NgWords.Contains(word);
    }

    public static string Censor(uint id, bool force = false)
    {
        return (force || IsNgWord(id)) ? ConvertToNgWord(id) : null;
    }

    public static string Censor(string word, bool force = false)
    {
        return (force || IsNgWord(word)) ? ConvertToNgWord(word) : null;
    }

    /// <summary>
    /// Also true for an empty string, since All holds over no characters.
    /// </summary>
    public static bool IsCensored(string text)
    {
        return text.All(c => c == '\uff38'/*Ｘ*/);
    }

    /// <summary>
    /// The censored form has the length of the id's reading.
    /// </summary>
    private static string ConvertToNgWord(uint id)
    {
        return ConvertToNgWord(GetYomi(id));
    }

    private static string ConvertToNgWord(string word)
    {
        return new string('\uff38', word.Length);
    }

    /// <summary>
    /// Whether a word, in Chars.Unchange form, can be finished from the input whose last letter
    /// (also in that form) is c at position at: under Head it ends with c, otherwise its letter at
    /// that position is c, and every letter outside the round's theme letters (the last one under
    /// Head, the first two under TwoChars, otherwise the first one) is on the buttons.
    /// </summary>
    public static bool IsValid(string unchanged, char c, ICollection<char> buttons, int at)
    {
        var rule = QuestManager.GetRule();
        // Under the default rule, head is 1 and tail is 0: for "abcd" with c = 'b' and at = 1,
        // unchanged[1] is 'b', so "bcd" must be on the buttons. Under Head, head is 0 and tail is
        // 1: for "abc" with c = 'c', the last letter matches, so "ab" is checked.
        int head = rule == QuestManager.GameRule.Head ? 0 : rule == QuestManager.GameRule.TwoChars ? 2 : 1;
        int tail = rule == QuestManager.GameRule.Head ? 1 : 0;
        if (unchanged.Length <= head + tail) {
            return false;
        }
        bool holds = tail > 0 ? unchanged[unchanged.Length - 1] == c : at < unchanged.Length && unchanged[at] == c;
        return holds && unchanged.Skip(head).Take(unchanged.Length - head - tail).All(buttons.Contains);
    }

    public static bool Contains(string text)
    {
        return !string.IsNullOrEmpty(text) && Database.Contains(text);
    }

    public static uint GetId(string yomi)
    {
        return Database.GetId(yomi);
    }

    public static string GetYomi(uint id)
    {
        return Database.GetYomi(id);
    }

    public static string Convert(uint id)
    {
        return Database.GetWord(id);
    }

    public static string Convert(string yomi)
    {
        return Convert(GetId(yomi));
    }

    public static void ConvertAsync(string yomi)
    {
        Database.GetWordAsync(yomi);
    }

    public static void ConvertAsync(uint id)
    {
        Database.GetWordAsync(id);
    }

    public static uint GetRandomId(char head, int length)
    {
        return Database.GetRandomId(head, length);
    }

    public static string GetRandomWord(char head, int length)
    {
        return GetYomi(GetRandomId(head, length));
    }

    /// <summary>
    /// Keeps calling the poll action each frame; it returns at once after Database setup has
    /// finished.
    /// </summary>
    void Update()
    {
        if (updater != null) {
            updater();
        }
    }
}
