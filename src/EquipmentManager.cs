/*
 * Keeps static, process-wide tables of equipment, skills and skill types loaded from tab-separated
 * data, plus per-equipment word books and an experience table grouped by rarity. Lookups chain the
 * equipment ID to the equipment's main or sub skill ID, then to that skill's type ID, then to the
 * type's target and category. The public checks and totals are built on that chain.
 * InitEquipmentInfo must run before any lookup, because the tables start null. InitWordBooks needs
 * the equipment table already loaded. Ratio and value totals add per-item adjusted skill values
 * over a set of equipment, filtered by target list and category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 装備管理クラス
/// </summary>
public class EquipmentManager
{
    #region アクセサ

	/// <summary>
	/// 装備情報
	/// </summary>
    private static CachedDictionary<int, Equipment> equipments;

    #endregion

	#region メンバー変数

	/// <summary>
	/// Word books keyed by equipment ID. They are filled by InitWordBooks, and a missing entry
	/// reads as null through GetWordBook.
	/// </summary>
	static readonly Dictionary<int, WordBook> WordBooks = new Dictionary<int, WordBook>();

	/// <summary>
	/// スキル情報
	/// </summary>
	private static CachedDictionary<int, EquipSkill> skills;

	/// <summary>
	/// スキルの種類情報
	/// </summary>
	private static CachedDictionary<int, EquipSkillType> skillTypes;

	#endregion

	#region 初期化

	/// <summary>
	/// 初期化
	/// </summary>
	public static void Init()
	{
		// No asset bundle is passed here, so equipment data comes from the loader's default
		// source. The level table loads once, and later calls return early.
		InitEquipmentInfo();
		InitLevelTable();
	}

	/// <summary>
	/// 装備情報初期化
	/// </summary>
    public static void InitEquipmentInfo(AssetBundle assetBundle = null)
    {
	    // The tables are created on the first call only, so a later call with an asset bundle
	    // merges rows into the existing entries instead of starting fresh.
	    if(equipments == null)
	    {
		    equipments = new CachedDictionary<int, Equipment>();
			skills = new CachedDictionary<int, EquipSkill>();
			skillTypes = new CachedDictionary<int, EquipSkillType>();
		}

		// Equipment rows are trimmed and split on tabs with empty fields kept, so column positions
		// stay fixed even when a field is blank.
		GameManager.InitFromAssetBundleOrResources(assetBundle, "EquipmentInfo",
			cols =>
			{
				int id = int.Parse(cols.First());
				// An existing entry is updated through Set instead of being replaced, so
				// references already held to that Equipment object see the new values.
				if(equipments.ContainsKey(id))
				{
					// 事前に作成済みの装備情報が存在する場合、値は更新する
					equipments[id].Set(cols.ToArray());
				}
				else
				{
					equipments[id] = new Equipment(cols.ToArray());
				}
			},
			row => row.Trim().Split(new[] {"\t"}, StringSplitOptions.None));
		// Skill and skill-type rows use the loader's default row splitting rather than the tab
		// splitter above.
		GameManager.InitFromAssetBundleOrResources(assetBundle, "VS_Skill",
			cols =>
			{
				int id = int.Parse(cols.First());
				if(skills.ContainsKey(id))
				{
					skills[id].Set(cols.ToArray());
				}
				else
				{
					skills[id] = new EquipSkill(cols.ToArray());
				}
			});
		GameManager.InitFromAssetBundleOrResources(assetBundle, "VS_SkillType",
			cols =>
			{
				int id = int.Parse(cols.First());
				// The same merge rule as above applies: re-setting an existing EquipSkillType
				// keeps the object, and its target is re-derived from the ID.
				if(skillTypes.ContainsKey(id))
				{
					skillTypes[id].Set(cols.ToArray());
				}
				else
				{
					skillTypes[id] = new EquipSkillType(cols.ToArray());
				}
			});
	}

	#endregion

    /// <summary>
    /// 保持している装備一覧の取得
    /// </summary>
    /// <returns>装備一覧</returns>
    public static Equipment[] GetAllEquipments()
    {
	    // Returns null, not an empty array, before initialization. Otherwise it returns a new
	    // snapshot array.
	    return equipments != null ? equipments.Values.ToArray() : null;
    }

    /// <summary>
    /// 装備の存在を確認
    /// </summary>
    /// <returns>true:装備存在 false:装備無し</returns>
    public static bool Exists(PlayerVs.Equip equip)
    {
        // A null equip gives false without touching the table. Otherwise InitEquipmentInfo must
        // have run first.
        return equip != null && equipments.ContainsKey(equip.eid);
    }

	/// <summary>
	/// 装備に関する共通処理
	/// </summary>
	/// <param name="equip">装備情報</param>
	/// <param name="func">呼出し元処理</param>
	/// <typeparam name="TValue">戻り値の型</typeparam>
	private static TValue GetCommon<TValue>(PlayerVs.Equip equip, Func<int, TValue> func) where TValue : class
	{
		// A null equip gives null without calling func. Otherwise func receives the equipment ID.
		return equip != null ? func(equip.eid) : default(TValue);
	}

	/// <summary>
	/// 装備情報の取得
	/// </summary>
	/// <param name="id">装備ID</param>
	/// <returns>装備情報</returns>
	public static Equipment GetInfo(int id)
	{
		// Unknown IDs give null rather than throwing.
		return equipments.ContainsKey(id) ? equipments[id] : null;
	}

	/// <summary>
	/// 装備名称の取得
	/// </summary>
	/// <returns>装備名称</returns>
	/// <param name="id">装備ID</param>
	public static string GetName(int id)
	{
		return equipments.ContainsKey(id) ? GetInfo(id).name : string.Empty;
	}

	/// <summary>
	/// レアリティの取得
	/// </summary>
	/// <returns>レアリティ</returns>
	/// <param name="id">装備ID</param>
	public static int GetRarity(int id)
	{
		return equipments.ContainsKey(id) ? GetInfo(id).rarity : 0;
	}

	/// <summary>
	/// 装備箇所の取得
	/// </summary>
	/// <param name="id">装備ID</param>
	/// <returns>装備箇所</returns>
	public static Equipment.Position GetPosition(int id)
	{
		return equipments.ContainsKey(id) ? GetInfo(id).position : Equipment.Position.None;
	}

	/// <summary>
	/// 装飾品の性別
	/// </summary>
	/// <returns>性別</returns>
	/// <param name="id">装備ID</param>
	public static int GetSex(int id)
	{
		// Unknown IDs give -1. The sibling getters above fall back to an empty string, 0 and
		// Position.None.
		return equipments.ContainsKey(id) ? GetInfo(id).sex : -1;
	}

    /// <summary>
    /// 装備スキルの取得
    /// </summary>
    /// <param name="skillId">スキルid</param>
    /// <returns>スキル</returns>
    public static EquipSkill GetEquipSkill(int skillId)
    {
        // Skill ID 0 is also what the Appearance part looks up below, so a skill row with ID 0
        // decides that part's skill.
        return skills.ContainsKey(skillId) ? skills[skillId] : null;
    }
    
    /// <summary>
    /// 装備スキル種別の取得
    /// </summary>
    /// <param name="typeId">スキル種別id</param>
    /// <returns>スキル種別</returns>
    public static EquipSkillType GetEquipSkillType(int typeId)
    {
        return skillTypes.ContainsKey(typeId) ? skillTypes[typeId] : null;
    }

	/// <summary>
	/// 装備スキルの取得
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <param name="part">取得した装備の部位</param>
	/// <returns>スキル</returns>
	public static EquipSkill GetSkill(PlayerVs.Equip equip, PlayerVs.Equip.Parts part)
	{
		if(equip == null)
		{
			return null;
		}

		// The part chooses which skill is read. Sub uses the equipment's sub skill ID. Appearance
		// ignores the equipment and looks up skill 0. Main or any other value uses the main skill
		// ID.
		switch(part)
		{
			case PlayerVs.Equip.Parts.Sub:
				return GetSkillSub(equip.eid);
			case PlayerVs.Equip.Parts.Appearance:
				return GetEquipSkill(0);
			case PlayerVs.Equip.Parts.Main:
			default:
				return GetSkill(equip.eid);
		}
	}

	/// <summary>
	/// 装備スキル種別の取得
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <param name="part">取得した装備の部位</param>
	/// <returns>スキル</returns>
	public static EquipSkillType GetSkillType(PlayerVs.Equip equip, PlayerVs.Equip.Parts part)
	{
		if(equip == null)
		{
			return null;
		}

		// Mirrors GetSkill's part switch, so the type returned always belongs to the same skill
		// that GetSkill returns for that part.
		switch(part)
		{
			case PlayerVs.Equip.Parts.Sub:
				return GetSkillTypeSub(equip.eid);
			case PlayerVs.Equip.Parts.Appearance:
				return GetEquipSkillType(0);
			case PlayerVs.Equip.Parts.Main:
			default:
				return GetSkillType(equip.eid);
		}
	}

	/// <summary>
	/// 装備スキルの取得
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>スキル</returns>
	public static EquipSkill GetSkill(PlayerVs.Equip equip)
	{
		// Uses the part recorded on the equipment itself.
		return equip != null ? GetSkill(equip, equip.Part) : null;
	}

	/// <summary>
	/// 装備スキル種別の取得
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>スキル</returns>
	public static EquipSkillType GetSkillType(PlayerVs.Equip equip)
	{
		return equip != null ? GetSkillType(equip, equip.Part) : null;
	}

	/// <summary>
	/// 装備スキルの取得
	/// </summary>
	/// <returns>スキル</returns>
	/// <param name="id">装備ID</param>
	private static EquipSkill GetSkill(int id)
	{
		Equipment info = GetInfo(id);
		// Null when the equipment ID is unknown or its skill ID has no skill row.
		return info == null ? null : GetEquipSkill(info.skillId);
	}

	/// <summary>
	/// 装備スキル種別の取得
	/// </summary>
	/// <returns>スキル</returns>
	/// <param name="id">装備ID</param>
	private static EquipSkillType GetSkillType(int id)
	{
		EquipSkill skill = GetSkill(id);
		// A two-step lookup: equipment to skill, then the skill's typeId to a type. A gap at
		// either step gives null.
		return skill == null ? null : GetEquipSkillType(skill.typeId);
	}

	/// <summary>
	/// 装備スキルの取得
	/// </summary>
	/// <returns>スキル</returns>
	/// <param name="id">装備ID</param>
	private static EquipSkill GetSkillSub(int id)
	{
		Equipment info = GetInfo(id);
		return info == null ? null : GetEquipSkill(info.skillIdSub);
	}

	/// <summary>
	/// 装備スキル種別の取得
	/// </summary>
	/// <returns>スキル</returns>
	/// <param name="id">装備ID</param>
	private static EquipSkillType GetSkillTypeSub(int id)
	{
		EquipSkill skill = GetSkillSub(id);
		return skill == null ? null : GetEquipSkillType(skill.typeId);
	}

	/// <summary>
	/// スキル補正対象を取得
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>スキル補正対象</returns>
	public static SkillTarget GetSkillTarget(PlayerVs.Equip equip)
	{
		// Follows the main skill by equipment ID and ignores equip.Part, unlike
		// GetSkillType(equip).
		return equip != null ? GetSkillTarget(equip.eid) : SkillTarget.None;
	}

    /// <summary>
    /// スキル補正対象を取得
    /// </summary>
    /// <param name="id">装備ID</param>
    /// <returns>スキル補正対象</returns>
    private static SkillTarget GetSkillTarget(int id)
    {
        var type = GetSkillType(id);
        return type != null ? type.target : SkillTarget.None;
    }

	/// <summary>
	/// スキル補正対象判定補助
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>True: 特殊N, False: 特殊N以外</returns>
	public static bool IsSkillTargetN(PlayerVs.Equip equip)
	{
		return IsSkillTarget(equip, SkillTarget.N);
	}

	/// <summary>
	/// スキル補正対象判定補助(自分の単語帳系)
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>True: 自分の単語帳系, False: その他</returns>
	public static bool IsSkillTargetMyWordBook(PlayerVs.Equip equip)
	{
		return equip != null && IsSkillTarget(equip, MyWordBookTargets);
	}

	/// <summary>
	/// スキル補正対象判定補助(装備単語帳系)
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>True: 装備単語帳系, False: その他</returns>
	public static bool IsSkillTargetEquipWordBook(PlayerVs.Equip equip)
	{
		return equip != null && IsSkillTarget(equip, EquipWordBookTargets);
	}

	/// <summary>
	/// スキル補正対象判定補助(仲間の単語帳系)
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>True: 仲間の単語帳系, False: その他</returns>
	public static bool IsSkillTargetCompanionWordBook(PlayerVs.Equip equip)
	{
		return equip != null && IsSkillTarget(equip, CompanionWordBookTargets);
	}



	/// <summary>
	/// スキル補正対象判定補助(自分の単語帳系)
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>True: 自分の単語帳系, False: その他</returns>
	public static bool IsSkillTargetPlayerMyWordBook(PlayerVs.Equip equip)
	{
		// GetSkill is dereferenced only after the word-book check has passed. That check needs a
		// non-null type, and a type exists only when the same part's skill exists. The skill value
		// must also be non-negative and the category must be Attack.
		return IsSkillTargetMyWordBook(equip) && GetSkill(equip).value >= 0 && IsSkillCategory(equip, SkillCategory.Attack);
	}

	/// <summary>
	/// スキル補正対象判定補助(装備単語帳系)
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>True: 装備単語帳系, False: その他</returns>
	public static bool IsSkillTargetPlayerEquipWordBook(PlayerVs.Equip equip)
	{
		return IsSkillTargetEquipWordBook(equip) && GetSkill(equip).value >= 0 && IsSkillCategory(equip, SkillCategory.Attack);
	}

	/// <summary>
	/// スキル補正対象判定補助(仲間の単語帳系)
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <returns>True: 仲間の単語帳系, False: その他</returns>
	public static bool IsSkillTargetPlayerCompanionWordBook(PlayerVs.Equip equip)
	{
		return IsSkillTargetCompanionWordBook(equip) && GetSkill(equip).value >= 0 && IsSkillCategory(equip, SkillCategory.Attack);
	}

	/// <summary>
	/// スキル補正対象判定補助
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <param name="targets">判定対象</param>
	/// <returns>True: 判定対象の単語帳, False: 判定対象以外</returns>
	private static bool IsSkillTarget(PlayerVs.Equip equip, IEnumerable<SkillTarget> targets)
	{
		var type = GetSkillType(equip);
		// True when the type's target is any of the listed targets. An empty list gives false.
		return type != null && targets.Any(target => target == type.target);
	}

	/// <summary>
	/// スキル補正対象判定補助
	/// </summary>
	/// <param name="type">対象スキル種別</param>
	/// <param name="target">判定対象</param>
	/// <returns>True: 判定対象, False: 判定対象以外</returns>
	private static bool IsSkillTarget(EquipSkillType type, SkillTarget target)
	{
		return type != null && type.target == target;
	}

	/// <summary>
	/// スキル補正対象判定補助
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <param name="target">判定対象</param>
	/// <returns>True: 判定対象, False: 判定対象以外</returns>
	private static bool IsSkillTarget(PlayerVs.Equip equip, SkillTarget target)
	{
		return equip != null && IsSkillTarget(GetSkillType(equip), target);
	}

	/// <summary>
	/// スキルカテゴリ判定補助
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <param name="category">判定対象</param>
	/// <returns>True: 判定対象のカテゴリ, False: 判定対象のカテゴリ以外</returns>
	private static bool IsSkillCategory(PlayerVs.Equip equip, SkillCategory category)
	{
		var type = GetSkillType(equip);
		// False when the equipment resolves to no skill type.
		return type != null && type.category == category;
	}

	/// <summary>
	/// スキル補正値取得補助
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <param name="target">対象のタイプ</param>
	/// <param name="word">単語</param>
	private static float GetSkillValue(PlayerVs.Equip equip, SkillTarget target, WordInfo word = null)
	{
		// Gives zero for a null equip or a target mismatch. Otherwise it gives the adjusted value,
		// computed without a word unless one is passed.
		return equip != null ? IsSkillTarget(equip, target) ? GetSkillAdjustedValue(equip, word) : 0f : 0f;
	}

	/// <summary>
	/// スキル補正値取得補助
	/// </summary>
	/// <param name="equips">対象一式</param>
	/// <param name="target">対象のタイプ</param>
	public static float GetSkillValue(PlayerVs.Equip[] equips, SkillTarget target)
	{
		// Adds the per-item values. Null entries add 0, but the array itself must not be null. For
		// example, two matching items worth 5 and 3 give 8.
		return equips.Select(e => GetSkillValue(e, target)).Sum();
	}

	/// <summary>
	/// スキル補正値取得補助(共通処理)
	/// </summary>
	/// <param name="equip">対象装備</param>
	/// <param name="targets">対象のタイプ</param>
	/// <param name="category">カテゴリ</param>
	/// <param name="word">単語</param>
	private static float GetSkillValue(PlayerVs.Equip equip, SkillTarget[] targets, SkillCategory category, WordInfo word = null)
	{
		// Requires both target membership and a matching category. For example, a Defense-category
		// ShortWord skill adds nothing to an Attack total.
		return equip != null ? IsSkillTarget(equip, targets) && IsSkillCategory(equip, category) ? GetSkillAdjustedValue(equip, word) : 0f : 0f;
	}

	/// <summary>
	/// 補正倍率取得補助
	/// </summary>
	/// <param name="equips">対象一式</param>
	/// <param name="targets">対象の一覧</param>
	/// <param name="category">カテゴリ</param>
	/// <param name="word">単語</param>
	private static float GetRatioCommon(PlayerVs.Equip[] equips, SkillTarget[] targets, SkillCategory category, WordInfo word = null)
	{
		return equips.Select(e => GetSkillValue(e, targets, category, word)).Sum();
	}

	/// <summary>
	/// 補正値取得補助
	/// </summary>
	/// <param name="equips">対象一式</param>
	/// <param name="targets">対象の一覧</param>
	/// <param name="category">カテゴリ</param>
	/// <param name="word">単語</param>
	private static int GetValueCommon(PlayerVs.Equip[] equips, SkillTarget[] targets, SkillCategory category, WordInfo word = null)
	{
		// The float sum is truncated only after adding. For example, 1.5 + 1.5 gives 3, where
		// truncating each item first would give 2.
		return (int)equips.Select(e => GetSkillValue(e, targets, category, word)).Sum();
	}

	/// <summary>
	/// 総合攻撃補正倍率取得
	/// </summary>
	/// <param name="equips">対象一式</param>
	/// <param name="word">単語</param>
	public static float GetAttackRatio(PlayerVs.Equip[] equips, WordInfo word)
	{
		// Ratio totals use AttDefTargets, the word-feature targets without the Dmg suffix. The
		// word is passed, so each item's value depends on it.
		return GetRatioCommon(equips, AttDefTargets, SkillCategory.Attack, word);
	}

	/// <summary>
	/// 総合守備補正倍率取得
	/// </summary>
	/// <param name="equips">対象一式</param>
	/// <param name="word">単語</param>
	public static float GetDefenseRatio(PlayerVs.Equip[] equips, WordInfo word)
	{
		return GetRatioCommon(equips, AttDefTargets, SkillCategory.Defense, word);
	}

	/// <summary>
	/// 総合攻撃補正倍率取得(連鎖数用) 
	/// </summary>
	/// <param name="equips">対象一式</param>
	public static float GetAttackRatioChain(PlayerVs.Equip[] equips)
	{
		// Chain totals pass no word. Chain targets reach the default branch of
		// GetSkillAdjustedValue and give the full skill value without any word check.
		return GetRatioCommon(equips, ChainTargets, SkillCategory.Attack);
	}

	/// <summary>
	/// 総合守備補正倍率取得(連鎖数用) 
	/// </summary>
	/// <param name="equips">対象一式</param>
	public static float GetDefenseRatioChain(PlayerVs.Equip[] equips)
	{
		return GetRatioCommon(equips, ChainTargets, SkillCategory.Defense);
	}

	/// <summary>
	/// 総合攻撃補正値取得
	/// </summary>
	/// <param name="equips">対象一式</param>
	/// <param name="word">単語</param>
	public static int GetAttackValue(PlayerVs.Equip[] equips, WordInfo word)
	{
		// Value totals use the Dmg targets and are truncated to int.
		return GetValueCommon(equips, AttDefDmgTargets, SkillCategory.Attack, word);
	}

	/// <summary>
	/// 総合守備補正値取得
	/// </summary>
	/// <param name="equips">対象一式</param>
	/// <param name="word">単語</param>
	public static int GetDefenseValue(PlayerVs.Equip[] equips, WordInfo word)
	{
		return GetValueCommon(equips, AttDefDmgTargets, SkillCategory.Defense, word);
	}

	/// <summary>
	/// 総合攻撃補正値取得(連鎖数用)
	/// </summary>
	/// <param name="equips">対象一式</param>
	public static int GetAttackValueChain(PlayerVs.Equip[] equips)
	{
		return GetValueCommon(equips, ChainTargets, SkillCategory.Attack);
	}

	/// <summary>
	/// 総合守備補正値取得(連鎖数用)
	/// </summary>
	/// <param name="equips">対象一式</param>
	public static int GetDefenseValueChain(PlayerVs.Equip[] equips)
	{
		return GetValueCommon(equips, ChainTargets, SkillCategory.Defense);
	}

	/// <summary>
	/// スキル補正値取得
	/// 攻撃/守備系 & 値型 のみの補正値を取得時に使用
	/// </summary>
	/// <param name="equip">装備</param>
	/// <param name="word">単語</param>
	/// <param name="attackDefenseSkill">攻撃/守備系の補正であればtrue,それ以外はfalse</param>
	/// <returns>スキル補正値</returns>
	public static float GetSkillRatio(PlayerVs.Equip equip, WordInfo word, out bool attackDefenseSkill)
	{
		// Set before any early return, so callers get false for null inputs.
		attackDefenseSkill = false;

		if(equip == null || word == null)
		{
			return 0;
		}

		float skillValue = 0;
		float coefficient = 1;

		var type = GetSkillType(equip);

		// type is dereferenced directly, so equip must resolve to a skill type here.
		switch(type.category)
		{
			case SkillCategory.Attack:
			case SkillCategory.Defense:
				attackDefenseSkill = true;

				if(type.category == SkillCategory.Defense)
				{
					// Defense values come back negated. For example, a Defense skill worth 10
					// yields -10.
					coefficient = -1;
				}

				if(type.target == SkillTarget.Chain)
				{
					// A Chain skill counts only when the word scored a chain, and its value does
					// not otherwise depend on the word.
					if(word.score.chainScore > 0)
					{
						skillValue = GetSkillAdjustedValue(equip);
					}
				}
				else if(AttDefTargets.Contains(type.target))
				{
					skillValue = GetSkillAdjustedValue(equip, word);
				}
				else if(AttDefDmgTargets.Contains(type.target))
				{
					skillValue = GetSkillAdjustedValue(equip, word);
				}
				// Other Attack or Defense targets, such as ShortChain, leave the value at 0 while
				// attackDefenseSkill stays true.
				break;

			case SkillCategory.Special:
				// Special skills count only for the N target, and only when the reading ends in ん.
				// Other Special targets and None categories return 0 with the flag left false.
				if(type.target == SkillTarget.N && word.yomi.EndsWith("ん"))
				{
					skillValue = GetSkillAdjustedValue(equip);
				}
				break;
		}

		return skillValue * coefficient;
	}

	/// <summary>
	/// スキル補正値取得
	/// </summary>
	/// <param name="equip">装備</param>
	/// <param name="word">単語</param>
	/// <returns>スキル補正値</returns>
	public static float GetSkillRatio(PlayerVs.Equip equip, WordInfo word)
	{
		if(equip == null || word == null)
		{
			return 0;
		}

		// Looks up the type by equipment ID, so the main skill's category decides the sign
		// regardless of equip.Part. GetSkillAdjustedValue, by contrast, uses the part-specific
		// skill.
		switch(GetSkillType(equip.eid).category)
		{
			case SkillCategory.Attack:
				return GetSkillAdjustedValue(equip, word);
			case SkillCategory.Defense:
				return -(GetSkillAdjustedValue(equip, word));
		}

		// Special and None categories give 0.
		return 0;
	}

	/// <summary>
	/// 補正後の値を取得
	/// </summary>
	/// <returns>補正値</returns>
	/// <param name="equip">装備</param>
	/// <param name="word">単語</param>
	private static float GetSkillAdjustedValue(PlayerVs.Equip equip, WordInfo word = null)
	{
		var skillValue = 0f;
		var skill = GetSkill(equip);
		if(skill == null)
		{
			return skillValue;
		}

		var type = GetSkillType(equip);
		if(type == null)
		{
			return skillValue;
		}

	    // Script counts are fetched only when a word is supplied. The Hiragana, Katakana and Kanji
	    // branches index into them.
	    var typeCounts = word != null ? word.GetWordTypeCounts() : null;

		switch(type.target)
		{
			case SkillTarget.ShortWord:
			case SkillTarget.ShortWordDmg:
				// The word-dependent branches dereference word, so these targets need a non-null
				// word.
				if(word.IsShort())
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.MiddleWord:
			case SkillTarget.MiddleWordDmg:
				if(word.IsMiddle())
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.LongWord:
			case SkillTarget.LongWordDmg:
				if(word.IsLong())
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.Hiragana:
				// Scales the value by the share of characters in one script: value times count
				// over word length. For example, value 10 with 2 such characters in a 4-character
				// word gives 5. Indexes 0, 1 and 2 are read for Hiragana, Katakana and Kanji.
				skillValue = skill.value * typeCounts[0] / word.GetWord().Length;
				break;

			case SkillTarget.Katakana:
				skillValue = skill.value * typeCounts[1] / word.GetWord().Length;
				break;

			case SkillTarget.Kanji:
				skillValue = skill.value * typeCounts[2] / word.GetWord().Length;
				break;

			case SkillTarget.OddWord:
			case SkillTarget.OddWordDmg:
				if(word.IsOdd())
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.EvenWord:
			case SkillTarget.EvenWordDmg:
				if(word.IsEven())
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.WordDmg4:
			case SkillTarget.Word4:
				// The length checks use the reading (yomi), not the displayed word.
				if(word.yomi.Length == 4)
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.WordDmg5:
			case SkillTarget.Word5:
				if(word.yomi.Length == 5)
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.WordDmg6:
			case SkillTarget.Word6:
				if(word.yomi.Length == 6)
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.WordDmg7:
			case SkillTarget.Word7:
				if(word.yomi.Length == 7)
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.WordDmg8:
			case SkillTarget.Word8:
				if(word.yomi.Length == 8)
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.WordDmg9:
			case SkillTarget.Word9:
				if(word.yomi.Length == 9)
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.WordDmg10:
			case SkillTarget.Word10:
				if(word.yomi.Length == 10)
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.MyWordBook:
			case SkillTarget.MyWordBookDmg:
				// For a player's word the own word book is checked. For a non-player's word the
				// companion list counts instead.
				if(word.isPlayer ? word.ContainedInWordBook() : word.ContainedInCompanion())
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.EquipWordBook:
			case SkillTarget.EquipWordBookDmg:
				if(word.ContainedInEquip())
				{
					skillValue = skill.value;
				}
				break;

			case SkillTarget.CompanionWordBook:
			case SkillTarget.CompanionWordBookDmg:
				if(word.ContainedInCompanion())
				{
					skillValue = skill.value;
				}
				break;

			// HistoryBook, Over, Under and the Ex book targets give the full value with no word
			// check.
			case SkillTarget.HistoryBook:
				skillValue = skill.value;
				break;

			case SkillTarget.Over:
				skillValue = skill.value;
				break;
			
			case SkillTarget.Under:
				skillValue = skill.value;
				break;

			case SkillTarget.MyWordBookEx:
			case SkillTarget.EquipWordBookEx:
			case SkillTarget.CompanionWordBookEx:
				skillValue = skill.value;
				break;
				
			// Targets not listed above, including Symbol, the chain targets, Reset, Speed and N,
			// also give the full value with no word check.
			default:
				skillValue = skill.value;
				break;
		}

		return skillValue;
	}

	#region 単語帳

	/// <summary>
	/// 指定した装備の単語帳の取得
	/// </summary>
	/// <returns>単語帳</returns>
	/// <param name="equip">装備情報</param>
	public static WordBook GetWordBook(PlayerVs.Equip equip)
	{
		// The method group picks the int overload, so a null equip gives null.
		return GetCommon(equip, GetWordBook);
	}

	/// <summary>
	/// 指定したIDの単語帳の取得
	/// </summary>
	/// <returns>単語帳</returns>
	/// <param name="id">ID</param>
	public static WordBook GetWordBook(int id)
	{
		WordBook book;
		// TryGetValue leaves book null when the ID has no entry.
		WordBooks.TryGetValue(id, out book);
		return book;
	}

	/// <summary>
	/// 単語帳初期化
	/// </summary>
	public static void InitWordBooks(AssetBundle assetBundle=null)
	{
	    // Only equipment whose position is Dictionary gets a word book. The equipment table must
	    // already be loaded.
	    var targets = equipments.Values.Where(v => v.position == Equipment.Position.Dictionary);
		foreach(var value in targets)
		{
			var book = new WordBook();
			// The resource path is built from the equipment's name, so each dictionary item needs
			// a matching word list under WordBook/.
			var path = "WordBook/" + GetName(value.id);
			// Only the first column of each row is added as a word.
			GameManager.InitFromAssetBundleOrResources(assetBundle, path, cols => book.Add(cols.ElementAt(0)));
			book.SetTrends(value.trends);
			// Any earlier book for the same ID is dropped first, so calling again reloads the book
			// instead of throwing on a duplicate key.
			if(WordBooks.Keys.Contains(value.id))
			{
				WordBooks.Remove(value.id);
			}
			WordBooks.Add(value.id, book);
		}
	}

	#endregion

	/// <summary>
	/// レベルまわり
	/// </summary>
	public class Level
	{
		public int level;
		public EncryptedInt exp;

        /// <summary>
        /// 説明文
        /// </summary>
		public string description;

		/// <summary>
		/// One row of the experience table. Column 0 is the rarity (read by InitLevelTable), column
		/// 1 the description, column 2 the level, and column 3 the experience needed to reach that
		/// level.
		/// </summary>
		public Level(IList<string> cols)
		{
		    description = cols[1];
			level = int.Parse(cols[2]);
			// Experience is held as an EncryptedInt and read back through int casts in the level
			// methods below.
			exp = new EncryptedInt(42378, int.Parse(cols[3]));
		}
	}

	/// <summary>
	/// Levels per rarity, in row order. The level math below treats index i as level i+1, so rows
	/// must be sorted by level with no gaps.
	/// </summary>
	static readonly Dictionary<int, List<Level>> LevelTable = new Dictionary<int, List<Level>>();
	static readonly SkillTarget[] MyWordBookTargets = new[] {SkillTarget.MyWordBook, SkillTarget.MyWordBookDmg};
	static readonly SkillTarget[] EquipWordBookTargets = new[] {SkillTarget.EquipWordBook, SkillTarget.EquipWordBookDmg};
	static readonly SkillTarget[] CompanionWordBookTargets = new[] {SkillTarget.CompanionWordBook, SkillTarget.CompanionWordBookDmg};

	/// <summary>
	/// Targets counted by the word-based ratio totals.
	/// </summary>
	private static readonly SkillTarget[] AttDefTargets = new[] {
		SkillTarget.ShortWord, SkillTarget.MiddleWord, SkillTarget.LongWord,
		SkillTarget.Hiragana, SkillTarget.Katakana, SkillTarget.Kanji, SkillTarget.Symbol,
		SkillTarget.EvenWord, SkillTarget.OddWord, SkillTarget.Word4, SkillTarget.Word5, SkillTarget.Word6, SkillTarget.Word7, SkillTarget.Word8, SkillTarget.Word9, SkillTarget.Word10,
		SkillTarget.MyWordBook, SkillTarget.EquipWordBook, SkillTarget.CompanionWordBook
	};
	/// <summary>
	/// Targets counted by the word-based value totals.
	/// </summary>
	private static readonly SkillTarget[] AttDefDmgTargets = new[] {
		SkillTarget.ShortWordDmg, SkillTarget.MiddleWordDmg, SkillTarget.LongWordDmg, SkillTarget.OddWordDmg, SkillTarget.EvenWordDmg,
		SkillTarget.WordDmg4, SkillTarget.WordDmg5, SkillTarget.WordDmg6, SkillTarget.WordDmg7, SkillTarget.WordDmg8, SkillTarget.WordDmg9, SkillTarget.WordDmg10,
		SkillTarget.MyWordBookDmg, SkillTarget.EquipWordBookDmg, SkillTarget.CompanionWordBookDmg
	};
	/// <summary>
	/// Targets counted by both chain totals.
	/// </summary>
	private static readonly SkillTarget[] ChainTargets = new[] {SkillTarget.Chain, SkillTarget.ChainDmg, SkillTarget.ShortChain, SkillTarget.MiddleChain, SkillTarget.LongChain};

	/// <summary>
    /// レベルマスターを初期化
	/// </summary>
	private static void InitLevelTable()
	{
		// Loads once; a non-empty table means the rows are already in.
		if(LevelTable.Keys.Count > 0)
		{
			return;
		}

        var additionalAction = new Action<IEnumerable<string>>(cols => {
			int rarity = int.Parse(cols.ElementAt(0));
			if(!LevelTable.ContainsKey(rarity))
			{
				LevelTable[rarity] = new List<Level>();
			}

			LevelTable[rarity].Add(new Level(cols.ToArray()));
		});
		// Loaded through InitFromResources only; no asset bundle is involved.
		GameManager.InitFromResources("ExpTable", additionalAction);
	}

	/// <summary>
	/// 最大レベルを取得
	/// </summary>
	/// <returns>最大レベル</returns>
	/// <param name="equip">Equip.</param>
	public static int GetMaxLevel(PlayerVs.Equip equip)
	{
		return GetMaxLevel(equip.GetRarity());
	}

	/// <summary>
	/// レアリティからMAXレベルを取得する
	/// </summary>
	/// <returns>MAXレベル</returns>
	/// <param name="rarity">Rarity.</param>
	public static int GetMaxLevel(int rarity)
	{
		// The max level equals the number of rows for that rarity. An unknown rarity throws
		// KeyNotFoundException.
		return LevelTable[rarity].Count;
	}

	/// <summary>
	/// あるLvに必要な経験値を取得する
	/// </summary>
	/// <returns>必要経験値</returns>
	/// <param name="rarity">Rarity.</param>
	/// <param name="level">Level.</param>
	public static int GetMinimumExpForLevel(int rarity, int level)
	{
		// A level beyond the table gives int.MaxValue.
		if(level > GetMaxLevel(rarity))
		{
			return int.MaxValue;
		}

		// Level 1 is at index 0.
		return (int) LevelTable[rarity][level - 1].exp;
	}

	/// <summary>
	/// レアリティから、Lvを取得する
	/// </summary>
	/// <returns>Level</returns>
	/// <param name="rarity">Rarity</param>
	/// <param name="exp">Experience</param>
	public static int GetLevelCommon(int rarity, int exp)
	{
		// Finds the first row whose required experience exceeds exp, and the level is one below
		// that row. For example, with rows needing 0, 100 and 250 for levels 1 to 3, exp 120 stops
		// at level 3 and gives 2. Exp 300 finds no row and gives the max, 3.
		var level = LevelTable[rarity].FirstOrDefault(l => (int) l.exp > exp);

		if(level == null)
		{
			return GetMaxLevel(rarity);
		}

		return level.level - 1;
	}

	/// <summary>
	/// レアリティから、Lvを取得する
	/// </summary>
	/// <returns>Level</returns>
	/// <param name="equip">Equip.</param>
	public static int GetLevel(PlayerVs.Equip equip)
	{
		// Uses the equipment's rarity and stored experience.
		return GetLevel(equip.GetRarity(), equip.exp);
	}

	/// <summary>
	/// レアリティから、Lvを取得する
	/// </summary>
	/// <returns>Level</returns>
	/// <param name="rarity">Rarity</param>
	/// <param name="exp">Experience</param>
	public static int GetLevel(int rarity, int exp)
	{
		return GetLevelCommon(rarity, exp);
	}

	/// <summary>
	/// 経験値から見込みのレベルを取得する
	/// </summary>
	/// <returns>Level</returns>
	/// <param name="rarity">Rarity.</param>
	/// <param name="exp">Experience</param>
	public static int GetEstimatedLevel(int rarity, int exp)
	{
		return GetLevel(rarity, exp);
	}

	/// <summary>
	/// 次のレベルまでの必要経験値を取得する
	/// </summary>
	/// <returns>必要経験値</returns>
	/// <param name="rarity">Rarity.</param>
	/// <param name="exp">Experience</param>
	public static int GetExpToNextLevel(int rarity, int exp)
	{
		var level = GetLevel(rarity, exp);
		if(level == GetMaxLevel(rarity))
		{
			return 0;
		}

		// The row at index level holds the next level's requirement. For example, level 2 with exp
		// 120 and a next requirement of 250 gives 130.
		return (int) (LevelTable[rarity][level].exp - exp);
	}

	/// <summary>
	/// 次のレベルまでの現時点での経験値の割合を取得する
	/// </summary>
	/// <returns>割合</returns>
	/// <param name="rarity">Rarity.</param>
	/// <param name="exp">Experience</param>
	public static float GetExpPercentageToNextLevel(int rarity, int exp)
	{
		var level = GetLevel(rarity, exp);
		if(level == GetMaxLevel(rarity))
		{
			return 1.0f;
		}

		var currentLevelExp = LevelTable[rarity][level - 1].exp;
		// Progress within the current level. For example, with level 2 at 100, level 3 at 250 and
		// exp 120, the result is 20/150, about 0.133.
		return (float) (exp - currentLevelExp) / (int) (LevelTable[rarity][level].exp - currentLevelExp);
	}

	/// <summary>
	/// アイテムの全IDを取得
	/// </summary>
	/// <returns>IDの一覧</returns>
	public static IEnumerable<int> GetAllIds()
	{
		// Ordered by sortOrder, not by ID.
		return equipments.Values.OrderBy(i => i.sortOrder).Select(i => i.id);
	}

	private static IEnumerable<int> GetAllIdsCommon(Func<Equipment, bool> where)
	{
		// IDs of equipment matching the predicate, in ascending ID order.
		return equipments.Values.Where(where).Select(i => i.id).OrderBy(i => i);
	}
}
