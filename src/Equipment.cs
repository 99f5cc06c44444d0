/*
 * Holds one equipment row parsed from a list of string columns, with helpers that classify it by
 * type, slot bits, rarity and drop flag and resolve its skills. Position lists main slots plus sub
 * and appearance variants. GetMainPosition folds the variants back to their main slot, and
 * GetTypeFromPosition maps main slots to a Type. Skills are looked up in EquipmentManager on first
 * use and cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class Equipment : ICacheable
{
	public enum Type
	{
		Costume,
		Dictionary,
		Customize
	}

	public enum Position
	{
		None,
		Head,
		Body,
		Accessory,
		Dictionary,
		BG,
		Greeting,
		CutIn,
		Victory,
		Dummy1,
		Title,
		HeadSub,
		BodySub,
		AccessorySub,
		DictionarySub,
		HeadAppearance,
		BodyAppearance,
		AccessoryAppearance,
		DictionaryAppearance
	}

	/// <summary>
	/// Shape of the JSON trend column; ToArray fixes the order of the six counts stored in trends.
	/// </summary>
	private class WordTrend
	{
		public int hiraNum;

		public int kanaNum;

		public int kanNum;

		public int shortWordNum;

		public int middleWordNum;

		public int longWordNum;

		public int[] ToArray()
		{
			return new int[6] { hiraNum, kanaNum, kanNum, shortWordNum, middleWordNum, longWordNum };
		}
	}

	public int id;

	public Type type;

	public string name;

	public string description;

	public Position position;

	public int subHitPoint;

	public int subStrength;

	public int maxHitPoint;

	public int maxStrength;

	public int exp;

	public int synthExp;

	public int price;

	public int rarity;

	public string sprite;

	public int sex;

	public int skillId;

	public int sortOrder;

	public int slotType;

	public string dataName;

	public int[] trends;

	public string voice;

	public int recyclePoint;

	public int skillIdSub;

	public int dropCheck;

	public GameObject go;

	private EquipSkill skill;

	private EquipSkill skillSub;

	public Equipment()
	{
	}

	public Equipment(IList<string> cols)
	{
		Set(cols);
	}

	public static Type GetTypeFromPosition(Position position)
	{
		// Only Head, Body, Accessory and Dictionary are listed; None and every sub, appearance or
		// other position give Customize.
		switch (position)
		{
		case Position.Dictionary:
			return Type.Dictionary;
		case Position.Head:
		case Position.Body:
		case Position.Accessory:
			return Type.Costume;
		default:
			return Type.Customize;
		}
	}

	public EquipSkill GetSkill()
	{
		// A null lookup result is not cached, so it is looked up again on the next call.
		return skill ?? (skill = EquipmentManager.GetEquipSkill(skillId));
	}

	public EquipSkill GetSkillSub()
	{
		return skillSub ?? (skillSub = EquipmentManager.GetEquipSkill(skillIdSub));
	}

	public void Set(IList<string> cols)
	{
		id = int.Parse(cols[0]);
		// The column is 1-based: "1" gives Costume and "2" gives Dictionary.
		type = (Type)(int.Parse(cols[1]) - 1);
		name = cols[2];
		description = cols[3];
		position = (Position)int.Parse(cols[4]);
		subHitPoint = int.Parse(cols[5]);
		subStrength = int.Parse(cols[6]);
		maxHitPoint = int.Parse(cols[7]);
		maxStrength = int.Parse(cols[8]);
		synthExp = int.Parse(cols[9]);
		price = int.Parse(cols[10]);
		rarity = int.Parse(cols[11]);
		sprite = cols[12];
		sex = int.Parse(cols[13]);
		skillId = int.Parse(cols[14]);
		sortOrder = int.Parse(cols[15]);
		slotType = int.Parse(cols[16]);
		dataName = cols[17];
		// trends is parsed only when there are at least 19 columns and column 18 starts with "{";
		// otherwise it is null.
		trends = ((cols.Count >= 19 && cols[18].StartsWith("{")) ? NetworkManager.FromJson<WordTrend>(cols[18]).ToArray() : null);
		voice = cols[19];
		recyclePoint = int.Parse(cols[20]);
		skillIdSub = int.Parse(cols[21]);
		// Columns 22 and 23 are not read.
		dropCheck = int.Parse(cols[24]);
		go = null;
	}

	public bool IsForNormalSlot()
	{
		// slotType is a bit set: 1 is normal, 2 is premium, and 3 is both.
		return (slotType & 1) != 0;
	}

	public bool IsForPremiumSlot()
	{
		return (slotType & 2) != 0;
	}

	public bool IsDefaultItem()
	{
		return rarity == 0;
	}

	public static bool IsNullOrDefaultItem(Equipment equipment)
	{
		return equipment == null || equipment.IsDefaultItem();
	}

	public bool IsNoEquipPanel()
	{
		// Customize items never count as no-equip panels; other types count only at rarity 0.
		if (type != Type.Customize)
		{
			return IsDefaultItem();
		}
		return false;
	}

	public static bool IsNullOrNoEquipPanel(Equipment equipment)
	{
		return equipment == null || equipment.IsNoEquipPanel();
	}

	public bool IsCpuItem()
	{
		return dropCheck == -1;
	}

	public static bool IsNullOrCpuItem(Equipment equipment)
	{
		return equipment == null || equipment.IsCpuItem();
	}

	public bool CanEquip(int avatarSex)
	{
		// Sex values below 2 must match the avatar's; values of 2 or more fit any avatar.
		if (sex < 2)
		{
			return sex == avatarSex;
		}
		return true;
	}

	public void SetGameObject(GameObject go)
	{
		this.go = go;
	}

	public GameObject GetGameObject()
	{
		return go;
	}

	public static Position GetMainPosition(Position position)
	{
		// None and the main positions come back unchanged.
		return position switch
		{
			Position.HeadSub => Position.Head, 
			Position.BodySub => Position.Body, 
			Position.AccessorySub => Position.Accessory, 
			Position.DictionarySub => Position.Dictionary, 
			Position.HeadAppearance => Position.Head, 
			Position.BodyAppearance => Position.Body, 
			Position.AccessoryAppearance => Position.Accessory, 
			Position.DictionaryAppearance => Position.Dictionary, 
			_ => position, 
		};
	}
}
