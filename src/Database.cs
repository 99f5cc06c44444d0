/*
 * Looks up words in a dictionary stored as binary files under the persistent data path. A reading
 * (yomi) is turned into an id by scanning index files keyed by first letter and length; these
 * files are read on background delegates and cached in LRU maps. An id is turned back into its
 * reading and encoded word from files holding StandardDicUnitSize entries each. GetWordAsync
 * queues word loads, and Sync collects them into AsyncWords. Init checks the stored version, asks
 * NetworkManager for the files when needed, and returns a poll action that finishes setup once
 * communication has ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine;

public class Database
{
    /// <summary>
    /// Ids read from the index are masked to their low 28 bits by GetId and GetIds.
    /// </summary>
    private const uint IdMask = 0x0FFFFFFF;
    /// <summary>
    /// Ids 512 to 767 share file 2. Loading id 700 reads entries 512 through 700 in order, 189
    /// entries, and keeps the last one.
    /// </summary>
    private const int StandardDicUnitSize = 256;
    /// <summary>
    /// Holds the pending preload for each (head, length) key until OnMissing collects its result.
    /// </summary>
    private static readonly Dictionary<KeyValuePair<char,int>, IAsyncResult> Threads = new Dictionary<KeyValuePair<char,int>, IAsyncResult>();
    private static readonly LruDictionary<KeyValuePair<char,int>, List<KeyValuePair<string, uint>>> Preloaded = new LruDictionary<KeyValuePair<char,int>, List<KeyValuePair<string, uint>>>(16);
    private static readonly PreloadDelegate PreloadDelegator = key => Preload(key);
    private static readonly LruDictionary<string, uint> YomiIdMap = new LruDictionary<string, uint>(128);
    private static readonly LruDictionary<uint, KeyValuePair<string, string>> IdYomiWordMap = new LruDictionary<uint, KeyValuePair<string, string>>(128);
    private static readonly List<IAsyncResult> AsyncResults = new List<IAsyncResult>();
    /// <summary>
    /// Starts with id 0 mapped to null.
    /// </summary>
    private static readonly Dictionary<uint, WordInfo> AsyncWords = new Dictionary<uint, WordInfo>{{0, null}};
    private static readonly LoadWordAsyncDelegate LoadWordAsync = id =>
    {
        var pair = OnMissingYomiWord(id);
        return new WordInfo(id, pair.Key, Codec.Decode(pair.Value), true);
    };
    private static readonly Func<uint, KeyValuePair<string, string>> OnMissingYomiWord = id => {
        string yomi = null;
        string word = null;
        using (var br = GetStandardDicReader(id)) {
            // Entries are read one after another up to id. If the file ends first, the last entry
            // read is returned, or nulls if none was read.
            for (uint _id = id / StandardDicUnitSize * StandardDicUnitSize; _id <= id; ++_id) {
                try {
                    yomi = br.ReadString();
                    word = ReadEncodedString(br);
                }
                catch (EndOfStreamException) {
                    break;
                }
            }
        }
        return new KeyValuePair<string, string>(yomi, word);
    };
    private static string persistentDataPath;
    private static bool isInitialized = false;

    /// <summary>
    /// Starts a background read early, so a later lookup for the same head and length can collect
    /// it instead of reading the file itself.
    /// </summary>
    public static void PreloadForId(char head, int length)
    {
        PreloadCommon(new KeyValuePair<char, int>(head, length));
    }

    private static void PreloadCommon(KeyValuePair<char, int> key)
    {
        // A key that is already pending is not started a second time.
        if (!Threads.ContainsKey(key)) {
            Threads[key] = PreloadDelegator.BeginInvoke(key, null, null);
        }
    }

    private static List<KeyValuePair<string, uint>> Preload(KeyValuePair<char, int> key)
    {
        string fn = CreateFilename(key.Key, key.Value);
        // A missing file becomes two zero bytes, which cannot hold a full record, so the result is
        // an empty list.
        byte[] buf = new FileInfo(fn).Exists ? File.ReadAllBytes(fn) : new byte[2];
        var result = new List<KeyValuePair<string, uint>>();
        string digested = Chars.DigestKey(key.Key.ToString());

        using (var br = new BinaryReader(new MemoryStream(buf))) {
            for (; ; ) {
                try {
                    // The head letter is not stored in a record, only length - 1 chars and then a
                    // 4-byte id; e.g. for length 4 a record is 3 chars plus the id. The digested
                    // head is added back in front.
                    string str = string.Format("{0}{1}", digested, new string(br.ReadChars(key.Value - 1)));
                    uint id = br.ReadUInt32();
                    result.Add(new KeyValuePair<string, uint>(str, id));
                }
                catch (EndOfStreamException) {
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Called on a Preloaded miss. It blocks on EndInvoke until the read is done, and removing the
    /// Threads entry lets a later miss for the same key start a new read.
    /// </summary>
    private static List<KeyValuePair<string, uint>> OnMissing(KeyValuePair<char, int> key)
    {
        if (!Threads.ContainsKey(key)) {
            PreloadCommon(key);
        }
        var result = PreloadDelegator.EndInvoke(Threads[key]);
        Threads.Remove(key);
        return result;
    }

    private static IEnumerable<KeyValuePair<string, uint>> GetPreloadedId(char head, int length)
    {
        return Preloaded.TryGetValue(new KeyValuePair<char, int>(head, length), OnMissing);
    }

    public static bool Contains(string yomi)
    {
        return GetId(yomi) != 0;
    }

    public static uint GetId(string yomi)
    {
        if (string.IsNullOrEmpty(yomi)) {
            return 0;
        }

        // On a miss, the reading is digested and the first index entry whose key equals it
        // supplies the id; an unmatched reading gives 0.
        return YomiIdMap.TryGetValue(yomi, text => {
            char[] digested = Chars.DigestKey(text).ToArray();
            IEnumerable<KeyValuePair<string, uint>> pairs = GetPreloadedId(text.First(), text.Length);
            var pair = pairs.FirstOrDefault(p => p.Key.SequenceEqual(digested));
            // A null key means FirstOrDefault found nothing and returned the default pair.
            if (pair.Key != null) {
                return (pair.Value & Database.IdMask);
            }
            return 0;
        }, null);
    }

    public static uint GetRandomId(char head, int length)
    {
        var ids = GetIds(head, length).ToList();
        // Returns 0 when no id exists for this head and length.
        return ids.Any() ? ids.ElementAt(GameManager.rnd.Next(ids.Count())) : 0;
    }

    /// <summary>
    /// A one-byte byte count followed by that many bytes of big-endian UTF-16, so at most 255
    /// bytes.
    /// </summary>
    private static string ReadEncodedString(BinaryReader reader)
    {
        int len = reader.ReadByte();
        byte[] buf = reader.ReadBytes(len);
        return Encoding.BigEndianUnicode.GetString(buf);
    }

    public static string GetYomi(uint id)
    {
        if (id == 0) {
            return null;
        }
        // Readings are stored digested; UndigestKey turns the stored form back into a plain
        // reading.
        return Chars.UndigestKey(IdYomiWordMap.TryGetValue(id, _id => OnMissingYomiWord(_id), null).Key);
    }

    public static string GetWord(uint id)
    {
        if (id == 0) {
            return null;
        }
        return Codec.Decode(IdYomiWordMap.TryGetValue(id, _id => OnMissingYomiWord(_id), null).Value);
    }

    /// <summary>
    /// A cached word is put into AsyncWords at once. Otherwise the load is queued, and its result
    /// appears only after Sync.
    /// </summary>
    public static void GetWordAsync(uint id)
    {
        if (id == 0) {
            return;
        }
        if ( IdYomiWordMap.ContainsKey(id) ) {
            var pair = IdYomiWordMap[id];
            AsyncWords[id] = new WordInfo()
                                {
                                    id = id,
                                    yomi = pair.Key,
                                    word = Codec.Decode(pair.Value),
                                };
        }
        else {
            AsyncResults.Add(LoadWordAsync.BeginInvoke(id, null, null));
        }
    }

    public static void GetWordAsync(string yomi)
    {
        if (string.IsNullOrEmpty(yomi)) {
            return;
        }
        // An unknown reading gives id 0 here, and nothing is loaded for it.
        uint id = GetId(yomi);
        if (id == 0) {
            return;
        }
        if (IdYomiWordMap.ContainsKey(id)) {
            var pair = IdYomiWordMap[id];
            AsyncWords[id] = new WordInfo()
                                {
                                    id = id,
                                    yomi = pair.Key,
                                    word = Codec.Decode(pair.Value),
                                };
        }
        else {
            AsyncResults.Add(LoadWordAsync.BeginInvoke(id, null, null));
        }
    }

    /// <summary>
    /// Blocks on each queued load in turn; a result replaces any earlier entry for the same id.
    /// </summary>
    public static void Sync()
    {
        AsyncResults.ForEach(ar => {
            var info = LoadWordAsync.EndInvoke(ar);
            AsyncWords[info.id] = info;
        });
        AsyncResults.Clear();
    }
    public static IEnumerable<uint> GetIds(char head, int length)
    {
        return GetPreloadedId(head, length)
            .Select(pair => pair.Value & Database.IdMask);
    }

    /// <summary>
    /// Returns null when the files are already stored, because setup has then run already.
    /// Otherwise it returns an action to call repeatedly, which does nothing until communication
    /// ends without error and then runs StartInit once. onFinish runs before isInitialized is set.
    /// </summary>
    public static Action Init(Action onFinish = null)
    {
        persistentDataPath = Application.persistentDataPath;
        Action StartInit = () => {
            InitDb();
            if (onFinish != null) {
                onFinish();
            }
            isInitialized = true;
        };
        if ( !CheckStored() ) {
            NetworkManager.PreLoadDictionary(new string[] {
                GameManager.CreateAssetBundleUrl("dics"),
            }, GameManager.dicVersion);
            return () => {
                if (isInitialized) {
                    return;
                }
                if ( NetworkManager.IsCommunicating(false) || NetworkManager.HasErrorOccurred() ) {
                    return;
                }
                StartInit();
            };
        }
        StartInit();
        return null;
    }

    private static void InitDb()
    {
        Chars.CreateDigestMap();
        StoreDb();
    }

    public static bool CheckStored()
    {
        // One index file for the current dicVersion must exist, and the saved DIC_VER pref must
        // match that version.
        if (!new FileInfo(string.Format("{0}/68_10_{1}_.bin", Application.persistentDataPath, GameManager.dicVersion)).Exists) {
            return false;
        }

        return GameManager.PrefsGetString("DIC_VER", string.Empty) == GameManager.dicVersion.ToString();
    }

    public static void StoreDb()
    {
        if (CheckStored()) {
            return;
        }
        GameManager.PrefsSet("DIC_VER", GameManager.dicVersion.ToString());
    }

    /// <summary>
    /// Only the three LRU caches are emptied; pending loads and AsyncWords are kept.
    /// </summary>
    public static void ClearCache()
    {
        Preloaded.Clear();
        YomiIdMap.Clear();
        IdYomiWordMap.Clear();
    }

    private static string CreateFilename(char head, int length)
    {
        return string.Format("{0}/{1}_{2}_{3}_.bin", persistentDataPath, Chars.DigestIndex(head), length, GameManager.dicVersion);
    }

    private static BinaryReader GetStandardDicReader(uint id)
    {
        string path = string.Format("{0}/{1}_{2}_.bin", persistentDataPath, id / StandardDicUnitSize, GameManager.dicVersion);
        return new BinaryReader(File.OpenRead(path));
    }

    /// <summary>
    /// Only clears isInitialized, so a poll action returned by Init would run setup again.
    /// </summary>
    public static void CloseAll()
    {
        isInitialized = false;
    }

    delegate List<KeyValuePair<string, uint>> PreloadDelegate(KeyValuePair<char, int> key);
    delegate WordInfo LoadWordAsyncDelegate(uint id);
}
