/*
 * Builds one skill-type record from a row of string columns. Column 0 is parsed as the type ID,
 * column 1's label is mapped to a SkillCategory, column 2 is kept as the type text and column 3 as
 * the description. The correction target is not read from the row. It is derived from the parsed
 * type ID through a fixed table, so Set must parse the ID before it derives the target. A record
 * can be rebuilt in place by calling Set again with a new row.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スキルの種類（補正対象を含む）情報クラス
/// </summary>
public class EquipSkillType : ICacheable
{
	#region public インスタンス変数

	/// <summary>
	/// 種類ID
	/// </summary>
	public int typeId;

	/// <summary>
	/// カテゴリ
	/// </summary>
	public SkillCategory category;

	/// <summary>
	/// 種類
	/// </summary>
	public string type;

	/// <summary>
	/// 補正対象
	/// </summary>
	public SkillTarget target;

    /// <summary>
    /// 説明文
    /// </summary>
    public string description;

    #endregion

    #region コンストラクタ

    /// <summary>
    /// デフォルトコンストラクタ
    /// </summary>
    public EquipSkillType()
	{
	}

	/// <summary>
	/// パラメータ付きコンストラクタ
	/// </summary>
	public EquipSkillType(IList<string> cols)
	{
		// Delegates to Set, so the row needs at least four columns. Fewer columns throw from the
		// list indexer, and a non-numeric first column throws from int.Parse.
		Set(cols);
	}

	#endregion

	#region プライベート関数

	/// <summary>
	/// カテゴリの取得
	/// </summary>
	/// <param name="category">カテゴリ文字列</param>
	private static SkillCategory GetCategory(string category)
	{
		// Only exact matches of the three category labels are recognised. Any other text,
		// including a label with surrounding whitespace, falls to SkillCategory.None.
		switch(category)
		{
			case "攻撃系": return SkillCategory.Attack;
			case "防御系": return SkillCategory.Defense;
			case "特殊系": return SkillCategory.Special;
			default: return SkillCategory.None;
		}
	}

	/// <summary>
	/// 対象種別の取得
	/// </summary>
	/// <param name="type">種類ID</param>
	private static SkillTarget GetTarget(int type)
	{
		// Several IDs share one target; for example, 1 and 8 both give ShortWord. Rows can
		// therefore differ in category while aiming at the same word feature. IDs not listed, such
		// as 0, yield SkillTarget.None.
		switch(type)
		{
			case 1: case 8: return SkillTarget.ShortWord;
			case 2: case 9: return SkillTarget.MiddleWord;
			case 3: case 10: return SkillTarget.LongWord;
			case 4: case 11: return SkillTarget.Hiragana;
			case 5: case 12: return SkillTarget.Katakana;
			case 6: case 13: return SkillTarget.Kanji;
			case 7: case 14: return SkillTarget.Symbol;
			case 26: case 29: return SkillTarget.ShortWordDmg;
			case 27: case 30: return SkillTarget.MiddleWordDmg;
			case 28: case 31: return SkillTarget.LongWordDmg;
			case 32: return SkillTarget.FlashReset;
			case 33: return SkillTarget.FlashFix;
			case 69: return SkillTarget.MyWordBookEx;
			case 70: return SkillTarget.EquipWordBookEx;
			case 71: return SkillTarget.CompanionWordBookEx;
			case 88: return SkillTarget.CopyCompanion;
			case 34: case 36: return SkillTarget.EvenWord;
			case 35: case 37: return SkillTarget.OddWord;
			case 38: case 40: return SkillTarget.EvenWordDmg;
			case 39: case 41: return SkillTarget.OddWordDmg;
			case 76: case 77: return SkillTarget.WordDmg4;
			case 78: case 79: return SkillTarget.WordDmg5;
			case 80: case 81: return SkillTarget.WordDmg6;
			case 45: case 46: return SkillTarget.WordDmg7;
			case 47: case 48: return SkillTarget.WordDmg8;
			case 42: case 43: return SkillTarget.WordDmg9;
			case 49: case 50: return SkillTarget.WordDmg10;
			case 51: case 52: return SkillTarget.Word7;
			case 53: case 54: return SkillTarget.Word8;
			case 55: case 56: return SkillTarget.Word9;
			case 57: case 58: return SkillTarget.Word10;
			case 59: case 60: return SkillTarget.MyWordBook;
			case 61: case 62: return SkillTarget.MyWordBookDmg;
			case 63: case 64: return SkillTarget.EquipWordBook;
			case 65: case 66: return SkillTarget.EquipWordBookDmg;
			case 72: case 73: return SkillTarget.CompanionWordBook;
			case 74: case 75: return SkillTarget.CompanionWordBookDmg;
			case 44: return SkillTarget.HistoryBook;
			case 15: case 16: return SkillTarget.Chain;
			case 1001: return SkillTarget.ShortChain;
			case 1002: return SkillTarget.MiddleChain;
			case 1003: return SkillTarget.LongChain;
			case 17: return SkillTarget.Reset;
			case 18: return SkillTarget.Speed;
			case 19: return SkillTarget.Button;
			case 20: return SkillTarget.ExMax;
			case 21: return SkillTarget.ExDelta;
			case 22: return SkillTarget.Time;
			case 23: return SkillTarget.Reflect;
			case 24: return SkillTarget.N;
			case 25: return SkillTarget.Freeze;
			case 67: return SkillTarget.Over;
			case 68: return SkillTarget.Under;
			default: return SkillTarget.None;
		}
	}

	#endregion

	#region パブリック関数

	/// <summary>
	/// 設定
	/// </summary>
	public void Set(IList<string> cols)
	{
		// The ID is parsed first because GetTarget below keys off it rather than off any other
		// column.
		typeId = int.Parse(cols[0]);
		category = GetCategory(cols[1]);
		type = cols[2];
		// The target comes from the ID alone, so a row whose ID is missing from the table gets
		// None whatever its other columns say.
		target = GetTarget(typeId);
        description = cols[3];
	}

	#endregion
}
