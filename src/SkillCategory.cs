/// <summary>
/// Skill category, from the category column of VS_SkillType.
/// </summary>
public enum SkillCategory
{
	None,
	Attack,
	Defense,
	Special,
}
