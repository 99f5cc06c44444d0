/*
 * Builds the help screen's list of replayable story scenes and tutorials. Awake copies the fixed
 * story entries and then the league entries into storyList, and instantiates one button per entry.
 * Each OnEnable sets up the header, back button, background and music, then shows only the buttons
 * the player has unlocked. Each entry pairs a label with an action that the button runs on click.
 * Tutorials set a type and transit to the tutorial scene. The prologue goes to the opening. The
 * other stories pass a transit to VGoToHelp as the last argument of VsScenario.StartScenario.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Help : MonoBehaviour {
	public UnityEngine.GameObject HelpListItemPrefab;
	private GameObject[] gos;

	/// <summary>
	/// Holds the fixed entries followed by the league entries in ascending class order. Button
	/// gos[i] is built from storyList[i], and UpdateButtons relies on that order.
	/// </summary>
	private static List<KeyValuePair<string, Action<string>>> storyList = new List<KeyValuePair<string, Action<string>>>();

	// 静的ストーリー
	private static readonly List<KeyValuePair<string, Action<string>>> staticScenarios =
		new List<KeyValuePair<string, Action<string>>>{
		new KeyValuePair<string, Action<string>>("プロローグ", (n) => { Opening.isHelp = true; DoTransit("VGoToOpening"); }),
		new KeyValuePair<string, Action<string>>("下駄箱の招待状", (n) => VsScenario.StartScenario(10101, false, false, null, ()=>VsScenario.StartScenario(10102, false, false, ()=>VsScenario.SetupScenario(), ()=>DoTransit("VGoToHelp")))),
		new KeyValuePair<string, Action<string>>("クチサキファイトクラブ、参戦！", (n) => StartScenario(10103)),
		new KeyValuePair<string, Action<string>>("ともに闘うダチになる", (n) => StartScenario(10104)),
		new KeyValuePair<string, Action<string>>("綾センセー、KFCのしおり熟読する", (n) => StartScenario(10105)),
		new KeyValuePair<string, Action<string>>("チュートリアル：しりとり入力", (n) => GoToTutorial(Tutorial.TutorialType.vsTextInputHelp, "VGoToTutorial")),
		new KeyValuePair<string, Action<string>>("チュートリアル：対戦メニュー", (n) => GoToTutorial(Tutorial.TutorialType.vsMenuHelp, "VGoToTutorial")),
		new KeyValuePair<string, Action<string>>("チュートリアル：全国対戦", (n) => GoToTutorial(Tutorial.TutorialType.vsWorldBattleHelp, "VGoToTutorial")),
		new KeyValuePair<string, Action<string>>("チュートリアル：単語帳", (n) => GoToTutorial(Tutorial.TutorialType.vsWordHistoryHelp, "VGoToTutorial")),
		new KeyValuePair<string, Action<string>>("チュートリアル：購買部", (n) => GoToTutorial(Tutorial.TutorialType.vsItemStoreHelp, "VGoToTutorial")),
		new KeyValuePair<string, Action<string>>("チュートリアル：ミッション", (n) => GoToTutorial(Tutorial.TutorialType.vsMissionHelp, "VGoToTutorial"))
	};

	// リーグストーリー
	private static readonly List<KeyValuePair<string, Action<string>>> leagueScenarios =
		new List<KeyValuePair<string, Action<string>>>{
		new KeyValuePair<string, Action<string>>("風頼（フライ）昇格！", (n) => StartScenario(10201)),
		new KeyValuePair<string, Action<string>>("蛮太夢（バンタム）昇格！", (n) => StartScenario(10301)),
		new KeyValuePair<string, Action<string>>("不壊坐（フェザー）昇格！", (n) => StartScenario(10401)),
		new KeyValuePair<string, Action<string>>("雷斗（ライト）昇格！", (n) => StartScenario(10501)),
		new KeyValuePair<string, Action<string>>("餓流多（ウェルター）昇格！", (n) => StartScenario(10601)),
		new KeyValuePair<string, Action<string>>("魅怒留（ミドル）昇格！", (n) => StartScenario(10701)),
		new KeyValuePair<string, Action<string>>("狂沙（クルーザー）昇格！", (n) => StartScenario(10801)),
		new KeyValuePair<string, Action<string>>("蛇威（ヘビー）昇格！", (n) => StartScenario(10901))
	};

	// チュートリアルへの遷移
	private static void GoToTutorial(Tutorial.TutorialType type, string target) {
		// Sets the static tutorial type first, so the tutorial scene can read it after the
		// transit.
		Tutorial.tutorialType = type;
		DoTransit(target);
	}

	// ストーリー開始
	private static void StartScenario(int id) {
		// Passes null as the fourth delegate and a return-to-help transit as the fifth.
		Action act = () => { DoTransit("VGoToHelp"); };
		VsScenario.StartScenario(id, false, false, null, act);
	}

	private static void DoTransit(string target) {
		// Every scene change on this screen pairs Transit with SetActiveInTransit, in this order.
		SceneManager.Transit(target);
		InputCanceler.SetActiveInTransit();
	}

	// ボタン作成
	private void BuildButtons() {
		// Needs a HelpListPanel object in the scene. Each button is parented to it and given a
		// label, a SettingsButton and that entry's action.
		var pan = GameObject.Find("HelpListPanel");
		gos = new GameObject[storyList.Count];
		for(int i = 0; i < storyList.Count; i++) {
			var go = Instantiate(HelpListItemPrefab, pan.transform.localPosition, pan.transform.localRotation) as GameObject;
			go.transform.parent = pan.transform;
			// Stacks buttons downward 110 units apart from y = 160. For example, i = 3 gives y =
			// -170.
			go.transform.localPosition = new Vector3(0, 160 + -110 * i, 0);
			go.transform.localScale = Vector3.one;
			go.GetComponentInChildren<UILabel>().text = storyList[i].Key;
			go.AddComponent<SettingsButton>();
			// onClick receives the entry's action unchanged. The actions shown here ignore their
			// string argument.
			go.GetComponent<SettingsButton>().onClick = storyList[i].Value;
			gos[i] = go;
		}
	}

	// ボタン更新
	private void UpdateButtons() {
		// All fixed entries are always shown. A class value from 2 to 9 unlocks that value minus
		// one league entries. For example, class 5 shows 11 + 4 = 15 buttons and hides the last 4.
		// Class 1 and any other value unlock none.
		int activeNum = staticScenarios.Count;
		switch(VersusManager.GetArrivedHigherClass()) {
			case 9: activeNum += 8; break;
			case 8: activeNum += 7; break;
			case 7: activeNum += 6; break;
			case 6: activeNum += 5; break;
			case 5: activeNum += 4; break;
			case 4: activeNum += 3; break;
			case 3: activeNum += 2; break;
			case 2: activeNum += 1; break;
			case 1: break;
			default: break;
		}
		// The second loop continues from the index where the first stopped, so every button is set
		// to either active or inactive.
		int i = 0;
		for(; i < activeNum; i++) {
			gos[i].SetActive(true);
		}
		for(; i < storyList.Count; i++) {
			gos[i].SetActive(false);
		}
	}


	/// <summary>
	/// 戻る.
	/// </summary>
	private void BackButtonClick() {
		SceneManager.Transit("VGoToSettings");
		InputCanceler.SetActiveInTransit();
	}

	void Awake() {
		// Must run before OnEnable's UpdateButtons, because that method indexes the gos array
		// built here.
		storyList.AddRange(staticScenarios);
		storyList.AddRange(leagueScenarios);

		BuildButtons();
	}

	void OnEnable() {
		MenuHeader.ShowHeader(true);
		MenuHeader.ShowPlayerStatus();
		MenuHeader.SetHeader("017_MenuLabel_Help", string.Empty);

		// Replaces the header's back action so it returns to the settings scene.
		MenuHeader.SetBackButtonDelegate(BackButtonClick);

		BgManager.SetBg(BgManager.CommonBg.topMenu);
		MusicPlayer.Play(MusicPlayer.Musics.TopMenu);
		// Runs on every enable, so buttons unlocked since the last visit appear.
		UpdateButtons();
	}

}
