using System.Linq;
using UnityEngine;
using Xunit;
using SharpSuite = SharpUnit.TestSuite;

public class SharpUnitTests
{
	// Job 28: the game's own test cases run through SharpUnit after the start; a failed assertion
	// (or an exception their own catch only logs) fails this test.
	[Fact]
	public void GameTestCasesPass()
	{
		GameRun.Start();
		var suite = new SharpSuite();
		suite.AddAll(new TestDictionary());
		suite.AddAll(new TestEnemy());
		suite.AddAll(new TestGameManager());
		suite.AddAll(new TestPlayer());
		int logs = EngineLoop.Logs.Length;

		var result = suite.Run();

		Assert.True(result.FailCount == 0, string.Join("\n", result.Failures));
		Assert.Equal(2, result.RunCount);
		Assert.Equal(new string[0], EngineLoop.Logs.Skip(logs).ToArray());
		Assert.False(GameManager.PrefsHasKey("test"));
	}
}
