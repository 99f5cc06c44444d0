/*
 * Holds game-wide static state and services for the whole app: sound effects, syllable-by-syllable
 * voice reading, text-table loading, encoded player preferences, asset-bundle versioning and the
 * timing of battle word results. Awake creates a persistent object carrying a CoroutineRunner, and
 * every static coroutine runs on it through mb, so Awake must run before any of them start. Start
 * then calls InitSettings, restores the bundle version and creates the player and enemy objects.
 * Sound clips are renamed by gender, cached in an LRU dictionary and loaded with one shared
 * callback queue per file. ReadText only updates the shared Info; Update notices the new id and
 * restarts the Read coroutine.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
	public const string AppVersion = "2.4.0";

	private const string AssetBundleCommonUrl = "https://assets.example/CommonAsset/Android/";

	public string firstSceneName = "boot";

	/// <summary>
	/// Font support: FontSetups records behaviours already passed to SetFont, and ReplacedLabels
	/// records labels moved off "KswHiryu" so a later font change can reach them again.
	/// </summary>
	public static Font font;
	static readonly HashSet<MonoBehaviour> FontSetups = new HashSet<MonoBehaviour>();
	static readonly HashSet<UILabel> ReplacedLabels = new HashSet<UILabel>();

	/// <summary>
	/// Maps single kana to clip base names; small kana share the clip of their full-size form. Read
	/// tries WordVoiceTableLong first and falls back to this table.
	/// </summary>
	static readonly Dictionary<char, string> WordVoiceTable = new Dictionary<char, string>
	{
		{ 'あ', "voice_50on_ch01_a" },
		{ 'ぁ', "voice_50on_ch01_a" },
		{ 'ば', "voice_50on_ch01_ba" },
		{ 'べ', "voice_50on_ch01_be" },
		{ 'び', "voice_50on_ch01_bi" },
		{ 'ぼ', "voice_50on_ch01_bo" },
		{ 'ぶ', "voice_50on_ch01_bu" },
		{ 'だ', "voice_50on_ch01_da" },
		{ 'で', "voice_50on_ch01_de" },
		{ 'ぢ', "voice_50on_ch01_di" },
		{ 'ど', "voice_50on_ch01_do" },
		{ 'づ', "voice_50on_ch01_du" },
		{ 'え', "voice_50on_ch01_e" },
		{ 'ぇ', "voice_50on_ch01_e" },
		{ 'が', "voice_50on_ch01_ga" },
		{ 'げ', "voice_50on_ch01_ge" },
		{ 'ぎ', "voice_50on_ch01_gi" },
		{ 'ご', "voice_50on_ch01_go" },
		{ 'ぐ', "voice_50on_ch01_gu" },
		{ 'は', "voice_50on_ch01_ha" },
		{ 'へ', "voice_50on_ch01_he" },
		{ 'ひ', "voice_50on_ch01_hi" },
		{ 'ほ', "voice_50on_ch01_ho" },
		{ 'ふ', "voice_50on_ch01_hu" },
		{ 'い', "voice_50on_ch01_i" },
		{ 'ぃ', "voice_50on_ch01_i" },
		{ 'か', "voice_50on_ch01_ka" },
		{ 'け', "voice_50on_ch01_ke" },
		{ 'き', "voice_50on_ch01_ki" },
		{ 'こ', "voice_50on_ch01_ko" },
		{ 'く', "voice_50on_ch01_ku" },
		{ 'ま', "voice_50on_ch01_ma" },
		{ 'め', "voice_50on_ch01_me" },
		{ 'み', "voice_50on_ch01_mi" },
		{ 'も', "voice_50on_ch01_mo" },
		{ 'む', "voice_50on_ch01_mu" },
		{ 'ん', "voice_50on_ch01_n" },
		{ 'な', "voice_50on_ch01_na" },
		{ 'ね', "voice_50on_ch01_ne" },
		{ 'に', "voice_50on_ch01_ni" },
		{ 'の', "voice_50on_ch01_no" },
		{ 'ぬ', "voice_50on_ch01_nu" },
		{ 'お', "voice_50on_ch01_o" },
		{ 'ぉ', "voice_50on_ch01_o" },
		{ 'ぱ', "voice_50on_ch01_pa" },
		{ 'ぺ', "voice_50on_ch01_pe" },
		{ 'ぴ', "voice_50on_ch01_pi" },
		{ 'ぽ', "voice_50on_ch01_po" },
		{ 'ぷ', "voice_50on_ch01_pu" },
		{ 'ら', "voice_50on_ch01_ra" },
		{ 'れ', "voice_50on_ch01_re" },
		{ 'り', "voice_50on_ch01_ri" },
		{ 'ろ', "voice_50on_ch01_ro" },
		{ 'る', "voice_50on_ch01_ru" },
		{ 'さ', "voice_50on_ch01_sa" },
		{ 'せ', "voice_50on_ch01_se" },
		{ 'し', "voice_50on_ch01_si" },
		{ 'そ', "voice_50on_ch01_so" },
		{ 'す', "voice_50on_ch01_su" },
		{ 'た', "voice_50on_ch01_ta" },
		{ 'て', "voice_50on_ch01_te" },
		{ 'ち', "voice_50on_ch01_ti" },
		{ 'と', "voice_50on_ch01_to" },
		{ 'つ', "voice_50on_ch01_tu" },
		{ 'っ', "voice_50on_ch01_tu" },
		{ 'う', "voice_50on_ch01_u" },
		{ 'ぅ', "voice_50on_ch01_u" },
		{ 'わ', "voice_50on_ch01_wa" },
		{ 'を', "voice_50on_ch01_wo" },
		{ 'や', "voice_50on_ch01_ya" },
		{ 'ゃ', "voice_50on_ch01_ya" },
		{ 'よ', "voice_50on_ch01_yo" },
		{ 'ょ', "voice_50on_ch01_yo" },
		{ 'ゆ', "voice_50on_ch01_yu" },
		{ 'ゅ', "voice_50on_ch01_yu" },
		{ 'ざ', "voice_50on_ch01_za" },
		{ 'ぜ', "voice_50on_ch01_ze" },
		{ 'じ', "voice_50on_ch01_zi" },
		{ 'ぞ', "voice_50on_ch01_zo" },
		{ 'ず', "voice_50on_ch01_zu" },
	};
	static readonly string[] GameOverVoices =
	{
		"Kengo_042",
		"Kengo_043",
		"Kengo_044",
	};

	/// <summary>
	/// Four slots filled by InitSound from the children "Hit0" to "Hit3"; PlayHitSfx picks an index
	/// into this array.
	/// </summary>
	static GameObject[] HitSfxList = new GameObject[4];
	static GameObject CounterSfx;
	static GameObject ReadSfx;

	/// <summary>
	/// Holds at most 32 clips keyed by the gender-adjusted file name, not by the resource path.
	/// </summary>
	static readonly LruDictionary<string, AudioClip> SoundDic = new LruDictionary<string, AudioClip>(32);
	/// <summary>
	/// A key is present only while an async load of that file is in flight; its list collects every
	/// callback waiting for that one load.
	/// </summary>
	static Dictionary<string, List<Action<AudioClip>>> SoundLoadingQueue = new Dictionary<string, List<Action<AudioClip>>>();

	/// <summary>
	/// True selects the clip names as written; false makes GetClipname rewrite them. The player
	/// flag and the enemy flag are separate.
	/// </summary>
	static bool SfxSexPlayer = true;
	static bool SfxSexEnemy = true;

	/// <summary>
	/// Lets UnloadAudioClip find the bundle that a clip from GetAudioClipFromResource came from.
	/// </summary>
	static readonly Dictionary<AudioClip, AssetBundle> Assets = new Dictionary<AudioClip, AssetBundle>();

	/// <summary>
	/// ReadText does nothing while this is false. Info is shared with Update: each new text raises
	/// Info.id, and PrevInfoId is the last id Update acted on. ReadRoutine is kept so it can be
	/// stopped, and ReadSpan is the delay in seconds between syllables.
	/// </summary>
	public static bool IsReadVoiceEnable = false;
	static ReadInfo Info = new ReadInfo(0, string.Empty, true);
	static int PrevInfoId = 0;
	static IEnumerator ReadRoutine;
	static float ReadSpan = 0.1f;
	/// <summary>
	/// Two-kana combinations that have their own clip; Read checks these before single characters,
	/// so "きゃ" plays one clip rather than "き" followed by "ゃ".
	/// </summary>
	static readonly Dictionary<string, string> WordVoiceTableLong = new Dictionary<string, string>
	{
		{ "きゃ", "voice_50on_ch01_kya" },
		{ "きゅ", "voice_50on_ch01_kyu" },
		{ "きょ", "voice_50on_ch01_kyo" },
		{ "しゃ", "voice_50on_ch01_sha" },
		{ "しゅ", "voice_50on_ch01_shu" },
		{ "しょ", "voice_50on_ch01_sho" },
		{ "ちゃ", "voice_50on_ch01_cha" },
		{ "ちゅ", "voice_50on_ch01_chu" },
		{ "ちょ", "voice_50on_ch01_cho" },
		{ "にゃ", "voice_50on_ch01_nya" },
		{ "にゅ", "voice_50on_ch01_nyu" },
		{ "にょ", "voice_50on_ch01_nyo" },
		{ "ひゃ", "voice_50on_ch01_hya" },
		{ "ひゅ", "voice_50on_ch01_hyu" },
		{ "ひょ", "voice_50on_ch01_hyo" },
		{ "みゃ", "voice_50on_ch01_mya" },
		{ "みゅ", "voice_50on_ch01_myu" },
		{ "みょ", "voice_50on_ch01_myo" },
		{ "りゃ", "voice_50on_ch01_rya" },
		{ "りゅ", "voice_50on_ch01_ryu" },
		{ "りょ", "voice_50on_ch01_ryo" },
		{ "ぎゃ", "voice_50on_ch01_gya" },
		{ "ぎゅ", "voice_50on_ch01_gyu" },
		{ "ぎょ", "voice_50on_ch01_gyo" },
		{ "じゃ", "voice_50on_ch01_jya" },
		{ "じゅ", "voice_50on_ch01_jyu" },
		{ "じょ", "voice_50on_ch01_jyo" },
		{ "びゃ", "voice_50on_ch01_bya" },
		{ "びゅ", "voice_50on_ch01_byu" },
		{ "びょ", "voice_50on_ch01_byo" },
		{ "ぴゃ", "voice_50on_ch01_pya" },
		{ "ぴゅ", "voice_50on_ch01_pyu" },
		{ "ぴょ", "voice_50on_ch01_pyo" },
		{ "てぃ", "voice_50on_ch01_tea" },
		{ "とぅ", "voice_50on_ch01_too" },
		{ "でぃ", "voice_50on_ch01_dee" },
		{ "どぅ", "voice_50on_ch01_doo" },
		{ "ふぁ", "voice_50on_ch01_fa" },
		{ "ふぃ", "voice_50on_ch01_fi" },
		{ "ふゅ", "voice_50on_ch01_fu" },
		{ "ふぇ", "voice_50on_ch01_fe" },
		{ "ふょ", "voice_50on_ch01_fyo" },
		{ "ふぉ", "voice_50on_ch01_fo" },
		{ "いぇ", "voice_50on_ch01_ye" },
		{ "うぃ", "voice_50on_ch01_wii" },
		{ "うぇ", "voice_50on_ch01_wee" },
		{ "うぉ", "voice_50on_ch01_woo" },
		{ "きぇ", "voice_50on_ch01_kye" },
		{ "ぎぇ", "voice_50on_ch01_gye" },
		{ "しぇ", "voice_50on_ch01_cye" },
		{ "じぇ", "voice_50on_ch01_jye" },
		{ "すぃ", "voice_50on_ch01_cii" },
		{ "ずぃ", "voice_50on_ch01_zii" },
		{ "ちぇ", "voice_50on_ch01_che" },
		{ "つぁ", "voice_50on_ch01_tua" },
		{ "つぃ", "voice_50on_ch01_tui" },
		{ "つぇ", "voice_50on_ch01_tue" },
		{ "つぉ", "voice_50on_ch01_tuo" },
		{ "てゅ", "voice_50on_ch01_teyu" },
		{ "でゅ", "voice_50on_ch01_deyu" },
		{ "にぇ", "voice_50on_ch01_nie" },
		{ "ひぇ", "voice_50on_ch01_hie" },
		{ "びぇ", "voice_50on_ch01_bie" },
		{ "ぴぇ", "voice_50on_ch01_pie" },
		{ "みぇ", "voice_50on_ch01_mie" },
		{ "りぇ", "voice_50on_ch01_rie" },
		{ "ゔぁ", "voice_50on_ch01_va" },
		{ "ゔぃ", "voice_50on_ch01_vi" },
		{ "ゔぇ", "voice_50on_ch01_ve" },
		{ "ゔぉ", "voice_50on_ch01_vo" },
	};

	public static readonly int AssetVersion = 6;

	public static int dicVersion = 47;
	private static int assetBundleVersion_ = 0;
	/// <summary>
	/// The setter writes to prefs only when the value changes; Start fills the backing field
	/// directly, so loading the value does not write it back.
	/// </summary>
	public static int assetBundleVersion
	{
		get
		{
			return assetBundleVersion_;
		}
		set
		{
			if (assetBundleVersion_ != value) {
				assetBundleVersion_ = value;
				PrefsSet<int>("assetBundleVersion", value);
			}
		}
	}
	public static string dictionaryUrl = "http://assets.example/Dic/130CowKBV8/";
	/// <summary>
	/// Starts with the fixed seed 100 until one of the ResetRandom overloads replaces it.
	/// </summary>
	public static System.Random rnd = new System.Random(100);

	/// <summary>
	/// Whole seconds counted from DateTime's tick origin in UTC, since the tick count is divided by
	/// ticks per second.
	/// </summary>
	public static long GetTicks()
	{
		return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
	}

	/// <summary>
	/// Replaces the shared generator and returns the seed it used.
	/// </summary>
	public static int ResetRandom(int ticks)
	{
		rnd = new System.Random(ticks);
		return ticks;
	}

	public static int ResetRandom()
	{
		// Milliseconds taken modulo 10800, so the seed lies in 0..10799 and the cast to int cannot
		// overflow; for example, 25,000 ms gives 25000 % 10800 = 3400.
		var ticks = (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond % (3 * 60 * 60));
		ResetRandom(ticks);
		return ticks;
	}

	public static DateTime lastLoginAt;
	public static DateTime lastLoginBonusDateTime;
	public static string firstScene;
	public static Player player;
	public static Enemy enemy;

	public static PlayerVs playerVs; // プレイヤーが台詞の持ち主
	public static PlayerVs enemyVs; // 敵が台詞の持ち主

	public static string theme; // UI上部に表示するテーマ
	/// <summary>
	/// One word in a round's result: which side said it, a copy of its word info and the buttons
	/// pressed for it as a string.
	/// </summary>
	public class BattleResult
	{
		public bool bPlayer;
		public WordInfo wordInfo;
		public string buttons;

		public BattleResult()
		{
			this.wordInfo = null;
			this.buttons = string.Empty;
		}
		/// <summary>
		/// Builds a new WordInfo from the given one, so the time shifts made later by AdjustTime
		/// land on these objects and not on the instances passed in.
		/// </summary>
		public BattleResult(bool bPlayer, WordInfo wordInfo, List<char> buttons)
		{
			this.bPlayer = bPlayer;
			this.wordInfo = new WordInfo(wordInfo);
			if (buttons != null)
			{
				this.buttons = new string(buttons.ToArray());
			}
		}
		/// <summary>
		/// Gaps in milliseconds: 1200, 800 and 500.
		/// </summary>
		protected static readonly int LongSpan = (int)(new TimeSpan(0, 0, 0, 1, 200).Ticks / TimeSpan.TicksPerMillisecond);
		protected static readonly int MidSpan = (int)(new TimeSpan(0, 0, 0, 0, 800).Ticks / TimeSpan.TicksPerMillisecond);
		protected static readonly int ShortSpan = (int)(new TimeSpan(0, 0, 0, 0, 500).Ticks / TimeSpan.TicksPerMillisecond);

		/// <summary>
		/// Player words are kept only if IsValid holds and no earlier player result has the same
		/// yomi; enemy words are deduplicated only against enemy results, so one yomi can appear
		/// once for each side. playerButtonsList is indexed with the same i, so it must line up
		/// with playerWords. The returned OrderBy is lazy and sorts again on every enumeration.
		/// </summary>
		public static IEnumerable<BattleResult> Unite(List<WordInfo> playerWords, List<WordInfo> enemyWords, List<List<char>> playerButtonsList)
		{
			var results = new List<BattleResult>();
			for (var i = 0; i < playerWords.Count; i++)
			{
				var word = playerWords[i];
				if (word.IsValid() && !results.Any(r => r.bPlayer && r.wordInfo.yomi == word.yomi))
				{
					results.Add(new BattleResult(true, word, playerButtonsList == null ? null : playerButtonsList.ElementAt(i)));
				}
			}
			for (var i = 0; i < enemyWords.Count; i++)
			{
				if (!results.Any(r => !r.bPlayer && r.wordInfo.yomi == enemyWords[i].yomi))
				{
					results.Add(new BattleResult(false, enemyWords[i], null));
				}
			}
			return results.OrderBy(r => r.wordInfo.time);
		}


		/// <summary>
		/// Example: player 2000, player 2300, enemy 5000. The start is over 1200, so all shift by
		/// -800 to 1200, 1500, 4200. At i=1 the gap is 300 on the same side, below 500, so the rest
		/// get +200: 1700, 4400. At i=2 the gap is 2700, above 1200, so the rest get -1500. The
		/// result is 1200, 1700, 2900.
		/// </summary>
		public static void AdjustTime(ref IEnumerable<BattleResult> results)
		{
			// 一文の開始が遅い時は削る
			if (results.First().wordInfo.time > LongSpan)
			{
				var diffTime = results.First().wordInfo.time - LongSpan; // 削る時間
				foreach (var result in results)
				{
					result.wordInfo.time = result.wordInfo.time - diffTime;
				}
			}

			// 一文の速度を調整
			for (var i = 1; i < results.Count(); i++)
			{
				// ElementAt re-runs the sort each time, but each shift moves a whole suffix by one
				// amount and leaves a gap of at least 0, so positions stay stable. The gap is read
				// after the earlier shifts have been applied.
				var diffTime = results.ElementAt(i).wordInfo.time - results.ElementAt(i - 1).wordInfo.time;
				if (diffTime > LongSpan)
				{
					// 前の単語との幅が大きい場合は削る
					foreach (var result in results.Skip(i))
					{
						result.wordInfo.time = result.wordInfo.time - (diffTime - LongSpan);
					}
				}
				else
				{
					BattleResult prv = results.ElementAt(i - 1);
					BattleResult cur = results.ElementAt(i);
					if (prv.bPlayer == cur.bPlayer)
					{
						// プレイヤーの単語続きの場合
						if (diffTime < ShortSpan)
						{
							// 前の単語との幅が狭い時は拡げる
							foreach (var result in results.Skip(i))
							{
								result.wordInfo.time = result.wordInfo.time + (ShortSpan - diffTime);
							}
						}
					}
					else
					{
						// プレイヤー-ゆい-プレイヤーの場合
						if (diffTime < MidSpan)
						{
							// 前の単語との幅が狭い時は拡げる
							foreach (var result in results.Skip(i))
							{
								result.wordInfo.time = result.wordInfo.time + (MidSpan - diffTime);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds the kind of action the word counts as for the versus mode.
	/// </summary>
	public class BattleResultVs : BattleResult
	{
		public enum Action
		{
			Normal,      // 一般単語
			Companion,   // 相棒単語
			LongTime,    // 目が止まった
			Reset,       // リセット
			ChainBreak,  // つなげ損ね
			Reflection,  // 鏡越え
		}
		public Action action;

		public BattleResultVs(bool bPlayer, WordInfo wordInfo, Action action, List<char> buttons)
		{
			this.bPlayer = bPlayer;
			this.wordInfo = new WordInfo(wordInfo);
			this.action = action;
			if (buttons != null)
			{
				this.buttons = new string(buttons.ToArray());
			}
		}

		/// <summary>
		/// A player word is Companion when the word book of the player's Companion contains its
		/// yomi. An enemy word is Companion when the entry at the same index of GetKnownFWords is
		/// 2. That array must have at least as many entries as enemyWords, and the player buttons
		/// list must line up with playerWords.
		/// </summary>
		public static IEnumerable<BattleResultVs> Unite(PlayerVs player, PlayerVs enemy, List<List<char>> playerButtonsList)
		{
			var playerWords = player.GetWordInfos();
			var enemyWords = enemy.GetWordInfos();
			var enemyWType = enemy.GetKnownFWords().ToArray();
			var results = new List<BattleResultVs>();
			for (var i = 0; i < playerWords.Count; i++)
			{
				var word = playerWords[i];
				if (word.IsValid() && !results.Any(r => r.bPlayer && r.wordInfo.yomi == word.yomi))
				{
					var wordBook = player.Companion.GetWordBook();
					var action = (wordBook != null && wordBook.Contains(word.yomi) ? BattleResultVs.Action.Companion : BattleResultVs.Action.Normal);
					results.Add(new BattleResultVs(true, word, action, playerButtonsList == null ? null : playerButtonsList.ElementAt(i)));
				}
			}
			for (var i = 0; i < enemyWords.Count; i++)
			{
				if (!results.Any(r => !r.bPlayer && r.wordInfo.yomi == enemyWords[i].yomi))
				{
					results.Add(new BattleResultVs(false, enemyWords[i], (enemyWType[i] == 2 ? BattleResultVs.Action.Companion : BattleResultVs.Action.Normal), null));
				}
			}
			return results.OrderBy(r => r.wordInfo.time);
		}

		public static void AdjustTime(ref IEnumerable<BattleResultVs> results)
		{
			// Returns at once for an empty sequence before First is called; otherwise the steps
			// are the same as BattleResult.AdjustTime.
			if (results.Count() == 0) { return; }

			// 一文の開始が遅い時は削る
			if (results.First().wordInfo.time > LongSpan)
			{
				var diffTime = results.First().wordInfo.time - LongSpan; // 削る時間
				foreach (var result in results)
				{
					result.wordInfo.time = result.wordInfo.time - diffTime;
				}
			}

			// 一文の速度を調整
			for (var i = 1; i < results.Count(); i++)
			{
				var diffTime = results.ElementAt(i).wordInfo.time - results.ElementAt(i - 1).wordInfo.time;
				if (diffTime > LongSpan)
				{
					// 前の単語との幅が大きい場合は削る
					foreach (var result in results.Skip(i))
					{
						result.wordInfo.time = result.wordInfo.time - (diffTime - LongSpan);
					}
				}
				else
				{
					BattleResultVs prv = results.ElementAt(i - 1);
					BattleResultVs cur = results.ElementAt(i);
					if (prv.bPlayer == cur.bPlayer)
					{
						// プレイヤーの単語続きの場合
						if (diffTime < ShortSpan)
						{
							// 前の単語との幅が狭い時は拡げる
							foreach (var result in results.Skip(i))
							{
								result.wordInfo.time = result.wordInfo.time + (ShortSpan - diffTime);
							}
						}
					}
					else
					{
						// プレイヤー-ゆい-プレイヤーの場合
						if (diffTime < MidSpan)
						{
							// 前の単語との幅が狭い時は拡げる
							foreach (var result in results.Skip(i))
							{
								result.wordInfo.time = result.wordInfo.time + (MidSpan - diffTime);
							}
						}
					}
				}
			}
		}
	}

	public static System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

	public class WordHistory
	{
		public string yomi;
		static LinkedList<WordHistory> histories; // 履歴
		static List<WordHistory> favs; // お気に入り

		public WordHistory(string yomi)
		{
			this.yomi = yomi;
		}

		public WordHistory()
		{

		}

		/// <summary>
		/// ElementAtOrDefault returns null for an index outside the history, rather than throwing.
		/// </summary>
		public static WordHistory Get(int index)
		{
			return histories.ElementAtOrDefault(index);
		}

		public static List<WordHistory> GetFavs()
		{
			return favs;
		}

		/// <summary>
		/// Serializes this instance as JSON through NetworkManager.ToJson.
		/// </summary>
		public override string ToString()
		{
			return NetworkManager.ToJson(this);
		}
	}
	public class WordHistoryVs
	{
		static LinkedList<WordHistory> histories; // 履歴

		public WordHistoryVs()
		{
		}

		/// <summary>
		/// Replaces the shared history with a new linked list built from the given words, in the
		/// order given.
		/// </summary>
		public static void Init(IEnumerable<WordHistory> words)
		{
			histories = new LinkedList<WordHistory>(words);
		}

		public static LinkedList<WordHistory> GetHistories()
		{
			return histories;
		}

		public static WordHistory Get(int index)
		{
			return histories.ElementAtOrDefault(index);
		}

		public override string ToString()
		{
			return NetworkManager.ToJson(this);
		}
	}
	/// <summary>
	/// One request to read text aloud; Update compares id with PrevInfoId to notice a new request,
	/// and isPlayer selects which gender flag GetClipname uses.
	/// </summary>
	public class ReadInfo
	{
		public int id;
		public string text;
		public bool isPlayer;

		public ReadInfo(int _id, string _text, bool _isPlayer)
		{
			id = _id;
			text = _text;
			isPlayer = _isPlayer;
		}
	}

	public class Rank
	{
		public enum Type
		{
			DailySelf,
			DailyTop,
			WeeklySelf,
			WeeklyTop,
		}
		public int rank;
		public string name;
		public int level;
		public uint word;
		public int score;
		public int charId = 1;
		public string resultId;
	}

	static Human.Status[] statuses;

	/// <summary>
	/// The CoroutineRunner created in Awake on a DontDestroyOnLoad object, so coroutines started
	/// through the static StartCoroutine keep running across scene loads.
	/// </summary>
	static MonoBehaviour mb;

	/// <summary>
	/// Has no members; it is attached only so that mb has a MonoBehaviour able to run coroutines.
	/// </summary>
	private class CoroutineRunner : MonoBehaviour
	{
	}

	/// <summary>
	/// Runs the first time it sees a given behaviour, and on every call once any label has been
	/// replaced, so that labels switched earlier can follow a later font change. Only child labels
	/// that have a TrueType font are passed on.
	/// </summary>
	public static void SetFont(MonoBehaviour mono)
	{
		if (ReplacedLabels.Any() || !FontSetups.Contains(mono))
		{
			FontSetups.Add(mono);
			ChangeFont(mono.gameObject.GetComponentsInChildren(typeof(UILabel)).Cast<UILabel>().Where(label => label.trueTypeFont != null));
		}
	}

	/// <summary>
	/// Affects labels still on "KswHiryu" or listed as replaced. With a different font the label is
	/// recorded; when the font is "KswHiryu" again it is dropped from the set, since it is back on
	/// that font.
	/// </summary>
	private static void ChangeFont(IEnumerable<UILabel> labels)
	{
		foreach (var label in labels.Where(label => ReplacedLabels.Contains(label) || label.trueTypeFont.name == "KswHiryu"))
		{
			if (font.name != "KswHiryu") { ReplacedLabels.Add(label); }
			else { ReplacedLabels.Remove(label); }
			label.trueTypeFont = font;
		}
	}

	/// <summary>
	/// Only the first name is used as the font bundle in InitAssetBundle; the full list is also
	/// added to the bundle preload list.
	/// </summary>
	private static IEnumerable<string> GetFontNames()
	{
		return new[] {
			"hiryu",
		};
	}

	private static void AddToSoundDic(string name, AudioClip audio)
	{
		SoundDic.Add(name, audio, ResourceManager.UnloadResourceByObject);
	}

	/// <summary>
	/// The name is first adjusted with the player's gender flag. A cached clip calls onFinish at
	/// once. A name known to ResourceManager loads asynchronously, keyed by the bare file name. Any
	/// other name loads synchronously from "Sounds/SFX/" and is cached. In every case onFinish may
	/// run before or after this method returns.
	/// </summary>
	private static void LoadAsyncSFX(string clipname, Action<AudioClip> onFinish)
	{
		var fileName = GetClipname(clipname);
		var path = "Sounds/SFX/" + fileName;
		if (SoundDic.ContainsKey(fileName))
		{
			onFinish(SoundDic[fileName]);
		}
		else if (ResourceManager.Exists(fileName))
		{
			StartCoroutine(DoLoadAsyncSFX(fileName, onFinish));
		}
		else
		{
			var audio = ResourceManager.LoadResource(path).obj as AudioClip;
			AddToSoundDic(fileName, audio);
			onFinish(audio);
		}
	}

	/// <summary>
	/// The first request for a file creates its queue and starts the load; later requests only add
	/// their callback and stop. When the load ends, every queued callback gets the clip and the key
	/// is removed. If no clip comes back, the callbacks are dropped without being called, and the
	/// next request tries again.
	/// </summary>
	private static IEnumerator DoLoadAsyncSFX(string filename, Action<AudioClip> onFinish)
	{
		if (SoundLoadingQueue.ContainsKey(filename))
		{
			SoundLoadingQueue[filename].Add(onFinish);
			yield break;
		}
		var queue = new List<Action<AudioClip>>();
		queue.Add(onFinish);
		SoundLoadingQueue[filename] = queue;
		Action<ReffedObject> continuation = (ro) =>
		{
			var audio = ro.obj as AudioClip;
			if (audio != null)
			{
				AddToSoundDic(filename, audio);
				foreach (var callback in SoundLoadingQueue[filename])
				{
					callback(audio);
				}
			}
			SoundLoadingQueue.Remove(filename);
		};
		ResourceManager.LoadResourceAsync(filename, null, continuation);
	}

	public static void PlaySFX(string clipname)
	{
		LoadAsyncSFX(clipname, audio =>
		{
			SoundManager.PlaySFX(audio);
		});
	}

	/// <summary>
	/// Same as the single-argument overload, passing the volume to SoundManager together with false
	/// and 0.
	/// </summary>
	public static void PlaySFX(string clipname, float volume)
	{
		LoadAsyncSFX(clipname, audio =>
		{
			SoundManager.PlaySFX(audio, false, 0, volume);
		});
	}

	public static void StopAllSFX()
	{
		SoundManager.StopSFX();
	}

	public static void SetSFXSexPlayer(bool isMale)
	{
		SfxSexPlayer = isMale;
	}

	public static void SetSFXSexEnemy(bool isMale)
	{
		SfxSexEnemy = isMale;
	}

	/// <summary>
	/// Returns the name unchanged when the chosen flag is true; otherwise it rewrites the voice
	/// prefixes, so "voice_50on_ch01_ka" becomes "voice_50on_ch03_ka".
	/// </summary>
	private static string GetClipname(string clipname, bool isPlayer = true)
	{
		bool isMale = (isPlayer ? SfxSexPlayer : SfxSexEnemy);
		if (isMale) return clipname;
		clipname = clipname.Replace("Kengo_", "Yui_");
		clipname = clipname.Replace("50on_ch01_", "50on_ch03_");
		return clipname;
	}

	/// <summary>
	/// Downloads or reads from cache the common bundle with this name at AssetVersion and returns
	/// its main asset as an AudioClip, recording the bundle in Assets.
	/// </summary>
	public static AudioClip GetAudioClipFromResource(string name)
	{
		using (var www = WWW.LoadFromCacheOrDownload(CreateAssetBundleCommonUrl(name), AssetVersion))
		{
			var ab = www.assetBundle;
			var ac = ab.mainAsset as AudioClip;
			Assets[ac] = ab;
			return ac;
		}
	}

	/// <summary>
	/// Unload(true) also destroys the clip loaded from the bundle. A clip that did not come from
	/// GetAudioClipFromResource is not in Assets, and the indexer throws KeyNotFoundException.
	/// </summary>
	public static void UnloadAudioClip(AudioClip ac)
	{
		var ab = Assets[ac];
		ab.Unload(true);
	}

	/// <summary>
	/// Throws KeyNotFoundException for a character not in the table; PlayVoice checks first.
	/// </summary>
	public static string GetVoiceSFX(char c)
	{
		return WordVoiceTable[c];
	}


	/// <summary>
	/// Goes through PlaySFX, so it uses the player's gender flag and the shared clip cache, unlike
	/// Play50Voice.
	/// </summary>
	public static void PlayVoice(char c)
	{
		if (WordVoiceTable.ContainsKey(c))
		{
			PlaySFX(WordVoiceTable[c]);
		}
	}

	public static void PlayGameOverVoice()
	{
		// Random.Range with int bounds excludes the maximum, so the index is 0, 1 or 2.
		PlaySFX(GameOverVoices[UnityEngine.Random.Range(0, GameOverVoices.Length)]);
	}

	public static void ClearAudioClips()
	{
		StartCoroutine(DoClearAudioClips());
	}

	/// <summary>
	/// Waits frame by frame until ResourceManager has no load in progress, then unloads each cached
	/// clip and empties the cache.
	/// </summary>
	private static IEnumerator DoClearAudioClips()
	{
		while (ResourceManager.IsLoading())
		{
			yield return null;
		}
		foreach (var entry in SoundDic)
		{
			ResourceManager.UnloadResourceByObject(entry.Value);
		}
		SoundDic.Clear();
	}

	/// <summary>
	/// Needs the scene object "common/SFX" with children "Counter", "Hit0" to "Hit3" and "Read";
	/// InitSettings calls it last, and the SFX methods below depend on it.
	/// </summary>
	private static void InitSound()
	{
		CounterSfx = GameObject.Find("common/SFX").FindChild("Counter");
		for (int i = 0; i < HitSfxList.Length; i++)
		{
			HitSfxList[i] = GameObject.Find("common/SFX").FindChild("Hit" + i);
		}
		ReadSfx = GameObject.Find("common/SFX").FindChild("Read");
	}

	//単語音用
	public static void SetSpecialSeVolue(float volume)
	{
		// Sets the volume on Counter and on every hit source; the Read source is not changed.
		CounterSfx.GetComponent<AudioSource>().volume = volume;
		foreach (GameObject hitSfx in HitSfxList)
		{
			hitSfx.GetComponent<AudioSource>().volume = volume;
		}
	}

	//レジ音用
	public static void PlayCounterSfx()
	{
		CounterSfx.SetActive(true);
	}

	public static void StopCounterSfx()
	{
		CounterSfx.SetActive(false);
	}

	/// <summary>
	/// An id of -1 picks a random slot from 0 to 3. An active slot is switched off first, so
	/// SetActive(true) always makes a fresh activation. Returns the slot used.
	/// </summary>
	public static int PlayHitSfx(int id = -1)
	{
		if (id == -1)
		{
			id = UnityEngine.Random.Range(0, HitSfxList.Length);
		}
		if (HitSfxList[id].activeSelf)
		{
			HitSfxList[id].SetActive(false);
		}
		HitSfxList[id].SetActive(true);
		return id;
	}

	public static void ExpandReadTime()
	{
		// Each call changes the syllable delay by 0.02 seconds, starting from 0.1.
		ReadSpan += 0.02f;
		Debug.Log("ReadTime:" + ReadSpan);
	}

	public static void ReduceReadTime()
	{
		ReadSpan -= 0.02f;
		Debug.Log("ReadTime:" + ReadSpan);
	}

	/// <summary>
	/// Only the last text set before the next Update is read, since Update compares ids once per
	/// frame. An id already raised makes Update stop the reading in progress.
	/// </summary>
	public static void ReadText(string text, bool isPlayer = true)
	{
		if (!IsReadVoiceEnable)
		{
			return;
		}
		Info.id += 1;
		Info.text = text;
		Info.isPlayer = isPlayer;
	}

	/// <summary>
	/// Reads greedily from the left: a matching two-kana pair takes two characters, anything else
	/// plays the first character and takes one. For "きゃく", "きゃ" plays the kya clip, then "く" plays
	/// alone, with a wait of ReadSpan plus the extra time after each step.
	/// </summary>
	private static IEnumerator Read(string text)
	{
		string twoChars = string.Empty;
		float additinalTime = 0;
		while (text.Length > 0)
		{
			if (text.Length > 1)
			{
				twoChars = text[0].ToString() + text[1].ToString();
				if (Play50Voice(twoChars) == false)
				{
					additinalTime = CalcAdditionalTime(text[0]);
					Play50Voice(text[0]);
					text = text.Remove(0, 1);
				}
				else
				{
					text = text.Remove(0, 2);
				}
			}
			else
			{
				additinalTime = CalcAdditionalTime(text[0]);
				Play50Voice(text[0]);
				text = text.Remove(0, 1);
			}
			yield return new WaitForSeconds(ReadSpan + additinalTime);
		}
	}

	/// <summary>
	/// With ReadSpan 0.1, "ー" makes the wait 0.15 seconds and "っ" makes it 0.05 seconds. "ー" has no
	/// clip, so it only adds the pause.
	/// </summary>
	private static float CalcAdditionalTime(char c)
	{
		if (c == 'ー')
		{
			return ReadSpan / 2;
		}
		if (c == 'っ')
		{
			return ReadSpan * -0.5f;
		}
		return 0;
	}

	/// <summary>
	/// Loads the clip synchronously on every call, bypassing SoundDic, picks the gender from
	/// Info.isPlayer, and plays it through the Read object. Returns false when the pair has no
	/// clip, and then nothing plays.
	/// </summary>
	public static bool Play50Voice(string s)
	{
		if (WordVoiceTableLong.ContainsKey(s))
		{
			string fileName = GetClipname(WordVoiceTableLong[s], Info.isPlayer);
			string path = "Sounds/SFX/" + fileName;
			var audio = ResourceManager.LoadResource(path).obj as AudioClip;
			SoundManager.PlaySFX(ReadSfx, audio);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A character with no entry plays nothing and adds no error.
	/// </summary>
	public static void Play50Voice(char c)
	{
		if (WordVoiceTable.ContainsKey(c))
		{
			string fileName = GetClipname(WordVoiceTable[c], Info.isPlayer);
			string path = "Sounds/SFX/" + fileName;
			var audio = (ResourceManager.LoadResource(path).obj as AudioClip);
			SoundManager.PlaySFX(ReadSfx, audio);
		}
	}

	private void Update()
	{
		// Stops the reading still playing and starts the new one; both run on mb through the
		// static StartCoroutine, so the kept enumerator finds it.
		if (Info.id != PrevInfoId)
		{
			PrevInfoId = Info.id;
			if (ReadRoutine != null)
			{
				mb.StopCoroutine(ReadRoutine);
			}
			ReadRoutine = Read(Info.text);
			StartCoroutine(ReadRoutine);
		}
	}

	/// <summary>
	/// Every static coroutine runs on mb, so this needs Awake to have run first.
	/// </summary>
	public static Coroutine StartCoroutine(IEnumerator routine)
	{
		return mb.StartCoroutine(routine);
	}

	/// <summary>
	/// Like assetBundleVersion, the setter persists only on change; InitSettings sets the field
	/// directly, with true as the default.
	/// </summary>
	static bool isColored = false;
	public static bool IsColored
	{
		get { return isColored; }
		set {
			if (value != isColored)
			{
				isColored = value;
				PrefsSet<bool>("isColored", isColored);
			}
		}
	}

	public static bool bFreeItem;

	/// <summary>
	/// A failed load is logged, yet the action is still called, with null. On success it gets an
	/// instantiated copy, which is destroyed afterwards, and the loaded resource is unloaded.
	/// </summary>
	public static void InitFromResourcesCommon(string name, Action<TextAsset> action)
	{
		var ro = ResourceManager.LoadResource(name);
		if (ro == null || ro.obj == null)
		{
			Debug.LogError("Resources Load: failed: " + name);
		}
		var textAsset = ro == null ? null : Instantiate(ro.obj) as TextAsset;
		action(textAsset);
		Destroy(textAsset);
		ResourceManager.UnloadResource(ro);
	}
	public static void InitFromResources(string name, Action<string> action)
	{
		InitFromResourcesCommon(name, ta => action(ta.text));
	}
	public static void InitFromResources(string name, Action<TextAsset> action)
	{
		InitFromResourcesCommon(name, action);
	}
	/// <summary>
	/// Runs the action on each row of the resource table (header skipped), then on the rows stored
	/// in prefs under the same name. Those rows have no header, and an empty stored string adds
	/// nothing.
	/// </summary>
	public static void InitFromResources(string name, Action<IEnumerable<string>> action, Func<string, IEnumerable<string>> splitter = null)
	{
		InitFromResourcesCommon(name, ta =>
		{
			InitFromText(ta.text, action, splitter);
		});
		UpdateFromText(PrefsGetString(name), action, splitter);
	}

	/// <summary>
	/// Passes assetBundle to ResourceManager.LoadResource with the name; when no text asset
	/// results, the action is skipped without a log.
	/// </summary>
	public static void InitFromAssetBundleOrResourcesCommon(AssetBundle assetBundle, string name, Action<TextAsset> action)
	{
		var ro = ResourceManager.LoadResource(name, assetBundle);
		var textAsset = ro == null || ro.obj == null ? null : Instantiate(ro.obj) as TextAsset;
		if (textAsset != null)
		{
			action(textAsset);
		}
		Destroy(textAsset);
		ResourceManager.UnloadResource(ro);
	}
	public static void InitFromAssetBundleOrResources(AssetBundle assetBundle, string name, Action<string> action)
	{
		InitFromAssetBundleOrResourcesCommon(assetBundle, name, ta => action(ta.text));
	}
	public static void InitFromAssetBundleOrResources(AssetBundle assetBundle, string name, Action<TextAsset> action)
	{
		InitFromAssetBundleOrResourcesCommon(assetBundle, name, action);
	}
	public static void InitFromAssetBundleOrResources(AssetBundle assetBundle, string name, Action<IEnumerable<string>> action, Func<string, IEnumerable<string>> splitter = null)
	{
		InitFromAssetBundleOrResourcesCommon(assetBundle, name, ta =>
		{
			InitFromText(ta.text, action, splitter);
		});
		UpdateFromText(PrefsGetString(name), action, splitter);
	}

	/// <summary>
	/// Rows come from SplitRow, which skips the first line; columns come from splitter, or from
	/// SplitCol when none is given.
	/// </summary>
	public static void InitFromText(string text, Action<IEnumerable<string>> action, Func<string, IEnumerable<string>> splitter = null)
	{
		foreach (var col in SplitRow(text).Select(row => (splitter ?? SplitCol).Invoke(row)))
		{
			action(col);
		}
	}

	/// <summary>
	/// Same as InitFromText but with skip 0, so the first line counts as data.
	/// </summary>
	public static void UpdateFromText(string text, Action<IEnumerable<string>> action, Func<string, IEnumerable<string>> splitter = null)
	{
		foreach (var col in SplitRow(text, 0).Select(row => (splitter ?? SplitCol).Invoke(row)))
		{
			action(col);
		}
	}


	public static IEnumerable<string> SplitRow(string text, int skip = 1)
	{
		// The first line is treated as a header by default; lines starting with "#" and blank
		// lines, a lone "\r" among them, are skipped. Other rows ending in "\r" still pass.
		return text.Split('\n').Skip(skip).Where(r => !r.StartsWith("#") && r.Trim() != "");
	}

	public static IEnumerable<string> SplitCol(string row)
	{
		// Trimming removes a trailing "\r". Empty columns are dropped, so "a\t\tb" gives ["a",
		// "b"] and later columns shift left.
		return row.Trim().Split(new[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
	}

	public static IEnumerable<string> SplitColByComma(string row)
	{
		// Keeps empty columns: "a,,b" gives ["a", "", "b"].
		return row.Trim().Split(new[] { ',' });
	}

	/// <summary>
	/// A day ends at 04:00. The boundary is 04:00 on t1's day when t1 is before 04:00, and
	/// otherwise 04:00 on t2's day. Example: t1 at 23:00, t2 at 05:00 the next day; the boundary is
	/// 04:00 on t2's day, it is crossed, so the result is true. t1 at 05:00 and t2 at 23:00 on the
	/// same day give false.
	/// </summary>
	private static bool HasDateChanged(DateTime t1, DateTime t2)
	{
		DateTime updateTime;
		if (t1.Hour < 4)
		{
			updateTime = new DateTime(t1.Year, t1.Month, t1.Day, 4, 0, 0);
		}
		else
		{
			updateTime = new DateTime(t2.Year, t2.Month, t2.Day, 4, 0, 0);
		}
		TimeSpan day = new TimeSpan(1, 0, 0, 0);
		return (t2 - t1 >= day || (t1 < updateTime && t2 >= updateTime));
	}

	/// <summary>
	/// Compares against local time from DateTime.Now.
	/// </summary>
	public static bool HasDateChanged(DateTime lastDateTime)
	{
		return HasDateChanged(lastDateTime, DateTime.Now);
	}

	public static bool NeedUpdateAssetBundle()
	{
		return assetBundleVersion != NetworkManager.NewAssetBundleVersion;
	}

	public static bool NeedClearAssetBundleCache()
	{
		// Also requires a change in the thousands part: 2005 to 2010 needs an update but no
		// clearing, while 2005 to 3000 needs both.
		return NeedUpdateAssetBundle() && (assetBundleVersion / 1000) != (NetworkManager.NewAssetBundleVersion / 1000);
	}

	public static void UpdateAssetBundleVersion()
	{
		assetBundleVersion = NetworkManager.NewAssetBundleVersion;
	}

	/// <summary>
	/// If the stored "ASSET_VER" differs or the font bundle is not cached, every BGM and font
	/// bundle is preloaded and the font loads afterwards, followed by storing the version;
	/// otherwise the font loads at once. In both paths the word book and history are set up after
	/// the font.
	/// </summary>
	public static void InitAssetBundle()
	{
		var fontUrl = CreateAssetBundleCommonUrl(GetFontNames().First());
		var fontVersion = AssetVersion;
		Action loadFont = () =>
		{
			// フォント
			using (var www = WWW.LoadFromCacheOrDownload(fontUrl, fontVersion))
			{
				var ab = www.assetBundle;
				font = ab.mainAsset as Font;
				// Unload(false) frees the bundle but keeps the Font that was taken from it.
				ab.Unload(false);
			}
			NetworkManager.SetupWordBook();
			NetworkManager.SetupHistory();
		};

		var ver = PrefsGetString("ASSET_VER");
		if (ver != AssetVersion.ToString() || !Caching.IsVersionCached(fontUrl, fontVersion))
		{
			var urls = MusicPlayer.GetBgmNames().Concat(GetFontNames()).Select(name => CreateAssetBundleCommonUrl(name)).ToArray();
			Action onAllLoaded = () =>
			{
				loadFont();
				PrefsSet("ASSET_VER", AssetVersion.ToString());
			};
			NetworkManager.PreLoadAsset(urls, Enumerable.Repeat(AssetVersion, urls.Count()), onAllLoaded);
		}
		else
		{
			loadFont();
		}
	}

	public static string CreateAssetBundleUrl(string name)
	{
		// Joins the dictionary URL, the name, dicVersion and the suffix, so name "x" gives the
		// dictionary URL followed by "x47a.unity3d".
		return string.Format("{0}{1}{2}{3}", dictionaryUrl, name, dicVersion, "a.unity3d");
	}

	public static string CreateAssetBundleCommonUrl(string name)
	{
		// For "hiryu" this gives the common URL followed by "hiryu_6a.unity3d".
		return string.Format("{0}{1}_{2}{3}", AssetBundleCommonUrl, name, AssetVersion, "a.unity3d");
	}

	public static Human.Status GetStatus(string name)
	{
		// Returns null unless exactly one status matches; otherwise it returns a clone, so callers
		// can change it without touching the shared table.
		var result = statuses.Where(s => s.name == name);
		if (result.Count() != 1)
		{
			Debug.Log(string.Format("GameManager::GetStatus() : {0} found {1} time(s).", name, result.Count()));
			return null;
		}
		return result.First().Clone();
	}

	public static Human.Status GetStatus(int id)
	{
		var result = statuses.Where(s => s.id == id);
		if (result.Count() != 1)
		{
			Debug.Log(string.Format("GameManager::GetStatus(int id) : {0} found {1} time(s).", id, result.Count()));
			return null;
		}
		return result.First().Clone();
	}

	private static void InitStatuses()
	{
		var results = new List<Human.Status>();
		// Each row's columns become one Status, and rows saved in prefs under the same name are
		// added after the resource rows.
		Action<IEnumerable<string>> f = (cols) =>
		{
			results.Add(new Human.Status(cols.ToArray()));
		};
		InitFromResources("キャラクター", f);
		statuses = results.ToArray();
	}

	private static Rank[] ranks;
	public static Rank[] GetRanking()
	{
		return ranks;
	}
	public static void SetRanking(Rank[] ranks)
	{
		GameManager.ranks = ranks;
	}

	public static void PrefsSet<T>(string key, T value)
	{
		// Every key and value passes through Codec, so stored entries can only be read back
		// through these helpers.
		PlayerPrefs.SetString(Codec.EncodeKey(key), Codec.EncodeValue<T>(value));
	}
	public static T PrefsGet<T>(string key)
	{
		return Codec.DecodeValue<T>(GetString(key));
	}
	private static string GetString(string key)
	{
		return PlayerPrefs.GetString(Codec.EncodeKey(key));
	}
	public static void PrefsDeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(Codec.EncodeKey(key));
	}
	public static void PrefsDeleteKey(params string[] keys)
	{
		foreach (var key in keys)
		{
			PlayerPrefs.DeleteKey(Codec.EncodeKey(key));
		}
	}
	public static bool PrefsHasKey(string key)
	{
		return PlayerPrefs.HasKey(Codec.EncodeKey(key));
	}

	public static T PrefsTryGet<T>(string key) where T : new()
	{
		// With no stored key, a type whose default is null gets a new instance, and a value type
		// gets its default.
		return PrefsHasKey(key) ? PrefsGet<T>(key) : default(T) == null ? new T() : default(T);
	}

	public static bool PrefsGetBool(string key, bool defaultValue = false)
	{
		return PrefsHasKey(key) ? PrefsGet<bool>(key) : defaultValue;
	}

	public static int PrefsGetInt(string key, int defaultValue = 0)
	{
		return PrefsHasKey(key) ? PrefsGet<int>(key) : defaultValue;
	}

	public static float PrefsGetFloat(string key, float defaultValue = 0)
	{
		return PrefsHasKey(key) ? PrefsGet<float>(key) : defaultValue;
	}

	public static string PrefsGetString(string key, string defaultValue = "")
	{
		return PrefsHasKey(key) ? PrefsGet<string>(key) : defaultValue;
	}

	/// <summary>
	/// InitSound runs last and needs the "common/SFX" scene objects to exist.
	/// </summary>
	public static void InitSettings()
	{
		EquipmentManager.Init();
		ModelManager.Init(false);

		ItemManager.Init();

		InitStatuses();

		isColored = PrefsGetBool("isColored", true);

		InitSound();
	}

	void Awake()
	{
		// A separate object kept across scene loads, so coroutines on it do not depend on this
		// component's own object.
		var go = new GameObject("_GameManager");
		DontDestroyOnLoad(go);
		mb = go.AddComponent<CoroutineRunner>();
	}

	void Start()
	{
		Debug.Log(DateTime.Now);
		firstScene = firstSceneName;

		print("INFO OS: " + SystemInfo.operatingSystem);
		print("INFO DEVICE: " + SystemInfo.deviceModel);

		InitSettings();

		// Sets the backing field directly, bypassing the setter so nothing is written back to
		// prefs.
		assetBundleVersion_ = PrefsGetInt("assetBundleVersion");
		player = new Player();
		enemy = new Enemy();
		playerVs = new PlayerVs(true);
		enemyVs = new PlayerVs(false);

		// The starting shared font is whatever TrueType font the "DialogTitle" label currently
		// has.
		font = DrawUtil.GetLabel("DialogTitle").trueTypeFont;
	}

	private void Save()
	{
	}

	void OnApplicationPause(bool isPause)
	{
		if (isPause)
		{
			print("pause");
			PlayerPrefs.Save();
		}
		else
		{
			print("resume");
			// ゲームログインボーナスの日付がまたいでたら一日戻す処理
			if (lastLoginBonusDateTime.Day > 1)
			{
				lastLoginBonusDateTime = lastLoginBonusDateTime.AddDays(-1);
			}
		}
	}

	void OnApplicationQuit()
	{
		PlayerPrefs.Save();
	}
}
