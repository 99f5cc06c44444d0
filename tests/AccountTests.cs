using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameRun;

public class AccountTests
{
	// A tap on a dialog button: the handler reads the button's name from UIButton.current.
	static void Click(GameObject target, string button, string handler = "ButtonClick")
	{
		Tap(target, button, handler, 10);
	}

	static string DialogText(int buttons)
	{
		return Text("dialogs/MsgDialog" + buttons + "ButtonPanel/Root/DialogText");
	}

	// Job 3: the title shows the version and the support ID after the warning, issues a takeover
	// password (moveOut), clears the cache, and a tap goes on to startUp.
	[Fact]
	public void TitleShowsSupportIdIssuesPasswordAndStarts()
	{
		NewAccount("とり");
		var dialogs = Node("dialogs");
		bool ready = false;   // a session that downloaded the dictionary, then back to the title
		Dictionary.Init(() => ready = true);
		Assert.True(EngineLoop.RunUntil(() => ready, 60f));
		Add<UITexture>("boot/Camera/Anchor/BootPanel", "BG");
		Add<UILabel>("boot/Camera/Anchor/BootPanel", "AppVersion", "SupportInfos/SupportId", "StartButton", "WarningPanel");
		var boot = Node("boot").AddComponent<Boot>();
		var start = Node("boot/Camera/Anchor/BootPanel/StartButton");
		Assert.True(EngineLoop.RunUntil(() => start.activeSelf, 10f));
		Assert.Equal("Ver.2.4.0.1", Text("AppVersion"));
		Assert.Equal("サポートID：" + GameManager.player.supportId, Text("SupportInfos/SupportId"));

		Click(boot.gameObject, "RestoreInfoButton");
		Click(dialogs, "ButtonLeft", "MsgDialogButtonClick");
		Assert.True(EngineLoop.RunUntil(() => InputDialog.isActive, 10f));
		Assert.False(string.IsNullOrEmpty(NetworkManager.Password));
		Assert.Equal(NetworkManager.Password, Text("RestoreInfoDialogPanel/Root/Password"));
		Click(dialogs, "Button");

		Click(boot.gameObject, "CleanCache");
		Click(dialogs, "ButtonLeft", "MsgDialogButtonClick");
		EngineLoop.RunFrames(40);
		Assert.Equal("0", GameManager.PrefsGet<string>("DIC_VER"));   // downloaded again at the next start
		Assert.False(Dictionary.IsInitialized());
		Assert.Equal("boot", SceneManager.GetCurrentSceneName());

		boot.OnClick();
		Arrive("startUp", 5f);
	}

	// Job 4: a new player goes through StartUp's dialogs (start, terms, sex, name, name check), the
	// server holds the account it created, and the game goes on to the opening.
	[Fact]
	public void NewAccountThroughStartUpDialogs()
	{
		GameRun.Start();
		var dialogs = CreateUi();
		SceneManager.Transit("VGoToStartUp");
		Arrive("startUp", 60).AddComponent<StartUp>();

		Click(dialogs, "Button");        // new game
		Click(dialogs, "Button");        // terms accepted
		Click(dialogs, "ButtonRight");   // female
		Node("dialogs/NameSettingDialogPanel/Root/Input").GetComponent<UIInput>().value = "ねこ";
		Click(dialogs, "Button");
		Assert.True(EngineLoop.RunUntil(() => MessageDialog.isActive, 10f));
		Assert.Contains("ねこ", DialogText(2));
		Click(dialogs, "ButtonLeft", "MsgDialogButtonClick");
		Arrive("opening", 60);

		GameManager.player.name = null;   // the server knows the new uid by the chosen name
		GameRun.Call(done => NetworkManager.Login(done));
		Assert.Equal("ねこ", GameManager.player.name);
	}

