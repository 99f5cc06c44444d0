/*
 * Runs the HP panels for the player and the enemy in a versus battle. Awake binds the widgets of
 * "InfoPlayer" and "InfoEnemy" into static Info structs. OnEnable fills names, titles and labels,
 * sizes both gauges on one scale and places the skill icons. Every HP change goes through
 * UpdateGaugeCommon, which sets a GaugeValue target and picks a per-side updater that Update calls
 * on a roughly 30-per-second tick until the updater clears itself. Fill is shown by shifting
 * texture UVs, and HP above the maximum is drawn on a separate extra gauge.
 */
using UnityEngine;
using System.Collections;
using System;

public class DrawHPVs : MonoBehaviour
{
	// bootcampおよびメインメニューでは常に非表示
	// 編集画面では対人戦選択時に自分の情報は常に出ている
	// 自分の情報　チャプターでタイトル登録されていれば出る

	// DrawHPVs - player (ele1) ----------------------------
	// name				<プレイヤー名>
	// pnaneltitle		<パネルタイトル>
	// Hp (ele2) 0~hpMax/2
	//	label1 			HP
	//  label2 			(現Hp)/<hpMax/2>
	// HPGauges (ele2) 0~hpMax/2
	//	Max		<サイズ1>固定
	//	Now		<サイズ1>固定
	// ActiveSkills (ele4)
	// 	label1				Active スキル
	//	activerskillicon	skillstampxxx

	// DrawHPVs -enemy (ele1) ------------------------------
	// name				<アバター><ランダム発動ノートで英検レベル>
	// pnaneltitle		<パネルタイトル ただし全尻取り問題であり、判定後に結果が出る>

	// Hp (ele2) hpMax/2~hpMax
	//	label1 			HP
	//  label2 			(現Hp)/<hpMax>
	// HPGauges (ele2) hpMax/2~hpMax
	//	Max		<パーセンテージ>
	//	Now		<～0>で１フレかけて増減
	// Skills(ele4)
	//	label1 			Active スキル
	//	skillicon		skillstamp000

	// Constants -------------------------------------------

    private const int gaugeFrameMaxSize = 335;
	private const int gaugeFrameMinSize = 165;
	private const int gaugeBaseMaxSize  = 230;
    private const int gaugeTexSize		= 232;
	private const int gaugeMaxSize      = 208;
	private const int gaugeMinSize      = 38;
	private const int gaugeFrameRange	= gaugeFrameMaxSize - gaugeFrameMinSize;
	private const int gaugeRange        = gaugeMaxSize;
	/// <summary>
	/// With these sizes the range is 208/232 ≈ 0.897 and the minimum is 24/232 ≈ 0.103, so the UVs
	/// cover only the drawable part of the texture.
	/// </summary>
	private const float gaugeUvRange	= (float)gaugeMaxSize / gaugeTexSize;
	private const float gaugeUvMin		= (float)(gaugeTexSize - gaugeMaxSize) / gaugeTexSize;

	// Data ------------------------------------------------

	private struct Info
	{
		public UILabel name;
		public UILabel rankName;
		public GameObject hpValue;
		public GameObject hpGaugeRoot;
		public GameObject hpGaugeRedEffect;
		public UISprite gaugeFrame;
		public UISprite gaugeRedEffect;
		public UISprite gaugeBase;
		public UITexture hpGauge;
		public UITexture exGauge;
		public GameObject labelHpValue;
		public GameObject[] skillSlots;
		
		public Skill[] skills;
		
