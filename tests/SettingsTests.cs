using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameRun;

public class SettingsTests
{
	// A new account with the web view panel, then the settings screen with its menu templates.
	static Settings OpenSettings()
	{
		NewAccount("ねずみ");
		Node("WebViewPanel").AddComponent<ServerMessageUtil>();

		var anchor = "settings/Camera/Anchor";
		for (int i = 0; i < 20; i++) {
			foreach (var template in new[] { "SettingsNewGroup", "SettingsNewButton" }) {
				var item = new GameObject(template);
				item.transform.parent = Node(anchor + "/SettingButtonsPanel").transform;
				item.AddComponent<UIButton>();
				item.AddComponent<BoxCollider>();
				new GameObject("Label").AddComponent<UILabel>().transform.parent = item.transform;
			}
		}
		Add<UISlider>(anchor + "/VolumeSettingPanel", "VolumeBgm", "VolumeSe");
		Add<UILabel>(anchor + "/VolumeSettingPanel", "BgmValue/Base/Label", "SeValue/Base/Label");
		Node(anchor + "/VolumeSettingPanel").AddComponent<BoxCollider>();
		return Node("settings").AddComponent<Settings>();
	}

	// A tap on a message dialog's button (the dialog reads the button's name).
	static void Answer(string button)
	{
		GameRun.Tap(Node("dialogs"), button, frames: 20);
	}

	// A tap on a menu entry of the settings screen (its UIButton runs the handler Settings added).
	static void Tap(string entry)
	{
		Node("settings/Camera/Anchor/SettingButtonsPanel/" + entry).SendMessage("OnClick");
		EngineLoop.RunFrames(10);
	}

	// Job 22: the volume sliders of the settings screen set the music and sound volumes, snapped to
	// whole percent ("OFF" at 0), saved in prefs and applied again at the next start; the top menu's
	// music is cued and plays at that volume.
	[Fact]
	public void VolumesAreSavedAndLoadedAndMusicPlays()
	{
		var settings = OpenSettings();
		Tap("Volume");
		var panel = "settings/Camera/Anchor/VolumeSettingPanel/";
		var bgm = Node(panel + "VolumeBgm").GetComponent<UISlider>();
		var se = Node(panel + "VolumeSe").GetComponent<UISlider>();
		EventDelegate.Add(bgm.onChange, settings.VolumeBgmUpdate);
		EventDelegate.Add(se.onChange, settings.VolumeSeUpdate);
		bgm.value = 0.456f;
		se.value = 0f;
		Assert.Equal("45%", Text(panel + "BgmValue/Base/Label"));
		Assert.Equal("OFF", Text(panel + "SeValue/Base/Label"));
		Assert.Equal(0.45f, MusicPlayer.GetVolume(), 3);
		Assert.Equal(0f, SoundManager.Volume);
		Assert.Equal(0f, Node("common/SFX/Hit0").GetComponent<AudioSource>().volume);

		TopMenu.PlayBGM();
		EngineLoop.RunFrames(10);
		var music = Node("common").GetComponents<AudioSource>().Single(a => a.isPlaying);
		Assert.Equal("BGM_01", music.clip.name);
		Assert.Equal(0.45f * 0.8f, music.volume, 3);

		// The next start (same data folder) loads them as the title screen does.
		EngineLoop.Reset();
		Program.CreateCommon();
		EngineLoop.RunFrames(2);
		Assert.Equal(0.45f, Settings.LoadBgmVolume(), 3);
		Assert.Equal(0f, Settings.LoadSeVolume());
		Assert.Equal(0.45f, MusicPlayer.GetVolume(), 3);
		Assert.Equal(0f, SoundManager.Volume);
	}

	// Job 23: the settings menu opens the pages in the web view (terms, purchase history from the
	// gemInfo page), the activity news from privateInfo, and the support mail with the support ID.
	[Fact]
	public void MenuOpensPagesNewsAndSupportMail()
	{
		OpenSettings();
		WebViewObject view = Node("common").GetComponent<WebViewObject>();
		Tap("Eula");
		Assert.Equal("http://storage.googleapis.com/bancho_prod_dl/StaticPages/eula.html", view.Url);
		Assert.True(view.Visible && ServerMessageUtil.webViewIsActive);
		Node("WebViewPanel").SendMessage("CloseWebViewPanel");
		Assert.EndsWith("_blank.html", view.Url);
		Assert.False(view.Visible || ServerMessageUtil.webViewIsActive);

		Tap("UserInfo");
		Assert.True(EngineLoop.RunUntil(() => view.Url.EndsWith("gemTradeHist.html"), 10f));
		Assert.Contains("購入履歴はありません。", File.ReadAllText(new Uri(view.Url).LocalPath));
		Node("WebViewPanel").SendMessage("CloseWebViewPanel");

		Tap("Activity");
		Assert.True(EngineLoop.RunUntil(() => MessageDialog.isActive, 10f));
		Assert.Contains("現在、アクティビティはありません。", Text("dialogs/MsgDialogLongTextPanel/Root/DialogText"));
		Answer("Button");

		Tap("SupportMail");
		Assert.Contains(EngineLoop.Logs, line => line.Contains("SendMail to support@game-site.example"));
	}

