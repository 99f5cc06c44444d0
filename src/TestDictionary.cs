/*
 * SharpUnit test case whose teardown, in debug builds only, resets the current player's battle
 * state when a player exists.
 */
using UnityEngine;
using SharpUnit;

public class TestDictionary : TestCase
{
  public TestDictionary() { }

  public override void SetUp()
  {
    if (Debug.isDebugBuild && !Dictionary.IsInitialized()) {
    }
  }

  public override void TearDown()
  {
    if (Debug.isDebugBuild && GameManager.player != null) {
      GameManager.player.ResetBattle();
    }
  }
}
