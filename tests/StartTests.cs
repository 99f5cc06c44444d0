using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	// Job 1: the start loads the master data, reads the transitions table and asks for "boot".
	[Fact]
	public void StartLoadsMasterDataAndAsksForBoot()
	{
		GameRun.Start();

		Assert.Equal("boot", GameManager.firstScene);
		Assert.NotNull(GameManager.GetStatus(1));
		Assert.Equal("学生帽", EquipmentManager.GetInfo(1).name);
		Assert.NotNull(GameManager.playerVs);
		Assert.Contains(EngineLoop.Logs, line => line.Contains("\"boot\"") && line.Contains("not shipped"));
	}
}
