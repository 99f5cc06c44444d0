/*
 * Drives the versus battle screen as a state machine: Update reacts once to each change of the
 * static state and runs, in turn, the start intro, the timed text input, the exit transition and
 * the animated battle result. In the result phase a time-ordered list of BattleSequence actions
 * for both sides is built, and UpdateBattleSequence replays it against a stopwatch. Each attack
 * applies damage and starts a CharaAnim coroutine that shows speech bubbles, cut-ins, motions and
 * background shakes. Static counters such as isAnimating and mustWaitCharaAnim let these
 * coroutines wait on each other, and a skip mode runs the remaining actions at once. After a
 * finish it plays KO or overkill effects, judges the match, shows the result screen and returns to
 * the right menu through Exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

//
// バトル画面の進行をつかさどるコンポーネントです
//
public class BattleVs : MonoBehaviour
{
	/// <summary>
	/// Scene object names that InitPanel looks up once. The order must match the Panel enum,
	/// because panels[(int)Panel.x] reads from the same position.
	/// </summary>
	private readonly string[] panelNames = new string[] {
		"BattleStartPanel",
		"BattleEndPanel",
		"BattleEndHanteiPanel",
		"BattleEndShikkakuPanel",
		"CharaStatusPanel",
		"HeaderPanel",
		"OverlapPanel",
		"TextInputBgPanel",
		"TextInputIntroPanel",
		"TimeUpPanel",
	};

	/// <summary>
	/// Indexes into panels. Count is not a panel; it sizes the array, so any new entry needs a
	/// matching name at the same position in panelNames.
	/// </summary>
	private enum Panel
	{
		battleStartPanel,
		battleEndPanel,
		battleEndHanteiPanel,
		battleEndShikkakuPanel,
		charaStatusPanel,
		headerPanel,
		overlapPanel,
		textInputBgPanel,
		textInputIntroPanel,
		timeUpPanel,
		Count,
	}

	/// <summary>
	/// Set by OnClick during the overkill replay. Once it is true, UpdateBattleSequence stops
	/// showing bubbles for the remaining player attacks except the last one. It is reset to false
	/// when that replay starts.
	/// </summary>
	public static bool overkillCancelled;

	/// <summary>
	/// True from the moment StartBattleResult starts the stopwatch until the end screens of the
	/// result phase. OnApplicationPause reads it to decide whether to resume the stopwatch.
	/// </summary>
	private bool isBattleResultStarted = false;

	/// <summary>
	/// While true, UpdateBattleSequence runs every remaining action without waiting for its time,
	/// and attack animations are replaced by gauge updates.
	/// </summary>
	private static bool battleSkip = false;

	/// <summary>
	/// Gate for SetBattleSkip. It is cleared as soon as a defender is defeated, and after that the
	/// skip button has no effect.
	/// </summary>
	private static bool enableBattleSkip = false;

	/// <summary>
	/// Set when a defender is defeated. CharaAnim then closes the white skip overlay before it
	/// plays the finishing animation.
	/// </summary>
	private static bool isBattleFinished = false;

	/// <summary>
	/// Time-ordered actions for the current match, rebuilt by SetupBattleResult. After the match
	/// the same list is handed to the battle log dialog.
	/// </summary>
	public static List<BattleSequence> sequences = new List<BattleSequence>();

	/// <summary>
	/// Measures result playback in milliseconds, compared against each BattleSequence.time.
	/// CharaAnim stops it while an attack animates, so later actions wait until that animation is
	/// done.
	/// </summary>
	Stopwatch stopwatch = new Stopwatch();

	// ----------------------------------------
	// 会話モーションのブレンド値(文字数ごと)
	// ----------------------------------------

	static readonly float[] TalkBlendList = new float[] {
		0.0f,	// 0文字(ダメージ 100 のときはこれが使われる)
		0.0f,	// 1文字
		0.0f,	// 2文字
		0.4f,	// 3文字
		0.4f,	// 4文字
		0.6f,	// 5文字
		0.6f,	// 6文字
		0.6f,	// 7文字
		0.8f,	// 8文字
		0.8f,	// 9文字
		1.0f,	// 10文字～
	};

	// ----------------------------------------
	// バトル開始時にアンロードするシーン
	// ----------------------------------------

	static readonly string[] UnLoadSceneNameForBattleStart =
	{
		"itemStore",
		"gacha",
		"gachaEffect",
		"chara_shp_F01",
	};

	// ----------------------------------------
	// パーツへの参照
	// ----------------------------------------
	private static GameObject battleVsAvatarsRoot;

	/// <summary>
	/// Intro overlay holding the Ready and Start graphics and the duel skill list;
	/// AwakeForBattleEffect finds it under the battle effect camera.
	/// </summary>
	private static GameObject textInputIntroPanel;

	/// <summary>
	/// Countdown label panel shared by the duel start wait and the duel end wait.
	/// </summary>
	private static GameObject textInputWaitingPanel;

	/// <summary>
	/// Round banner that ShowBattleResultStart shows briefly.
	/// </summary>
	private static GameObject battleResultRoundPanel;

	/// <summary>
	/// Overkill score panel. Its Root/WordPoint child holds the damage label that counts up.
	/// </summary>
	private static GameObject battleOverkillEffectPanel;

	/// <summary>
	/// KO banner that DoKOEffect turns on and off while game time is frozen.
	/// </summary>
	private static GameObject battleKOEffectPanel;

	/// <summary>
	/// Holds the MissionResult component that ShowMissionResult waits on.
	/// </summary>
	private static GameObject missionResultPanel;

	private static GameObject revivalEffectL;

	private static GameObject revivalEffectR;

	/// <summary>
	/// The three attack-up objects and the three defence-up objects are switched together by
	/// SetAttackUpEffects and SetDefenceUpEffects.
	/// </summary>
	private static GameObject attackUpEffect1;

	private static GameObject attackUpEffect2;

	private static GameObject attackUpEffect3;

	private static GameObject defenceUpEffect1;

	private static GameObject defenceUpEffect2;

	private static GameObject defenceUpEffect3;

	/// <summary>
	/// Particle emitters for the extra HP recovery, left for the player and right for the enemy.
	/// Emission stays at zero except while StartRecoverEffect runs.
	/// </summary>
	private static GameObject extraStrengthEffectL;

	private static GameObject extraStrengthEffectR;

	/// <summary>
	/// Reset-item icons played by CharaAction_Reset, left for the player side and right for the
	/// enemy side.
	/// </summary>
	private static GameObject resetItemEffectL;

	private static GameObject resetItemEffectR;

    /// <summary>
    /// Prefab that ShowPrizeEffect instantiates when the enemy is defeated.
    /// </summary>
    public GameObject downEffectPrefab;

    /// <summary>
    /// Static, so InitPanel fills it only once; later battle screens and the static FinishBattle
    /// reuse the same references.
    /// </summary>
    private static GameObject[] panels;

	private static InitInputPanelVs initInputPanelVs;

	// フキダシ用のオブジェクト
	private FukidashiVs fukidashiVs;

	// カットインエフェクト用のオブジェクト
	private static CutInEffectVs cutInEffectVs;

	// ----------------------------------------
	// その他
	// ----------------------------------------

	private static int bgTexSceneId;
	/// <summary>
	/// Private copy of the gray text-input background. It is owned here and destroyed in
	/// ReleaseTextInputBgTexture, and it stays null until the async load finishes or when that load
	/// fails.
	/// </summary>
	private static Texture2D textInputBgTexture;

	/// <summary>
	/// ReleaseForBattleEffect clears its texture slot before unloading it, so the start panel is
	/// not left pointing at an unloaded texture.
	/// </summary>
	public static ReffedObject roBgPlayer;	// 必ずDupする。そうしないとモデルを読み出せないので不便
	public static ReffedObject roBgRival;	// 必ずDupする。そうしないとモデルを読み出せないので不便

	/// <summary>
	/// Per-side companion state shared by FriendIn and FriendOut. disp says whether the companion
	/// is on screen or on its way in, anim says whether an enter or exit motion is running, and
	/// animName names the motion that owns the running loop.
	/// </summary>
	private class FriendStatus
	{
		public bool isPlayer;
		public float outPosX;
		public float inPosX;
		public bool disp;
		public bool anim;
		public string animName;
		/// <summary>
		/// Reads the companion from GameManager on every access instead of caching it; it assumes
		/// that side has a companion.
		/// </summary>
		public PlayerVs.AvatarVs avatar
		{
			get { return isPlayer ? GameManager.playerVs.Companion.avatar : GameManager.enemyVs.Companion.avatar; }
		}
	}

	/// <summary>
	/// Single argument for FriendIn and FriendOut, which are started by name and so can take only
	/// one parameter. delayTime is how long FriendOut waits before its exit motion.
	/// </summary>
	private struct FriendInOutParam
	{
		public bool isPlayer;
		public float delayTime;
		public FriendInOutParam(bool isPlayer) { this.isPlayer = isPlayer; delayTime = 0f; }
	}

	/// <summary>
	/// One record per side, reused across attacks, so a new FriendIn can see a FriendOut that is
	/// still running.
	/// </summary>
	private FriendStatus friendStatusPlayer = new FriendStatus();
	private FriendStatus friendStatusEnemy = new FriendStatus();

	// ----------------------------------------
	// フラグ
	// ----------------------------------------

	public static State state = State.none;

	/// <summary>
	/// Last state that Update acted on. Comparing it with state makes each state's entry work run
	/// only once.
	/// </summary>
	static State prevState = State.none;

    /// <summary>
    /// Screen phases in the order Update moves through them: battleStart, textInput, textInputExit,
    /// battleResult.
    /// </summary>
    public enum State
	{
		none,
		battleStart,
		textInput,
		textInputExit,
		battleResult,
	}

	/// <summary>
	/// Counter-based flag that several coroutines can hold at once. It reads true while there have
	/// been more SetActive(true) calls than SetActive(false) calls. Because it is a struct, it must
	/// be changed through the static field itself; a copy would not update the shared count.
	/// </summary>
	public struct ActiveFlag
	{
		int count;
		public void SetActive(bool active) {
			if (active) count++;
			else count--;
			// The uint cast turns a negative count into a huge value, so too many releases warn as
			// well as more than ten holders. Example: a count of -1 becomes 4294967295.
			if ((uint)count > 10) {
				Debug.LogWarning("ActiveFlag: too many called");
			}
		}
		public bool IsActive { get { return count > 0; } }
		/// <summary>
		/// Lets callers write while (isAnimating) directly.
		/// </summary>
		public static implicit operator bool(ActiveFlag self) { return self.IsActive; }
	}

	// アニメーション中はtrue
	public static ActiveFlag isAnimating;

	// カットイン表示中
	public static ActiveFlag mustWaitCutinEffect;

	// キャラクターのモーションが再生中
	public static ActiveFlag mustWaitCharaAnim;
	//===========================================
	// 定数
	//===========================================

	// 5文字でレベル1、8文字でレベル2、10文字でレベル3
	static readonly int[] EffectLevels = new int[]
	{
		0, 0, 0, 0, 0, 1, 1, 1, 2, 2, 3
	};

	/// <summary>
	/// Last attacker and hit sound, kept so that SetLastAttackMotion can replay them.
	/// </summary>
	struct AttackMotionParam
	{
		public PlayerVs attacker;
		public string seName;
	}

	static AttackMotionParam lastAttackMotion;

	/// <summary>
	/// Arguments of the last SetDefenderMotion call, kept so that SetLastDefenseMotion can replay
	/// the same defender reaction.
	/// </summary>
	struct DefenseMotionParam
	{
		public PlayerVs defender;
		public int damage;
		public int chain;
		public bool isFinish;
		public bool bBigDamageMotion;
	}

	static DefenseMotionParam lastDefenseMotion;

	//===========================================
	// テキストinput
	//===========================================

	private static bool waitingForExitInputText;

	// スコア
	public static int totalScore = 0;

	//===========================================
	// バトル詳細画面
	//===========================================

	public static bool IsBattleAnimSkip()
	{
		return battleSkip;
	}

	/// <summary>
	/// Entry work of the battleResult state. It places the models, builds the action list, parks
	/// the companions off screen, shows the status panels and the round banner, and plays the extra
	/// HP recovery if either side has any. Only then does it start the stopwatch and
	/// UpdateBattleSequence. The skip button stays hidden until the stopwatch starts.
	/// </summary>
	IEnumerator StartBattleResult()
	{
		// Recording starts here only when word input is not part of the movie; in the other case
		// ShowTextInput has already started it.
		if (SnsPostUtil.IsMovieOn && ! SnsPostUtil.containWordInput)
		{
			SnsPostUtil.MovieRecStart();
		}
		SetPlayerBattlePosition();

		// 戦闘の1試合の対戦を組み上げる
		SetupBattleResult();

		// 友だちの初期化
		SetupFriends();

		SetCharaDefaultMotion();

		DrawUtil.Show(panels[(int)Panel.headerPanel]);
		DrawUtil.Show(panels[(int)Panel.charaStatusPanel]);
		DrawUtil.Show(panels[(int)Panel.overlapPanel]);
		
		battleSkip = false;
		enableBattleSkip = true;
		isBattleFinished = false;
		
		SetBattleSkipButton(false); // まだ飛ばせない

		// 1 ROUND 表示
		StartCoroutine(ShowBattleResultStart(1));

		// EXHPがある場合は回復演出
		bool bExP = GameManager.playerVs.ExHitPoint > 0;
		bool bExE = GameManager.enemyVs.ExHitPoint > 0;
		if (bExP || bExE)
		{
			yield return StartCoroutine(ShowBattleResultRecoverEffect());
		}
		else
		{
			// Without extra HP, a fixed 1.6-second pause takes the place of the recovery effect
			// while the round banner is still up.
			yield return new WaitForSeconds(1.2f + 0.4f);
		}

		// カウント開始
		stopwatch.Reset();
		// Every BattleSequence.time is measured from this moment.
		stopwatch.Start();

		SetBattleSkipButton(true);

		isBattleResultStarted = true;
		
		// バトル進行開始
		StartCoroutine(UpdateBattleSequence());
	}

	/// <summary>
	/// 1対1のバトルをシミュレート
	/// </summary>
	void SetupBattleResult()
	{
		PlayerVs playerVs = GameManager.playerVs;
		PlayerVs enemyVs = GameManager.enemyVs;

		// この試合で必要なステータスを初期化
		playerVs.SetupBattle();
		enemyVs.SetupBattle();

		// 試合の行動列を構成する
		sequences = BattleSequence.Unite(playerVs, enemyVs).ToList();

		// アニメーションが分散するように、いい感じの間隔調整
		BattleSequence.AdjustTime(ref sequences);
	}

	/// <summary>
	/// Checks whether the enemy's damage so far, plus every player-side action from index onward,
	/// reaches 1.2 times its total HP. Example: MaxHitPoint 1000 and ExHitPoint 200 give a
	/// threshold of 1440, so 900 already taken plus 600 still to come counts as an overkill.
	/// </summary>
	bool CheckOverKill(int index)
	{
		int enemyDamage = GameManager.enemyVs.Damage + sequences.Skip(index).Where(s => s.IsPlayerSide()).Select(s => s.GetDamage()).Sum();
		// HPの1.2倍のオーバーキルが出た
		return enemyDamage >= (GameManager.enemyVs.MaxHitPoint + GameManager.enemyVs.ExHitPoint) * 1.2f;
	}

	/// <summary>
	/// Position of the last player attack in sequences, or 0 when the player has none.
	/// LastOrDefault finds the item, LastIndexOf locates it, and Math.Max keeps the result from
	/// going below 0.
	/// </summary>
	int GetLastPlayerAttackIndex()
	{
		if (GetPlayerAttackCount() == 0)
		{
			return 0;
		}
		return Math.Max(
			sequences.LastIndexOf(sequences.LastOrDefault(r => r.IsPlayerSide() && r.IsAttack())),
			0
			);
	}

	/// <summary>
	/// UpdateBattleSequence passes whether this count is zero to VersusManager.Judge.
	/// </summary>
	int GetPlayerAttackCount()
	{
		return sequences.Count(r => r.IsPlayerSide() && r.IsAttack());
	}

	/// <summary>
	/// Counts player-side actions strictly after index.
	/// </summary>
	int GetRemainPlayerActionCount(int index)
	{
		return sequences.Skip(index + 1).Count(r => r.IsPlayerSide());
	}

	/// <summary>
	/// Applies the attack at index to its defender, stores the damage in the sequence and starts
	/// CharaAnim for it. It returns (finished, overkill). Finished means the defender was defeated.
	/// Overkill is set only for a player blow when the player damage still to come, counted from
	/// the next action, reaches the CheckOverKill threshold. A defeat also turns skipping off.
	/// </summary>
	KeyValuePair<bool, bool> AnimAttack(BattleSequence bs, int index, int lastPlayerAttackIndex)
	{
		// In every caller this is the same element as bs; both names are used below.
		BattleSequence bsNow = sequences.ElementAt(index);
		bool isFinish = false;
		bool isOverkill = false;

		// 攻撃と防御
		PlayerVs defender = bsNow.GetDefender();
		WordInfo wordInfo = bsNow.GetWordInfo();
		int damage = bsNow.GetAttacker().Attack(defender, wordInfo);
		bsNow.damage = damage;

		if (defender.Defeated())
		{
			// 倒した
			isFinish = true;
			// Marks the match as decided, so CharaAnim closes the skip overlay and the skip button
			// stops taking effect.
			isBattleFinished = true;
			enableBattleSkip = false;

			if (bsNow.IsPlayerSide())
			{
				// Counting starts at the next action because this blow's damage is already
				// included in Damage.
				isOverkill = CheckOverKill(index + 1);
			}

			bs.finished = true;
		}

		// Only the player's final attack gets the big damage reaction.
		bool bBigDamageMotion = bsNow.IsPlayerSide() && index == lastPlayerAttackIndex;
		PlayerVs actorPlayer = bsNow.IsPlayerSide() ? GameManager.playerVs : GameManager.enemyVs;
		
		// スキップ中はアニメーションしない
		bool skip = IsBattleAnimSkip() && ! isFinish;

		// 攻撃アニメ再生
		StartCoroutine(
			CharaAnim(
				bs,
				bsNow.IsPlayerSide(),
				bsNow.IsCompanion(),
				actorPlayer,
				defender,
				damage,
				wordInfo,
				false,
				isFinish && (bBigDamageMotion || ! isOverkill),
				isOverkill,
				skip
			)
		);

		return new KeyValuePair<bool, bool>(isFinish, isOverkill);
	}

	/// <summary>
	/// Plays the thinking motion on both characters for a LongTime action.
	/// </summary>
	void AnimLongTime(BattleSequence bs, int index)
	{
		StartCoroutine(CharaAction_LongTime());
	}

	/// <summary>
	/// Plays the reset-item effect on the acting player's side.
	/// </summary>
	void AnimReset(BattleSequence bs, int index)
	{
		BattleSequence bsNow = sequences.ElementAt(index);
		PlayerVs actorPlayer = bsNow.GetActorPlayer();

		// アニメーション再生
		StartCoroutine(CharaAction_Reset(actorPlayer, bsNow.IsPlayerSide()));
	}

	/// <summary>
	/// Asks the dynamic font to rasterize the words of upcoming player actions, so the quick
	/// overkill bubbles need no new glyphs while they play. The count is the number of player-side
	/// actions after index, capped at 20. The loop walks that many consecutive entries starting at
	/// index and requests only the player-side words.
	/// </summary>
	void PrepareFont(int index, int fontSize)
	{
		// 最大20回先までの行動の文字をフォントに用意しておく
		int remainPlayerActionCount = Mathf.Min(GetRemainPlayerActionCount(index), 20);
		for (int i = 0; i < remainPlayerActionCount; i++)
		{
			BattleSequence bs2 = sequences.ElementAt(index + i);

			if (bs2.IsPlayerSide())
			{
				GameManager.font.RequestCharactersInTexture(bs2.word, fontSize);
			}
		}
	}

	/// <summary>
	/// Places the damage marker relative to the score label's width. Unless isLast, it also jitters
	/// the score root's position and scale to make it shake; the last call puts it back at rest.
	/// Example: a label 300 units wide gives x = 150 − 50 = 100.
	/// </summary>
	static void SetDamagePosition(GameObject goDamage, GameObject goScoreRoot, UILabel scoreLabel, bool isLast)
	{
		//------------------------------------
		// スコアの表示位置
		//------------------------------------

		float center = scoreLabel.CalculateBounds().size.x * 0.5f;
		
		Vector3 pos = goDamage.transform.localPosition;
		pos.x = center - 50.0f;
		goDamage.transform.localPosition = pos;
		
		if(! isLast){
			// ラベルを揺らします
			const float shakeRange = 30.0f;
			// Scale is picked between 0.9 and 1.2, and the offset is up to 30 units in both x and
			// y.
			float scale_ = UnityEngine.Random.Range (0.9f, 1.2f);
			goScoreRoot.transform.localPosition = new Vector3 (UnityEngine.Random.Range (-shakeRange, shakeRange), UnityEngine.Random.Range (-shakeRange, shakeRange), 0);
			goScoreRoot.transform.localScale = new Vector3 (scale_, scale_, 1);
		}else{
			// 最終位置へ戻す
			goScoreRoot.transform.localPosition = Vector3.zero;
			goScoreRoot.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Skip button handler. The button is hidden in every case, and nothing more happens if
	/// skipping has already started or a finishing blow has disabled it.
	/// </summary>
	public void SetBattleSkip()
	{
		SetBattleSkipButton(false);
		
		if (battleSkip || !enableBattleSkip)
		{
			return;
		}

		battleSkip = true;

		StartBattleSkipEffect();
	}

	void SetBattleSkipButton(bool active)
	{
		panels[(int)Panel.overlapPanel].FindChild("SkipButton").SetActive(active);
	}

	/// <summary>
	/// The white overlay is switched on, made invisible, and then FadeIn is started on it.
	/// IsActiveBattleSkipEffect waits for its alpha to reach 1.
	/// </summary>
	void StartBattleSkipEffect()
	{
		GameObject whitePanel = panels[(int)Panel.overlapPanel].FindChild("WhitePanel");
		whitePanel.SetActive(true);
		whitePanel.Hide();	// 最初は見えないように
		whitePanel.FadeIn(0.0f);
	}

	/// <summary>
	/// True while the white overlay object is active, whether it is still fading or already fully
	/// white.
	/// </summary>
	bool IsDispBattleSkipEffect()
	{
		GameObject whitePanel = panels[(int)Panel.overlapPanel].FindChild("WhitePanel");
		return whitePanel.activeSelf;
	}

	/// <summary>
	/// True only while the overlay is active and not yet fully opaque, that is, while it is still
	/// fading in.
	/// </summary>
	bool IsActiveBattleSkipEffect()
	{
		GameObject whitePanel = panels[(int)Panel.overlapPanel].FindChild("WhitePanel");
		return whitePanel.activeSelf && (whitePanel.GetComponent<UIWidget>().alpha < 1.0f);
	}

	void EndBattleSkipEffect()
	{
		GameObject whitePanel = panels[(int)Panel.overlapPanel].FindChild("WhitePanel");
		whitePanel.SetActive(false);
	}

	/// <summary>
	/// Main result loop. It walks sequences in order and runs each action once the stopwatch
	/// reaches its time, or at once while skipping. It stops at the first defeat and judges the
	/// match. It then waits for animations and plays either the normal finish or the overkill
	/// replay of the remaining player attacks, applies any leftover damage, shows the end and
	/// result screens, and hands Exit to BattleResult.
	/// </summary>
	IEnumerator UpdateBattleSequence()
	{
		bool isOverkill = false;
		bool isFinished = false;
		int index = 0;

		// Fixed before the loop starts. It decides which attack gets the big-damage reaction and
		// how far the overkill replay runs.
		int lastPlayerAttackIndex = GetLastPlayerAttackIndex();

		// battle sequence
		while (!isFinished && index < sequences.Count())
		{
			// TimeSpan ticks are 100 nanoseconds, so dividing by 10000 gives milliseconds.
			// Example: 2,500,000 ticks is 250 ms.
			int now = (int)(stopwatch.Elapsed.Ticks / 10000);
			BattleSequence bs = sequences.ElementAt(index);

			// An action whose time has not come is tried again next frame; index advances only
			// after an action has run.
			if(battleSkip || now >= bs.time){
				switch (bs.action)
				{
					case (int)BattleSequence.Action.Attack:
					case (int)BattleSequence.Action.AttackWeakPoint:
					case (int)BattleSequence.Action.ChainBreak:
						KeyValuePair<bool, bool> result = AnimAttack(bs, index, lastPlayerAttackIndex);
						isFinished = result.Key;
						isOverkill = result.Value;
						
						// スキップでない時はフキダシ表示の演出待ち
						if (!IsBattleAnimSkip())
						{
							// Waits for the bubble before taking the next action, except after the
							// finishing blow, which falls through to the end logic.
							if (!isFinished)
							{
								while (FukidashiVs.mustWaitFukidashiAction)
								{
									yield return null;
								}
							}
						}
						break;
					// LongTime and Reset only change what is shown, so skipping drops them
					// entirely.
					case (int)BattleSequence.Action.LongTime:
						if (IsBattleAnimSkip())
						{
							break;
						}
						AnimLongTime(bs, index);
						break;
					case (int)BattleSequence.Action.Reset:
						if (IsBattleAnimSkip())
						{
							break;
						}
						AnimReset(bs, index);
						break;
					case (int)BattleSequence.Action.None:
						break;
				}
	
				index++;
			}
			else
			{
				yield return null;
			}
		}

		// バトル勝利判定
		VersusManager.Judge(GetPlayerAttackCount() == 0, isFinished, isOverkill);

		// 対戦後のミッション達成判定
		MissionManager.BattleFinished(VersusManager.mission);

		// index now points just past the finishing blow. This is true when player attacks remain
		// between there and the last one, so the KO effect plays before they are replayed. It is
		// false when the finishing blow was itself the last player attack, because index is then
		// last + 1.
		bool isOverkillAttack = isOverkill && ! (index > lastPlayerAttackIndex);

		// Lets the finishing blow's CharaAnim complete before the overlay is closed.
		while (mustWaitCharaAnim)
		{
			yield return null;
		}

		// 終了なのでスキップ演出を終わらせる
		if (IsDispBattleSkipEffect())
		{
			while (IsActiveBattleSkipEffect())
			{
				yield return null;
			}
			
			EndBattleSkipEffect();
		}

		SetBattleSkipButton(false);

		if (isFinished)
		{
			fukidashiVs.ShowLineEffect(true);
		}
		
		MusicPlayer.Stop(true);
		
		// Overkill on the last player attack: the prize effect and the jingle play now, before the
		// overkill panel appears.
		if (isOverkill && ! isOverkillAttack)
		{
			ShowPrizeEffect();
			PlayWinJingle();
		}

		// アニメーション終了待ち
		while (isAnimating)
		{
			yield return null;
		}

		// Normal end: a finish clears the line effect, and if the enemy is the one defeated, the
		// prize effect and jingle play.
		if (!isOverkill)
		{
			if (isFinished)
			{
				fukidashiVs.ShowLineEffect(false);

				// 倒していたら演出
				if (GameManager.enemyVs.Defeated())
				{
					ShowPrizeEffect();
					PlayWinJingle();
				}
			}
		}
		else
		{
			// オーバーキル
			GameObject goScoreRoot = battleOverkillEffectPanel.transform.FindChild("Root/WordPoint").gameObject;
			GameObject goDamage = goScoreRoot.transform.FindChild("Damage").gameObject;
			UILabel scoreLabel = goScoreRoot.transform.FindChild("Label").GetComponent<UILabel>();

			if (isOverkillAttack)
			{
				// KO演出
				yield return StartCoroutine(DoKOEffect());
			}

			// The panel first plays its idle clip; the score clip plays after the replay.
			battleOverkillEffectPanel.SetActive(true);
			battleOverkillEffectPanel.Play("overkillPanelNone");

			UILabel label = DrawUtil.GetLabel(fukidashiVs._fukidashiPrefab, "Fukidashi/Text");
			// Uses the bubble label's font size, so the requested glyphs match what the bubbles
			// draw.
			PrepareFont(index, label.fontSize);

			// Cleared here so that a tap made before the replay does not count.
			overkillCancelled = false;
			// Shows the player's AP minus the enemy's max HP and starts the counter animation
			// toward that value. The label keeps shaking until the replay reaches the last player
			// attack. Example: AP 1500 against MaxHitPoint 1000 shows 500.
			Action UpdateOverkillScore = () =>
			{
				EncryptedInt point = GameManager.playerVs.AP - GameManager.enemyVs.MaxHitPoint;
				scoreLabel.text = point.ToString();
				SetDamagePosition(goDamage, goScoreRoot, scoreLabel, index < lastPlayerAttackIndex);

				DrawUtil.AnimCounterBegin(scoreLabel.gameObject, (int)point, false, 0.1f);
			};

			// When only the last attack, or nothing, is left to replay, the score is also shown
			// once up front.
			if (index >= lastPlayerAttackIndex)
			{
				UpdateOverkillScore();
			}
			
			// Replays every action up to the last player attack, enemy actions included, and
			// applies their damage without normal timing. Only player attacks get a bubble, 0.1
			// seconds apart.
			for (; index <= lastPlayerAttackIndex; ++index)
			{
				BattleSequence bs = sequences.ElementAt(index);
				// Damage is applied for every entry, even those whose bubble is skipped, so AP and
				// the score stay complete.
				int damage = bs.Attack();
				bs.damage = damage;

				if (!bs.IsPlayerSide())
				{
					// 敵のフキダシは出さない
					continue;
				}

				if (overkillCancelled && index < lastPlayerAttackIndex)
				{
					// ボタンが押されたらフキダシを出さない
					continue;
				}

				if (!bs.IsAttack())
				{
					// 攻撃以外はフキダシを出さない
					continue;
				}

				StartCoroutine(
					CharaAnim(
						null,
						true,
						false,
						GameManager.playerVs,
						GameManager.enemyVs,
						damage,
						bs.GetWordInfo(),
						true,
						(index == lastPlayerAttackIndex)
					)
				);
				
				UpdateOverkillScore();

				yield return new WaitForSeconds(0.1f);
			}
			
			// When the KO effect played first, the prize effect is held back until after the
			// replay.
			if (isOverkillAttack)
			{
				ShowPrizeEffect();
				GameManager.PlaySFX("se_battle_teki");
				PlayWinJingle();
			}

			while (FukidashiVs.mustWaitFukidashiAction)
			{
				yield return null;
			}

			while (isAnimating)
			{
				yield return null;
			}

			battleOverkillEffectPanel.Play("overkillPanelAnim");

			yield return new WaitForSeconds(0.1f);

			if (isFinished)
			{
				fukidashiVs.ShowLineEffect(false);
			}
		}

		// 残りの行動のダメージを反映する
		foreach (BattleSequence s in sequences.Skip(index))
		{
			// Actions after the replay still have their damage applied, without animation. Without
			// an overkill, these are the actions after the finishing blow.
			s.Attack();
		}

		// バトル終了後のルール達成判定
		MissionManager.CheckRules(VersusManager.mission, MissionManager.RuleCheckAt.BattleEnd);

		// 勝負が完全に決まっていない場合はShowBattleEndする
		if (VersusManager.NeedHantei())
		{
			// A result that needs judging shows the time-up or KO title and the judging panels;
			// otherwise there is a short pause, longer after an overkill.
			yield return StartCoroutine(ShowBattleEnd(1.0f));
		}
		else
		{
			yield return new WaitForSeconds(isOverkill ? 2.0f : 1.5f);
		}

		isBattleResultStarted = false;
		
		// Input is blocked from here on; the result screen and Exit handle what follows.
		InputCanceler.SetActive(true);

		// ミッション成否
		if (VersusManager.IsMissionBattle())
		{
			yield return StartCoroutine(ShowMissionResult());
		}
		else
		{
			// Started without waiting, so the jingle below can overlap the win and lose motions.
			StartCoroutine(ShowWinLose());

			// 判定勝ちのときも勝利時ジングルは流す
			if (VersusManager.NeedHantei() && VersusManager.HasPlayerWin() && ! VersusManager.IsMissionBattle())
			{
				PlayWinJingle();

				yield return new WaitForSeconds(1.8f);
			}
		}
		
		// Waits for the win and lose animations before the result screen opens.
		while (isAnimating)
		{
			yield return null;
		}

		// バトル結果表示
		GameObject.Find("battleResult").GetComponent<BattleResult>().Show(Exit);

		// The overkill panel finishes its clip while the result screen is already up, and is then
		// switched off.
		if (isOverkill)
		{
			while (battleOverkillEffectPanel.IsPlaying())
			{
				yield return null;
			}

			battleOverkillEffectPanel.SetActive(false);
		}
	}

	//------------------------------------
	// 勝敗演出
	//------------------------------------

	IEnumerator ShowWinLose()
	{
		// The winner laughs through DefaultBlend 1 and shouts once other animations finish. A
		// loser still above 0 HP is set to defeated anyway, as after a judged result.
		PlayerVs winner = VersusManager.HasPlayerWin() ? GameManager.playerVs : GameManager.enemyVs;
		PlayerVs loser = VersusManager.HasPlayerWin() ? GameManager.enemyVs : GameManager.playerVs;

		winner.SetCharaMotionParam("DefaultBlend", 1.0f); // 笑う

		while (isAnimating)
		{
			yield return null;
		}

		winner.ShoutVictory(fukidashiVs);
		
		if (loser.HitPoint > 0)
		{
			loser.SetDefeated(0);
		}
	}

	/// <summary>
	/// Boss battles use a different jingle from the normal one. Volume is 0.8 times the player's SE
	/// setting.
	/// </summary>
	void PlayWinJingle()
	{
		GameManager.PlaySFX(VersusManager.IsBossBattle() ? "JINGLE_05" : "JINGLE_02", 0.8f * Settings.seVolume);
	}

	//===========================================
	// 各画面の初期化と各設定
	//===========================================

	void AwakeForBattleEffect()
	{
		// Finds every effect object once at Awake and puts each in its hidden or idle state; later
		// methods read these static references directly.
		InitPanel();
		InitBattleResultButtons();

		GameObject go = GameObject.Find("battleEffectVs/Camera/Anchor");

		// キャラクター表示位置のルート
		battleVsAvatarsRoot = GameObject.Find("battleVsAvatars/Camera/Anchor/Panel/root");

		// 3,2,1,start
		textInputIntroPanel = go.FindChild("TextInputIntroPanel");
		DrawUtil.HideWithChildren(textInputIntroPanel);

		// あと何秒...
		textInputWaitingPanel = go.FindChild("TextInputWaitingPanel");
		DrawUtil.Hide(textInputWaitingPanel);

		// ラウンド表示
		battleResultRoundPanel = go.FindChild("BattleResultRoundPanel");
		battleResultRoundPanel.SetActive(false);

		// オーバーキル表示
		battleOverkillEffectPanel = go.FindChild("OverKillEffectPanel");
		battleOverkillEffectPanel.SetActive(false);

		// KO
		battleKOEffectPanel = go.FindChild("KO_EffectPanel");
		battleKOEffectPanel.SetActive(false);

		// バトル終了後のミッション結果
		missionResultPanel = go.FindChild("MissionResultPanel");
		missionResultPanel.SetActive(false);

		// キャラクター周辺にあるエフェクト
		GameObject charaEffectPanel = GameObject.Find("CharaEffectPanel");

		// キャラ周辺のアイテムエフェクト
		revivalEffectL = charaEffectPanel.FindChild("RevivalEffectL");
		revivalEffectR = charaEffectPanel.FindChild("RevivalEffectR");
		revivalEffectL.SetActive(false);
		revivalEffectR.SetActive(false);

		// 攻撃力アップエフェクト
		attackUpEffect1 = charaEffectPanel.FindChild("AttackUpEffect1");
		attackUpEffect2 = charaEffectPanel.FindChild("AttackUpEffect2");
		attackUpEffect3 = charaEffectPanel.FindChild("AttackUpEffect3");

		// 防御力アップエフェクト
		defenceUpEffect1 = charaEffectPanel.FindChild("DefenceUpEffect1");
		defenceUpEffect2 = charaEffectPanel.FindChild("DefenceUpEffect2");
		defenceUpEffect3 = charaEffectPanel.FindChild("DefenceUpEffect3");

		attackUpEffect1.SetActive(false);
		attackUpEffect2.SetActive(false);
		attackUpEffect3.SetActive(false);
		defenceUpEffect1.SetActive(false);
		defenceUpEffect2.SetActive(false);
		defenceUpEffect3.SetActive(false);

		// エクストラストレングスエフェクト
		extraStrengthEffectL = charaEffectPanel.FindChild("ExtraStrength01EffectPanelL/Root/particle");
		extraStrengthEffectR = charaEffectPanel.FindChild("ExtraStrength01EffectPanelR/Root/particle");
		// Zero emission keeps the particle systems silent until StartRecoverEffect raises it.
		extraStrengthEffectL.GetComponent<ParticleSystem>().emissionRate = 0.0f;
		extraStrengthEffectR.GetComponent<ParticleSystem>().emissionRate = 0.0f;

		// ゼロにするアイテム
		GameObject resetItemEffectRoot = go.FindChild("FukidashiVsPanel/Root/ResetItemEffect");
		resetItemEffectL = resetItemEffectRoot.FindChild("RootL");
		resetItemEffectR = resetItemEffectRoot.FindChild("RootR");
		resetItemEffectL.SetActive(false);
		resetItemEffectR.SetActive(false);
	}

	/// <summary>
	/// Only the first instance fills panels. Every panel starts fully transparent and is shown
	/// later when its phase needs it.
	/// </summary>
	void InitPanel()
	{
		// とりあえず透明に
		if (panels == null)
		{
			panels = new GameObject[(int)Panel.Count];
			for (int i = 0; i < panels.Length; i++)
			{
				panels[i] = GameObject.Find(panelNames[i]);
				panels[i].GetComponent<UIPanel>().alpha = 0.0f;
			}
		}
	}

	/// <summary>
	/// Routes the click of every UIButton under battleEffectVs to BattleButtonClick, which reacts
	/// by name only to the TimeUp button.
	/// </summary>
	void InitBattleResultButtons()
	{
		List<UIButton> buttons = GameObject.Find("battleEffectVs").transform.GetComponentsInChildren<UIButton>().ToList();
		buttons.ForEach(
			delegate(UIButton button)
			{
				EventDelegate.Add(button.onClick, BattleButtonClick);
			});
	}

	/// <summary>
	/// Entry work of the battleStart state. It fades in from the scene change and binds the bubble
	/// and cut-in components. It then picks the background scene, starts loading the gray input
	/// background, sets up characters and HP gauges, and queues the scenes in
	/// UnLoadSceneNameForBattleStart for removal.
	/// </summary>
	void InitBattleScene()
	{
		if (SceneChangeEffect.isActive)
		{
			SceneChangeEffect.FadeIn(SceneManager.TransitionType.slideLeft, null);
		}

		fukidashiVs = GameObject.Find("FukidashiVsPanel").GetComponent<FukidashiVs>();
		cutInEffectVs = GameObject.Find("cutInEffectVs").GetComponent<CutInEffectVs>();

		cutInEffectVs.Init();

		BgManager.ResetPos();

		// 背景をランダムに選ぶか
		bool pickRandomScene = true;

		// 0 remains the fallback when the league has no scene list.
		bgTexSceneId = 0;

		// 乱入・イベント・ミッション・デュエル以外はプレイヤーのリーグの背景
		bool bUseLeagueClass = !VersusManager.IsRannyuBattle() && !VersusManager.IsEventBattle() && !VersusManager.IsMissionBattle() && !VersusManager.IsDuelBattle();
		// In a duel, the player's own league is used when IsOwner is true and the enemy's league
		// otherwise, and the first scene is always taken.
		if (VersusManager.IsDuelBattle()) 
		{
			bUseLeagueClass = DuelUtil.IsOwner;
			pickRandomScene = false; // デュエルは先頭の背景に固定
		}

		VersusManager.League league = bUseLeagueClass ? GameManager.playerVs.Grade.league : GameManager.enemyVs.League;

		if (league != null)
		{
			// The league's scene field is a comma-separated list of scene ids, with empty entries
			// dropped. Example: "4,,7" yields two candidates; a random one is parsed, unless a
			// duel fixes the choice to 4.
			string[] sceneIds = league.scene.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (sceneIds != null && sceneIds.Length > 0)
			{
				bgTexSceneId = int.Parse(sceneIds[pickRandomScene ? UnityEngine.Random.Range(0, sceneIds.Length) : 0]);
			}
		}

		// The load starts here, well before ShowTextInputBg reads the texture; until it completes,
		// that texture is null.
		LoadTextInputBgTexture();
		
		// キャラクターの初期化
		InitCharacter();

		// HPゲージの初期化
		int hpP = GameManager.playerVs.HitPoint - GameManager.playerVs.ExHitPoint;
		int hpE = GameManager.enemyVs.HitPoint - GameManager.enemyVs.ExHitPoint;
		DrawHPVs.SetGauge(hpP, hpE);
		
		SetAttackUpEffects(false, false, false);
		SetDefenceUpEffects(false, false, false);

		DrawUtil.SetLabelFont(textInputWaitingPanel, "Label");
		DrawUtil.SetLabelFont(textInputWaitingPanel, "LabelMade");
		DrawUtil.SetLabelFont(textInputWaitingPanel, "LabelRemain");
		
		SceneManager.DeferredRemove(UnLoadSceneNameForBattleStart);

	}

	/// <summary>
	/// Puts the main player and rival models under the battle avatar root. It is called again after
	/// ShowBattleStart has shown them under its own cameras.
	/// </summary>
	void SetPlayerBattlePosition()
	{
		ModelManager.player.Show(battleVsAvatarsRoot, "player");
		ModelManager.rival.Show(battleVsAvatarsRoot, "rival");
	}

	/// <summary>
	/// Assigns models to the rival and to both companions, shows or hides them, and sets the voice
	/// gender for each side. Of the three player costume slots, it unloads the two that are not in
	/// use.
	/// </summary>
	void InitCharacter()
	{
		// 一時的に交換したのを戻す
		ModelManager.UnloadTmpPlayerModels();

		GameManager.enemyVs.avatar.SetModel(ModelManager.rival, true);
		
		if (GameManager.playerVs.Companion != null)
		{
			GameManager.playerVs.Companion.avatar.SetModel(ModelManager.players_friend, true);
		}
		
		if (GameManager.enemyVs.Companion != null)
		{
			GameManager.enemyVs.Companion.avatar.SetModel(ModelManager.rivals_friend, true);
		}

		SetPlayerBattlePosition();

		if (GameManager.playerVs.Companion != null)
		{
			ModelManager.players_friend.ShowAndDefaultMotion(battleVsAvatarsRoot, "players_friend");
		}
		else
		{
			ModelManager.players_friend.Hide();
		}
		if (GameManager.enemyVs.Companion != null)
		{
			ModelManager.rivals_friend.ShowAndDefaultMotion(battleVsAvatarsRoot, "rivals_friend");
		}
		else
		{
			ModelManager.rivals_friend.Hide();
		}

		SetupFriends();

		if (GameManager.playerVs.avatar.Sex == AvatarSex.Male)
		{
			GameManager.SetSFXSexPlayer(true);
		}
		else
		{
			GameManager.SetSFXSexPlayer(false);
		}
		if (GameManager.enemyVs.avatar.Sex == AvatarSex.Male)
		{
			GameManager.SetSFXSexEnemy(true);
		}
		else
		{
			GameManager.SetSFXSexEnemy(false);
		}

		// 使わない衣装のモデルを解放する
		for (int i = 0; i < 3; i++)
		{
			if (i != GameManager.playerVs.currentAvatar)
			{
				ModelManager.players[i].Unload();
			}
		}
	}

	/// ---------------------------------------------------------------
	/// バトル以外の画面に戻る前の掃除
	/// ---------------------------------------------------------------
	static void ReleaseForBattleEffect()
	{
		// Destroys the private texture copy first. It then clears and unloads each start-screen
		// background still held, setting each reference to null so a second call does nothing
		// more.
		ReleaseTextInputBgTexture();

		// バトルが終わったら解除しておく、じゃないと他の画面に影響する
		if (roBgPlayer != null)
		{
			UITexture texBgPlayer = panels[(int)Panel.battleStartPanel].GetComponent<UITexture>("BG_Player");
			texBgPlayer.SetTexture(null);
			ResourceManager.UnloadResource(roBgPlayer);
			roBgPlayer = null;
		}
		if (roBgRival != null)
		{
			UITexture texBgRival = panels[(int)Panel.battleStartPanel].GetComponent<UITexture>("BG_Rival");
			texBgRival.SetTexture(null);
			ResourceManager.UnloadResource(roBgRival);
			roBgRival = null;
		}
	}

	//===========================================
	// 画面制御
	//===========================================

	static void SetAttackUpEffects(bool one, bool two, bool three)
	{
		attackUpEffect1.SetActive(one);
		attackUpEffect2.SetActive(two);
		attackUpEffect3.SetActive(three);
	}

	static void SetDefenceUpEffects(bool one, bool two, bool three)
	{
		defenceUpEffect1.SetActive(one);
		defenceUpEffect2.SetActive(two);
		defenceUpEffect3.SetActive(three);
	}

	//------------------------------------
	// バトル開始画面
	//------------------------------------

	public static string GetDispEnemyName()
	{
		// While a movie is being recorded, a fixed label replaces the opponent's real name.
		return (SnsPostUtil.IsMovieOn ? "対戦相手" : GameManager.enemyVs.GetName());
	}
	
	/// <summary>
	/// Start intro. It plays the VS music and slides both models in from their out markers. The
	/// enemy greets first and the player two seconds later, then the VS animation plays with names
	/// and titles. Finally the models slide out and the game moves on to text input. The waits add
	/// up to 9.5 seconds before the slide-out, and the panel is cleared in the transition's
	/// fade-out callback.
	/// </summary>
	IEnumerator ShowBattleStart()
	{
		MusicPlayer.Play(MusicPlayer.Musics.VsBattleStart);

		GameObject goRoot = panels[(int)Panel.battleStartPanel];
		DrawUtil.Show(goRoot);

		GameObject goVS = goRoot.FindChild("VS");
		goVS.SetActive(true);

		// ステージ情報は表示しない
		GameObject goStageInfo = goRoot.FindChild("StageInfo");
		goStageInfo.transform.localScale = Vector3.zero;

		goVS.transform.localScale = Vector3.one;

		GameObject goMatch2PlayerCamera = GameObject.Find("battleVsAvatars/CameraChara Match2 Player");
		GameObject goMatch2RivalCamera = GameObject.Find("battleVsAvatars/CameraChara Match2 Rival");

		GameObject goPlayer = goMatch2PlayerCamera.FindChild("avatar");
		GameObject goRival = goMatch2RivalCamera.FindChild("avatar");

		Vector3 playerPosOut = goMatch2PlayerCamera.FindChild("avatar_out").transform.localPosition;
		Vector3 playerPosIn = goMatch2PlayerCamera.FindChild("avatar_in").transform.localPosition;
		Vector3 playerPosIn2 = goMatch2PlayerCamera.FindChild("avatar_in2").transform.localPosition;
		Vector3 rivalPosOut = goMatch2RivalCamera.FindChild("avatar_out").transform.localPosition;
		Vector3 rivalPosIn = goMatch2RivalCamera.FindChild("avatar_in").transform.localPosition;
		Vector3 rivalPosIn2 = goMatch2RivalCamera.FindChild("avatar_in2").transform.localPosition;

		ModelManager.player.Show(goMatch2PlayerCamera, "avatar");
		ModelManager.rival.Show(goMatch2RivalCamera, "avatar");

		BgManager.SetBg(BgManager.CommonBg.none);

		UITexture texBgPlayer = goRoot.GetComponent<UITexture>("BG_Player");
		UITexture texBgRival = goRoot.GetComponent<UITexture>("BG_Rival");
		// Background textures are set only when these references are filled; this method never
		// loads them itself.
		if (roBgPlayer != null)
		{
			texBgPlayer.SetTexture(roBgPlayer.obj as Texture2D);
		}

		if (roBgRival != null)
		{
			texBgRival.SetTexture(roBgRival.obj as Texture2D);
		}

		GameObject goBurnPlayer = goMatch2PlayerCamera.FindChild("bgBurn");
		GameObject goBurnRival = goMatch2RivalCamera.FindChild("bgBurn");
		goBurnPlayer.SetActive(true);
		goBurnRival.SetActive(true);

		GameManager.PlaySFX("se_shiritori_fire");

		const float duration = 0.5f;

		goPlayer.transform.localPosition = playerPosOut;
		goRival.transform.localPosition = rivalPosOut;
		TweenPosition.Begin(goPlayer, duration, playerPosIn);
		TweenPosition.Begin(goRival, duration, rivalPosIn);

		yield return new WaitForSeconds(duration);

		// A 25-second tween toward the second marker gives a slow drift. It is restarted toward
		// the out marker 9 seconds later, well before it ends.
		TweenPosition.Begin(goPlayer, 25.0f, playerPosIn2);
		TweenPosition.Begin(goRival, 25.0f, rivalPosIn2);

		yield return new WaitForSeconds(2.0f - duration);

		GameManager.enemyVs.SayHello(fukidashiVs);

		yield return new WaitForSeconds(2.0f);

		GameManager.playerVs.SayHello(fukidashiVs);

		yield return new WaitForSeconds(2.0f);

		// VS 文字を動かす

		goRoot.GetComponent<Animation>().Play();
		
		DrawBattleInfo();

		GameManager.PlaySFX("se_sys_vs_start");

		yield return new WaitForSeconds(3.5f);

		TweenPosition.Begin(goPlayer, duration, playerPosOut);
		TweenPosition.Begin(goRival, duration, rivalPosOut);

		BgManager.SetBgImage(GetTextInputBg(), false, false);

		DrawUtil.FadeOut(texBgPlayer.gameObject, duration, 0f);
		DrawUtil.FadeOut(texBgRival.gameObject, duration, 0f);

		MusicPlayer.Stop(false);

		// Cleanup runs in the scene transition's fade-out callback, so the panel disappears while
		// the screen is covered.
		OnClickGoToTextInputButton(delegate
		{
			DrawUtil.Hide(goRoot);
			goVS.SetActive(false);
			goBurnPlayer.SetActive(false);
			goBurnRival.SetActive(false);

			texBgPlayer.gameObject.Show();
			texBgRival.gameObject.Show();

			SetPlayerBattlePosition();
		});
	}

	/// <summary>
	/// Labels are found by path. The shadow labels repeat the names, and fonts are set after the
	/// text.
	/// </summary>
	void DrawBattleInfo()
	{
		// 名前
		DrawUtil.SetLabel("PlayerInfo/Name", GameManager.playerVs.GetName());
		DrawUtil.SetLabel("PlayerInfo/NameShadow", GameManager.playerVs.GetName());
		DrawUtil.SetLabel("EnemyInfo/Name", GameManager.enemyVs.GetName());
		DrawUtil.SetLabel("EnemyInfo/NameShadow", GameManager.enemyVs.GetName());

		// 肩書
		DrawUtil.SetLabel("PlayerInfo/Nickname", GameManager.playerVs.GetTitle());
		DrawUtil.SetLabel("EnemyInfo/Nickname", GameManager.enemyVs.GetTitle());

		DrawUtil.SetLabelFont("PlayerInfo/Name");
		DrawUtil.SetLabelFont("PlayerInfo/NameShadow");
		DrawUtil.SetLabelFont("EnemyInfo/Name");
		DrawUtil.SetLabelFont("EnemyInfo/NameShadow");
	}

	//------------------------------------
	// バトル終了画面
	//------------------------------------

	IEnumerator ShowBattleEnd(float delay)
	{
		// End banner. It shows a KO title if either side is defeated and TimeUp otherwise, then
		// the judging panel. After that it shows either the disqualification panel or HP gauges
		// reduced by the lower HP, so only the lead remains. Example: 300 against 500 shrinks to 0
		// against 200.
		yield return new WaitForSeconds(delay);

		bool isKO = GameManager.playerVs.Defeated() || GameManager.enemyVs.Defeated();

		GameObject panel = panels[(int)Panel.battleEndPanel];
		DrawUtil.Show(panel);
		GameObject goRoot = panel.FindChild("Root");
		goRoot.FindChild("Title/TimeUp").SetActive(!isKO);
		goRoot.FindChild("Title/KO").SetActive(isKO);
		goRoot.GetComponent<Animation>().Play();
		GameManager.PlaySFX("se_sys_kettei01");

		yield return new WaitForSeconds(1.5f);

		// 判定
		GameManager.PlaySFX("Sys_Men01_014");
		panel = panels[(int)Panel.battleEndHanteiPanel];
		DrawUtil.Show(panel);
		panel.GetComponent<Animation>().Play();

		yield return new WaitForSeconds(1.5f);
	
		DrawUtil.FadeOut(panel, 0.0f);
		
		// 失格
		if(VersusManager.isShikkaku){
			GameManager.PlaySFX("Sys_Men01_015");
			panel = panels[(int)Panel.battleEndShikkakuPanel];
			DrawUtil.Show(panel);
			panel.GetComponent<Animation>().Play();

			yield return new WaitForSeconds(1.5f);
		
			DrawUtil.FadeOut(panel, 0.0f);
		}else{
			int hpP = GameManager.playerVs.HitPoint;
			int hpE = GameManager.enemyVs.HitPoint;
			int min = Mathf.Min(hpP, hpE);
			DrawHPVs.UpdateGauge(hpP - min, hpE - min, 1.5f, true);
			yield return new WaitForSeconds(1.5f);
			yield return new WaitForSeconds(1.0f);
		}

		// The end panel is hidden half a second later without holding up this coroutine.
		DrawUtil.DelayAction(0.5f, delegate() {
			DrawUtil.Hide(panels[(int)Panel.battleEndPanel]);
		});
	}

	//------------------------------------
	// テキスト入力背景
	//------------------------------------

	void SetBattleBg()
	{
		BgManager.SetBg(bgTexSceneId);
	}

	/// <summary>
	/// Path of the gray variant of the chosen background scene; LoadTextInputBgTexture puts Bg/ in
	/// front of it.
	/// </summary>
	string GetTextInputBg()
	{
		return BgManager.GetSceneInfo(bgTexSceneId).filePath + "_gray";
	}

	void LoadTextInputBgTexture()
	{
		// Keeps a private copy and unloads the loaded resource at once, so only the copy has to be
		// destroyed later. A failed load leaves the texture null.
		Action<ReffedObject> onLoad = delegate(ReffedObject ro)
		{
			if (ro != null && ro.obj != null)
			{
				textInputBgTexture = Instantiate(ro.obj) as Texture2D;

				ResourceManager.UnloadResource(ro);
			}
			else
			{
				textInputBgTexture = null;
			}
		};

		ResourceManager.LoadResourceAsync("Bg/" + GetTextInputBg(), null, onLoad);
	}
	
	static void ReleaseTextInputBgTexture()
	{
		if (textInputBgTexture != null)
		{
			Destroy(textInputBgTexture);
			textInputBgTexture = null;
		}
	}

	/// <summary>
	/// Applies whatever texture is loaded, which may be null, and makes the panel visible.
	/// </summary>
	void ShowTextInputBg()
	{
		GameObject goBg = panels[(int)Panel.textInputBgPanel];
		UITexture background = goBg.GetComponent<UITexture>("Texture");
		background.SetTexture(textInputBgTexture);
		goBg.FadeIn(0.0f);
	}
	//------------------------------------
	// BGM
	//------------------------------------

	public static void PlayBattleMusic(bool battleBGM)
	{
		// Boss battles always use the boss track; otherwise battleBGM picks between the battle
		// track and the text-input track.
		if (VersusManager.IsBossBattle())
		{
			MusicPlayer.Play(MusicPlayer.Musics.Boss);
		}
		else
		{
			MusicPlayer.Play(battleBGM ? MusicPlayer.Musics.Battle : MusicPlayer.Musics.VsTextInput);
		}
	}

	//------------------------------------
	// 文章入力画面
	//------------------------------------
	IEnumerator ShowTextInput()
	{
		// 開始時刻はタイマー開始時に設定するため、ここでリセット
		GameManager.stopwatch.Reset();

		// Entry of the textInput state. GameManager.stopwatch is reset here and started only at
		// the intro's start moment, and input stays blocked and locked for the length of the
		// intro.
		InitInputPanelVs.ShowTextInputPanel();
		
		// ミッションのダイアログが閉じるまで待つ
		while (MissionDialog.isActive)
		{
			yield return null;
		}
		
		InputCanceler.SetActive(true);

		InputCanceler.isLock = true;

		// Recording starts here only when word input is part of the movie.
		if (SnsPostUtil.IsMovieOn && SnsPostUtil.containWordInput)
		{
			SnsPostUtil.MovieRecStart();
		}
		// The callback runs inside ShowTextInputStart at the start moment, so frames and startTime
		// measure input time from that point.
		yield return StartCoroutine(ShowTextInputStart(delegate()
		{
			GameManager.stopwatch.Start();
			InputTextVs.frames = 0;
			VersusManager.startTime = System.DateTime.Now;
		}));
		
		InputCanceler.isLock = false;
		InputCanceler.SetActive(false);

		yield return new WaitForSeconds(0.5f);

		PlayBattleMusic(false);

		yield return null;
	}

	IEnumerator ShowTextInputExit()
	{
		// 入力パネルを隠す
		InitInputPanelVs.HideTextInputPanel();
		
		// バトル結果へ
		InputCanceler.SetActive(true);
		yield return new WaitForSeconds(0.3f);
		
		// state changes to battleResult only in the fade-out callback, and Update also waits for
		// the transition to end before it starts the result.
		Action onFadeOut = delegate()
		{
			state = State.battleResult;
			SetPlayerBattlePosition();
			ShowTextInputBg();
		};
		SceneManager.Transit("VGoToBattleResult", false, onFadeOut);
	}

	/// <summary>
	/// Intro before input. It shows any duel time-bonus skills, animates the background, Ready and
	/// Start, and calls onStartTimer 3.85 seconds in. In a duel with a start wait, it then counts
	/// the seconds down on the waiting panel.
	/// </summary>
	IEnumerator ShowTextInputStart(Action onStartTimer)
	{
		GameObject goPanel = textInputIntroPanel;
		GameObject back = goPanel.FindChild("Back");
		GameObject background = goPanel.FindChild("Background");
		GameObject ready = goPanel.FindChild("Ready");
		GameObject start = goPanel.FindChild("Start/Sprite");
		GameObject waiting = textInputWaitingPanel;
		
		DrawUtil.Hide(waiting);
		DrawUtil.Hide(start);

		GameObject startBlight = goPanel.FindChild("StartBlight/Sprite");
		GameObject startBlur = goPanel.FindChild("StartBlur/Sprite");

		// The Start glow sprites begin black and flash white at the start moment.
		TweenColor.Begin(startBlight, 0.0f, Color.black);
		TweenColor.Begin(startBlur, 0.0f, Color.black);

		DrawUtil.Show(textInputIntroPanel);

		//------------------------------------
		// 時間追加スキル表示
		//------------------------------------
		GameObject goSkills = textInputIntroPanel.FindChild("Skills");

		PlayerVs.Equip[] equipsPlayer = GameManager.playerVs.GetTimeTypeItems();
		PlayerVs.Equip[] equipsEnemy = GameManager.enemyVs.GetTimeTypeItems();

		// The skill list appears only in duels where at least one side has a time item. Slots
		// Skill0 to Skill5 are filled with the player's items first, then the enemy's, and unused
		// slots are hidden.
		if (VersusManager.IsDuelBattle() && (equipsPlayer.Length > 0 || equipsEnemy.Length > 0))
		{
			goSkills.SetActive(true);

			int index = 0;
			// Color tags inside the label text: the enemy's entries use a different tag from the
			// player's.
			string color = "[ffffff]";
			foreach (PlayerVs.Equip e in equipsPlayer)
			{
				GameObject goEquip = goSkills.FindChild("Skill" + index);
				DrawUtil.ShowWithChildren(goEquip);
				goEquip.SetLabel("PlayerName", color + GameManager.playerVs.name);
				goEquip.SetSprite("SkillIcon", DrawItemIconVs.GetSkillIconName(e.GetSkillType()));
				// The skill value is rounded to whole seconds for the label.
				goEquip.SetLabel("SkillText", color + string.Format("＋{0}秒　発動！", Mathf.RoundToInt(e.GetSkill().value)));
				index++;
			}

			color = "[8df20a]";
			foreach (PlayerVs.Equip e in equipsEnemy)
			{
				GameObject goEquip = goSkills.FindChild("Skill" + index);
				DrawUtil.ShowWithChildren(goEquip);
				goEquip.SetLabel("PlayerName", color + GameManager.enemyVs.name);
				goEquip.SetSprite("SkillIcon", DrawItemIconVs.GetSkillIconName(e.GetSkillType()));
				goEquip.SetLabel("SkillText", color + string.Format("＋{0}秒　発動！", Mathf.RoundToInt(e.GetSkill().value)));
				index++;
			}

			for (int i = index; i < 6; i++)
			{
				GameObject goEquip = goSkills.FindChild("Skill" + i);
				DrawUtil.HideWithChildren(goEquip);
			}
		}
		else
		{
			goSkills.SetActive(false);
		}

		//------------------------------------
		// アニメーション
		//------------------------------------

		GameManager.PlaySFX("se_sys_efect01");

		// 背景画像を少し暗くする
		TweenAlpha.Begin(back, 0.0f, 0.8f);
		
		// 背景を小さくして出す
		DrawUtil.FadeIn(background, 1.5f, 0.2f, 0, UITweener.Method.EaseOutBack);

		yield return new WaitForSeconds(1.5f);

		GameManager.PlaySFX("NA_003_b");
		
		// Ready from X to center.
		DrawUtil.SetLabelFont(ready, "Sprite");
		// Ready starts 640 units left of center and snaps into place over 0.2 seconds.
		ready.transform.localPosition = new Vector3(-640, 0, 0);
		DrawUtil.ShowWithChildren(ready);
		TweenPosition.Begin(ready, 0.2f, Vector3.zero).method = UITweener.Method.EaseOutBack;

		yield return new WaitForSeconds(1.5f);

		// show start.
		start.transform.localPosition = Vector3.zero;
		startBlur.transform.localPosition = Vector3.zero;
		startBlight.transform.localPosition = Vector3.zero;

		DrawUtil.FadeInWithChildren(start, 6f, 0.3f, 0f, UITweener.Method.EaseIn);

		yield return new WaitForSeconds(0.3f);

		GameManager.PlaySFX("NA_004");		// NA_004「試合開始」
		GameManager.PlaySFX("se_sys_kettei01");

		DrawUtil.HideWithChildren(ready);

		TweenColor.Begin(startBlight, 0.0f, Color.white);
		TweenColor.Begin(startBlur, 0.0f, Color.white);

		TweenColor.Begin(startBlur, 0.5f, Color.black).method = UITweener.Method.EaseOut;
		TweenColor.Begin(startBlight, 0.3f, Color.black);

		DrawUtil.FadeOut(startBlur, 3.0f, 0.5f, 0.0f, UITweener.Method.EaseOut);
		DrawUtil.FadeOut(startBlight, 1.0f, 0.3f, 0.0f, UITweener.Method.Linear);

		TweenScale.Begin(start, 0.05f, new Vector3(0.95f, 0.95f, 1.0f)).method = UITweener.Method.EaseOut;
		TweenScale.Begin(background, 0.05f, new Vector3(1.05f, 1.05f, 1.0f)).method = UITweener.Method.EaseOut;
		
		yield return new WaitForSeconds(0.05f);
		
		TweenScale.Begin(start, 0.05f, Vector3.one).method = UITweener.Method.EaseIn;
		TweenScale.Begin(background, 0.05f, Vector3.one).method = UITweener.Method.EaseIn;

		yield return new WaitForSeconds(0.5f);

		onStartTimer();	// ここで開始

		// The countdown shows the remaining seconds before each one-second wait. Example: 3 shows
		// 3, 2 and 1 over three seconds, and then the panel fades.
		int duelStartWaitTime = VersusManager.IsDuelBattle() ? DuelUtil.GetStartWaitTime() : 0;
		if (duelStartWaitTime > 0)
		{
			DrawUtil.Hide(textInputIntroPanel);

			DrawUtil.Show(waiting);
			DrawUtil.SetLabel(waiting, "LabelMade", "開始まで あと");

			while (duelStartWaitTime > 0)
			{
				DrawUtil.SetLabel(waiting, "LabelRemain", duelStartWaitTime.ToString() + " 秒");
				duelStartWaitTime--;
				yield return new WaitForSeconds(1.0f);
			}

			DrawUtil.FadeOut(waiting, 0.0f);
		}
		else
		{
			DrawUtil.FadeOut(textInputIntroPanel, 0.0f);
		}
	}

	//------------------------------------
	// テキスト入力終了
	//------------------------------------

	public void ShowTimeUpButton(Action onFinish)
	{
		StartCoroutine(DoShowTimeUpButton(onFinish));
	}

	/// <summary>
	/// Time-up sequence. It blocks input, shows the TIME UP text, and in a duel counts down the end
	/// wait the same way as the start wait. It then unblocks input, records endTime and calls
	/// onFinish.
	/// </summary>
	IEnumerator DoShowTimeUpButton(Action onFinish)
	{
		GameObject go = panels[(int)Panel.timeUpPanel];
		GameObject timeup = go.FindChild("TimeUp/Text");
		GameObject waiting = textInputWaitingPanel;

		InputCanceler.SetActive(true);

		DrawUtil.Hide(waiting);

		GameManager.PlaySFX("NA_005");		// ボイス TIME UP
		GameManager.PlaySFX("se_shiritori_finish");	// 効果音

		DrawUtil.FadeIn(go, 0f);

		timeup.transform.localPosition = Vector3.zero;
		DrawUtil.FadeInWithChildren(timeup, 8f, 0.3f, 0f, UITweener.Method.EaseOutBack);

		yield return new WaitForSeconds(0.3f);

		int duelEndWaitTime = VersusManager.IsDuelBattle() ? DuelUtil.GetEndWaitTime() : 0;
		if (duelEndWaitTime > 0)
		{
			yield return new WaitForSeconds(0.6f);

			DrawUtil.Show(waiting);
			DrawUtil.SetLabel(waiting, "LabelMade", "終了まで あと");

			while (duelEndWaitTime > 0)
			{
				DrawUtil.SetLabel(waiting, "LabelRemain", duelEndWaitTime.ToString() + " 秒");

				yield return new WaitForSeconds(1.0f);
				duelEndWaitTime--;
			}

			DrawUtil.Hide(waiting);
		}

		InputCanceler.SetActive(false);

		// Set only after any duel wait, so that wait falls before endTime.
		VersusManager.endTime = System.DateTime.Now;

		onFinish();
	}

	//------------------------------------
	// バトル結果遷移中演出
	//------------------------------------

	IEnumerator ShowMissionResult()
	{
		// Without a mission there is nothing to show; the method logs an error and returns at
		// once.
		if (VersusManager.mission == null)
		{
			Debug.LogError("Error");
			yield break;
		}

		missionResultPanel.SetActive(true);

		MissionResult missionResult = missionResultPanel.GetComponent<MissionResult>();
		missionResult.Show(VersusManager.mission);

		while (missionResult.IsActive)
		{
			yield return null;
		}

		missionResultPanel.SetActive(false);
	}

	/// <summary>
	/// Round banner. It shows immediately, plays sounds at 0.333 and 1.333 seconds, and hides at
	/// 3.333 seconds. StartBattleResult does not wait for it.
	/// </summary>
	IEnumerator ShowBattleResultStart(int round)
	{
		PlayBattleMusic(true);

		DrawUtil.FadeOut(panels[(int)Panel.textInputBgPanel], 0.0f);

		battleResultRoundPanel.SetActive(true);

		yield return new WaitForSeconds(0.333f);

		GameManager.PlaySFX("se_sys_efect02");

		yield return new WaitForSeconds(1.0f);

		GameManager.PlaySFX("se_sys_kettei01");

		// 吹き出し待ち
		yield return new WaitForSeconds(2.0f);

		// ROUND 消す
		battleResultRoundPanel.SetActive(false);
	}

	//------------------------------------
	// バトルアニメーション
	//------------------------------------

	IEnumerator StartRecoverEffect(PlayerVs playerVs, GameObject effect, float duration)
	{
		// Holds the recovery pose and particles for duration seconds, then returns to the default
		// motion and stops the particles 0.2 seconds later.
		playerVs.SetCharaMotion("recover01", 0.1f);
		effect.GetComponent<ParticleSystem>().emissionRate = 15.0f;
		yield return new WaitForSeconds(duration);

		playerVs.SetCharaDefaultMotion(0.2f);
		yield return new WaitForSeconds(0.2f);

		effect.GetComponent<ParticleSystem>().emissionRate = 0.0f;
	}

	IEnumerator ShowBattleResultRecoverEffect()
	{
		SetCharaDefaultMotion();
		yield return new WaitForSeconds(1.7f);

		int exP = GameManager.playerVs.ExHitPoint;
		int exE = GameManager.enemyVs.ExHitPoint;
		int maxEx = Mathf.Max(exP, exE);
		// Guards the division below; StartBattleResult calls this only when one side has extra HP.
		if (maxEx == 0)
		{
			yield break;
		}

		// The side with more extra HP takes 2 seconds, and the other side's time scales down
		// toward 1. Example: 500 against 250 gives 2 and 1.5 seconds, and the coroutine waits for
		// the longer one.
		float ratioP = (float)exP / maxEx;
		float ratioE = (float)exE / maxEx;
		float timeP = exP == 0 ? 0 : Mathf.Lerp(1, 2, ratioP);
		float timeE = exE == 0 ? 0 : Mathf.Lerp(1, 2, ratioE);

		if (timeP > 0)
		{
			DrawHPVs.UpdateGauge(true, timeP, true);
			StartCoroutine(StartRecoverEffect(GameManager.playerVs, extraStrengthEffectL, timeP));
		}
		if (timeE > 0)
		{
			DrawHPVs.UpdateGauge(false, timeE, true);
			StartCoroutine(StartRecoverEffect(GameManager.enemyVs, extraStrengthEffectR, timeE));
		}

		GameManager.PlaySFX("se_sys_force");

		yield return new WaitForSeconds(Mathf.Max(timeP, timeE));

		SetCharaDefaultMotion();
	}

	public void SetCharaDefaultMotion()
	{
		GameManager.playerVs.SetCharaDefaultMotion();
		GameManager.enemyVs.SetCharaDefaultMotion();
	}

	/// <summary>
	/// Cut-in level comes from the reading's length, capped at the last table entry. 5 to 7 letters
	/// give level 1, 8 or 9 give level 2, and 10 or more give level 3. Shorter words return false
	/// and show nothing.
	/// </summary>
	bool ShowCutInEffect(bool isPlayer, bool isFriend, int length)
	{
		int level = EffectLevels[Mathf.Min(length, EffectLevels.Length - 1)];
		if (level == 0)
		{
			return false;
		}

		StartCoroutine(DoShowCutInEffect(isPlayer, isFriend, level));
		return true;
	}

	/// <summary>
	/// Raises mustWaitCutinEffect and shows the cut-in. The flag is not released here, and this
	/// coroutine ends once the count is back to zero.
	/// </summary>
	static IEnumerator DoShowCutInEffect(bool isPlayer, bool isFriend, int level)
	{
		mustWaitCutinEffect.SetActive(true);
		cutInEffectVs.Show(isPlayer, isFriend, level);
		while (mustWaitCutinEffect)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Waits in real time, unlike WaitForSeconds, so it keeps working while Time.timeScale is 0
	/// during DoKOEffect.
	/// </summary>
	public static IEnumerator MyWaitForSeconds(float time)
	{
		float target = Time.realtimeSinceStartup + time;
		while (Time.realtimeSinceStartup < target)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// KO freeze. After 0.1 seconds, time stops and the shakes pause. The KO panel shows 0.5
	/// seconds later, time and shakes resume 1.7 seconds after that, and the panel hides one second
	/// later. Because it is static, it starts its waits through GameManager.
	/// </summary>
	public static IEnumerator DoKOEffect()
	{
		yield return GameManager.StartCoroutine(MyWaitForSeconds(0.1f));

		// The previous scale is restored instead of 1, so a game that was already slowed stays
		// slowed.
		float prevTimeScale = Time.timeScale;
		Time.timeScale = 0;
		BgManager.PauseShake(true);
		DrawHPVs.PauseShakeHpGauge(true);
		yield return GameManager.StartCoroutine(MyWaitForSeconds(0.5f));

		GameManager.PlaySFX("Sys_Men01_007");
		battleKOEffectPanel.SetActive(true);
		yield return GameManager.StartCoroutine(MyWaitForSeconds(1.7f));

		Time.timeScale = prevTimeScale;
		BgManager.PauseShake(false);
		DrawHPVs.PauseShakeHpGauge(false);
		yield return GameManager.StartCoroutine(MyWaitForSeconds(1.0f));

		battleKOEffectPanel.SetActive(false);
	}

	/// <summary>
	/// Plays one attack. It closes the skip overlay if the match is decided and records the word in
	/// the attacker's chain history. Under skip, it only updates the gauges. Otherwise it brings in
	/// the companion, replays up to three earlier chain words, shows the cut-in and the main bubble
	/// with motions, and sends the companion out. The battle stopwatch is paused, and isAnimating
	/// and mustWaitCharaAnim are held, while this runs.
	/// </summary>
	IEnumerator CharaAnim(
		BattleSequence bs,
		bool isPlayer,
		bool isFriend,
		PlayerVs attacker,
		PlayerVs defender,
		int damage,
		WordInfo wordInfo,
		bool isOverkill = false,
		bool isFinish = false,
		bool bBigDamageMotion = false,
		bool skip = false)
	{
		// Once a defeat has happened under skip, the finishing blow waits for pending animations,
		// gauges and the overlay fade, then turns skipping off.
		if (isBattleFinished && IsDispBattleSkipEffect())
		{
			// スキップ途中のアニメを確認してからスキップ画面から戻るように
			while (mustWaitCharaAnim)
			{
				yield return null;
			}

			while (DrawHPVs.IsGaugeActive())
			{
				yield return null;
			}

			while (IsActiveBattleSkipEffect())
			{
				yield return null;
			}
			EndBattleSkipEffect();
			battleSkip = false;
		}

		// A chain count of 0 or 1 starts a new chain, so the earlier words are dropped.
		if (wordInfo.score.chainCount <= 1)
		{
			// 履歴をクリア
			attacker.chainHistory.Clear();
		}

		// 表示できない単語は伏せ字にして履歴に入れる
		string ruby = wordInfo.ruby ?? attacker.HowDoYouRead(wordInfo.yomi);
		// A missing ruby or word falls back to the attacker's own reading and wording for that
		// entry.
		string word = wordInfo.word ?? attacker.HowDoYouSay(wordInfo.id);
		// A reading the dictionary flags as censored is stored with the word masked.
		string historyText = Dictionary.IsCensored(ruby) ? Dictionary.Censor(word, true) : word;
		Human.ChainHistory newHistory = new Human.ChainHistory(
			ruby,
			historyText
		);
		attacker.chainHistory.Add(newHistory);
		
		// スキップ時はゲージだけ更新する
		if(skip)
		{
			// Skip path: only the gauges are set to the current HP. No flags are held and the
			// stopwatch keeps running.
			DrawHPVs.SetGauge(GameManager.playerVs.HitPoint, GameManager.enemyVs.HitPoint);
			yield break;
		}
		
		isAnimating.SetActive(true);
		mustWaitCharaAnim.SetActive(true);

		// Companion attacks animate the companion when one exists, while damage and history stay
		// on the main attacker.
		PlayerVs animAttacker = isFriend && attacker.Companion != null ? attacker.Companion : attacker;

		// Pauses sequence time, so the next action waits until this animation restarts the
		// stopwatch below.
		stopwatch.Stop();

		if (!isOverkill)
		{
			if (isFriend)
			{
				// Started by name so that FriendOut can stop it by name.
				StartCoroutine("FriendIn", new FriendInOutParam(isPlayer));
				while (IsPlayingFriendIn(isPlayer))
				{
					yield return null;
				}
			}

			//-------------------------
			// 連鎖履歴
			//-------------------------
			if (!IsBattleAnimSkip() && attacker.chainHistory.Count > 1)
			{
				// Replays at most the three chain words before the newest one. Example: five
				// entries give a start of 1 and replay entries 1 to 3; entry 4 is the new word.
				int chainStartIndex = attacker.chainHistory.Count - 1 > 3 ? attacker.chainHistory.Count - 1 - 3 : 0;
				for (int i = chainStartIndex; i < attacker.chainHistory.Count - 1; i++)
				{
					if (battleSkip)
					{
						break;
					}

					SetAnim(bs, isPlayer, animAttacker, attacker, defender, attacker.chainHistory[i], -1, 0);
					// Longer chains replay faster: 0.3 seconds with three or fewer entries and
					// 0.18 with eight or more, since Lerp clamps the ratio. Example: six entries
					// give (6−3)/5 = 0.6, which is 0.228 seconds.
					float waitSeconds = Mathf.Lerp(0.3f, 0.18f, (Mathf.Min(attacker.chainHistory.Count, 8) - 3) / 5f);
					yield return new WaitForSeconds(waitSeconds);
				}
			}

			//-------------------------
			// メインのフキダシ演出
			//-------------------------
			if (!IsBattleAnimSkip())
			{
				// Uses the reading's length, so words are levelled by how they are read rather
				// than how they are written.
				if (ShowCutInEffect(isPlayer, isFriend, ruby.Length))
				{
					while (mustWaitCutinEffect)
					{
						yield return null;
					}
				}

				SetAnim(bs, isPlayer, animAttacker, attacker, defender, newHistory, damage, isOverkill ? 1 : wordInfo.score.chainCount, isOverkill, isFinish, bBigDamageMotion);
				if (!isOverkill)
				{
					while (FukidashiVs.mustWaitFukidashiAction)
					{
						yield return null;
					}
				}
			}

			stopwatch.Start();

			mustWaitCharaAnim.SetActive(false);

			// The companion leaves after 1.5 seconds. A FriendIn for the next attack can interrupt
			// this and crossfade back in.
			if (isFriend && ! isOverkill)
			{
				StartCoroutine("FriendOut", new FriendInOutParam() {isPlayer = isPlayer, delayTime = 1.5f});
			}
		}
		else
		{
			// Overkill path: the bubble shows at once, with no companion, chain replay or cut-in,
			// which lets the replay loop fire them 0.1 seconds apart.
			SetAnim(bs, isPlayer, animAttacker, attacker, defender, newHistory, damage, isOverkill ? 1 : wordInfo.score.chainCount, isOverkill, isFinish, bBigDamageMotion);

			stopwatch.Start();

			mustWaitCharaAnim.SetActive(false);
		}

		isAnimating.SetActive(false);
	}

	/// <summary>
	/// Both characters play thinking01, then the coroutine idles for two seconds without restoring
	/// the motion.
	/// </summary>
	IEnumerator CharaAction_LongTime()
	{
		string animName = "thinking01";
		GameManager.playerVs.SetCharaMotion(animName, 0.2f);
		GameManager.enemyVs.SetCharaMotion(animName, 0.2f);

		yield return new WaitForSeconds(2.0f);
	}

	void SetResetItemEffectPosition(GameObject goEffectRoot, PlayerVs actorPlayer, bool isPlayerSide)
	{
		// Left of center for the player and right for the enemy, 40 units up, jittered by up to 5
		// units in each direction.
		Vector3 pos = new Vector3(isPlayerSide ? -120 : 120, 40, 0);
		pos += new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), UnityEngine.Random.Range(-5.0f, 5.0f), 0);
		goEffectRoot.transform.localPosition = pos;
	}

	/// <summary>
	/// Plays the side's reset-item icon and hides it again once its Icon animation stops playing.
	/// </summary>
	IEnumerator CharaAction_Reset(PlayerVs actorPlayer, bool isPlayerSide)
	{

		GameManager.PlaySFX("se_shiritori_item_01");
		
		GameObject goEffect = isPlayerSide ? resetItemEffectL : resetItemEffectR;

		SetResetItemEffectPosition(goEffect, actorPlayer, isPlayerSide);

		Animation anim = goEffect.GetComponent<Animation>("Icon");
		goEffect.SetActive(false);	// ちかちか防止
		goEffect.SetActive(true);

		while (anim.isPlaying)
		{
			yield return null;
		}

		goEffect.SetActive(false);
	}

	void SetupFriends()
	{
		SetupFriend(true);
		SetupFriend(false);
	}

	/// <summary>
	/// Moves the model's parent along x, not the model itself.
	/// </summary>
	void SetFriendPositionX(GameObject go, float posX)
	{
		Transform t = go.transform.parent;
		Vector3 pos = t.transform.localPosition;
		pos.x = posX;
		t.transform.localPosition = pos;
	}

	/// <summary>
	/// Records where each companion stands and parks it hidden off screen. The defaults are ±100
	/// for the in position and ±640 for the out position. If the model's parent already sits
	/// somewhere other than the out position, that spot becomes the in position. A side without a
	/// companion is skipped.
	/// </summary>
	void SetupFriend(bool isPlayer)
	{
		if (isPlayer && GameManager.playerVs.Companion == null)
		{
			return;
		}

		if (!isPlayer && GameManager.enemyVs.Companion == null)
		{
			return;
		}

		FriendStatus friend = isPlayer ? friendStatusPlayer : friendStatusEnemy;

		friend.isPlayer = isPlayer;
		friend.outPosX = isPlayer ? -640f : 640f;
		friend.inPosX = isPlayer ? -100f : 100f;
		friend.disp = false;
		friend.anim = false;
		
		GameObject go = friend.avatar.Model.go;
		if (go == null)
		{
			return;
		}

		float posX = friend.avatar.Model.go.transform.parent.localPosition.x;
		if (posX != friend.outPosX)
		{
			friend.inPosX = posX;
		}

		SetFriendPositionX(go, friend.outPosX);
		go.SetActive(false);
	}

	/// <summary>
	/// Entering means both flags are set; leaving is the case of anim without disp, checked below.
	/// </summary>
	bool IsPlayingFriendIn(bool isPlayer)
	{
		FriendStatus friend = isPlayer ? friendStatusPlayer : friendStatusEnemy;

		return friend.anim && friend.disp;
	}

	bool IsPlayingFriendOut(bool isPlayer)
	{
		FriendStatus friend = isPlayer ? friendStatusPlayer : friendStatusEnemy;

		return friend.anim && !friend.disp;
	}

	/// <summary>
	/// Brings the companion on screen. If it is already shown, nothing happens. If an exit is
	/// running, FriendOut is stopped and the enter motion crossfades instead of snapping to the out
	/// position. The loop pins x to the in position every frame until the motion ends or another
	/// call takes over animName.
	/// </summary>
	IEnumerator FriendIn(FriendInOutParam param)
	{
		FriendStatus friend = param.isPlayer ? friendStatusPlayer : friendStatusEnemy;

		GameObject go = friend.avatar.Model.go;
		if (go == null)
		{
			yield break;
		}

		if (friend.disp)
		{
			// 表示済み
			yield break;
		}

		bool crossfade = friend.anim;

		if (friend.anim)
		{
			StopCoroutine("FriendOut");	// アニメーション中
			yield return null;
		}

		go.SetActive(true);

		friend.disp = true;
		friend.anim = true;

		string animName = "friend_in01";
		friend.animName = animName; // FriendOutに上書きされたら終了させる

		if (!crossfade)
		{
			SetFriendPositionX(go, friend.outPosX);
			friend.avatar.SetCharaMotion(animName, 0f);
		}
		else
		{
			friend.avatar.SetCharaMotion(animName, 0.2f);
		}

		do
		{
			yield return true;
			SetFriendPositionX(go, friend.inPosX);
		} while (friend.animName == animName && !friend.avatar.IsFinishedMotion(animName));

		friend.anim = false;
	}

	/// <summary>
	/// Sends the companion off after delayTime. It does nothing when the companion is not shown,
	/// and stops a running FriendIn first. The model is deactivated only if this exit runs to its
	/// end.
	/// </summary>
	IEnumerator FriendOut(FriendInOutParam param)
	{
		FriendStatus friend = param.isPlayer ? friendStatusPlayer : friendStatusEnemy;

		GameObject go = friend.avatar.Model.go;
		if (go == null)
		{
			yield break;
		}

		if (!friend.disp)
		{
			// 出てない 
			yield break;
		}

		if (friend.anim)
		{
			StopCoroutine("FriendIn");	// FriendInのアニメーション中
			yield return null;
		}

		// disp is cleared before the delay, so a FriendIn during the delay sees anim without disp
		// and takes over with a crossfade.
		friend.disp = false;
		friend.anim = true;

		yield return new WaitForSeconds(param.delayTime);

		string animName = "friend_out01";
		friend.animName = animName;
		friend.avatar.SetCharaMotion(animName, 0.2f);

		while (friend.animName == animName && !friend.avatar.IsFinishedMotion(animName))
		{
			yield return true;
		}// 退場アニメ

		friend.anim = false;
		go.SetActive(false);
	}

	//------------------------------------
	// フキダシ
	//------------------------------------
	void SetFukidashi(
		BattleSequence bs,
		bool isPlayer,
		PlayerVs attackerVs,
		PlayerVs defenderVs,
		Human.ChainHistory history,
		int damage = 100,
		int chain = 1,
		bool isOverkill = false,
		bool isFinish = false)
	{
		// Bubble type by priority: overkill first, then chain 0, then finish, and normal
		// otherwise.
		FukidashiVs.FukidashiType type = isOverkill ? FukidashiVs.FukidashiType.overkill : chain == 0 ? FukidashiVs.FukidashiType.chain : isFinish ? FukidashiVs.FukidashiType.finish : FukidashiVs.FukidashiType.normal;

		fukidashiVs.Show(
			bs,
			isPlayer,
			history.text,
			history.ruby,
			type,
			attackerVs,
			defenderVs,
			damage);

		// The hit sound's id is kept as text so that SetLastAttackMotion can parse it and replay
		// the same sound.
		lastAttackMotion.seName = GameManager.PlayHitSfx(-1).ToString();
	}

	/// <summary>
	/// Talk blend grows with the reading's length through TalkBlendList, capped at its last entry;
	/// chain 0 uses a small random value instead. Example: a 6-letter reading gives 0.6.
	/// </summary>
	static void SetAttackerMotion(PlayerVs attacker, int chain, string ruby)
	{
		// 攻撃側
		attacker.avatar.Character.SetMotionParam("TalkBlend", chain == 0 ? UnityEngine.Random.Range(0, 0.2f) : TalkBlendList[Mathf.Min(ruby.Length, TalkBlendList.Length - 1)]);
		attacker.avatar.Character.SetMotion("talkBlend", 0.1f, 0, 0f);
		lastAttackMotion.attacker = attacker;
	}

	/// <summary>
	/// Replays the saved talk motion and hit sound; either part is skipped if it was never
	/// recorded.
	/// </summary>
	public static void SetLastAttackMotion()
	{
		if (lastAttackMotion.attacker != null)
		{
			lastAttackMotion.attacker.avatar.Character.SetMotion("talkBlend", 0.1f, 0, 0f);
		}
		if (!string.IsNullOrEmpty(lastAttackMotion.seName))
		{
			GameManager.PlayHitSfx(int.Parse(lastAttackMotion.seName));
		}
	}

	/// <summary>
	/// Defender reaction by priority: ring_out01 on a finish, SetDamaged with 1 in the big damage
	/// case, SetDamaged with the damage when it is positive, and otherwise SetNoDamaged with the
	/// chain. Every call overwrites lastDefenseMotion.
	/// </summary>
	private static void SetDefenderMotion(PlayerVs defender, int damage, int chain, bool isFinish, bool bBigDamageMotion = false)
	{
		// ダメージ
		if (isFinish)
		{
			defender.SetCharaMotion("ring_out01", 0f);
		}
		else if (bBigDamageMotion)
		{
			defender.SetDamaged(0, 1f);
		}
		else if (damage > 0)
		{
			defender.SetDamaged(0, damage);
		}
		else
		{
			defender.SetNoDamaged(0, chain);
		}

		lastDefenseMotion.defender = defender;
		lastDefenseMotion.damage = damage;
		lastDefenseMotion.chain = chain;
		lastDefenseMotion.isFinish = isFinish;
		lastDefenseMotion.bBigDamageMotion = bBigDamageMotion;
	}

	/// <summary>
	/// Replays the saved reaction and the weak-point flash for bs; nothing happens before the first
	/// defender motion has been recorded.
	/// </summary>
	public static void SetLastDefenseMotion(BattleSequence bs)
	{
		if (lastDefenseMotion.defender != null)
		{
			SetDefenderMotion(lastDefenseMotion.defender, lastDefenseMotion.damage, lastDefenseMotion.chain, lastDefenseMotion.isFinish, lastDefenseMotion.bBigDamageMotion);
			WeakDamage(bs, lastDefenseMotion.defender);
		}
	}

	//======================
	// ダメージ
	//======================
	public static IEnumerator FlashCharacter(PlayerVs playerVs, Color color, float duration = 0f)
	{
		// A duration of 0 keeps the flash on for one frame.
		playerVs.avatar.Model.FlashEffect(true, color);
		
		if(duration == 0f){
			yield return null;
		}else{
			yield return new WaitForSeconds(duration);
		}
		playerVs.avatar.Model.FlashEffect(false, color);
	}
	
	// ダメージを受けたキャラクターを赤くフラッシュさせる
	private static void WeakDamage(BattleSequence bs, PlayerVs defenderVs)
	{
		// Only weak-point attacks flash, in red, for one frame; a null bs never flashes.
		if (bs != null && bs.action == (int)BattleSequence.Action.AttackWeakPoint)
		{
			GameManager.StartCoroutine(FlashCharacter(defenderVs, new Color32(255, 0,0, 255), 0.0f));
		}
	}

	/// <summary>
	/// Runs one bubble. It shows the bubble, sets the attacker and defender motions, flashes weak
	/// points when chain is at least 1, and scrolls and shakes the background according to damage.
	/// </summary>
	public void SetAnim(
		BattleSequence bs,
		bool isPlayer,
		PlayerVs animAttacker,
		PlayerVs attacker,
		PlayerVs defender,
		Human.ChainHistory history,
		int damage = 100,
		int chain = 1,
		bool isOverkill = false,
		bool isFinish = false,
		bool bBigDamageMotion = false)
	{
		SetFukidashi(bs, isPlayer, animAttacker, defender, history, damage, chain, isOverkill, isFinish);
		SetAttackerMotion(animAttacker, chain, history.ruby);
		SetDefenderMotion(defender, damage, chain, isFinish, bBigDamageMotion);

		// フラッシュ演出(色付き)
		if (chain >= 1)
		{
			WeakDamage(bs, defender);
		}

		// ダメージ量に応じて背景をスクロールさせて揺らす
		const float maxParam = 20000;
		bool doEffect = chain > 1;
		// ratio is 0 when chain is 1 or less, 1 on a finish, and otherwise damage over 20000,
		// capped. Example: chain 2 with 5000 damage gives 0.25, a scroll of 57.5, a shake of 10
		// and a delay of 0.325.
		float ratio = !doEffect ? 0 : isFinish ? 1 : Mathf.Min(damage, maxParam) / maxParam;
		float scroll = Mathf.Lerp(10, 200, ratio);
		float shakeTime = !doEffect ? 0 : Mathf.Lerp(5, 25, ratio);
		float scrollDelay = Mathf.Lerp(0.2f, 0.7f, ratio);
		// Scroll is at least 10 even at ratio 0, so every call scrolls. The main attacker sets the
		// direction: negative for the player's side, so a player companion scrolls the same way as
		// the player, and positive otherwise.
		if (scroll > 0)
		{
			if (attacker == GameManager.playerVs)
			{
				BgManager.ScrollAdd(-scroll, scrollDelay);
			}
			else
			{
				BgManager.ScrollAdd(scroll, scrollDelay);
			}
		}

		if (shakeTime > 0)
		{
			BgManager.BeginShake(shakeTime, scrollDelay);
		}
	}

	//------------------------------------
	// エフェクト
	//------------------------------------

	void ShowPrizeEffect()
	{
		// Spawns the prize effect under this object, plays the coin sound one second later and
		// erases the effect after three seconds.
		GameObject goEffect = Instantiate(downEffectPrefab, base.transform.position, base.transform.rotation) as GameObject;
		goEffect.transform.parent = base.transform;
		goEffect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		StartCoroutine(PlayPrizeEffectSound());

		// エフェクト消す
		StartCoroutine(DrawUtil.AutoErase(goEffect, 3.0f));
	}

	IEnumerator PlayPrizeEffectSound()
	{
		yield return new WaitForSeconds(1.0f);

		GameManager.PlaySFX("se_battle_coin");
	}

	//===========================================
	// デバッグ
	//===========================================
	public void _debug()
	{
		// Debug hook: a button named Start replays the input intro with an empty timer callback.
		switch (UIButton.current.name)
		{
			// 開始
			case "Start":
				StartCoroutine(ShowTextInputStart(delegate { }));
				break;
		}
	}

	void Awake()
	{
		AwakeForBattleEffect();
	}

	void OnEnable()
	{
		// Each enable hides the menu header; re-entering during the result phase also resets both
		// characters to their default motion.
		MenuHeader.HidePlayerStatus();
		MenuHeader.HideHeader();
		switch (state)
		{
			case State.battleResult:
				SetCharaDefaultMotion();
				break;
		}
	}

	public void OnClick()
	{
		// Tapping during the overkill replay sets the flag that stops the remaining bubbles.
		overkillCancelled = true;
	}

	// Update is called once per frame
	void Update()
	{
		// 状態が変わったら、遷移中でなければ次の処理を始める
		if (state != prevState && !SceneManager.IsTransitting()) {
			switch (state)
			{
				case State.battleStart:
					Analyzer.TrackBattleStart();
					VersusManager.BattleStart();

					// バトル開始時のルール達成判定
					MissionManager.CheckRules(VersusManager.mission, MissionManager.RuleCheckAt.BattleStart);

					// バトル開始演出
					InitBattleScene();
					// The intro coroutine ends by starting the transition to text input, which
					// sets state to textInput.
					StartCoroutine(ShowBattleStart());
					break;
				case State.textInput:
					// スコア
					totalScore = 0;

					// Re-arms ExitTextInput for this round of input.
					waitingForExitInputText = false;

					// ミッション内容の表示
					if (VersusManager.IsMissionBattle())
					{
						MissionDialog.Show(VersusManager.mission, null);
					}

					StartCoroutine(ShowTextInput());
					break;
				case State.textInputExit:
					StartCoroutine(ShowTextInputExit());
					break;
				case State.battleResult:
					// バトル結果表示
					StartCoroutine(StartBattleResult());
					break;
			}
			prevState = state;//現処理を終えたら前状態として保持する
		}
	}

	//===========================================
	// テキスト入力の時間切れ
	//===========================================
	public void BattleTimeUp()
	{
		// After the time-up sequence, the 5-second auto exit is armed and the end-of-input rules
		// are checked; the TimeUp button can exit sooner.
		ShowTimeUpButton(delegate
		{
			// バトル入力からバトル結果へ移る待機
			StartCoroutine("AutoExitTextInput");
			MissionManager.CheckRules(VersusManager.mission, MissionManager.RuleCheckAt.TextInputEnd);
		});
	}

	//===========================================
	// バトル画面のボタン
	//===========================================
	public void BattleButtonClick()
	{
		// Only the TimeUp button has an action, but every click plays the confirm sound.
		switch (UIButton.current.name)
		{
			case "TimeUp":
				ExitTextInput();
				break;
		}

		GameManager.PlaySFX("se_sys_kettei02");
	}

	IEnumerator AutoExitTextInput()
	{
		yield return new WaitForSeconds(5.0f);
		ExitTextInput();
	}

	void ExitTextInput()
	{
		// Guard so that the TimeUp button and AutoExitTextInput lead to only one exit; the flag is
		// cleared again when the next textInput state starts.
		if (waitingForExitInputText)
		{
			return;
		}

		waitingForExitInputText = true;

		// Cancels the pending auto exit in case the button got there first.
		StopCoroutine("AutoExitTextInput");

		if (VersusManager.IsDuelBattle())
		{
			// A duel first syncs the end with the other side. When the sync fails, a dialog is
			// shown, and closing it continues the same way.
			DuelUtil.FinishDuel(delegate
			{
				// 同期できたか一人だけなら続ける
				if (DuelUtil.SyncFinishBattle || DuelUtil.IsAlone)
				{
					this.ExitTextInput2();
				}
				else
				{
					// 同期失敗はダイアログを出してから続ける
					MessageDialog.Open("dlgDuelFailedSync", this.ExitTextInput2);
				}
			});
		}
		else
		{
			ExitTextInput2();
		}
	}

	private void ExitTextInput2()
	{
		DrawUtil.FadeOut(panels[(int)Panel.timeUpPanel], 0.0f);

		// Update picks this state up and starts ShowTextInputExit.
		state = State.textInputExit;
		BgManager.Show();
	}

	//===========================================
	// バトルスタート演出から文書入力の遷移
	//===========================================

	void OnClickGoToTextInputButton(Action onFadeOut = null)
	{
		InputCanceler.SetActive(true);

		StartCoroutine(GoToTextInput(onFadeOut));
		GameManager.PlaySFX("NA_007");
	}

	/// <summary>
	/// Shows the gray input background and the battle background, waits one second, then starts the
	/// transition and sets textInput. Update does not act on the new state until the transition
	/// ends.
	/// </summary>
	IEnumerator GoToTextInput(Action onFadeOut = null)
	{
		InputCanceler.SetActive(true);

		ShowTextInputBg();

		SetBattleBg();

		yield return new WaitForSeconds(1.0f);

		SceneManager.Transit("VGoToTextInput", false, onFadeOut);
		
		state = State.textInput;
		BgManager.Hide();

	}

	//------------------------------------
	// アプリを閉じたときの事後処理
	//------------------------------------
	void OnApplicationPause(bool isPause)
	{
		// The battle clock pauses with the app and resumes only during the result phase, so
		// actions keep their spacing across a pause.
		if (isPause)
		{
			stopwatch.Stop();
		}
		else
		{
			// バトル結果再生中のときのみ再開
			if (isBattleResultStarted)
			{
				stopwatch.Start();
			}
		}
	}

	/// <summary>
	/// Saves the previous status for the result screen, then posts a mission or versus result when
	/// one is needed; otherwise onPosted runs directly. For missions, the cleared flag is set from
	/// the rule's success before posting.
	/// </summary>
	public static void PostResult(Action onPosted = null) {
		BattleResult.result.SavePrevStatusForResult();
		if (VersusManager.NeedPostResult()) {
			if (VersusManager.IsMissionBattle()){
				VersusManager.mission.cleared = VersusManager.Rule.IsMissionSuccess;
				NetworkManager.PostResultMission(VersusManager.Rule.IsMissionSuccess, NetworkManager.OnSuccess(onPosted));
			} else {
				NetworkManager.PostResultVs(NetworkManager.OnSuccess(onPosted));
			}
		} else {
			if (onPosted != null) {
				onPosted();
			}
		}
	}

	//===========================================
	// ログ
	//===========================================

	public static void ShowBattleLog() {
		// Shows the header with a back button bound to CloseBattleLog and opens the log on the
		// current sequences.
		MenuHeader.headerIsEnable = false;
		MenuHeader.ShowPlayerStatus();
		MenuHeader.ShowHeader(true, true);
		MenuHeader.SetHeader("017_MenuLabel_Shiritori", string.Empty, true);
		MenuHeader.SetBackButtonDelegate(CloseBattleLog);

		LogDialogVs.Show(BattleVs.sequences);
	}

	//============================
	// ログを閉じる
	//============================
	public static void CloseBattleLog()
	{
		LogDialogVs.CloseBattleLog();
		MenuHeader.HidePlayerStatus();
		MenuHeader.HideHeader();
		InputCanceler.SetActive(0.3f);
	}

#region Finalize


	/// <summary>
	/// Static teardown: releases the cut-in, frees the background textures and fades out the
	/// header, overlap and status panels.
	/// </summary>
	public static void FinishBattle()
	{
		// CutInEffectVs.Play 中に SceneManager.Transit で離脱した場合を考慮して
		cutInEffectVs.Release();

		ReleaseForBattleEffect();

		panels[(int)Panel.headerPanel].FadeOut(0.0f);
		panels[(int)Panel.overlapPanel].FadeOut(0.0f);
		panels[(int)Panel.charaStatusPanel].FadeOut(0.0f);
	}

	public static void FinishDrawCharacters()
	{
		ModelManager.player.Hide();
		ModelManager.players_friend.Hide();
		ModelManager.rival.Hide();
		ModelManager.rivals_friend.Hide();
	}

	/// <summary>
	/// Callback for the result screen. It restores the player's regular equipment, picks the menu
	/// to return to by battle type, and wraps the transition so that rule equipment triggers an
	/// avatar update. A tutorial loss opens a retry dialog. Otherwise the tutorial hooks run first,
	/// then any post-battle scenario chosen by battle type, before onGotoMenu.
	/// </summary>
	private void Exit()
	{
		// バトル用の装備を元に戻す
		bool wasRuleEquips = GameManager.playerVs.IsRuleEquips();
		GameManager.playerVs.ClearRuleEquips();
		GameManager.playerVs.ResetPlayerForMenu();

		string strGotoMenu = string.Empty;

		// Priority: unfinished tutorials first, then league, event, mission and duel. If none
		// matches, the name stays empty and an error is logged.
		if (!VsScenario.IsEndAllTutorialScenarios())
		{
			strGotoMenu = "VGoToTopMenu";
		}
		else if (VersusManager.IsLeagueBattle())
		{
			strGotoMenu = "VGoToLeagueMenu";
		}
		else if (VersusManager.IsEventBattle())
		{
			var eventInfo = VersusManager.GetEventInfo();
			if (eventInfo.UseBossGekihaMenu()) {
				strGotoMenu = "VGoToBossEvent";
			}
			else if (eventInfo.UseBossRaidMenu()) {
				strGotoMenu = "VGoToBossRaidEvent";
			}
			else {
				strGotoMenu = "VGoToEventMenu";
			}
		}
		else if (VersusManager.IsMissionBattle())
		{
			strGotoMenu = "VGoToMissionMenu";
		}
		else if (VersusManager.IsDuelBattle())
		{
			strGotoMenu = "VGoToDuelMenu";
		}

		if (string.IsNullOrEmpty(strGotoMenu))
		{
			Debug.LogError("ERROR");
		}
		Action onGotoMenu = delegate
		{
			if (wasRuleEquips)
			{
				NetworkManager.SetAvatar();
			}

			SceneManager.Transit(strGotoMenu, wasRuleEquips);

			InputCanceler.SetActiveInTransit();
		};

		// Any result ranked above Lose counts as a win here.
		bool iWin = VersusManager.GetResult() > (int)VersusManager.WinLoseStatus.Lose;
		if (VersusManager.LoseInTutorialBattle())
		{
			if (!VsScenario.IsEndTutorialScenario1())
			{
				// 演出で負けさせられちゃったのでトライし直し
				MessageDialog.Open("dlgTutorialLose1", delegate
				{
					if (VsScenario.Tutorial_VsStarting())
					{
						//OK
					}
					else
					{
						onGotoMenu();
					}
				});
			}
			else
			{
				// 本当に負けたのでトライし直し
				MessageDialog.Open(
					"dlgTutorialLose2",
					delegate { onGotoMenu(); }
				);
			}
		}
		else
		{
			// A hook that returns true handles the end itself with onGotoMenu; the normal path
			// runs only when both return false.
			if (VsScenario.Tutorial_EndOf_1stBattle(onGotoMenu)) { }
			else if (VsScenario.Tutorial_EndOf_2stBattle(onGotoMenu)) { }
			else
			{
				// By default a win takes the enemy league's follow-up scenario id, and the
				// branches below may override it.
				int scenarioId = iWin ? GameManager.enemyVs.League.afterScenarioId : 0;
				if(VersusManager.IsLeagueBattle()){
					// リーグ戦
					if (iWin)
					{
						// A boss scenario at this progress replaces that id, and reaching a higher
						// class takes precedence over both.
						EventManager.Boss.Info bossInfo = EventManager.GetBossInfoAtProgress(GameManager.enemyVs.League.id, true);
						if (bossInfo != null && bossInfo.afterScenario > 0)
						{
							scenarioId = bossInfo.afterScenario;
						}
						if (VersusManager.IsArrivedHigherClass())
						{
							scenarioId = GameManager.playerVs.Grade.league.firstLeagueUpScenarioId;
						}
					}
				}else if(VersusManager.IsEventBattle()){
					// イベント
					EventManager.EventInfo info = VersusManager.GetEventInfo();
					if(info == null){
					}else if(info.UseBossMenu()){
						// ボスイベント
						if (iWin)
						{
							if (info.UseBossGekihaMenu()) {
								// A boss event win updates the event and uses its post-battle
								// scenario.
								VsBossEvent.BattleWin();
								scenarioId = VsBossEvent.afterBattleScenarioId;
							}else if(info.UseBossRaidMenu()) {
								VsBossRaidEvent.BattleWin();
								scenarioId = VsBossRaidEvent.afterBattleScenarioId;
							}
						}
					}else{
						// シナリオイベント
					}
				}else if(VersusManager.IsMissionBattle()){
					// ミッション
					if (VersusManager.Rule.IsMissionSuccess) {
						MissionMenu.SetSucceededMission(VersusManager.mission);
					}
				}else if(VersusManager.IsDuelBattle()){
					// デュエル
					Action savedOnGotoMenu = onGotoMenu;
					// The duel exit is wrapped so that leaving the duel completes before the menu
					// transition.
					onGotoMenu = delegate(){
						DuelUtil.LeaveDuel(delegate {
							savedOnGotoMenu();
						});
					};
				}
				
				// A scenario plays first only when its id is nonzero and valid, with the menu
				// transition as its finish callback.
				if (scenarioId != 0 && VsScenario.IsValidScenarioId(scenarioId))
				{
					VsScenario.StartScenario(scenarioId, false, onFinish: onGotoMenu);
				}
				else
				{
					onGotoMenu();
				}
			}
		}

		// Runs right away, before any dialog, scenario or transition queued above has completed.
		VersusManager.BattleEnd();
	}
#endregion
}