		/// <summary>
		/// The child paths must exist under root; a missing "LifeGauge" fails at the next line.
		/// </summary>
		public void Setup(GameObject root)
		{
			name		= root.GetComponent<UILabel>("NamePlate/Name");
			rankName	= root.GetComponent<UILabel>("NamePlate/Rank");
			hpValue		= root.FindChild("Hp");
            hpGaugeRoot = root.FindChild("LifeGauge");
            hpGaugeRedEffect = hpGaugeRoot.FindChild("RedEffect");
            gaugeFrame = hpGaugeRoot.GetComponent<UISprite>("Frame");
			gaugeRedEffect = hpGaugeRoot.GetComponent<UISprite>("RedEffect");
			gaugeBase	= hpGaugeRoot.GetComponent<UISprite>("GaugeBase");
			hpGauge		= hpGaugeRoot.GetComponent<UITexture>("HpGauge");
			exGauge		= hpGaugeRoot.GetComponent<UITexture>("ExGauge");
			labelHpValue = hpValue.FindChild("Value");
			skillSlots = new GameObject[3];
			skillSlots[0] = root.FindChild("Skills/Skill01");
			skillSlots[1] = root.FindChild("Skills/Skill02");
			skillSlots[2] = root.FindChild("Skills/Skill03");

			skills = new Skill[3];
			skills[0].Init();
			skills[1].Init();
			skills[2].Init();
		}
		
		public struct Skill
		{
			public GameObject	go;
			public UISprite		flashSprite;
			public string		iconName;
			
			public void Init()
			{
				go			= null;
				iconName	= null;
			}
			
			/// <summary>
			/// Returns true and stores the slot only when an icon name exists; otherwise the fields
			/// keep their Init values, which UpdateSkills relies on when it packs slots.
			/// </summary>
			public bool Set(GameObject go, string iconName)
			{
				if (!string.IsNullOrEmpty(iconName))
				{
					this.iconName	= iconName;
					this.go			= go;
					flashSprite = go.GetComponent<UISprite>("Flash");
					return true;
				}
				
				return false;
			}
		}
	}

    /// <summary>
    /// Pauses or resumes the shake tweens on both gauge roots together.
    /// </summary>
    public static void PauseShakeHpGauge(bool pause)
    {
        if(pause)
        {
            iTween.Pause(playerInfo.hpGaugeRoot);
            iTween.Pause(enemyInfo.hpGaugeRoot);
        }
        else
        {
            iTween.Resume(playerInfo.hpGaugeRoot);
            iTween.Resume(enemyInfo.hpGaugeRoot);
        }
    }

	public static bool IsGaugeActive()
	{
		// True while either HP counter is still animating, so callers can wait for the numbers to
		// settle.
		return DrawUtil.IsAnimCounterActive(playerInfo.labelHpValue) || DrawUtil.IsAnimCounterActive(enemyInfo.labelHpValue);
	}

    static void DamageEffect(Info guiInfo)
    {
        // Shakes the gauge for 0.3 s while the red overlay jumps to white and fades back to black
        // over the same time.
        iTween.ShakePosition(guiInfo.hpGaugeRoot, iTween.Hash("amount", new Vector3(9.6f, 9.6f, 0f), "time", 0.3f, "islocal", true));
        TweenColor.Begin(guiInfo.hpGaugeRedEffect, 0f, Color.white);
        TweenColor.Begin(guiInfo.hpGaugeRedEffect, 0.3f, Color.black);
    }

	/// <summary>
	/// Reads the current HP of one side from GameManager; -1 leaves the other side untouched.
	/// </summary>
	public static void UpdateGauge(bool isPlayer, float duration = 0.3f, bool bLinear = false)
	{
		if (isPlayer)
		{
			UpdateGauge(GameManager.playerVs.HitPoint, -1, duration, bLinear);
		}
		else
		{
			UpdateGauge(-1, GameManager.enemyVs.HitPoint, duration, bLinear);
		}
	}

	/// <summary>
	/// A duration of 0 makes UpdateGaugeCommon snap at once without animation.
	/// </summary>
	public static void SetGauge(int playerHitPoint = -1, int enemyHitPoint = -1)
	{
		UpdateGaugeCommon(playerHitPoint, enemyHitPoint, 0, false);
	}

	public static void UpdateGauge(int playerHitPoint = -1, int enemyHitPoint = -1, float duration = 0.3f, bool bLinear = false)
	{
		UpdateGaugeCommon(playerHitPoint, enemyHitPoint, duration, bLinear);
	}

