// Stand-in for the game's server: the dictionary bundle ("dics<ver>a.unity3d") built from words.txt
// (reading TAB word per line, ids from 1 in line order). Entries as NetworkManager.WriteDics stores
// them and Database reads them: "<id/256>" word files, "<digest>_<length>" index files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public static class DicBundle
{
	static readonly object Gate = new object();
	static byte[] bundle;

	public static byte[] Get()
	{
		lock (Gate) {
			if (bundle == null) {
				bundle = Build(File.ReadAllLines(Locations.Find("stubs/GameServer/words.txt"), Encoding.UTF8)
					.Where(l => l.Contains('\t')).Select(l => l.Split('\t')).ToList());
			}
			return bundle;
		}
	}

	static byte[] Build(List<string[]> words)
	{
		var entries = new Dictionary<string, MemoryStream>();
		Func<string, BinaryWriter> writer = name => {
			MemoryStream ms;
			if (!entries.TryGetValue(name, out ms)) { entries[name] = ms = new MemoryStream(); }
			return new BinaryWriter(ms, new UTF8Encoding(false), true);
		};
		entries["68_10"] = new MemoryStream();
		// Id 0 is "no word": an empty first record keeps the word files' records aligned with ids.
		words.Insert(0, new[] { string.Empty, string.Empty });
		for (int id = 0; id < words.Count; ++id) {
			string yomi = words[id][0];
			string digested = Chars.DigestKey(yomi);
			using (var w = writer((id / 256).ToString())) {
				w.Write(digested);
				byte[] word = Encoding.BigEndianUnicode.GetBytes(Codec.Encode(words[id][1]));
				w.Write((byte)word.Length);
				w.Write(word);
			}
			if (2 <= yomi.Length && yomi.Length <= 10) {
				// The head is left out: Database takes it from the file's key.
				using (var w = writer(string.Format("{0}_{1}", Chars.DigestIndex(yomi[0]), yomi.Length))) {
					w.Write(digested.Substring(1).ToCharArray());
					w.Write((uint)id);
				}
			}
		}
		return Content.Zip(entries.Select(e => new KeyValuePair<string, byte[]>(e.Key, e.Value.ToArray())));
	}
}

// The game's GameManager.rnd, named by the random kana of the linked Chars.cs (the server draws none).
static class GameManager
{
	public static readonly Random rnd = new Random();
}
