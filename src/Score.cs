/*
 * Scores words in a word-chain game. The base score comes from the characters of the word's
 * reading. A chain bonus applies when consecutive words keep the chain unbroken, with the count
 * carried from the player's last effective word.
 */
using System;
using System.Collections.Generic;

public class Score {
    public int baseScore;
    public int chainScore;
    public int chainCount;
    public int shortChainCount;
    public int middleChainCount;
    public int longChainCount;

    /// <summary>
    /// Gives 1, 2 or 3 when both words are short, middle or long, as WordInfo defines these, and 0
    /// otherwise.
    /// </summary>
    private static int GetChainType(WordInfo last, WordInfo current)
    {
        if (current.IsShort() && last.IsShort())
        {
            return 1;
        }
        else if (current.IsMiddle() && last.IsMiddle())
        {
            return 2;
        }
        else if (current.IsLong() && last.IsLong())
        {
            return 3;
        }
        return 0;
    }

    /// <summary>
    /// Averages the reading lengths, leaving missing or empty earlier entries out of the divisor.
    /// For example, lengths 3, none and 5 give (3+0+5)/2 = 4.
    /// </summary>
    private static float GetAverageCharacters(WordInfo[] last2Info, string yomi) {
        int char0 = last2Info[0] != null ? last2Info[0].yomi.Length : 0;
        int char1 = last2Info[1] != null ? last2Info[1].yomi.Length : 0;
        return (char0 + char1 + yomi.Length) / ((char0 == 0 ? 0 : 1) + (char1 == 0 ? 0 : 1) + 1f);
    }

    /// <summary>
    /// With bChecked false, a word the player does not know returns an all-zero score.
    /// </summary>
    public static Score Calc(Human man, string yomi, bool bChecked, Human enemy = null, int time = 0) {
        var result = new Score();
        if (!bChecked) {
            if (!man.DoYouKnow(yomi)) {
                return result;
            }
        }

        var last2Info = man.GetEffectiveLast2WordInfo();

        // The count comes from the previous word, and it is reset to 0 if that word itself broke
        // the chain when it was played.
        int count = last2Info[1] == null || HasChainBroken(man, last2Info[1].yomi, enemy, last2Info[1].time) ? 0 : last2Info[1].score.chainCount;

        result.baseScore = CalcBasicScore(man, yomi);
        // For example, a previous count of 2 and an unbroken word give a count of 3, so chainScore
        // = ceil(strength*2*avg^1.65*0.05).
        count = HasChainBroken(man, yomi, enemy, time) ? 0 : count + 1;

        if (count >= 2) {
            result.chainScore = (int)Math.Ceiling(man.GetStrengthForScore() * (count - 1) * Math.Pow(GetAverageCharacters(last2Info, yomi), 1.65f) * 0.05f);
            result.chainCount = count;
            switch (GetChainType(last2Info[1], new WordInfo{yomi=yomi}))
            {
                case 1:
                    result.shortChainCount++;
                    result.middleChainCount = 1;
                    result.longChainCount = 1;
                break;
                case 2:
                    result.shortChainCount = 1;
                    result.middleChainCount++;
                    result.longChainCount = 1;
                break;
                case 3:
                    result.shortChainCount = 1;
                    result.middleChainCount = 1;
                    result.longChainCount++;
                break;
                default:
                    result.shortChainCount = 1;
                    result.middleChainCount = 1;
                    result.longChainCount = 1;
                break;

            }
        } else {
            result.chainScore = 0;
            // A count of 0 or 1 gives no bonus and is recorded as a chain of 1.
            result.chainCount = 1;
            result.shortChainCount = 1;
            result.middleChainCount = 1;
            result.longChainCount = 1;
        }

        return result;
    }
    
    public static int Calc(string word)
    {
        return CalcBasicScore(GameManager.player, word);
    }

    public int GetTotalScore() {
        return baseScore + chainScore;
    }
    
    public Dictionary<string, int> ToDictionary()
    {
        var result = new Dictionary<string, int>();
        result["base"] = baseScore;
        result["chain"] = chainScore;
        result["chain_cnt"] = chainCount;
        return result;
    }

    private static bool HasChainBroken(Human man, string yomi, Human enemy, int time) {
        // The chain breaks when the reading has two or fewer characters, ends in ん for a player
        // who cannot end with ん, or was said by the enemy at that time.
        return (yomi.Length <= 2 || (EndsWithN(yomi) && !man.CanEndWithN())) || (enemy != null && enemy.HaveYouSaid(yomi, time));
    }

    private static bool EndsWithN(string text) {
        if (text.EndsWith("ん")) {
            return true;
        }
        return false;
    }
    
    //　スコア算出に音引きを含める要望が入ったため独立させている
    private static int CalcBasicScore(Human man, string text)
    {
        if( String.IsNullOrEmpty(text))
        {
            return 0;
        }

        int power = man.GetStrengthForScore();
        int score = 0;

        List<char> charList = new List<char>();
        foreach (var ch in text.ToCharArray())
        {
            // 重複チェック
            var duplication = 1.0f;
            if (charList.Contains(ch)) {
                duplication = 0.25f;
            } else {
                charList.Add(ch);
            }

            // 文字の加算処理
            if (ch == 'ー')
            {
                score += (int)(power * 0.3f * duplication);
            }
            else if (ch == 'ん')
            {
                score += (int)(power * 0.3f * duplication);
            }
            else if (Chars.Unchange(ch) == ch) //一般文字
            {
                score += (int)(power * 1.0f * duplication);
            }
            else if (Chars.IsSmallen(ch)) //小文字
            {
                score += (int)(power * 1.75f * duplication);
            }
            else if (Chars.IsHandakuon(ch)) //半濁音
            {
                score += (int)(power * 1.75f * duplication);
            }
            else //濁音
            {
                score += (int)(power * 1.5f * duplication);
            }
        }

        // 重複の数で乗算
        score *= charList.Count;

        // 結果を返す
        return(int)Math.Ceiling((text.Length == 2 ? score / 2.0f : score) / (!man.CanEndWithN() && EndsWithN(text) ? 2 : 1));
    }

    /// <summary>
    /// Serializes the score as JSON through NetworkManager.
    /// </summary>
    public override string ToString()
    {
        return NetworkManager.ToJson(this);
    }
}
