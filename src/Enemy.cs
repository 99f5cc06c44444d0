/// <summary>
/// Fills an enemy's status either from explicit numbers or, after ResetBattle, from GameManager's
/// status for an id.
/// </summary>
public class Enemy : Human
{
	public void Create(int hitPoint, int strength, int defense, int coins, int exp)
	{
		status.hitPoint.value = hitPoint;
		status.strength = strength;
		status.defense = defense;
		status.coins.value = coins;
		status.exp = exp;
	}

	public void Create(int id)
	{
		ResetBattle();
		status = GameManager.GetStatus(id);
	}

	public override void SetupAvatar()
	{
	}
}
