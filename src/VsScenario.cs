/*
 * Plays scripted dialogue scenes for the versus mode. Rows of a tab-separated "VS_Scenario" table
 * become ScenarioVs records grouped by scenarioId, and each click shows one row: up to three
 * speech balloons, a narrator label, or an enemy cut-in. The static start methods store the
 * requested id, a test flag and a finish callback in static fields, then either transit to a
 * scenario scene or instantiate a prefab in place; when the component is enabled it loads its
 * sprite atlas and calls Setup, which reads those fields. Leaving a scenario adds the id to a
 * persisted history list, and the tutorial checks use that list to choose which of five tutorial
 * scenarios comes next. Until LoadScenarioData has run, IsValidScenarioId rejects every id.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class VsScenario : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Handles for one balloon slot, gathered once in Awake. Slots 0 to 2 hold the three speakers
	/// of a row, and slot 3 holds the enemy line of an enemy narrator row.
	/// </summary>
	private struct ScenarioFukidashi
	{
		public UnityEngine.GameObject root;
		public UnityEngine.GameObject fukidashi;
		public UnityEngine.GameObject icon;
		public UnityEngine.GameObject text;
		public UISprite fukidashiSprite;
		public UISprite iconSprite;
		public UILabel textLabel;
	}

	/// <summary>
	/// One row of the scenario table: a background id, up to three speaker names each with a
	/// message and balloon level, a BGM number and an optional cut-in name.
	/// </summary>
	public class ScenarioVs
	{
		public int scenarioId;
		public int sceneId;
		public string name0;
		public string message0;
		public int level0;
		public string name1;
		public string message1;
		public int level1;
		public string name2;
		public string message2;
		public int level2;
		public int bgm;
		public string unityName;

		/// <summary>
		/// Columns are read by position, and columns 0 and 12 are skipped. A row needs at least 14
		/// cells or ElementAt throws; column 14 is read only when the row has it, so otherwise
		/// unityName stays null.
		/// </summary>
		public ScenarioVs(IEnumerable<string> cols)
		{
			int length = cols.Count();

			scenarioId = GetInt(cols.ElementAt(1));
			sceneId = GetInt(cols.ElementAt(2));
			name0 = cols.ElementAt(3);
			message0 = Util.String.ReplaceCR(cols.ElementAt(4));
			level0 = GetInt(cols.ElementAt(5));
			name1 = cols.ElementAt(6);
			message1 = Util.String.ReplaceCR(cols.ElementAt(7));
			level1 = GetInt(cols.ElementAt(8));
			name2 = cols.ElementAt(9);
			message2 = Util.String.ReplaceCR(cols.ElementAt(10));
			level2 = GetInt(cols.ElementAt(11));
			bgm = GetInt(cols.ElementAt(13));

			if (length >= 15)
			{
				unityName = cols.ElementAt(14);
			}
		}
		private int GetInt(string str)
		{
			// Empty or blank cells read as 0, but any other non-numeric text makes int.Parse throw and
			// stops the whole load.
			return (string.IsNullOrEmpty(str) || str.Trim().Length == 0) ? 0 : int.Parse(str);
		}
		/// <summary>
		/// Rows whose first name is "NA" are narration: message0 goes to the narrator label and the
		/// balloons are hidden.
		/// </summary>
		public bool IsNA()
		{
			return name0 == "NA";
		}
		/// <summary>
		/// Rows whose first name is the literal "2000" are narration with an enemy cut-in. They
		/// also put name1 and message1 into slot 3 and load the picture named by unityName.
		/// </summary>
		public bool IsNanteki()
		{
			return name0 == "2000";
		}
	}

	/// <summary>
	/// Key under which the played-id list is stored through GameManager's prefs helpers.
	/// </summary>
	private const string prefsKey = "VsScenarioHistory";

	/// <summary>
	/// Every table row, shared by all instances; null means not loaded yet.
	/// </summary>
	private static IEnumerable<ScenarioVs> scenarioDatas = null;
	/// <summary>
	/// Ids of finished scenarios. Each add checks Contains first, so an id is never stored twice.
	/// </summary>
	private static List<int> ScenarioHistory = new List<int>();
	/// <summary>
	/// Rows of the current scenario in table order; scenarioIndex is the next row to show.
	/// </summary>
	private ScenarioVs[] scenario;
	/// <summary>
	/// One entry per scene object ScenarioFukidashi0 to ScenarioFukidashi3.
	/// </summary>
	private ScenarioFukidashi[] Fukidashi = new ScenarioFukidashi[4];
	private UnityEngine.Camera charaCamera;
	private UITexture renderIcon;
	private UnityEngine.RenderTexture renderIconTexture;
	private UnityEngine.GameObject naBase;
	private UnityEngine.GameObject naLabel;
	private UnityEngine.GameObject enemy;
	private UnityEngine.GameObject enemyImage;
	private static UITexture enemyImageTex;
	/// <summary>
	/// Incremented at the end of StateUpdate. When it equals scenario.Length, every row has been
	/// shown and the next click exits.
	/// </summary>
	private int scenarioIndex;
	private int lastName0;
	/// <summary>
	/// Track whether the narrator label and the enemy are visible, so the next row knows to fade
	/// them out.
	/// </summary>
	private bool naIsEnable;
	private bool nantekiIsEnable;
	/// <summary>
	/// Set once Setup has requested the avatar render; OnDisable then unloads the temporary player
	/// models.
	/// </summary>
	private bool resetTmpPlayerModels;

	/// <summary>
	/// Prefab instance used for in-scene playback. It is created on first use and destroyed at the
	/// end of DoEndScenarioInScene.
	/// </summary>
	static UnityEngine.GameObject _instanceVsSceneFromPrefab = null;
	/// <summary>
	/// Target of SetupScenario. Awake assigns it only when not playing in-scene, so the prefab copy
	/// does not replace it.
	/// </summary>
	static VsScenario Instance = null;
	/// <summary>
	/// True from the start of DoStartScenarioInScene until the closing fade-in of
	/// DoEndScenarioInScene.
	/// </summary>
	static bool bInScene = false;
	/// <summary>
	/// Gates OnClick. It is false while Setup runs and from the moment exit begins.
	/// </summary>
	static bool bActive = false;
	/// <summary>
	/// The id that was asked for. Setup may play the female variant, but history records this id.
	/// </summary>
	static int scenarioId = 0;
	static bool bTest = false;
	/// <summary>
	/// Run at most once by DoExitScenario, which clears it before calling it. If it is null,
	/// exiting goes to the top menu.
	/// </summary>
	static System.Action onFinish = null;

	/// <summary>
	/// The five tutorial ids. The first three are checked on their own as the first tutorial part.
	/// </summary>
	static int[] tutorialScenarioIdList = { 10101, 10102, 10103, 10104, 10105 };

	/// <summary>
	/// Indexed by a row's level: 0 picks "none" and 1 to 4 pick balloon sprites, so a level outside
	/// 0 to 4 throws in UpdateMessage.
	/// </summary>
	private static readonly string[] FukidashiSpriteList = { "none", "025_EventBalloon1", "025_EventBalloon3", "025_EventBalloon2", "025_EventBalloon4" };

	/// <summary>シナリオ登録検索．</summary>
	static IEnumerable<ScenarioVs> GetScenarios(int id)
	{
		// Filters lazily over scenarioDatas, so the data must already be loaded.
		return scenarioDatas.Where(s => s.scenarioId == id);
	}
	/// <summary>
	/// Ids of zero or below, and every id before loading, give false.
	/// </summary>
	public static bool IsValidScenarioId(int id)
	{
		if (id > 0 && scenarioDatas != null)
		{
			foreach (ScenarioVs s in scenarioDatas)
			{
				if (s.scenarioId == id)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>シナリオ情報の取得．</summary>
	/// <remark>変換テーブルデータリストが既にインスタンスを生成している場合にそれを返す．
	/// そうでない場合，テキストファイルの情報を元に変換テーブルを生成し，リストとして返す．</remark>
	public static void LoadScenarioData(UnityEngine.AssetBundle assetBundle = null)
	{
		// Once data is loaded, later calls return at once and ignore assetBundle;
		// ReloadScenarioData is the way to read the table again.
		if (scenarioDatas != null)
		{
			return;
		}

		List<ScenarioVs> results = new List<ScenarioVs>();
		// Called once for each split row, in file order.
		System.Action<IEnumerable<string>> line2item = cols =>
		{
			results.Add(new ScenarioVs(cols));
		};
		// Each "\t\t" gets a space inserted, so "x\t\ty" becomes "x\t \ty" and splits to x, " ",
		// y; the blank cell then reads as 0 in GetInt. Trim removes the outer whitespace first, so
		// trailing empty cells disappear and column 14 may be missing.
		GameManager.InitFromAssetBundleOrResources(assetBundle, "VS_Scenario", line2item, row => row.Replace("\t\t", "\t \t").Trim().Split(new string[] { "\t" }, System.StringSplitOptions.None));

		// Assigned only after the whole table has parsed. If a row throws, the field stays null
		// and the next call tries again.
		scenarioDatas = results;
	}
	public static void ReloadScenarioData()
	{
		// Clearing the field opens the guard in LoadScenarioData, which then reloads without an
		// asset bundle argument.
		scenarioDatas = null;
		LoadScenarioData();
	}

	/// <summary>シナリオが再生済みかを判定する．</summary>
	public static bool AlreadyShowed(int id)
	{
		return ScenarioHistory.Contains(id);
	}
	/// <summary>
	/// An empty list gives true.
	/// </summary>
	public static bool AlreadyShowed(int[] list)
	{
		foreach (int id in list)
		{
			if (!ScenarioHistory.Contains(id)) return false;
		}
		return true;
	}
	/// <summary>
	/// Clears both the stored key and the in-memory list.
	/// </summary>
	public static void ClearScenarioHistory()
	{
		GameManager.PrefsDeleteKey(prefsKey);
		ScenarioHistory.Clear();
	}
	/// <summary>
	/// Adds any missing tutorial ids, then saves the whole list once.
	/// </summary>
	public static void ForceSetClearedTutorialScenarioHistory()
	{
		foreach (int id in tutorialScenarioIdList)
		{
			if (!ScenarioHistory.Contains(id)) ScenarioHistory.Add(id);
		}
		GameManager.PrefsSet<List<int>>(prefsKey, ScenarioHistory);
		Tutorial_OnFinishAllTutorials();
	}
	static void LoadScenarioHistory()
	{
		// Replaces the in-memory list with the stored one; Init calls this.
		ScenarioHistory = GameManager.PrefsTryGet<List<int>>(prefsKey);
	}
	/// <summary>
	/// Writes to prefs only when the id is new, so replaying a scenario stores nothing.
	/// </summary>
	static void SaveScenarioHistory(int scenarioId)
	{
		if (!ScenarioHistory.Contains(scenarioId))
		{
			ScenarioHistory.Add(scenarioId);
			GameManager.PrefsSet<List<int>>(prefsKey, ScenarioHistory);
		}
	}
	/// <summary>
	/// The second check covers all five tutorial ids, so it decides the whole tutorial.
	/// </summary>
	public static bool IsEndAllTutorialScenarios()
	{
		return IsEndTutorialScenario2();
	}
	public static bool IsEndTutorialScenario1()
	{
		return AlreadyShowed(new int[] { 10101, 10102, 10103 });
	}
	public static bool IsEndTutorialScenario2()
	{
		return AlreadyShowed(tutorialScenarioIdList);
	}

	//-----------------------

	/// <summary>チュートリアルバトル開始シナリオチェック．未再生ならばシナリオ再生．</summary>
	public static bool Tutorial_VsStarting()
	{
		// Runs only while any of 10101 to 10103 is unplayed. It chains 10101, then 10102, then
		// event matching.
		if (!AlreadyShowed(new int[] { 10101, 10102, 10103 }))
		{
			// 対戦 - チュートリアル説明
			System.Action startWithInitializeEvent = () =>
			{
				// 10101 plays through a network-synced scene transit. Its finish callback starts
				// 10102 from inside DoExitScenario.
				StartScenario(10101, bNetworkSync: true, onFinish: () =>
				{
					// 対戦 - チュートリアル説明(チャラ登場)
					System.Action tut10102 = () => SetupScenario();

					// 対戦 - チュートリアル説明(説明終了)
					System.Action tut10103 = () =>
					{
						// An event id of 0 means no tutorial event is available, which leads to
						// the failure dialog.
						int eventId = EventManager.GetCurrentTutorialEventId(1);
						if (eventId != 0)
						{
							// チュートリアルバトル設定
							VersusManager.SetEventId(eventId, -1);
							VersusManager.SelectBattleMode(VersusManager.BattleMode.Event);

							// マッチング失敗ハンドラ
							NetworkManager.RegisterErrorHandler(6011, () =>
							{
								NetworkManager.ResetError();
								OnFailed();
							});
							// マッチング
							System.Action onMatched = NetworkManager.OnSuccess(() =>
							{
								// On a successful match, transit to the match scene with input
								// held during the transit.
								SceneManager.Transit("VGoToVsMatch", true);
								InputCanceler.SetActiveInTransit();
							});
							NetworkManager.EventMatching(VersusManager.GetEventId(), -1, false, onMatched, true);
						}
						else
						{
							OnFailed();
						}
					};
					StartScenario(10102, onFadeOut: tut10102, onFinish: tut10103, bNetworkSync: false);
				});
			};

			// データ受信済チェック
			if (EventManager.GetEventInfos().Length == 0)
			{
				// 通信してデータを受け取ってからシナリオを始める
				NetworkManager.GetInfo(NetworkManager.OnSuccess(startWithInitializeEvent), true);
			}
			else
			{
				startWithInitializeEvent();
			}

			// Returns true at once; playback and matching go on asynchronously.
			return true;
		}
		return false;
	}
	/// <summary>
	/// Shows the "dlgEventDisable" dialog, and its callback transits to the top menu.
	/// </summary>
	static readonly System.Action OnFailed = () =>
	{
		MessageDialog.Open(
		"dlgEventDisable",
		() =>
		{
			SceneManager.Transit("VGoToTopMenu");
			InputCanceler.SetActiveInTransit();
		},
		null);
	};

	/// <summary>チュートリアル1体目バトル終了シナリオチェック．未再生ならばシナリオ再生．</summary>
	public static bool Tutorial_EndOf_1stBattle(System.Action onFinish)
	{
		// Plays 10103 only when 10101 and 10102 have been played and 10103 has not.
		if (AlreadyShowed(new int[] { 10101, 10102 }) && !AlreadyShowed(10103))
		{
			// 対戦 - チュートリアル説明－終
			System.Action onFinishScenario = () =>
			{
				onFinish();
			};
			StartScenario(10103, onFinish: onFinishScenario);

			return true;
		}
		return false;
	}

	/// <summary>チュートリアル2体目バトル開始シナリオチェック．未再生ならばシナリオ再生．</summary>
	public static bool Tutorial_2ndStart(System.Action<bool> onTransit, System.Action onFinish)
	{
		// The array check is false when any id is missing, so this plays 10104 while either 10104
		// or 10105 is still unplayed.
		if (AlreadyShowed(new int[] { 10101, 10102, 10103 })
			  && !AlreadyShowed(new int[] { 10104, 10105 }))
		{
			StartScenarioInScene(10104, onTransit: onTransit, onFinish: onFinish);

			return true;
		}
		return false;
	}

	/// <summary>チュートリアル2体目バトル終了シナリオチェック．未再生ならばシナリオ再生．</summary>
	public static bool Tutorial_EndOf_2stBattle(System.Action onFinish)
	{
		// Plays 10105 only after the four earlier tutorials and only once.
		if (AlreadyShowed(new int[] { 10101, 10102, 10103, 10104 }) && !AlreadyShowed(10105))
		{
			System.Action onFinishScenario = () =>
			{
				onFinish();

				Tutorial_OnFinishAllTutorials();
			};
			StartScenario(10105, onFinish: onFinishScenario);

			return true;
		}
		return false;
	}

	private static void Tutorial_OnFinishAllTutorials()
	{
	}

	//-----------------------

	/// <summary>
	/// シナリオ再生(VS専用)．
	/// attention: 非同期処理終了を待たず、呼び出し元で追加処理を続けてしまう
	/// </summary>
	public static bool StartScenarioInScene(
	  int scenarioId, bool once = false, bool test = false, System.Action<bool> onTransit = null, System.Action onFinish = null)
	{
		// An invalid id is logged, then falls through to the not-started path below.
		if (!IsValidScenarioId(scenarioId))
		{
			UnityEngine.Debug.LogError("Invalid Scenario ID: " + scenarioId);
		}

		// With once false, any valid id plays; with once true, the id must also be unplayed.
		if (IsValidScenarioId(scenarioId)
		  && (!once || (once && !AlreadyShowed(scenarioId))))
		{
			// Run on GameManager because this method is static and no VsScenario instance may
			// exist yet.
			GameManager.StartCoroutine(DoStartScenarioInScene(scenarioId, test, onTransit, onFinish));
			return true;
		}

		// When nothing starts, onFinish is still called at once, so callers go on the same way in
		// both cases.
		onFinish?.Invoke();

		return false;
	}

	static IEnumerator DoStartScenarioInScene(int scenarioId, bool test, System.Action<bool> onTransit, System.Action onFinish)
	{
		// Input is locked for the whole fade-out, prefab load and fade-in.
		InputCanceler.SetActive(true);
		InputCanceler.isLock = true;

		bInScene = true;
		VsScenario.scenarioId = scenarioId;
		bTest = test;
		// Wraps the caller's callbacks so the single onFinish call in DoExitScenario starts the
		// closing coroutine.
		VsScenario.onFinish = () =>
		{
			GameManager.StartCoroutine(DoEndScenarioInScene(onTransit, onFinish));
		};

		// Sceneが非表示になるのでここで
		DrawUtil.SetScreenMaskFull();

		float fadeOutTime = SceneChangeEffect.FadeOut(SceneManager.TransitionType.slideLeft);
		yield return new UnityEngine.WaitForSeconds(fadeOutTime);

		// onTransit(true) runs while the screen is faded out, paired with onTransit(false) in
		// DoEndScenarioInScene.
		onTransit?.Invoke(true);

		// An instance left from an earlier run is reused.
		if (_instanceVsSceneFromPrefab == null)
		{
			UnityEngine.GameObject prefab = UnityEngine.Resources.Load("Prefab/vsScenario") as UnityEngine.GameObject;
			if (prefab != null)
			{
				_instanceVsSceneFromPrefab = UnityEngine.GameObject.Instantiate(prefab) as UnityEngine.GameObject;
				_instanceVsSceneFromPrefab.name = "vsScenarioInScene";
			}
			else
			{
				UnityEngine.Debug.LogError("Not Find Prefab: vsScenario");
			}
		}
		// The VsScenario on the prefab then runs OnEnable, whose DoOnEnable sets
		// SceneManager.IsPauseTransit while the atlas loads; the loop below waits for that.
		_instanceVsSceneFromPrefab.SetActive(true);

		while (SceneManager.IsPauseTransit) yield return null;

		float fadeInTime = SceneChangeEffect.FadeIn(SceneManager.TransitionType.slideLeft);
		yield return new UnityEngine.WaitForSeconds(fadeInTime);

		InputCanceler.isLock = false;
		InputCanceler.SetActive(false);
	}

	/// <summary>
	/// シーンに表示しているシナリオの終了．基本的に上記の関数から呼ばれることを想定
	/// </summary>
	static IEnumerator DoEndScenarioInScene(System.Action<bool> onTransit, System.Action onFinish)
	{
		// Fades out, calls onTransit(false), fades back in, then unlocks input and calls onFinish,
		// in that order.
		InputCanceler.SetActive(true);
		InputCanceler.isLock = true;

		float fadeOutTime = SceneChangeEffect.FadeOut(SceneManager.TransitionType.slideLeft);
		yield return new UnityEngine.WaitForSeconds(fadeOutTime);

		// 現状は文字通り、シナリオ表示前に戻すのみ、この中からTransitが呼ばれるのは未検証
		onTransit?.Invoke(false);

		float fadeInTime = SceneChangeEffect.FadeIn(SceneManager.TransitionType.slideLeft);
		yield return new UnityEngine.WaitForSeconds(fadeInTime);

		bInScene = false;

		InputCanceler.isLock = false;
		InputCanceler.SetActive(false);

		// onFinish runs before the instance is removed. This coroutine runs on GameManager, so
		// removing the instance does not stop it.
		onFinish?.Invoke();

		if (_instanceVsSceneFromPrefab != null)
		{
			// The field is cleared and the object is hidden at once; Unity's Destroy takes effect
			// at the end of the frame.
			UnityEngine.GameObject instGo = _instanceVsSceneFromPrefab;
			_instanceVsSceneFromPrefab = null;

			instGo.SetActive(false);

			Destroy(instGo);
		}
	}

	// シナリオを見てないなら再生する（END到達時になるべくよばれるべき）
	public static bool StartScenarioIfNotShowed(int scenarioId, bool test = false, System.Action onFadeOut = null, System.Action onFinish = null)
	{
		// Requires a valid id that is not in the history yet.
		if (IsValidScenarioId(scenarioId) && !AlreadyShowed(scenarioId))
		{
			StartScenario(scenarioId, test: test, onFadeOut: onFadeOut, onFinish: onFinish);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Stores the request in static fields, locks input and transits to the scenario scene. The
	/// rows are loaded later, when the scene's component runs Setup.
	/// </summary>
	public static void StartScenario(int scenarioId, bool test = false, bool bNetworkSync = false, System.Action onFadeOut = null, System.Action onFinish = null)
	{
		if (!IsValidScenarioId(scenarioId))
		{
			UnityEngine.Debug.LogError("Invalid Scenario ID: " + scenarioId);
			return;
		}
		VsScenario.scenarioId = scenarioId;
		bTest = test;
		VsScenario.onFinish = onFinish;

		InputCanceler.SetActive(true);
		InputCanceler.isLock = true;

		// Runs when the new scene has faded in, releasing the lock set just above.
		System.Action onFadeIn = () =>
		{
			InputCanceler.isLock = false;
			InputCanceler.SetActive(false);
		};
		SceneManager.Transit("VGoToVsScenario", bNetworkSync, onFadeOut, null, onFadeIn);
	}

	/// <summary>
	/// Does nothing when no instance has registered itself.
	/// </summary>
	public static void SetupScenario()
	{
		if (Instance != null)
		{
			Instance.Setup();
		}
	}

	//-----------------------

	public static void Init()
	{
		LoadScenarioHistory();
	}

	/// <summary>
	/// Gathers the four balloon slots and the narrator, enemy and render-icon widgets, and starts
	/// them all hidden.
	/// </summary>
	void Awake()
	{
		if (!bInScene)
		{
			Instance = this;
		}

		UnityEngine.GameObject panel = gameObject.FindChild("Camera/Anchor/Panel");

		for (int i = 0; i < Fukidashi.Length; i++)
		{
			// GameObject.Find searches the whole scene by name and returns only active objects.
			UnityEngine.GameObject fukidashi = UnityEngine.GameObject.Find(string.Format("ScenarioFukidashi{0}", i));

			this.Fukidashi[i].root = fukidashi;
			this.Fukidashi[i].fukidashi = fukidashi.FindChild("Fukidashi");
			this.Fukidashi[i].icon = fukidashi.FindChild("Icon");
			this.Fukidashi[i].text = fukidashi.FindChild("Text");
			this.Fukidashi[i].fukidashiSprite = fukidashi.GetComponent<UISprite>("Fukidashi");
			this.Fukidashi[i].fukidashiSprite.alpha = 0f;
			this.Fukidashi[i].iconSprite = fukidashi.GetComponent<UISprite>("Icon");
			this.Fukidashi[i].iconSprite.alpha = 0f;
			this.Fukidashi[i].textLabel = fukidashi.GetComponent<UILabel>("Text");
			this.Fukidashi[i].textLabel.alpha = 0f;
		}

		charaCamera = gameObject.GetComponent<UnityEngine.Camera>("CameraChara");
		charaCamera.gameObject.SetActive(false);

		// The avatar render is shown through a texture under slot 0's icon.
		renderIcon = panel.GetComponent<UITexture>("Fukidashi0/ScenarioFukidashi0/Icon/RenderIcon");
		renderIcon.gameObject.SetActive(false);

		naBase = panel.FindChild("NA/NaBase");
		naBase.GetComponent<UISprite>().alpha = 0.0f;

		naLabel = panel.FindChild("NA/NaLabel");
		naLabel.GetComponent<UILabel>().alpha = 0.0f;

		enemy = panel.FindChild("Enemy");
		DrawUtil.HideWithChildren(enemy);

		enemyImage = enemy.FindChild("EnemyImage");
		enemyImageTex = enemyImage.GetComponent<UITexture>();

		bActive = false;
	}

	void OnEnable()
	{
		StartCoroutine(DoOnEnable());
	}

	IEnumerator DoOnEnable()
	{
		ProgressBar.SetValue(1f);

		// The pause flag stays set while the atlas loads, so a waiting transit does not fade in
		// before the sprites exist.
		SceneManager.IsPauseTransit = true;
		yield return DrawUtil.LoadAssetBundledAtlas("vsScenarioChara");
		SceneManager.IsPauseTransit = false;

		DrawUtil.LoadCoveredTexture("vsCpuIntro");

		// Runs after the atlas load, because UpdateIcon takes sprites from that atlas.
		Setup();
	}

	void OnDisable()
	{
		// Releases the texture and atlas loaded in DoOnEnable.
		DrawUtil.UnloadCoveredTexture("vsCpuIntro");
		DrawUtil.UnloadAssetBundledAtlas("vsScenarioChara");
		if (resetTmpPlayerModels)
		{
			ModelManager.UnloadTmpPlayerModels();
		}
	}

	/// <summary>
	/// Hides the menu header and background effects, picks the rows to play, requests an avatar
	/// render for the icon, and shows the first row before enabling clicks.
	/// </summary>
	void Setup()
	{
		bActive = false;

		MenuHeader.HidePlayerStatus();
		MenuHeader.HideHeader();
		BgManager.SetBurn(false);
		BgManager.Hide();

		// 性別を確認して適切なシナリオを再生する
		int playScenarioId = scenarioId;
		// In test mode, or for male avatars, the requested id is played as is. For example, a
		// female player asking for 10101 gives 10101 / 10000 == 1, so 20101 is tried and played if
		// it exists. An id such as 20101 gives 2 and is left unchanged.
		if (!bTest && GameManager.playerVs.GetAvatarSex() == AvatarSex.Female) // 女性
		{
			// 1XXXXは男性、2XXXXは女性
			if ((scenarioId / 10000) == 1) // 1成分を調べて 1なら女性用を再生する
			{
				int femaleScenarioId = scenarioId + 10000;
				if (IsValidScenarioId(femaleScenarioId))
				{
					playScenarioId = femaleScenarioId;
				}
				// 替え分がない場合男性用
			}
		}
		scenario = GetScenarios(playScenarioId).ToArray();

		scenarioIndex = 0;

		// Frees any render texture from an earlier run before requesting a new one.
		ReleaseRenderTexture();

		// キャラクター描画
		System.Func<ModelManager.PlayerModel> createPlayerModel = () =>
		{
			// アバター設定の取得
			ModelManager.PlayerModel.Param paramPlayer;
			{
				if (GameManager.playerVs.GetAvatarSlotNum() == 0)
				{
					paramPlayer = ModelManager.PlayerModel.Param.DefaultParam();
				}
				else
				{
					paramPlayer = ModelManager.PlayerModel.Param.ParamFromAvatarVs(GameManager.playerVs.Avatars[0], false);  // 送信前の判定部を使う
				}
			}

			charaCamera.gameObject.SetActive(true);
			ModelManager.PlayerModel playerModel = ModelManager.GetTmpPlayer();
			playerModel.Setup(paramPlayer, false, () => playerModel.ShowAndDefaultPose(charaCamera.gameObject, "avatar"));

			return playerModel;
		};
		// Receives the rendered texture and keeps it in renderIconTexture until
		// ReleaseRenderTexture destroys it. The model and camera are needed only for the render,
		// so they are dropped here.
		System.Action<UnityEngine.GameObject, UnityEngine.RenderTexture> doNextAction = (o, rt) =>
		{
			renderIcon.gameObject.SetActive(true);
			renderIconTexture = rt;
			renderIcon.SetTexture(renderIconTexture);

			ModelManager.GetTmpPlayer().Unload();
			charaCamera.gameObject.SetActive(false);
		};
		VsRenderManager.RequestRender(renderIcon.gameObject, 256, charaCamera, true, requestMode: VsRenderManager.RequestMode.Normal,
		  onSetup: createPlayerModel, onFinish: doNextAction);
		resetTmpPlayerModels = true;

		naIsEnable = false;
		nantekiIsEnable = false;
		// The first row shows immediately, so the first click shows the second row.
		StateUpdate();

		bActive = true;
	}

	/// <summary>シナリオBGM再生．</summary>
	void PlayBgm()
	{
		// The bgm column is offset by one from the Musics values: a cell v plays the track whose
		// value is v - 1. A value matching neither case leaves the current music playing.
		switch (scenario[scenarioIndex].bgm - 1)
		{
			case (int)MusicPlayer.Musics.BattleIntro:
				MusicPlayer.Play(MusicPlayer.Musics.BattleIntro); break;
			case (int)MusicPlayer.Musics.Scenario:
				MusicPlayer.Play(MusicPlayer.Musics.Scenario); break;
		}
	}

	/// <summary>ボタン入力時の処理．</summary>
	void OnClick()
	{
		if (!bActive)
		{
			return;
		}

		// Once every row is shown, a click exits instead.
		if (scenarioIndex < scenario.Length)
		{
			StateUpdate();
			GameManager.PlaySFX("se_sys_fukidasi");
		}
		else
		{
			ExitScenario();
		}
	}

	/// <summary>テキストを次へ送る．</summary>
	void StateUpdate()
	{
		// Also covers a scenario with no rows, where the first call only logs.
		if (scenarioIndex >= scenario.Length)
		{
			UnityEngine.Debug.LogWarning("Invalid index: " + scenarioIndex + "/" + scenario.Length);
			return;
		}

		ScenarioVs scenarioVs = scenario[scenarioIndex];
		// Narrator rows are either "NA" rows or enemy rows.
		bool isEnableNarrator = scenarioVs.IsNA() || scenarioVs.IsNanteki();

		// ナレーターの切り替え処理
		if (!isEnableNarrator && naIsEnable)
		{
			DrawUtil.FadeOut(naLabel, 0);
			naIsEnable = false;
		}

		// 敵の切り替え
		if (!scenarioVs.IsNanteki() && nantekiIsEnable)
		{
			DrawUtil.FadeOutWithChildren(enemy, 1.0f, 0.3f, 0.0f);
			UpdateIcon(3, string.Empty);
			UpdateMessage(3, string.Empty, 2);
			nantekiIsEnable = false;
		}

		PlayBgm();

		// 背景イメージの設定
		BgManager.SetBg(scenarioVs.sceneId);

		// フキダシの設定
		if (!isEnableNarrator)
		{
			UpdateIcon(0, scenarioVs.name0);
			UpdateIcon(1, scenarioVs.name1);
			UpdateIcon(2, scenarioVs.name2);
			UpdateMessage(0, scenarioVs.message0, scenarioVs.level0);
			UpdateMessage(1, scenarioVs.message1, scenarioVs.level1);
			UpdateMessage(2, scenarioVs.message2, scenarioVs.level2);
		}
		else    // ナレーター
		{
			naLabel.GetComponent<UILabel>().text = GetDispText(scenarioVs.message0);
			naLabel.transform.localPosition = UnityEngine.Vector3.zero;
			// The first row appears instantly; later narrator rows fade in.
			if (scenarioIndex == 0)
			{
				DrawUtil.Show(naLabel);
			}
			else
			{
				DrawUtil.FadeIn(naLabel, 0);
			}

			// ナレーターが敵
			if (scenarioVs.IsNanteki())
			{
				// Enemy rows move the label 28 units down and show name1 and message1 in slot 3 at
				// balloon level 2.
				naLabel.transform.localPosition = new UnityEngine.Vector3(0, -28, 0);
				UpdateIcon(3, scenarioVs.name1);
				UpdateMessage(3, scenarioVs.message1, 2);
				ChangeEnemyTexture(scenarioVs.unityName);
				DrawUtil.FadeInWithChildren(enemy, 1.2f, 0.2f, 0.4f, UITweener.Method.EaseOutBack);
				nantekiIsEnable = true;

				GameManager.PlaySFX("se_battle_teki");
				InputCanceler.SetActive(1.0f); //アニメーションの時間を調節するために強制ロックをかける
			}

			naIsEnable = true;
			// Only slots 0 to 2 are hidden, so slot 3 stays visible on enemy rows.
			DeleteFukidashiAll();
		}

		scenarioIndex++;
	}

	/// <summary>
	/// アイコンを表示．
	/// </summary>
	void UpdateIcon(int idx, string charaName)
	{
		string iconName = string.Empty;
		if (!string.IsNullOrEmpty(charaName))
		{
			switch (charaName)
			{
				case "None": iconName = null; break;
				case "NA": iconName = null; break;
				case "Player": iconName = "125_EventBNC_Player_01"; break;
				default: iconName = charaName; break;
			}
		}

		if (!string.IsNullOrEmpty(iconName))
		{
			Fukidashi[idx].iconSprite.atlas = DrawUtil.GetAssetBundledAtlas("vsScenarioChara");
			Fukidashi[idx].iconSprite.spriteName = iconName;
			TweenAlpha.Begin(Fukidashi[idx].icon, 0.3f, 1.0f);
		}
		else
		{
			TweenAlpha.Begin(Fukidashi[idx].icon, 0.3f, 0.0f);
		}
	}

	/// <summary>
	/// 表示するテキストを取得．入力テキストを加工して返す．
	/// </summary>
	/// <param name="text">変換前テキスト．</param>
	/// <returns>加工テキスト．</returns>
	private string GetDispText(string text)
	{
		// Replaces every "<username>" in the text with the player's name.
		return text.Replace("<username>", GameManager.playerVs.GetName());
	}

	/// <summary>テキストフキダシ表示内容を更新．</summary>
	void UpdateMessage(int idx, string message, int level)
	{
		// A copy of the struct, but its members are object references, so changes made through it
		// reach the shown widgets.
		ScenarioFukidashi fukidashi = Fukidashi[idx];

		if (!string.IsNullOrEmpty(message))
		{
			// "↓" leaves the balloon's sprite, text and alpha untouched.
			if (message != "↓")
			{
				// The row's level picks the balloon sprite, for example level 2 gives
				// "025_EventBalloon3".
				fukidashi.fukidashiSprite.spriteName = FukidashiSpriteList[level];
				fukidashi.textLabel.text = GetDispText(message);

				// 点滅対策
				fukidashi.fukidashi.GetComponent<UISprite>().alpha = 0.0f;
				fukidashi.text.GetComponent<UILabel>().alpha = 0.0f;
				TweenAlpha.Begin(fukidashi.fukidashi, 0.3f, 1.0f);
				TweenAlpha.Begin(fukidashi.text, 0.3f, 1.0f);
			}
		}
		else
		{
			TweenAlpha.Begin(fukidashi.fukidashi, 0.3f, 0.0f);
			TweenAlpha.Begin(fukidashi.text, 0.3f, 0.0f);
		}
	}

	/// <summary>
	/// withNanteki also hides slot 3, which exiting needs.
	/// </summary>
	void DeleteFukidashiAll(bool withNanteki = false)
	{
		int start = 0;
		int end = withNanteki ? 4 : 3;
		for (int i = start; i < end; ++i)
		{
			TweenAlpha.Begin(Fukidashi[i].icon, 0.3f, 0.0f);
			TweenAlpha.Begin(Fukidashi[i].fukidashi, 0.3f, 0.0f);
			TweenAlpha.Begin(Fukidashi[i].text, 0.3f, 0.0f);
		}
	}

	public void SkipButtonClick()
	{
		ExitScenario();
	}

	public void ExitScenario()
	{
		StartCoroutine(DoExitScenario());
	}

	/// <summary>
	/// Records the requested id, fades everything out, waits 0.3 s to match the balloon tweens,
	/// then frees the textures before handing over.
	/// </summary>
	IEnumerator DoExitScenario()
	{
		bActive = false;

		// シナリオ終了処理
		SaveScenarioHistory(scenarioId);
		DeleteFukidashiAll(true);
		DrawUtil.FadeOut(naLabel, 0);
		if (nantekiIsEnable)
		{
			DrawUtil.FadeOutWithChildren(enemy, 1.0f, 0.1f, 0);
		}

		yield return new UnityEngine.WaitForSeconds(0.3f);
		ReleaseRenderTexture();
		ReleaseEnemyTexture();

		GameManager.PlaySFX("se_sys_back");

		bTest = false;
		// The callback is cleared before it is called, so a scenario started from inside it can
		// set its own callback.
		if (onFinish != null)
		{
			System.Action callback = onFinish;
			onFinish = null;

			// 次のシーンに推移する場合、transitの前呼び出し前までにはreturnされているはずの作り．
			// このオブジェクトはもうすぐ破棄されるので，注意して作ること
			callback();
		}
		else
		{
			SceneManager.Transit("VGoToTopMenu");
		}
	}

	/*----- AssetManaged -----*/
	void ReleaseRenderTexture()
	{
		// イメージに設定したテクスチャーの削除
		if (renderIcon != null)
		{
			renderIcon.SetTexture(null);
		}
		if (renderIconTexture != null)
		{
			Destroy(renderIconTexture);
			renderIconTexture = null;
		}
	}

	/*----- ResourceLoad -----*/
	void ReleaseEnemyTexture()
	{
		enemyImageTex.SetTexture(null);
		if (texEnemy != null)
		{
			ResourceManager.UnloadResourceByObject(texEnemy);
			texEnemy = null;
		}
	}

	void ChangeEnemyTexture(string unityName)
	{
		ReleaseEnemyTexture();
		// The path comes from column 14; for example, unityName "X" loads "CutIn/007_CutIn_X".
		texEnemy = ResourceManager.LoadResource("CutIn/007_CutIn_" + unityName).obj as UnityEngine.Texture2D;
		enemyImageTex.SetTexture(texEnemy);
	}

	/// <summary>
	/// Static, so the loaded cut-in is shared by every instance until it is released.
	/// </summary>
	static UnityEngine.Texture2D texEnemy = null;
}
