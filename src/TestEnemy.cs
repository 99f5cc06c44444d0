/*
 * SharpUnit test case with empty setup and teardown; its one test returns at once outside debug
 * builds and otherwise logs any exception's message.
 */
using UnityEngine;
using SharpUnit;


public class TestEnemy : TestCase
{
  public TestEnemy () { }

	public override void SetUp()
  {
  }

	public override void TearDown()
  {
  }

  [UnitTest]
  public void TestBuildWords()
  {
    if (!Debug.isDebugBuild)
      return;

    try {
      
    } catch (System.Exception e) {
      Debug.Log(e.Message);
    }

  }
}
