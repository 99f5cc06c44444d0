using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Kana rules of the word chain, and the one-byte digest of kana used by the dictionary files.
/// </summary>
public static class Chars
{
	const string Seion = "あいうえおかきくけこさしすせそたちつてとなにぬねのはひふへほまみむめもやゆよらりるれろわ";
	// Dakuon[i] is the voiced form of DakuonBase[i], and so on for the other pairs.
	const string DakuonBase = "かきくけこさしすせそたちつてとはひふへほ";
	const string Dakuon = "がぎぐげござじずぜぞだぢづでどばびぶべぼ";
	const string HandakuonBase = "はひふへほ";
	const string Handakuon = "ぱぴぷぺぽ";
	const string SmallenBase = "あいうえおつやゆよわ";
	const string Smallen = "ぁぃぅぇぉっゃゅょゎ";

	/// <summary>
	/// Every kana a word can start with; its index names the dictionary files, so ぽ (68) is the last.
	/// </summary>
	const string Heads = Seion + Dakuon + Handakuon;

	/// <summary>
	/// Digest order: the heads first, then the kana that only follow them.
	/// </summary>
	const string Digestable = Heads + Smallen + "をんゔー";

	/// <summary>
	/// The first digest character; every digest stays printable ASCII, one byte in UTF-8.
	/// </summary>
	const char DigestBase = '!';

	static Dictionary<char, char> digestMap;
	static Dictionary<char, char> undigestMap;

	public static void CreateDigestMap()
	{
		if (digestMap != null) {
			return;
		}
		var map = new Dictionary<char, char>();
		var unmap = new Dictionary<char, char>();
		for (int i = 0; i < Digestable.Length; i++) {
			map[Digestable[i]] = (char)(DigestBase + i);
			unmap[(char)(DigestBase + i)] = Digestable[i];
		}
		undigestMap = unmap;
		digestMap = map;
	}

	/// <summary>
	/// Index of a kana in digest order (a head gives 0 to 68), -1 for any other character.
	/// </summary>
	public static int DigestIndex(char c)
	{
		return Digestable.IndexOf(c);
	}

	/// <summary>
	/// Replaces each kana by its digest character; other characters stay as they are.
	/// </summary>
	public static string DigestKey(string key)
	{
		CreateDigestMap();
		return key == null ? null : new string(key.Select(c => digestMap.TryGetValue(c, out var d) ? d : c).ToArray());
	}

	public static string UndigestKey(string key)
	{
		CreateDigestMap();
		return key == null ? null : new string(key.Select(c => undigestMap.TryGetValue(c, out var u) ? u : c).ToArray());
	}

	/// <summary>
	/// The plain form of a kana: small kana become large, voiced and half-voiced become unvoiced.
	/// </summary>
	public static char Unchange(char c)
	{
		int i;
		if ((i = Dakuon.IndexOf(c)) >= 0) return DakuonBase[i];
		if ((i = Handakuon.IndexOf(c)) >= 0) return HandakuonBase[i];
		if ((i = Smallen.IndexOf(c)) >= 0) return SmallenBase[i];
		return c == 'ゔ' ? 'う' : c;
	}

	public static string Unchange(string text)
	{
		return new string(text.Select(c => Unchange(c)).ToArray());
	}

	public static bool IsSmallen(char c)
	{
		return Smallen.IndexOf(c) >= 0;
	}

	public static bool IsHandakuon(char c)
	{
		return Handakuon.IndexOf(c) >= 0;
	}

	public static bool IsHead(char c)
	{
		return Heads.IndexOf(c) >= 0;
	}

	/// <summary>
	/// The dakuon key: steps a kana through its forms, for example は, ば, ぱ and back to は, or
	/// つ, づ, っ and back. A kana with no other form stays as it is.
	/// </summary>
	public static char ConvertChar(char c)
	{
		char b = Unchange(c);
		var forms = new List<char> { b };
		int i;
		if ((i = DakuonBase.IndexOf(b)) >= 0) forms.Add(Dakuon[i]);
		if ((i = HandakuonBase.IndexOf(b)) >= 0) forms.Add(Handakuon[i]);
		if ((i = SmallenBase.IndexOf(b)) >= 0) forms.Add(Smallen[i]);
		return forms[(forms.IndexOf(c) + 1) % forms.Count];
	}

	/// <summary>
	/// The head of the next word from the tail of a word: trailing long-vowel marks take the kana
	/// before them and a small kana counts as large. Null when no word starts with it (ん), so the
	/// caller draws a new head.
	/// </summary>
	public static char? ChangeForHead(string text)
	{
		string t = text.TrimEnd('ー');
		if (t.Length == 0) {
			return null;
		}
		char c = t[t.Length - 1];
		c = IsSmallen(c) ? Unchange(c) : c;
		return IsHead(c) ? c : (char?)null;
	}

	/// <summary>
	/// Two-character chain: the next word starts with the last two kana of a word, read as in
	/// ChangeForHead. When they cannot start a word a new random pair is drawn.
	/// </summary>
	public static string ChangeForHead2(string text)
	{
		string t = text.TrimEnd('ー');
		if (t.Length >= 2) {
			char first = t[t.Length - 2];
			first = IsSmallen(first) ? Unchange(first) : first;
			if (IsHead(first)) {
				return string.Format("{0}{1}", first, t[t.Length - 1]);
			}
		}
		return string.Format("{0}{1}", GetRandomHead(), GetRandomHiragana());
	}

	/// <summary>
	/// Head rule (the theme is the tail): the next word must end with the first kana of a word.
	/// </summary>
	public static char? ChangeForTail(string text)
	{
		return string.IsNullOrEmpty(text) ? (char?)null : text[0];
	}

	public static char GetRandomHead()
	{
		return Seion[GameManager.rnd.Next(Seion.Length)];
	}

	public static char GetRandomHiragana()
	{
		const string kana = Seion + "ん";
		return kana[GameManager.rnd.Next(kana.Length)];
	}

	/// <summary>
	/// Draws plain kana for the input panel at random, each at most once, never one of the excepted.
	/// </summary>
	public class Supplier
	{
		readonly List<char> pool;

		public Supplier(IEnumerable<char> excepts)
		{
			pool = Seion.Except(excepts).ToList();
		}

		public bool Any()
		{
			return pool.Count > 0;
		}

		public char Sample()
		{
			int i = GameManager.rnd.Next(pool.Count);
			char c = pool[i];
			pool.RemoveAt(i);
			return c;
		}
	}
}
