/*
 * Extends Player with everything a versus match needs: coin recovery, league and grade, three
 * avatar slots over one owned-equip dictionary, a two-part HP pool, the damage formula, word-book
 * permissions and weak-word and weak-equip tables. A player is built from an AvatarEquip or a
 * received BattleInfoVs. SetupMatch then applies per-match limits and resets HP. Each Said call
 * records a word and adds to the recovery ratio. Attack runs GetDamage over both sides' enabled
 * equipment and weak tables, adds the result to the defender's Damage, and credits AP and TP to
 * the main player of the attacker's side. Values kept in EncryptedInt fields are read through
 * implicit int conversion and written through .value. GameManager.playerVs and GameManager.enemyVs
 * decide sides and which accessory a CopyCompanion accessory is copied from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using static Util;
using static Help;
using GameConstants;

/// <summary>
/// Player with versus information.
/// </summary>
public partial class PlayerVs : Player {
    /// <summary>
    /// Sets the length of the wordBooks array, which avatar WordBook indexes point into.
    /// </summary>
    public const int WordBookSlotMax = 5;
    public const int AvatarSlotMax   = 3;

    /// <summary>
    /// The moment the coin count reaches its cap of 4. GetVsCoins counts backwards from it.
    /// </summary>
    public DateTime vsCoinFullRecoverAt;
    private readonly EncryptedInt vsCoins = new EncryptedInt(83417, 0);

    /// <summary>
    /// Minutes per coin at recovery speed 1.
    /// </summary>
    public static readonly int CoinRecoverTime = 20;
    /// <summary>
    /// Divides the base time by the event speed and rounds up. For example, speed 2 gives 20/2 = 10
    /// minutes per coin.
    /// </summary>
    public static int MinutesPerCoin() {
        var speed = EventManager.GetVsCoinRecoverSpeed();
        return Mathf.CeilToInt(CoinRecoverTime / speed);
    }

    public void SetVsCoins(int n) {
        vsCoins.value = n;
    }

    /// <summary>
    /// A stored count of 4 or more is returned as is. Below that, the count is worked out from the
    /// time left: any leftover seconds count as a whole minute, missing coins are those minutes
    /// divided by minutes per coin rounded up, and the result is 4 minus that, clamped to 0..4. For
    /// example, 25m10s left at 20 minutes per coin is 26 minutes, so 2 coins are missing and 2
    /// remain. Once the time has passed, 4 is returned.
    /// </summary>
    public int GetVsCoins() {
        int coins = vsCoins;
        if (vsCoins < 4) {
            var remaining = vsCoinFullRecoverAt.Subtract(DateTime.Now);
            if (remaining.Hours > 0 || remaining.Minutes > 0 || remaining.Seconds > 0 || remaining.Milliseconds > 0) {
                var totalMinutes = (remaining.Hours * 60 + remaining.Minutes) + ((remaining.Seconds > 0 || remaining.Milliseconds > 0) ? 1 : 0);
                var missingCoins = totalMinutes / MinutesPerCoin() + ((totalMinutes % MinutesPerCoin()) > 0 ? 1 : 0);
                coins = Mathf.Clamp(4 - missingCoins, 0, 4);
            } else {
                coins = 4;
            }
        }
        return coins;
    }

    private readonly EncryptedInt rp = new EncryptedInt(17823, 0);

    public int RecyclePoint {
        get {
            return rp;
        }
        set {
            rp.value = value;
        }
    }

    /// <summary>
    /// Used only while both ClassId and GradeId are 0; otherwise the grade's own league id decides.
    /// </summary>
    private int leagueId;


    private VersusManager.League league;
    /// <summary>
    /// Drops the cached league so the next League read looks it up again.
    /// </summary>
    public void SetLeagueId(int id) {
        leagueId = id;
        league = null;
    }

    /// <summary>
    /// Looks the league up once and caches it. The cache is cleared only by SetLeagueId, not by
    /// changes to ClassId or GradeId.
    /// </summary>
    public VersusManager.League League {
        get {
            return league ??
                   (league =
                    VersusManager.GetLeague(classId == 0 && gradeId == 0 ? leagueId : Grade.leagueId));
        }
    }

    public readonly EncryptedInt battlePoint = new EncryptedInt(47328, 0);
    public int myRanking;
    public int totalRanking;

    private readonly EncryptedInt classId = new EncryptedInt(67532, 0);
    private readonly EncryptedInt gradeId = new EncryptedInt(46734, 0);

    private VersusManager.Grade grade;
    /// <summary>
    /// The cached grade is reused only while it still matches ClassId and GradeId; otherwise it is
    /// looked up again.
    /// </summary>
    public VersusManager.Grade Grade {
        get {
            return (grade != null && grade.classId == ClassId && grade.gradeId == GradeId
                    ? grade
                    : (grade = VersusManager.GetGrade(ClassId, GradeId)));
        }
    }

    public int ClassId {
        get {
            return classId;
        }
        set {
            classId.value = value;
        }
    }

    public int GradeId {
        get {
            return gradeId;
        }
        set {
            gradeId.value = value;
        }
    }

    public float Ratio { get; set; }

    public int BestClassId { get; set; }
    public int BestGradeId { get; set; }

    public int WeeklyTP { get; set; }
    public int WeeklyAP { get; set; }
    public int BestTP   { get; set; }
    public int BestAP   { get; set; }

    /// <summary>
    /// Builds the three avatar slots bound to this player and enables every word-book source,
    /// because type 0 sets no disabling bits.
    /// </summary>
    public PlayerVs(bool isPlayer) {
        InitAvatars(isPlayer);
        ResetWordBook();
    }

    public PlayerVs (bool isPlayer, AvatarEquip avatarEquip) : this(isPlayer) {
        SetAvatarEquips(avatarEquip);
        status = new Status();
    }

    /// <summary>
    /// words, wTimes and fWords are parallel arrays indexed together. Replaying them with the
    /// id-based Said rebuilds the opponent's word history and HP recovery. The companion is built
    /// only when a companion name was sent.
    /// </summary>
    public PlayerVs (bool isPlayer, BattleInfoVs info) : this(isPlayer, info.avatarEquip) {
        // set words
        for (var i = 0; i < info.words.Count(); ++i) {
            Said(info.words[i], info.wTimes[i], info.fWords[i]);
        }
        SetKnownFWords(info.fWords);

        // set companion
        if (!string.IsNullOrEmpty(info.companionName)) {
            SetCompanion(new PlayerVs(false, info.companionAvatarEquip));
        }
    }

    /// <summary>
    /// Identity comparison through the overloaded ==. The cast throws for an object that is not a
    /// PlayerVs.
    /// </summary>
    public override bool Equals(object o) {
        return this == (PlayerVs)o;
    }

    public override int GetHashCode() {
        return base.GetHashCode();
    }

    /// <summary>
    /// MemberwiseClone shares every reference-type field with the original, including the equips
    /// dictionary, word books, weak tables and EncryptedInt objects. Only the avatars array is new.
    /// The clone's current slot copies the original's current avatar, sharing its param, and the
    /// other two slots start empty.
    /// </summary>
    public PlayerVs Clone() {
        var clone    = (PlayerVs)MemberwiseClone();
        var isPlayer = clone.avatar.IsPlayer;
        clone.avatars = new[] {new AvatarVs(clone, null, isPlayer), new AvatarVs(clone, null, isPlayer), new AvatarVs(clone, null, isPlayer)};
        clone.avatar.Set(avatar);
        return clone;
    }

    /// <summary>
    /// Clears the companion through the private setter and rebuilds HP from the current equipment.
    /// Damage goes back to 0 because initialDamage is zeroed first.
    /// </summary>
    public void ResetPlayerForMenu() {
        initialDamage = 0;
        ResetHitPoint();
        Companion = null;
    }

    /// <summary>
    /// Skill targets that GetTimeTypeItems treats as time-type.
    /// </summary>
    static readonly SkillTarget[] TimeTargets = new [] {SkillTarget.Time, SkillTarget.Speed};
    /// <summary>
    /// One breakdown each for the head, body and copied-accessory skills, filled by
    /// SetSkillDamages.
    /// </summary>
    public SkillDamage[] skillDamages = new SkillDamage[] {new SkillDamage(),
                                                           new SkillDamage(),
                                                           new SkillDamage()};
    /// <summary>
    /// The damage ResetHitPoint returns Damage to, set by SetInitialDamage.
    /// </summary>
    int initialDamage = 0;
    /// <summary>
    /// Added up by AddAPTP on the main player of each side: AP is damage dealt, TP is word score.
    /// ResetHitPoint zeroes both.
    /// </summary>
    public EncryptedInt AP  = new EncryptedInt(91274, 0);
    public EncryptedInt TP  = new EncryptedInt(563, 0);
    /// <summary>
    /// Sum of the per-word recovery ratios added by RecoverHP. CalcExHitPoint multiplies it by max
    /// HP. ResetHitPoint clears it only for player avatars.
    /// </summary>
    public float recoverHitPointRatio = 0.0f;
    /// <summary>
    /// Indexed by yomi length minus 2, so it covers lengths 2 to 10. For example, a 4-character
    /// yomi gives 0.0096.
    /// </summary>
    static readonly float[] RecoverHPs = new [] {0f, 0.0018f, 0.0096f, 0.0213f, 0.0324f, 0.0466f, 0.064f, 0.0851f, 0.11f};
    private string serverId_;
    private PlayerVs companion;

    // 所持ワードブック配列
    private WordBook[] wordBooks = new WordBook[WordBookSlotMax];
    /// <summary>
    /// When set, GetTrends returns this array instead of summing book trends.
    /// </summary>
    private int[] trends = null;
    // ワードの情報
    // <id, param>
    // ratio rate: [0], flat dmg: [1]
    private readonly Dictionary<uint, int[]> weakWords = new Dictionary<uint, int[]>();
    // 装備情報
    private readonly Dictionary<int, int[]> weakEquips = new Dictionary<int, int[]>();
    /// <summary>
    /// Per-match limits written by SetupMatch through the private properties near the end of the
    /// class.
    /// </summary>
    private readonly EncryptedInt resetBaseCnt = new EncryptedInt(7483, 0);
    private readonly EncryptedInt baseTime     = new EncryptedInt(47823, 0);
    private readonly EncryptedInt charCnt      = new EncryptedInt(78943, 0);
    private readonly EncryptedInt wordCnt      = new EncryptedInt(6574, 0);

    /// <summary>
    /// Number of unlocked avatar slots. It drives the slot price and the range
    /// SetRuleEquipsToAvatars walks.
    /// </summary>
    int avatarSlotNum = 0;
    AvatarVs[] avatars = new AvatarVs[AvatarSlotMax];

    /// <summary>
    /// Index into avatars; SelectAvatar sets it without a range check.
    /// </summary>
    public int currentAvatar { get; private set; }
    public AvatarVs avatar {
        get {
            return avatars[currentAvatar];
        }
        set {
            avatars[currentAvatar] = value;
        }
    }

    public AvatarVs[] Avatars {
        get {
            return avatars;
        }
    }

    public AvatarVs GetAvatar(int idx) {
        return avatars[idx];
    }

    public void SelectAvatar(int idx) {
        currentAvatar = idx;
    }

    /// <summary>
    /// Always reads slot 0, whichever avatar is selected.
    /// </summary>
    public int GetAvatarSex() {
        return GetAvatar(0).Sex;
    }

    /// <summary>
    /// Applies at most AvatarSlotMax params; extra entries are ignored. Rule equips are applied
    /// again because Set rebuilds the slot copies and drops earlier overrides.
    /// </summary>
    public void SetAvatarParams(AvatarParam[] avatarParams) {
        for (int i = 0; i < Mathf.Min(AvatarSlotMax, avatarParams.Length); i++) {
            Avatars[i].Set(avatarParams[i]);
        }

        if (ruleEquips != null) {
            SetRuleEquipsToAvatars();
        }
    }

    public int GetAvatarSlotPrice()
    {
        // 30 with one slot, 60 with two, and 0 otherwise.
        return GetAvatarSlotNum() == 1 ? 30 : GetAvatarSlotNum() == 2 ? 60 : 0;
    }

    public int GetFriendSlotPrice()
    {
        return 5;
    }

    public int GetEquipSlotPrice()
    {
        return 5;
    }

    public int GetWordBookSlotPrice()
    {
        // 30 with one book, 50 with two or more, and 0 with none.
        return MaxWordBook == 1 ? 30 : MaxWordBook >= 2 ? 50 : 0;
    }

    /// <summary>
    /// Maps unlock steps 0 to 7 to class ids. Any other value logs an error and returns 0.
    /// </summary>
    public int GetSubEquipUnlockClassId(int param)
    {
        switch (param) {
        case 0: return (int)ClassType.wind;
        case 1: return (int)ClassType.shovel;
        case 2: return (int)ClassType.sword;
        case 3: return (int)ClassType.archer;
        case 4: return (int)ClassType.magician;
        case 5: return (int)ClassType.futurx;
        case 6: return (int)ClassType.guardian;
        case 7: return (int)ClassType.evolved;
        default:
            Debug.LogError("Error: invalid param:" + param); return 0;
        }
    }

    /// <summary>
    /// Free once BestClassId reaches the unlock class, otherwise 30 per class short. For example,
    /// unlock class 5 with best class 3 costs 60.
    /// </summary>
    public int GetSubEquipSlotPrice(int param)
    {
        int  unlockClassId = GetSubEquipUnlockClassId(param);
        int  curClassId    = BestClassId;
        return curClassId >= unlockClassId ? 0 : 30 * (unlockClassId - curClassId);
    }

    void InitAvatars(bool isPlayer) {
        for (int i = 0; i < avatars.Length; i++) {
            avatars[i] = new AvatarVs(this, null, isPlayer);
        }
    }

    /// <summary>
    /// The param is applied first, so slot ids are recorded but cannot resolve yet. SetEquips then
    /// fills the dictionary with keys 1..17 from the triples, and Setup resolves those ids into the
    /// slots.
    /// </summary>
    void SetAvatarEquips(AvatarEquip avatarEquip) {
        avatar.Set(avatarEquip.GetAvatarParam());
        SetEquips(avatarEquip.GetEquips());
        avatar.Setup();
    }

    /// <summary>
    /// The player that most recently called Attack, across all instances.
    /// </summary>
    public static PlayerVs LastAttacker { get; private set; }

    /// <summary>
    /// A display breakdown of the last hit, written only when GetDamage runs with
    /// updateDetailsForDisplay, which Attack uses.
    /// </summary>
    public int  BaseDamage           { get; private set; }
    public int  AdditionalDamage     { get; private set; }
    public int  AttackSkillDamage    { get; private set; }
    public int  DefenseSkillDamage   { get; private set; }
    public int  ChainSkillDamage     { get; private set; }
    public int  ChainDamage          { get; private set; }

    public float WeakSkillRatio { get; private set; }
    public int   DamageByWeakEquipRatio { get; private set; }
    public int   DamageByWeakEquipValue { get; private set; }
    public int   TotalWeakDamage { get; private set; }

    public float WeakenSkillRatio { get; private set; }
    public int   DamageByWeakenEquipRatio { get; private set; }
    public int   DamageByWeakenEquipValue { get; private set; }
    public int   TotalWeakenDamage { get; private set; }

    public bool IsAnySkillDamage() {
        return skillDamages.Any(skill => skill.effective);
    }

    /// <summary>
    /// Total damage taken. HitPoint subtracts it from max plus extra HP.
    /// </summary>
    public int Damage { get; private set; }

    #region HitPoint

    /// <summary>
    /// Sets both fields so that later ResetHitPoint calls return to this damage.
    /// </summary>
    public void SetInitialDamage(int value) {
        initialDamage = Damage = value;
    }

    /// <summary>
    /// Starts from the base ratio for the yomi length plus the ExDelta skill, floored at 0, then
    /// adds a bonus for each book the word came from. For example, a 4-character word with ExDelta
    /// 0.01 gives 0.0196, plus MyWordBookEx if it is in the player's own book. A flag of -1 means
    /// the flag is computed from the yomi.
    /// </summary>
    public float GetRecoverHitPointRatio(string yomi, int flag = -1) {
        var equips = avatar.GetEnabledEquipments();
        var res    = Mathf.Max(RecoverHPs[yomi.Length - 2] + EquipmentManager.GetSkillValue(equips, SkillTarget.ExDelta), 0f);
        if (flag == -1) {
            flag = GetWordFlag(yomi);
        }
        if ((flag & (int)WordFlag.WORD_BOOK) != 0) {
            res += EquipmentManager.GetSkillValue(equips, SkillTarget.MyWordBookEx);
        }
        if ((flag & (int)WordFlag.COMPANION) != 0) {
            res += EquipmentManager.GetSkillValue(equips, SkillTarget.CompanionWordBookEx);
        }
        if ((flag & (int)WordFlag.EQUIP) != 0) {
            res += EquipmentManager.GetSkillValue(equips, SkillTarget.EquipWordBookEx);
        }
        return res;
    }

    void RecoverHP(string yomi, int flag = -1) {
        recoverHitPointRatio += GetRecoverHitPointRatio(yomi, flag);
    }

    /// <summary>
    /// Sets current and max HP from equipment, restores Damage to initialDamage and zeroes AP and
    /// TP. The recovery ratio is kept for non-player avatars.
    /// </summary>
    public override void ResetHitPoint() {
        status.hitPoint.value = status.maxHitPoint.value = GetHitPoint_();
        Damage = initialDamage;
        AP.value = TP.value = 0;
        if (avatar.IsPlayer) {
            recoverHitPointRatio = 0.0f;
        }
    }

    /// <summary>
    /// Base HP plus every filled slot's HP. Sub copies add subHitPoint and appearance copies add 0.
    /// </summary>
    int GetHitPoint_() {
        return status.minHitPoint +
               avatar.GetCurrentEquipments().Where(e => e != null).Select(e => e.GetHitPoint()).Sum();
    }

    int GetStrength_() {
        return status.minStrength +
               avatar.GetCurrentEquipments().Where(e => e != null).Select(e => e.GetStrength()).Sum();
    }

    public override int GetStrength() {
        status.strength = GetStrength_();
        return status.strength;
    }

    public override int GetStrengthForScore() {
        return 100;
    }

    /// <summary>
    /// Max plus extra HP minus damage, never below 0. For example, 1000 + 150 - 1100 gives 50.
    /// </summary>
    public int HitPoint {
        get {
            return Mathf.Max(MaxHitPoint + ExHitPoint - Damage, 0);
        }
    }

    /// <summary>
    /// Recomputes from equipment and stores the value in status.maxHitPoint, which CalcExHitPoint
    /// and GetExHitPointMax then read.
    /// </summary>
    public int MaxHitPoint {
        get {
            var res = GetHitPoint_();
            return status.maxHitPoint.value = res;
        }
    }

    /// <summary>
    /// Capped at the stored max HP, so extra HP can at most double the pool.
    /// </summary>
    public int ExHitPoint {
        get {
            return (int)Mathf.Min(CalcExHitPoint(), GetExHitPointMax());
        }
    }
    /// <summary>
    /// HP left above the extra pool, never below 0.
    /// </summary>
    public int HitPointWithoutExHitPoint {
        get {
            return Mathf.Max(HitPoint - ExHitPoint, 0);
        }
    }

    // animation用
    public int HitPointBeforeAttack { get; private set; }

    /// <summary>
    /// The stored max HP times the ExMax skill plus the recovery ratio, floored at 0. For example,
    /// 1000 * (0.1 + 0.05) = 150.
    /// </summary>
    float CalcExHitPoint() {
        return Mathf.Max((int) status.maxHitPoint * (EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.ExMax) + recoverHitPointRatio), 0f);
    }
    float GetExHitPointMax() {
        return (int) status.maxHitPoint * 1.0f;
    }

    public override int GetHitPoint() {
        return HitPoint;
    }

    /// <summary>
    /// Can exceed 1 while extra HP is present. For example, 1100/1000 gives 1.1.
    /// </summary>
    public float GetHitPointRatio() {
        return HitPoint / (float)MaxHitPoint;
    }

    public float GetExPointRatio() {
        return ExHitPoint / (float)GetExHitPointMax();
    }

    /// <summary>
    /// Rounds down. For example, a ratio of 0.156 gives 15.
    /// </summary>
    public int GetExPointPercent() {
        return Mathf.FloorToInt(GetExPointRatio() * 100f);
    }

    #endregion

    #region Calc Damage
    public float GetAttackRatioBase(Equip[] equips, WordInfo word) {
        return EquipmentManager.GetAttackRatio(equips, word);
    }

    public float GetDefenseRatioBase(Equip[] equips, WordInfo word) {
        return EquipmentManager.GetDefenseRatio(equips, word);
    }

    public int GetAttackValue(Equip[] equips, WordInfo word) {
        return EquipmentManager.GetAttackValue(equips, word);
    }

    public int GetDefenseValue(Equip[] equips, WordInfo word) {
        return EquipmentManager.GetDefenseValue(equips, word);
    }

    public float GetAttackRatioChain(Equip[] equips) {
        return EquipmentManager.GetAttackRatioChain(equips);
    }

    public float GetDefenseRatioChain(Equip[] equips) {
        return EquipmentManager.GetDefenseRatioChain(equips);
    }

    public float GetAttackValueChain(Equip[] equips) {
        return EquipmentManager.GetAttackValueChain(equips);
    }

    public float GetDefenseValueChain(Equip[] equips) {
        return EquipmentManager.GetDefenseValueChain(equips);
    }

    /// <summary>
    /// Adds up the chain damage of every skill entry for ChainSkillDamage.
    /// </summary>
    int GetTotalChainSkillDamage(IEnumerable<SkillDamage> skillDamages) {
        var chain = 0;
        foreach (var skill in skillDamages)
            chain += skill.chainDamage;
        return chain;
    }

    /// <summary>
    /// Credits the main player of the attacker's side, so a companion's hit adds to the main
    /// player's AP and TP.
    /// </summary>
    private void AddAPTP(int dAP, int dTP) {
        var src = avatar.IsPlayerSide() ? GameManager.playerVs : GameManager.enemyVs;
        src.AP += dAP;
        src.TP += dTP;
    }

    /// <summary>
    /// On attack, the weak-equip bonus goes to the head entry; on defense, it goes to the body
    /// entry. The accessory entry never gets it. The defender's values arrive negated from
    /// GetDamage.
    /// </summary>
    void SetSkillDamages(bool isAttack, WordInfo word, int baseDamage, int chainBaseDamage, int weakDamageByRatio = 0, int weakDamageByValue = 0) {
        skillDamages[0].Set        (avatar, isAttack, avatar.Head, word, baseDamage, chainBaseDamage, isAttack ? weakDamageByRatio : 0, isAttack ? weakDamageByValue : 0);
        skillDamages[1].Set        (avatar, isAttack, avatar.Body, word, baseDamage, chainBaseDamage, isAttack ? 0 : weakDamageByRatio, isAttack ? 0 : weakDamageByValue);
        skillDamages[2].Set        (avatar, isAttack, GetCopiedAccessory(), word, baseDamage, chainBaseDamage, 0, 0);
        ChainSkillDamage = GetTotalChainSkillDamage(skillDamages);
    }

    /// <summary>
    /// Records both players' HP before the hit for animation, computes the damage with the display
    /// breakdown, adds it to the defender and credits AP equal to the damage and TP equal to the
    /// word's base plus chain score.
    /// </summary>
    public int Attack(PlayerVs defender, WordInfo word) {
        LastAttacker = this;
        HitPointBeforeAttack      = HitPoint;
        defender.HitPointBeforeAttack = defender.HitPoint;

        var damage = GetDamage(this, defender, word, true);
        defender.Damage += damage;

        var ap = damage;
        var tp = word.score.baseScore + word.score.chainScore;
        AddAPTP(ap, tp);

        return damage;
    }

    /// <summary>
    /// str is baseScore × strength × weak-word ratio / 100, floored. Total damage is str, plus the
    /// attacker's ratio part scaled by the weak ratio, minus the defender's ratio part scaled by
    /// the weak ratio, plus and minus the flat values and chain, floored, plus the flat weak-word
    /// damage, and never below 0. For example, baseScore 100 with strength 200 gives str 200;
    /// attack ratio 0.2 adds 40 and defense ratio 0.1 removes 20, for 220.
    /// </summary>
    public static int GetDamage(PlayerVs attacker, PlayerVs defender, WordInfo word,
                                bool updateDetailsForDisplay = false) {
        var atkEquips = attacker.avatar.GetEnabledEquipments();
        var defEquips = defender.avatar.GetEnabledEquipments();

        var atkRatio = attacker.GetAttackRatioBase(atkEquips, word);
        var atkValue = attacker.GetAttackValue(atkEquips, word);
        var defRatio = defender.GetDefenseRatioBase(defEquips, word);
        var defValue = defender.GetDefenseValue(defEquips, word);

        var chainAtkRatio = attacker.GetAttackRatioChain(atkEquips);
        var chainDefRatio = defender.GetDefenseRatioChain(defEquips);
        var chainAtkValue = attacker.GetAttackValueChain(atkEquips);
        var chainDefValue = defender.GetDefenseValueChain(defEquips);

        // The ratio and flat bonus come from the defender's weak-word table. The flat bonus is
        // added after flooring.
        var weakWordRatio = defender.IsWeakWord(word.id) ? defender.GetWeakWordRatio(word.id)   : 1f;
        var totalWeakDamage = defender.IsWeakWord(word.id) ? defender.GetWeakWordDamage(word.id) : 0;
        
        // The attacker's head items are checked against the defender's weak-equip table, and the
        // defender's body items against the attacker's table. Head drives offensive weakness and
        // body defensive weakness.
        var weakAtkEquips = atkEquips.Where(e => e != null && e.GetPosition() == Equipment.Position.Head).ToList();
        var weakAtkRatio  = defender.GetWeakEquipRatio(weakAtkEquips);
        var weakAtkDamage = defender.GetWeakEquipDamage(weakAtkEquips);

        var weakDefEquips = defEquips.Where(e => e != null && e.GetPosition() == Equipment.Position.Body).ToList();
        var weakDefRatio  = attacker.GetWeakEquipRatio(weakDefEquips);
        var weakDefDamage = attacker.GetWeakEquipDamage(weakDefEquips);

        // GetStrength also refreshes status.strength from equipment.
        var str         = Mathf.FloorToInt(word.score.baseScore * attacker.GetStrength() * weakWordRatio / attacker.GetStrengthForScore());
        var atkDamage   = Mathf.FloorToInt(str * atkRatio + atkValue);
        var defDamage   = Mathf.FloorToInt(str * defRatio + defValue);
        var chainScore  = word.score.chainScore * attacker.GetStrength() * weakWordRatio / attacker.GetStrengthForScore();
        // The chain part is scaled by 1 + attack ratio - defense ratio. For example, 50 × (1 + 0.2
        // - 0.1) = 55, before the flat chain values are added and subtracted and the result is
        // floored at 0.
        var chainAtk    = Mathf.FloorToInt(chainScore * (1 + chainAtkRatio - chainDefRatio));
        var atkDmgEquip = str * atkRatio;
        // The extra damage from the weak ratio. For example, 40 at ratio 1.5 adds 20.
        var atkDmgWeak  = atkDmgEquip * weakAtkRatio - atkDmgEquip;
        var defDmgBase  = str * defRatio;
        var defDmgWeak  = defDmgBase * weakDefRatio - defDmgBase;
        var atkDamageTotal = atkDmgEquip + atkDmgWeak;
        var defDamageTotal = defDmgBase + defDmgWeak;
        var chainValue     = Math.Max(chainAtk + chainAtkValue - chainDefValue, 0f);
        var totalDamage    = Math.Max(Mathf.FloorToInt(str + (atkDamageTotal - defDamageTotal) + atkValue + weakAtkDamage - (defValue + weakDefDamage) + chainValue) + totalWeakDamage, 0);
        // Display-only fields. AttackSkillDamage and DefenseSkillDamage include the flat skill
        // values through atkDamage and defDamage.
        if (updateDetailsForDisplay) {
            var chainDamage = Mathf.FloorToInt(chainScore);
            attacker.WeakSkillRatio = weakAtkRatio;
            attacker.DamageByWeakEquipRatio = Mathf.FloorToInt(atkDmgWeak);
            attacker.DamageByWeakEquipValue = weakAtkDamage;
            attacker.TotalWeakDamage        = attacker.DamageByWeakEquipRatio + attacker.DamageByWeakEquipValue;

            defender.WeakenSkillRatio = weakDefRatio;
            defender.DamageByWeakenEquipRatio = Mathf.FloorToInt(defDmgWeak);
            defender.DamageByWeakenEquipValue = weakDefDamage;
            defender.TotalWeakenDamage        = defender.DamageByWeakenEquipRatio + defender.DamageByWeakenEquipValue;

            attacker.BaseDamage           = str;
            attacker.AttackSkillDamage    = atkDamage  + attacker.DamageByWeakEquipRatio + attacker.DamageByWeakEquipValue;
            attacker.DefenseSkillDamage   = defDamage  + defender.DamageByWeakenEquipRatio + defender.DamageByWeakenEquipValue;
            attacker.ChainDamage          = chainAtk;
            attacker.AdditionalDamage     = totalWeakDamage;
            attacker.SetSkillDamages        (true, word, str, chainDamage, attacker.DamageByWeakEquipRatio, attacker.DamageByWeakEquipValue);
            defender.SetSkillDamages        (false, word, str, chainDamage, -defender.DamageByWeakenEquipRatio, -defender.DamageByWeakenEquipValue);
        }
        return totalDamage;
    }

    /// <summary>
    /// True once HitPoint, extra HP included, reaches 0.
    /// </summary>
    public bool Defeated() {
        return HitPoint <= 0;
    }

    #endregion

    #region Network
    /// <summary>
    /// A full snapshot for the network. Building AvatarEquip needs every slot of the current avatar
    /// filled, and the companion's too when there is one.
    /// </summary>
    public NetworkManager.BattleInfoVs GetBattleInfo() {
        return new NetworkManager.BattleInfoVs {
            name            = GetName(),
            classId         = ClassId,
            gradeId         = GradeId,
            ticks           = VersusManager.GetBattleTicks(),
            avatarEquip     = new AvatarEquip(this),
            words           = GetKnownIds().ToArray(),
            wTimes          = GetKnownTimes().ToArray(),
            fWords          = GetKnownFWords().ToArray(),
            items           = GetUsedItems().ToArray(),
            iTimes          = GetUsedTimes().ToArray(),
            companionName   = Companion == null ? null : Companion.GetName(),
            companionId     = string.Empty,
            companionAvatarEquip = Companion == null ? null : new AvatarEquip(Companion),
            wbTitle = GetWordBook().Title
        };
    }

    /// <summary>
    /// Carries only the progress fields (time, words, items and word-book title), not identity or
    /// equipment.
    /// </summary>
    public NetworkManager.BattleInfoVs GetBattleInfoSub() {
        return new NetworkManager.BattleInfoVs {
            ticks           = VersusManager.GetBattleTicks(),
            words           = GetKnownIds().ToArray(),
            wTimes          = GetKnownTimes().ToArray(),
            fWords          = GetKnownFWords().ToArray(),
            items           = GetUsedItems().ToArray(),
            iTimes          = GetUsedTimes().ToArray(),
            wbTitle = GetWordBook().Title
        };
    }

    /// <summary>
    /// Kept encoded in the field and decoded on every read.
    /// </summary>
    public string serverId {
        get {
            return Codec.Decode(serverId_);
        }
        set {
            serverId_ = Codec.Encode(value);
        }
    }
    #endregion

    #region Friend
    /// <summary>
    /// Stores a clone, so later avatar changes on the passed player do not reach it. Reference-type
    /// fields are still shared, as Clone shares them.
    /// </summary>
    public PlayerVs Companion {
        get {
            return companion;
        }
        private set {
            companion = value == null ? null : value.Clone();
        }
    }

    public void SetCompanion(PlayerVs friend) {
        Companion = friend;
    }

    public bool IsFriend() {
        return FriendManager.IsFriend(this);
    }

    public int GetBonus() {
        return FriendManager.GetBonus(this);
    }
    #endregion

    #region Word Book
    public int MaxWordBook { get; set; }

    /// <summary>
    /// The current avatar's WordBook index picks the book.
    /// </summary>
    public WordBook GetWordBook() {
        return GetWordBook(avatar.WordBook);
    }

    public WordBook GetWordBook(int idx) {
        return wordBooks[idx];
    }

    public WordBook[] GetWordBooks() {
        return wordBooks;
    }

    public void SetWordBook(WordBook book) {
        SetWordBook(book, avatar.WordBook);
    }

    public void SetWordBook(WordBook book, int idx) {
        wordBooks[idx] = book;
    }

    /// <summary>
    /// Replaces the array reference without checking its length.
    /// </summary>
    public void SetWordBooks(WordBook[] books) {
        wordBooks = books;
    }

    public string[] GetWordBookTitles()
    {
        return GetWordBooks().Select(wb => wb.Title).ToArray();
    }

    /// <summary>
    /// The catalog word book of the Dictionary slot. It may be null, which GetWordFlag and
    /// GetTrends check.
    /// </summary>
    public WordBook GetEquippedWordBook() {
        return EquipmentManager.GetWordBook(avatar.Dictionary);
    }

    public WordBook SystemWordBook { get; set; }

    public WordBook HistoryBook { get; set; }

    public static int GetWordSlotNumVs() {
        return 30;
    }

    /// <summary>
    /// ORs one bit for each source that contains the yomi: own book, companion's book and equipped
    /// dictionary. For example, a word in the own book and the dictionary gives WORD_BOOK | EQUIP.
    /// </summary>
    public int GetWordFlag(string yomi) {
        var equippedWordBook = GetEquippedWordBook();
        return ((GetWordBook().Contains(yomi) ? (int)WordFlag.WORD_BOOK : 0) |
                ((Companion != null && Companion.GetWordBook().Contains(yomi))
                 ? (int)WordFlag.COMPANION
                 : 0) |
                ((equippedWordBook != null && equippedWordBook.Contains(yomi))
                 ? (int)WordFlag.EQUIP
                 : 0));
                                    
    }
    #endregion
    #region Trend
    public string LastAccess { get; set; }

    public void SetTrends(int[] trends) {
        this.trends = trends;
    }

    /// <summary>
    /// Sums six trend values from the own book, the equipped dictionary and the companion's book. A
    /// missing source counts as six zeros.
    /// </summary>
    public int[] GetTrends() {
        if (trends != null) {
            return trends;
        }

        var myTrend     = GetWordBook().GetTrends();
        var dictionary  = EquipmentManager.GetWordBook(avatar.Dictionary);
        var dicTrend    = dictionary != null ?  dictionary.GetTrends() : new int[6]; 
        var friendTrend = Companion != null ? Companion.GetWordBook().GetTrends() : new int[6];
        return new[] {
            myTrend[0] + dicTrend[0] + friendTrend[0], myTrend[1] + dicTrend[1] + friendTrend[1],
            myTrend[2] + dicTrend[2] + friendTrend[2], myTrend[3] + dicTrend[3] + friendTrend[3],
            myTrend[4] + dicTrend[4] + friendTrend[4], myTrend[5] + dicTrend[5] + friendTrend[5],
        };
    }
    #endregion

    /// <summary>
    /// Strength is set to 100 while the word is built, reported to VersusManager and, in duels,
    /// used to attack; it is restored before HP recovery. Stopwatch ticks are 100 ns, so dividing
    /// by 10000 gives milliseconds. A word with id 0 never triggers the duel attack.
    /// </summary>
    public WordInfo Said(string yomi, int frames) {
        GetWordBook().Use(yomi);
        var strength = status.strength;
        status.strength = 100;
        var msec = (int)(GameManager.stopwatch.Elapsed.Ticks / 10000L);
        var flag = GetWordFlag(yomi);
        var word = new WordInfo(yomi, Dictionary.GetId(yomi), msec, frames, flag, this);
        words.Add(word);
        VersusManager.PlayerSaid(word);

        if (VersusManager.IsDuelBattle() && word.id != 0) {
            DuelUtil.Attack(word, null);
        }

        status.strength = strength;
        RecoverHP(yomi);// Update HP
        return word;
    }

    /// <summary>
    /// Words not from the companion's book, or used while that book is disabled, count as the
    /// player's own attack. Otherwise a skill item targeting the companion book, or a usable own or
    /// equip book matching the word's flags and a skill targeting it, keeps it the player's. Any
    /// other case returns false.
    /// </summary>
    public bool IsPlayerAttack(int flag) {
        if ((flag & (int)WordFlag.COMPANION) == 0 || !CanUseCompanionWordBook) {
            return true;
        }
        var equips = avatar.GetCurrentEquipmentsWithSkill();
        if (equips.Any(EquipmentManager.IsSkillTargetPlayerCompanionWordBook)) {
            return true;
        }
        if (CanUseMyWordBook && ((flag & (int)WordFlag.WORD_BOOK) != 0) && equips.Any(EquipmentManager.IsSkillTargetPlayerMyWordBook)) {
            return true;
        }
        if (CanUseEquipWordBook && ((flag & (int)WordFlag.EQUIP) != 0) && equips.Any(EquipmentManager.IsSkillTargetPlayerEquipWordBook)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The replay path: it marks no book use and notifies nothing, and recovery uses the flag that
    /// was sent.
    /// </summary>
    public WordInfo Said(uint id, int msec, int flag) {
        var str = Dictionary.GetYomi(id);
        RecoverHP(str, flag);
        var word = new WordInfo(str, id, msec , 0, flag, this, Dictionary.Convert(id));
        words.Add(word);
        return word;
    }

    #region Weak
    /// <summary>
    /// An entry of ratio 100 and flat 0 is neutral and does not count as a weakness.
    /// </summary>
    public bool IsWeakWord(uint id) {
        return weakWords.ContainsKey(id) && (weakWords[id][0] != 100 || weakWords[id][1] != 0);
    }

    public bool IsWeakEquips(IEnumerable<Equip> equips) {
        return equips.Any(equip => weakEquips.ContainsKey(equip.eid));
    }

    /// <summary>
    /// ワードへの弱点補正値。負の値はない。
    /// </summary>
    public float GetWeakWordRatio(uint id) {
        // The entry holds a percentage. For example, 150 gives 1.5.
        return weakWords.ContainsKey(id) ? weakWords[id][0] / 100.0f : 1.0f;
    }

    /// <summary>
    /// ワードの弱点補正値。負の値はありうる
    /// </summary>
    public int GetWeakWordDamage(uint id) {
        return weakWords.ContainsKey(id) ? weakWords[id][1] : 0;
    }

    /// <summary>
    /// 装備への弱点補正（倍率）
    /// </summary>
    public float GetWeakEquipRatio(IEnumerable<Equip> equips) {
        // weakEquips rows are [eid, ratio percent, flat damage]. The row used belongs to the first
        // listed item that has one; 150 gives 1.5.
        return IsWeakEquips(equips) ? weakEquips[FindWeakEquipId(equips)][1] / 100.0f : 1.0f;
    }

    /// <summary>
    /// The flat damage from the same row GetWeakEquipRatio uses.
    /// </summary>
    public int GetWeakEquipDamage(IEnumerable<Equip> equips) {
        return IsWeakEquips(equips) ? weakEquips[FindWeakEquipId(equips)][2] : 0;
    }

    /// <summary>
    /// Returns the eid of the first item, in the order given, that has a row. Eid 0 counts as no
    /// match.
    /// </summary>
    int FindWeakEquipId(IEnumerable<Equip> equips) {
        var weakEquipList = weakEquips.Values.ToList();
        weakEquipList.Sort((int[] a, int[] b) => {
            return b[1] - a[1];
        });
        IEnumerable<int> weakEquipsKeys = weakEquipList.Select(e => e[0]);
        return equips.Select(equip => weakEquipsKeys.FirstOrDefault(we => we == equip.eid)).FirstOrDefault(e => e != 0);
    }

    /// <summary>
    /// Each row is [word id, ratio percent, flat damage]. The id is split off and the rest is
    /// stored, and a later row replaces an earlier one.
    /// </summary>
    public void AddWeakWords(int[][] words) {
        foreach (var word in words)
            AddOrUpdateWeakWord((uint) word[0], word.Skip(1).ToArray());
    }

    /// <summary>
    /// Every word in the book gets the same param array instance.
    /// </summary>
    public void AddWeakWords(WordBook wb, int[] param) {
        foreach (var word in wb.ToArray())
            AddOrUpdateWeakWord(Dictionary.GetId(word), param);
    }

    /// <summary>
    /// Replaces any existing entry for the id.
    /// </summary>
    private void AddOrUpdateWeakWord(uint id, int[] param) {
        if (weakWords.ContainsKey(id)) weakWords.Remove(id);
        weakWords.Add(id, param);
    }

    public void ClearWeakWords() {
        weakWords.Clear();
    }

    /// <summary>
    /// Each row is stored whole, keyed by its first element, the eid. A later duplicate overwrites
    /// an earlier one.
    /// </summary>
    public void AddWeakEquips(int[][] equips) {
        foreach (var equip in equips) {
            weakEquips[equip[0]] = equip;
        }
    }

    #endregion

    /// <summary>
    /// A set bit disables a source: 1 own book, 2 equip, 4 companion, 8 history, 16 system. For
    /// example, 5 disables the own and companion books.
    /// </summary>
    private void ResetWordBook(int type = 0) {
        CanUseMyWordBook        = (type & 1)  == 0;
        CanUseEquipWordBook     = (type & 2)  == 0;
        CanUseCompanionWordBook = (type & 4)  == 0;
        CanUseHistoryWordBook   = (type & 8)  == 0;
        CanUseSystemWordBook    = (type & 16) == 0;
    }

    public bool CanUseMyWordBook { get; set; }
    public bool CanUseEquipWordBook { get; set; }
    public bool CanUseCompanionWordBook { get; set; }
    public bool CanUseHistoryWordBook { get; set; }
    public bool CanUseSystemWordBook { get; set; }

    public bool IsFinishedMotion(string name) {
        return avatar.Character.IsFinishedMotion(name);
    }

    public void SetCharaDefaultMotion() {
        SetCharaDefaultMotion(0.5f);
    }

    public void SetCharaMotionParam(string paramName, float paramValue) {
        avatar.Character.SetMotionParam(paramName, paramValue);
    }

    public void SetCharaMotion(string name, float duration = 0f) {
        avatar.Character.SetMotion(name, duration);
    }

    /// <summary>
    /// Gives 1 above 50% HP and 0 below 10%, linear in between. For example, 30% gives (0.3 - 0.1)
    /// × 2.5 = 0.5. HP above max from the extra pool also gives 1.
    /// </summary>
    public override float GetDefaultBlendValue() {
        var ratio = (float)HitPoint / (float)MaxHitPoint;
        return (ratio > 0.50f
                ? 1.0f
                : (ratio < 0.10f ? 0.0f : ((ratio - 0.10f) * 2.50f)));
    }

    public void SetCharaDefaultMotion(float duration) {
        SetCharaMotionParam("DefaultBlend", GetDefaultBlendValue());
        SetCharaMotion("defaultBlend", duration);
    }
    /// <summary>
    /// Switches to the down state and motion. The defeat sound plays only for the player avatar.
    /// </summary>
    public void SetDefeated(int index) {
        avatar.Character.SetMotionParamInt("AnimState", (int)ModelAnimationState.DOWN);
        avatar.Character.SetMotion("down01", 0.05f);
        if (avatar.IsPlayer) {
            GameManager.PlaySFX("se_battle_teki");
        }
    }

    /// <summary>
    /// The player avatar's damage motion always gets 0 as its last argument; other avatars get a
    /// random value from 0 to 0.2.
    /// </summary>
    public void SetDamaged(int index, float damageBlendRatio) {
        avatar.Character.SetMotionParam("DamageBlend", damageBlendRatio);
        avatar.Character.SetMotion("damageBlend", 0.05f, 0, avatar.IsPlayer ? 0f : UnityEngine.Random.Range(0f, 0.2f));
        avatar.Character.SetMotionParam("DefaultBlend", GetDefaultBlendValue());
    }

    public void SetDamaged(int index, int damage) {
        SetDamaged(index, GetDamageBlendValue(damage));
    }

    /// <summary>
    /// Without a chain, the player avatar shows a small random damage blend. Other avatars do the
    /// same unless status.defense is positive, in which case they play nonsense01. With a chain,
    /// every avatar plays nonsense01.
    /// </summary>
    public void SetNoDamaged(int index, int chain) {

        if (avatar.IsPlayer) {
            if (chain == 0) {
                avatar.Character.SetMotionParam("DamageBlend", UnityEngine.Random.Range(0f, 0.2f));
                avatar.Character.SetMotion("damageBlend", 0.05f, 0, 0f);
            }
            else {
                avatar.Character.SetMotion("nonsense01", 0.05f, 0, 0f);
            }
        }
        else {
            if (chain == 0) {
                if (status.defense > 0) {
                    avatar.Character.SetMotion("nonsense01", 0f, 0, 0f);
                }
                else {
                    avatar.Character.SetMotionParam("DamageBlend", UnityEngine.Random.Range(0f, 0.2f));
                    avatar.Character.SetMotion("damageBlend", 0.05f, 0, UnityEngine.Random.Range(0f, 0.2f));
                }
            }
            else {
                avatar.Character.SetMotion("nonsense01", 0f, 0, 0f);
            }
        }
    } 

    public override string ToString() {
        return string.Format("equips:{0}\navatar:{1}",
                             NetworkManager.ToJson(equips.Values.ToArray()),
                             NetworkManager.ToJson(avatar));
    }

    #region AvatarSlot

    /// <summary>
    /// Not checked against AvatarSlotMax.
    /// </summary>
    public void SetAvatarSlotNum(int n) {
        avatarSlotNum = n;
    }

    public int  GetAvatarSlotNum()        { return avatarSlotNum; }
    /// <summary>
    /// Expandable while fewer than AvatarSlotMax slots are unlocked.
    /// </summary>
    public bool IsAvatarSlotExpandable()  { return GetAvatarSlotNum() < PlayerVs.AvatarSlotMax; }


    // Equipment
    Dictionary<int, Equip> equips = new Dictionary<int, Equip>();

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an id that is not owned; HasEquip
    /// checks first.
    /// </summary>
    public Equip GetEquip(int id) {
        return equips[id];
    }
    public IEnumerable<int> GetAllEquipIds() {
        return equips.Keys;
    }
    public bool HasEquip(int id) {
        return equips.ContainsKey(id);
    }

    /// <summary>
    /// Rebuilds the dictionary from [id, eid, exp] triples, skipping null triples and id 0. For a
    /// repeated id, the first triple is kept. Avatar slot copies are not rebuilt, so AvatarVs.Setup
    /// must follow.
    /// </summary>
    public void SetEquips(int[][] equips) {
        this.equips.Clear();
        foreach (var e in equips.Where(e => e != null && e[0] != 0)) {
            AddEquip(new Equip(e));
        }
    }

    /// <summary>
    /// Keeps the existing entry when the id is already present.
    /// </summary>
    public void AddEquip(Equip equip) {
        if (equip != null && !equips.ContainsKey(equip.id)) {
            equips.Add(equip.id, equip);
        }
    }

    // For equip place.
    public List<Equip> GetEquipsAll() {
        return equips.Values.ToList();
    }

    public List<Equip> GetEquipsNotDefault() {
        return equips.Values.Where(e => !e.IsDefaultItem()).ToList();
    }

    /// <summary>
    /// Returns an empty string when the id is not owned.
    /// </summary>
    private string GetName(int id) {
        return equips.ContainsKey(id) ? equips[id].GetName() : string.Empty;
    }

    public override string GetGreeting() {
        return GetName(avatar.GreetingId);
    }

    public string GetVictory() {
        return GetName(avatar.VictoryId);
    }

    public string GetTitle() {
        return GetName(avatar.TitleId);
    }

    public string GetBg() {
        return GetName(avatar.BackGroundId);
    }

    /// <summary>
    /// Element 0 of the comma list is the cut-in's own name, so idx 0 reads element 1. For example,
    /// "X,a,b" gives "a" for 0, "b" for 1 and "" for 2.
    /// </summary>
    public string GetCutIn(int idx) {
        if (avatar.CutIn == null) return string.Empty;
        var names = EquipmentManager.GetName(avatar.CutIn.eid).Split(',');
        return 1 + idx < names.Length ? names[1 + idx] : string.Empty;
    }

    string GetVoice(Equip equip, int idx = 0) {
        return equip == null ? string.Empty : equip.GetVoice(idx);
    }

    public void PlayVoice(Equip equip, int idx = 0) {
        if (equip != null) {
            equip.PlayVoice(idx);
        }
    }
    #endregion

    /// <summary>
    /// Rounded up. GetInputTime adds it only when the base time is 60.
    /// </summary>
    public int GetExtendedTime() {
        return Mathf.CeilToInt(EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.Time));
    }
    public override bool CanEndWithN()
    {
        return avatar.GetEnabledEquipments().Any(EquipmentManager.IsSkillTargetN);
    }

    /// <summary>
    /// Rounded to the nearest integer. GetLeadTime returns 0 instead in duel battles.
    /// </summary>
    public int GetLeadTimeValue() {
        return (int) Math.Round(EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.Speed));
    }

    public int GetLeadTime() {
        return VersusManager.IsDuelBattle() ? 0 : GetLeadTimeValue();
    }

    public int GetResetCntUntilFlash() {
        return (int)Math.Round(EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.FlashReset));
    }

    public int GetFlashFixCnt() {
        return (int)Math.Round(EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.FlashFix));
    }

    public int GetHistoryBookCnt() {
        return (int)Math.Round(EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.HistoryBook));
    }

    int fixableMinCnt = 0;
    public int GetFixableMinCnt() {
        return fixableMinCnt;
    }

    int fixableMaxCnt = 0;
    public int GetFixableMaxCnt() {
        return fixableMaxCnt;
    }

    public Equip[] GetTimeTypeItems() {
        return avatar.GetEnabledEquipments().Where(e => TimeTargets.Any(target => target == e.GetSkillType().target)).ToArray();
    }

    /// <summary>
    /// Takes the larger of the Over skill and the match setting. For example, skill 3 with setting
    /// 2 gives 3.
    /// </summary>
    void SetFixableMinCnt(int cnt) {
        fixableMinCnt = Math.Max((int)Math.Round(EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.Over)), cnt);
    }

    /// <summary>
    /// A non-zero Under skill replaces the setting, truncated to int. For example, skill 8 with
    /// setting 10 gives 8, and skill 0 keeps 10.
    /// </summary>
    void SetFixableMaxCnt(int cnt) {
        var max       = EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.Under);
        fixableMaxCnt = max == 0f ? cnt : (int)max;
    }

    int maxEquip = 0;
    public void SetMaxEquip(int n) {
        maxEquip = n;
    }

    public int GetMaxEquip() {
        return maxEquip;
    }

    public enum InputType {
        Time,
        Char,
        Word
    }

    /// <summary>
    /// Bits 1, 2, 4 and 8 unlock the head, body, accessory and dictionary sub slots, the same
    /// layout as AvatarEquip.GetSubEquipFalgs.
    /// </summary>
    public int SubEquipFlags { get; set; }

    public bool CanUseHeadSub() {
        return ((SubEquipFlags & 1) != 0);
    }
    
    public bool CanUseBodySub() {
        return ((SubEquipFlags & 2) != 0);
    }
    
    public bool CanUseAccessorySub() {
        return ((SubEquipFlags & 4) != 0);
    }
    
    public bool CanUseDictionarySub() {
        return ((SubEquipFlags & 8) != 0);
    }

    /// <summary>
    /// Same bit layout for appearance slots. AvatarVs.GetAppearanceEquip reads it through the
    /// CanUse methods below.
    /// </summary>
    public int AppearanceEquipFlags { get; set; }

    public bool CanUseHeadAppearance() {
        return ((AppearanceEquipFlags & 1) != 0);
    }

    public bool CanUseBodyAppearance() {
        return ((AppearanceEquipFlags & 2) != 0);
    }

    public bool CanUseAccessoryAppearance() {
        return ((AppearanceEquipFlags & 4) != 0);
    }

    public bool CanUseDictionaryAppearance() {
        return ((AppearanceEquipFlags & 8) != 0);
    }

    #region Rule Equips
    /// <summary>
    /// ルール装備：上書きする装備の情報
    /// </summary>
    RuleEquip[] ruleEquips = null;

    /// <summary>
    /// ルール装備が存在するか調べる
    /// </summary>
    public bool IsRuleEquips() {
        return ruleEquips != null;
    }

    /// <summary>
    /// 指定したアバターの全装備枠のruleEquipsをnullに戻す。
    /// </summary>
    public void ClearRuleEquips() {
        ruleEquips = null;
    }

    /// <summary>
    /// 指定したアバターの全装備枠にruleEquipをセット
    /// </summary>
    /// <param name="equips"></param>
    public void SetRuleEquips(RuleEquip[] equips) {
        ruleEquips = equips;
    }

    /// <summary>
    /// ルール装備情報を元にアバターの装備枠に適切なものがあれば上書きする
    /// </summary>
    public void SetRuleEquipsToAvatars() {
        // For each rule item, walks the unlocked avatar slots whose sex matches or where the
        // item's sex is 2, and overwrites every filled slot with the same catalog position. Sub
        // and appearance copies are included, because GetPosition ignores Part. Only slot copies
        // change, not the dictionary or param, so any later slot rebuild drops the override. A
        // later rule for the same position wins.
        if (ruleEquips == null)
            return;
        foreach (var ruleEquip in ruleEquips) {
            var equip = EquipmentManager.GetInfo(ruleEquip.eid);
            for (var i = 0; i < GetAvatarSlotNum(); i++) {
                var avatar = GetAvatar(i);
                if (avatar.Sex == equip.sex || equip.sex == 2){
                    foreach (var e in avatar.GetCurrentEquipments()) {
                        if (e.GetPosition() != equip.position) continue;
                        e.SetRuleEquip(ruleEquip.eid, ruleEquip.exp);
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// 対戦者を含めたコンパニオンを考慮した上でコピーされるコンパニオンスキルを選択する
    /// </summary>
    public Equip GetCopiedAccessory()
    {
        // Check the avatar
        if (avatar.Accessory != null && avatar.Accessory.GetSkillTarget() != SkillTarget.CopyCompanion)
            return avatar.Accessory;

        // Check companion avatar
        if (this == GameManager.playerVs || this == GameManager.enemyVs) {
            // For a main player, an empty or CopyCompanion accessory is replaced by the
            // companion's accessory when there is a companion, otherwise the own accessory is
            // returned.
            return Companion != null ? Companion.avatar.Accessory : avatar.Accessory;
        }
        // For a companion, returns the accessory of the main player whose stored Companion is this
        // exact instance: playerVs if it matches, otherwise enemyVs.
        return (GameManager.playerVs.Companion == this)
               ? GameManager.playerVs.avatar.Accessory
               : GameManager.enemyVs.avatar.Accessory;
    }

    public Equip GetCopiedAccessorySub()
    {
        // Check the avatar
        if (avatar.AccessorySub != null && avatar.AccessorySub.GetSkillTarget() != SkillTarget.CopyCompanion)
            return avatar.AccessorySub;

        // Check companion avatar
        if (this == GameManager.playerVs || this == GameManager.enemyVs) {
            // Same rule as GetCopiedAccessory, applied to the accessory sub slot.
            return Companion != null ? Companion.avatar.AccessorySub : avatar.AccessorySub;
        }
        // Same rule as GetCopiedAccessory, applied to the accessory sub slot.
        return (GameManager.playerVs.Companion == this)
               ? GameManager.playerVs.avatar.AccessorySub
               : GameManager.enemyVs.avatar.AccessorySub;
    }

    /// <summary>
    /// Identity only, so every PlayerVs comparison in this class, GameManager checks included,
    /// compares instances rather than contents.
    /// </summary>
    public static bool operator ==(PlayerVs self, PlayerVs other) {
        return ReferenceEquals(self, other);
    }

    public static bool operator !=(PlayerVs self, PlayerVs other) {
        return !(self == other);
    }


    /// <summary>
    /// The result of one slot's skill for the last hit: whether it fired, its ratio, and its
    /// regular and chain damage.
    /// </summary>
    public class SkillDamage {
        public bool effective    { get; private set; }
        public float ratio       { get; private set; }
        public int chainDamage   { get; private set; }

        /// <summary>
        /// Skill damage plus the weak-equip bonus from the ratio, which Set adds.
        /// </summary>
        int damage;
        public int DamageByRatio {
            get { return damage; }
        }

        /// <summary>
        /// Set stores this separately; TotalDamage adds it.
        /// </summary>
        int weakDamageByValue = 0;
        public int TotalDamage {
            get { return damage + weakDamageByValue; }
        }

        public bool attackDefenseSkill = false;  // 攻撃・防御スキルの使用があったかどうか

        /// <summary>
        /// Fails for an empty slot or one whose catalog position is disabled. Attack skills fire
        /// only for the attacker and Defense skills only for the defender; any other category
        /// always fires.
        /// </summary>
        bool IsEnableSkill(AvatarVs avatar, bool attacker, Equip equip, EquipSkillType skillType) {
            if (equip == null) return false;
            // カプセルで装備している場合は発動しない
            if (avatar.DisabledEquipments.Contains(equip.GetPosition())) return false;

            if (skillType.category == SkillCategory.Attack && attacker) {
                return true;
            } if (skillType.category == SkillCategory.Defense && !attacker) {
                return true;
            } if (skillType.category != SkillCategory.Attack && skillType.category != SkillCategory.Defense) { // targetが攻撃と防御なら当たらない
                return true;
            }
            return false;
        }

        /// <summary>
        /// GetSkillRatio also reports whether the skill is an attack or defense skill. A ratio
        /// below 100 in magnitude multiplies the base damage, or the chain base for Chain skills;
        /// 100 or more is used as a flat amount. For example, 0.3 on base 200 gives 60, and 150
        /// gives 150. The weak-equip bonus is applied afterwards in every case.
        /// </summary>
        public void Set(AvatarVs avatar, bool attacker, Equip equip, WordInfo word, int baseDamage, int chainBaseDamage, int weakDamageByRatio = 0, int weakDamageByValue = 0) {
            var skill = equip == null ? null : equip.GetSkillType();
            var _ratio = EquipmentManager.GetSkillRatio(equip, word, out attackDefenseSkill);

            if (IsEnableSkill(avatar, attacker, equip, skill) && _ratio != 0f) {
                if (Math.Abs(_ratio) < 100f) {
                    ratio = _ratio;
                    chainDamage = attackDefenseSkill && skill.target == SkillTarget.Chain ? (int)(chainBaseDamage * ratio) : 0;
                    damage      = attackDefenseSkill ? (skill.target != SkillTarget.Chain ? (int) (baseDamage * ratio) : chainDamage) : 0;
                }
                else {
                    ratio = 0f;
                    chainDamage = attackDefenseSkill && skill.target != SkillTarget.Chain ? 0 : (int)_ratio;
                    damage      = attackDefenseSkill ? (skill.target != SkillTarget.Chain ? (int) _ratio : chainDamage) : 0;
                }
                effective   = !(_ratio == 0f);
            }
            else {
                ratio       = 0f;
                damage      = 0;
                chainDamage = 0;
                effective   = false;
            }

            damage += weakDamageByRatio;
            this.weakDamageByValue = weakDamageByValue;
        }
    }

    #region Setup Battle
    /// <summary>
    /// Defaults: 60 seconds, 5 resets, zero char and word counts (so input is time-based), a fix
    /// range of 2 to 10, and 0 type and word-book masks, so nothing is disabled.
    /// </summary>
    public class MatchParams {
        /// <summary>
        /// 残り時間の調整。秒
        /// </summary>
        public int baseTime = 60;
        public int resetCount = 5;
        public int charCnt = 0;
        public int wordCnt = 0;
        public int minCnt = 2;
        public int maxCnt = 10;
        public int typeSetting = 0;
        public int wbSetting = 0;
        public bool companion = true;
        public bool ruleEquips = false;
        public Equipment.Position[] disabledEquips = null;
    }

    /// <summary>
    /// 対戦でアバターをセットアップする
    /// </summary>
    public void SetupMatch(MatchParams @params = null) {
        // Strength is computed first. The disabled positions are set before the fixable range,
        // because SetFixableMinCnt and SetFixableMaxCnt read the enabled equipment. HP is reset
        // last so it reflects the equipment as finally set.
        @params = @params ?? new MatchParams();

        // Set arguments for battle.
        status.strength = GetStrength_();

        if (avatar.IsPlayer) {
            // Player avatars clear the forbidden-word list and reset the base battle state;
            // companions keep theirs.
            knownFWords = null; // Reset, because it is stored on companions.
            ResetBattle();
        }
        
        // set param
        avatar.DisabledEquipments = @params.disabledEquips ?? new Equipment.Position[]{};

        ResetType(@params.typeSetting);
        ResetWordBook(@params.wbSetting);

        ResetBaseCount  = @params.resetCount;
        BaseTime        = @params.baseTime;
        CharCnt         = @params.charCnt;
        WordCnt         = @params.wordCnt;
        SetFixableMinCnt(@params.minCnt);
        SetFixableMaxCnt(@params.maxCnt);

        ResetHitPoint();
    }

    int ResetBaseCount {
        get {
            return resetBaseCnt;
        }
        set {
            resetBaseCnt.value = value;
        }
    }

    int BaseTime {
        get {
            return baseTime;
        }
        set {
            baseTime.value = value;
        }
    }

    int CharCnt {
        get {
            return charCnt;
        }
        set {
            charCnt.value = value;
        }
    }

    int WordCnt {
        get {
            return wordCnt;
        }
        set {
            wordCnt.value = value;
        }
    }

    /// <summary>
    /// Base count plus the Reset skill, never below 0. For example, 5 with a skill of -2 gives 3.
    /// </summary>
    public int GetMaxResetCount() { return Math.Max(ResetBaseCount + (int)EquipmentManager.GetSkillValue(avatar.GetEnabledEquipments(), SkillTarget.Reset), 0); }
    /// <summary>
    /// The skill extension applies only with the default base of 60. For example, 60 with an
    /// extension of 5 gives 65, while 90 stays 90.
    /// </summary>
    public int GetInputTime() { return BaseTime + (BaseTime == 60 ? GetExtendedTime() : 0); }
    public int GetInputCharCnt() { return CharCnt; }
    public int GetInputWordCnt() { return WordCnt; }
    /// <summary>
    /// A word count wins over a char count, and with neither the input is time-based. For example,
    /// words 0 and chars 30 gives Char.
    /// </summary>
    public InputType GetInputType() { return WordCnt > 0 ? InputType.Word : (CharCnt > 0 ? InputType.Char : InputType.Time); }
    #endregion

    public void SayHello(FukidashiVs fukidashiVs) {
        // Anything that is not playerVs, the enemy's companion included, greets playerVs.
        var opponent = this == GameManager.playerVs ? GameManager.enemyVs : GameManager.playerVs;
        fukidashiVs.Show(GetGreeting(), string.Empty, FukidashiVs.FukidashiType.helloMessage, this, opponent);
        SetCharaMotion("win03", 0.05f);
        PlayVoice(avatar.Greeting);
    }

    public void ShoutVictory(FukidashiVs fukidashiVs) {
        var winner = this == GameManager.playerVs ? GameManager.playerVs : GameManager.enemyVs;
        var loser = this == GameManager.playerVs ? GameManager.enemyVs : GameManager.playerVs;
        // Random.Range with int bounds excludes 4, so the motion is one of win01 to win03.
        SetCharaMotion(string.Format("win{0:00}", UnityEngine.Random.Range(1, 4)), 0.05f);
        fukidashiVs.Show(GetVictory(), string.Empty, FukidashiVs.FukidashiType.winMessage, winner, loser);
        PlayVoice(avatar.Victory);
    }

    #region InputType
    /// <summary>
    /// A set bit disables an input: 1 dakuon, 2 N, 4 hyphen. For example, 6 disables N and hyphen.
    /// </summary>
    public void ResetType(int type = 0) {
        CanTypeDakuon   = (type & 1) == 0;
        CanTypeN        = (type & 2) == 0;
        CanTypeHyphen   = (type & 4) == 0;
    }
    public bool CanTypeDakuon { get; set; }
    public bool CanTypeN      { get; set; }
    public bool CanTypeHyphen { get; set; }
    #endregion
}
