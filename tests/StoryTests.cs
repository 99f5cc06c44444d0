using UnityEngine;
using Xunit;
using static GameRun;

public class StoryTests
{
	// Taps on an object whose OnClick handler reads no button.
	static void Click(GameObject target, int times = 1)
	{
		for (int i = 0; i < times; i++) {
			UIButton.current = null;
			target.SendMessage("OnClick");
			EngineLoop.RunFrames(15);
		}
	}

	// Job 7: a tutorial not seen yet starts, steps through its messages on taps, can be replayed,
	// and once left it is flagged as seen and goes back to the screen it explains.
	[Fact]
	public void TutorialStepsAndSeenFlag()
	{
		GameRun.Start();
		var common = CreateUi();
		SceneManager.Transit("missionMenu");
		Arrive("missionMenu");
		Tutorial.DeleteTutorialPref();

		Assert.True(Tutorial.StartTutorial(Tutorial.TutorialType.vsMission));
		var tutorial = Arrive("tutorial");
		Add<UITexture>("tutorial", "Bg/BackImage", "Bg/MainImage", "BgMask/Base");
		Add<UISprite>("tutorial/Fukidashi/Root", "Fukidashi", "Icon", "IconVs", "SelectFrame/SfMissionBoss", "SelectFrame/SfMissionBoss/Mask");
		var text = Add<UILabel>("tutorial/Fukidashi/Root", "Text");
		tutorial.AddComponent<Tutorial>();
		EngineLoop.RunFrames(15);
		Assert.StartsWith("　しりとりの腕を磨く", text.text);

		Click(tutorial, 4);
		Assert.StartsWith("　ボスミッションをクリアできれば", text.text);
		Click(tutorial);
		Assert.True(MessageDialog.isActive);
		Tap(common, "ButtonLeft");        // replay
		Assert.StartsWith("　しりとりの腕を磨く", text.text);
		Assert.True(Tutorial.WillStartTutorial(Tutorial.TutorialType.vsMission));

		Click(tutorial, 5);
		Tap(common, "ButtonRight");       // leave
		Arrive("missionMenu");
		Assert.False(Tutorial.WillStartTutorial(Tutorial.TutorialType.vsMission));
		Assert.False(Tutorial.StartTutorial(Tutorial.TutorialType.vsMission));
		Tutorial.DeleteTutorialPref();
		Assert.True(Tutorial.WillStartTutorial(Tutorial.TutorialType.vsMission));
	}

	// Job 6 rule: an empty level or music cell reads as 0 and the rest of the table still loads.
	[Fact]
	public void ScenarioTableWithEmptyCellsLoads()
	{
		GameRun.WithTable("VS_Scenario.txt", table => table.Replace("\t0\tNone\t", "\t\tNone\t"), () => {
			GameRun.Start();
			VsScenario.ReloadScenarioData();
			Assert.True(VsScenario.IsValidScenarioId(10101));
		});
		VsScenario.ReloadScenarioData();
	}

	// Job 6: the help list opens the prologue (the opening, skipped by taps) and a story scenario,
	// which plays its rows from VS_Scenario and is recorded as cleared in prefs; both come back to help.
	[Fact]
	public void HelpPlaysOpeningAndScenarioRecordedInPrefs()
	{
		NewAccount("くま");
		Node("dialogs").AddComponent<VsRenderManager>();   // renders the speaker's icon VsScenario asks for
		bool loaded = false;
		ResourceManager.InitAssetBundle(() => loaded = true);   // the tables of the Root bundle, as after login
		Assert.True(EngineLoop.RunUntil(() => loaded, 20f));
		VsScenario.Init();
		SceneManager.Transit("help");
		var help = Arrive("help");
		Node("help/HelpListPanel");
		help.SetActive(false);
		Add<UILabel>("prefabs", "HelpListItem/Label");
		help.AddComponent<Help>().HelpListItemPrefab = Node("prefabs/HelpListItem");
		help.SetActive(true);
		EngineLoop.RunFrames(2);
		var items = Node("help/HelpListPanel").transform;
		Assert.Equal("プロローグ", items.GetChild(0).GetComponentInChildren<UILabel>().text);
		Assert.False(items.GetChild(11).gameObject.activeSelf);   // league stories wait for a class up

		Click(items.GetChild(0).gameObject);
		var opening = Arrive("opening");
		for (int i = 0; i < 15; i++) {
			Add<UILabel>("opening", "NA" + i);
		}
		Add<UISprite>("opening", "OpeningMask");
		opening.AddComponent<Opening>();
		Click(opening, 11);
		Arrive("help");
		Assert.Null(help.transform.parent);

		Click(items.GetChild(2).gameObject);
		var scenario = Arrive("vsScenario");
		var panel = "vsScenario/Camera/Anchor/Panel";
		for (int i = 0; i < 4; i++) {
			Add<UISprite>(panel + "/Fukidashi" + i + "/ScenarioFukidashi" + i, "Fukidashi", "Icon");
			Add<UILabel>(panel + "/Fukidashi" + i + "/ScenarioFukidashi" + i, "Text");
		}
		Add<UITexture>(panel, "Fukidashi0/ScenarioFukidashi0/Icon/RenderIcon", "Enemy/EnemyImage");
		Add<UISprite>(panel, "NA/NaBase");
		Add<UILabel>(panel, "NA/NaLabel");
		Add<Camera>("vsScenario", "CameraChara");
		scenario.AddComponent<VsScenario>();
		EngineLoop.RunFrames(5);
		var bubble = Node(panel + "/Fukidashi0/ScenarioFukidashi0/Text").GetComponent<UILabel>();
		Assert.Equal("初勝利おめでとう。次は仲間を作りましょう。", bubble.text);
		Click(scenario);
		Assert.Equal("はい！", bubble.text);
		Assert.False(VsScenario.AlreadyShowed(10103));
		Click(scenario);
		Arrive("help");
		Assert.True(VsScenario.AlreadyShowed(10103));

		// The cleared history is read back from the prefs file after a restart.
		EngineLoop.Reset();
		VsScenario.Init();
		Assert.True(VsScenario.AlreadyShowed(10103));
		Assert.False(VsScenario.AlreadyShowed(10104));
	}
}
