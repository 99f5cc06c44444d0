/*
 * Runs the pre-battle matching screen: it shows the player's avatar and the matched rival, lets
 * the player pay to change rival, call a Rannyu opponent, toggle double-up and recording, switch
 * avatar or rival slot, then sends the battle request for the current mode and moves to the battle
 * scene. OnEnable resets the per-scene flags and calls Matching, which hides the rival and sets
 * the static updater. It then starts a search request or a one-second delay, each ending in
 * SetupForBattle. DoSetupForBattle loads models, plays any cut-in, boss scenario or Kyoteki
 * effect, then reveals the rival and the footer buttons. For duels, the updater polls DuelUtil
 * until both sides have started, and a 30-second timer presses the battle button on timeout.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class VsMatch : MonoBehaviour
{
	/// <summary>
	/// Selects which one label of the Mark object SetMark shows.
	/// </summary>
	private enum Mark
	{
		DoubleUp,
		Mission,
		BattleUp,
		BattleDown,
	};

	/// <summary>
	/// Selects the title sprite or sprites in DoCutinEffect and whether the enemy avatar plays a
	/// greeting voice.
	/// </summary>
	private enum CutinType
	{
		Rannyu,
		Boss,
		Item,
		DoubleUp,
		GradeUpBattle,
		GradeDownBattle,
	}

	/// <summary>
	/// Run once per frame by Update while set. It is static, so every instance shares one updater,
	/// and a new assignment replaces the previous one. Null means no polling is needed.
	/// </summary>
	private static Action updater;

	/// <summary>
	/// Scenes queued for removal by SceneManager.DeferredRemove at the end of OnEnable.
	/// </summary>
	private static readonly string[] UnLoadSceneNameList = new string[]
	{
		"cutInEffect",
		"versusResult",
		"versusResultEffect",
		"battleResult",
	};

	private GameObject	goMatchPlayerCamera;
	private GameObject	goMatchRivalCamera;
	private GameObject	goMatchRivalCompanionCamera;

	private GUIInfo		guiInfoPlayer;
	private GUIInfo		guiInfoRival;

	private GameObject	goVsMatchPanel;
	private GameObject	goKyotekiEffect;
	private GameObject	goKyotekiParticle;
	private GameObject	goRannyuPanel;
	private GameObject	goTimer;
	private GameObject	goMark;
	private GameObject	goDoubleUpButton;

	private GameObject	goMatching;
	private GameObject	goFooter;
	private GameObject	goFooterButtons;
	private GameObject	goGoBattle;
	private GameObject	goRecButton;
	private GameObject	goCallButton;
	private GameObject	useGemsButton;
	private GameObject	useCoinsButton;

	/// <summary>
	/// True once DoSetupForBattle has finished revealing the rival. It controls whether the
	/// GoBattle button is visible.
	/// </summary>
	private bool		isFinishedMatching	= false;
	private bool		isDoubleUp			= false;
	/// <summary>
	/// Set to true only when the rival has been fully revealed. DoGoToDuelBattle checks it to
	/// decide whether it must run the setup itself first.
	/// </summary>
	private bool		dispChara			= false;
	/// <summary>
	/// Guard against a second battle start. It is cleared again when the avatar is invalid or the
	/// friend select list is closed.
	/// </summary>
	private bool		isClickBattleButton	= false;
	/// <summary>
	/// Set by the back actions. It makes the pending DoGoToDuelBattle and DoGoToBattle coroutines
	/// stop before loading or moving to another scene.
	/// </summary>
	private bool		isBackToMenu		= false;

	/// <summary>
	/// Countdown length in milliseconds, measured against GameManager.stopwatch. A value of 0 means
	/// the timer has already fired or is unused.
	/// </summary>
	private int			timerTarget			= 0;
	private Action		timerCallback;
	private UILabel		labelTimerRemainTime;
	private UILabel		labelStateText;

	private bool enableDoubleUp = false;

	/// <summary>
	/// The rival's companion slot can be selected only when the scene allows it, the matched rival
	/// actually has a companion, and the battle is neither an event battle nor a Rannyu battle.
	/// </summary>
	private bool enableDispCompanion
	{
		get
		{
			return (_enableDispCompanion && _isRivalCompanion && !VersusManager.IsEventBattle() && !VersusManager.IsRannyuBattle());
		}
	}
	private bool _enableDispCompanion = false;
	private bool _isRivalCompanion = false;

	/// <summary>
	/// Re-evaluated each time it is read, so an active double-up or an ended Rannyu event turns the
	/// call button off the next time UpdateCallButton runs.
	/// </summary>
	private bool enableRannyuCall
	{
		get { return _enableRannyuCall && EventManager.IsActiveRannyuEvent() && !isDoubleUp; }
	}
	private bool _enableRannyuCall = false;

	/// <summary>
	/// The slot that was selected when the scene opened, and the slot last applied. ReadyToBattle
	/// compares them so a duel uploads the avatar only if the player changed it.
	/// </summary>
	private int		firstCharaSlot	= 0;
	private int		lastCharaSlot	= 0;

	/// <summary>
	/// Number of matchings done in this scene, including the one OnEnable starts. NeedCoins and
	/// NeedGems read it to price the next rival change.
	/// </summary>
	private int		matchingCount	= 0;
	/// <summary>
	/// Selects which rival is shown: 0 is the main enemy and 1 is its companion.
	/// </summary>
	private int		rivalIndex		= 0;

	private GameObject	goSlotLeftButton;
	private GameObject	goSlotRightButton;
	private GameObject	goCantUseChara;
	private GameObject	goCantUseEquip;

	private GameObject	searchRivalBG;			// 対戦相手探し背景

	private GameObject duelMatchingEnemy;
	private UISprite vsMsg;

	private GameObject goRannyuMenu = null;

	private Color msgColor;

	private int NeedCoins()
	{
		// Price of the next rival change in coins. With a count of 1 it costs 1000, with 2 it
		// costs 3000, and from 3 on the price switches to gems.
		return matchingCount == 1 ? 1000 : matchingCount == 2 ? 3000 : 0;
	}
	private int NeedGems()
	{
		// From the third matching on, each change costs 1 gem. Below that the cost is 0, and the
		// coin path is used.
		return matchingCount >= 3 ? 1 : 0;
	}

	private PlayerVs GetEnemyVs()
	{
		// Resolves rivalIndex to the PlayerVs whose stats are displayed. Index 1 reads Companion
		// without a null check, so callers only switch to it when enableDispCompanion allowed it.
		return rivalIndex == 0 ? GameManager.enemyVs : GameManager.enemyVs.Companion;
	}

	private bool IsNotReadyDuelEnemy()
	{
		// True while a duel rival has not yet started. Stats and slots are hidden as "?" or
		// inactive until this becomes false.
		return VersusManager.IsDuelBattle() && !DuelUtil.SyncStartBattle;
	}

	private void Awake()
	{
		// Every reference below is looked up once by hierarchy path, so renaming an object in the
		// scene breaks these lookups.
		UnityEngine.GameObject anchor = UnityEngine.GameObject.Find("vsMatch/Camera/Anchor");
		goVsMatchPanel				= anchor.FindChild("VsMatchPanel");
		goKyotekiEffect				= goVsMatchPanel.FindChild("KyotekiEffect");
		goKyotekiParticle			= goKyotekiEffect.FindChild("MatchingKyotekiEffectPanel");
		goRannyuPanel				= goVsMatchPanel.FindChild("RannyuPanel");
		goTimer						= anchor.FindChild("TimerPanel");
		goTimer.SetActive(false);

		goMatchPlayerCamera			= UnityEngine.GameObject.Find("battleVsAvatars/CameraChara Match Player");
		goMatchRivalCamera			= UnityEngine.GameObject.Find("battleVsAvatars/CameraChara Match Rival");
		goMatchRivalCompanionCamera	= UnityEngine.GameObject.Find("battleVsAvatars/CameraChara Match Rival Companion");

		// The three model cameras stay off until OnEnable has placed the player model, so no empty
		// or stale view is rendered.
		goMatchPlayerCamera.SetActive(false);
		goMatchRivalCamera.SetActive(false);
		goMatchRivalCompanionCamera.SetActive(false);

		// The player panel has 3 avatar slots and the rival panel has 2: the enemy and its
		// companion.
		guiInfoPlayer = new GUIInfo(gameObject.transform.FindChild("Player").gameObject, 3);
		guiInfoRival = new GUIInfo(gameObject.transform.FindChild("Rival").gameObject, 2);

		goMark						= goVsMatchPanel.FindChild("Mark");
		goDoubleUpButton			= guiInfoPlayer.root.FindChild("DoubleUpButton");

		goMatching					= guiInfoRival.root.FindChild("Matching");

		goFooter					= gameObject.FindChild("Footer");
		goFooterButtons				= goFooter.FindChild("Buttons");
		goGoBattle					= goFooterButtons.FindChild("GoBattle");
		goRecButton					= goFooterButtons.FindChild("RecButton");
		goCallButton				= goFooterButtons.FindChild("CallButton");

		useGemsButton				= goMatching.FindChild("UseGems");
		useCoinsButton				= goMatching.FindChild("UseCoins");

		goSlotLeftButton			= gameObject.FindChild("Player/SlotLeftButton");
		goSlotRightButton			= gameObject.FindChild("Player/SlotRightButton");
		goCantUseChara				= gameObject.FindChild("Player/CantUseChara");
		goCantUseEquip				= gameObject.FindChild("Player/CantUseEquip");

		searchRivalBG				= gameObject.FindChild("RivalSearchBG");
		duelMatchingEnemy			= gameObject.FindChild("DuelMatchingEnemy");

		labelTimerRemainTime		= goTimer.GetComponent<UILabel>("RemainTime");
		labelStateText				= goFooter.GetComponent<UILabel>("StateText");

		vsMsg = searchRivalBG.GetComponent<UISprite>("VsMsg");
		// Base colour kept so FlashMsg can scale it each frame without the fade building up over
		// time.
		msgColor = vsMsg.color;
	}

	private void FlashMsg()
	{
		// abs(sin(3t)) runs between 0 and 1 with a period of about 1.05 seconds. Multiplying the
		// colour fades every channel, including alpha, so the message pulses.
		var v = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(UnityEngine.Time.time * 3));
		vsMsg.color = msgColor * v;
	}

	private void UpdateDuelStateSprite(bool readying)
	{
		var sprite = duelMatchingEnemy.GetComponent<UISprite>("StateSprite");
		// While the enemy has not started, the "Ready1" sprite pulses the same way as FlashMsg.
		// After that, "Ready2" is shown at full white.
		if (readying)
		{
			sprite.spriteName = "147_VsMsg_Ready1";
			var v = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(UnityEngine.Time.time * 3));
			sprite.color = UnityEngine.Color.white * v;
		}
		else
		{
			sprite.spriteName = "147_VsMsg_Ready2";
			sprite.color = UnityEngine.Color.white;
		}
	}

	private void DuelWaitingForEnemy()
	{
		// Polled through updater during a duel. When the enemy becomes ready, it reveals the rival
		// once through SetupForBattle and clears updater, so polling stops.
		if (VersusManager.IsDuelBattle())
		{
			UpdateDuelStateSprite(DuelUtil.IsEnemyStarted == false);
			UpdateStateText(DuelUtil.IsPlayerStarted);
			if (IsNotReadyDuelEnemy() == false)
			{
				SetupForBattle();
				updater = null;
			}
		}
	}

	public void OnClickMatchingButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		// Rival change is only offered in league battles, although the click sound plays in every
		// case.
		if (!VersusManager.IsLeagueBattle())
		{
			return;
		}

		// NeedCoins is read again inside the confirm callback, which runs after the dialog closes,
		// but matchingCount does not change in between, so the price shown matches the price
		// checked.
		var key = NeedCoins() > 0 ? "dlgOpponentChangeCoin" : "dlgOpponentChangeGem";
		MessageDialog.Open(key, () =>
			{
				if (NeedCoins() > 0)
				{
					// Only the balance is checked here before Matching runs. A shortfall opens a
					// lack dialog instead.
					if (GameManager.player.status.coins >= NeedCoins())
					{
						Analyzer.TrackUseButton("ChangeEnemy_" + matchingCount.ToString("00"), NeedCoins());
						DisableDoubleUp();
						// A paid change always searches the network. Its id is 0, so matchingCount
						// advances and raises the next price.
						Matching(true);
					}
					else
					{
						MessageDialog.Open("dlgOpponentChangeCoinLack");
					}
				}
				else
				{
					if (GameManager.playerVs.GetGems() >= NeedGems())
					{
						Analyzer.TrackUseGem(Analyzer.DiaType.Other, "ChangeEnemy_03", NeedGems());
						Matching(true);
					}
					else
					{
						MessageDialog.Open("dlgGemLackBuy", GemStoreDialog.OpenDialog);
					}
				}
			},
			null,
			new int[] { NeedCoins() }
		);
	}

	public void OnClickCallButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		var infos = EventManager.GetCurrentCanCallRannyuEventInfos();
		// An empty list of callable events ends here with a notice, and no menu is opened.
		if (infos.Length == 0)
		{
			MessageDialog.Open("dlgBreakInEventMissing");
			return;
		}

		goRannyuMenu = RannyuMenu.Show(infos, e =>
		{
			var itemId = ItemManager.GetItemIdFromTypeOrItemId(e.costType);
			var itemInfo = ItemManager.GetItemInfo(itemId);
			// Formats the cost as item name, amount with thousands separators, and unit. For
			// example, an amount of 12000 gives the name, then "12,000", then the unit.
			var args = new string[] { string.Format("{0}{1:#,0}{2}", itemInfo.name, e.costAmount, itemInfo.unit), e.name };
			MessageDialog.Open("dlgBreakInEventCall", () =>
			{
				if (GameManager.player.GetItemCount(itemId) >= e.costAmount)
				{
					Analyzer.TrackRannyuCall(itemId, e.costAmount);
					RannyuMenu.Close(goRannyuMenu);
					DisableDoubleUp();
					// Passing the event id starts a targeted search. Because the id is non-zero,
					// matchingCount does not advance, so calling a Rannyu opponent does not raise
					// the rival-change price.
					Matching(true, e.id);
				}
				else
				{
					// A shortfall in the STONE item goes to the gem store dialog. Any other item
					// shows a generic lack message with the item name.
					if (itemId == Const.ItemId.STONE)
					{
						MessageDialog.Open("dlgGemLackBuy", GemStoreDialog.OpenDialog);
					}
					else
					{
						var formatArgs = new string[] { itemInfo.name };
						MessageDialog.Open("dlgBreakInItemLack", null, null, formatArgs);
					}
				}
			},
			null,
			args);
		},
		() => { });
	}

	// マッチング中の表示開始
	private void Matching(bool network = true, int id = 0)
	{
		// Clearing the flag first hides the GoBattle button, so the player cannot start a battle
		// against the previous rival while a new one is being searched.
		isFinishedMatching = false;
		UpdateGoBattleButton();

		guiInfoRival.root.Hide();
		goFooterButtons.Hide();

		// Duels wait for the other player through DuelWaitingForEnemy. Other modes show the search
		// background with a pulsing message.
		if (VersusManager.IsDuelBattle())
		{
			duelMatchingEnemy.SetActive(true);
			updater = DuelWaitingForEnemy;
		}
		else
		{
			dispChara = false;
			searchRivalBG.SetActive(true);
			vsMsg.gameObject.SetActive(true);
			updater = FlashMsg;
		}

		// Only non-duel matchings with network set send a search request. OnEnable passes false
		// because the rival already exists, and duels already have their opponent, so those paths
		// only wait one second before setup.
		if (network && VersusManager.IsDuelBattle() == false)
		{
			NetworkManager.RankingMatching(hot: false, id: id, onFinish: NetworkManager.OnSuccess(SetupForBattle));
		}
		else
		{
			DrawUtil.DelayAction(1f, () => { SetupForBattle(); });
		}

		// A Rannyu call (non-zero id) is not counted. A normal matching is, including the first
		// one from OnEnable.
		if (id == 0)
		{
			matchingCount++;
		}
		UpdateEachButtons();
	}

	// マッチング終了時の初期化
	private void SetupForBattle()
	{
		// Started as a coroutine on this component, so it waits across frames for transitions,
		// loading and effects.
		StartCoroutine(DoSetupForBattle());
	}
	private IEnumerator DoSetupForBattle()
	{
		// Waits for any scene transition to end so that avatar selection and model loading do not
		// overlap it.
		while (SceneManager.IsTransitting())
		{
			yield return null;
		}

		// 選択したアバターで対戦準備
		GameManager.playerVs.SelectAvatar(lastCharaSlot);
		// Applies the slot chosen on this screen before the battle setup reads the player's
		// avatar.
		VersusManager.BattleSetup();

		// 対戦画面を対戦相手に更新
		rivalIndex = 0;
		// Viewing always resets to the main rival, and whether a companion exists is re-read for
		// the newly matched enemy.
		_isRivalCompanion = GameManager.enemyVs.Companion != null;

		UpdateEnemySlot();

		ModelManager.rival.Unload();
		GameManager.enemyVs.avatar.SetModel(ModelManager.rival);
		ModelManager.rival.ShowAndDefaultMotion(goMatchRivalCamera);

		var rivalFriend = GameManager.enemyVs.Companion;
		// The companion model is loaded but hidden. It appears only when the player selects the
		// rival's second slot.
		ModelManager.rivals_friend.Unload();
		if (rivalFriend != null)
		{
			rivalFriend.avatar.SetModel(ModelManager.rivals_friend);
			ModelManager.rivals_friend.Hide();
		}

		UpdatePlayerInfo(guiInfoRival, GetEnemyVs());

		// In a duel whose enemy has not started, the rival's slots and skill panel stay hidden.
		// The second pass of this coroutine, triggered from DuelWaitingForEnemy, shows them.
		var secretRival = IsNotReadyDuelEnemy();

		guiInfoRival.slots[0].SetActive(!secretRival && !VersusManager.IsDuelBattle());
		guiInfoRival.slots[1].SetActive(!secretRival && !VersusManager.IsDuelBattle());
		guiInfoRival.skillPanel.SetActive(!secretRival);

		SetupBg();

		// ランニュバトル演出
		if (VersusManager.IsRannyuBattle())
		{
			yield return StartCoroutine(DoCutinEffect(CutinType.Rannyu));
			DisableDoubleUp();
		}
		// 戦々恐々演出
		else if (VersusManager.IsGradeUpBattle())
		{
			yield return StartCoroutine(DoCutinEffect(CutinType.GradeUpBattle, () => SetMark(Mark.BattleUp)));
			DisableDoubleUp();
			DisableCallButton();
			DisableMatchingButton();
		}
		// 正々堂々演出
		else if (VersusManager.IsGradeDownBattle())
		{
			yield return StartCoroutine(DoCutinEffect(CutinType.GradeDownBattle, () => SetMark(Mark.BattleDown)));
			DisableDoubleUp();
			DisableCallButton();
			DisableMatchingButton();
		}

		// アバターの読み込み等が完了するのを待つ。
		while (ModelManager.PlayerModel.IsAnyLoading())
		{
			yield return null;
		}
		// The rival must not be revealed while avatar models, resources or the background are
		// still loading. Each wait polls once per frame.
		while (ResourceManager.IsLoading())
		{
			yield return null;
		}
		while (BgManager.IsChangingBg)
		{
			yield return null;
		}

		// ボス演出
		var isScenarioActive = false;

		// Duels never show a boss scenario. Otherwise, a boss entry for the enemy's league with a
		// scenario number above 0 starts it in-scene.
		var bossInfo = VersusManager.IsDuelBattle() ? null : EventManager.GetBossInfoAtProgress(GameManager.enemyVs.League.id);
		if (bossInfo != null && bossInfo.scenario > 0)
		{
			isScenarioActive = true;
			// TransitToScenario hides or restores this screen when the scenario fades in or out.
			Action<bool> fadeCallback = onStart => TransitToScenario(onStart);
			VsScenario.StartScenarioInScene(bossInfo.scenario, true, false, fadeCallback,
			() =>
			{
				isScenarioActive = false;
				DrawUtil.SetScreenMaskNormal();
			});
		}

		// ボス演出が終わるのを待つ。
		while (isScenarioActive)
		{
			// The local flag is cleared only by the scenario's finish callback, so the rival
			// reveal waits until the scenario has closed.
			yield return null;
		}

		vsMsg.gameObject.SetActive(false);

		if (VersusManager.IsLeagueBattle())
		{
			// 激闘演出
			var isKyoteki = VersusManager.IsGradeUpBattle();
			// The Kyoteki effect plays only for league grade-up battles, after any boss scenario.
			if (isKyoteki)
			{
				yield return StartCoroutine(DoKyotekiEffect());
			}
		}

		isFinishedMatching = true;
		UpdateGoBattleButton();

		// In a duel, the footer buttons return only if the player has not pressed start yet.
		var dispButtons = VersusManager.IsDuelBattle() == false || DuelUtil.IsPlayerStarted == false;
		guiInfoRival.root.FadeIn(0.5f);
		if (dispButtons)
			goFooterButtons.FadeIn(0.5f);

		if (VersusManager.IsDuelBattle())
		{
			// When the duel is already synced, or the player is alone, waiting ends here.
			// Otherwise updater stays on DuelWaitingForEnemy, which runs this setup again once the
			// enemy starts.
			if (DuelUtil.SyncStartBattle || DuelUtil.IsAlone)
			{
				duelMatchingEnemy.SetActive(false);
				updater = null;
				dispChara = true;
			}
		}
		else
		{
			searchRivalBG.SetActive(false);
			updater = null;
			dispChara = true;
		}
	}
		
	// 演出（「乱入」「ボス」「道具発動バージョン」「ダブルアップ」）
	private IEnumerator DoCutinEffect(CutinType cutinType, Action onFinish = null)
	{
		// Input stays locked for the whole animation so no button can act while the banner covers
		// the screen.
		InputCanceler.isLock = true;
		InputCanceler.SetActive(true);
		goRannyuPanel.SetActive(true);

		var subSpriteName = string.Empty;
		var voice = false;
		string spriteName;

		switch(cutinType)
		{
			case CutinType.Rannyu:			spriteName = "147_VsLabel_Rannyu";			voice = true;	break;
			case CutinType.Boss:			spriteName = "147_VsLabel_Boss";			voice = true;	break;
			case CutinType.Item:			spriteName = "147_VsLabel_Soudatsu";						break;
			case CutinType.DoubleUp:		spriteName = "147_VsLabel_DoubleUp";						break;
			case CutinType.GradeUpBattle:	spriteName = "147_VsLabel_BattleUp";		subSpriteName = "147_VsLabel_BattleUp_Info";		break;
			case CutinType.GradeDownBattle:	spriteName = "147_VsLabel_BattleDown";		subSpriteName = "147_VsLabel_BattleDown_Info";		break;
			default:
				UnityEngine.Debug.LogError("ERROR!");
				yield break;
		}
		// Grade cut-ins use a two-part title, a grade title plus a subtitle. The other cut-ins use
		// the single title object, and the unused layout is turned off.
		if (String.IsNullOrEmpty(subSpriteName))
		{			
			goRannyuPanel.FindChild("Root/Title").SetActive(true);
			goRannyuPanel.FindChild("Root/GradeTitle").SetActive(false);
			goRannyuPanel.FindChild("Root/SubTitle").SetActive(false);
			goRannyuPanel.SetSprite("Root/Title/Sprite", spriteName);
		} else {
			goRannyuPanel.FindChild("Root/GradeTitle").SetActive(true);
			goRannyuPanel.FindChild("Root/SubTitle").SetActive(true);
			goRannyuPanel.FindChild("Root/Title").SetActive(false);
			goRannyuPanel.SetSprite("Root/GradeTitle/Sprite", spriteName);
			goRannyuPanel.SetSprite("Root/SubTitle/Sprite", subSpriteName);
		} 

		var anim = goRannyuPanel.GetComponent<Animation>("Root");
		anim.Play();

		GameManager.PlaySFX("se_shiritori_fire");

		if(voice)
		{
			GameManager.enemyVs.avatar.Greeting.PlayVoice(0);
		}
		// The loop yields at least once before checking isPlaying, so the just-started animation
		// always gets a frame to begin.
		do
		{
			yield return null;
		} while (anim.isPlaying);

		goRannyuPanel.SetActive(false);

		InputCanceler.isLock = false;
		InputCanceler.SetActive(false);

		// Callers use onFinish to apply a mark or the double-up state only after the banner has
		// gone.
		if (onFinish != null)
		{
			onFinish();
		}
	}

	// 演出（「激闘演出」）
	private IEnumerator DoKyotekiEffect()
	{
		// Fixed timing: 0.1 s, then the effect, 0.1 s later the particles, 1.4 s on screen, then a
		// 0.25 s tail. The total is 1.85 s, and DoSetupForBattle waits for all of it.
		yield return new WaitForSeconds(0.1f);

		GameManager.PlaySFX("Sys_Men01_013");
		goKyotekiEffect.SetActive(true);

		yield return new WaitForSeconds(0.1f);

		GameManager.PlaySFX("se_battle_serifu01_01");
		goKyotekiParticle.SetActive(true);

		yield return new WaitForSeconds(1.4f);

		goKyotekiEffect.SetActive(false);
		goKyotekiParticle.SetActive(false);

		yield return new WaitForSeconds(0.25f);
	}

	// 対戦画面のGUIやエフェクトを配置する
	private void SetupScene()
	{
		// Also called by TransitToScenario after a scenario ends, to restore the music, background
		// and header that the scenario replaced.
		VsMenu.PlayBGM();
		SetupBg();
		MenuHeader.ShowPlayerStatus();
		// The header is hidden, but the back delegate is still registered so that showing the
		// header later, as the friend list does, gives it a working back button.
		MenuHeader.HideHeader();		// 戻るボタンはここでは非表示
		MenuHeader.SetBackButtonDelegate(BackButtonClick);
	}

	// 対戦時の背景を表示
	private void SetupBg()
	{
		// The matching background is built from both sides' avatars, so it is rebuilt whenever the
		// player or the rival changes.
		var playerBg = GameManager.playerVs.avatar.GetBgImageName();
		var rivalBg = GameManager.enemyVs.avatar.GetBgImageName();
		BgManager.SetMatchingBg(playerBg, rivalBg);
	}

	private void TransitToScenario(bool startScenario)
	{
		// true means the scenario is starting: this screen and its model cameras are hidden. false
		// means the scenario is over: the scene setup is rerun and everything is shown again.
		if (startScenario)
		{
			gameObject.Hide();
			goMatchPlayerCamera.SetActive(false);
			goMatchRivalCamera.SetActive(false);
			goMatchRivalCompanionCamera.SetActive(false);
		}
		else
		{
			SetupScene();
			gameObject.Show();
			goMatchPlayerCamera.SetActive(true);
			goMatchRivalCamera.SetActive(true);
			goMatchRivalCompanionCamera.SetActive(true);
		}
	}

	private void OnEnable()
	{
		// シーン毎の初期化
		isFinishedMatching				= false;
		// Each time the screen opens, the flags return to a fresh matching state, and the avatar
		// slot at entry is remembered.
		isDoubleUp						= false;
		dispChara						= false;
		isClickBattleButton				= false;
		isBackToMenu					= false;
		firstCharaSlot					= VsAvatarSlot.slotIndex;

		// Double-up is offered only in non-duel league battles after every tutorial scenario is
		// done.
		enableDoubleUp					= VersusManager.IsLeagueBattle() && !VersusManager.IsDuelBattle() && VsScenario.IsEndAllTutorialScenarios();
		_isRivalCompanion				= false;
		_enableDispCompanion			= !VersusManager.IsDuelBattle() && VsScenario.IsEndTutorialScenario1();
		var currentrannyuEventInfos = EventManager.GetCurrentRannyuEventInfos();
		// A Rannyu event counts if it is not a boss event, or if it is a boss event that is not
		// yet complete. A null list means no events.
		var isExistRannyuEvent = currentrannyuEventInfos != null ? currentrannyuEventInfos.Where(e => e.IsRannyuBossEvent() ? !EventManager.IsComplete(e) : true).Count() > 0 : false;
		_enableRannyuCall				= VersusManager.IsLeagueBattle() && !VersusManager.IsDuelBattle() && isExistRannyuEvent;

		SetupScene();

		goVsMatchPanel.SetActive(true);
		goVsMatchPanel.Show();

		goKyotekiEffect.SetActive(false);
		goKyotekiParticle.SetActive(false);
		goRannyuPanel.SetActive(false);
		goMark.SetActive(false);
		goTimer.SetActive(false);

		guiInfoPlayer.root.Hide();
		guiInfoRival.root.Hide();
		goFooterButtons.Hide();

		DrawUtil.SetLabelFont(goGoBattle, "Label");
		// The same click handlers are added each time OnEnable runs.
		EventDelegate.Add(goGoBattle.GetComponent<UIButton>().onClick, OnClickBattleButton);

		if (SnsPostUtil.IsMovieSupported())
		{
			EventDelegate.Add(goRecButton.GetComponent<UIButton>().onClick, OnClickRecButton);
			UpdateRecButton();
		}
		else
		{
			goRecButton.SetActive(false);
		}
		EventDelegate.Add(goCallButton.GetComponent<UIButton>().onClick, OnClickCallButton);
		EventDelegate.Add(goDoubleUpButton.GetComponent<UIButton>().onClick, OnClickDoubleUpButton);

		// Resumes the rival-change pricing from a suspended matching count. For example, a count
		// of 3 becomes 2 here, and Matching raises it to 3, so the next change costs 1 gem. Any
		// resumed count also removes double-up.
		matchingCount = Math.Max(NetworkManager.SuspendedMatchingCnt - 1, 0);
		if (matchingCount > 0)
			enableDoubleUp = false;

		// No network search here: the rival is already set, so Matching only waits one second
		// before the setup runs.
		Matching(false);

		VsMenu.SetupPlayerAvatar();

		ModelManager.player.ShowAndDefaultMotion(goMatchPlayerCamera);

		goMatchPlayerCamera.SetActive(true);
		goMatchRivalCamera.SetActive(true);
		goMatchRivalCompanionCamera.SetActive(true);

		guiInfoPlayer.root.FadeIn();
		UpdatePlayerInfo(guiInfoPlayer, GameManager.playerVs);
		UpdatePlayerInfo(guiInfoRival, GameManager.enemyVs);

		UpdateSlot();
		UpdateEnemySlot();

		if (VersusManager.IsMissionBattle())
		{
			SetMark(Mark.Mission);
		}

		UpdateGoBattleButton();
		UpdateStateText(false);
		// A duel starts a 30-second countdown whose expiry presses the battle button for the
		// player. Disconnection, time-out or the enemy leaving all lead to a failure dialog and a
		// return to the duel menu.
		if (VersusManager.IsDuelBattle())
		{
			UpdateDuelStateSprite(true);
			goTimer.SetActive(true);
			goTimer.Hide();
			goTimer.FadeIn(0.0f);

			var onTimeup = new Action(OnClickBattleButton);
			SetTimer(true, false, onTimeup);
			UpdateTimer();

			Action popDialog = () =>
			{
				MessageDialog.Open("dlgDuelFailed", BackToDuelMenu);
			};
			Action onFail = () =>
			{
				// If the player is still joined, it leaves the duel first and shows the dialog
				// when leaving completes.
				if (DuelUtil.IsJoined)
					DuelUtil.LeaveDuel(popDialog);
				else
					popDialog();
			};
			DuelUtil.onDisconnected = onFail;
			DuelUtil.onTimeOut = onFail;
			DuelUtil.onEnemyLeaved = onFail;
		}

		SceneManager.DeferredRemove(UnLoadSceneNameList);
	}

	private void OnDisable()
	{
	}

	private void Update()
	{
		// While a search or a duel wait is in progress, the updater runs. Otherwise the font is
		// applied every frame.
		if (updater != null)
		{
			updater();
		}
		else
		{
			GameManager.SetFont(this);
		}
		if (VersusManager.IsDuelBattle())
		{
			UpdateTimer();
		}
	}

	// 右上のマークを表示
	private void SetMark(Mark mark)
	{
		// Exactly one of the four labels is shown, the one matching the mark.
		goMark.SetActive(true);
		goMark.FindChild("LabelDoubleUp").SetActive(mark == Mark.DoubleUp);
		goMark.FindChild("LabelMission").SetActive(mark == Mark.Mission);
		goMark.FindChild("LabelBattleUp").SetActive(mark == Mark.BattleUp);
		goMark.FindChild("LabelBattleDown").SetActive(mark == Mark.BattleDown);
	}

	// 対戦開始ボタンの表示切替
	private void UpdateGoBattleButton()
	{
		goGoBattle.SetActive(isFinishedMatching);
	}

	// コイン／ジェム・変更表示・非表示
	private void UpdateMatchingButton()
	{
		// Rival change is hidden after double-up and outside league battles. The coin button shows
		// the current price. Once gems are needed, it switches to the gem button.
		if (VersusManager.IsLeagueBattle() && isDoubleUp == false)
		{
			goMatching.SetActive(true);

			if (NeedGems() == 0)
			{
				useGemsButton.SetActive(false);
				useCoinsButton.SetActive(true);
				DrawUtil.SetLabel(useCoinsButton, "Value", NeedCoins().ToString());
			}
			else
			{
				useGemsButton.SetActive(true);
				useCoinsButton.SetActive(false);
			}
		}
		else
		{
			goMatching.SetActive(false);
		}
	}

	private void DisableMatchingButton()
	{
		goMatching.SetActive(false);
	}

	// ボタンまわりの表示切替
	private void UpdateEachButtons()
	{
		UpdateMatchingButton();
		UpdateCallButton();
		UpdateDoubleUpButton();
	}

	// スキル欄に反映
	private static void SetSkill(GUIInfo guiInfo, int index, PlayerVs.Equip equip = null, bool disp = true, bool invalid=false)
	{
		// Fills one of the three equip skill lines. If disp is false, the line is only hidden. A
		// null equip shows a no-skill placeholder. A negative skill value is drawn in red. Mark2,
		// when present, flags an equip that the rule marks invalid.
		var guiSkill = guiInfo.skills[index];

		var iconSprite = guiSkill.GetComponent<UISprite>("Icon");
		var mark = guiSkill.FindChild("Mark");
		var mark2 = guiSkill.FindChild("Mark2");
		
		guiSkill.SetActive(disp);
		if (!disp)
		{
		}
		else if (equip == null)
		{
			guiSkill.SetLabel("Name", "スキルなし");
			guiSkill.SetLabel("Value", string.Empty);
			iconSprite.gameObject.SetActive(false);
			mark.SetActive(false);
		}
		else
		{
			var skill     = equip.GetSkill();
			var type      = skill.GetType();
			var isPenalty = skill.value < 0.0f;
			var colorCode = isPenalty ? "FF0000" : "000000";
			guiSkill.SetLabel("Name",  Util.String.ColoredText(colorCode, DrawUtil.GetSkillName(type)),   true, 15);
			guiSkill.SetLabel("Value", Util.String.ColoredText(colorCode, DrawUtil.GetSkillValue(equip)));
			// Dictionary equips keep whatever sprite the icon already has and always show it.
			// Other equips look up an icon by skill type and hide it when the name is empty.
			if (!equip.IsDictionary())
			{
				var iconName = DrawItemIconVs.GetSkillIconName(type);
				iconSprite.spriteName = iconName;
				iconSprite.gameObject.SetActive(string.IsNullOrEmpty(iconName) == false);
			}
			else
			{
				iconSprite.gameObject.SetActive(true);
			}
			mark.SetActive(false);
		}
		if(mark2 != null)
		{
			mark2.SetActive(invalid);
		}
	}

	private static void SetWordBook(GUIInfo guiInfo, PlayerVs playerVs, bool disp = true)
	{
		var guiSkill = guiInfo.skills[3];

		var iconSprite = guiSkill.GetComponent<UISprite>("Icon");
		var wordBookIndex = playerVs.avatar.WordBook;

		guiSkill.SetActive(disp);
		if (disp)
		{
			guiSkill.SetLabel("Name", DrawUtil.GetWordBookTitle(playerVs, wordBookIndex));

			// The icon index is 1-based with two digits: index 0 gives "..._01", index 4 gives
			// "..._05".
			var iconName = "120_StatusIcon_MyTango_" + (1 + wordBookIndex).ToString("00");
			iconSprite.spriteName = iconName;
			iconSprite.gameObject.SetActive(true);
		}
	}

	// プレイヤー情報表示欄に反映
	private void UpdatePlayerInfo(GUIInfo guiInfo, PlayerVs playerVs)
	{
		// Only the rival panel in an unstarted duel hides its numbers. The player's own panel
		// always shows real values.
		var secretStats = IsNotReadyDuelEnemy() && guiInfo == guiInfoRival;

		guiInfo.name.text		= playerVs.GetName();
		guiInfo.title.text		= playerVs.GetTitle();
		guiInfo.hitPoint.SetText(secretStats ? "?" : playerVs.HitPointWithoutExHitPoint.ToString(), true, 7);
		guiInfo.attack.SetText(secretStats ? "?" : playerVs.GetStrength().ToString(), true, 7);

		if (playerVs.avatar.IsPlayer)
		{
			guiInfo.classGrade.SetLabel(DrawUtil.GetCurrentClassGradeText(major: false));
		}
		else
		{
			// The rival's class grade is blank while its companion is shown.
			guiInfo.classGrade.SetLabel(rivalIndex > 0 ? string.Empty : DrawUtil.GetCurrentClassGradeTextForEnemy(playerVs, major: false));
		}

		var invalidEquips = new List<PlayerVs.Equip>();
		// The list handed to IsInvalidAvatar is then checked equip by equip, and an equip found in
		// it gets its invalid mark.
		VersusManager.Rule.IsInvalidAvatar(invalidEquips);

		var avatar = playerVs.avatar;
		var equips = new PlayerVs.Equip[]{ avatar.Head, avatar.Body, avatar.Accessory };
		// The player and the main rival show all three equips and the word book. A rival companion
		// shows only its first equip.
		if (playerVs.avatar.IsPlayer || rivalIndex == 0)
		{
			for (var index = 0; index < equips.Length; index++)
			{
				var isInvalidSkill = invalidEquips.Contains(equips[index]);
				SetSkill(guiInfo, index, equips[index], invalid : isInvalidSkill);
			}
			var wbVisible = true;
			// In duels, bit 1 of wbSetting hides the word book line.
			if (VersusManager.IsDuelBattle() && (DuelUtil.matchParam.wbSetting & 1) != 0)
				wbVisible = false;
			SetWordBook(guiInfo, playerVs, wbVisible);
		}
		else
		{
			SetSkill(guiInfo, 0, equips[0]);
			SetSkill(guiInfo, 1, disp : false);
			SetSkill(guiInfo, 2, disp : false);
			SetWordBook(guiInfo, playerVs, disp : false);
		}
	}

	private void UpdateSkillWeakMark()
	{
		// For each of the player's three equips, a weak mark is shown when that equip has an
		// attack skill whose target matches the target of a defense skill on any non-null enemy
		// equip.
		var avatar        = GameManager.playerVs.avatar;
		var enemyAvatar   = GameManager.enemyVs.avatar;
		var attackEquips  = new[] { avatar.Head, avatar.Body, avatar.Accessory };
		var defenseEquips = new[] { enemyAvatar.Head, enemyAvatar.Body, enemyAvatar.Accessory };
		for (var index = 0; index < 3; index++)
		{
			var mark        = guiInfoPlayer.skills[index].FindChild("Mark");
			var attackInfo  = attackEquips[index].GetSkillType();
			var weakMarkVis = false;
			if (attackInfo != null && attackInfo.category == SkillCategory.Attack)
			{
				foreach (var defenseEquip in defenseEquips.Where(e => e != null))
				{
					var defenseInfo = defenseEquip.GetSkillType();
					if (defenseInfo != null && defenseInfo.category == SkillCategory.Defense && attackInfo.target == defenseInfo.target)
					{
						weakMarkVis = true;
						break;
					}
				}
			}
			mark.SetActive(weakMarkVis);
		}
	}

	// スロット欄に反映
	private void UpdateSlot()
	{
		// Records the applied slot for DoSetupForBattle and ReadyToBattle. For example, with 2
		// avatars on slot 1, slot 3 is hidden, the left arrow is shown and the right arrow is
		// hidden.
		lastCharaSlot = VsAvatarSlot.slotIndex;

		for (int a = 0; a < 3; a++)
		{
			if (a < VsAvatarSlot.avatarCount)
			{
				guiInfoPlayer.slots[a].SetActive(true);
				guiInfoPlayer.slots[a].SetSprite(a == VsAvatarSlot.slotIndex ? "123_ButtonRC1_Base" : "123_ButtonRC1_Base_OFF");
			}
			else
			{
				guiInfoPlayer.slots[a].SetActive(false);
			}
		}
		goSlotLeftButton.SetActive(VsAvatarSlot.slotIndex >= 1);
		goSlotRightButton.SetActive(VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount - 1);
		goCantUseChara.SetActive(VersusManager.Rule.IsInvalidAvatar(null));
		goCantUseEquip.SetActive(VersusManager.Rule.UseMissionEquip);
	}

	// スロット欄に反映
	private void UpdateEnemySlot()
	{
		// The companion slot is drawn at 0.667 brightness when it cannot be selected. The first
		// slot is always at full white.
		for (int a = 0; a < 2; a++)
		{
			var slotGameObj = guiInfoRival.slots[a];
			slotGameObj.SetActive(true);
			slotGameObj.SetSprite(a == rivalIndex ? "123_ButtonRC1_Base" : "123_ButtonRC1_Base_OFF");
			slotGameObj.GetComponent<UIButton>().defaultColor = a == 0 || enableDispCompanion ? UnityEngine.Color.white : UnityEngine.Color.white * 0.667f;
		}
	}

	// 録画ボタン表示
	private void UpdateRecButton()
	{
		var isOn = SnsPostUtil.movieRecOn;

		goRecButton.FindChild("On").SetActive(isOn);
		goRecButton.FindChild("Off").SetActive(!isOn);
	}

	// 乱入ボタン表示
	private void UpdateCallButton()
	{
		// The on/off art and the collider follow enableRannyuCall, so a disabled button also
		// ignores taps.
		var isEnable = enableRannyuCall;

		goCallButton.FindChild("On").SetActive(isEnable);
		goCallButton.FindChild("Off").SetActive(!isEnable);
		goCallButton.GetComponent<BoxCollider>().enabled = isEnable;
	}

	/// <summary>
	/// Forces the call button off whatever enableRannyuCall says. Grade battles use this.
	/// </summary>
	private void DisableCallButton()
	{
		goCallButton.FindChild("On").SetActive(false);
		goCallButton.FindChild("Off").SetActive(true);
		goCallButton.GetComponent<BoxCollider>().enabled = false;
	}

	// ダブルアップボタン表示
	private void UpdateDoubleUpButton()
	{
		// A Balloon appears on the button while a DoubleBetRateUp event is active.
		var isEnable = enableDoubleUp && isDoubleUp == false;

		goDoubleUpButton.SetActive(isEnable);
		if(isEnable)
		{
			var e = EventManager.GetCurrentEventInfos().FirstOrDefault(info => info.type == EventManager.EventType.DoubleBetRateUp);
			goDoubleUpButton.FindChild("Balloon").SetActive(e != null);
		}
	}

	// ダブルアップ
	private void SetDoubleUp()
	{
		// isDoubleUp is set only after the cut-in ends. UpdateEachButtons then hides the rival
		// change, call and double-up buttons, all of which check it.
		StartCoroutine(DoCutinEffect(CutinType.DoubleUp, () =>
			{
				isDoubleUp = true;
				SetMark(Mark.DoubleUp);
				UpdateEachButtons();
			}));
	}

	// ダブルアップ無効化
	private void DisableDoubleUp()
	{
		// This turns double-up off for the whole visit, since only OnEnable sets enableDoubleUp
		// back to true.
		enableDoubleUp = false;
		UpdateDoubleUpButton();
	}

	private void UpdateStateText(bool disp = true)
	{
		// Calling with disp false clears and hides the label. In a duel the text depends on
		// whether both sides have started.
		labelStateText.text = string.Empty;
		if (disp && VersusManager.IsDuelBattle())
		{
			labelStateText.text = DuelUtil.SyncStartBattle || DuelUtil.IsAlone ? "決闘を開始します。" : "対戦相手の開始を待っています。";
		}
		labelStateText.gameObject.SetActive(disp);
	}

	private void SetTimer(bool initial = false, bool waitForBattle = false, Action onTimeup = null)
	{
		// initial sets 30 000 ms and takes priority. waitForBattle alone sets 3 000 ms. Neither
		// sets 0. The shared stopwatch restarts only for a non-zero target.
		timerTarget = (initial ? 30 : waitForBattle ? 3 : 0) * 1000;
		if (timerTarget > 0)
		{
			GameManager.stopwatch.Reset();
			GameManager.stopwatch.Start();
		}
		if (initial)
		{
			goTimer.SetSprite("Base", "147_VsMsg_TimeInfo_Base1");
		}
		if (waitForBattle)
		{
			goTimer.SetSprite("Base", "147_VsMsg_TimeInfo_Base2");
		}
		timerCallback = onTimeup;
	}
	private void UpdateTimer()
	{
		long msecs = GameManager.stopwatch.ElapsedMilliseconds;
		// Shows whole seconds rounded up. For example, 12 300 ms elapsed of 30 000 leaves 17 700
		// ms, shown as 18. At 0 the callback fires once and is cleared, and later frames only stop
		// the stopwatch again.
		float remainingMs = Mathf.Max(0, timerTarget - msecs);
		labelTimerRemainTime.text = Mathf.CeilToInt(remainingMs / 1000.0f).ToString();
		if (remainingMs == 0.0f)
		{
			GameManager.stopwatch.Stop();
			timerTarget = 0;
			if (timerCallback != null)
			{
				timerCallback();
				timerCallback = null;
			}
		}
	}

	// スロット切替
	private void SetSlot(int slot)
	{
		// An out-of-range slot is logged and clamped rather than rejected. With 3 avatars, slot 5
		// becomes 2.
		if (slot < 0 || VsAvatarSlot.avatarCount <= slot)
		{
			UnityEngine.Debug.LogError("VsMenu: Invalid slot id: " + slot);
			slot = UnityEngine.Mathf.Clamp(slot, 0, VsAvatarSlot.avatarCount - 1);
		}

		GameManager.PlaySFX("se_sys_kettei02");

		// Every player model is hidden before the slot changes, so only the newly selected avatar
		// is shown.
		ModelManager.HideAllPlayers();
		VsAvatarSlot.slotIndex = slot;

		SetupBg();
		ModelManager.player.ShowAndDefaultMotion(goMatchPlayerCamera);

		UpdatePlayerInfo(guiInfoPlayer, GameManager.playerVs);
		UpdateSlot();
		UpdateGoBattleButton();
	}

	// 相手スロット切替
	private void SetEnemySlot(int slot)
	{
		// Selecting the companion is refused silently, without a sound, when enableDispCompanion
		// is false. Re-selecting the current slot plays the sound but changes nothing.
		if (slot > 0 && this.enableDispCompanion == false)
			return;

		GameManager.PlaySFX("se_sys_kettei02");

		if (rivalIndex == slot)
			return;
		rivalIndex = slot;

		if (rivalIndex == 0)
		{
			ModelManager.rival.ShowAndDefaultMotion(goMatchRivalCamera);

			// Going back to the main rival while the companion camera is active stops the frame-in
			// by name, which works because it was started by name, and plays the companion's out
			// motion.
			if (goMatchRivalCompanionCamera.activeSelf)
			{
				StopCoroutine("FrameInEnemyCompanion");
				GameManager.enemyVs.Companion.SetCharaMotion("friend_out01");
			}
		}
		else
		{
			ModelManager.rivals_friend.ShowAndDefaultMotion(goMatchRivalCompanionCamera);
			StartCoroutine("FrameInEnemyCompanion");
		}

		UpdatePlayerInfo(guiInfoRival, GetEnemyVs());
		UpdateEnemySlot();
	}

	private IEnumerator FrameInEnemyCompanion()
	{
		// Plays the entry motion, waits each frame until it ends, then returns the companion to
		// its default motion.
		var playerVs = GameManager.enemyVs.Companion;
		playerVs.SetCharaMotion("friend_in01");
		while (!playerVs.IsFinishedMotion("friend_in01"))
		{
			yield return null;
		}
		playerVs.SetCharaDefaultMotion();
	}

	// ユーザー入力
	public void OnClickSlotButton()
	{
		string buttonName = UIButton.current.name;
		// Slot buttons are named "Slot1", "Slot2" and so on, as GUIInfo looks them up. "Slot2"
		// gives index 1.
		int id = int.Parse(buttonName.Substring("Slot".Length)) - 1;

		if (VsAvatarSlot.slotIndex != id)
		{
			SetSlot(id);
		}
	}

	public void OnClickEnemySlotButton()
	{
		string buttonName = UIButton.current.name;
		int id = int.Parse(buttonName.Substring("Slot".Length)) - 1;

		SetEnemySlot(id);
	}

	public void OnClickLeftButton()
	{
		if (VsAvatarSlot.slotIndex > 0)
		{
			SetSlot(VsAvatarSlot.slotIndex - 1);
		}
	}

	public void OnClickRightButton()
	{
		if (VsAvatarSlot.slotIndex < VsAvatarSlot.avatarCount - 1)
		{
			SetSlot(VsAvatarSlot.slotIndex + 1);
		}
	}

	public void BackButtonClick()
	{
		// Setting the flag first makes any pending battle coroutine stop before it moves to
		// another scene.
		isBackToMenu = true;
		SceneManager.Transit("VGoToTopMenu");
		InputCanceler.SetActiveInTransit();
	}

	private void BackToDuelMenu()
	{
		isBackToMenu = true;
		SceneManager.Transit("VGoToDuelMenu");
		InputCanceler.SetActiveInTransit();
	}

	public void OnClickRecButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		SnsPostUtil.movieRecOn = !SnsPostUtil.movieRecOn;
		UpdateRecButton();
	}

	public void OnClickDoubleUpButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		var key = "dlgDoubleUpCheckVariation";
		// The dialog shows a multiplier of 2.0 unless a DoubleBetRateUp event supplies its own
		// value.
		var battleCoinUpVariation = 2.0f;
		var e = EventManager.GetCurrentEventInfos().FirstOrDefault(info => info.type == EventManager.EventType.DoubleBetRateUp);
		if(e != null)
		{
			battleCoinUpVariation = e.value;
		}
		var args = new string[] { battleCoinUpVariation.ToString() };
		MessageDialog.Open(key, () =>
		{
			// Double-up needs at least one battle coin. Otherwise the player is offered a recovery
			// dialog, after which the selected avatar is applied again.
			if(GameManager.playerVs.GetVsCoins() > 0)
			{
				SetDoubleUp();
			}
			else
			{
				MessageDialog.Open("dlgGemUseBattleCoinLack", () =>
				{
					StaminaRecoverDialog.Open(() =>
					{
						GameManager.playerVs.SelectAvatar(lastCharaSlot);
					});
				});
			}
		},
		null,
		args);
	}

	public void OnClickBattleButton()
	{
		// The flag blocks repeated taps and the timer's automatic press until the start is
		// cancelled.
		if (isClickBattleButton)
			return;
		isClickBattleButton = true;

		if (VersusManager.Rule.IsInvalidAvatar(null))
		{
			GameManager.PlaySFX("se_sys_error");
			isClickBattleButton = false;
			return;
		}

		GameManager.PlaySFX("se_sys_kettei02");
		SnsPostUtil.SaveMovieRecSwitch();

		// A duel non-owner in a companion rule first fetches candidates and continues only in that
		// request's callback.
		if (VersusManager.IsDuelBattle() && VersusManager.Rule.IsCompanion && !DuelUtil.IsOwner)
		{
			NetworkManager.GetCandidates(WantToGoBattle, true);
		}
		else
		{
			WantToGoBattle();
		}
	}

	private void WantToGoBattle()
	{
		NoahHandler.SetOfferMode(false);

		// Mission battles skip match setup here. Duels pass their match parameters to both the
		// manager and the player, and the enemy gets none.
		if (!VersusManager.IsMissionBattle())
		{
			var matchParam = VersusManager.IsDuelBattle() ? DuelUtil.matchParam : null;
			VersusManager.SetupMatch(matchParam);
			GameManager.playerVs.SetupMatch(matchParam);
			GameManager.enemyVs.SetupMatch(null);
		}

		// Before the first tutorial scenario is done, the battle starts right away with no
		// companion step.
		if (!VsScenario.IsEndTutorialScenario1())
		{
			ReadyToBattle();
			return;
		}

		Action<PlayerVs> doGoBattle = playerVs =>
		{
			InputCanceler.SetActive(true);

			// The friend list is hidden first. A chosen companion is attached only after the hide
			// finishes, and the battle request follows.
			VsFriendSelectList.Hide(true, 0.3f, () =>
			{
				if (playerVs != null)
				{
					GameManager.playerVs.SetCompanion(playerVs);
				}
				ReadyToBattle();
			});
		};

		Action doFriendSelect = () =>
		{
			MenuHeader.ShowHeader(dispBackButton: true);
			VsFriendSelectList.Show(VsFriendSelectList.Mode.RankingBattle, () =>
			{
				// Closing the list without choosing re-allows the battle button and hides the
				// header again.
				isClickBattleButton = false;
				VsFriendSelectList.Hide(true);
				MenuHeader.HideHeader();
			},
			selectedItem =>
			{
				FriendDialog.Open(FriendDialog.Mode.RankingBattle, selectedItem.playerVs, () =>
				{
					doGoBattle(selectedItem.playerVs);
				});
			});
		};

		Action doStart = () =>
		{
			if (VersusManager.Rule.IsCompanion)
			{
				doFriendSelect();
			}
			else
			{
				doGoBattle(null);
			}
		};

		// If the second tutorial scenario is pending, it plays first and the normal start runs
		// when it quits.
		if (!VsScenario.IsEndTutorialScenario2())
		{
			Action<bool> fadeCallback = onStart => TransitToScenario(onStart);
			Action scenarioQuit = () =>
			{
				doStart();
				DrawUtil.SetScreenMaskNormal();
			};
			VsScenario.Tutorial_2ndStart(fadeCallback, scenarioQuit);
		}
		else
		{
			doStart();
		}
	}

	private void ReadyToBattle()
	{
		InputCanceler.SetActive(true);

		MenuHeader.HideHeader();

		// The double-up state is handed to VersusManager before any mode-specific request is sent.
		VersusManager.SetDoubleUp(isDoubleUp);

		switch (VersusManager.battleMode)
		{
		case VersusManager.BattleMode.Ranking:
			NetworkManager.RankingMatch(isDoubleUp, NetworkManager.OnSuccess(GoToBattle));
			break;
		case VersusManager.BattleMode.Event:
			NetworkManager.EventMatch(NetworkManager.OnSuccess(GoToBattle));
			break;
		case VersusManager.BattleMode.Mission:
			NetworkManager.MissionMatch(NetworkManager.OnSuccess(GoToBattle));
			break;
		case VersusManager.BattleMode.Duel:
			Action start = () =>
			{
				goFooterButtons.Hide();
				UpdateStateText();
				DuelUtil.StartDuel(() =>
				{
					// Reaching sync goes to the battle. If the duel is not synced and DuelUtil
					// reports the player as the enemy, a failure dialog leads back to the duel
					// menu.
					if (DuelUtil.SyncStartBattle)
					{
						GoToDuelBattle();
					}
					else if (DuelUtil.IsEnemy)
					{
						MessageDialog.Open("dlgDuelFailed", BackToDuelMenu);
					}
				});
			};
			// The avatar is uploaded only if the player changed slots on this screen. The loading
			// icon stays locked until the upload finishes, and then the duel starts.
			if (firstCharaSlot != lastCharaSlot)
			{
				LoadingIcon.Show();
				LoadingIcon.isLock = true;
				NetworkManager.SetAvatar(() =>
				{
					LoadingIcon.isLock = false;
					LoadingIcon.Hide();
					start();
				});
			}
			else
			{
				start();
			}
			break;
		default:
			UnityEngine.Debug.LogError("Invalid battle mode");
			break;
		}
	}

	private void GoToBattle()
	{
		// Started through GameManager rather than this component.
		GameManager.StartCoroutine(DoGoToBattle());
	}

	private void GoToDuelBattle()
	{
		GameManager.StartCoroutine(DoGoToDuelBattle());
	}

	private IEnumerator DoGoToDuelBattle()
	{
		// Clearing the updater stops the duel polling so it cannot trigger the setup a second
		// time.
		updater = null;

		InputCanceler.SetActive(true);
		InputCanceler.isLock = true;

		const float animTime = 3.0f;
		const float blackoutTime = 0.5f;

		// If the rival was never fully shown, the whole setup runs here and is awaited first.
		if (dispChara == false)
		{
			yield return StartCoroutine(DoSetupForBattle());
		}

		// A 3-second count is shown while the 3.5-second wait (animation plus blackout) runs.
		SetTimer(waitForBattle: true);

		yield return new WaitForSeconds(animTime + blackoutTime);

		InputCanceler.isLock = false;
		InputCanceler.SetActive(false);

		// Waits for open dialogs to close. A failure dialog may have sent the player back, which
		// the isBackToMenu check then catches.
		while (MessageDialog.isAnyDialogActive())
		{
			yield return null;
		}

		if (isBackToMenu)
		{
			// メニューへ戻る場合は、DoGoToBattle に入らずこのメソッド終了。戻るときは向こうで後始末する。
			yield break;
		}

		// 決闘メッセージ表示後に対戦開始。
		yield return GameManager.StartCoroutine(DoGoToBattle());
	}

	private IEnumerator DoGoToBattle()
	{
		// The duel failure handlers are cleared so that a disconnect during the transition no
		// longer opens the failure dialog.
		updater = null;

		DuelUtil.onDisconnected = null;
		DuelUtil.onTimeOut = null;
		DuelUtil.onEnemyLeaved = null;

		if (isBackToMenu)
		{
			// メニューへ戻る場合は、アセットロードやシーン遷移せずこのメソッド終了。戻るときは向こうで後始末する。
			yield break;
		}

		// The current background textures are cloned for the battle scene. A missing texture stays
		// null.
		BattleVs.roBgPlayer = BgManager.roMainTex != null ? BgManager.roMainTex.clone() : null;
		BattleVs.roBgRival = BgManager.roSubTex != null ? BgManager.roSubTex.clone() : null;
		// In non-duel battles, a pending text-input tutorial takes over here and the transition
		// does not happen.
		if (!VersusManager.IsDuelBattle() && Tutorial.StartTutorial(Tutorial.TutorialType.vsTextInput))
		{
			yield break;
		}

		// GUIの切り替わりが見えた瞬間に初期化
		BattleVs.state = BattleVs.State.battleStart;

		// Once the battle scene is enabled, the duel timer is hidden.
		Action onLoaded = () =>
		{
			if (VersusManager.IsDuelBattle())
			{
				goTimer.Hide();
			}
		};
		SceneManager.Transit("VGoToBattleVs", onEnable: onLoaded);
		InputCanceler.SetActiveInTransit();
	}

	/// <summary>
	/// Holds the widgets of one side's panel (player or rival), looked up once by path under its
	/// root. slots holds one entry per slot button, and skills holds four lines where the fourth is
	/// the word book.
	/// </summary>
	class GUIInfo
	{
		public readonly UnityEngine.GameObject root;

		public readonly UnityEngine.GameObject[]	slots;
		public readonly UnityEngine.GameObject[]	skills;
		public readonly UnityEngine.GameObject skillPanel;

		public readonly UnityEngine.GameObject status;
		public readonly UnityEngine.GameObject classGrade;

		public readonly UILabel						name;
		public readonly UILabel						title;
		public readonly UILabel						hitPoint;
		public readonly UILabel						attack;

		public GUIInfo(UnityEngine.GameObject root, int slotCount)
		{
			this.root = root;

			// slotCount sets how many slot buttons are looked up (3 for the player, 2 for the rival);
			// there are always 4 skill lines, the fourth being the word book.
			slots = new UnityEngine.GameObject[slotCount];
			// Skill lines are found as Line1 to Line4 under SkillPanel, and slots as Slot1 and up
			// under the root.
			skills = new UnityEngine.GameObject[4];
			status = root.FindChild("Status");
			classGrade = status.FindChild("Degree/Line2/League");
			skillPanel = root.FindChild("SkillPanel");

			for (int i = 0; i < slotCount; i++)
			{
				slots[i] = root.FindChild(string.Format("Slot{0}", 1 + i));
			}

			for (int i = 0; i < 4; i++)
			{
				skills[i] = skillPanel.FindChild(string.Format("Line{0}", 1 + i));
			}

			// The name, title, hit point and attack labels are taken from fixed paths under
			// Status/Degree.
			title		= status.GetComponent<UILabel>("Degree/Title");
			name		= status.GetComponent<UILabel>("Degree/Line1/Name");
			hitPoint	= status.GetComponent<UILabel>("Degree/Line3a/Value");
			attack		= status.GetComponent<UILabel>("Degree/Line3b/Value");
		}
	}
}
