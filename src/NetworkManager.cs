/*
 * Runs every client–server exchange for the game as static members on one MonoBehaviour: JSON API
 * calls, asset bundle and dictionary downloads, cached texture downloads, and a Socket.IO duel
 * channel. An API call starts in a public wrapper. The wrapper builds a Protocol subclass and
 * passes it with its success callback to Kick. Kick starts the TimeOut coroutine, whose
 * GetTransaction call serializes and sends the protocol. TimeOut then polls the Transaction, runs
 * PostProcess to decode and apply the reply, and offers retry dialogs until the exchange ends. The
 * static flags isCommunicating, hasErrorOccurred and isCanceled and the shared headers table tie
 * these steps together. Awake must fill headers before any protocol is built, and a login reply
 * supplies the session key and the duel server URL that later calls rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;
using BestHTTP;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using LitJson;
public class NetworkManager : MonoBehaviour {
	/// <summary>
	/// Upper bound on the GameManager.GetTicks difference that Transaction.IsTimeout allows since
	/// the transaction's request or response was last assigned. Once exceeded, the request is
	/// aborted, both global flags are updated and the exchange counts as failed.
	/// </summary>
	public static int TIMEOUT = 12;
	/// <summary>
	/// Seconds, handed to BestHTTP's ConnectTimeout for every POST. When a request fails this way,
	/// TimeOut shows the plain retry dialog instead of the busy dialog.
	/// </summary>
	public static int CONNECTION_TIMEOUT = 8;
	/// <summary>
	/// Wait budget for one bundle download attempt in PreLoadCommon and LoadAssetBundle. Each
	/// failed attempt that the user retries adds downloadTimeoutExtend, so the first attempt gets
	/// 300, the second 420 and the third 540.
	/// </summary>
	public static int downloadTimeout = 300;
	public static int downloadTimeoutExtend = 120;
	/// <summary>
	/// Same growing budget for DownloadCommon, which retries by itself without a dialog: 30, then
	/// 40, then 50, and so on until a download succeeds.
	/// </summary>
	public static int textureDownloadTimeout = 30;
	public static int textureDownloadTimeoutExtend = 10;

	/// <summary>
	/// Seconds of delay that Post and PostByWWW copy into each protocol as milliseconds when the
	/// caller gives no explicit delay. For example, 2 becomes delay = 2000.
	/// </summary>
	public static int delayTime = 0;

	/// <summary>
	/// URL fragments whose replies are plain text rather than encoded JSON. GetUri for the gemInfo
	/// API yields ".../gemInfo?uuid=...", which contains "/gemInfo?". DecodeResponse therefore
	/// wraps that reply into a synthetic success object with a text field, and GemInfo reads that
	/// field.
	/// </summary>
	private static readonly string[] RawTextApIs = {
		"/gemInfo?",
	};

	/// <summary>
	/// Directory segment added to NewAssetBundleUrl to form AssetBundleFileUrlRoot, under which the
	/// file list and every bundle are fetched.
	/// </summary>
	private const string AssetBundleUrlCarrierDirectory = "a/";
	/// <summary>
	/// Stripped from names by AssetBundleInfo.SetName and appended again when its url is built, so
	/// list entries may carry it or not.
	/// </summary>
	private const string AssetBundleExtension = ".unity3d";

	// ---------------------------------------------------------------------------
	//  サーバが応答するエラーコード
	public const int ERROR_SESSION_KEY = 10003; // セッションキーエラー
	public const int ERROR_APP_VER = 10004;     // アプリバージョンが古い
	public const int ERROR_MAINTENANCE = 10005; // 現在メンテナンス中です。
	public const int ERROR_SERVER_BUSY = 10006; // 現在混み合っています。
	public const int ERROR_REVIEW_VER = 10007;  // レビュー提出が完了したバージョンです。
	public const int ERROR_DB_BUSY = 10008;     // サーバ側の一時エラー
	/// <summary>
	/// Returned when the server expects newer bundles. HandleResponseError then shows a dialog
	/// whose button exits the app.
	/// </summary>
	public const int ERROR_NEW_ASSET = 11001;
	public const int ERROR_NEW_DIC = 11002;
	/// <summary>
	/// Never sent by the server. PostProcess stores it in errorCode when a transaction ended by
	/// local timeout, so GetLastErrorCode can tell that case apart from server errors.
	/// </summary>
	public const int ERROR_TIMEOUT = 99999;

	/// <summary>
	/// Headers shared by every request. Awake fills them, and login and debug replies overwrite
	/// SESSION_KEY. Each new Protocol reads that key into its sid field through GetSessionKey, so
	/// the key must exist before any protocol is constructed.
	/// </summary>
	private static readonly Dictionary<string, string> headers = new Dictionary<string, string>();

	private const string HOST = "vs-sample-prod.example";

	/// <summary>
	/// Format template with the API name as {0} and a fresh Guid as {1}; "login" becomes
	/// ".../login?uuid=&lt;guid&gt;". It is not readonly because the ERROR_REVIEW_VER branch of
	/// HandleResponseError rebuilds it from a server-sent base. Every later GenerateUuid and
	/// GetConnectingHost then uses the new base.
	/// </summary>
	private static string URI = "https://" + HOST + "/{0}?uuid={1}";

	/// <summary>
	/// Maps a texture URL to the downloaded texture and the GetTicks value at which it was stored.
	/// SetTexture reuses an entry younger than 3600 ticks. Because Add is skipped when the URL is
	/// already present, the stored time stays that of the first download.
	/// </summary>
	private static readonly Dictionary<string, KeyValuePair<Texture2D, long>> TextureCache = new Dictionary<string, KeyValuePair<Texture2D, long>>();
	/// <summary>
	/// Checked by HandleResponseError before its built-in switch, so a code registered here
	/// replaces the built-in dialog for that code.
	/// </summary>
	private static readonly Dictionary<int, Action> ErrorHandlers = new Dictionary<int, Action>();
	/// <summary>
	/// Used only by InitParty, to hash the player uid into the socket identity.
	/// </summary>
	private static readonly MD5 Md5 = MD5.Create();
	private const bool bEncode = true;

	// =========================================================================
	//  profile
	// ---------------------------------------------------------------------------
	private static bool isCommunicating;
	/// <summary>
	/// Raised by any failure and cleared by ResetError, usually from a dialog button or a new send.
	/// Download coroutines, TimeOut and onFinish dispatch all spin while it is true.
	/// </summary>
	private static bool hasErrorOccurred;
	/// <summary>
	/// Set only by commonCancelHandler and cleared by each new send. While it is true, TimeOut
	/// skips onFinish.
	/// </summary>
	private static bool isCanceled;
	/// <summary>
	/// Debug snapshots: the API name last passed to Post, the JSON body last sent as a POST, and
	/// the decoded text last received.
	/// </summary>
	private static string lastAPI;
	private static string lastSent;
	private static string lastReceived;

	public static string GetLastAPI ()
	{
		return lastAPI;
	}

	public static string GetLastSent ()
	{
		return lastSent;
	}

	public static string GetLastReceived ()
	{
		return lastReceived;
	}

	/// Is communicating.
	public static bool IsCommunicating (bool isTransitting = false)
	{
		NetworkManager.isTransitting = isTransitting;
		return isCommunicating;
	}

	/// Has the error occurred.
	public static bool HasErrorOccurred ()
	{
		return hasErrorOccurred;
	}

	/// Is canceled.
	public static bool IsCanceled ()
	{
		return isCanceled;
	}

	/// Resets the error.
	public static void ResetError ()
	{
		hasErrorOccurred = false;
	}

	/// <summary>
	/// When true, IsExecuting drives the loading icon even if the caller passed bIcon false.
	/// TimeOut resets it at the start of each call.
	/// </summary>
	private static bool isTransitting;


	// =========================================================================
	//  通信API
	// ---------------------------------------------------------------------------

	private static readonly List<KeyValuePair<WordInfo, Action>> MyWords = new List<KeyValuePair<WordInfo, Action>>();

	public static void SetDelayTime(int sec) {
		delayTime = sec;
	}

	/// <summary>
	/// Item id to gained count, rebuilt by Items.DifferentialSync on every response that calls it,
	/// so it reflects the last such response.
	/// </summary>
	private static Dictionary<int, int> diffItems;
	/// <summary>
	/// Equip ids that the last StatusVs.Sync saw for the first time.
	/// </summary>
	private static List<int> diffEquips;

	/// <summary>
	/// GetGachaItems and GetRewardItems return the same dictionary. Whichever request last ran
	/// DifferentialSync decides the content.
	/// </summary>
	public static Dictionary<int, int> GetGachaItems ()
	{
		return diffItems;
	}

	public static Dictionary<int, int> GetRewardItems ()
	{
		return diffItems;
	}

	/// <summary>
	/// Resolves the new equip ids against the local player's equips. It is only meaningful after a
	/// StatusVs.Sync has assigned diffEquips, and GetRewardEquips returns the same list.
	/// </summary>
	public static List<PlayerVs.Equip> GetGachaEquips ()
	{
		return diffEquips.Select(id => GameManager.playerVs.GetEquip(id)).ToList();
	}

	public static List<PlayerVs.Equip> GetRewardEquips ()
	{
		return GetGachaEquips();
	}

	/// <summary>
	/// Eids the server marked as newly obtained, replaced by ResultVs and CGachaVs replies. Both
	/// use an empty list when the reply has no ids.
	/// </summary>
	private static List<int> newObtainedEids;

	public static bool IsNew (PlayerVs.Equip equip)
	{
		return newObtainedEids.Contains(equip.eid);
	}

	/// <summary>
	/// Rewards from the last vsResult or duelResult reply. Each entry's description already has its
	/// word list appended by SetWords.
	/// </summary>
	private static BattleReward[] battleRewards;

	public static BattleReward[] GetBattleRewards ()
	{
		return battleRewards;
	}

	/// <summary>
	/// Gem info text after URL-unescaping, set by GemInfo's success callback.
	/// </summary>
	private static string rawText;

	public static string GetRawText ()
	{
		return rawText;
	}

	/// <summary>
	/// Word book contents and titles, filled by the login reply, VsLoadWord or CWordHis. They are
	/// index-aligned: words3[i] is titled wbTitles[i].
	/// </summary>
	private static Dictionary<string, int>[] words3;
	private static string[] wbTitles;

	/// <summary>
	/// Builds one WordBook per words3 entry, titled from the same index of wbTitles, so wbTitles
	/// must be at least as long as words3. Before any word data has arrived, the player gets five
	/// empty books with empty titles instead.
	/// </summary>
	public static void SetupWordBook ()
	{
		GameManager.playerVs.SetWordBooks(words3 != null ?
			words3.Select((words, i) => new WordBook(words) { Title = wbTitles[i] }).ToArray() :
			new [] {
				new WordBook() { Title = string.Empty },
				new WordBook() { Title = string.Empty },
				new WordBook() { Title = string.Empty },
				new WordBook() { Title = string.Empty },
				new WordBook() { Title = string.Empty },
			});
	}

	/// <summary>
	/// Word ids from the login reply. SetupHistory does nothing until they arrive.
	/// </summary>
	private static uint[] histories;

	/// <summary>
	/// Turns each id into its reading through Dictionary.GetYomi and initializes the history from
	/// them. HistoryBook is then rebuilt from what WordHistoryVs reports back, not from the raw
	/// ids, so any reordering or filtering done by WordHistoryVs carries over.
	/// </summary>
	public static void SetupHistory ()
	{
		if (histories == null) {
			return;
		}
		GameManager.WordHistoryVs.Init(histories.Select(id => new GameManager.WordHistory(Dictionary.GetYomi(id))));
		GameManager.playerVs.HistoryBook = new WordBook(GameManager.WordHistoryVs.GetHistories().Select(his => his.yomi));
	}

	/// <summary>
	/// Both values are taken from the login reply's suspend pair. ResultVs success sets both to 0,
	/// and CAvatar success clears only the count.
	/// </summary>
	public static int SuspendedEventId { get; private set; }
	public static int SuspendedMatchingCnt { get; set; }
	private static bool bEven;
	/// <summary>
	/// Alternates on every call, starting from false. The first call returns TIMEOUT + 2, which is
	/// 14 with the default of 12, the second returns 0, and so on.
	/// </summary>
	private static int GetEvenTime() {
		bEven = !bEven;
		print(bEven);
		return bEven ? TIMEOUT + 2 : 0;
	}

	/// <summary>
	/// Id/text pairs built from the info reply's dictionary. Activities come the same way from
	/// privateInfo.
	/// </summary>
	private static Information[] informations;
	public static Information[] GetInformations ()
	{
		return informations;
	}
	
	private static Information[] activities;
	public static Information[] GetActivities ()
	{
		return activities;
	}
	
	private static Banner[] banners;
	public static Banner[] GetBanners ()
	{
		return banners;
	}
	
	/// <summary>
	/// Replaced by both the inbox and receive replies, so after receiving it holds what remains in
	/// the inbox.
	/// </summary>
	private static InboxInfo[] inboxInfos;
	public static InboxInfo[] GetInboxInformations ()
	{
		return inboxInfos;
	}
	
	private static Bonus loginBonus;
	public static Bonus GetLoginBonus ()
	{
		return loginBonus;
	}
	
	/// <summary>
	/// CRankingMatchInfo always overwrites these. ResultVs changes nextBp only when the reply's
	/// value is non-zero and nextBpReward only when a reward string is present.
	/// </summary>
	public static int nextBp;
	public static Reward nextBpReward;
	
	private static RecycleItem[] recycleItems;
	public static RecycleItem[] GetRecycleItems ()
	{
		return recycleItems;
	}
	
	private static bool isCampaigning;
	public static bool IsCampaigning ()
	{
		return isCampaigning;
	}

	/// <summary>
	/// Text from the last load reply. Code 4602 in HandleResponseError sets it to null and treats
	/// the call as handled.
	/// </summary>
	private static string value;

	public static string GetValue ()
	{
		return value;
	}

	private static string message;

	public static string GetMessage ()
	{
		return message;
	}
	
	/// <summary>
	/// Code string returned by invite or inviteFriend, read through GetCode.
	/// </summary>
	private static string encodedUid;
	
	public static string GetCode ()
	{
		return encodedUid;
	}
	/// <summary>
	/// 0 after a successful reply, the server's result code after a failed one, and ERROR_TIMEOUT
	/// after a local timeout. The socket error handler sets 6042 or 6043. OnSuccess reads it, so it
	/// always describes the most recent exchange.
	/// </summary>
	private static int errorCode;
	public static int GetLastErrorCode ()
	{
		return errorCode;
	}

	/// <summary>
	/// Set by the moveOut reply: the hand-over code and its expiry text.
	/// </summary>
	public static string Password { get; private set; }
	public static string Expires { get; private set; }
	/// <summary>
	/// Set by the asset section of the login reply, and the source of every bundle URL and list
	/// file name below.
	/// </summary>
	public static int NewAssetBundleVersion { get; private set; }
	public static string NewAssetBundleUrl { get; private set; }
	/// <summary>
	/// The version is padded to three digits, so version 7 gives "_asset_bundle_file_list_007.txt".
	/// Versions of 1000 or more keep all their digits.
	/// </summary>
	private static string NewAssetBundleListFileName { get { return "_asset_bundle_file_list_" + NewAssetBundleVersion.ToString("000") + ".txt"; } }
	private static string LastAssetBundleListFileName { get { return "_asset_bundle_file_list_" + GameManager.assetBundleVersion.ToString("000") + ".txt"; } }

	/// <summary>
	/// The list file is fetched from FileListUrl, which is NewAssetBundleUrl + "a/" + the list
	/// name. The local copies use the same name under persistentDataPath, so old and new lists can
	/// sit side by side.
	/// </summary>
	public static string AssetBundleFileUrlRoot { get { return NewAssetBundleUrl + AssetBundleUrlCarrierDirectory; } }
	public static string FileListUrl { get { return AssetBundleFileUrlRoot + NewAssetBundleListFileName; } }
	public static string NewLocalListFilePath { get { return Application.persistentDataPath + "/" + NewAssetBundleListFileName; } }
	public static string LastLocalListFilePath { get { return Application.persistentDataPath + "/" + LastAssetBundleListFileName; } }




	/// <summary>
	/// Parses the current URI template and returns its host. The placeholders sit in the path and
	/// query, so the host part is valid, and it reflects any switch made by HandleResponseError.
	/// </summary>
	public static string GetConnectingHost()
	{
		var uri = new System.Uri(URI);
		return uri.DnsSafeHost;
	}

	[System.Serializable]
	public class AssetBundleInfo {
		public string name;
		public int version;
		public AssetBundleInfo() {
			name = string.Empty;
			version = 0;
		}
		public AssetBundleInfo(string name, int ver) {
			version = ver;
			SetName(name);
		}
		public string url {
			get { return AssetBundleFileUrlRoot + name + (version == 0 ? string.Empty : "_r" + version.ToString("000")) + AssetBundleExtension; }
		}
		public bool IsCaching() {
			return Caching.IsVersionCached(url, version);
		}
		/// <summary>
		/// Strips the extension and any CR or LF, so a raw list line such as "ui.unity3d\r\n" is
		/// stored as "ui".
		/// </summary>
		private void SetName(string str) {
			str = str.Replace(AssetBundleExtension, string.Empty);
			str = chomp(str);
			name = str;
		}
		private string chomp(string str) {
			str = str.Replace("\r", string.Empty);
			str = str.Replace("\n", string.Empty);
			return str;
		}
	}

	public class Information {
		public string id;
		public string text;

		public Information(string id, string text) {
			this.id = id;
			this.text = text;
		}
	}

	public class Banner {
		public string pic;
		public string content;
	}

	/// <summary>
	/// Inbox entry whose items and equips map id strings to counts.
	/// </summary>
	public class InboxInfo {
		public string id;
		public Dictionary<string, int> items;
		public Dictionary<string, int> equips;
		public string description;
		public string expires;
	}

	public class Reward {
		/// <summary>
		/// Category name to id-to-value map, parsed from a reward JSON string such as
		/// {"items":{"5":2}}. Get returns null for an absent category.
		/// </summary>
		public Dictionary<string, Dictionary<string, int>> reward;

		private Dictionary<string, int> Get(string key) {
			return reward.ContainsKey(key) ? reward[key] : null;
		}

		public Dictionary<string, int> GetItems() {
			return Get("items");
		}

		/// <summary>
		/// Pairs each equips key with the exp entry under the same key, so every equips key must
		/// also appear in exp. For example, {"equips":{"12":1},"exp":{"12":340}} yields one Equip
		/// with eid 12 and exp 340. If either category is absent, the result is null.
		/// </summary>
		public List<PlayerVs.Equip> GetEquips() {
			Dictionary<string, int> equips = Get("equips");
			Dictionary<string, int> exps = Get("exp");
			if (equips == null || exps == null) {
				return null;
			}
			return equips.Keys.Select(id => new PlayerVs.Equip() { eid = int.Parse(id), exp = exps[id] }).ToList();
		}
	}

	public class RecycleItem {
		public int id;
		public Dictionary<string, int> items;
		public List<PlayerVs.Equip> equips;
		public string description;
		public int price;
		public int sort;

		public RecycleItem() {
		}

		/// <summary>
		/// Parses itemList, a JSON string inside the recycle entry, as a Reward and splits it into
		/// items and equips. The cost pts is stored as price.
		/// </summary>
		public RecycleItem(RecycleItemTmp tmp) {
			id = tmp.id;
			Reward reward = FromJson<Reward>(tmp.itemList);
			items = reward.GetItems();
			equips = reward.GetEquips();
			description = tmp.description;
			price = tmp.pts;
			sort = tmp.sort;
		}
	}

	/// <summary>
	/// urls, versions and the optional filenames are read by position in parallel, so they must
	/// have the same order and length.
	/// </summary>
	public static void PreLoadAsset(IEnumerable<string> urls, IEnumerable<int> versions, Action onLoad, IEnumerable<string> filenames = null) {
		GameManager.StartCoroutine(PreLoadAssetBundle(urls, versions, onLoad, filenames));
	}
	
	/// <summary>
	/// Only urls[0] is downloaded, and WriteDics expands it into per-file .bin files.
	/// </summary>
	public static void PreLoadDictionary(string[] urls, int version) {
		GameManager.StartCoroutine(PreLoadDics(urls, version));
	}
	static void WriteAllBytes(string filename, byte[] bytes) {
		File.WriteAllBytes(filename, bytes);
	}
	/// <summary>
	/// Writes the bundle's main asset, read as a TextAsset, to filename. It destroys the
	/// instantiated copy and unloads the bundle with false, which keeps any objects already loaded
	/// from it.
	/// </summary>
	static IEnumerator Write(WWW www, string filename) {
		AssetBundle bundle = www.assetBundle;
		TextAsset ta = Instantiate(bundle.mainAsset) as TextAsset;
		
		WriteAllBytes(filename, ta.bytes);
		Destroy(ta);
		bundle.Unload(false);
		yield return null;
	}
	/// <summary>
	/// Looks up an asset named filename and writes its bytes to
	/// "&lt;persistentDataPath&gt;/&lt;filename&gt;_&lt;dicVersion&gt;_.bin". Name "12" with
	/// dicVersion 5 gives "12_5_.bin", which WriteDics' "*_.bin" pattern later deletes. It returns
	/// false without writing when the bundle lacks that name.
	/// </summary>
	static bool WriteFile(AssetBundle bundle, string filename) {
		if (!bundle.Contains(filename)) {
			return false;
		}
		
		TextAsset ta = bundle.Load(filename) as TextAsset;
		string path = string.Format("{0}/{1}_{2}_.bin", Application.persistentDataPath, filename, GameManager.dicVersion);

		WriteAllBytes(path, ta.bytes);
		Destroy(ta);
		return true;
	}
	static IEnumerator DoNothing() { yield return null; }
	/// <summary>
	/// Replaces the dictionary files in three passes: delete every old .bin, write the numbered
	/// assets, then write the "i_j" assets. Each pass updates its own progress phase and yields so
	/// the bar can redraw.
	/// </summary>
	static IEnumerator WriteDics(WWW www) {
		AssetBundle bundle = www.assetBundle;
		
		// 昔のファイルを削除
		ProgressBar.SetDescription(ProgressBar.ProcessType.Expand, "ゲームデータ");
		List<string> oldFiles = Directory.GetFiles(UnityEngine.Application.persistentDataPath, "*_.bin").ToList();
		int total = oldFiles.Count;
		for (int i = 0; i < total; ++i) {
			File.Delete(oldFiles.ElementAt(i));
			
			// Yields every 32 deletions. With 100 old files, the bar shows 0, 0.32, 0.64 and 0.96
			// of the delete phase.
			if (i % 32 == 0) {
				ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DicDelete, (float)i / total);
				yield return null;
			}
		}
		
		// 辞書ファイルを保存
		total = 0;
		ProgressBar.SetDescription(ProgressBar.ProcessType.Expand, "ゲームデータ");
		// Probes names from 10000 down to 0. The first hit is the highest existing number and
		// becomes total, after which progress is (total - i) / total: with a highest asset of 640,
		// i = 320 reports 0.5. If no numbered asset above 0 exists, total stays 0 and this pass
		// neither reports nor yields.
		for (int i = 10000; i >= 0; i--) {
			
			bool result = WriteFile(bundle, i.ToString());
			if (total == 0 && result) {
				total = i;
			}

			if (total > 0 && i % 32 == 0) {
				ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DicWrite, (float)(total - i) / total);
				yield return null;
			}
		}
		
		ProgressBar.SetDescription(ProgressBar.ProcessType.Expand, "ゲームデータ");
		// Names "0_2" through "68_10" are tried, and absent ones are skipped by WriteFile. The
		// pass yields once per first index, so its progress moves in 69 steps.
		for (int i = 0; i < 69; i++) {
			for (int j = 2; j <= 10; j++) {
				WriteFile(bundle, string.Format("{0}_{1}", i, j));
			}
			ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DicWrite2, i / 69f);
			yield return null;
		}
		
		bundle.Unload(false);
	}
	/// <summary>
	/// Same descending scheme as WriteDics for assets "e2000" down to "e0", yielding every 16 and
	/// reporting on the generic bar. Old files are not deleted first here.
	/// </summary>
	static IEnumerator WriteEdics(WWW www) {
		AssetBundle bundle = www.assetBundle;
		
		// 辞書ファイルを保存
		int total = 0;
		ProgressBar.SetDescription(ProgressBar.ProcessType.Expand, "ゲームデータ");
		for (int i = 2000; i >= 0; i--) {
			
			bool result = WriteFile(bundle, string.Format("e{0}", i));
			if (total == 0 && result) {
				total = i;
			}

			if (total > 0 && i % 16 == 0) {
				ProgressBar.SetValue((float)(total - i) / total);
				yield return null;
			}
		}
		
		bundle.Unload(false);
	}

	static IEnumerator PreLoadCommon(string url, int version, Func<WWW, IEnumerator> onComplete, int n = 1, int total = 1, bool bSetProgressBar = true, ProgressBar.StartUpProcessType type = ProgressBar.StartUpProcessType.None) {
		// Retries one download until it succeeds. Each attempt loads from cache or network and
		// waits until it is done or the current budget runs out. On success the onComplete
		// coroutine runs to its end before the method returns. On failure, a retry dialog appears,
		// the method waits until its button clears hasErrorOccurred, and the budget grows by
		// downloadTimeoutExtend. There is no give-up path, and n and total only label the progress
		// bar.
		int timeout = downloadTimeout;

		while (true) {
			long startTime = GameManager.GetTicks();
			using (WWW www = WWW.LoadFromCacheOrDownload(url, version)) {
				// Elapsed time is measured from the start of this attempt, so each retry gets the
				// whole enlarged budget.
				while (!www.isDone && (GameManager.GetTicks() - startTime) < timeout) {
					if (bSetProgressBar) {
						if (type == ProgressBar.StartUpProcessType.None) {
							ProgressBar.SetValue(www.progress, n, total);
						} else {
							ProgressBar.SetValueForStartUp(type, www.progress, n, total);
						}
					}
					yield return null;
				}
				
				if (bSetProgressBar) {
					if (type == ProgressBar.StartUpProcessType.None) {
						ProgressBar.SetValue(1f, n, total);
					} else {
						ProgressBar.SetValueForStartUp(type, 1f, n, total);
					}
				}
				
				// An attempt that ran out of time is not done even without an error string, so a
				// timeout also ends up in the retry branch.
				if (string.IsNullOrEmpty(www.error) && www.isDone) {
					// Yielding on the nested coroutine makes onComplete, such as WriteDics, finish
					// before the bar is completed and the loop exits.
					yield return GameManager.StartCoroutine(onComplete(www));
					
					if (bSetProgressBar)
					{
						// After a dictionary download the final phase, DicWrite2, is shown as
						// complete, because WriteDics reported on that phase last. Common asset
						// downloads leave the bar untouched here, and other types complete their
						// own phase.
						switch (type)
						{
							case ProgressBar.StartUpProcessType.None:
								ProgressBar.SetValue(1f, 1, 1);
								break;
							case ProgressBar.StartUpProcessType.DicDownload:
								ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DicWrite2, 1f, 1, 1);
								break;
							case ProgressBar.StartUpProcessType.CommmonAssetDownload:
								break;
							default:
								ProgressBar.SetValueForStartUp(type, 1f, 1, 1);
								break;
						}
					}

					break;
				} else {
					
					print(url);
					print(www.error);
					
					// The dialog's only action clears the flag, so the polling loop below resumes
					// the retry loop once the user presses it.
					hasErrorOccurred = true;
					MessageDialog.Open(
						"dlgErrorRetry",
						() => { hasErrorOccurred = false ; },
						null, null, false);
					
					while (HasErrorOccurred()) {
						yield return null;
					}

					timeout += downloadTimeoutExtend;
				}
			}
		}
	}

	static IEnumerator PreLoadAssetBundle(IEnumerable<string> urls, IEnumerable<int> versions, Action onLoad, IEnumerable<string> filenames = null) {
		// Marks the network busy for the whole sequence. Other requests started meanwhile are
		// refused by StartCommon until this coroutine clears the flag after the last download.
		isCommunicating = true;
		while (!Caching.ready) {
			yield return null;
		}
		
		int count = urls.Count();

		for (int i = 0; i < count; ++i) {
			
			// Downloads run one after another. The lambda reads i while this iteration is still
			// suspended on the yield, so it writes the main asset of the current bundle to the
			// matching filename, or does nothing when no filenames were given.
			yield return GameManager.StartCoroutine(
				PreLoadCommon(
					urls.ElementAt(i), versions.ElementAt(i),
					www => filenames != null ? Write(www, filenames.ElementAt(i)) : DoNothing(),
					i + 1, count, true, ProgressBar.StartUpProcessType.CommmonAssetDownload));
		}
		
		isCommunicating = false;
		
		// Runs only after every bundle has succeeded, since PreLoadCommon never returns on
		// failure.
		onLoad();
	}

	static IEnumerator PreLoadDics(string[] urls, int version) {
		isCommunicating = true;
		while (!Caching.ready) {
			yield return null;
		}

		yield return GameManager.StartCoroutine(
			PreLoadCommon(
				urls[0],
				version,
				WriteDics, 1, 1, true, ProgressBar.StartUpProcessType.DicDownload));
		
		isCommunicating = false;
	}

	/// <summary>
	/// Unloads the bundle right away; only the cache side effect of LoadFromCacheOrDownload is
	/// wanted.
	/// </summary>
	static IEnumerator OnCompleteDownload(WWW www) {
		if (www != null && www.assetBundle != null) { www.assetBundle.Unload( false ); }
		yield return null;
	}
	
	/// <summary>
	/// Caches many design bundles with at most 15 downloads in flight. The counters are shared with
	/// the per-download callbacks, which run on Unity's main thread, so no locking is involved.
	/// onLoad is called after all have finished and a 0.1 second pause has passed.
	/// </summary>
	static IEnumerator PreLoadResourceAssetBundle(IEnumerable<AssetBundleInfo> assetList, Action onLoad) {
		while (!Caching.ready) {
			yield return null;
		}
		
		int count = assetList.Count();
		int multiDownloadingCount = 0;
		int DownloadCount = count;
		int loadedCount = 0;

		ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DesignAssetDownload, 0f);

		foreach (var assetInfo in assetList)
		{
			// Throttle: the loop waits a frame until a running download's callback decrements the
			// in-flight count below 15.
			while (multiDownloadingCount >= 15)
			{
				yield return null;
			}
			GameManager.StartCoroutine(DoPreLoadResourceAssetBundle(assetInfo.url, assetInfo.version, () =>
			{
				--multiDownloadingCount;
				++loadedCount;
				ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DesignAssetDownload, (float)loadedCount / DownloadCount);
			}));
			
			++multiDownloadingCount;
		}
		
		// Once all downloads are started, the loop waits for the rest and redraws the bar only
		// when loadedCount has changed since the last frame.
		int lastLoadedCount = loadedCount;
		
		while (loadedCount < DownloadCount)
		{
			if (lastLoadedCount != loadedCount) {
				ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DesignAssetDownload, (float)loadedCount / DownloadCount);
				lastLoadedCount = loadedCount;
			}
			yield return null;
		}
		ProgressBar.SetValueForStartUp(ProgressBar.StartUpProcessType.DesignAssetDownload, 1f);
		
		yield return new WaitForSeconds(0.1f);
		
		onLoad();
	}
	
	/// <summary>
	/// Runs PreLoadCommon without its own bar, since the caller shows overall progress. The lambda
	/// creates the unloading coroutine without running it, calls onLoaded at once and then hands
	/// the coroutine back, so the count is updated before the bundle is unloaded.
	/// </summary>
	static IEnumerator DoPreLoadResourceAssetBundle(string url, int version, Action onLoaded) {
		yield return GameManager.StartCoroutine(
			PreLoadCommon(
				url, version, www => { var ie = OnCompleteDownload(www); onLoaded(); return ie; }, 1, 1, false));
	}

	/// <summary>
	/// Starts the throttled bundle caching on GameManager and returns at once; completion is
	/// reported only through onLoad.
	/// </summary>
	public static void PreLoadAssetResource(IEnumerable<AssetBundleInfo> assetList, Action onLoad) {
		GameManager.StartCoroutine(PreLoadResourceAssetBundle(assetList, onLoad));
	}

	/// <summary>
	/// Coroutine for the caller to start or yield on. It retries like PreLoadCommon but also needs
	/// a non-null bundle. The bundle goes to onLoad and is then unloaded with false, or, when
	/// unload is false, left loaded for the caller to own.
	/// </summary>
	public static IEnumerator LoadAssetBundle(string url, int version, Action<AssetBundle> onLoad, bool unload = true) {
		while (!Caching.ready) {
			yield return null;
		}
		
		int timeout = downloadTimeout;

		while (true) {
			long startTime = GameManager.GetTicks();
			using (WWW www = WWW.LoadFromCacheOrDownload(url, version)) {
				while (!www.isDone && (GameManager.GetTicks() - startTime) < timeout) {
					yield return null;
				}
				
				if (string.IsNullOrEmpty(www.error) && www.isDone && www.assetBundle != null) {
					AssetBundle ab = www.assetBundle;
					
					onLoad(ab);
					if (unload) { ab.Unload(false); }
					break;
				} else {
					Debug.LogError ("error " + url + ":" + version);
					
					print(url);
					print(www.error);
					
					hasErrorOccurred = true;
					MessageDialog.Open(
						"dlgErrorRetry",
						() => { hasErrorOccurred = false ; },
						null, null, false);
					
					while (HasErrorOccurred()) {
						yield return null;
					}
					
					timeout += downloadTimeoutExtend;
				}
			}
		}
	}
	
	//---  テクスチャの通信

	public static void SetTexture(UITexture texture, string url, Action onFinish = null) {
		if (TextureCache.ContainsKey(url)) {
			if ((GameManager.GetTicks() - TextureCache[url].Value) < 3600) {
				texture.SetTexture(TextureCache[url].Key);
				texture.mainTexture.name = string.Empty;
				if (onFinish != null) { onFinish(); }
				return;
			}
		}

		GameManager.StartCoroutine(DownloadCommon(url,
			www => {
				Texture2D t = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				www.LoadImageIntoTexture(t);
				
				if (!TextureCache.ContainsKey (url)) {
					TextureCache.Add (url, new KeyValuePair<Texture2D, long> (t, GameManager.GetTicks ()));
				}
				
				texture.SetTexture(t);
				if (onFinish != null) { onFinish(); }
			}));
	}

	/// <summary>
	/// Like PreLoadCommon but without dialogs or progress: failures are only printed, and the loop
	/// retries with a budget growing by textureDownloadTimeoutExtend until a download succeeds.
	/// </summary>
	static IEnumerator DownloadCommon(string url, Action<WWW> onComplete) {
		int timeout = textureDownloadTimeout;
		
		while (true) {
			long startTime = GameManager.GetTicks();
			using (WWW www = new WWW(url)) {
				while (!www.isDone && (GameManager.GetTicks() - startTime) < timeout) {
					yield return null;
				}
				
				if (string.IsNullOrEmpty(www.error) && www.isDone) {
					onComplete(www);
					break;
				} else {
					print(url);
					print(www.error);
					timeout += textureDownloadTimeoutExtend;
				}
			}
		}
	}
	
	//---  API呼出

	// エラーハンドラ
	public static void RegisterErrorHandler(int errorCode, Action onError) {
		ErrorHandlers[errorCode] = onError;
	}

	/// <summary>
	/// TResponse is inferred from the success callback's type. For protocols whose GetSuccess
	/// returns Action&lt;ResponseBase&gt;, the reply is decoded as a bare ResponseBase, and only
	/// its result code is checked.
	/// </summary>
	static void Kick<TResponse>(Protocol protocol, bool bCancelable, Action<TResponse> success, bool bIcon, Action onFinish = null)
		where TResponse : ResponseBase, new() {
		GameManager.StartCoroutine(TimeOut(protocol, bCancelable, success, bIcon, onFinish));
	}

	/// <summary>
	/// Sends only the player name to the login API. The server's check value ends up in
	/// nameCheckResult for GetCheckNameResult.
	/// </summary>
	public static void CheckName(Action onFinish = null, bool bIcon = true)
	{
		var p = new NameCheck();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void Create(Action onFinish = null, bool bIcon = true) {
		var p = new CCreate();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void Login(Action onFinish = null, bool bIcon = true) {
		var p = new CLogin();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	/// <summary>
	/// Unlike Login, this resends the login request until PostProcess returns true, without
	/// TimeOut's dialogs or onFinish.
	/// </summary>
	public static void Confirm() {
		GameManager.StartCoroutine(new CLogin().Confirm());
	}
	
	public static void QuestTimeout(Action onFinish = null, bool bIcon = true) {
		var p = new Timeout();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void Expand(ExpandType type, Action onFinish = null, bool bIcon = true) {
		var p = new CExpand(type);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void BuyGem(int num, string id, string validationId, Action onFinish = null, bool bIcon = true) {
		var p = new Gem(num, id, validationId);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	/// <summary>
	/// true is the cancel flag. A failed request then offers retry or cancel, and cancel skips
	/// onFinish.
	/// </summary>
	public static void GetGemInfo(Action onFinish = null, bool bIcon = true) {
		var p = new GemInfo();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void GetInfo(Action onFinish = null, bool bIcon = true) {
		var p = new Info();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void GetPrivateInfo(Action onFinish = null, bool bIcon = true) {
		var p = new PrivateInfo();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void Campaign(string code, bool confirmed, Action onFinish = null, bool bIcon = true) {
		var p = new CCampaign(code, confirmed);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void Cheat(string type, Action onFinish = null, bool bIcon = true) {
		var p = new CCheat(type);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void Invite(Action onFinish = null, bool bIcon = true) {
		var p = new CInvite();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void InviteCode(string code, Action onFinish = null, bool bIcon = true) {
		var p = new CInviteCode(code);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	/// <summary>
	/// These CDebug calls bypass Kick and TimeOut: each posts once to the debug API and runs
	/// PostProcess once, with no retry dialog.
	/// </summary>
	public static void InitPlayer() {
		GameManager.StartCoroutine(new CDebug().Init());
	}

	public static void Delete() {
		GameManager.StartCoroutine(new CDebug().Delete());
	}

	// お引っ越し：預かり証を送信（引き受けコードを取得）
	public static void MoveOut(Action onFinish = null, bool bIcon = true) {
		var p = new CMoveOut();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	// お引っ越し：引き受けコードをサーバに送信して行く先の引き継ぎデータを取得、返す
	public static void MoveIn(string tmpCode, Action onFinish = null, bool bIcon = true) {
		var p = new CMoveIn(tmpCode);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void GetAccountInfo(string tmpCode, Action onFinish = null, bool bIcon = true) {
		var p = new AccountInfo(tmpCode);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void LoginBonus(Action onFinish = null, bool bIcon = true) {
		var p = new CLoginBonus();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void Inbox(Action onFinish = null, bool bIcon = true) {
		var p = new CInbox();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void Receive(string[] ids, Action onFinish = null, bool bIcon = true) {
		var p = new CReceive(ids);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void Load(string key, Action onFinish = null, bool bIcon = true) {
		var p = new CLoad(key);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void Save(string key, string value, Action onFinish = null, bool bIcon = true) {
		var p = new CSave(key, value);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	public static void SetStatus() {
		GameManager.StartCoroutine(new CDebug().Status());
	}

	public static void SetItems() {
		GameManager.StartCoroutine(new CDebug().Items());
	}

	/// <summary>
	/// Wraps an onFinish action so it runs only if the last exchange left errorCode at 0. Because
	/// errorCode is shared, it reflects whichever request finished most recently.
	/// </summary>
	public static Action OnSuccess(Action action) {
		return () => {
			if (action != null && GetLastErrorCode() == 0) {
				action();
			}
		};
	}

	//

	static IEnumerator TimeOut<TProto, TResponse>(TProto protocol, bool bCancelable, Action<TResponse> success = null, bool bIcon = true, Action onFinish = null)
		where TProto : Protocol
		where TResponse : ResponseBase, new() {

		isTransitting = false;
		Transaction transaction = protocol.GetTransaction();
		if (transaction == null || (transaction.www == null && transaction.HttpRequest == null)) yield break;

		do
		{
			// 待つ
			while (transaction.IsExecuting(bIcon || isTransitting))
			{
				// Waits while the request is unfinished and not timed out. The loading icon is
				// shown when the caller asked for it or a scene transition is in progress.
				yield return null;
			}

			// A false result means the reply is still unresolved: transport failure, undecodable
			// reply, local timeout, or a busy code that HandleResponseError left for a retry. The
			// code below picks a dialog whose retry button resends the same JSON through
			// StartHttp, which also sets isCommunicating again so the loop continues. A true
			// result, whether success or an error already handled with its own dialog, leaves
			// isCommunicating false and ends the loop.
			if (!PostProcess(transaction, success))
			{
				// Before any resend, the stored JSON is changed as shown unless the serialized
				// protocol carries not_accept set to true.
				if (transaction.json.Contains("not_accept\":true") == false)
					transaction.json = transaction.json.Replace(":6000,", ":0,");
				// transaction.response is set by DecodeResponse, so this branch is taken only when
				// a reply was decoded and carried the server-busy code.
				if (transaction.response != null && transaction.response.result.code == ERROR_SERVER_BUSY)
				{
					MessageDialog.Open(
						"dlgErrorBusy",
						() => { transaction.StartHttp(); },
						null, null, false);
				}
				else if (bCancelable)
				{
					MessageDialog.Open(
						"dlgErrorRetryOrCancel",
						() => { transaction.StartHttp(); },
						commonCancelHandler, null, false);
				}
				else
				{
					MessageDialog.Open(
						transaction.IsConnectionTimeOut() ? "dlgErrorRetry" : "dlgErrorBusy",
						() => { transaction.StartHttp(); },
						null, null, false);
				}
				
				// The dialog button clears hasErrorOccurred, either through ResetError inside
				// StartCommon for a retry or through commonCancelHandler for cancel.
				while (HasErrorOccurred()) {
					yield return null;
				}
				
				// After a cancel, clearing isCommunicating ends the loop without a resend, and the
				// check below then skips onFinish.
				if (bCancelable && IsCanceled()) {
					isCommunicating = false;
				}
			}
		} while (IsCommunicating(isTransitting));

		if (transaction.www != null) { transaction.www.Dispose(); }
		
		if (onFinish != null) {
			// Handled errors that opened a dialog leave hasErrorOccurred set until that dialog's
			// callback resets it, so onFinish waits for the user. Codes handled with the flag
			// cleared let onFinish run at once.
			while (HasErrorOccurred()) {
				yield return null;
			}
			if (!IsCanceled()) { onFinish(); }
		}
	}

	//

    public static string ToJson<T>(T obj)
    {
		// LitJson serializes the protocol's public fields. Awake registers float support, since
		// fields such as StatusVs.ratio are floats.
		return JsonMapper.ToJson(obj);
    }

	//

    public static T FromJson<T>(string json)
    {
		return JsonMapper.ToObject<T>(json);
    }

	//

	static byte[] ConvertToBytes(Transaction transaction) {
		// Request bodies are the Codec-encoded JSON as UTF-16 big-endian bytes, two bytes per
		// character with the high byte first. DecodeResponse reverses both steps for replies.
		string encoded = Codec.Encode(transaction.json);
		return Encoding.BigEndianUnicode.GetBytes(encoded);
	}

	/// <summary>
	/// WWW-based counterpart of Transaction.StartWWW, used by PostByWWW. It has the same guard:
	/// nothing is sent while another request holds isCommunicating.
	/// </summary>
	static void StartWWW(ref Transaction transaction) {
		if (isCommunicating) { return; }

		isCommunicating = true;

		if (HOST.StartsWith("sample-dev")) { print(transaction.json); }

		if (transaction.www != null) { transaction.www.Dispose(); }

		if (transaction.method.ToLower() == "post") {
			lastSent = transaction.json;
			transaction.www = new WWW(transaction.GetUri(), ConvertToBytes(transaction), headers);
		} else {
			transaction.www = new WWW(transaction.GetUri());
		}

		isCanceled = false;
		ResetError();
	}

	/// <summary>
	/// Builds the transaction and starts it at once, so every GetTransaction that calls Post both
	/// builds and sends the request. A delaySec of -1 means the global delayTime; otherwise the
	/// given seconds are used, so 0 gives delay = 0 and 3 gives 3000.
	/// </summary>
	static Transaction Post(string api, Protocol protocol, int delaySec = -1) {
		lastAPI = api;
		protocol.delay = delaySec == -1 ? delayTime * 1000 : delaySec * 1000;
		Transaction transaction = new Transaction(api, protocol);
		transaction.StartHttp();
		return transaction;
	}

	static Transaction PostByWWW(string api, Protocol protocol, int delaySec = -1) {
		lastAPI = api;
		protocol.delay = delaySec == -1 ? delayTime * 1000 : delaySec * 1000;
		Transaction transaction = new Transaction(api, protocol);
		StartWWW(ref transaction);
		return transaction;
	}

	//

	class Transaction {
		/// <summary>
		/// Keeps uri exactly as given, and api stays null, so GenerateUuid never rewrites it.
		/// </summary>
		public Transaction(string uri, string method = "get") {
			this.method = method;
			this.uri = uri;
		}

		public readonly string method;
		public string json;

		public ResponseBase response;
		
		private WWW wwwBody;
		private HTTPRequest requestBody;
		private HTTPResponse responseBody;
		/// <summary>
		/// Cleared before each BestHTTP send and set by its callback. IsNotFinished relies on it
		/// for requests sent through BestHTTP.
		/// </summary>
		private bool requestFinished;

		public WWW www {
			get { return wwwBody; }
			set { startTime = GameManager.GetTicks(); wwwBody = value; }
		}
		public HTTPRequest HttpRequest {
			get { return requestBody; }
			set { startTime = GameManager.GetTicks(); requestBody = value; }
		}
		public HTTPResponse HttpResponse {
			get { return responseBody; }
			set { startTime = GameManager.GetTicks(); responseBody = value; }
		}

		private long startTime;
		private string uri;
		private readonly string api;

		/// <summary>
		/// Always a POST. The body is serialized here, so the protocol's fields, including values
		/// captured by its initializers, are frozen at this point and reused unchanged on every
		/// resend.
		/// </summary>
		public Transaction(string api, Protocol protocol) {
			this.method = "post";
			this.api = api;

			GenerateUuid();
			json = ToJson(protocol);
		}

		/// <summary>
		/// The uri already has "?uuid=", so the extra parameters are appended with "&amp;". A new
		/// Guid and the current UTC ticks make every call unique, including the call DecodeResponse
		/// makes only to match RawTextApIs.
		/// </summary>
		public string GetUri() {
			return string.Format("{0}&guid={1}&tick={2}", uri, Guid.NewGuid(), DateTime.UtcNow.Ticks);
		}

		public bool IsConnectionTimeOut() {
			return HttpRequest != null && HttpRequest.State == HTTPRequestStates.ConnectionTimedOut;
		}

		private bool IsTimeOut() {
			return HttpRequest != null && HttpRequest.State == HTTPRequestStates.TimedOut;
		}
		
		/// <summary>
		/// Besides answering, it marks the exchange failed, clears isCommunicating and aborts a
		/// BestHTTP request. IsExecuting calls it every frame and PostProcess calls it again after
		/// a failure.
		/// </summary>
		public bool IsTimeout() {
			if ((GameManager.GetTicks() - startTime) > TIMEOUT || IsConnectionTimeOut() || IsTimeOut()) {
				hasErrorOccurred = true;
				isCommunicating = false;

				if (HttpRequest != null) {
					HttpRequest.Abort();
				}

				return true;
			}
			return false;
		}

		private bool IsNotFinished() {
			return (www != null && !www.isDone) || (HttpRequest != null && !requestFinished);
		}

		/// <summary>
		/// Returns true while the caller should keep waiting. bIcon decides whether this call also
		/// shows the loading icon, or hides it once waiting ends.
		/// </summary>
		public bool IsExecuting(bool bIcon = true) {
			bool bWait = IsNotFinished() && !IsTimeout();

			if (bIcon) {
				if (bWait) { LoadingIcon.Show(); } else { LoadingIcon.Hide(); }
			}

			return bWait;
		}

		/// <summary>
		/// For BestHTTP, success needs the Finished state, a response object and BestHTTP's
		/// IsSuccess on that response; anything else counts as an error.
		/// </summary>
		private bool CheckError() {
			return (www != null) ?
				!string.IsNullOrEmpty(www.error) :
				HttpRequest.State != HTTPRequestStates.Finished || HttpResponse == null || !HttpResponse.IsSuccess;
		}

		/// <summary>
		/// A request still running, for example one just aborted by the timeout, also counts as
		/// failed here.
		/// </summary>
		public bool HasErrorOccurred() {
			if (CheckError() || IsNotFinished()) {
				hasErrorOccurred = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only API transactions get a new uuid, built from the current URI template, so a changed
		/// template takes effect on the next send.
		/// </summary>
		public void GenerateUuid() {
			if (api != null) {
				uri = string.Format(URI, api, Guid.NewGuid());
			}
		}

		/// <summary>
		/// Shared start logic. It is a no-op while any exchange holds isCommunicating, so only one
		/// request runs at a time. On a real start it records the body, creates the request through
		/// the callback for the method, and clears the cancel and error flags.
		/// </summary>
		private void StartCommon(Action createForPost, Action createForGet, Action<Dictionary<string, string>> setHeader = null) {
			if (isCommunicating) { return; }
			
			isCommunicating = true;
			
			// 通信前処理 （渡す前に無条件でエンコードしていることに注意）
			if (HOST.StartsWith("sample-dev")) { print(json); }
			
			if (www != null) { www.Dispose(); }
			
			if (method.ToLower() == "post") {
				lastSent = json;
				createForPost();
			} else {
				createForGet();
			}

			isCanceled = false;
			ResetError();
		}

		/// <summary>
		/// WWW path: POST sends the encoded body with the shared headers, GET sends no body.
		/// </summary>
		public void StartWWW() {
			StartCommon(
				() => {
					www = new WWW(GetUri(), ConvertToBytes(this), headers);
			}, () => {
				www = new WWW(GetUri());
			});
		}

		/// <summary>
		/// BestHTTP path for POST: the request carries the encoded body, every shared header and
		/// the connection timeout. Its callback stores the final request and response and sets
		/// requestFinished, which IsExecuting waits for.
		/// </summary>
		public void StartHttp() {
			Action postFunc = () => {
				requestFinished = false;
				HttpRequest = new HTTPRequest(new Uri(GetUri()), HTTPMethods.Post, (req, res) => {
					HttpRequest = req;
					HttpResponse = res;
					requestFinished = true;
				}) {
					RawData = ConvertToBytes(this)
				};

				foreach (var kvp in headers) {
					HttpRequest.SetHeader(kvp.Key, kvp.Value);
				}

				HttpRequest.ConnectTimeout = TimeSpan.FromSeconds(CONNECTION_TIMEOUT);
				HttpRequest.Send();
			};

			StartCommon(
				postFunc, () => {
				HttpRequest = new HTTPRequest(new Uri(GetUri()), HTTPMethods.Get, null);
			});
		}

		/// <summary>
		/// Lets CLogin.Confirm and CDebug wait for the send by running this as a coroutine: it
		/// yields the WWW, or passes the BestHTTP request to StartCoroutine.
		/// </summary>
		public IEnumerator GetEnumerator() {
			if (www != null) {
				yield return www;
			} else {
				yield return GameManager.StartCoroutine(HttpRequest);
			}
		}

		/// <summary>
		/// For BestHTTP without an exception, the message is the request state, such as "code:
		/// TimedOut".
		/// </summary>
		public string GetErrorMsg() {
			return (www != null) ?
				www.error :
				(HttpRequest.Exception != null ? HttpRequest.Exception.Message : "code: " + HttpRequest.State);
		}
	}

	/// <summary>
	/// Accepts a server certificate only when SSL validation reported no policy errors. Awake
	/// installs it on ServicePointManager for System.Net connections.
	/// </summary>
	public static bool ValidationCallback (
		object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors
		)
	{
		return errors == SslPolicyErrors.None;
	}
	
	/// <summary>
	/// Awake seeds the key with an empty string, so the lookup finds an entry even before login.
	/// Every Protocol calls this from its sid initializer.
	/// </summary>
	public static string GetSessionKey() {
		return headers["SESSION_KEY"];
	}

	//---  基本通信

	private static Action commonCancelHandler = () => {
		isCommunicating = true;
		isCanceled = true;
		ResetError();
	};

	private class CDuelMatching : Protocol {
		/// <summary>
		/// Asks the server for a duel room. The match parameters travel as a nested JSON string,
		/// along with the player's current currencies. The success callback sets roomKey and
		/// creates the socket manager for the returned URL, which KnockDuel and JoinDuel need.
		/// </summary>
		public CDuelMatching(bool hot, PlayerVs.MatchParams param) {
			this.hot = hot;
			this.param = ToJson(param);
		}

		public bool hot;
		public string param;
		
		/// <summary>
		/// Field initializers run when the protocol is constructed, so these values are a snapshot
		/// taken as the request is created.
		/// </summary>
		public int ver = GameManager.dicVersion;
		public int amount = (int)GameManager.player.status.gems;
		public int coin = (int)GameManager.player.status.coins;
		public int medal = GameManager.playerVs.GetVsCoins();
		public DateTime dateTime = DateTime.Now;
		
		public class Response : ResponseBase {
			public string roomKey;
			public string url;
			public Status status;
			public StatusVs statusVs;
			public FriendInfoVs[] candidates;
			public CandInfo[] candInfos;
		}

		/// <summary>
		/// Syncs gems and coins, then the versus status, then the friend candidates, before storing
		/// the room and preparing the socket manager.
		/// </summary>
		private static Action<Response> success = response => {
			response.status.SyncGems();
			response.status.SyncCoins();
			response.statusVs.Sync();

			FriendManager.SetCandidates(CreateFriends(response.candidates), response.candInfos);

			roomKey = response.roomKey;
			InitDuel(response.url);
		};
		
		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("duelMatching", this); }
	}
	
	public static void DuelMatching(bool hot, PlayerVs.MatchParams param, Action onFinish = null, bool bIcon = true) {
		var p = new CDuelMatching(hot, param);
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	/// <summary>
	/// progress comes from GetProgress, so a duel left after starting reports 2.
	/// </summary>
	public static void PostResultDuel(int progress, Action onFinish = null, bool bIcon = true) {
		var p = new ResultVs("duelResult", progress);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	private class RankMatchInfoTmp
	{
		public int status;
		public int league;
		public RankingMatchResult rankingMatchResult;
	}

	public enum RankingMatchStatus
	{
		IsOpen = 0,
		IsAggregate = 1,
		IsClose = 2
	}

	public class RankMatchInfo
	{
		public RankingMatchStatus status;
		public int league;
		public RankingMatchResult rankingMatchResult;
	}

	public class RankingReward
	{
		public Dictionary<string, int> items;
		public Dictionary<string, int> equips;
	}

	public class RankingMatchResult
	{
		public int leagueId;
		public string groupName;
		public int bp;
		public int rank;
		public RankingReward reward;
	}

	private static RankMatchInfo rankMatchInfo;

	public static RankMatchInfo GetRankMatchInfo ()
	{
		return rankMatchInfo;
	}

	/// <summary>
	/// Versus status as the server sends it. Sync applies it to a PlayerVs, by default the local
	/// player. CreateEnemy and CreateFriend also fill a fresh instance by hand to build other
	/// players through the same path.
	/// </summary>
	public class StatusVs {
		public int league;
		public int rp;
		public int vsCoin;
		public int recovery;
		public int[][] eqs;
		public int avatar;
		public PlayerVs.AvatarParam[] avatars;
		public int bp;
		public int rank;
		public int maxHistory;
		public int maxFriend;
		public int maxEquip;
		public int maxSubEquip;
		public int maxAppearance;
		public int maxWordBook;
		public int classId;
		public int gradeId;
		public float ratio;
		public int bestClassId;
		public int bestGradeId;
		public int weeklyTP;
		public int weeklyAP;
		public int bestTP;
		public int bestAP;

		public void Sync(PlayerVs man = null) {
			if (man == null) { man = GameManager.playerVs; }
			man.ClassId = classId;
			man.GradeId = gradeId;
			man.Ratio = ratio;
			man.SetLeagueId(league);
			man.SetVsCoins(vsCoin);
			man.RecyclePoint = rp;
			// recovery is in seconds until full: 90 sets the full-recovery time to now plus one
			// minute thirty.
			man.vsCoinFullRecoverAt = DateTime.Now + new TimeSpan(0, 0, recovery);

			// diffEquips is computed before SetEquips, so "new" means not owned before this sync.
			// With owned ids {1,2} and eqs [[1,...],[3,...],null], it becomes [3]. Because this
			// runs for any PlayerVs passed in, the shared diffEquips reflects the most recent Sync
			// call.
			eqs = eqs.ToArray();
			diffEquips = eqs.Where(e => e != null).Select(e => e[0]).Except(man.GetAllEquipIds()).ToList();
			man.SetEquips(eqs);

			// The slot count is the number of non-null avatar entries, and it is set before the
			// params so they fit.
			man.SetAvatarSlotNum(avatars.Count(a => a != null));
			man.SetAvatarParams(avatars);
			man.SelectAvatar(avatar);

			man.battlePoint.value = bp;

			// A rank of -1 leaves the stored ranking unchanged, which is the default for a
			// StatusVs built by CreateEnemy. totalRanking is always set to 100.
			if (rank != -1) man.myRanking = rank;
			man.totalRanking = 100;

			man.BestClassId = bestClassId;
			man.BestGradeId = bestGradeId;

			man.WeeklyTP = weeklyTP;
			man.WeeklyAP = weeklyAP;
			man.BestTP = bestTP;
			man.BestAP = bestAP;
			if (man.GetWordBook() == null) { man.SetWordBook(new WordBook()); }

			if (ReferenceEquals(man, GameManager.playerVs)) {
				// Only the local player's status sets the friend limit.
				FriendManager.SetMax(maxFriend);
			}
			man.SetMaxEquip(maxEquip);

			// A missing or zero maxWordBook becomes 1.
			man.MaxWordBook = maxWordBook == 0 ? 1 : maxWordBook;
			man.SubEquipFlags = maxSubEquip;
			man.AppearanceEquipFlags = maxAppearance;
		}

		/// <summary>
		/// JSON dump of the status for logging.
		/// </summary>
		public string ToString() {
			return NetworkManager.ToJson(this);
		}
	}

	public class FriendInfoVs {
		public string id;
		public string name;
		public int league;
		public int rank;
		public int classId;
		public int gradeId;
		public string lastAccess;
		public PlayerVs.AvatarEquip avatarEquip;
		public int[] trends;
		public int bp;
		public string wbTitle;

		/// <summary>
		/// Friends carry a single avatar equip, so avatars and equips come from it alone.
		/// </summary>
		public PlayerVs.AvatarParam[] GetAvatars() { return new [] { avatarEquip.GetAvatarParam() }; }
		public int[][] GetEquips() { return avatarEquip.GetEquips(); }

		public string ToString() {
			return NetworkManager.ToJson(this);
		}
	}

	public class CandInfo {
		public bool isFriend;
		public int bonus;
	}

	public class BattleReward {
		public string name;
		public int bp;
		public int coin;
		public int[][] eqs;
		public string description;
		public string se;
		public int[] words;
		public Dictionary<string, int> items = new Dictionary<string, int>();

		/// <summary>
		/// Appends a line of word readings to description. Readings are joined by ", ", stopping
		/// once the text passes 45 characters, and the rest is summarized as a count. For ten
		/// 5-character readings, each adds 7 characters, so after seven the length is 49 and the
		/// loop stops. The trailing ", " is removed and "（その他 3 個）" is appended.
		/// </summary>
		public void SetWords() {
			if (words == null || words.Length == 0) {
				return;
			}

			int count = 0;
			StringBuilder sb = new StringBuilder();
			foreach (var wId in words) {
				sb.Append(string.Format("{0}, ", Dictionary.GetYomi((uint)wId)));
				++count;
				if (sb.Length > 45) { break; }
			}
			sb.Remove(sb.Length - 2, 2);
			if (words.Length > count) {
				sb.Append(string.Format("（その他 {0} 個）", words.Length - count));
			}

			description += string.Format("\n{0}", sb);
		}
	}
	
	/// <summary>
	/// Battle data of one side. words, wTimes and fWords are read by index together, as are items
	/// and iTimes, so each group must have matching lengths.
	/// </summary>
	public class BattleInfoVs {
		public string name;
		public int league;
		public int classId;
		public int gradeId;
		public int ticks;
		public PlayerVs.AvatarEquip avatarEquip;

		public uint[] words;
		public int[] wTimes;
		public int[] fWords;

		public int[] items;
		public int[] iTimes;

		public string companionName;
		public string companionId;
		public PlayerVs.AvatarEquip companionAvatarEquip;

		public int[][] weakWords;
		public int[][] weakBooks;
		public int[][] weakEqs;
		public string wbTitle;

		public PlayerVs.AvatarParam[] GetAvatars() { return new [] { avatarEquip.GetAvatarParam() }; }
		public PlayerVs.AvatarParam[] GetCompanionAvatars() { return new [] { companionAvatarEquip.GetAvatarParam() }; }
		public int[][] GetEquips() { return avatarEquip.GetEquips(); }
		public int[][] GetCompanionEquips() { return companionAvatarEquip.GetEquips(); }
	}

	/// <summary>
	/// Duel state. InitParty resets it, socket events change it, and GetProgress reads it.
	/// </summary>
	public static bool isConnecting;
	public static bool isOpponentConnecting;
	public static string roomKey;
	public static bool isJoined;
	public static bool isOpponentJoined;
	public static bool isDuelStarted;
	public static bool isDuelFinished;

	public static PlayerVs.MatchParams matchParam;

	/// <summary>
	/// Created by InitDuel for the URL from the login or duel matching reply. InitParty reopens it
	/// when closed, and Close closes it.
	/// </summary>
	private static BestHTTP.SocketIO.SocketManager scManager;
	/// <summary>
	/// This client's identity on the duel socket. Events whose first argument equals it are echoes
	/// of this client's own actions; the rest come from the opponent.
	/// </summary>
	private static string scrambledUid;

	private static Action onFinishStartDuel;
	private static Action onFinishFinishDuel;
	private static Action onFinishLeaveDuel;

	private static Socket Socket { get; set; }

	public static void InitDuel (string url) {
		scManager = new SocketManager(new Uri(url));
	}

	/// <summary>
	/// Connects to "/duel" and sends "knock" once connected. The reply gives the room's match
	/// parameters and, when args[1] is present, the player already waiting, who becomes enemyVs.
	/// onFinish runs at most once, after which the socket is closed, so a knock only inspects the
	/// room.
	/// </summary>
	public static void KnockDuel(string roomKey, Action onFinish = null, Action<int> onError = null) {
		InitParty("/duel", () => {
			Socket.On("knock", (socket, packet, args) => {
				print("-------------------------------\nknock:");
				matchParam = FromJson<PlayerVs.MatchParams>(Codec.Decode((string)args[0]));
				NetworkManager.roomKey = roomKey;
				if (args[1] != null) {
					string json = Codec.Decode((string)args[1]);
					GameManager.enemyVs = CreateEnemy(FromJson<BattleInfoVs>(json));
					print(string.Format("-------------------------------\nalready joined: {0}({1})", GameManager.enemyVs.name, json));
				}
				if (onFinish != null) {
					onFinish();
					onFinish = null;
				}
				Close();
			});
			Socket.On("knockError", (socket, packet, args) => {
				errorHandler("knockError", onError, socket, packet, args);
			});
		}, () => {
			Socket.Emit("knock", roomKey, scrambledUid);
		});
	}

	/// <summary>
	/// Connects to "/duel" and sends "join" with this player's encoded battle info once connected.
	/// The handlers below keep the duel state in sync for the rest of the session.
	/// </summary>
	public static void JoinDuel(string roomKey, Action onFinish = null, Action<int> onError = null) {
		InitParty("/duel", () => {
			Socket.On("join", (socket, packet, args) => {
				string json = Codec.Decode((string)args[1]);
				BattleInfoVs info = FromJson<BattleInfoVs>(json);
				print(string.Format("-------------------------------\njoin: {0}({1})", info.name, json));
				// Argument layout of "join": [0] joining uid, [1] joiner's battle info, [2] battle
				// ticks, [3] match parameters, [4] uid of a player already present, [5] that
				// player's battle info.
				VersusManager.SetupBattleTicks(int.Parse(Codec.Decode((string)args[2])), true);
				matchParam = FromJson<PlayerVs.MatchParams>(Codec.Decode((string)args[3]));
				// The own join echo confirms the room. If another uid is already present, that
				// player becomes the enemy and queued words are replayed. Otherwise the opponent
				// has just joined and is set up in the else branch.
				if ((string)args[0] == scrambledUid) {
					NetworkManager.roomKey = roomKey;
					isJoined = true;
					if ((string)args[4] != null && (string)args[4] != scrambledUid) {
						isOpponentConnecting = true;
						isOpponentJoined = true;
						string opponentJson = Codec.Decode((string)args[5]);
						GameManager.enemyVs = CreateEnemy(FromJson<BattleInfoVs>(opponentJson));
						print(string.Format("-------------------------------\nalready joined: {0}({1})", GameManager.enemyVs.name, opponentJson));
						// Attack emits only while the opponent is connected, so words made before
						// this point were only queued; replaying sends them now.
						MyWords.ForEach(w => Attack(w));
					}
					if (onFinish != null) {
						onFinish();
						onFinish = null;
					}
				} else {
					isOpponentConnecting = true;
					isOpponentJoined = true;
					GameManager.enemyVs = CreateEnemy(info);
					MyWords.ForEach(w => Attack(w));
				}
			});
			Socket.On("joinError", (socket, packet, args) => {
				errorHandler("joinError", onError, socket, packet, args);
			});
			Socket.On("leave", (socket, packet, args) => {
				print("-------------------------------\nleave:" + args[0]);
				// Leaving ends the local session and posts the duel result with the current
				// progress. onFinishLeaveDuel, stored by LeaveDuel, becomes that post's onFinish.
				if ((string)args[0] == scrambledUid) {
					isJoined = false;
					Close();
					PostResultDuel(GetProgress(), onFinishLeaveDuel, true);
				} else {
					isOpponentJoined = false;
				}
			});
			Socket.On("start", (socket, packet, args) => {
				// The own echo completes StartDuel's callback. An opponent start marks the duel
				// started and rebuilds enemyVs from the state it sent.
				if ((string)args[0] == scrambledUid) {
					if (onFinishStartDuel != null) { onFinishStartDuel(); }
				} else {
					string json = Codec.Decode((string)args[1]);
					print("-------------------------------\nstart:" + json);
					isDuelStarted = true;
					GameManager.enemyVs = CreateEnemy(FromJson<BattleInfoVs>(json));
				}
			});
			Socket.On("attack", (socket, packet, args) => {
				string json = Codec.Decode((string)args[1]);
				WordInfo wordInfo = FromJson<WordInfo>(json);
				// The own echo acknowledges a sent word: its callback runs and it leaves the
				// queue. An opponent word is replayed on enemyVs with its time and flag.
				if ((string)args[0] == scrambledUid) {
					var myWord = MyWords.First(w => w.Key.id == wordInfo.id);
					if (myWord.Value != null) { myWord.Value(); }
					MyWords.Remove(myWord);
				} else {
					print("-------------------------------\nattack:" + json);
					GameManager.enemyVs.Said(wordInfo.id, wordInfo.time, wordInfo.flag);
				}
			});
			Socket.On("finish", (socket, packet, args) => {
				// Same own-or-opponent split as "start", for the end of the duel.
				if ((string)args[0] == scrambledUid) {
					if (onFinishFinishDuel != null) { onFinishFinishDuel(); }
				} else {
					string json = Codec.Decode((string)args[1]);
					print("-------------------------------\nfinish:" + json);
					isDuelFinished = true;
					GameManager.enemyVs = CreateEnemy(FromJson<BattleInfoVs>(json));
				}
			});
			Socket.On("disconnected", (socket, packet, args) => {
				print("-------------------------------\ndisconnected:" + args[0]);
				// Only the opponent's disconnect is tracked here; this client's own disconnect is
				// handled by InitParty's Disconnect handler.
				if ((string)args[0] != scrambledUid) {
					isOpponentConnecting = false;
				}
			});
		}, () => {
			Socket.Emit("join", roomKey, scrambledUid, GetBattleInfo());
		});
	}

	/// <summary>
	/// Refuses and returns false unless joined and connected. The callback is kept in a static
	/// field until the "leave" echo arrives.
	/// </summary>
	public static bool LeaveDuel(Action onFinish = null) {
		if (!isJoined || !isConnecting) {
			return false;
		}
		onFinishLeaveDuel = onFinish;
		Socket.Emit("leave", scrambledUid);
		return true;
	}

	public static bool StartDuel(Action onFinish = null) {
		if (!isJoined || !isConnecting) {
			return false;
		}
		onFinishStartDuel = onFinish;
		Socket.Emit("start", scrambledUid, GetBattleInfo());
		return true;
	}

	public static bool FinishDuel(Action onFinish = null) {
		if (!isJoined || !isConnecting) {
			return false;
		}
		// The word queue is emptied before the final battle info is sent.
		onFinishFinishDuel = onFinish;
		MyWords.Clear();
		Socket.Emit("finish", scrambledUid, GetBattleInfo());
		return true;
	}

	public static bool Attack(WordInfo word, Action onFinish = null) {
		return Attack(new KeyValuePair<WordInfo, Action>(word, onFinish));
	}

	/// <summary>
	/// Queues the word unless its id is already queued, then emits it only when joined and both
	/// sides are connected. It returns true either way; a word queued while the opponent is away is
	/// sent when the join handler replays the queue.
	/// </summary>
	public static bool Attack(KeyValuePair<WordInfo, Action> word) {
		if (MyWords.All(w => w.Key.id != word.Key.id)) {
			MyWords.Add(word);
		}
		if (!isJoined || !isConnecting || !isOpponentConnecting) {
			return true;
		}
		Socket.Emit("attack", scrambledUid, Codec.Encode(ToJson(word.Key)));
		return true;
	}

	/// <summary>
	/// Resets the duel state, opens the manager when closed, drops any previous socket and takes
	/// the namespace socket. The common handlers are registered here, and onFinish adds the
	/// caller's handlers right after. onConnected runs from the Connect event, so the first emit
	/// happens only after every handler exists.
	/// </summary>
	static void InitParty(string nameSpace, Action onFinish = null, Action onConnected = null) {
		StringBuilder sb = new StringBuilder();
		// MD5 of the UTF-8 uid written as 32 lowercase hex characters, two per byte.
		foreach (string hex in Md5.ComputeHash(Encoding.UTF8.GetBytes(GameManager.playerVs.uid)).Select(x => x.ToString("x2"))) {
			sb.Append(hex);
		}
		scrambledUid = sb.ToString();

		MyWords.Clear();
		isConnecting = isOpponentConnecting = false;
		isJoined = isOpponentJoined = false;
		isDuelStarted = isDuelFinished = false;

		if (scManager.State == SocketManager.States.Closed) {
			scManager.Open();
		}
		if (Socket != null) {
			Socket.Disconnect();
		}
		Socket = scManager.GetSocket(nameSpace);

		Socket.On(SocketIOEventTypes.Connect, (socket, packet, args) => {
			print("-------------------------------\nconnect:");
			isConnecting = true;
			if (onConnected != null) { onConnected(); }
		});
		Socket.On(SocketIOEventTypes.Disconnect, (socket, packet, args) => {
			print("-------------------------------\ndisconnect:");
			isConnecting = false;
			isJoined = false;
		});
		Socket.On("reconnect", (socket, packet, args) => {
			print("-------------------------------\nreconnect:");
		});
		Socket.On(SocketIOEventTypes.Error, (socket, packet, args) => {
			print("-------------------------------\nerror:" + ((BestHTTP.SocketIO.Error)args[0]).ToString());
		});
		Socket.On("publish", (socket, packet, args) => {
			print("-------------------------------\npublish:" + ((Dictionary<string, object>)args[0])["value"]);
		});

		if (onFinish != null) { onFinish(); }
	}

	/// <summary>
	/// Highest stage reached: 3 after the opponent finished, 2 after it started, 1 once it joined,
	/// otherwise 0.
	/// </summary>
	static int GetProgress() {
		if (isDuelFinished) { return 3; }
		if (isDuelStarted) { return 2; }
		if (isOpponentJoined) { return 1; }
		return 0;
	}

	static string GetBattleInfo() {
		return Codec.Encode(ToJson(GameManager.playerVs.GetBattleInfo()));
	}

	/// <summary>
	/// Removes every handler, drops the socket and closes the manager. A later KnockDuel or
	/// JoinDuel reopens the manager through InitParty.
	/// </summary>
	static void Close() {
		Socket.Off();
		Socket = null;
		scManager.Close();
	}

	public static void RankingMatchInfo(Action onFinish = null, bool bIcon = true) {
		var p = new CRankingMatchInfo();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void RankingVs(Action onFinish = null, bool bIcon = true) {
		var p = new CRankingVs();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void RankingMatching(bool hot, int id = 0, Action onFinish = null, bool bIcon = true) {
		var p = new CRankingMatching(hot, id);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void EventMatching(int id, int rank = -1, bool hot = false, Action onFinish = null, bool bIcon = true) {
		var p = new CEventMatching(id, rank, hot);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void MissionMatching(int id, int rank, bool hot = false, Action onFinish = null, bool bIcon = true) {
		var p = new CMissionMatching(id, rank, hot);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void RankingMatch(bool up, Action onFinish = null, bool bIcon = true) {
		var p = new CMatch(up);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	/// <summary>
	/// EventMatch and MissionMatch send the same rankingMatch request with up set to false.
	/// </summary>
	public static void EventMatch(Action onFinish = null, bool bIcon = true) {
		RankingMatch(false, onFinish, bIcon);
	}

	public static void MissionMatch(Action onFinish = null, bool bIcon = true) {
		RankingMatch(false, onFinish, bIcon);
	}

	/// <summary>
	/// FriendMatch and SearchFriend send nothing and call onFinish immediately.
	/// </summary>
	public static void FriendMatch(Action onFinish = null, bool bIcon = true) {
		if (onFinish != null) { onFinish(); }
	}

	public static void PostResultVs(Action onFinish = null, bool bIcon = true) {
		var p = new ResultVs("vsResult", 0);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	/// <summary>
	/// Reuses the vsResult request but replaces the result that VersusManager computed with 5 on
	/// success and 1 otherwise.
	/// </summary>
	public static void PostResultMission(bool success, Action onFinish = null, bool bIcon = true) {
		var p = new ResultVs("vsResult", 0) { result = success ? 5 : 1 };
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void GetCandidates(Action onFinish = null, bool bIcon = true) {
		var p = new FriendCandidates();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void LoadFriends(Action onFinish = null, bool bIcon = true) {
		var p = new LoadFriend();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void SearchFriend(Action onFinish = null, bool bIcon = true) {
		if (onFinish != null) { onFinish(); }
	}

	public static void AskFriend(string id, Action onFinish = null, bool bIcon = true) {
		var p = new Ask(id);
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void FriendAskings(Action onFinish = null, bool bIcon = true) {
		var p = new Asking();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void AcceptFriend(string id, bool accept, Action onFinish = null, bool bIcon = true) {
		var p = new Accept(id, accept);
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void RemoveFriend(string id, Action onFinish = null, bool bIcon = true) {
		var p = new Remove(id);
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void FriendsInfo(Action onFinish = null, bool bIcon = true) {
		var p = new CFriendsInfo();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void RecoverVs(int type, Action onFinish = null, bool bIcon = true) {
		var p = new CRecoverVs(type);
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void SetAvatar(Action onFinish = null, bool bIcon = true) {
		var p = new CAvatar();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void SellEquip(int[] ids, Action onFinish = null, bool bIcon = true) {
		var p = new CSellEquip(ids);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void EnhanceEquip(int target, int[] materials, Action onFinish = null, bool bIcon = true) {
		var p = new Enhance(target, materials);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void GachaInfoVs(Action onFinish = null, bool bIcon = true) {
		var p = new CGachaInfoVs();
		Kick(p, true, p.GetSuccess(), bIcon, onFinish);
	}

	public static void GachaVs(int id, Action onFinish = null, bool bIcon = true) {
		var p = new CGachaVs(id);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void SaveWordsVs(Action onFinish = null, bool bIcon = true) {
		var p = new VsSaveWord();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void WordHisVs(Action onFinish = null, bool bIcon = true) {
		var p = new CWordHis();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void GetRecycleList(Action onFinish = null, bool bIcon = true) {
		var p = new RecycleList();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	public static void Recycle(int id, Action onFinish = null, bool bIcon = true) {
		var p = new CRecycle(id);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	private class ResultVs : Protocol {
		/// <summary>
		/// Reports a finished battle to api, either vsResult or duelResult. Every field below is
		/// captured from the player and VersusManager when the object is built, and Post serializes
		/// them in GetTransaction.
		/// </summary>
		public ResultVs(string api = "vsResult", int progress = 0) {
			this.api = api;
			this.progress = progress;
		}

		private string api;
		public int progress;

		public BattleInfoVs battleInfo = GameManager.playerVs.GetBattleInfoSub();
		public int AP = (int)GameManager.playerVs.AP;
		public int TP = (int)GameManager.playerVs.TP;
		public int HP = GameManager.playerVs.HitPoint;
		public int MaxHP = GameManager.playerVs.MaxHitPoint;
		public int result = VersusManager.GetResult();
		public string[] ngs = GameManager.playerVs.GetUnknownWords().ToArray();
		public int gem = VersusManager.GetUsedGems();
		public string theme = QuestManager.FirstTheme.ToString();
		public int EP = GameManager.playerVs.ExHitPoint;
		public int ST = GameManager.playerVs.GetStrength();
		public int CST = GameManager.playerVs.Companion != null ? GameManager.playerVs.Companion.GetStrength() : 0;
		public string name = VersusManager.GetCurrentBattleGradeName();
		public int[] wFrames = GameManager.playerVs.GetKnownFrames().ToArray();
		public int[] nWords = GameManager.playerVs.GetKnownNWords().ToArray();
		public DateTime sTime = VersusManager.startTime;
		public DateTime eTime = VersusManager.endTime;
		public int EHP = GameManager.enemyVs.HitPoint;

		public class Response : ResponseBase {
			public Status status;
			public Items items;
			public StatusVs statusVs;
			public int[] ids;
			public BattleReward[] rewards;
			public EventManager.EventProgress evProgress;
			public string message;
			public int nextBp;
			public string reward;
		}

		/// <summary>
		/// Applies the reply in order: status, item diff into diffItems, versus status and the
		/// equip diff into diffEquips, new eids, and rewards with their word lists. It then clears
		/// per-battle usage and the suspended match, and copies event progress into every local
		/// event with the same league.
		/// </summary>
		private static Action<Response> success = response => {
			response.status.Sync();
			response.items.DifferentialSync();
			response.statusVs.Sync();
			
			newObtainedEids = response.ids == null ? new List<int>() : response.ids.ToList();
			battleRewards = response.rewards;
			if (battleRewards != null) { foreach (BattleReward reward in battleRewards) { reward.SetWords(); } }

			VersusManager.ClearUsed();
			SuspendedEventId = SuspendedMatchingCnt = 0;
			message = response.message;
			
			if (response.evProgress != null) {
				foreach (var p in EventManager.GetEventProgresses().Where(p => p.leagueId == response.evProgress.leagueId)) {
					p.progress = response.evProgress.progress;
					p.cleared = response.evProgress.cleared;
					p.wins = response.evProgress.wins;
					p.loses = response.evProgress.loses;
					p.battles = response.evProgress.battles;
				}
			}
			
			if (response.nextBp != 0) {
				nextBp = response.nextBp;
			}
			
			if (response.reward != null) {
				nextBpReward = FromJson<Reward>(response.reward);
			}
		};

		/// <summary>
		/// Only on systems reporting iPhone or Android. For each pair of consecutive words it
		/// computes frames per second from the rendered-frame and time gaps and counts the pairs
		/// above 58. A frame gap of 30 over 500 ms is 60 fps and counts, while 20 over 500 ms is 40
		/// and does not. A zero time gap with frames elapsed gives infinity and counts. More than
		/// three such pairs returns true.
		/// </summary>
		bool IsCheat() {
			if (SystemInfo.operatingSystem.StartsWith("iPhone") || SystemInfo.operatingSystem.StartsWith("Android")) {
				if (wFrames.Count() < 2) { return false; }
				
				int longStroke = 0;
				for (int wIdx = 1; wIdx < wFrames.Count(); wIdx++) {
					int frameSpan = wFrames[wIdx] - wFrames[wIdx - 1];
					int timeSpanMs = battleInfo.wTimes[wIdx] - battleInfo.wTimes[wIdx - 1];
					float fps = (float)frameSpan / (float)timeSpanMs * 1000f;
					// 通常入力時のfpsは58～60。
					if (fps > 58f) {
						++longStroke;
					}
				}

				// なめらかスライド入力3回まで許可。
				return (longStroke > 3);
			}

			return false;
		}

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() {
			// The dialog's button exits the app, but execution continues and the result is still
			// posted.
			if (IsCheat()) {
				// 描画フレーム操作はチート
				MessageDialog.Open(
					"dlgErrorCriticalError",
					BootUtil.AppExit,
					null, null, false);
			}

			// The gem and item baselines are reset just before sending.
			VersusManager.SetInitGems(GameManager.playerVs.GetGems());
			VersusManager.SetInitItems();
			
			return Post(api, this);
		}
	}

	private class CRankingVs : Protocol {
		public class Response : ResponseBase {
			public FriendInfoVs[] ranks;
			public StatusVs statusVs;
		}

		private static Action<Response> success = response => {
			VersusManager.SetRanking(CreateFriends(response.ranks));

			response.statusVs.Sync();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("vsRanking", this); }
	}


	/// <summary>
	/// The reward string is parsed unconditionally, unlike ResultVs, which checks it for null
	/// first.
	/// </summary>
	private class CRankingMatchInfo : Protocol {
		public class Response : ResponseBase {
			public int bp;
			public int nextBp;
			public string reward;
		}

		private static Action<Response> success = response =>
		{
			GameManager.playerVs.battlePoint.value = response.bp;
			nextBp = response.nextBp;
			nextBpReward = FromJson<Reward>(response.reward);
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("rankingMatchInfo", this); }
	}

	// マッチ要求
	private class CRankingMatching : Protocol {
		public bool hot;
		public int id;
		public EventManager.EventProgress[] evProgresses;

		public int ver = GameManager.dicVersion;
		public int amount = (int)GameManager.player.status.gems;
		public int coin = (int)GameManager.player.status.coins;
		public int medal = GameManager.playerVs.GetVsCoins();
		public DateTime dateTime = DateTime.Now;

		public CRankingMatching(bool hot, int id) {
			this.hot = hot;
			this.id = id;
			// Sends the progress of every event along with the match request.
			this.evProgresses = EventManager.GetEventProgresses();
		}

		public class Response : ResponseBase {
			public BattleInfoVs battleInfo;
			public Status status;
			public StatusVs statusVs;
			public FriendInfoVs[] candidates;
			public CandInfo[] candInfos;
		}

		private static Action<Response> success = response => {
			response.status.SyncGems();
			response.status.SyncCoins();
			response.statusVs.Sync();

			// Battle ticks are set before the enemy is built from the same battle info.
			VersusManager.SetupBattleTicks(response.battleInfo.ticks);
			GameManager.enemyVs = CreateEnemy(response.battleInfo);
			
			FriendManager.SetCandidates(CreateFriends(response.candidates), response.candInfos);
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("rankingMatching", this); }
	}

	// マッチ要求
	private class CEventMatching : Protocol {
		public int id;
		public int rank;
		public bool hot;
		public string name;
		public EventManager.EventProgress evProgress;
		public int ver = GameManager.dicVersion;
		public int amount = (int)GameManager.player.status.gems;
		public int coin = (int)GameManager.player.status.coins;
		public int medal = GameManager.playerVs.GetVsCoins();
		public DateTime dateTime = DateTime.Now;

		public CEventMatching(int id, int rank, bool hot) {
			this.id = id;
			this.rank = rank;
			this.hot = hot;
			this.name = EventManager.GetEventName(id);
			this.evProgress = EventManager.GetEventProgress(id);
		}

		public class Response : ResponseBase {
			public int hp;
			public BattleInfoVs battleInfo;
			public StatusVs statusVs;
			public FriendInfoVs[] candidates;
			public CandInfo[] candInfos;
		}

		private static Action<Response> success = response => {
            response.statusVs.Sync();

			VersusManager.SetupBattleTicks(response.battleInfo.ticks);
			PlayerVs candidate = CreateEnemy(response.battleInfo);
			// A positive hp means the enemy starts wounded. With a full 1000 and hp 700, the
			// initial damage is 300; hp 0 means no damage.
			candidate.SetInitialDamage(response.hp > 0 ? candidate.GetHitPoint() - response.hp : 0);
			GameManager.enemyVs = candidate;

			FriendManager.SetCandidates(CreateFriends(response.candidates), response.candInfos);
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("eventMatching", this); }
	}

	// ミッションマッチ要求
	private class CMissionMatching : Protocol {
		public int id;
		public int rank;
		public bool hot;
		public string name;
		public EventManager.EventProgress evProgress;
		public int ver = GameManager.dicVersion;
		public int amount = (int)GameManager.player.status.gems;
		public int coin = (int)GameManager.player.status.coins;
		public int medal = GameManager.playerVs.GetVsCoins();
		public DateTime dateTime = DateTime.Now;

		public CMissionMatching(int id, int rank, bool hot) {
			this.id = id;
			this.rank = rank;
			this.hot = hot;
			this.name = EventManager.GetEventName(id);
			this.evProgress = EventManager.GetEventProgress(id);
		}

		public class Response : ResponseBase {
			public BattleInfoVs battleInfo;
			public StatusVs statusVs;
			public FriendInfoVs[] candidates;
			public CandInfo[] candInfos;
		}

		private static Action<Response> success = response => {
            response.statusVs.Sync();
			
			VersusManager.SetupBattleTicks(response.battleInfo.ticks);
			GameManager.enemyVs = CreateEnemy(response.battleInfo);
			
			FriendManager.SetCandidates(CreateFriends(response.candidates), response.candInfos);
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("missionMatching", this); }
	}

	// マッチング
	private class CMatch : Protocol {
		/// <summary>
		/// The companion's server id and the current avatar travel with the request. The reply
		/// fills the companion's word book and the system word book, empty when sysWords is absent,
		/// before syncing status.
		/// </summary>
		public CMatch(bool up) {
			this.up = up;
		}

		public bool up;
		public string friend = GameManager.playerVs.Companion == null ? null : GameManager.playerVs.Companion.serverId;
		public int avatar = GameManager.playerVs.currentAvatar;

		public class Response : ResponseBase {
			public uint[] words;
			public StatusVs statusVs;
			public uint[] sysWords;
		}

		private static Action<Response> success = response => {
			if (GameManager.playerVs.Companion != null) {
				GameManager.playerVs.Companion.SetWordBook(new WordBook(response.words));
			}
			GameManager.playerVs.SystemWordBook = new WordBook(response.sysWords ?? new uint[]{});
			response.statusVs.Sync();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("rankingMatch", this); }
	}

	// フレンド一覧
	private class LoadFriend : Protocol {
		public class Response : ResponseBase {
			public FriendInfoVs[] friends;
		}

		private static Action<Response> success = response => {
			FriendManager.SetFriends(CreateFriends(response.friends));
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("friendList", this); }
	}

	private class FriendCandidates : Protocol {
		public class Response : ResponseBase {
			public FriendInfoVs[] candidates;
			public CandInfo[] candInfos;
		}

		private static Action<Response> success = response => {
			FriendManager.SetCandidates(CreateFriends(response.candidates), response.candInfos);
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("friendCandidates", this); }
	}

	/// <summary>
	/// GetSuccess returns Action&lt;ResponseBase&gt;, so Kick decodes only the result code and
	/// nothing is applied on success.
	/// </summary>
	private class Ask : Protocol {
		public Ask(string id) {
			this.id = id;
		}

		public string id;

		public Action<ResponseBase> GetSuccess() { return null; }
		public override Transaction GetTransaction() { return Post ("friendAsk", this); }
	}

	private class Asking : Protocol {
		public class Response : ResponseBase {
			public FriendInfoVs[] friends;
		}
		
		private static Action<Response> success = response => {
			FriendManager.SetAskings(CreateFriends(response.friends));
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("friendAskList", this); }
	}

	private class CFriendsInfo : Protocol {
		public class Response : ResponseBase {
			public FriendInfoVs[] friends;
			public FriendInfoVs[] askings;
		}

		private static Action<Response> success = response => {
			FriendManager.SetFriends(CreateFriends(response.friends));
			FriendManager.SetAskings(CreateFriends(response.askings));
		};
		
		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("friendListAll", this); }
	}

	private class Accept : Protocol {
		public Accept(string id, bool accept) {
			this.friend = id;
			this.accept = accept;
		}

		public string friend;
		public bool accept;

		public class Response : ResponseBase {
			public FriendInfoVs[] friends;
		}

		/// <summary>
		/// The accept reply carries the remaining asking list, not the friend list.
		/// </summary>
		private static Action<Response> success = response => {
			FriendManager.SetAskings(CreateFriends(response.friends));
		};
		
		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("friendAccept", this); }
	}

	private class Remove : Protocol {
		public Remove(string id) {
			this.friend = id;
		}
		
		public string friend;
		
		public class Response : ResponseBase {
			public FriendInfoVs[] friends;
		}

		private static Action<Response> success = response => {
			FriendManager.SetFriends(CreateFriends(response.friends));
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("friendRemove", this); }
	}

	private class VsSaveWord : Protocol {
		/// <summary>
		/// Each word book's readings are converted to dictionary ids. The titles array follows the
		/// same book order.
		/// </summary>
		public uint[][] words2 = GameManager.playerVs.GetWordBooks().Select(words => words.ToArray().Select(yomi => Dictionary.GetId(yomi)).ToArray()).ToArray();
		public string[] titles = GameManager.playerVs.GetWordBookTitles();

		public Action<ResponseBase> GetSuccess() { return null; }
		public override Transaction GetTransaction() { return Post("vsSaveWord", this); }
	}

	private class VsLoadWord : Protocol {
		public class Response : ResponseBase {
			public Dictionary<string, int>[] words3;
			public string[] wbTitles;
		}

		private static Action<Response> success = response => {
			words3 = response.words3;
			wbTitles = response.wbTitles;
			SetupWordBook();
		};
		
		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("vsLoadWord", this); }
	}
	private class CWordHis : Protocol {
		public class Response : ResponseBase {
			public uint[] histories;
			public Dictionary<string, int>[] words3;
			public string[] wbTitles;
		}

		/// <summary>
		/// Same as SetupHistory plus SetupWordBook, but fed directly from this reply.
		/// </summary>
		private static Action<Response> success = response => {
			GameManager.WordHistoryVs.Init(response.histories.Select(id => new GameManager.WordHistory(Dictionary.GetYomi(id))));
			GameManager.playerVs.HistoryBook = new WordBook(GameManager.WordHistoryVs.GetHistories().Select(his => his.yomi));
			words3 = response.words3;
			wbTitles = response.wbTitles;
			SetupWordBook();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("vsWordHis", this); }
	}

	public class GachaInfo {
		public int id;
		public string name;
		public int expenseType;
		public int expenseCost;
		public string image;
		public string target;
		public int sort;
	}
	
	private class CGachaInfoVs : Protocol {
		public class Response : ResponseBase {
			public GachaInfo[] infos;
		}

		private static Action<Response> success = response => {
			// Both the gacha info and the gacha draw replies replace this list.
			gachaInfos = response.infos;
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("vsGachaInfo", this); }
	}

	private class CGachaVs : Protocol {
		public CGachaVs(int id) {
			this.id = id;
		}
		
		public int id;
		public int amount = (int)GameManager.player.status.gems;
		public int coin = (int)GameManager.player.status.coins;
		
		public class Response : ResponseBase {
			public GachaInfo[] infos;
			public Status status;
			public Items items;
			public StatusVs statusVs;
			public int[] ids;
		}

		/// <summary>
		/// A draw syncs status, then the item diff and the versus status, so GetGachaItems and
		/// GetGachaEquips describe this draw.
		/// </summary>
		private static Action<Response> success = response => {
			gachaInfos = response.infos;

			response.status.Sync();
			response.items.DifferentialSync();
			response.statusVs.Sync();

			newObtainedEids = response.ids == null ? new List<int>() : response.ids.ToList();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("vsGacha", this); }
	}

	private class CRecoverVs : Protocol {
		public CRecoverVs(int type) {
			this.type = type;
		}

		public int type;
		public int amount = (int)GameManager.player.status.gems;
		
		public class Response : ResponseBase {
			public Status status;
			public Items items;
			public StatusVs statusVs;
		}

		private static Action<Response> success = response => {
			response.status.Sync();
			// A full item sync replaces the local inventory, unlike DifferentialSync, which
			// records gains.
			response.items.Sync();
			response.statusVs.Sync();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("vsRecover", this); }
	}

	private class CAvatar : Protocol {
		public int avatar = GameManager.playerVs.currentAvatar;
		public PlayerVs.AvatarParam[] avatars = GameManager.playerVs.Avatars.Select(a => a.GetAsParam()).ToArray();
		public int amount = (int)GameManager.player.status.gems;
		
		public class Response : ResponseBase {
			public Status status;
			public StatusVs statusVs;
		}

		private static Action<Response> success = response => {
			response.status.Sync();
			response.statusVs.Sync();

			// Changing the avatar clears the suspended matching count but keeps SuspendedEventId.
			SuspendedMatchingCnt = 0;
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("avatar", this); }
	}

	private class CSellEquip : Protocol {
		public CSellEquip(int[] ids) {
			equips = ids;
		}

		public int[] equips;

		public class Response : ResponseBase {
			public Status status;
			public StatusVs statusVs;
		}
		
		private static Action<Response> success = response => {
			response.status.Sync();
			response.statusVs.Sync();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("sellEquip", this); }
	}

	private class Enhance : Protocol {
		public Enhance(int target, int[] materials) {
			this.target = target;
			this.materials = materials;
		}
		
		public int target;
		public int coin = (int)GameManager.player.status.coins;
		public int[] materials;
		
		public class Response : ResponseBase {
			public Status status;
			public StatusVs statusVs;
		}

		private static Action<Response> success = response => {
			response.status.Sync();
			response.statusVs.Sync();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("enhanceEquip", this); }
	}

	public class RecycleItemTmp
	{
		public int id;
		public string itemList;
		public string description;
		public int pts;
		public int sort;
	}

	private class RecycleList : Protocol {
		public class Response : ResponseBase {
			public RecycleItemTmp[] recycle;
		}

		/// <summary>
		/// Every entry's itemList string is parsed into a RecycleItem.
		/// </summary>
		private static Action<Response> success = response => {
			recycleItems = response.recycle.Select(r => new RecycleItem(r)).ToArray();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("recycleList", this); }
	}

	private class CRecycle : Protocol {
		public CRecycle(int id) {
			this.id = id;
		}
		
		public int id;
		/// <summary>
		/// Sends the current recycle points; the reply returns the refreshed list along with the
		/// status.
		/// </summary>
		public int rp = GameManager.playerVs.RecyclePoint;

		public class Response : ResponseBase {
			public Status status;
			public StatusVs statusVs;
			public RecycleItemTmp[] recycle;
		}
		
		private static Action<Response> success = response => {
			response.status.Sync();
			response.statusVs.Sync();
			recycleItems = response.recycle.Select(r => new RecycleItem(r)).ToArray();
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("recycle", this); }
	}

	private class CInviteFriend : Protocol {
		public class Response : ResponseBase {
			public string code;
		}

		private static Action<Response> success = response => {
			// The invite code is stored in encodedUid for GetCode.
			encodedUid = response.code;
		};

		public Action<Response> GetSuccess() { return success; }
		public override Transaction GetTransaction() { return Post("inviteFriend", this); }
	}
	
	public static void InviteFriend(Action onFinish = null, bool bIcon = true) {
		var p = new CInviteFriend();
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}
	
	/// <summary>
	/// Maps socket error strings to codes in the shared errorCode, closes the socket and passes the
	/// code to onError. An unknown string leaves errorCode as it was, yet still closes and reports.
	/// </summary>
	static void errorHandler(string name, Action<int> onError, Socket socket, Packet packet, params object[] args) {
		print(string.Format("-------------------------------\n{0}: {1}", name, args[0]));
		switch ((string)args[0]) {
		case "no room":
			errorCode = 6042;
			break;
		case "room full":
			errorCode = 6043;
			break;
		default:
			print("Unknown Error: " + (string)args[0]);
			break;
		}
		Close();
		if (onError != null) { onError(errorCode); }
	}
	
	private class CInviteFriendCode : Protocol {
		public string code;
		public CInviteFriendCode(string code) {
			this.code = code;
		}

		public Action<ResponseBase> GetSuccess() { return null; }
		public override Transaction GetTransaction() { return Post("inviteFriendCode", this); }
	}
	
	public static void InviteFriendCode(string code, Action onFinish = null, bool bIcon = true) {
		var p = new CInviteFriendCode(code);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	private class CInviteFriendConfirm : Protocol {
		public string code;
		public CInviteFriendConfirm(string code) {
			this.code = code;
		}

		public class Response : ResponseBase {
			public FriendInfoVs friend;
		}
		/// <summary>
		/// The friend from the confirmed invite becomes a single candidate.
		/// </summary>
		private static Action<Response> success = response => { FriendManager.SetCandidate(CreateFriend(response.friend)); };
		public Action<Response> GetSuccess() { return success; }

		public override Transaction GetTransaction() { return Post("inviteFriendConfirm", this); }
	}
	
	public static void InviteFriendConfirm(string code, Action onFinish = null, bool bIcon = true) {
		var p = new CInviteFriendConfirm(code);
		Kick(p, false, p.GetSuccess(), bIcon, onFinish);
	}

	private class CModifyMission : Protocol {
		public int id;
		public CModifyMission(int id) {
			this.id = id;
		}

		public Action<ResponseBase> GetSuccess() { return null; }
		public override Transaction GetTransaction() { return Post("missionProgress", this); }
	}


	// =========================================================================
	//  内部処理
	// ---------------------------------------------------------------------------
	private class ResponseBase {
		/// <summary>
		/// Every reply carries result, so even a bare ResponseBase tells success from failure.
		/// </summary>
		public Protocol.Result result;
		
		// returns whether sync process was successfully executed
		public bool Sync<T>(T response, Action<T> success = null, Func<T, bool> error = null) {
			// Code 0 runs the success callback and returns true. Otherwise the error callback
			// decides, but PostProcess passes none, so any non-zero code goes to
			// HandleResponseError.
			if (result.Succeeded()) {
				if (success != null) { success(response); }
				return true;
			} else {
				if (error != null) { return error(response); }
			}

			return false;
		}
	}

	private abstract class Protocol {
		/// <summary>
		/// These base fields are serialized with every request. Their initializers run when the
		/// subclass is constructed, so sid and asset are snapshots taken at that moment.
		/// </summary>
		public bool not_accept;
		public bool no_response;
		public int delay;
		public int asset = GameManager.assetBundleVersion;
		public int result_code = -1;
		public string sid = GetSessionKey();

		public abstract Transaction GetTransaction();

		public class Result {
			public int code;
			public string msg;

			public bool Succeeded() {
				return code == 0;
			}
		}
	}
	//

	static PlayerVs CreateEnemy(BattleInfoVs info) {
		// Builds an opponent PlayerVs through the normal StatusVs.Sync path from a hand-filled
		// status. A companion, when named, gets league 9 and its own status. Then the enemy's
		// words and item uses are replayed in order, and its known words, word books and equips
		// are set.
		PlayerVs enemy = new PlayerVs(false);
		
		enemy.name = info.name;

		StatusVs statusVs = new StatusVs();
		statusVs.league = info.league;
		statusVs.eqs = info.GetEquips();
		statusVs.avatars = info.GetAvatars();
		statusVs.maxSubEquip = info.avatarEquip.GetSubEquipFalgs();
		statusVs.maxAppearance = info.avatarEquip.GetAppearanceEquipFalgs();
		statusVs.classId = info.classId;
		statusVs.gradeId = info.gradeId;
		statusVs.Sync(enemy);

		if (info.wbTitle != null) { enemy.GetWordBook().Title = info.wbTitle; }

		if (info.companionName != null)
		{
			var c = new PlayerVs(false);
			c.name = info.companionName;
			
			statusVs = new StatusVs();
			statusVs.league = 9;
			statusVs.eqs = info.GetCompanionEquips();
			statusVs.avatars = info.GetCompanionAvatars();
			statusVs.maxSubEquip = info.companionAvatarEquip.GetSubEquipFalgs();
			statusVs.maxAppearance = info.companionAvatarEquip.GetAppearanceEquipFalgs();
			statusVs.Sync(c);

			enemy.SetCompanion(c);
		}
		
		// wTimes and fWords are indexed by the same i as words, and iTimes by the same i as items.
		for (int i = 0; i < info.words.Length; ++i) {
			enemy.Said(info.words[i], info.wTimes[i], info.fWords[i]);
		}

		for (int i = 0; i < info.items.Length; ++i) {
			enemy.AddUsedItem(info.items[i], info.iTimes[i]);
		}
		
		enemy.SetKnownFWords(info.fWords.ToList());

		if (info.weakBooks != null) {
			foreach (var weakBook in info.weakBooks) {
				// Each weakBooks entry starts with a word book id followed by word ids: [4, 10,
				// 11] means book 4 with words 10 and 11.
				enemy.AddWeakWords(EquipmentManager.GetWordBook(weakBook[0]), weakBook.Skip(1).ToArray());
			}
		}
		if (info.weakWords != null) {
			enemy.AddWeakWords(info.weakWords);
		}

		if (info.weakEqs != null) {
			enemy.AddWeakEquips(info.weakEqs);
		}

		return enemy;
	}

	static PlayerVs CreateFriend(FriendInfoVs info) {
		// A friend keeps its server id, which CMatch later sends as the companion id.
		PlayerVs friend = new PlayerVs(false) { name = info.name, serverId = info.id };

		StatusVs statusVs = new StatusVs() {
			league = info.league,
			eqs = info.GetEquips(),
			avatars = info.GetAvatars(),
			maxSubEquip = info.avatarEquip.GetSubEquipFalgs(),
			maxAppearance = info.avatarEquip.GetAppearanceEquipFalgs(),
			rank = info.rank,
			bp = info.bp,
			classId = info.classId,
			gradeId = info.gradeId
		};
		statusVs.Sync(friend);
		
		friend.LastAccess = info.lastAccess;

		friend.SetTrends(info.trends);

		// The title is set after Sync, which guarantees the friend has a word book.
		friend.GetWordBook().Title = info.wbTitle;
		return friend;
	}

	static List<PlayerVs> CreateFriends(IEnumerable<FriendInfoVs> infos) {
		// One PlayerVs per entry, in the same order.
		return infos.Select(info => CreateFriend(info)).ToList();
	}

	public static GachaInfo[] GetGachaInfos ()
	{
		return gachaInfos;
	}

	static GachaInfo[] gachaInfos;

	static void Ungzip(Transaction transaction, out string text, out byte[] bytes) {
		// Decompresses the WWW body in 2048-byte chunks into memory. On the encoded path,
		// DecodeResponse uses the bytes output.
		MemoryStream compressed = new MemoryStream(transaction.www.bytes);
		MemoryStream decompressed = new MemoryStream();
		GZipStream unzip = new GZipStream(compressed, CompressionMode.Decompress);

		byte[] buffer = new byte[2048];
		int size;
		while ((size = unzip.Read(buffer, 0, buffer.Length)) > 0)
		{
			decompressed.Write(buffer, 0, size);
		}
		
		text = decompressed.ToString();
		bytes = decompressed.ToArray();
		
		compressed.Close();
		decompressed.Close();
		unzip.Close();
	}
	
	static TResponse DecodeResponse<TResponse>(Transaction transaction) where TResponse : ResponseBase, new() {
		string receivedText;
		byte[] receivedBytes;
		
		// WWW replies may arrive gzip-encoded, as requested by the Accept-Encoding header.
		// BestHTTP replies are read from its response data directly.
		if (transaction.www != null) {
			string encoding;
			transaction.www.responseHeaders.TryGetValue("CONTENT-ENCODING", out encoding);
			
			if (encoding == "gzip") {
				Ungzip(transaction, out receivedText, out receivedBytes);
			} else {
				receivedText = transaction.www.text;
				receivedBytes = transaction.www.bytes;
			}
		} else {
			receivedText = transaction.HttpResponse.DataAsText;
			receivedBytes = transaction.HttpResponse.Data;
		}

		// 結果処理
		try {
			// Raw-text replies are URL-escaped before being embedded, so quotes and line breaks
			// cannot break the synthetic JSON. GemInfo unescapes the text afterwards.
			if (RawTextApIs.Any(api => transaction.GetUri().Contains(api))) {
				receivedText = "{\"text\":\"" + WWW.EscapeURL(receivedText) + "\",\"result\":{\"code\":0,\"msg\":\"\"}}";
			} else {
				// Reverses ConvertToBytes: the bytes are read as UTF-16 big-endian, then
				// Codec-decoded into JSON.
				receivedText = Codec.Decode(Encoding.BigEndianUnicode.GetString(receivedBytes));
			}

			if (HOST.StartsWith("sample-dev")) { print(receivedText); }
			if (HOST.StartsWith("vs-sample-dev")) { print(receivedText); }
			lastReceived = receivedText;

			TResponse response = FromJson<TResponse>(receivedText);
			// Stored so TimeOut can read the result code when choosing the busy dialog.
			transaction.response = response;
			return response;
		} catch (Exception e) {
			print ("JSON decode err:" + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Records the code, runs a registered handler if there is one, and otherwise picks a built-in
	/// reaction. Returning true means the error is settled, so TimeOut ends without its retry
	/// dialog. Returning false sends TimeOut to its retry dialogs. Setting hasErrorOccurred delays
	/// onFinish until the dialog resets it.
	/// </summary>
	static bool HandleResponseError<TResponse>(Transaction transaction, TResponse response) where TResponse : ResponseBase {
		errorCode = response.result.code;
		if (HOST.StartsWith("sample-dev")) { print(response.result.msg); }
		
		Action onErrorAction;
		if (ErrorHandlers.TryGetValue(errorCode, out onErrorAction)) {
			onErrorAction();
			hasErrorOccurred = true;
			return true;
		}
		
		switch (errorCode) {
			case 1004:
				MessageDialog.Open("dlgNameEngaged", ResetError, null, new string[] { GameManager.player.GetName() }, false);
				hasErrorOccurred = true;
				return true;
			case 1007:
				MessageDialog.Open("dlgErrorPlayDataTakeover", ResetError, null, null, false);
				hasErrorOccurred = true;
				return true;
			// These codes end the call quietly and let onFinish run. errorCode stays non-zero, so
			// actions wrapped with OnSuccess still do not run.
			case 1404: case 1405:
				// 無視しても良い エラー
				hasErrorOccurred = false;
				return true;
			// Takes 5 gems locally and ends the call without a dialog; the flag stays as the send
			// left it.
			case 2001:
				GameManager.player.status.gems -= 5;
				return true;
			case 2302:
				MessageDialog.Open("dlgMaintenanceSlot", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3006:
				MessageDialog.Open("dlgMaintenanceRanking", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3709:case 3203:
				MessageDialog.Open("dlgErrorEntryCodeInput", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3705:case 3204:
				MessageDialog.Open("dlgErrorEntryCodeUsed", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3704:case 3205:
				MessageDialog.Open("dlgErrorEntryCodeReceived", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3703:case 3206:
				MessageDialog.Open("dlgErrorEntryCodeExpiration", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3701:case 3601:
				MessageDialog.Open("dlgErrorInviteCodeServerStop", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3603:
				MessageDialog.Open("dlgErrorInviteCodeMax", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3706:
				MessageDialog.Open("dlgErrorInviteCodeNotApply", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3708:
				MessageDialog.Open("dlgErrorInviteCodeSelfCode", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3903:
				MessageDialog.Open("dlgErrorExpiredPassword", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 3904:
				MessageDialog.Open("dlgErrorNoPlayData", null, null, null, false);
				hasErrorOccurred = true;
				return true;
			case 4102:
				MessageDialog.Open(
					"dlgErrorPlayDataTakeover",
					() => { SceneManager.GoToBoot(); },
					null, new [] { response.result.msg }, false);
				hasErrorOccurred = true;
				return true;
			// Treated like a load that returned nothing.
			case 4602:
				value = null;
				hasErrorOccurred = false;
				return true;
			case ERROR_SESSION_KEY:
				MessageDialog.Open(
					"dlgErrorCriticalError",
					() => { SceneManager.GoToBoot(); },
					null, null, false);
				hasErrorOccurred = true;
				return true;
			case ERROR_APP_VER:
				MessageDialog.Open(
					"dlgErrorVersion",
					() => {
						Application.OpenURL(response.result.msg);
						SceneManager.GoToBoot();
					},
					null, null, false);
				hasErrorOccurred = true;
				return true;
			case ERROR_MAINTENANCE:
				MessageDialog.Open(
					"dlgMaintenanceNotice",
					() => {
						SceneManager.GoToBoot();
					},
					null, new [] { response.result.msg }, false);
				hasErrorOccurred = true;
				return true;
			// Left unresolved so TimeOut shows its busy dialog with a retry.
			case ERROR_SERVER_BUSY:
				hasErrorOccurred = true;
				return false;
			// A new uuid is generated before TimeOut offers a resend, so the retry goes out under
			// a different uuid.
			case ERROR_DB_BUSY:
				hasErrorOccurred = true;
				transaction.GenerateUuid ();
				return false;
			case ERROR_REVIEW_VER:
				// レビュー用ドメインに切り替えて再送信
				URI = response.result.msg + "/{0}?uuid={1}";
				transaction.GenerateUuid ();
				transaction.StartHttp();
				return true;
			case ERROR_NEW_ASSET:
				MessageDialog.Open("dlgNewAssetbundle", BootUtil.AppExit, null, null, false);
				hasErrorOccurred = true;
				return true;
			case ERROR_NEW_DIC:
				MessageDialog.Open("dlgNewWordData", BootUtil.AppExit, null, null, false);
				hasErrorOccurred = true;
				return true;
			default:
				// The server message is suppressed on hosts with that prefix. It is split on ':'
				// into a title and a body. For "Title:detail:more", the title becomes "エラー：Title"
				// and the body "code:<n>\n\ndetail:more". A message without ':' gets no title and
				// is used whole as the body.
				string message = HOST.StartsWith("sample-prod") ? string.Empty: response.result.msg;
				var errorComponents = message.Split(':');
				MessageDialog.OneButton(
					string.Format(
						"エラー：{0}", errorComponents.Length == 1 ? string.Empty : errorComponents[0]),
					string.Format(
						"code:{1}\n\n{0}", 
						errorComponents.Length == 1 ? errorComponents[0] : errorComponents.Skip(2).Aggregate(errorComponents[1], (s, s1) => s + ":" + s1),
						errorCode
					),
					"OK", null);
				hasErrorOccurred = true;
				return true;
		}
	}

	/// <summary>
	/// Clears isCommunicating first. With a clean transport it decodes the reply: success sets
	/// errorCode to 0 and returns true, and a failure code goes to HandleResponseError. A transport
	/// error or an undecodable reply falls through to the timeout check, which may set
	/// ERROR_TIMEOUT, and returns false so TimeOut can retry.
	/// </summary>
	static bool PostProcess<TResponse>(Transaction transaction, Action<TResponse> syncSuccess = null) where TResponse : ResponseBase, new() {
		isCommunicating = false;
		
		if (!transaction.HasErrorOccurred()) {
			var response = DecodeResponse<TResponse>(transaction);

			if (response != null) {
				if (response.Sync(response, syncSuccess)) {
					errorCode = 0;
					return true;
				} else {
					return HandleResponseError(transaction, response);
				}
			} else {
				hasErrorOccurred = true;
			}
		}
		
		if (transaction.IsTimeout()) {
			print ("NetworkError:TimeOut");
			hasErrorOccurred = true;
			errorCode = ERROR_TIMEOUT;
		} else {
			print ("NetworkError:" + transaction.GetErrorMsg());
		}
		
		return false;
	}

	/// <summary>
	/// Shared success path of create and login. It applies the name, status, full item list and
	/// campaign flag, and stores the session key that later protocols send. It also records
	/// dictionary and asset locations, keeps the word data for SetupWordBook and SetupHistory, and
	/// prepares the duel socket manager when a URL is given.
	/// </summary>
	static Action<CommonResponse> GetCommonSuccess() {
		return (CommonResponse res) => {
			GameManager.player.name = GameManager.playerVs.name = res.name;
			// The stored name is rewritten only when it differs.
			if (GameManager.PrefsGetString("PlayerName", string.Empty) != res.name) {
				GameManager.PrefsSet("PlayerName", res.name);
			}
			
			// データの同期
			res.status.Sync();
			res.statusVs.Sync();
			res.items.Sync();
			
			GameManager.player.ResetHitPoint();
			
			isCampaigning = res.campaign;
			
			if (HOST.StartsWith("sample-dev")) { print(res.uid); }
			if (res.uid != null) {
				GameManager.player.uid = res.uid;
			}
			headers["SESSION_KEY"] = res.sid;
			GameManager.player.supportId = res.supportId;

			res.dictionary.Sync((ver, url) => { GameManager.dicVersion = ver; GameManager.dictionaryUrl = url; });
			words3 = res.words3;
			wbTitles = res.wbTitles;
			histories = res.histories;
			// suspend is a pair: [0] the event id and [1] the matching count.
			if (res.suspend != null) {
				SuspendedEventId = res.suspend[0];
				SuspendedMatchingCnt = res.suspend[1];
			}
			
			res.asset.Sync((ver, url) => { NewAssetBundleVersion = ver; NewAssetBundleUrl = url; });
			
			// All diff keys are written to prefs before EquipmentManager is re-initialized, so it
			// sees every new value.
			if (res.diff != null) {
				foreach (string key in res.diff.Keys) {
					GameManager.PrefsSet(key, res.diff[key]);
				}
				EquipmentManager.Init();
			}

			if (res.duelUrl != null) {
				NetworkManager.InitDuel(res.duelUrl);
			}
		};
	}

	//--------------------------------------------------------------------------
	//

	private class CommonResponse : ResponseBase {
		public Status status;
		public StatusVs statusVs;
		public Items items;
		public string uid;
		public string sid;
		public string name;
		public bool campaign;
		public string supportId;
		
		public AssetInfo dictionary;
		public Dictionary<string, int>[] words3;
		public string[] wbTitles;
		public uint[] histories;
		public int[] suspend;
		public AssetInfo asset;

		public Dictionary<string, string> diff;

		public string duelUrl;
	}
	
	private class AssetInfo {
		public int ver;
		public string url;
		
		/// <summary>
		/// Hands the version and URL to the caller's setter; used for both the dictionary and the
		/// asset bundle location.
		/// </summary>
		public void Sync(Action<int, string> action) {
			action(ver, url);
		}
	}

	// アカウント作成
	public enum NameCheckResult {
		Ok = 0,
		Duplicated = 1,
		Unavailable = 2,
	}

	public enum PreRegistrationResult {
		Ok = 0,
		AlreadyUsed = 1,
		Invalid = 2,
		Maintenance = 3, // ご指定のシリアルキーはメンテナンス中です
		Busy = 4, // 接続が混み合っています
	}

	private class NameCheck : Protocol {
		/// <summary>
		/// Shares the login API with CCreate and CLogin but sends only the name; the reply's check
		/// value is cast to NameCheckResult.
		/// </summary>
		public string name = GameManager.player.GetName();

		public class Response : ResponseBase {
			public int check;
		}

		private static Action<Response> success = response => {
			nameCheckResult = (NameCheckResult)response.check;
		};

		public Action<Response> GetSuccess() { return success; }
		
		public override Transaction GetTransaction() { return Post("login", this); }
	}

	public static NameCheckResult GetCheckNameResult ()
	{
		return nameCheckResult;
	}

	private static NameCheckResult nameCheckResult = 0;

	private class CCreate : Protocol {
		/// <summary>
		/// Account creation sends the name and sex, and its reply goes through the shared login
		/// success path.
		/// </summary>
		public string name = GameManager.player.GetName();
		public int sex = GameManager.player.sex;

		public Action<CommonResponse> GetSuccess() { return GetCommonSuccess(); }
		
		public override Transaction GetTransaction() { return Post("login", this); }
	}


	// ログイン
	private class CLogin : Protocol {
		/// <summary>
		/// Login identifies the player by uid alone, besides the base fields.
		/// </summary>
		public string uid = GameManager.player.uid;

		public Action<CommonResponse> GetSuccess() {
			return GetCommonSuccess();
		}

		/// <summary>
		/// Each pass builds a new transaction, waits for it and checks it. A failed pass is sent
		/// again at once, with no dialog and no growing wait.
		/// </summary>
		public IEnumerator Confirm() {
			Transaction transaction;
			do {
				transaction = Post("login", this);
				yield return GameManager.StartCoroutine(transaction.GetEnumerator());
			} while (!PostProcess(transaction, GetSuccess()));
		}

		public override Transaction GetTransaction() { return Post("login", this); }
	}

	private class Status {
		/// <summary>
		/// Gems are written to both player objects, coins only to the main player.
		/// </summary>
		public int gem;
		public int coin;

		public void Sync() {
			SyncGems();
			SyncCoins();
		}

		public void SyncGems() {
			GameManager.player.status.gems.value = gem;
			GameManager.playerVs.status.gems.value = gem;
		}

		public void SyncCoins() {
			GameManager.player.status.coins.value = coin;
		}
	}
	
	private class Items {
		public Dictionary<string, int> items;
		
		/// <summary>
		/// Full replacement: the inventory is reset, then filled from the reply.
		/// </summary>
		public void Sync() {
			Player man = GameManager.player;
			man.ResetItems();
			
			foreach (string id in items.Keys) {
				man.AddItem(int.Parse(id), items[id]);
			}
		}
		
		/// <summary>
		/// For items ever obtained, only the difference to the local count matters: local 3 and
		/// server 5 records a gain of 2, while local 5 and server 2 removes 3 at once without
		/// recording it. An item never obtained counts whole as a gain, so a first 4 records 4. All
		/// gains are then added and kept in diffItems; items absent from the reply are untouched.
		/// </summary>
		public void DifferentialSync() {
			diffItems = new Dictionary<int, int>();
			Player man = GameManager.player;
			foreach (var pair in items) {
				int itemId = int.Parse(pair.Key);

				if (man.HasEverObtained(itemId)) {
					int diff = pair.Value - man.GetItemCount(itemId);
					if (diff > 0) {
						diffItems[itemId] = diff;
					} else if (diff < 0) {
						man.AddItem(itemId, diff);
					}
				} else {
					diffItems[itemId] = pair.Value;
				}
			}
			
			foreach (var pair in diffItems) {
				if (HOST.StartsWith("sample-dev")) { print(string.Format("{0}(ID={1}):{2}", ItemManager.GetItemInfo(pair.Key).name, pair.Key, pair.Value)); }
				man.AddItem(pair.Key, pair.Value);
			}
		}
	}
	
	private class Timeout : Protocol {
		/// <summary>
		/// The gem amount used in the quest is read from prefs when the protocol is constructed.
		/// </summary>
		public int amount = GameManager.PrefsTryGet<int>("QuestGems");
		public Dictionary<string, int> items = new Dictionary<string, int>();
		
		/// <summary>
		/// On success, the gems and items spent in the quest are also taken off locally.
		/// </summary>
		public Action<ResponseBase> GetSuccess() {
			return (ResponseBase res) => {
				GameManager.player.status.gems -= amount;
				foreach (var i in items) {
					GameManager.player.UseItem(i.Key, Mathf.Abs(i.Value));
				}
			};
		}
		
		public override Transaction GetTransaction() {
			// Counts each listed use as -1 per item: [7,7,9] becomes {"7":-2,"9":-1}. This runs
			// before Post, because Post serializes the body at that point.
			if (GameManager.PrefsHasKey("QuestItems")) {
				int[] usedItems = GameManager.PrefsGet<int[]>("QuestItems");
				foreach (int usedItem in usedItems) {
					if (items.ContainsKey(usedItem.ToString())) {
						items[usedItem.ToString()] -= 1;
					} else {
						items[usedItem.ToString()] = -1;
					}
				}
			}
			return Post("timeout", this);
		}
	}

	public enum ExpandType
	{
		HistorySlot = 0,
		WordSlot = 1,
		ItemSlot = 3,
		Avatar = 4,
		Friend = 5,
		Equip = 6,
		HistoryVs = 7,
		WordBook = 8,
		EquipHeadSub = 9,
		EquipBodySub = 10,
		EquipAccessorySub = 11,
		EquipDictionarySub = 12,
		EquipHeadAppearance = 13,
		EquipBodyAppearance = 14,
		EquipAccessoryAppearance = 15,
		EquipDictionaryAppearance = 16,
	}
	
	// 拡張スロット追加
	private class CExpand : Protocol {
		/// <summary>
		/// The avatar and gem count are captured at construction, along with the avatar selected at
		/// that time.
		/// </summary>
		public CExpand(ExpandType type) {
			this.type = (int)type;
		}

		public int type;
		public PlayerVs.AvatarParam avatar = GameManager.playerVs.avatar.GetAsParam();
		public int amount = (int)GameManager.player.status.gems;
		private int oldAvatar = GameManager.playerVs.currentAvatar;

		public class Response : ResponseBase {
			public Status status;
			public StatusVs statusVs;
		}

		public Action<Response> GetSuccess() {
			switch ((ExpandType)type) {
				case ExpandType.HistorySlot:
					break;
				case ExpandType.ItemSlot:
					break;
				case ExpandType.WordSlot:
					break;
			}

			// StatusVs.Sync selects the server's avatar, so the previously selected one is
			// restored afterwards.
			return (Response res) => {
				res.status.SyncGems();
				res.statusVs.Sync();
				GameManager.playerVs.SelectAvatar(oldAvatar);
			};
		}
		
		public override Transaction GetTransaction() { return Post("expand", this); }
	}
	
	private class CDebug : Protocol {
		/// <summary>
		/// GetTransaction returns null, so a Kick with this protocol would end at once. The
		/// coroutines below post directly to the debug API with one flag or payload set, wait for
		/// the send and run PostProcess once.
		/// </summary>
		public bool init;
		public bool delete;
		public bool unbind;
		public Status status;
		public Items items;

		public class Response : ResponseBase {
			public Status status;
			public Items items;
			public string uid;
			public string sid;
			public string name;
		}
		
		Action<Response> success = response => {
			response.status.Sync();
			response.items.Sync();

			if (response.uid != null) {
				GameManager.player.uid = response.uid;
			}
			headers["SESSION_KEY"] = response.sid;
		};
		
		public IEnumerator Init() {
			init = true;
			Transaction transaction = Post("debug", this);
			yield return GameManager.StartCoroutine(transaction.GetEnumerator());
			PostProcess(transaction, success);
		}
		
		public IEnumerator Delete() {
			delete = true;
			Transaction transaction = Post("debug", this);
			yield return GameManager.StartCoroutine(transaction.GetEnumerator());
			PostProcess<Response>(transaction, null);
		}
		
		/// <summary>
		/// Sends the player's current gems and coins as the new server values.
		/// </summary>
		public IEnumerator Status() {
			// statusの初期化
			status = new NetworkManager.Status();
			
			Player man = GameManager.player;
			status.gem = (int)man.status.gems;
			status.coin = (int)man.status.coins;
			
			Transaction transaction = Post("debug", this);
			yield return GameManager.StartCoroutine(transaction.GetEnumerator());
			PostProcess<ResponseBase>(transaction, null);
		}
		
		/// <summary>
		/// Sends the count of every obtained item.
		/// </summary>
		public IEnumerator Items() {
			// itemsの初期化
			items = new NetworkManager.Items { items = new Dictionary<string, int>() };
			
			Player man = GameManager.player;
			foreach (var id in man.GetObtainedItems()) {
				items.items[id.ToString()] = man.GetItemCount(id);
			}
			
			Transaction transaction = Post("debug", this);
			yield return GameManager.StartCoroutine(transaction.GetEnumerator());
			PostProcess(transaction, success);
		}

		public override Transaction GetTransaction() {
			return null;
		}
	}
	
	private class Gem : Protocol {
		/// <summary>
		/// Purchase data: the gem amount, an id and a validation id. Only the gem count is synced
		/// back.
		/// </summary>
		public int amount;
		public string id;
		public string validationId;
		
		public class Response : ResponseBase {
			public Status status;
		}

		private static Action<Response> success = response => {
			response.status.SyncGems();
		};

		public Action<Response> GetSuccess() { return success; }
		
		public Gem(int num, string id, string validationId) {
			this.amount = num;
			this.id = id;
			this.validationId = validationId;
		}
		
		public override Transaction GetTransaction() { return Post("gem", this); }
	}
	
	private class GemInfo : Protocol {
		public class Response : ResponseBase {
			public string text;
		}

		/// <summary>
		/// The reply comes through DecodeResponse's raw-text path, so the text is unescaped here.
		/// </summary>
		private static Action<Response> success = response => {
			rawText = WWW.UnEscapeURL(response.text);
		};

		public Action<Response> GetSuccess() { return success; }
		
		public override Transaction GetTransaction() { return Post("gemInfo", this); }
	}

	private class Info : Protocol {
		public class Response : ResponseBase {
			public Dictionary<string, string> infos;
			public Banner[] campaigns;
			public EventManager.EventInfo[] eventInfos;

			public AssetInfo dictionary;
			public EventManager.EventProgress[] evProgress;
			public EventManager.EventRewardTmp[] evRewards;
		}

		/// <summary>
		/// Rebuilds the public notices and campaign banners, updates event infos and the dictionary
		/// location, and replaces event progress and rewards only when present.
		/// </summary>
		private static Action<Response> success = response => {
			informations = response.infos.Select(info => new Information(info.Key, info.Value)).ToArray();
			banners = response.campaigns;
			EventManager.SetEventInfos(response.eventInfos);

			response.dictionary.Sync((ver, url) => { GameManager.dicVersion = ver; GameManager.dictionaryUrl = url; });

			if (response.evProgress != null) {
				EventManager.SetEventProgresses(response.evProgress);
			}
			
			if (response.evRewards != null) {
				EventManager.SetRewards(response.evRewards);
			}
		};

		public Action<Response> GetSuccess() { return success; }
		
		public override Transaction GetTransaction() { return Post("info", this); }
	}
	
	private class PrivateInfo : Protocol {
		public class Response : ResponseBase {
			public Dictionary<string, string> infos;
			public Status status;
			public Items items;
		}

		/// <summary>
		/// Personal notices; this also resyncs status and items and clears quest usage.
		/// </summary>
		private Action<Response> success = response => {
			activities = response.infos.Select(info => new Information(info.Key, info.Value)).ToArray();
			response.status.Sync();
			response.items.Sync();
			
			QuestManager.ClearUsed();
		};

		public Action<Response> GetSuccess() { return success; }
		
		public override Transaction GetTransaction() { return Post("privateInfo", this); }
	}
	
	private class CCampaign : Protocol {
		public string code;
		public bool confirmed;

		public class Response : ResponseBase {
			public Status status;
			public Items items;
			public string text;
		}

		/// <summary>
		/// The campaign reply's text is kept for GetMessage.
		/// </summary>
		Action<Response> success = response => {
			response.status.Sync();
			response.items.DifferentialSync();
			message = response.text;
		};

		public Action<Response> GetSuccess() { return success; }
		
		public CCampaign(string code, bool confirmed) {
			this.code = code;
			this.confirmed = confirmed;
		}
		
		public override Transaction GetTransaction() { return Post("campaign", this); }
	}
	
	private class CCheat : Protocol {
		public string type;

		/// <summary>
		/// The reply is checked only for its result code.
		/// </summary>
		public Action<ResponseBase> GetSuccess() { return null; }
		
		public CCheat(string type) {
			this.type = type;
		}
		
		public override Transaction GetTransaction() { return Post("cheat", this); }
	}
	
	private class CInvite : Protocol {
		public class Response : ResponseBase {
			public string code;
			public string text;
		}
		
		Action<Response> success = response => {
			encodedUid = response.code;
			message = response.text;
		};
		
		public Action<Response> GetSuccess() { return success; }
		
		public override Transaction GetTransaction() { return Post("invite", this); }
	}
	
	private class CInviteCode : Protocol {
		public string code;
		public class Response : ResponseBase {
			public Status status;
			public Items items;
			public string text;
		}
		
		Action<Response> success = response => {
			response.status.Sync();
			response.items.DifferentialSync();
			message = response.text;
		};
		
		public Action<Response> GetSuccess() { return success; }
		
		public CInviteCode(string code) {
			this.code = code;
		}
		
		public override Transaction GetTransaction() { return Post("inviteCode", this); }
	}
	
	// お引っ越し：預かり証を送信（引き受けコードを取得）
	private class CMoveOut : Protocol {
		/// <summary>
		/// Sends the current uid; the reply gives the hand-over code and its expiry.
		/// </summary>
		public string uid = GameManager.player.uid;

		public class Response : ResponseBase {
			public string code;
			public string expires;
		}
		
		Action<Response> success = response => {
			Password = response.code;
			Expires = response.expires;
		};
		
		public Action<Response> GetSuccess() { return success; }
		
		public override Transaction GetTransaction() { return Post("moveOut", this); }
	}
	
	// お引っ越し：引き受けコードをサーバに送信して行く先の引き継ぎデータを取得、返す
	private class CMoveIn : Protocol {
		public string code;
		/// <summary>
		/// The support id travels with the hand-over code. On success the local uid is replaced, so
		/// the next login uses the transferred account.
		/// </summary>
		public string supportId = GameManager.player.supportId;
		
		public class Response : ResponseBase {
			public string uid;
		}
		
		Action<Response> success = response => {
			GameManager.player.uid = response.uid;
		};
		
		public Action<Response> GetSuccess() { return success; }

		public CMoveIn(string tmpCode) {
			code = tmpCode;
		}
		
		public override Transaction GetTransaction() { return Post("moveIn", this); }
	}
	
	private class AccountInfo : Protocol {
		public string code;
		public string supportId = GameManager.player.supportId;

		public class Response : ResponseBase {
			public string name;
		}
		
		/// <summary>
		/// Shows whose account a hand-over code belongs to by setting both player names.
		/// </summary>
		Action<Response> success = response => {
			GameManager.player.name = GameManager.playerVs.name = response.name;
		};

		public Action<Response> GetSuccess() { return success; }
		
		public AccountInfo(string tmpCode) {
			code = tmpCode;
		}
		
		public override Transaction GetTransaction() { return Post("accountInfo", this); }
	}

	public class Bonus {
		public string title;
		public string description;
		public Dictionary<string, int>[] rewards;
		public int times;
		public string message;
		public string character;
		/// <summary>
		/// JSON dump of the bonus for logging.
		/// </summary>
		public string ToString() {
			return NetworkManager.ToJson(this);
		}
	}

	private class CLoginBonus : Protocol {
		public class Response : ResponseBase {
			public Bonus bonus;
		}

		/// <summary>
		/// The login bonus is only stored; GetLoginBonus reads it.
		/// </summary>
		Action<Response> success = response => {
			loginBonus = response.bonus;
		};
		
		public Action<Response> GetSuccess() { return success; }

		public override Transaction GetTransaction() { return Post("loginBonus", this); }
	}
	
	private class CInbox : Protocol {
		public class Response : ResponseBase {
			public InboxInfo[] inbox;
			public bool asked;
		}

		/// <summary>
		/// Along with the inbox, the server says whether friend requests are waiting.
		/// </summary>
		Action<Response> success = response => {
			inboxInfos = response.inbox;
			FriendManager.SetAsked(response.asked);
		};
		
		public Action<Response> GetSuccess() { return success; }
		
		public override Transaction GetTransaction() { return Post("inbox", this); }
	}

	private class CReceive : Protocol {
		public string[] ids;

		public class Response : ResponseBase {
			public InboxInfo[] inbox;
			public Status status;
			public Items items;
			public StatusVs statusVs;
		}

		/// <summary>
		/// Receiving returns the remaining inbox and syncs the received goods; the item diff is
		/// recorded for display.
		/// </summary>
		Action<Response> success = response => {
			inboxInfos = response.inbox;
			response.status.Sync();
			response.statusVs.Sync();
			response.items.DifferentialSync();
		};
		
		public Action<Response> GetSuccess() { return success; }

		public CReceive(string[] ids) {
			this.ids = ids;
		}

		public override Transaction GetTransaction() { return Post("receive", this); }
	}
	
	private class CSave : Protocol {
		public string key;
		public string value;
		
		public Action<ResponseBase> GetSuccess() { return null; }
		
		/// <summary>
		/// Stores a key/value pair on the server; the reply is only checked for success.
		/// </summary>
		public CSave(string key, string value) {
			this.key = key;
			this.value = value;
		}
		
		public override Transaction GetTransaction() { return Post("save", this); }
	}
	
	private class CLoad : Protocol {
		public string key;
		
		public class Response : ResponseBase {
			public string text;
		}

		/// <summary>
		/// The loaded text is read back through GetValue.
		/// </summary>
		Action<Response> success = response => {
			value = response.text;
		};
		
		public Action<Response> GetSuccess() { return success; }
		
		public CLoad(string key) {
			this.key = key;
		}

		public override Transaction GetTransaction() { return Post("load", this); }
	}

	//--------------------------------------------------------------------------
	//  Unity

	void Awake() {
		// Fills the shared headers when the component wakes. SESSION_KEY stays empty until a login
		// or debug reply sets it.
		headers["Content-Type"] = "text/plain;";
		headers["APP_VERSION"] = "2.4.0";
		headers["PLATFORM"] = string.Format("{0} | M : {1} | P : {2}", SystemInfo.operatingSystem, SystemInfo.systemMemorySize, SystemInfo.processorType);
		headers["SESSION_KEY"] = string.Empty;
		headers["Accept-Encoding"] = "gzip";
		
		headers["User-Agent"] = "Mozilla/5.0";
		// Installs ValidationCallback for connections made through System.Net.
		ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidationCallback);

		// Float fields are written as doubles, JSON doubles are read into floats, and ints are
		// read into longs, so these number types round-trip through LitJson.
		JsonMapper.RegisterExporter<float>((obj, writer) => writer.Write(Convert.ToDouble(obj)));
		JsonMapper.RegisterImporter<double, float>(Convert.ToSingle);
		JsonMapper.RegisterImporter<int, long>(Convert.ToInt64);
	}
}
