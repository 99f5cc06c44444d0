/*
 * Builds a debug screen whose buttons are described by one static table of Menu entries; each
 * entry pairs a label with a click action and an optional hook that redraws its label from live
 * state. Awake stores the instance, then creates one button per entry, stacked vertically, from
 * one of two prefabs depending on whether the entry takes text input. OnEnable reapplies the scene
 * header, background and music and refreshes every label, so toggles and progress fields show
 * current values when the screen reappears. Actions edit player, network, event and preference
 * state through static managers, and several then push the change to the server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Unity component for the debug screen; it expects a GameObject named "SettingButtonsPanel" to
/// exist when Awake runs.
/// </summary>
public class _DebugSettings : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so static menu lambdas, such as the scenario callback, can call the instance
    /// method SetupScene.
    /// </summary>
    private static _DebugSettings Instance;

    /// <summary>
    /// Prefab for entries whose hasInput is false; the other prefab is used when hasInput is true.
    /// </summary>
    public GameObject settingButtonPrefab;
    public GameObject settingButtonWithTextFieldPrefab;

    /// <summary>
    /// One debug button: its label text, the click action, an optional label-refresh hook and the
    /// UI pieces found on the instantiated prefab.
    /// </summary>
    private class Menu
    {
        public string name;
        public bool hasInput;
        public GameObject go;
        public UILabel label;
        public UIInput input;
        /// <summary>
        /// Handed to the SettingsButton component in Setup; it runs the action, then Update, so the
        /// label reflects any state the action changed.
        /// </summary>
        public Action<string> onClick;
        /// <summary>
        /// Optional hook that runs after the label is reset to name and may overwrite it, for
        /// example with ON/OFF or a progress number.
        /// </summary>
        private Action<Menu> update;

        /// <summary>
        /// The update hook defaults to null and hasInput to false, so most entries need only a name
        /// and an action.
        /// </summary>
        public Menu(string name, Action<Menu> action, Action<Menu> update = null, bool hasInput = false)
        {
            this.name = name;
            this.hasInput = hasInput;
            this.update = update;
            // The string parameter is ignored; the closure captures this Menu so the action can
            // read its input field.
            this.onClick = (n) =>
            {
                action(this);
                Update();
            };
        }

        /// <summary>
        /// Setup must have run first, because label is only assigned there.
        /// </summary>
        public void Update()
        {
            label.text = name;
            if (update != null)
            {
                update(this);
            }
        }

        /// <summary>
        /// Binds this entry to a freshly instantiated button; the UILabel and UIInput are the first
        /// found among the object's children, and input may be null on the plain prefab.
        /// </summary>
        public void Setup(GameObject go)
        {
            this.go = go;
            label = go.GetComponentInChildren<UILabel>();
            input = go.GetComponentInChildren<UIInput>();
            // Adds the component by type name, then fetches it by type to attach the click
            // handler.
            go.AddComponent("SettingsButton");
            go.GetComponent<SettingsButton>().onClick = onClick;
            Update();
        }
    }

    /// <summary>
    /// Not stored in this class: get and set go through GameManager's prefs helpers under a fixed
    /// key, so the value outlives the screen.
    /// </summary>
    public static bool DisableRootTableLoad
    {
        get { return GameManager.PrefsGetBool("Debug:AssetBundle:DisableEquipmentTableLoad"); }
        set { GameManager.PrefsSet("Debug:AssetBundle:DisableEquipmentTableLoad", value); }
    }

    public static bool DisableWordBookLoad
    {
        get { return GameManager.PrefsGetBool("Debug:AssetBundle:DisableWordBookLoad"); }
        set { GameManager.PrefsSet("Debug:AssetBundle:DisableWordBookLoad", value); }
    }

    /// <summary>
    /// Buttons go 140 units apart, starting at y = 160: entry 0 at 160, entry 1 at 20, entry 3 at
    /// -260. The parent is set before the local transform values so that they are relative to the
    /// panel.
    /// </summary>
    private void BuildDebugButtons()
    {
        GameObject settingButtonsPanel = GameObject.Find("SettingButtonsPanel");
        for (int i = 0; i < Menus.Length; i++)
        {
            GameObject go = Instantiate(Menus[i].hasInput ? settingButtonWithTextFieldPrefab : settingButtonPrefab) as GameObject;
            go.transform.parent = settingButtonsPanel.transform;
            go.transform.localPosition = new Vector3(0, 160 + (-140) * i, 0);
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            Menus[i].Setup(go);
        }
    }

    /// <summary>
    /// Instance is assigned before the buttons are built, so any menu callback that runs later can
    /// reach it.
    /// </summary>
    void Awake()
    {
        _DebugSettings.Instance = this;
        BuildDebugButtons();
    }

    /// <summary>
    /// Also called when a scenario started from this screen finishes, to restore the header,
    /// background and music.
    /// </summary>
    void SetupScene()
    {
        MenuHeader.ShowPlayerStatus();
        MenuHeader.ShowHeader(true, true);
        MenuHeader.SetHeader("017_MenuLabel_ETC");
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
        BgManager.SetBg(BgManager.CommonBg.fire);
        MusicPlayer.Play(MusicPlayer.Musics.TopMenu);
    }

    /// <summary>
    /// Unity calls Awake before OnEnable, so every Menu has its label by the time Update runs here.
    /// </summary>
    void OnEnable()
    {
        MenuHeader.headerIsEnable = false;
        SetupScene();
        for (int i = 0; i < Menus.Length; i++)
        {
            Menus[i].Update();
        }
    }

    /// <summary>
    /// Leaves through a scene transition and disables the header flag, as OnEnable does.
    /// </summary>
    void BackButtonClick()
    {
        SceneManager.Transit("VGoToTopMenu");
        InputCanceler.SetActiveInTransit();
        MenuHeader.headerIsEnable = false;
    }

    /// <summary>
    /// Static, so the last scenario id entered survives the screen being rebuilt; the scenario
    /// entry's update hook resets it to this default when it is no longer valid.
    /// </summary>
    static int scenarioId = 10101;

    /// <summary>
    /// Array order sets both creation order and vertical position of the buttons. Being static, the
    /// same Menu objects are re-bound by Setup on each Awake.
    /// </summary>
    static Menu[] Menus = new Menu[]
    {
		new Menu("定義済み装備品リスト", (n) =>
				{
				AllItemList.isDebug = true;
				SceneManager.Transit("VGoToAllItemList");
				InputCanceler.SetActiveInTransit();
},
        null, false),

        new Menu("アイテム：全てゲット",(n) =>
        {
            var ids = ItemManager.GetAllItemIds();
            foreach(var id in ids)
            {
                GameManager.player.AddItem(id);
            }
            NetworkManager.SetItems();
        },
        null, false),

        new Menu("対戦装備：全ゲット（非保存）",(n) =>
        {
            // Each added equip gets its own key counting up from here: three ids yield keys
            // 10000000, 10000001 and 10000002. No network call follows, unlike the coin and gem
            // entries.
            int key = 10000000;
            var ids = EquipmentManager.GetAllIds();
            foreach(var id in ids)
            {
                GameManager.playerVs.AddEquip(new PlayerVs.Equip { id = key, eid = id });
                key += 1;
            }
        },
        null, false),

        new Menu("コイン：+100000",(n) =>
        {
            // Changes the local value, then SetStatus pushes the status to the server.
            GameManager.player.status.coins += 100000;
            NetworkManager.SetStatus();
        },
        null, false),

        new Menu("コイン：+10億",(n) =>
        {
            GameManager.player.status.coins += 1000000000;
            NetworkManager.SetStatus();
        },
        null, false),

        new Menu("コイン：0",(n) =>
        {
            // Zeroes through the value member instead of replacing the coins object.
            GameManager.player.status.coins.value = 0;
            NetworkManager.SetStatus();
        },
        null, false),

		new Menu("ダイヤ：+1000",(n) =>
		{
			// Gems are changed on both the player and the versus player before one status push.
			GameManager.player.status.gems += 1000;
			GameManager.playerVs.status.gems += 1000;
			NetworkManager.SetStatus();
		},
		null, false),

		new Menu("ダイヤ：+100",(n) =>
		{
			GameManager.player.status.gems += 100;
			GameManager.playerVs.status.gems += 100;
			NetworkManager.SetStatus();
		},
		null, false),

        new Menu("ダイヤ：+1",(n) =>
        {
            GameManager.player.status.gems += 1;
            GameManager.playerVs.status.gems += 1;
            NetworkManager.SetStatus();
        },
        null, false),

        new Menu("ダイヤ：-1",(n) =>
        {
            GameManager.player.status.gems -= 1;    // 減らしてみる
            GameManager.playerVs.status.gems -= 1;  // 減らしてみる
            NetworkManager.SetStatus();
        },
        null, false),

        new Menu("ダイヤ：0",(n) =>
        {
            // Both gem counts are cleared through their value members before the status push.
            GameManager.player.status.gems.value = 0;
            GameManager.playerVs.status.gems.value = 0;
            NetworkManager.SetStatus();
        },
        null, false),

        new Menu("攻撃力：+100",(n) =>
        {
            GameManager.player.status.strength += 100;
        },
        null, false),

        new Menu("持込Item：減る",(n) =>
        {
            // Setting bFreeItem here to false and in the next entry to true switches it either
            // way.
            GameManager.bFreeItem = false;
        },
        null, false),

        new Menu("持込Item：減らない",(n) =>
        {
            GameManager.bFreeItem = true;
        },
        null, false),

        new Menu("SESSION-KEY",(n) =>
        {
            MessageDialog.OneButton("SESSION-KEY", NetworkManager.GetSessionKey());
        },
        null, false),

        new Menu("タイアウトまで1秒",(n) =>
        {
            NetworkManager.TIMEOUT = 1;
        },
        null, false),

        new Menu("タイアウトまで10秒",(n) =>
        {
            NetworkManager.TIMEOUT = 10;
        },
        null, false),

        new Menu("強制タイアウトさせる",(n) =>
        {
            // The delay is computed from TIMEOUT at click time: with TIMEOUT 10 it is 11, so a
            // later TIMEOUT change does not move it.
            NetworkManager.SetDelayTime(NetworkManager.TIMEOUT + 1);
        },
        null, false),

        new Menu("強制タイアウトさせない",(n) =>
        {
            NetworkManager.SetDelayTime(0);
        },
        null, false),

        new Menu("LINE test",(n) =>
        {
            // The message text is escaped before it is appended as a query string.
            Application.OpenURL("http://line.me/R/msg/text/?" + WWW.EscapeURL("LINEのテスト"));
        },
        null, false),

        new Menu("全データを再DL（要再起動）",(n) =>
        {
			// Passes true to both clear calls, unlike the next entry, which clears resources with
			// the default argument and keeps the dictionary.
			Dictionary.Uninitialize(true);
			ResourceManager.ResourcesAllClear(true);
			SceneManager.GoToBoot();
        },
        null, false),

        new Menu("AssetBundleDL（追加時のみ）",(n) =>
        {
			ResourceManager.ResourcesAllClear();
			SceneManager.GoToBoot();
        },
        null, false),

        new Menu("ユーザを初期状態に戻す",(n) =>
        {
			// InitPlayer runs only from the dialog callback, not on the click itself.
			MessageDialog.TwoButton("確認", "初期状態に戻します。\nよろしいですか？",
				"OK", "Cancel", () =>
				{
					NetworkManager.InitPlayer();
				});
        },
        null, false),

        new Menu("新規ユーザ(データ引き継ぎ)",(n) =>
        {
			MessageDialog.TwoButton("確認", "ローカルのデータは消えて\nしまいます。よろしいですか？",
				"OK", "Cancel", () =>
				{
					// Wipes every PlayerPrefs key for the app, then opens the critical error
					// dialog.
					PlayerPrefs.DeleteAll();
					MessageDialog.Open("dlgErrorCritical");
				});
        },
        null, false),

        new Menu("ダイヤ購入情報の削除（消費）",(n) =>
        {
			InAppBilling.ConsumeProducts();
        },
        null, false),

        new Menu("チュートリアル初期化",(n) =>
        {
            Tutorial.DeleteTutorialPref();
        },
        null, false),

		new Menu("シナリオ初期化",(n) =>
		{
            VsScenario.ClearScenarioHistory();
		},
        null, false),

		new Menu("導入シナリオを見たことにする",(n) =>
		{
            VsScenario.ForceSetClearedTutorialScenarioHistory();
		},
        null, false),

		new Menu("ログインボーナス初期化",(n) =>
		{
			GameManager.PrefsDeleteKey("LoginBonus:Description");	// 先生手帳
			GameManager.PrefsDeleteKey("LoginBonus:Times");			// ログイン日数
			// Moves the stored date back one day unless it is the 1st: the 15th becomes the 14th,
			// while the 1st stays unchanged.
			if (GameManager.lastLoginBonusDateTime.Day > 1) {
				GameManager.lastLoginBonusDateTime = GameManager.lastLoginBonusDateTime.AddDays(-1);	// ログイン時間を１日前にする
			}
		},
        null, false),

        new Menu("Crash Report",(n) =>
        {
			// Sends a handled exception to the crash reporter without throwing it.
			Bugsnag.Notify(new InvalidOperationException("Non-fatal"));
        },
        null, false),

        new Menu("対戦版しりとりログテスト", (n) =>
        {
            var fakeWordInfo = new WordInfo[]
            {
                new WordInfo("しゃらんきゅー", 0, 1, 1000, 1000, 1, "シャ乱Q", true),
                new WordInfo("いんたーねっとかふぇ", 0, 1, 1000, 1000, 1, "インターネットカフェ", true),
                new WordInfo("ひのきぶたい", 0, 1, 1000, 1000, 1, "桧舞台", true),
                new WordInfo("ほとぼり", 0, 1, 1000, 1000, 1, "ほとぼり", true),
                new WordInfo("がくもんのすすめ", 0, 1, 1000, 1000, 1, "学問ノススメ", true),
            };
            // The fake log uses the player as its own opponent, so both sides refer to the same
            // data.
            GameManager.enemyVs = GameManager.playerVs;
            var logs = new List<BattleSequence>();
            for (int i = 0; i < fakeWordInfo.Length; i++)
            {
                // Turns alternate by index: 0, 2 and 4 are Player, 1 and 3 are Enemy.
                var log = new BattleSequence(i % 2 > 0 ? BattleSequence.Actor.Enemy : BattleSequence.Actor.Player, GameManager.playerVs, GameManager.enemyVs, fakeWordInfo[i]);
                logs.Add(log);
            }

            LogDialogVs.Show(logs);
            // The header back button now closes the log instead of leaving the screen.
            MenuHeader.SetBackButtonDelegate(LogDialogVs.CloseBattleLog);
        }, null, false),

        new Menu("バトル結果テスト", (n) => {
            // The debug flag is set before the previous status is saved and the result is shown.
            BattleResult._debug = true;
            BattleResult.result.SavePrevStatusForResult();
            var battleResult = GameObject.Find("battleResult").GetComponent<BattleResult>();
            battleResult.Show(() =>
            {
                battleResult.Hide();
                MenuHeader.ShowHeader(true, true);
                MenuHeader.ShowPlayerStatus();
            });
        }, null, false),

		new Menu("シナリオ開始", (n) => {
			// Reads the digits typed into this entry's input field.
			var text = n.input.label.text;
            // Scenario data is reloaded before the id is validated, so validation uses current
            // data.
            VsScenario.ReloadScenarioData();
			int scid;
            if (Int32.TryParse(text, out scid)
                && VsScenario.IsValidScenarioId(scid)) {
                scenarioId = scid;
                var settingsButtonsPanel = GameObject.Find("SettingButtonsPanel");
                // The callback gets true when the scenario starts, which hides the button panel,
                // and false when it ends, which restores the scene and shows the panel.
                VsScenario.StartScenarioInScene(scenarioId, false, true, (onStart) => {
                    if (onStart) {
                        settingsButtonsPanel.Hide();
                    } else {
                        Instance.SetupScene();
                        settingsButtonsPanel.Show();
                    }
                }, () => {});
			}
		}, (n) => {
            // Runs on every label refresh and writes the remembered id into the input field,
            // falling back to 10101 if it is invalid.
            if (!VsScenario.IsValidScenarioId(scenarioId)) {
                scenarioId = 10101;
            }
            n.input.label.text = scenarioId.ToString();
		}, true),

        new Menu("先生セリフテスト",(n) =>
        {
            SceneManager.Transit("VGoToScenarioMessageTest");
            InputCanceler.SetActiveInTransit();
        },
        null, false),

        new Menu ("ガチャデバッグ（1連）", (n) => {
            // One equip and an empty item dictionary are set before the gacha scene opens.
            GachaVs.SetGetEquips (GetRandomEquips (1));
            GachaVs.SetGetItems (new Dictionary<int, int> ());
            SceneManager.Transit ("VGoToGachaVs");
            InputCanceler.SetActiveInTransit ();
        }, null, false),

        new Menu ("ガチャデバッグ（5連+）", (n) => {
			// Takes the first five equips from GetRandomEquips.
			GachaVs.SetGetEquips (GetRandomEquips (5));
			var items = new Dictionary<int, int>();
			items.Add(20003, 3);	// チケットを３つ追加
			GachaVs.SetGetItems(items);
			SceneManager.Transit ("VGoToGachaVs");
			InputCanceler.SetActiveInTransit ();
		}, null, false),

        new Menu("ボス戦デバッグ機能 ON/OFF",
            (n) => {
                VsBossEvent.ToggleEnableDebugFunctions();
            },
            (m) => {
                // Relabels the button from the current flag after each toggle.
                m.label.text = "ボス戦デバッグ機能 " + (VsBossEvent.GetEnableDebugFunctions() ? "ON" : "OFF");
            },
            false),

		new Menu("ロック情報初期化",
				 (n) => {
					EquipLock.ClearAllStatus();
				 },
				 null, false),

        new Menu("撃破ボス", (n) => {
            var text = n.input.label.text;
            int id;
            // Non-numeric input does nothing. Otherwise the first current event that matches is
            // given the typed progress locally, and the server is updated only if CheckVsCoins
            // passes.
            if (Int32.TryParse(text, out id)) {
                // 画面表示に関わらず破壊ボスイベントであればデバッグで書き換え
                var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsGekihaBossEvent());
                if (eventInfo != null) {
                    var progress = eventInfo.progress;
                    progress.progress = id;
                    // 通信同期もする
                    if (VersusManager.CheckVsCoins()) {
                        LoadingIcon.Show();
                        Action onComplete = () => {
                            // The success message shows only when the last error code is 0; the
                            // loading icon is hidden either way.
                            if (NetworkManager.GetLastErrorCode() == 0) {
                                MessageDialog.OneButton(string.Empty, "進捗を保存（同期）しました。");
                            }
                            LoadingIcon.Hide();
                        };
                        NetworkManager.EventMatching(eventInfo.id, -1, false, onComplete);
                    }
                }
            }
		}, (n) => {
            // 現在のプログレス
            var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsGekihaBossEvent());
            // The label shows the matching event's progress, or "0" when no such event is current.
            if (eventInfo != null) {
                var progress = eventInfo.progress;
                n.input.label.text = progress.progress.ToString();
            } else {
                n.input.label.text = "0";
            }
        }, true),

        new Menu("乱入ボス", (n) => {
			var text = n.input.label.text;
			int id;
			// Follows the same parse, overwrite and sync path as the entry above, for the other
			// boss event type.
			if (Int32.TryParse(text, out id)) {
                // 画面表示に関わらず乱入ボスイベントであればデバッグで書き換え
                var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsRannyuBossEvent());
                if (eventInfo != null) {
                    var progress = eventInfo.progress;
                    progress.progress = id;
                    // 通信同期もする
                    if (VersusManager.CheckVsCoins()) {
                        LoadingIcon.Show();
                        Action onComplete = () => {
                            if (NetworkManager.GetLastErrorCode() == 0) {
                                MessageDialog.OneButton(string.Empty, "進捗を保存（同期）しました。");
                            }
                            LoadingIcon.Hide();
                        };
                        NetworkManager.EventMatching(eventInfo.id, -1, false, onComplete);
                    }
                }
			}
		}, (n) => {
            // 現在のプログレス
            var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsRannyuBossEvent());
            if (eventInfo != null) {
                var progress = eventInfo.progress;
                n.input.label.text = progress.progress.ToString();
            } else {
                n.input.label.text = "0";
            }
        }, true),

        new Menu("レイドボス", (n) => {
            var text = n.input.label.text;
            int id;
            if (Int32.TryParse(text, out id)) {
                // 画面表示に関わらずレイドイベントであればデバッグで書き換え
                var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsProgressRaidBattleEvent());
                if (eventInfo != null) {
                    var progress = eventInfo.progress;
                    progress.progress = id;
                    // Typing 2 gives orderedRank 3: battles whose first enemy has rank 1 or 2 get
                    // hp 0 on their last enemy, and rank 3 and above get -1.
                    var orderedRank = 1 + id;
                    foreach (var enemyInfos in progress.battles.Values) {
                        var hp = (enemyInfos[0].rank < orderedRank) ? 0 : -1;   // 次に戦うボスはHP初期値、それ以外はHPゼロ（討伐済み）
                        enemyInfos[enemyInfos.Length - 1].hp = hp;
                    }
                    // 通信同期もする
                    if (VersusManager.CheckVsCoins()) {
                        LoadingIcon.Show();
                        Action onComplete = () => {
                            if (NetworkManager.GetLastErrorCode() == 0) {
                                MessageDialog.OneButton(string.Empty, "進捗を保存（同期）しました。");
                            }
                            LoadingIcon.Hide();
                        };
                        NetworkManager.EventMatching(eventInfo.id, -1, false, onComplete);
                    }
                }
			}
		}, (n) => {
            // 現在のプログレス
            var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsProgressRaidBattleEvent());
            if (eventInfo != null) {
                var progress = eventInfo.progress;
                n.input.label.text = progress.progress.ToString();
            } else {
                n.input.label.text = "0";
            }
        }, true),

		new Menu("レイドボス2", (n) => {
			var text = n.input.label.text;
			int id;
			if (Int32.TryParse(text, out id)) {
                // 画面表示に関わらずレイドイベントであればデバッグで書き換え
				var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsMenuRaidBattleEvent());
				// Same rewrite as the entry above, applied to the event matched by
				// IsMenuRaidBattleEvent.
				if (eventInfo != null) {
					var progress = eventInfo.progress;
					progress.progress = id;
					var orderedRank = 1 + id;
					foreach (var enemyInfos in progress.battles.Values) {
						var hp = (enemyInfos[0].rank < orderedRank) ? 0 : -1;   // 次に戦うボスはHP初期値、それ以外はHPゼロ（討伐済み）
						enemyInfos[enemyInfos.Length - 1].hp = hp;
					}
                    // 通信同期もする
                    if (VersusManager.CheckVsCoins()) {
                        LoadingIcon.Show();
                        Action onComplete = () => {
                            if (NetworkManager.GetLastErrorCode() == 0) {
                                MessageDialog.OneButton(string.Empty, "進捗を保存（同期）しました。");
                            }
                            LoadingIcon.Hide();
                        };
                        NetworkManager.EventMatching(eventInfo.id, -1, false, onComplete);
                    }
				}
			}
		}, (n) => {
            // 現在のプログレス
            var eventInfo = EventManager.GetCurrentEventInfos().FirstOrDefault(e => e.IsMenuRaidBattleEvent());
            if (eventInfo != null) {
                var progress = eventInfo.progress;
                n.input.label.text = progress.progress.ToString();
            }
            else {
                n.input.label.text = "0";
            }
		}, true),

        new Menu("各種テーブルをロード", (n) => DisableRootTableLoad = !DisableRootTableLoad, (m) => m.label.text = "各種テーブルをロード" + (DisableRootTableLoad ? "しない" : "する")),
        new Menu("単語帳データをロード", (n) => DisableWordBookLoad = !DisableWordBookLoad, (m) => m.label.text = "単語帳データをロード" + (DisableWordBookLoad ? "しない" : "する")),
        new Menu("アプリ再起動テスト", (n) => SceneManager.GoToBoot()),
        new Menu("アプリ終了テスト", (n) => MessageDialog.Open("dlgNewAssetbundle", BootUtil.AppExit)),

        new Menu("フレンドリスト系初期化", (n) => FriendManager._DebugClearCheckedLists()),
        new Menu("プレイ履歴をデバッグ出力", (n) => PlayHistory._DebugPrint("DebugSettings")),
        new Menu("プレイ履歴初期化", (n) => PlayHistory._DebugClearHistory()),
        new Menu("デバッグ表示ON/OFF", (n) => _DebugInfo.SwitchActive()),

        new Menu("ミッション 初期化", (menu) => {
            // Every mission card is marked uncleared locally first; the server sync runs only if
            // CheckVsCoins passes, using the normal mission event's id.
            MessageDialog.TwoButton(string.Empty, "ミッション進捗を初期化します\\n\\n※対戦コインを１枚使います", "OK", "Cancel", () => {
                MissionManager.SetAllCardCleared(false);    // 全て未クリアにする
                if (VersusManager.CheckVsCoins()) {
                    LoadingIcon.Show();
                    Action onComplete = () => {
                        if (NetworkManager.GetLastErrorCode() == 0) {
                            MessageDialog.OneButton(string.Empty, "進捗を保存（同期）しました。");
                        }
                        LoadingIcon.Hide();
                    };
                    NetworkManager.MissionMatching(EventManager.GetNormalMissionEventInfo().id, 0, false, onComplete);
                }
            });
        }),
        new Menu("ミッション コンプリート", (menu) => {
            MessageDialog.TwoButton(string.Empty, "全ミッションクリア状態にします\\n\\n※対戦コインを１枚使います", "OK", "Cancel", () => {
                // Mirrors the reset entry, with every card set to cleared before the same sync.
                MissionManager.SetAllCardCleared(true); // 全てクリアにする
                if (VersusManager.CheckVsCoins()) {
                    LoadingIcon.Show();
                    Action onComplete = () => {
                        if (NetworkManager.GetLastErrorCode() == 0) {
                            MessageDialog.OneButton(string.Empty, "進捗を保存（同期）しました。");
                        }
                        LoadingIcon.Hide();
    				};
                    NetworkManager.MissionMatching(EventManager.GetNormalMissionEventInfo().id, 0, false, onComplete);
                }
            });
        }),

        new Menu ("フレンド対戦テスト", (n) => {
            // Flags the duel menu for debug use before the scene transition.
            DuelMenu.isDebug = true;
			SceneManager.Transit ("VGoToDuelMenu");
			InputCanceler.SetActiveInTransit ();
		}, null, false),

        new Menu("ダミー",(n) =>
        {
        },
        null, false),
    };

    /// <summary>
    /// Builds a reward from two equips, keyed by their eid as strings, plus three fixed
    /// string-keyed item counts.
    /// </summary>
    private static NetworkManager.RankingReward GetRankingRewardForDebug()
    {
        var reward = new NetworkManager.RankingReward();
        var equips = GetRandomEquips(2);
        reward.equips = new Dictionary<string, int>();
        foreach (var equip in equips)
        {
            reward.equips.Add(equip.eid.ToString(), 1);
        }
        reward.items = new Dictionary<string, int>();
        reward.items.Add("20001", 1000);
        reward.items.Add("20002", 5);
        reward.items.Add("20007", 1);
        return reward;
    }

	/// <summary>
	/// Not random: takes the first num ids of the fixed list in order, so num 2 gives 18010 and
	/// 10005. num must not exceed the five listed ids.
	/// </summary>
	public static System.Collections.Generic.List<PlayerVs.Equip> GetRandomEquips(int num = 2)
	{
        int[] eids = {
					 18010,
					 10005,
					 10012,
					 10020,
					 30143,
					 };
		var list = new List<PlayerVs.Equip>();
        for (int i = 0; i < num; i++) {
            // Each Equip is built from the info looked up for that id.
            list.Add(new PlayerVs.Equip(EquipmentManager.GetInfo(eids[i])));
        }
		return list;
	}

    /// <summary>
    /// Returns the same three Const.ItemId entries with counts 1000, 10 and 5.
    /// </summary>
    public static System.Collections.Generic.Dictionary<int, int> GetRandomItems(int num = 2)
    {
        Dictionary<int, int> item_dic = new Dictionary<int, int>();
        item_dic.Add(Const.ItemId.COIN, 1000);
        item_dic.Add(Const.ItemId.STONE, 10);
        item_dic.Add(Const.ItemId.AP_RECOVER, 5);
        return item_dic;
    }

    /// <summary>
    /// Fixed item counts keyed by id strings, the key form also used in GetRankingRewardForDebug.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, int> GetRandomItems2()
    {
        Dictionary<string, int> item_dic = new Dictionary<string, int>();
        item_dic.Add("20001", 1000);
        item_dic.Add("20002", 10);
        item_dic.Add("20003", 5);
        item_dic.Add("20013", 1);
        return item_dic;
    }

}