	private static void UpdateGaugeCommon(int playerHitPoint = -1, int enemyHitPoint = -1, float duration = 0.3f, bool bLinear = false)
	{
		var isImmediate = duration == 0;
		// Damage and recovery animate the label counter over 0.6 s instead of the given time. For
		// example, UpdateGauge(50) with the default 0.3 runs the counter for 0.6 s, while
		// SetTarget still receives 0.3.
		var overriddenDuration = (isImmediate || bLinear) ? duration : 0.6f;

		if (playerHitPoint >= 0)
		{
			// SetTarget first flushes any animation in progress, so the new change starts from the
			// previous target.
			playerValue.SetTarget(playerHitPoint, duration);
			if (isImmediate) {
				playerValue.Flush();
				SetGaugeFillAmount(playerInfo, playerValue);
				playerUpdater = null;
			}else if (bLinear) {
				playerUpdater = PlayerGaugeByLinear;
			}else if (playerValue.current > playerValue.target)
			{
				playerUpdater = PlayerDamage;
				DamageEffect(playerInfo);
				duration = overriddenDuration;
			}
			else if (playerValue.current < playerValue.target)
			{
				playerUpdater = PlayerRecovery;
				duration = overriddenDuration;
			}
			if (isImmediate)
			{
 				// The label never shows a negative value, even if the HP target is negative.
 				var val= Mathf.Max(playerValue.target, 0);
				DrawUtil.AnimCounterInit(playerInfo.labelHpValue, "{0}", val);
			}
			else
			{
				DrawUtil.AnimCounterBegin(playerInfo.labelHpValue, Mathf.Max(playerValue.target, 0), true, duration);
			}
		}

		if (enemyHitPoint >= 0)
		{
			enemyValue.SetTarget(enemyHitPoint, duration);
			if (isImmediate)
			{
				enemyValue.Flush();
				SetGaugeFillAmount(enemyInfo, enemyValue);
				enemyUpdater = null;
			}else if (bLinear)
			{
				enemyUpdater = EnemyGaugeByLinear;
			}else if (enemyValue.current > enemyValue.target)
			{
				enemyUpdater = EnemyDamage;
				DamageEffect(enemyInfo);
				duration = overriddenDuration;
			}
			else if (enemyValue.current < enemyValue.target)
			{
				enemyUpdater = EnemyRecovery;
				duration = overriddenDuration;
			}
			if (isImmediate)
			{
				var val = Mathf.Max(enemyValue.target, 0);
				DrawUtil.AnimCounterInit(enemyInfo.labelHpValue, "{0}", val);
			}
			else
			{
				DrawUtil.AnimCounterBegin(enemyInfo.labelHpValue, Mathf.Max(enemyValue.target, 0), true, duration);
			}
		}

		//LastAttackerが変わるケースは、
		//プレイヤーのスキルによるダメージ・回復(アイテムによる回復等は対象外)
		//LastAttackがnullで無くて、
		//LastAttackerが自分達のどちらかだった場合
		if ((PlayerVs.LastAttacker == GameManager.playerVs) || (PlayerVs.LastAttacker == GameManager.enemyVs))
		{
			ActionSkillIcons();
		}
	}

	// HP変更演出（アイコンが光る）  LastAttacker が null 以外になった時に、プレイヤー、敵の発動スキルの判定後の状態で呼ばれる。
	private static System.Collections.IEnumerator FlashSprite(UISprite sprite)
	{
		var go = sprite.gameObject;
		go.SetActive(true);
		sprite.alpha = 1f;
		TweenAlpha.Begin(go, 0.3f, 0f);

		yield return new WaitForSeconds(0.3f);
		go.SetActive(false);
	}

