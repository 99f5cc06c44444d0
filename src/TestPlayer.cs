/*
 * SharpUnit test case that, in debug builds, takes GameManager's player in SetUp and restores
 * battle state and full hit points in TearDown.
 */
using UnityEngine;
using SharpUnit;

public class TestPlayer : TestCase
{
  private Player player;

  public TestPlayer () { }

	public override void SetUp()
  {
    if (!Debug.isDebugBuild)
      return;

    player = GameManager.player;
  }

	public override void TearDown()
  {
    if (!Debug.isDebugBuild)
      return;

    try {
      GameManager.player.ResetBattle();

      GameManager.player.status.hitPoint = GameManager.player.status.maxHitPoint;
      // The enemy may have no status, and then only the player is restored.
      if (GameManager.enemy.status != null) {
        GameManager.enemy.status.hitPoint = GameManager.enemy.status.maxHitPoint;
      }
    } catch (System.Exception e) {
      // Failures during cleanup are only logged and do not stop the run.
      Debug.Log(e.Message);
    }
  }
}
