/*
 * Keeps loaded Unity assets in a cache keyed by path with reference counts, loading each one from
 * an asset bundle when one is given or listed and from Resources otherwise. The load methods
 * return the shared cache entry and raise its count. UnloadResource lowers the count and unloads
 * the asset at zero. At start-up, InitAssetBundle decides whether to reuse the saved bundle list
 * or download a new one. It then runs OnFinishedInitAssetBundle, which loads a fixed set of
 * bundles in order and hands them to game managers. The static assetBundleInfoList set there is
 * read by Exists and LoadAsync, so bundle loads made before it is set fall back to Resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class ReffedObject {
	public string name;
	public UnityEngine.Object obj;
	public int refCount;
	public bool loadFromAssetBundle;

	public ReffedObject(string name, UnityEngine.Object o) {
		this.name = name;
		obj = o;
		refCount = 1;
	}

	/// <summary>
	/// Returns the same instance, not a copy, after counting one more holder.
	/// </summary>
	public ReffedObject clone() { refCount++; return this; }
}

public class _DebugConsole {
	public static void Log(string str) {
	}
}

public class ResourceManager {
	const string RESOURCE_PPKEY_DOWNLOAD_DATE = "ResourceManager.DownloadDate";
	/// <summary>
	/// UpdateFileListDate writes with this pattern and CheckFileListTimeOver parses with it, so the
	/// two must stay the same.
	/// </summary>
	const string RESOURCE_DATETIME_FORMAT = "yyyyMMddhhmmss";

	static Dictionary<string, ReffedObject> resources = new Dictionary<string, ReffedObject>();
	private static List<UnityEngine.Object> removeObjectList = new List<UnityEngine.Object>();
	/// <summary>
	/// Raised around each asynchronous load that misses the cache. DoLoadResourceAsync waits while
	/// it is above zero, so misses load one at a time.
	/// </summary>
	private static int loadingCount = 0;
	private static List<NetworkManager.AssetBundleInfo> assetBundleInfoList;

	private static char ASSET_BUNDLE_LIST_FILE_LINE_DELIMITER = '\t';

	private static UnityEngine.Object LoadFromResources(string path, Type type = null) {
		return type == null ? Resources.Load(path) : Resources.Load(path, type);
	}

	public static ReffedObject LoadResource(string path, AssetBundle assetBundle = null, Type type = null, bool prefab = false) {
		ReffedObject ro;
		// The cache is keyed by the full path, but a bundle is searched by the last path segment:
		// "Prefab/RannyuMenuPanel" looks for "RannyuMenuPanel".
		string name = GetFileNameBody(path);

		if (resources.ContainsKey(path)) {
			ro = resources[path].clone();
		} else {
			UnityEngine.Object ret = assetBundle != null ? assetBundle.Load(name) : null;
			if (ret == null) {
				ret = LoadFromResources(path, type);
			}
			if (ret == null) {
				Debug.LogWarning("Resource load failed: " + path + (assetBundle != null ? ": " + assetBundle : string.Empty));
			}

			// A failed load is still cached with a null asset and a count of 1, so later calls for
			// this path get that null entry back.
			ro = new ReffedObject(path, ret);
			resources[path] = ro;
		}
		return ro;
	}

	public static bool Exists(string path, Type type = null, bool checkInResources = false) {
		string name = GetFileNameBody(path);
		bool ret = (assetBundleInfoList != null) && (assetBundleInfoList.Find(a => a.name == name) != null);

		if (!ret) {
			if (resources.ContainsKey(path)) {
				ret = true;
			}
		}

		// Loads the asset only to test that it is there, then unloads it at once.
		if (!ret && checkInResources) {
			UnityEngine.Object obj = LoadFromResources(path, type);
			if (obj != null) {
				Resources.UnloadAsset(obj);
				ret = true;
			}
		}

		return ret;
	}

	public static Coroutine LoadResourceAsync(string path, Type type = null, Action<ReffedObject> onFinish = null, Action<AssetBundle> onLoad = null, bool unload = true) {
		return GameManager.StartCoroutine(DoLoadResourceAsync(path, type, onFinish, onLoad, unload));
	}

	private static IEnumerator DoLoadResourceAsync(string path, Type type = null, Action<ReffedObject> onFinish = null, Action<AssetBundle> onLoad = null, bool unload = true) {
		string name = GetFileNameBody(path);
		while (IsLoading()) {
			yield return null;
		}

		ReffedObject ro = null;
		if (resources.ContainsKey(path)) {
			ro = resources[path].clone();
			// A cache hit opens no bundle, so onLoad gets null. Callers that read the bundle must
			// check for null.
			if (onLoad != null) {
				onLoad(null);
			}
			if (onFinish != null) {
				onFinish(ro);
			}
		} else {
			loadingCount++;
			// The callback falls back to Resources when no bundle asset came back, and records
			// where the asset came from.
			yield return GameManager.StartCoroutine(LoadAsync(name, type, ret => {
				bool loadFromAssetBundle = true;
				if (ret == null) {
					ret = LoadFromResources(path, type);
					loadFromAssetBundle = false;
				}
				if (ret == null) {
					Debug.LogWarning("Resource load failed: " + path);
				}
				ro = new ReffedObject(path, ret);
				ro.loadFromAssetBundle = loadFromAssetBundle;
				resources[path] = ro;
			},
			onLoad, unload));
			if (onFinish != null) {
				onFinish(ro);
			}
			loadingCount--;
		}
	}

	public static bool IsLoading() {
		return loadingCount > 0;
	}

	public static void UnloadResourceByObject(UnityEngine.Object obj) {
		// A linear search over every cached entry. An object that is not cached is unloaded
		// directly, with a warning.
		ReffedObject ro = resources.Values.FirstOrDefault(o => o.obj == obj);
		if (ro != null) {
			UnloadResource(ro);
		} else {
			Debug.LogWarning("WARNING: Invalid parameter: " + (obj != null ? obj.name : string.Empty));
			if (obj != null) {
				Resources.UnloadAsset(obj);
			}
		}
	}

	public static void UnloadResourceByMaterial(Material m) {
		if ((m != null) && (m.mainTexture != null)) {
			Texture tex = m.mainTexture;
			// The material is detached from the texture before the texture is released.
			// UnloadResourceByUITexture does the same for a UITexture.
			m.mainTexture = null;
			UnloadResourceByObject(tex);
		}
	}

	public static void UnloadResourceByUITexture(UITexture t) {
		if ((t != null) && (t.mainTexture != null)) {
			Texture tex = t.mainTexture;
			t.mainTexture = null;
			UnloadResourceByObject(tex);
		}
	}

	public static void UnloadResource(ReffedObject ro, bool later = false) {
		if (ro != null) {
			UnloadResource(ro.name, later);
		} else {
			Debug.LogWarning("WARNING: Invalid parameter: " + string.Empty);
		}
	}

	public static void UnloadResource(string path, bool later = false) {
		if (resources.ContainsKey(path)) {
			ReffedObject ro = resources[path];
			ro.refCount--;
			// Only the last holder removes the entry. For example, two LoadResource calls on one
			// path leave a count of 2, and the second UnloadResource unloads the asset.
			if (ro.refCount <= 0) {
				UnityEngine.Object res = ro.obj;
				resources.Remove(path);
				ro.obj = null;

				if (later) {
					AddObjectToRemoveList(res);
				} else {
					Resources.UnloadAsset(res);
				}
			}
		} else {
			Debug.LogWarning("UnloadResource: Invalid parameter: " + path);
		}
	}

	private static void AddObjectToRemoveList(UnityEngine.Object o) {
		if (o == null) return;
	}

	public static void DeferredUnloadObjects() {
		if (removeObjectList.Count > 0) {
			removeObjectList.Clear();
		}
	}

	private static void UpdateFileListDate() {
		string now = DateTime.Now.ToString(RESOURCE_DATETIME_FORMAT);
		GameManager.PrefsSet(RESOURCE_PPKEY_DOWNLOAD_DATE, now);
	}

	private static bool CheckFileListTimeOver(int days = 100) {
		string savedDate = GameManager.PrefsGetString(RESOURCE_PPKEY_DOWNLOAD_DATE, string.Empty);
		DateTime lastDownload;

		// A missing or unreadable saved date counts as expired. A list saved 101 days ago gives
		// 101 > 100, so it is expired; one saved exactly 100 days ago is not.
		if (DateTime.TryParseExact(savedDate, RESOURCE_DATETIME_FORMAT, null, DateTimeStyles.None, out lastDownload)) {
			return DateTime.Now.Subtract(lastDownload).TotalDays > days;
		} else {
			return true;
		}
	}

	public static void ResourcesAllClear(bool bClearCache = false) {
		// With the date key deleted, the next CheckFileListTimeOver reports the list as expired.
		GameManager.PrefsDeleteKey(RESOURCE_PPKEY_DOWNLOAD_DATE);

		File.Delete(NetworkManager.LastLocalListFilePath);

		if (bClearCache) {
			Caching.CleanCache();
		}
	}

	private static string GetFileNameBody(string path) {
		string[] paths = path.Split('/');
		// "a/b/c.png" gives "c.png", and a path without a slash comes back whole.
		return paths[paths.Length - 1];
	}

	private static IEnumerator LoadAsync(string name, Type type = null, Action<UnityEngine.Object> onFinishLoad = null, Action<AssetBundle> onLoad = null, bool unload = true) {
		while (!Caching.ready) {
			yield return null;
		}

		UnityEngine.Object ret = null;
		// When there is no list, or the name is not in it, both callbacks get null, so
		// DoLoadResourceAsync falls back to Resources.
		if (assetBundleInfoList == null) {
			Debug.LogError("AssetBundle is not loaded yet");
			if (onLoad != null) {
				onLoad(null);
			}
			if (onFinishLoad != null) {
				onFinishLoad(null);
			}
			yield break;
		}

		var assetInfo = assetBundleInfoList.Find(a => a.name == name);
		if (assetInfo == null) {
			Debug.LogWarning("File is not in Asset Bundle List: " + name);
			if (onLoad != null) {
				onLoad(null);
			}
			if (onFinishLoad != null) {
				onFinishLoad(null);
			}
			yield break;
		}

		yield return GameManager.StartCoroutine(NetworkManager.LoadAssetBundle(assetInfo.url, assetInfo.version, ab => {
			if (onLoad != null) {
				onLoad(ab);
			}

			if (type != null) {
				ret = ab.Load(name, type);
			} else {
				// With no type given, the bundle's main asset is preferred, and the asset with the
				// bundle's own name is loaded only when there is no main asset.
				ret = ab.mainAsset ?? ab.Load(name);
			}
		}, unload));

		if (onFinishLoad != null) {
			onFinishLoad(ret);
		}
	}

	private static string Chomp(string str) {
		// Carriage returns and line feeds are removed wherever they occur, not only at the end.
		str = str.Replace("\r", string.Empty);
		str = str.Replace("\n", string.Empty);
		return str;
	}

	//InitAssetBundle
	public static void InitAssetBundle(Action onFinish) {
		/** アセットバンドル情報のダウンロードが終了したときのアクション */
		Action onFinishedInit = () => {
			GameManager.StartCoroutine(OnFinishedInitAssetBundle(onFinish));
		};

		bool needDef = false;       //ダウンロードキャッシュ条件が合致したか
		bool needClear = false;     //クリア条件が合致したか
		bool existFileList = (File.Exists(NetworkManager.LastLocalListFilePath));   //最終取得リストファイルは存在するか

		// ダウンロードキャッシュ条件の確認
		if (existFileList == false) {
			//存在しない場合は、ダウンロードを許可する
			needDef = true;
		} else if (CheckFileListTimeOver(100)) {
			needDef = true;
			needClear = true;
		} else {
			needDef = GameManager.NeedUpdateAssetBundle();
			needClear = GameManager.NeedClearAssetBundleCache();
		}

		// クリアの確認
		if (needClear) {
			ResourcesAllClear(true);
		}

		// アセット管理ファイルの確認
		if (needDef == false) {
			//キャッシュの時間が短いので、保存してあるアセットバンドルリストを読み込んで、整合性確認後終了
			var strLines = ReadTextFile(NetworkManager.LastLocalListFilePath, true);
			if (!string.IsNullOrEmpty(strLines)) {
				assetBundleInfoList = GetFileListFromLines(strLines);
			}
			//キャッシュの確認
			if (CheckAssetBundleList()) {
				//hashが一致かつ、すべてキャッシュしているのでダウンロードをしない
				onFinishedInit();

				return;
			}
			//ダウンロードを許可
			needDef = true;
		}

		// アセットバンドル管理ファイルのダウンロードアクション
		Action<string, List<NetworkManager.AssetBundleInfo>> onFinishDownload = (strFileList, assetList) => {
			assetBundleInfoList = assetList;

			// A failed download goes on with the list cached on the device, which is not saved again.
			if (!string.IsNullOrEmpty(strFileList) && (assetList.Count > 0)) {
				Action onFinishDownloadAsset = () => {
					//ダウンロード完了
					WriteTextFile(NetworkManager.NewLocalListFilePath, strFileList, true);
					UpdateFileListDate();

					GameManager.UpdateAssetBundleVersion();

					onFinishedInit();

					_DebugConsole.Log("onFinishDownload End.");
				};

				NetworkManager.PreLoadAssetResource(assetList.AsEnumerable(), onFinishDownloadAsset);
			} else if (assetList.Count > 0) {
				onFinishedInit();
			}
		};

		GameManager.StartCoroutine(DownloadAssetBundleFileList(NetworkManager.FileListUrl, onFinishDownload));
	}

	private static IEnumerator OnFinishedInitAssetBundle(Action onFinish) {
		LoadingIcon.Show();

		// Waits one second after showing the loading icon and before the first bundle load.
		yield return new WaitForSeconds(1f);

		Action<AssetBundle> fn;

		fn = ab => {
			if (ab != null) {
				EquipmentManager.InitEquipmentInfo(ab);
				ModelManager.Load(ab);
				ItemManager.Load(ab);
				VersusManager.LoadGrade(ab);
				VersusManager.LoadLeague(ab);
				BgManager.LoadSceneTable(ab);
				MissionManager.LoadMission(ab);
				MessageDialog.LoadDialog(ab);
				Teacher.LoadTeacherMessage(ab);
				VsScenario.LoadScenarioData(ab);
			}
		};
		// The four bundles are loaded one after another, and every manager reads its data inside
		// onLoad. Root and WordBook are released as soon as they finish loading. Icons and
		// IconAll2 pass no onFinish, so their cache entries keep a count.
		yield return LoadResourceAsync("Root", null, ro => {
			UnloadResource(ro);
		}, fn);
		yield return null;

		fn = ab => {
			if (ab != null) {
				EquipmentManager.InitWordBooks(ab);
			}
		};
		yield return LoadResourceAsync("WordBook", null, ro => {
			UnloadResource(ro);
		}, fn);
		yield return null;

		fn = ab => {
			if (ab == null) return;

			UIAtlas atlas;
			atlas = ab.Load("Icons", typeof(UIAtlas)) as UIAtlas;
			if (atlas != null) {
				DrawItemIconVs.UpdateIconAtlas(atlas);
			}
		};
		yield return LoadResourceAsync("Icons", null, null, fn);
		yield return null;

		fn = ab => {
			if (ab == null) return;

			UIAtlas atlas1 = ab.Load("IconAll2a", typeof(UIAtlas)) as UIAtlas;
			UIAtlas atlas2 = ab.Load("IconAll2b", typeof(UIAtlas)) as UIAtlas;
			if (atlas1 != null || atlas2 != null) {
				DrawItemIconVs.UpdateIconAtlas(null, atlas1, atlas2);
			}
		};
		yield return LoadResourceAsync("IconAll2", null, null, fn);
		yield return null;

		if (onFinish != null) {
			onFinish();
		}
	}

	private static bool CheckAssetBundleList() {
		// A null or empty list counts as not cached, which forces a download.
		if (assetBundleInfoList != null && assetBundleInfoList.Count > 0) {
			foreach (NetworkManager.AssetBundleInfo asset in assetBundleInfoList) {
				if (asset.IsCaching() == false) {
					//すべてキャッシュしていない
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public static string GetFileName(string path, bool removeExtension = false) {
		string[] values = path.Split('/');
		string ret = string.Empty;
		if (values.Length > 0) {
			if (removeExtension) {
				string value = values[values.Length - 1];
				int dotIndex = value.LastIndexOf('.');
				// "Prefab/a.b.png" gives "a.b" when the extension is removed, and a name without a
				// dot comes back whole.
				ret = dotIndex < 0 ? value : value.Remove(dotIndex, value.Length - dotIndex);
			} else {
				ret = values[values.Length - 1];
			}
		}
		return ret;
	}

	public static void WriteTextFile(string filePath, string text, bool encode = true) {
		try {
			using (var stream = File.Open(filePath, FileMode.Create)) {
				var bw = new BinaryWriter(stream);
				if (encode) {
					text = Codec.Encode(text);
				}
				// BinaryWriter stores one length-prefixed string, not plain text. ReadTextFile
				// reads it back with ReadString, so both must use the same encode or decode
				// setting.
				bw.Write(text);
			}
		} catch (Exception e) {
			Debug.LogWarning("WriteTextFile " + e);
		}
	}

	/// <summary>
	/// Returns an empty string when the file cannot be opened or read, and logs a warning.
	/// </summary>
	public static string ReadTextFile(string filePath, bool decode = true) {
		string ret = string.Empty;
		try {
			using (var stream = File.Open(filePath, FileMode.Open)) {
				var reader = new BinaryReader(stream, Encoding.UTF8);
				ret = reader.ReadString();
				if (decode) {
					ret = Codec.Decode(ret);
				}
			}
		} catch (Exception e) {
			Debug.LogWarning("ReadTextFile " + e);
		}

		return ret;
	}

	private static NetworkManager.AssetBundleInfo AssetBundleInfoParseLine(string line) {
		//例: iPad_princeTefia_201309181900	6
		string[] elem = line.Split(ASSET_BUNDLE_LIST_FILE_LINE_DELIMITER);
		string name = elem[0];
		int version = 0;
		// A line with no version field gets version 0. A version that cannot be parsed is logged
		// and also left at 0, because TryParse writes 0 when it fails. For example, "Root\t6"
		// gives name "Root" with version 6.
		if (elem.Length > 1) {
			if (!Int32.TryParse(elem[1], out version)) {
				Debug.LogError("Could not Parse Version String: " + line);
			}
		}

		if (!string.IsNullOrEmpty(name)) {
			return new NetworkManager.AssetBundleInfo(name, version);
		} else {
			Debug.LogError("Could not Parse Name: " + line);
			return null;
		}
	}

	public static List<NetworkManager.AssetBundleInfo> GetFileListFromLines(string allLines) {
		var ret = new List<NetworkManager.AssetBundleInfo>();
		try {
			// Only line feeds split the lines, and empty lines are skipped. An exception here is
			// logged, and the entries parsed so far are returned.
			var lines = allLines.Split('\n');
			foreach (var line in lines) {
				if (string.IsNullOrEmpty(line)) continue;
				var info = AssetBundleInfoParseLine(line);
				if (info != null) {
					ret.Add(info);
				} else {
					Debug.LogWarning("Could not Parse Version String " + line);
				}
			}
		} catch (Exception e) {
			Debug.LogError("e.error " + e);
		}
		return ret;
	}

	private static IEnumerator DownloadAssetBundleFileList(string url, Action<string, List<NetworkManager.AssetBundleInfo>> onFinish) {
		var ret = new List<NetworkManager.AssetBundleInfo>();
		string strFileList = string.Empty;

		using (WWW www = new WWW(url)) {
			yield return www;

			if (www.error == null) {
				_DebugConsole.Log("www.text " + www.text);
				strFileList = string.Copy(www.text);
				// strFileList stays empty when the download fails: the caller does not save the
				// cached list as the new one.
				ret = GetFileListFromLines(strFileList);
			} else {
				Debug.LogError("www.error " + www.error);
				_DebugConsole.Log("www.error " + www.error);

				//端末にキャッシュしているリストを読み込む
				ret = GetFileListFromLines(ReadTextFile(NetworkManager.LastLocalListFilePath, true));
            }
		}
		if (onFinish != null) {
			onFinish(strFileList, ret);
		}

	}
}
