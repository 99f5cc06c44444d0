// Starts the program as the host does (the common objects with the managers) against the stand-in
// server, and runs the managers' calls to their end on the engine's frame loop.
extern alias GameServer; // the server links the game's Codec and Chars; the alias keeps its copies apart
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Server = GameServer::Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameRun
{
	static Server server;

	public static Server Server { get { return server; } }

	// A fresh engine and data folder, then the first scene's objects as the host creates them.
	public static GameObject Start()
	{
		if (server == null) {
			server = Server.Start();
			Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
		}
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH",
			Path.Combine(Path.GetTempPath(), "wordbattle-tests", Guid.NewGuid().ToString("N")));
		// The game's statics outlive an engine reset; at a start no transit, request, load, dialog nor
		// dictionary is under way and no scene is cached.
		const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		foreach (var type in new[] { typeof(SceneManager), typeof(MessageDialog), typeof(InputDialog), typeof(LoadingIcon), typeof(InputCanceler), typeof(SceneChangeEffect), typeof(ModelManager.PlayerModel) }) {
			foreach (var f in type.GetFields(statics)) {
				if (!f.IsLiteral && !f.IsInitOnly && (f.FieldType.IsValueType || f.FieldType == typeof(string))) {
					f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				} else if (!f.FieldType.IsArray && f.FieldType.GetMethod("Clear", Type.EmptyTypes) != null && f.GetValue(null) != null) {
					f.FieldType.GetMethod("Clear", Type.EmptyTypes).Invoke(f.GetValue(null), null);
				}
			}
		}
		typeof(NetworkManager).GetField("isCommunicating", statics).SetValue(null, false);
		typeof(ResourceManager).GetField("loadingCount", statics).SetValue(null, 0);
		Dictionary.Uninitialize();
		NetworkManager.ResetError();
		GameObject common = Program.CreateCommon();
		EngineLoop.RunFrames(2);
		return common;
	}

	// Runs a test on a copy of the Resources with one table rewritten, as a table saved elsewhere
	// would be; the transitions table is read again from the copy and after it.
	public static void WithTable(string file, Func<string, string> edit, Action run)
	{
		string shipped = Environment.GetEnvironmentVariable("GAME_RESOURCES");
		var from = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
		while (shipped == null && !Directory.Exists(Path.Combine(from.FullName, "Resources"))) from = from.Parent;
		string resources = shipped ?? Path.Combine(from.FullName, "Resources");
		string copy = Path.Combine(Path.GetTempPath(), "wordbattle-tests", Guid.NewGuid().ToString("N"));
		foreach (string f in Directory.GetFiles(resources, "*", SearchOption.AllDirectories)) {
			string to = Path.Combine(copy, f.Substring(resources.Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		File.WriteAllText(Path.Combine(copy, file), edit(File.ReadAllText(Path.Combine(copy, file))));
		var transitions = typeof(SceneManager).GetField("transitions", BindingFlags.Static | BindingFlags.NonPublic);
		Environment.SetEnvironmentVariable("GAME_RESOURCES", copy);
		transitions.SetValue(null, null);
		try {
			run();
		} finally {
			Environment.SetEnvironmentVariable("GAME_RESOURCES", shipped);
			transitions.SetValue(null, null);
		}
	}

	// Runs a NetworkManager call, handing it the callback that ends the wait; fails on an error.
	public static void Call(Action<Action> call, float timeoutSeconds = 20f)
	{
		bool done = false;
		call(() => done = true);
		bool ended = EngineLoop.RunUntil(() => done || NetworkManager.HasErrorOccurred(), timeoutSeconds);
		Assert.False(NetworkManager.HasErrorOccurred(), NetworkManager.GetLastAPI() + ": " + NetworkManager.GetLastReceived());
		Assert.True(ended, "no answer to " + NetworkManager.GetLastAPI());
	}

	// A start, the common scene's objects, and a new account as StartUp creates it; returns its uid.
	public static string NewAccount(string name, int sex = 0)
	{
		Start();
		CreateUi();
		GameManager.player.sex = sex;
		GameManager.player.name = GameManager.playerVs.name = name;
		Call(done => NetworkManager.Create(done));
		return GameManager.player.uid;
	}

	// The program started again on an account: the server's copy is all that is left.
	public static void Relogin(string uid)
	{
		Start();
		CreateUi();
		GameManager.player.uid = uid;
		Call(done => NetworkManager.Login(done));
	}

	// StartUp's downloads after login: the dictionary, then the asset bundles and their tables.
	public static void LoadTables()
	{
		Call(done => Dictionary.Init(() => ResourceManager.InitAssetBundle(done)), 60);
	}

	// A new account after StartUp (quests, events, downloads) and, unless told otherwise, its first
	// character (VsCharacterEdit's expand after the opening).
	public static void Login(string name, bool character = true)
	{
		NewAccount(name);
		QuestManager.Init(null);
		EventManager.Init();
		LoadTables();
		if (character) {
			GameManager.playerVs.avatar.SetAsParam(new PlayerVs.AvatarParam());
			Call(done => NetworkManager.Expand(NetworkManager.ExpandType.Avatar, done));
		}
	}

	// A ranking battle as LeagueMenu's button (VersusManager's matching), then VsMatch's set-up and
	// its rankingMatch with the double-up bet.
	public static void Match(bool doubleUp = false)
	{
		VersusManager.SelectBattleMode(VersusManager.BattleMode.Ranking);
		Call(done => VersusManager.ReadyToBattle(null, null, done));
		VersusManager.BattleSetup();
		VersusManager.SetupMatch(null);
		GameManager.playerVs.SetupMatch(null);
		GameManager.enemyVs.SetupMatch(null);
		VersusManager.SetDoubleUp(doubleUp);
		Call(done => NetworkManager.RankingMatch(doubleUp, done));
	}

	// The object at a path under the roots, made with its parents where missing; components added.
	public static GameObject Node(string path, params Type[] components)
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
		foreach (var c in components) {
			t.gameObject.AddComponent(c);
		}
		return t.gameObject;
	}

	// A component on each path under root; returns the last.
	public static T Add<T>(string root, params string[] paths) where T : Component
	{
		T last = null;
		foreach (var path in paths) {
			last = Node(root + "/" + path).AddComponent<T>();
		}
		return last;
	}

	// The common scene's objects that the code finds by name (engine content, so made here, not by
	// the host): input canceler, loading icon, progress bar, message and input dialogs, the transit
	// effects (two tweens each: out, in), the menus' header and background. Returns "dialogs", the
	// object holding their components.
	public static GameObject CreateUi()
	{
		Node("InputCanceler");
		Node("LoadingIconPanel/LoadingIcon/Mask");
		Add<UILabel>("ProgressBar", "Text", "Base/Value", "Base/Count", "Base/Bar");
		foreach (var panel in new[] { "MsgDialog1ButtonPanel", "MsgDialog2ButtonPanel", "MsgDialogLongBasePanel" }) {
			Add<UILabel>("dialogs/" + panel + "/Root", "DialogTitle", "DialogText", "Button/ButtonLabel", "ButtonLeft/ButtonLabelLeft", "ButtonRight/ButtonLabelRight");
		}
		Add<UILabel>("dialogs/MsgDialogLongTextPanel/Root", "DialogText");
		Add<UIScrollView>("dialogs", "MsgDialogLongTextPanel");
		Add<UITexture>("dialogs", "MsgDialogLongBasePanel/Root/DialogTextBase/Image", "MsgDialogWithImageBasePanel/Root/Image");
		Add<UIInput>("dialogs", "NameSettingDialogPanel/Root/Input", "DataRestoreDialogPanel/Root/SupportIdInput", "DataRestoreDialogPanel/Root/PasswordInput");
		Add<UILabel>("dialogs/RestoreInfoDialogPanel/Root", "SupportId", "Password", "ExpireDate");
		for (int i = 0; i < 2; i++) {
			foreach (var tween in new[] { "ScFadeAlpha/", "ScSlideLeft/" }) {
				Add<TweenAlpha>("effects", tween + i).duration = 0.3f;
			}
		}
		Add<UILabel>("CommonHeaderPanel", "CommonBack", "CommonHeader", "CommonFooter", "CommonPlayerStatus");
		Add<UILabel>("CommonHeaderPanel/CommonPlayerStatus", "PlayerNameText", "CoinValue", "GemValue", "RecyclePointValue", "EquipNum", "InfoText/Label", "ClassGradeIcon/Icon", "RecoverSpeedUp");
		Add<UISprite>("CommonHeaderPanel/CommonHeader/Base", "HeaderTitle/TitleSprite", "HeaderImage");
		Add<UILabel>("CommonHeaderPanel/CommonHeader/Base", "HeaderTitle/TitleLabel");
		Add<UITexture>("CommonBgPanel", "Image/Main", "Image/Left", "bgBurn");
		Node("effects", typeof(SceneChangeEffect));
		Node("CommonHeaderPanel", typeof(MenuHeader), typeof(DrawPlayerStatus));
		return Node("dialogs", typeof(InputCanceler), typeof(LoadingIcon), typeof(ProgressBar), typeof(MessageDialog), typeof(InputDialog), typeof(BgManager));
	}

	// Waits for a transit to ask for the scene, makes its root and waits for the transit to end.
	public static GameObject Arrive(string scene, float timeout = 10f)
	{
		Assert.True(EngineLoop.RunUntil(() => SceneManager.GetCurrentSceneName() == scene, timeout), "no transit to " + scene);
		var root = Node(scene);
		Assert.True(EngineLoop.RunUntil(() => !SceneManager.IsTransitting(), 10f));
		return root;
	}

	// A tap on a button of that name: the handler sent to target reads it from UIButton.current.
	public static void Tap(GameObject target, string button, string handler = "MsgDialogButtonClick", int frames = 15)
	{
		GameObject go = Node("buttons/" + button);
		UIButton.current = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
		target.SendMessage(handler);
		EngineLoop.RunFrames(frames);
	}

	public static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}
}