	// Job 4: a moved-out account is restored on a new device with support ID and password; a wrong
	// password reaches the 4004 handler StartUp registered with NetworkManager.RegisterErrorHandler.
	[Fact]
	public void RestoreWithSupportIdAndPassword()
	{
		NewAccount("いぬ");
		string uid = GameManager.player.uid, supportId = GameManager.player.supportId.Replace(".", string.Empty);
		GameRun.Call(done => NetworkManager.MoveOut(done));
		string password = NetworkManager.Password;

		GameRun.Start();
		var dialogs = CreateUi();
		SceneManager.Transit("VGoToStartUp");
		Arrive("startUp", 60).AddComponent<StartUp>();
		Click(dialogs, "ButtonRight");   // restore
		Node("dialogs/DataRestoreDialogPanel/Root/SupportIdInput").GetComponent<UIInput>().value = supportId;
		var passwordInput = Node("dialogs/DataRestoreDialogPanel/Root/PasswordInput").GetComponent<UIInput>();
		passwordInput.value = password == "000000" ? "111111" : "000000";
		Click(dialogs, "DataRestoreButton");
		Assert.True(EngineLoop.RunUntil(() => MessageDialog.isActive, 10f));
		Assert.Equal("プレイデータが見つかりません。", DialogText(1));

		Click(dialogs, "Button", "MsgDialogButtonClick");
		passwordInput.value = password;
		Click(dialogs, "DataRestoreButton");
		Assert.True(EngineLoop.RunUntil(() => MessageDialog.isActive, 10f), "password " + password);
		Assert.Contains("いぬ", DialogText(2));
		Click(dialogs, "ButtonLeft", "MsgDialogButtonClick");
		Assert.True(EngineLoop.RunUntil(() => MessageDialog.isActive, 10f));
		Click(dialogs, "Button", "MsgDialogButtonClick");
		Arrive("opening", 60);

		Assert.Equal("いぬ", GameManager.player.name);
		Assert.NotNull(GameManager.player.uid);
		Assert.NotEqual(uid, GameManager.player.uid);
		Assert.True(VsScenario.IsEndAllTutorialScenarios());
	}