	/// <summary>
	/// Index i of skills matches index i of skillDamages (0 Head, 1 Body, 2 Accessory), so a slot
	/// flashes only if its skill is set and marked effective.
	/// </summary>
	public static void ActionSkillIcons()
	{
		var playerVs = GameManager.playerVs;
		var guiInfo = playerInfo;
		for (var i = 0; i < 3; i++)
		{
			if (guiInfo.skills[i].go == null)
			{
				continue;
			}

			if (!playerVs.skillDamages[i].effective)
			{
				continue;
			}

			GameManager.StartCoroutine(FlashSprite(guiInfo.skills[i].flashSprite));
		}

		playerVs = GameManager.enemyVs;
		guiInfo = enemyInfo;
		for (var i = 0; i < 3; i++)
		{
			if (guiInfo.skills[i].go == null)
			{
				continue;
			}

			if (!playerVs.skillDamages[i].effective)
			{
				continue;
			}

			GameManager.StartCoroutine(FlashSprite(guiInfo.skills[i].flashSprite));
		}
	}

	/// <summary>
	/// Packs icons into adjacent slots from the left, or from the right when rightAlign is true.
	/// Example (left): Head has no icon, Body and Accessory do, so Body goes to slot 0 and
	/// Accessory to slot 1. Info is passed by value, but skills and skillSlots are arrays, so the
	/// changes persist.
	/// </summary>
	private void UpdateSkills(PlayerVs.AvatarVs avatarVs, Info guiInfo, bool rightAlign)
	{
		// skills
		if (!rightAlign)
		{
			var slotIndex = 0;
			if (guiInfo.skills[0].Set(
					guiInfo.skillSlots[slotIndex],
					DrawItemIconVs.GetSkillIconName(avatarVs.Head)
					)
			   )
			{
				slotIndex++;
			}
			if (guiInfo.skills[1].Set(
					guiInfo.skillSlots[slotIndex],
					DrawItemIconVs.GetSkillIconName(avatarVs.Body)
					)
			   )
			{
				slotIndex++;
			}
			guiInfo.skills[2].Set(
					guiInfo.skillSlots[slotIndex],
					DrawItemIconVs.GetSkillIconName(avatarVs.Accessory)
				);
		}
		else
		{
			var slotIndex = 2;
			if (guiInfo.skills[2].Set(
					guiInfo.skillSlots[slotIndex],
					DrawItemIconVs.GetSkillIconName(avatarVs.Accessory)
					)
			   )
			{
				slotIndex--;
			}
			if (guiInfo.skills[1].Set(
					guiInfo.skillSlots[slotIndex],
					DrawItemIconVs.GetSkillIconName(avatarVs.Body)
					)
			   )
			{
				slotIndex--;
			}
			guiInfo.skills[0].Set(
					guiInfo.skillSlots[slotIndex],
					DrawItemIconVs.GetSkillIconName(avatarVs.Head)
				);
		}

		// Hides every slot first, so only slots filled in this call remain visible.
		for (var i = 0; i < 3; i++)
		{
			guiInfo.skillSlots[i].SetActive(false);
		}

		for (var slotIndex = 0; slotIndex < 3; slotIndex++)
		{
			if (guiInfo.skills[slotIndex].go == null || string.IsNullOrEmpty(guiInfo.skills[slotIndex].iconName))
			{
				continue;
			}

			guiInfo.skills[slotIndex].go.SetSprite("Icon", guiInfo.skills[slotIndex].iconName);
			guiInfo.skills[slotIndex].go.SetActive(true);
		}
	}

	// Methods ---------------------------------------------

	private static Info		playerInfo;
	private static Info		enemyInfo;
	/// <summary>
	/// The larger maximum of the two sides, so both gauges are drawn on one scale.
	/// </summary>
	private static int hpGaugeMax;
	/// <summary>
	/// Each updater is null while its gauge is idle and clears itself when its animation ends.
	/// </summary>
	private static Action	playerUpdater;
	private static Action	enemyUpdater;
	private static GaugeValue playerValue	= new GaugeValue();
	private static GaugeValue enemyValue	= new GaugeValue();
	/// <summary>
	/// Seconds gathered since the last tick; it is also the time step the updaters use.
	/// </summary>
	private static float timer;
	/// <summary>
	/// Reused Rect; only x is changed, to slide the gauge texture.
	/// </summary>
	private static Rect uv_ = new Rect( 0, 0, 1, 1);