	// Job 24: a tweet (as FriendMenu posts the player's id) is shown for confirmation with the game's
	// tag and URL; posting asks for the Twitter sign-in, which this machine refuses, so nothing is
	// posted. LINE is refused on Android; the movie switch is saved and a movie post reaches Lobi.
	[Fact]
	public void TweetLineAndMovie()
	{
		OpenSettings();
		Node("common/CameraForSNS").AddComponent<Camera>();
		Node("common").AddComponent<SnsPostUtil>();
		SnsPostUtil.text = SnsPostUtil.GetTweetText("フレンド募集中！");
		SnsPostUtil.word = string.Empty;
		SnsPostUtil.PostTweet();
		EngineLoop.RunFrames(2);
		Assert.Contains("フレンド募集中！---しりとり全国対戦！『口先番長VS』 http://www.word-battle.example/tw #口先番長", Text("dialogs/MsgDialogLongTextPanel/Root/DialogText"));
		Answer("ButtonLeft");
		Assert.Contains(EngineLoop.Logs, line => line.Contains("showLoginDialog"));
		Assert.DoesNotContain(EngineLoop.Logs, line => line.Contains("postStatusUpdate"));

		SnsPostUtil.PostLINE(SnsPostUtil.text);
		Assert.Equal("Androidでは対応していません。", Text("dialogs/MsgDialog1ButtonPanel/Root/DialogText"));
		Answer("Button");

		bool withInput = SnsPostUtil.containWordInput;
		Tap("MovieCapture");
		Assert.Equal("動画撮影： " + (withInput ? "単語入力を含めない" : "単語入力を含める"), Text("settings/Camera/Anchor/SettingButtonsPanel/MovieCapture/Label"));
		Assert.Equal(!withInput, GameManager.PrefsGet<bool>("SnsPostUtil.containWordInput"));
		Assert.False(SnsPostUtil.MovieRecStart());
		SnsPostUtil.MoviePost();
		Assert.Contains(EngineLoop.Logs, line => line.Contains("Lobi (stand-in): post '口先番長VS'"));
		Assert.Contains(EngineLoop.Logs, line => line.Contains("event Menu / PostVideo"));
	}

	// Job 25: after login (as StartUp) Noah connects with the player's id; the top menu's banner
	// asked before that is shown once connected; the offer wall opens for the player; analytics
	// report the gem packs the table knows, with their price, and spends as event and amount.
	[Fact]
	public void AdsOfferWallAndAnalytics()
	{
		NewAccount("うさぎ");
		NoahHandler.CloseBanner();
		Node("ads").AddComponent<NoahHandler>();
		var offers = Node("ads").AddComponent<MetapsOfferBoard>();

		NoahHandler.SetGUID(GameManager.player.uid);
		NoahHandler.Connect();
		TopMenu.OpenAd();
		Assert.True(NoahHandler.isWaitingForShowBanner);
		EngineLoop.RunFrames(5);
		Assert.True(NoahHandler.isSupported);
		Assert.Contains(EngineLoop.Logs, line => line.Contains("SetGUID " + GameManager.player.uid));
		Assert.Contains(EngineLoop.Logs, line => line.Contains("ShowBannerView"));
		Assert.False(NoahHandler.CanOffer());

		offers.SetUserGuid(GameManager.player.uid);
		offers.LauchOfferBoard();
		Assert.Contains(EngineLoop.Logs, line => line.Contains("Initialize YOUR_METAPS_APP_ID"));
		Assert.Contains(EngineLoop.Logs, line => line.Contains("LaunchOfferWall for '" + GameManager.player.uid + "'"));

		int from = EngineLoop.Logs.Length;
		Analyzer.TrackPurchase(27);
		Analyzer.TrackPurchase(30);
		Analyzer.TrackUseGem(Analyzer.DiaType.Slot, "Slot_01", 5);
		Assert.Equal(new[] { "purchase GEM27 500 JPY", "event Dia_Slot / Slot_01", "spend Dia_Slot / Slot_01 x5" },
			EngineLoop.Logs.Skip(from).Select(line => line.Replace("Metaps (stand-in): ", string.Empty)).ToArray());
	}
}