	// Job 5: the top menu after login shows the daily login bonus, counts the mail, shows the news
	// and the event banners; the header shows the player's name, gems and the ticker line.
	[Fact]
	public void TopMenuShowsLoginBonusMailNewsAndHeader()
	{
		NewAccount("うし");
		var dialogs = Node("dialogs");
		dialogs.AddComponent<Ticker>();
		GameRun.Call(done => NetworkManager.Expand(NetworkManager.ExpandType.Avatar, done));
		VsScenario.Init();
		VsScenario.ForceSetClearedTutorialScenarioHistory();

		Node("WebViewPanel").AddComponent<ServerMessageUtil>();
		var card = "loginBonus/Camera/Anchor/LoginBonusPanel";
		Add<UILabel>("loginBonus/Camera/Anchor", "Mask");
		Add<UILabel>(card, "Card/PlayerName", "Card/Date", "Card/TodayEffect", "Card/Stamp", "Fukidashi/Text");
		Add<UITexture>(card, "Card", "Chara", "Fukidashi");
		for (int i = 1; i <= 7; i++) {
			Add<UISprite>(card + "/Card/Day" + i, "Item", "Stamp");
		}
		var icons = Node("icons");
		icons.SetActive(false);
		icons.AddComponent<DrawItemIconVs>().itemIconVsPrefab = new GameObject("ItemIconVs");
		icons.SetActive(true);
		Node("loginBonus").AddComponent<BoxCollider>();
		var bonus = Node("loginBonus").AddComponent<LoginBonus>();

		SceneManager.Transit("VGoToStartUp");
		Arrive("startUp", 60).AddComponent<StartUp>();
		Arrive("topMenu", 60);
		var menu = "topMenu/Camera/Anchor";
		Add<UILabel>(menu + "/TopMenuPanel", "OpenInformation/Counter/Label", "OpenMailBox/Counter/Label", "OpenFriend/Counter/Label");
		Add<UILabel>(menu, "BannerPanel/BannerFrame/ArrowR", "BannerPanel/BannerFrame/ArrowL", "ModeSelectPanel/Root/EventBalloon", "ModeSelectPanel/Root/ButtonBalloon", "ModeSelectPanel/Root/DropBalloon");
		foreach (var n in Enumerable.Range(0, 24).Concat(new[] { 98, 99 })) {
			var banner = Node(menu + "/BannerPanel/Root/Banners/Banner" + n);
			banner.AddComponent<UITexture>().mainTexture = new Texture2D(1, 1);
			banner.AddComponent<UIButton>();
		}
		Add<UIGrid>(menu, "BannerPanel/Root/Banners");
		Add<UICenterOnChild>(menu, "BannerPanel/Root/Banners");
		Node("topMenu").AddComponent<TopMenu>();

		Assert.True(EngineLoop.RunUntil(() => LoginBonus.isActive, 10f), "no login bonus shown");
		EngineLoop.RunFrames(150);
		Assert.Equal(NetworkManager.GetLoginBonus().description, Text("LoginBonusPanel/Card/Date"));
		Assert.Equal("うし", Text("LoginBonusPanel/Card/PlayerName"));
		Assert.False(GameManager.HasDateChanged(GameManager.lastLoginBonusDateTime));   // not asked again today
		bonus.SendMessage("OnClick");
		Assert.True(EngineLoop.RunUntil(() => !TopMenu.IsBusy, 20f), "top menu still busy");
		Assert.Equal("2", Text("OpenMailBox/Counter/Label"));   // the first present and today's bonus
		Assert.Contains("ようこそ", Text("MsgDialogLongTextPanel/Root/DialogText"));
		Click(dialogs, "Button", "MsgDialogButtonClick");
		Assert.True(EngineLoop.RunUntil(() => Node(menu + "/BannerPanel/Root/Banners/Banner0").activeSelf, 10f));

		Assert.Equal("うし", Text("PlayerNameText"));
		Assert.Equal("100", Text("GemValue"));
		Assert.True(EngineLoop.RunUntil(() => Text("InfoText/Label") != string.Empty, 20f));
	}

	// Job 5 rule: a login that Confirm sends while the server is out of reach is sent again and
	// lands once it is back; an answer that cannot be read fails with the retry dialog.
	[Fact]
	public void ConfirmSendsAgainAndUnreadableAnswerAsksToRetry()
	{
		NewAccount("かめ");
		string server = Environment.GetEnvironmentVariable("GAME_SERVER");
		try {
			GameManager.player.name = string.Empty;
			Environment.SetEnvironmentVariable("GAME_SERVER", null);
			NetworkManager.Confirm();
			EngineLoop.RunFrames(5);
			Environment.SetEnvironmentVariable("GAME_SERVER", server);
			Assert.True(EngineLoop.RunUntil(() => GameManager.player.name == "かめ", 10f));

			Environment.SetEnvironmentVariable("GAME_SERVER", server + "/img");   // a picture for every request
			NetworkManager.Login(null, false);
			Assert.True(EngineLoop.RunUntil(() => DialogText(1) == "サーバーが混み合っています。再試行します。", 10f));
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER", server);
		}
	}

	// Job 5 rule: the day turns at 04:00: a bonus stamped just before the last 04:00 is due again,
	// one stamped just after it is not, and a full day later it always is.
	[Fact]
	public void LoginBonusDayTurnsAtFour()
	{
		DateTime now = DateTime.Now, turn = now.Date.AddHours(now.Hour < 4 ? -20 : 4);
		Assert.True(GameManager.HasDateChanged(turn.AddMinutes(-1)));
		Assert.False(GameManager.HasDateChanged(turn.AddMinutes(1)));
		Assert.True(GameManager.HasDateChanged(now.AddDays(-1)));
		Assert.False(GameManager.HasDateChanged(now));
	}
}