	/// <summary>
	/// Integer math, clamped to 38..208. Example with hpGaugeMax 1000: 500 gives 104, and 100 gives
	/// 20, which is clamped up to 38.
	/// </summary>
	static int CalcGaugeWidth(int maxValue)
	{
		return Mathf.Clamp(maxValue * gaugeMaxSize / hpGaugeMax, gaugeMinSize, gaugeMaxSize);
	}

	//Frameはゲームプレイ状態でのゲージの最大サイズ対比でサイズ可変。ゲージが最大HPの場合最大サイズ、
	//最大HPがゲージより小さい場合はベースの見えてる部分のサイズ分小さくする
	static int CalcGaugeFrameWidth(int partsWidth, int hpWidth)
	{
		// Removes the unused part of the gauge from the parts width: hpWidth 104 gives a frame of
		// 335-208+104 = 231 and a base of 126.
		return partsWidth - gaugeMaxSize + hpWidth;
	}

	static void InitHpGauge(int playerMaxValue, int enemyMaxValue)
	{
		// player gauge
		playerValue.hpWidth = CalcGaugeWidth(playerMaxValue);
		var wFrame = playerInfo.gaugeFrame;
		var width = CalcGaugeFrameWidth(gaugeFrameMaxSize, playerValue.hpWidth);
		playerInfo.gaugeRedEffect.width = width;
		wFrame.width = width;
		playerInfo.gaugeBase.width = CalcGaugeFrameWidth(gaugeBaseMaxSize, playerValue.hpWidth);
		UpdateHpExGauge(playerInfo, playerMaxValue, playerMaxValue, playerMaxValue, playerValue.hpWidth);

		// enemy gauge
		enemyValue.hpWidth = CalcGaugeWidth(enemyMaxValue);
		var wFrame2 = enemyInfo.gaugeFrame;
		var width2 = CalcGaugeFrameWidth(gaugeFrameMaxSize, enemyValue.hpWidth);
		enemyInfo.gaugeRedEffect.width = width2;
		wFrame2.width = width2;
		enemyInfo.gaugeBase.width = CalcGaugeFrameWidth(gaugeBaseMaxSize, enemyValue.hpWidth);
		UpdateHpExGauge(enemyInfo, enemyMaxValue, enemyMaxValue, enemyMaxValue, enemyValue.hpWidth);
	}

	/// <summary>
	/// Splits current HP between the main gauge and the extra gauge: maxHp 100 with current 130
	/// gives hp 100 and ex 30; ex is capped at maxHp.
	/// </summary>
	private static void SetGaugeFillAmount(Info guiInfo, GaugeValue value)
	{
		int hp, ex;
		if (value.current > value.maxHp)
		{
			ex = Mathf.Clamp(value.current - value.maxHp, 0, value.maxHp);
			hp = value.maxHp;
		}
		else
		{
			ex = 0;
			hp = value.current;
		}
		UpdateHpExGauge(guiInfo, hp, ex, value.maxHp, value.hpWidth);
	}

	private static void SetGaugeTextureUV(UITexture texGauge, float ratio)
	{
		// Ratio 1 gives x = 0 (full); ratio 0 gives x ≈ 0.897, the emptiest allowed position.
		var uvRatio = gaugeUvMin + gaugeUvRange * ratio;
		uv_.x = 1f - Mathf.Clamp(uvRatio, gaugeUvMin, 1f);
		texGauge.uvRect = uv_;
	}

