/*
 * Base class for characters that take part in shiritori battles. Status holds per-character values
 * built from a player's arguments or from an enemy table row. Level rows come from a level-up
 * resource that is loaded into a static table on the first Awake call and shared by all instances.
 * Every level and experience query, and Status.AddExp, reads that table, so it must already be
 * loaded. Words said during a battle build up in a list that the HaveYouSaid and last-word queries
 * read and that ResetBattle clears. Attack and the blend helpers work out damage and display
 * values from status.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public abstract class Human  {
	/// <summary>
	/// データベース（enemyテーブル、plyaarテーブル）から読み込む
	/// </summary>
	public class Status {
		/// <summary>
		/// ID
		/// </summary>
		public int id;
		/// <summary>
		/// 名前
		/// </summary>
		public string name;
		/// <summary>
		/// 読み
		/// </summary>
		public string yomi;
		/// <summary>
		/// ニックネーム
		/// </summary>
		public string nickname;
		/// <summary>
		/// バトルのスタート時のHP
		/// </summary>
		public int startHitPoint;
		/// <summary>
		/// 攻撃力
		/// </summary>
		public int strength;
		/// <summary>
		/// 防御力
		/// </summary>
		public int defense;
		/// <summary>
		/// バトルのシナリオID
		/// </summary>
		public int[] battleScenarios;
		/// <summary>
		/// 単語GPテーブルのインデックス
		/// </summary>
		public int[] wordGps;
		/// <summary>
		/// 実際にはずれる確率
		/// </summary>
		public float ratioN;
		/// <summary>
		///  レベルアップするのに必要な経験値
		/// </summary>
		public int exp;
		/// <summary>
		/// 使用アイテムのガチャGP
		/// </summary>
		public int itemGp;
		/// <summary>
		/// しりとりの手札
		/// </summary>
		public int lots;
		/// <summary>
		/// アセットのプレハブ名
		/// </summary>
		public string filename;
		/// <summary>
		/// GetAliveNum splits maximum HP evenly among this many copies.
		/// </summary>
		public int copies;
		/// <summary>
		/// For enemy rows, this holds the five values from columns 17 to 21.
		/// </summary>
		public int[] charas;

		/// <summary>
		/// HP
		/// </summary>
		public EncryptedInt hitPoint = new EncryptedInt(33492, 0);
		/// <summary>
		/// 最大HP
		/// </summary>
		public EncryptedInt maxHitPoint = new EncryptedInt(14142, 0);
		/// <summary>
		/// 最小HP(ペナルティによっても減らない体力)
		/// </summary>
		public EncryptedInt minHitPoint = new EncryptedInt(83017, 5000);
		/// <summary>
		/// 最小攻撃力(ペナルティによっても下がらない攻撃力)
		/// </summary>
		public EncryptedInt minStrength = new EncryptedInt(13981, 50);

		/// <summary>
		/// コイン
		/// </summary>
		public EncryptedInt coins = new EncryptedInt(22362, 0);
		/// <summary>
		/// ジェム
		/// </summary>
		public EncryptedInt gems = new EncryptedInt(17320, 0);

		/// <summary>
		/// Attack adds these to 1 to get multipliers. Both constructors reset them to 0.
		/// </summary>
		public float strengthRatio;
		public float defenseRatio;
		public Status() {}
		/// <summary>
		/// プレイヤー用コンストラクタ
		/// </summary>
		public Status(int id, string name, string yomi, string nickname, int hitPoint, int strength, int defense, int[] battleScenarios, int[] wordGps, float ratioN, int coins, int gems, int exp, int itemGp, string filename, int copies, int lots,
			int[] charas) {
			this.id = id;
			this.name = name;
			this.yomi = yomi;
			this.nickname = nickname;
			// Current and maximum HP both start at the given value.
			this.maxHitPoint.value = this.hitPoint.value = hitPoint;
			this.startHitPoint = 0;
			this.strength = strength;
			this.defense = defense;
			this.battleScenarios = battleScenarios;
			this.wordGps = wordGps;
			this.ratioN = ratioN;
			this.coins.value = coins;
			this.gems.value = gems;
			this.exp = exp;
			this.itemGp = itemGp;
			this.lots = lots;
			this.filename = filename;
			this.copies = copies;
			this.charas = charas;
			strengthRatio = defenseRatio = 0f;
		}

		/// <summary>
		/// enemyデータベース用コンストラクタ
		/// </summary>
		public Status(IList<string> cols) {
			// Column 1 is the nickname and column 2 the name. Column 9 is never read, and gems
			// always start at 0.
			this.id = int.Parse(cols[0]);
			this.name = cols[2];
			this.yomi = cols[3];
			this.nickname = cols[1];
			this.maxHitPoint.value = this.hitPoint.value = int.Parse(cols[4]);
			this.startHitPoint = 0;
			this.strength = int.Parse(cols[5]);
			this.defense = int.Parse(cols[6]);
			// Accepts spaces or commas as separators and drops empty pieces. For example, "101,
			// 102" gives {101, 102}.
			this.battleScenarios = cols[7].Split(new char[] { ' ', ',' }).Where((o) => o.Trim() != string.Empty).Select((s) => int.Parse(s)).ToArray();
			this.wordGps = cols[8].Split(new char[] { ' ', ',' }).Where((o) => o.Trim() != string.Empty).Select((s) => int.Parse(s)).ToArray();
			// Invariant culture makes "0.25" parse the same on any device locale.
			this.ratioN = float.Parse(cols[10], CultureInfo.InvariantCulture);
			this.coins.value = int.Parse(cols[11]);
			this.gems.value = 0;
			this.exp = int.Parse(cols[12]);
			this.itemGp = int.Parse(cols[13]);
			this.lots = int.Parse(cols[14]);
			this.filename = cols[15];
			this.copies = int.Parse(cols[16]);
			this.charas = new int[5] { int.Parse(cols[17]), int.Parse(cols[18]), int.Parse(cols[19]), int.Parse(cols[20]), int.Parse(cols[21]) };
			strengthRatio = defenseRatio = 0f;
		}


		/// <summary>
		/// ステータスを複製
		/// </summary>
		/// <remarks>
		/// バトル開始時の処理に使用
		/// </remarks>
		/// <returns>新しいステータスインスタンス</returns>
		public Status Clone() {
			// The copy gets maximum and current HP both equal to the source's current HP.
			// startHitPoint and both ratios are reset to 0, and the array fields refer to the same
			// arrays.
			return new Status(id, name, yomi, nickname, hitPoint, strength, defense, battleScenarios, wordGps, ratioN, coins, gems, exp, itemGp, filename, copies, lots, charas);
		}

		/// <summary>
		/// HPを回復する
		/// </summary>
		public int AddHitPoint(int hp) {
			// Caps the result at maximum HP; for example, 90 + 20 with a maximum of 100 gives 100.
			// A negative argument lowers HP with no lower bound.
			hitPoint.value = Mathf.Min(maxHitPoint, hitPoint + hp);
			return hitPoint;
		}

		/// <summary>
		/// 経験値を追加
		/// </summary>
		public int AddExp(int exp) {
			// Caps experience at the last level row's threshold. This reads the static levelTable,
			// so the table must already be loaded.
			this.exp = Mathf.Min(levelTable[levelTable.Length - 1].exp, this.exp + exp);
			return this.exp;
		}
	}

	/// <summary>
	/// ステータス
	/// </summary>
	public Human.Status status;
	/// <summary>
	/// レベルテーブルから読み込む
	/// </summary>
	public class Level {
		public int level;
		public int exp;
		public int stamina;
		public int hitPoint;
		public int item;
		public int wordSlotNum;

		/// <summary>
		/// Column order is level, experience threshold, stamina, HP, item and word slot count.
		/// </summary>
		public Level(IList<string> cols) {
			level = int.Parse(cols[0]);
			exp = int.Parse(cols[1]);
			stamina = int.Parse(cols[2]);
			hitPoint = int.Parse(cols[3]);
			item = int.Parse(cols[4]);
			wordSlotNum = int.Parse(cols[5]);
		}
	}


	/// <summary>
	/// Holds the words said this battle, in order. ResetBattle clears it.
	/// </summary>
	protected List<WordInfo> words;

	/// <summary>
	/// 表示用キャラクター
	/// </summary>
	public class Avatar {
		public bool IsPlayer;
		protected Human man;
		protected GameObject root;
		public readonly UnityEngine.Animator[] Animators = new UnityEngine.Animator[5];
		// バトル用
		internal readonly UnityEngine.GameObject[] EnemyGameObjects = new UnityEngine.GameObject[5];
		internal readonly InitCharacterCostume[] InitCharacterCostumeZako = new InitCharacterCostume[5];
		internal readonly InitCharacterCostume.CostumeParamSet[] CosParamsZako = new InitCharacterCostume.CostumeParamSet[5];

		/// <summary>
		/// IsPlayer decides which side GetFukidashiPos places balloons on.
		/// </summary>
		public Avatar(Human man, GameObject obj, bool isPlayer) {
			this.man = man;
			this.root = obj;
			this.IsPlayer = isPlayer;
		}

		/// <summary>
		/// 位置
		/// </summary>
		public Vector3 Position {
			get {
				return root.transform.localPosition;
			}
			set {
				root.transform.localPosition = value;
			}
		}

		/// <summary>
		/// スケール
		/// </summary>
		public Vector3 Scale {
			get {
				return root.transform.localScale;
			}
			set {
				root.transform.localScale = value;
			}
		}

		/// <summary>
		/// 位置を設定
		/// </summary>
		public void SetPosition(Vector3 pos) {
			root.transform.localPosition = pos;
		}

		/// <summary>
		/// スケールを設定
		/// </summary>
		public void SetScale(Vector3 scale) {
			root.transform.localScale = scale;
		}

		/// <summary>
		/// 移動開始
		/// </summary>
		public TweenPosition BeginTweenPosition(float duration, Vector3 pos) {
			return TweenPosition.Begin(root, duration, pos);
		}

		/// <summary>
		/// 過度な描画の最適化を行う
		/// </summary>
		public void SetupCharaModel() {
			SetupCharaModel(root);
		}

		/// <summary>
		/// 過度な描画の最適化を行う
		/// </summary>
		public static void SetupCharaModel(GameObject root) {
			// ビルボードなど
			Transform[] objs = root.transform.GetComponentsInChildren<Transform>();
			// Turns off shadows on every mesh and skinned mesh renderer found under root,
			// including root itself.
			foreach(Transform tran in objs) {
				MeshRenderer meshRenderer = tran.GetComponent<MeshRenderer>();
				if(meshRenderer != null) {
					meshRenderer.receiveShadows = false;
					meshRenderer.castShadows = false;
				}

				SkinnedMeshRenderer skinned = tran.GetComponent<SkinnedMeshRenderer>();
				if(skinned != null) {
					// Skinned meshes keep updating even when their bounds are off screen.
					skinned.updateWhenOffscreen = true;
					skinned.receiveShadows = false;
					// キャラのシェーダが間違っています 本番のキャラにシャドウ描画が組み込まれています
					skinned.castShadows = false;
				}
			}
		}

		/// <summary>
		/// 吹き出しの側に置く
		/// </summary>
		bool bFukidashiSide = false;
		/// <summary>
		/// 吹き出しを置く左右の位置を変えて返す
		/// </summary>
		public float GetFukidashiPos() {
			// Alternates between 188 and 130 on each call, starting at 188. The value is negated
			// for a non-player, so an enemy gets -188, then -130, and so on.
			int fPos = bFukidashiSide ? 130 : 188;
			bFukidashiSide = !bFukidashiSide;
			return IsPlayer ? fPos : -fPos;
		}
	}


	/// <summary>
	/// チェイン情報
	/// </summary>
	public struct ChainHistory {
		public string ruby;
		public string text;
		public ChainHistory(string ruby, string text) {
			this.ruby = ruby;
			this.text = text;
		}
	}

	/// <summary>
	/// しりとり履歴
	/// </summary>
	public List<ChainHistory> chainHistory;

	/// <summary>
	/// 表示用キャラクター
	/// </summary>
	public Human.Avatar avatar;

	/// <summary>
	/// 人物初期化
	/// </summary>
	protected Human() {
		// Both lists exist from construction, so queries work before any battle.
		chainHistory = new List<ChainHistory>();
		words = new List<WordInfo>();
	}

	/// <summary>
	/// キャラクターの事前処理
	/// </summary>
	public abstract void SetupAvatar();

	/// <summary>
	/// レベル管理リスト
	/// </summary>
	protected static Level[] levelTable = null;

	/// <summary>
	/// ジェム量を返す.
	/// </summary>
	/// <returns></returns>
	public int GetGems() {
		return (int)status.gems;
	}

	private void InitLevelTable() {
		List<Level> results = new List<Level>();

		// Each row the resource reader delivers becomes one Level, kept in file order.
		System.Action<IEnumerable<string>> readAction = (cols) => {
			results.Add( new Level(cols.ToArray()) );
		};

		GameManager.InitFromResources("レベルアップ", readAction, null);
		// Row index must equal level minus one for the lookups below.
		levelTable = results.ToArray();
	}

	private static int GetMaxLevel() {
		// The row count is treated as the highest level.
		return levelTable.Length;
	}

	/// <summary>
	/// レベルから最小経験値を求める
	/// </summary>
	public int GetMinimumExpForLevel(int level) {
		// Levels above the maximum return int.MaxValue. The level must be at least 1.
		return  (level > GetMaxLevel()) ? int.MaxValue : levelTable[level - 1].exp;
	}

	/// <summary>
	/// 経験値にレベルアップを反映させた現レベルを求める共通メソッド
	/// </summary>
	public int GetLevelCommon(int exp) {
		// Finds the first row whose threshold exceeds the given experience, and subtracts one from
		// its level. For example, with thresholds 0, 100 and 250, experience 120 gives level 2.
		// Experience 300 matches no row, so it returns the maximum level, 3.
		Level l = levelTable.FirstOrDefault(o => o.exp > exp);
		if(l == null)
			return GetMaxLevel();
		return l.level - 1;
	}
	/// <summary>
	/// 経験値からレベルを求める
	/// </summary>
	public int GetLevel() {
		return GetLevelCommon(status.exp);
	}

	/// <summary>
	/// 経験値を加えた場合のレベルを推測する
	/// </summary>
	public int GetEstimatedLevel(int exp) {
		return GetLevelCommon(status.exp + exp);
	}

	/// <summary>
	/// 現在の経験値をレベルから算出して設定する
	/// </summary>
	public void SetLevel(int level) {
		// The level is stored as its minimum experience.
		status.exp = GetMinimumExpForLevel(level);
	}

	/// <summary>
	/// 上がるレベルまで
	/// </summary>
	public int GetExpToNextLevel() {
		// Using the thresholds above, experience 120 at level 2 gives 250 - 120 = 130.
		int level = GetLevel();
		// Uses levelTable[level] as the next level's row, which relies on row index equaling level
		// minus one.
		return (level == GetMaxLevel()) ? 0 : levelTable[level].exp - status.exp;
	}

	/// <summary>
	/// ゴールまで
	/// </summary>
	public float GetExpPercentageToNextLevel() {
		int level = GetLevel();
		if(level == GetMaxLevel())
			return 1;
		// Returns progress through the current level. With the same thresholds, experience 120
		// gives (120 - 100) / (250 - 100) ≈ 0.13.
		int bottom = levelTable[level - 1].exp;
		return ((float)(status.exp - bottom)) / (float)(levelTable[level].exp - bottom);
	}

	public virtual void ResetBattle() {
		// Clears the said-word list, which the HaveYouSaid checks read.
		words.Clear();
	}

	public virtual bool HaveYouSaid(string yomi) {
		return words.Any((w) => w.yomi == yomi);
	}

	public virtual bool HaveYouSaid(uint id) {
		return words.Any(w => w.id == id);
	}

	public virtual bool HaveYouSaid(string yomi, int time) {
		// Matches only words with a time earlier than the given time.
		return words.Any((w) => w.time < time && w.yomi == yomi);
	}

	//言う単語を親クラスで決めやすくするためメソッドにしました
	public virtual string HowDoYouSay(uint id) {
		// A non-null result from Censor takes precedence. Convert is used only when Censor returns
		// null.
		return Dictionary.Censor(id, false) ?? Dictionary.Convert(id);
	}
	public virtual string HowDoYouSay(string yomi) {
		return Dictionary.Censor(yomi, false) ?? Dictionary.Convert(yomi);
	}
	
	//素の読みを返す
	public virtual string HowDoYouRead(uint id) {
		return HowDoYouRead(Dictionary.GetYomi(id));
	}
	
	public string HowDoYouRead(string yomi) {
		// Returns the censored reading if there is one, otherwise the reading unchanged.
		return Dictionary.Censor(yomi, false) ?? yomi;
	}

	public virtual bool DoYouKnow(string yomi) {
		return Dictionary.Contains(yomi);
	}

	public List<WordInfo> GetWordInfos() {
		return words;
	}

	public List<uint> GetWordIds() {
		return words.Select(w => w.id).ToList();
	}

	public WordInfo GetEffectiveLastWordInfo() {
		// Returns null when no word is valid.
		return words.LastOrDefault(w => w.IsValid());
	}

	public WordInfo[] GetEffectiveLast2WordInfo() {
		var ary = words.Where( w => w.IsValid() ).ToArray();
		// Always returns two elements, the second-to-last and the last valid word. Missing ones
		// are null; with a single valid word w, it returns {null, w}.
		return new WordInfo[]{ ary.Count() >= 2 ? ary[ary.Count() - 2] : null, ary.Any() ? ary.Last() : null }; 
	}

	/// <summary>
	/// 初期設定
	/// </summary>
	protected virtual void Awake() {
		// Only the first call loads the table. Later instances reuse it.
		if(levelTable == null) InitLevelTable();
	}

	/// <summary>
	/// 総合攻撃力
	/// </summary>
	public virtual float GetTotalStrengthRatio() {
		return status.strengthRatio;
	}
	/// <summary>
	/// 総合防御力
	/// </summary>
	public virtual float GetTotalDefenseRatio() {
		return status.defenseRatio;
	}

	/// <summary>
	/// HP(バトルオブジェクトの場合のみ)
	/// </summary>
	public virtual int GetHitPoint() {
		return (int)status.hitPoint;
	}

	/// <summary>
	/// 攻撃力
	/// </summary>
	/// <remarks>
	/// def-str
	/// アイテムの効果(乗数)などを掛ける
	/// </remarks>
	public virtual int GetStrength() {
		return status.strength;
	}

	/// <summary>
	/// 表示用攻撃力
	/// </summary>
	/// <remarks>
	/// GetStrengthと異なり、称号以外の効果を乗じない値を返す
	/// </remarks>
	public virtual int GetStrengthForScore() {
		return status.strength;
	}

	/// <summary>
	/// 攻撃力を計算する
	/// </summary>
	/// <param name="defender">攻撃される人</param>
	/// <returns>与えるダメージ</returns>
	public int Attack(Human defender, Score score) {
		// Example: base 100, strength ratio 0.2 and chain 30 give 120 + 30 = 150. A defender ratio
		// of 0.1 makes that 135, and defense 20 leaves 115. The result never goes below 0.
		int MoveDem = Mathf.FloorToInt(score.baseScore * (1.0f + GetTotalStrengthRatio())) + score.chainScore;
		int HPDem = Mathf.FloorToInt(MoveDem * (1.0f - defender.GetTotalDefenseRatio()));
		return Mathf.Max(HPDem - defender.status.defense, 0);
	}

	/// <summary>
	/// バトルの開始時の準備(敵はAwakeで初期化があるのでoverride)
	/// </summary>
	public void SetupBattle() {
		// Records HP at battle start for later comparison.
		status.startHitPoint = (int)status.hitPoint;
	}

	/// <summary>
	/// Nでバトルを終了してよいとき
	/// </summary>
	public virtual bool CanEndWithN() {
		return false;
	}
	public float GetDamageBlendValue(int damage) {
		float dmgRatio = 0f;
		if(damage > 0) {
			// Damage is scaled so that a third of maximum HP reaches 1. For example, 50 damage
			// against a maximum of 300 gives 0.5. Zero or negative damage gives 0.
			dmgRatio = Mathf.Min(1f, (float)damage / (int)status.maxHitPoint * 3f);
		}
		return dmgRatio;
	}
	public int GetAliveNum() {
		EncryptedInt hp = status.hitPoint;
		EncryptedInt max = status.maxHitPoint;
		int n = status.copies;
		// Works out to (hp - 1) / (max / n) + 1, clamped to between 1 and n. For example, with max
		// 300 and n 3: hp 150 gives 2, hp 300 gives 3, and hp 0 gives 1.
		return Mathf.Max(Mathf.Min((max - (max-hp) - 1) / (max / n) + 1, n), 1);
	}
	public virtual float GetDefaultBlendValue() {
		float val;
		float rt = (float)((int)status.hitPoint) / (float)(int)status.maxHitPoint;
		// Above half HP the value is 1, and below 10% it is 0. In between it rises linearly; for
		// example, 30% gives 0.5.
		if(rt > 0.5f) {
			val = 1f;
		} else if(rt < 0.1f) {
			val = 0f;
		} else {
			val = (rt - 0.1f) * 2.5f;
		}
		return val;
	}
}
