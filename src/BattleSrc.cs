/// <summary>
/// Pairs two BattleInfoVs records, one for player and one for enemy.
/// </summary>
public class BattleSrc {
	public BattleInfoVs player{get; set;}
	public BattleInfoVs enemy{get; set;}
}