	private static void UpdateHpExGauge(Info guiInfo, int hp, int ex, int maxHp, int hpWidth)
	{
		// Scales the ratio by the gauge's share of full width: hpWidth 104 gives 0.5, so full HP
		// fills half the texture range.
		var baseRate = (float)hpWidth / (float)gaugeMaxSize;
		SetGaugeTextureUV(guiInfo.hpGauge, hp * baseRate / maxHp);
		SetGaugeTextureUV(guiInfo.exGauge, ex * baseRate / maxHp);
	}

	/// <summary>
	/// Moves timer forward by the shared tick and interpolates from start to target. It returns
	/// false on the tick that reaches the duration, after snapping to target, and at once if
	/// duration is 0.
	/// </summary>
	private static bool UpdateGaugeByLinear(GaugeValue value)
	{
		if ( value.timer < value.duration )
		{
			value.timer += timer;
			if (value.timer >= value.duration)
			{
				value.current = value.target;
				value.timer = value.duration;
			}
			else
			{
				value.current = Mathf.RoundToInt(Mathf.Lerp(value.start, value.target, Mathf.Min(value.timer / value.duration, 1f)));
				return true;
			}
		}
		return false;
	}

	private static void PlayerGaugeByLinear()
	{
		if (!UpdateGaugeByLinear(playerValue))
		{
			playerUpdater = null;
		}
		SetGaugeFillAmount(playerInfo, playerValue);
	}

	private static void EnemyGaugeByLinear()
	{
		if (!UpdateGaugeByLinear(enemyValue))
		{
			enemyUpdater = null;
		}
		SetGaugeFillAmount(enemyInfo, enemyValue);
	}

	/// <summary>
	/// Halves the remaining gap on each tick: 100 toward 40 goes 70, 55, 48, 44, 42, 41, then snaps
	/// to 40 and returns false.
	/// </summary>
	private static bool UpdateDamage(GaugeValue value)
	{
		if (Mathf.Abs(value.current - value.target) <= 1)
		{
			value.current = value.target;
		}
		else
		{
			value.current -= (value.current - value.target) / 2;
			return true;
		}
		return false;
	}

	private static void PlayerDamage()
	{
		if (!UpdateDamage(playerValue))
		{
			playerUpdater = null;
		}
		SetGaugeFillAmount(playerInfo, playerValue);
	}
	
	private static void EnemyDamage()
	{
		if (!UpdateDamage(enemyValue))
		{
			enemyUpdater = null;
		}
		SetGaugeFillAmount(enemyInfo, enemyValue);
	}

	/// <summary>
	/// The step is half the gap times the time gathered since the target was set, with at least 1
	/// per tick. Once current reaches or passes target, the next call snaps it to target and resets
	/// the timer.
	/// </summary>
	private static bool UpdateRecovery(GaugeValue value)
	{
		if (value.current >= value.target)
		{
			value.current = value.target;
			value.timer = 0;
		}
		else
		{
			value.timer += timer;
			value.current += Mathf.Max(1, (int)((value.target - value.current) / 2 * value.timer));
			return true;
		}
		return false;
	}

	private static void PlayerRecovery()
	{
		if (!UpdateRecovery(playerValue))
		{
			playerUpdater = null;
		}
		SetGaugeFillAmount(playerInfo, playerValue);
	}

	private static void EnemyRecovery()
	{
		if (!UpdateRecovery(enemyValue))
		{
			enemyUpdater = null;
		}
		SetGaugeFillAmount(enemyInfo, enemyValue);
	}

	void Awake()
	{
		// Panels are looked up by their global names and must exist when this component wakes.
		var panelPlayer = GameObject.Find("InfoPlayer");
		var panelEnemy	= GameObject.Find("InfoEnemy");

		playerInfo.Setup(panelPlayer);
		enemyInfo.Setup(panelEnemy);
	}

