using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One skill level row. value is parsed with the invariant culture's float format.
/// </summary>
public class EquipSkill : ICacheable
{
	public int id;

	public int typeId;

	public int level;

	public float value;

	public EquipSkill()
	{
	}

	public EquipSkill(IList<string> cols)
	{
		Set(cols);
	}

	public void Set(IList<string> cols)
	{
		id = int.Parse(cols[0]);
		typeId = int.Parse(cols[1]);
		level = int.Parse(cols[2]);
		value = float.Parse(cols[3], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Hides object.GetType, so calls through an object reference get the CLR type instead.
	/// </summary>
	public EquipSkillType GetType()
	{
		return EquipmentManager.GetEquipSkillType(typeId);
	}
}
