using System.Reflection;
using UnityEngine;
using Xunit;

public class StoryTests
{
	// The object at a path under the roots, made with its parents where missing.
	static GameObject Node(string path)
	{
		Transform t = null;
		foreach (var name in path.Split('/')) {
			var next = t == null ? GameObject.Find("/" + name)?.transform : t.Find(name);
			if (next == null) {
				next = new GameObject(name).transform;
				next.parent = t;
			}
			t = next;
		}
		return t.gameObject;
	}

	static T Add<T>(string root, params string[] paths) where T : Component
	{
		T last = null;
		foreach (var path in paths) {
			last = Node(root + "/" + path).AddComponent<T>();
		}
		return last;
	}

	// The common objects the screens use: input canceler, message dialogs, header, transit effects.
	static GameObject CreateCommon()
	{
		// A program start has no transit nor avatar load under way (an earlier test may have left one).
		typeof(SceneManager).GetField("transitPhase", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, SceneManager.TransitPhase.None);
		typeof(ModelManager.PlayerModel).GetField("LoadingCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
		Node("InputCanceler");
		Add<UILabel>("dialogs/MsgDialog2ButtonPanel/Root", "DialogTitle", "DialogText", "ButtonLeft/ButtonLabelLeft", "ButtonRight/ButtonLabelRight");
		Add<UITexture>("dialogs", "MsgDialogLongBasePanel/Root/DialogTextBase/Image", "MsgDialogWithImageBasePanel/Root/Image");
		Add<UILabel>("CommonHeaderPanel", "CommonBack", "CommonHeader", "CommonFooter", "CommonPlayerStatus");
		Add<UILabel>("CommonHeaderPanel/CommonPlayerStatus", "PlayerNameText", "CoinValue", "GemValue", "RecyclePointValue", "EquipNum", "ClassGradeIcon/Icon", "InfoText/Label");
		Add<UISprite>("CommonHeaderPanel/CommonHeader/Base", "HeaderTitle/TitleSprite", "HeaderImage");
		Add<UILabel>("CommonHeaderPanel/CommonHeader/Base", "HeaderTitle/TitleLabel");
		Add<UILabel>("ProgressBar", "Text", "Base/Bar", "Base/Value", "Base/Count");
		Add<UITexture>("CommonBgPanel", "Image/Main", "Image/Left", "bgBurn");
		Node("LoadingIconPanel/LoadingIcon/Mask");
		for (int i = 0; i < 2; i++) {
			Add<TweenAlpha>("effects", "ScFadeAlpha/" + i, "ScSlideLeft/" + i).duration = 0.3f;
		}
		var common = Node("dialogs");
		common.AddComponent<InputCanceler>();
		common.AddComponent<MessageDialog>();
		common.AddComponent<LoadingIcon>();
		common.AddComponent<ProgressBar>();
		common.AddComponent<BgManager>();
		common.AddComponent<VsRenderManager>().enabled = false;   // takes photo requests, renders none (no models here)
		Node("CommonHeaderPanel").AddComponent<MenuHeader>();
		Node("CommonHeaderPanel").AddComponent<DrawPlayerStatus>();
		Node("effects").AddComponent<SceneChangeEffect>();
		return common;
	}

	// Waits for a transit to ask for the scene, makes its root and waits for the transit to end.
	static GameObject Arrive(string scene)
	{
		Assert.True(EngineLoop.RunUntil(() => SceneManager.GetCurrentSceneName() == scene, 10f), "no transit to " + scene);
		var root = Node(scene);
		Assert.True(EngineLoop.RunUntil(() => !SceneManager.IsTransitting(), 10f));
		return root;
	}

	static void Tap(GameObject target, int times = 1, string button = null)
	{
		for (int i = 0; i < times; i++) {
			UIButton.current = button == null ? null : Node("buttons/" + button).GetComponent<UIButton>() ?? Node("buttons/" + button).AddComponent<UIButton>();
			target.SendMessage(button == null ? "OnClick" : "MsgDialogButtonClick");
			EngineLoop.RunFrames(15);
		}
	}

	// Job 7: a tutorial not seen yet starts, steps through its messages on taps, can be replayed,
	// and once left it is flagged as seen and goes back to the screen it explains.
	[Fact]
	public void TutorialStepsAndSeenFlag()
	{
		GameRun.Start();
		var common = CreateCommon();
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

		Tap(tutorial, 4);
		Assert.StartsWith("　ボスミッションをクリアできれば", text.text);
		Tap(tutorial);
		Assert.True(MessageDialog.isActive);
		Tap(common, 1, "ButtonLeft");        // replay
		Assert.StartsWith("　しりとりの腕を磨く", text.text);
		Assert.True(Tutorial.WillStartTutorial(Tutorial.TutorialType.vsMission));

		Tap(tutorial, 5);
		Tap(common, 1, "ButtonRight");       // leave
		Arrive("missionMenu");
		Assert.False(Tutorial.WillStartTutorial(Tutorial.TutorialType.vsMission));
		Assert.False(Tutorial.StartTutorial(Tutorial.TutorialType.vsMission));
		Tutorial.DeleteTutorialPref();
		Assert.True(Tutorial.WillStartTutorial(Tutorial.TutorialType.vsMission));
	}

	// Job 6: the help list opens the prologue (the opening, skipped by taps) and a story scenario,
	// which plays its rows from VS_Scenario and is recorded as cleared in prefs; both come back to help.
	[Fact]
	public void HelpPlaysOpeningAndScenarioRecordedInPrefs()
	{
		GameRun.Start();
		CreateCommon();
		GameManager.player.name = GameManager.playerVs.name = "くま";
		GameRun.Call(done => NetworkManager.Create(done));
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

		Tap(items.GetChild(0).gameObject);
		var opening = Arrive("opening");
		for (int i = 0; i < 15; i++) {
			Add<UILabel>("opening", "NA" + i);
		}
		Add<UISprite>("opening", "OpeningMask");
		opening.AddComponent<Opening>();
		Tap(opening, 11);
		Arrive("help");
		Assert.Null(help.transform.parent);

		Tap(items.GetChild(2).gameObject);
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
		Tap(scenario);
		Assert.Equal("はい！", bubble.text);
		Assert.False(VsScenario.AlreadyShowed(10103));
		Tap(scenario);
		Arrive("help");
		Assert.True(VsScenario.AlreadyShowed(10103));

		// The cleared history is read back from the prefs file after a restart.
		EngineLoop.Reset();
		VsScenario.Init();
		Assert.True(VsScenario.AlreadyShowed(10103));
		Assert.False(VsScenario.AlreadyShowed(10104));
	}
}