	void OnEnable()
	{
		timer = 0f;

		playerInfo.name.text     = GameManager.playerVs.GetName();
		enemyInfo.name.text      = BattleVs.GetDispEnemyName();
		playerInfo.rankName.text = GameManager.playerVs.GetTitle();
		enemyInfo.rankName.text  = GameManager.enemyVs.GetTitle();

		playerInfo.hpValue.SetLabel("Value", GameManager.playerVs.HitPoint.ToString(), true, 6);
		playerInfo.hpValue.SetLabel("Max", GameManager.playerVs.MaxHitPoint.ToString(), true, 7);
		enemyInfo.hpValue.SetLabel("Value", GameManager.enemyVs.HitPoint.ToString(), true, 7);
		enemyInfo.hpValue.SetLabel("Max", GameManager.enemyVs.MaxHitPoint.ToString(), true, 6);

		// Order matters: the values must be set before hpGaugeMax is computed, and InitHpGauge
		// needs hpGaugeMax.
		playerValue.Init(GameManager.playerVs);
		enemyValue.Init(GameManager.enemyVs);
		hpGaugeMax = Mathf.Max(playerValue.maxHp, enemyValue.maxHp);

		InitHpGauge(playerValue.maxHp, enemyValue.maxHp);
		
		// HP without ExHitPoint becomes the starting gauge value and is applied at once through
		// SetGauge.
		var currentPlayerHp = GameManager.playerVs.HitPoint - GameManager.playerVs.ExHitPoint;
		var currentEnemyHp = GameManager.enemyVs.HitPoint - GameManager.enemyVs.ExHitPoint;

		SetGauge(currentPlayerHp, currentEnemyHp);

		// skills
		for (var i = 0; i < 3; i++)
		{
			playerInfo.skills[i].Init();
			enemyInfo.skills[i].Init();
		}
		UpdateSkills(GameManager.playerVs.avatar, playerInfo, false);
		UpdateSkills(GameManager.enemyVs.avatar, enemyInfo, true);

		// Puts the red overlay at its resting black colour straight away.
		TweenColor.Begin(playerInfo.hpGaugeRedEffect, 0f, Color.black);
		TweenColor.Begin(enemyInfo.hpGaugeRedEffect, 0f, Color.black);
	}

	void Update()
	{
		timer += Time.deltaTime;
		// Updaters run only once more than 1/30 s has gathered, so the gauges step at a steady
		// rate whatever the frame rate.
		if (timer > 1f / 30f)
		{
			if (playerUpdater != null)
			{
				playerUpdater.Invoke();
			}
			if (enemyUpdater != null)
			{
				enemyUpdater.Invoke();
			}
			timer = 0;
		}
	}
	
	/// <summary>
	/// A class, so the updaters change the shared instance rather than a copy.
	/// </summary>
	private class GaugeValue
	{
		public int start;
		public int current;
		public int target;
		public int max;
		public int maxHp;
		public int hpWidth;
		public float timer;
		public float duration;
		
		public void Init(PlayerVs playerVs)
		{
			Set(playerVs.HitPoint, playerVs.MaxHitPoint);
			hpWidth = 0;
			timer = 0f;
			duration = 0f;
		}
		
		public void ResetTimer()
		{
			timer = 0;
		}
		
		public void Set(int value, int maxHitPoint)
		{
			start = current = target = max = value;
			maxHp = maxHitPoint;
		}

		/// <summary>
		/// Example: while animating 100 toward 40 with current at 70, a new target of 20 first
		/// jumps current to 40, and the animation then runs 40 to 20.
		/// </summary>
		public void SetTarget(int val, float duration = 0)
		{
			Flush();	// アニメ中のターゲット変更は、今のアニメ分はなかったことにしてこのアニメ時間分でアニメさせる
			
			start = current;
			target = val;
			this.duration = duration;

			ResetTimer();
		}

		public void Flush()
		{
			current = target;
			// Setting timer to duration makes the linear updater treat the old animation as
			// finished.
			timer = duration;
		}

		public override string ToString()
		{
			return string.Format("GaugeValue: start:{0}, current:{1}, target:{2}, max:{3}, maxHp{4}",start,current,target,max,maxHp);
		}
	}	
}
