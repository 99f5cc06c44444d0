/*
 * Builds and resolves a battle timeline of timed actions by both sides. Unite turns each side's
 * read words into BattleSequence entries, shifts each side by the opponent's lead time, adds item
 * actions and sorts everything by time. AdjustTime then reshapes the gaps between consecutive
 * entries in place. The static Battle walks the attack entries in that order, applying damage to
 * the live fighters held in GameManager and deciding the result. Each entry's actor value selects
 * its attacker and defender through GameManager, and time edits on an entry go to that entry's own
 * WordInfo instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class BattleSequence
{
    // 味方と敵、2回行動ができる2人の中から実際に行動を起こしたキャラクター、アクションを一元管理した構造体
    // これを使って勝敗判定、タイムライン構築、HPの減算などを行う。

    // 時間の正規化に用いるマジックナンバー
    // 各アクションがセットされた時の最大の間
    private static readonly int LongSpan = (int)(new System.TimeSpan(0, 0, 0, 1, 200).Ticks / 10000L);
    // 高速に攻撃が行われた時の時の間、このままでは短すぎると考える基準
    private static readonly int MidSpan = (int)(new System.TimeSpan(0, 0, 0, 0, 800).Ticks / 10000L);
    // 間を調整しても短すぎると考える閾値
    private static readonly int ShortSpan = (int)(new System.TimeSpan(0, 0, 0, 0, 50).Ticks / 10000L);

    // キャラクターの敵味方陣営
    public enum Actor
    {
        Player,
        PlayerCompanion,
        Enemy,
        EnemyCompanion,
    }

    // 行われた行動の対象
    public enum Action
    {
        None = 0,        // 不明
        Attack = 1,      // 通常の攻撃
        AttackWeakPoint, // 相手の弱点語を読んだ
        LongTime,        // かなり長い時間をかけて呪文を読んだ
        Reset,           // 削除アイテムの使用
        ChainBreak,      // 誤ったワードのため連鎖を切る
        Reflection,      // 跳ね返し
        OverKill,        // オーバーキル
    }

    // Outcome of Battle, in the values of VersusManager.WinLoseStatus.
    public enum BattleResult
    {
        /// <summary>
        /// Each result reuses a VersusManager.WinLoseStatus value, so a result stored as int can be
        /// cast straight to that enum; the names differ: Win maps to GreatWin and TimeUpWin to Win.
        /// </summary>
        Continue = VersusManager.WinLoseStatus.None,
        Lose = VersusManager.WinLoseStatus.Lose,
        TimeUpWin = VersusManager.WinLoseStatus.Win,
        Win = VersusManager.WinLoseStatus.GreatWin,
        OverKill = VersusManager.WinLoseStatus.PerfectWin,
    }

    /// <summary>
    /// This and the following word properties hold no values of their own: they read and write the
    /// private WordInfo instance, and time is what Unite sorts by and AdjustTime shifts.
    /// </summary>
    public int time                        // 時間をミリ秒単位で入れている
    {
        get { return wordInfo.time; }
        private set { wordInfo.time = value; }
    }

    public string word                        // 呪文が格納される
    {
        get { return wordInfo.GetWord(); }
        private set { wordInfo.word = value; }
    }

    public string yomi                        // 呪文の読み
    {
        get { return wordInfo.yomi; }
        private set { wordInfo.yomi = value; }
    }

    public int baseScore                    // 攻撃するときの素の威力
    {
        get { return wordInfo.score.baseScore; }
        private set { wordInfo.score.baseScore = value; }
    }

    public int chainScore                    // 連撃値
    {
        get { return wordInfo.score.chainScore; }
        private set { wordInfo.score.chainScore = value; }
    }

    /// <summary>
    /// Holds an Actor value as int; GetActorPlayer and GetDefender throw for anything outside the
    /// four members.
    /// </summary>
    public int actor { get; set; }            // actorで登場人物を特定

    /// <summary>
    /// Holds an Action value as int; only Attack and AttackWeakPoint count as attacks for IsAttack
    /// and Battle.
    /// </summary>
    public int action { get; set; }            // 何をしたのか

    public float attackBase { get; set; }    // 攻撃側の威力倍率
    public float defenseBase { get; set; }    // 防御側の威力倍率

    public float attackChain { get; set; }    // 攻撃側の連撃ボーナス倍率
    public float defenseChain { get; set; }    // 防御側の連撃ボーナス倍率

    public int damage { get; set; }        // 実際に与えたダメージ

    /// <summary>
    /// Builds a word attack. actor names the side (Player or Enemy), and GetActor turns it into
    /// that side's companion when the word was not read by the main character. The ratios are
    /// computed once here from the acting character's enabled equipment and the defender's, so
    /// later equipment changes are not reflected in this entry.
    /// </summary>
    public BattleSequence(Actor actor, PlayerVs attacker, PlayerVs defender, WordInfo wordInfo)
    {
        // Copied so that time shifts made through this entry do not alter the WordInfo passed in.
        this.wordInfo = new WordInfo(wordInfo);

        this.actor = GetActor(actor, attacker, wordInfo);
        // A word listed as the defender's weak word is tagged AttackWeakPoint, which still counts
        // as an attack.
        action = defender.IsWeakWord(wordInfo.id) ? (int)Action.AttackWeakPoint : (int)Action.Attack;

        var player = IsCompanion(this.actor) ? attacker.Companion : attacker;

        var attackerEquip = player.avatar.GetEnabledEquipments();
        var defenderEquip = defender.avatar.GetEnabledEquipments();
        // GetWordInfo returns the copy made above, so the ratios use this entry's word.
        attackBase = player.GetAttackRatioBase(attackerEquip, GetWordInfo());
        defenseBase = defender.GetDefenseRatioBase(defenderEquip, GetWordInfo());
        attackChain = player.GetAttackRatioChain(attackerEquip);
        defenseChain = defender.GetDefenseRatioChain(defenderEquip);
    }

    /// <summary>
    /// Builds a non-word event such as an item use: only actor, action and time are set, so the
    /// ratio properties stay 0 and the word properties come from a WordInfo with only time filled
    /// in.
    /// </summary>
    public BattleSequence(Actor actor, Action action, int time)
    {
        wordInfo = new WordInfo { time = time };
        this.actor = (int)actor;
        this.action = (int)action;
    }

    private static int GetActor(Actor actor, PlayerVs attacker, WordInfo wordInfo)
    {
        // Words read by the main character keep the given actor; otherwise Player becomes
        // PlayerCompanion and any other value becomes EnemyCompanion.
        if (wordInfo.isPlayer) return (int)actor;

        return actor == Actor.Player ? (int)Actor.PlayerCompanion : (int)Actor.EnemyCompanion;
    }

    public bool IsPlayerSide()
    {
        return actor == (int)Actor.Player || actor == (int)Actor.PlayerCompanion;
    }

    public bool IsCompanion() { return IsCompanion(actor); }

    private static bool IsCompanion(int actor)
    {
        return actor == (int)Actor.PlayerCompanion || actor == (int)Actor.EnemyCompanion;
    }

    public WordInfo GetWordInfo()
    {
        return wordInfo;
    }

    public override string ToString()
    {
        return NetworkManager.ToJson(this);
    }

    [JsonProperty]
    public bool finished = false;

    private readonly WordInfo wordInfo;

    // アイテムによる行動を作成する
    private static IEnumerable<BattleSequence> GetItemActions(Actor actor, PlayerVs man, int opponentLeadTime)
    {
        var result = new List<BattleSequence>();
        var items = man.GetUsedItems();
        // items and times are parallel lists: times[i] is when items[i] was used.
        var times = man.GetUsedTimes();

        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            switch (item)
            {
                // Only item id 1 produces an entry (a Reset action); other ids are skipped. The
                // lead time is in seconds, so a use at 2500 ms with a lead of 2 gives 4500 ms,
                // matching the shift Unite applies to that side's words.
                case 1: // 削除アイテム
                    result.Add(new BattleSequence(actor, BattleSequence.Action.Reset,
                        times[i] + opponentLeadTime * 1000));
                    break;
            }
        }
        return result;
    }

    // 自分の読んだ呪文と相手の読んだ呪文を混ぜてタイムラインをつくる、この時点では「いつ」行動を起こしたかだけなので
    // 実際に世界観に影響を与えているかどうかは保証しない
    public static IEnumerable<BattleSequence> Unite(PlayerVs player, PlayerVs enemy)
    {
        var myWords = player.GetWordInfos();
        var opWords = enemy.GetWordInfos();
        var result = new List<BattleSequence>();

        // Lead times are seconds: each side's timestamps are pushed later by the opponent's lead
        // time times 1000, so a word at 1500 ms with an enemy lead of 2 becomes 3500 ms.
        var leadTime = enemy.GetLeadTime();
        if (leadTime != 0)
        {
            // The player's WordInfos are copied before shifting, leaving the originals unchanged.
            var newWords = new List<WordInfo>();
            myWords.ForEach(w =>
            {
                var new_w = new WordInfo(w);
                new_w.time += leadTime * 1000;
                newWords.Add(new_w);
            });
            myWords = newWords;
        }

        // プレイヤーの呪文
        var i = 0;
        // Only valid player words become entries, and a reading already used by an entry whose
        // actor is Player is skipped, so a repeated word counts once.
        foreach (var word in myWords.Where(w => w.IsValid()))
        {
            if (result.Any(r => r.actor == (int)Actor.Player && r.yomi == word.yomi)) continue;    // 同じ単語は除外
            var action = new BattleSequence(Actor.Player, player, enemy, word);
            result.Add(action);
            i++;
        }

        // 相手の呪文
        leadTime = player.GetLeadTime();
        if (leadTime != 0)
        {
            // These WordInfo objects are shifted directly, without copying.
            opWords.ForEach(w => { w.time += leadTime * 1000; });
        }

        // Enemy words are added without the validity filter applied to the player's words.
        foreach (var word in opWords)
        {
            if (result.Any(r => r.actor == (int)Actor.Enemy && r.yomi == word.yomi)) continue;    // 同じ単語は除外
            var action = new BattleSequence(Actor.Enemy, enemy, player, word);
            result.Add(action);
        }

        result.AddRange(GetItemActions(Actor.Player, player, enemy.GetLeadTime()));
        // Item actions use the opponent's lead time, matching the shift on that side's words. The
        // final OrderBy is a stable sort, so entries with equal time keep insertion order: player
        // words, enemy words, player items, enemy items.
        result.AddRange(GetItemActions(Actor.Enemy, enemy, player.GetLeadTime()));

        // 時間をソートして返す
        return result.OrderBy(r => r.time);
    }

    /// <summary>
    /// Expects the list sorted by time, as Unite returns it, and edits each entry's time in place;
    /// the list itself is not reassigned. LongSpan, MidSpan and ShortSpan come from TimeSpan ticks
    /// divided by 10000, giving 1200, 800 and 50 ms. An empty list is left as is.
    /// </summary>
    public static void AdjustTime(ref List<BattleSequence> sequences)
    {
        if (sequences.Count == 0) return;
        // 時間を正規化する
        int start = 1;    // 0は先に正規化の対象外としておく
        // 最初が大きすぎるときは最初を縮小する
        if (sequences.First().time > LongSpan)
        {
            // If the first action comes later than 1200 ms, every entry moves earlier by the
            // excess: a first entry at 3000 shifts all entries by 1800, so it lands at 1200.
            int firstSpan = sequences.First().time - LongSpan;
            foreach (var bs in sequences)
            {
                bs.time -= firstSpan;
            }
        }
        // 先頭から正規化していく
        for (var i = start; i < sequences.Count(); i++)
        {
            // Each gap is measured against the previous entry's already adjusted time, and every
            // change is applied to the current entry and all after it, so earlier gaps stay fixed.
            // A gap over 1200 is cut to exactly 1200 whoever acts.
            var prevSeq = sequences.ElementAt(i - 1);
            var curSeq = sequences.ElementAt(i);
            var curSpan = curSeq.time - prevSeq.time;
            if (curSpan > LongSpan)
            {
                // 間が長すぎるなら詰めていく
                foreach (var bs in sequences.Skip(i))
                {
                    bs.time -= curSpan - LongSpan;
                }
            }
            else if (prevSeq.actor == curSeq.actor)
            {
                // 同じ人が行動した場合
                if (curSpan < ShortSpan)
                {
                    // 間が短すぎるならわざと後ろを引っ張る
                    foreach (var bs in sequences.Skip(i))
                    {
                        // Same actor back to back: a gap under 50 is widened to 50, e.g. entries
                        // at 1200 and 1210 move the second and all later ones by 40.
                        bs.time += ShortSpan - curSpan;
                    }
                }
            }
            else
            {
                // 攻防入れ替わる瞬間
                if (curSpan < MidSpan)
                {
                    // なにかの間が小さすぎるならわざと後ろを引っ張る
                    foreach (var bs in sequences.Skip(i))
                    {
                        // Actor changes: a gap under 800 is widened to 800, e.g. Player at 1200
                        // then Enemy at 1500 pushes the Enemy entry and later ones by 500, to
                        // 2000.
                        bs.time += MidSpan - curSpan;
                    }
                }
            }
        }
    }

    /// <summary>
    /// result holds a BattleResult value as int; playerHp and enemyHp are snapshots taken when the
    /// result was decided.
    /// </summary>
    public class Result
    {
        public int result;
        public int playerHp;
        public int enemyHp;
    }

    // ダメージ計算
    private bool Battle()
    {
        // Applies damage to the live GameManager fighters through the attacker's Attack and
        // reports whether the defender is now defeated.
        damage = GetAttacker().Attack(GetDefender(), GetWordInfo());
        return GetDefender().Defeated();
    }

    /// <summary>
    /// Compares the player's AP with 1.2 times the enemy's max plus extra hit points; e.g. 1000 max
    /// and 200 extra needs AP of at least 1440.
    /// </summary>
    private static bool CheckOverKill()
    {
        // オーバーキルチェック
        return GameManager.playerVs.AP >= (GameManager.enemyVs.MaxHitPoint + GameManager.enemyVs.ExHitPoint) * 1.2f;
    }

    public static Result Battle(List<BattleSequence> sequences)
    {
        var battleResult = new Result();
        // Non-attack entries such as Reset are skipped. Every attack entry still runs its damage
        // step even after the result is decided; only the first entry that defeats its defender
        // sets the result and the HP snapshot.
        foreach (var seq in sequences.Where(s => s.IsAttack()))
        {
            var ended = seq.Battle();
            
            // 決着がついたら戦闘終了
            if (battleResult.result != (int)BattleResult.Continue || !ended) continue;
            
            // The winner is the side of the acting entry, so a companion's finishing blow counts
            // for its side.
            battleResult.result = seq.IsPlayerSide() ? (int)BattleResult.Win : (int)BattleResult.Lose;
            battleResult.playerHp = GameManager.playerVs.HitPoint;
            battleResult.enemyHp = GameManager.enemyVs.HitPoint;
        }

        if (battleResult.result == (int)BattleResult.Win)
        {
            // Only a decided Win can be upgraded to OverKill.
            if (CheckOverKill())
            {
                battleResult.result = (int)BattleResult.OverKill;
            }
        }
        else if (battleResult.result == (int)BattleResult.Continue)
        {
            //勝敗がついていない場合（制限時間内に終わらなかった場合など）
            battleResult.result = GameManager.playerVs.HitPoint > GameManager.enemyVs.HitPoint
                ? (int)BattleResult.TimeUpWin
                : (int)BattleResult.Lose;
            // With no defeat, the player needs strictly more HP than the enemy for TimeUpWin;
            // equal HP counts as Lose. This snapshot reflects HP after every attack.
            battleResult.playerHp = GameManager.playerVs.HitPoint;
            battleResult.enemyHp = GameManager.enemyVs.HitPoint;
        }

        return battleResult;
    }

    public PlayerVs GetActorPlayer()
    {
        switch (actor)
        {
            case (int)Actor.Player: return GameManager.playerVs;
            case (int)Actor.PlayerCompanion: return GameManager.playerVs.Companion;
            case (int)Actor.Enemy: return GameManager.enemyVs;
            case (int)Actor.EnemyCompanion: return GameManager.enemyVs.Companion;
            default: throw new System.Exception("Unknown actor:" + actor);
        }
    }

    public PlayerVs GetAttacker()
    {
        return GetActorPlayer();
    }

    /// <summary>
    /// The defender is always the opposing main character, never its companion, whichever actor of
    /// a side acted.
    /// </summary>
    public PlayerVs GetDefender()
    {
        switch (actor)
        {
            case (int)Actor.Player: return GameManager.enemyVs;
            case (int)Actor.PlayerCompanion: return GameManager.enemyVs;
            case (int)Actor.Enemy: return GameManager.playerVs;
            case (int)Actor.EnemyCompanion: return GameManager.playerVs;
            default: throw new System.Exception("Unknown actor:" + actor);
        }
    }

    public int Attack()
    {
        // Same damage step as Battle() but returns the amount; non-attack entries deal 0 and the
        // attacker's Attack is not called.
        damage = IsAttack() ? GetAttacker().Attack(GetDefender(), GetWordInfo()) : 0;

        return damage;
    }

    public int GetDamage()
    {
        // Uses the static PlayerVs.GetDamage instead of the attacker's Attack; non-attack entries
        // give 0.
        return IsAttack() ? PlayerVs.GetDamage(GetAttacker(), GetDefender(), GetWordInfo()) : 0;
    }

    public bool IsAttack()
    {
        return action == (int)Action.Attack || action == (int)Action.AttackWeakPoint;
    }
}
