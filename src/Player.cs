/*
 * Holds a player's state: an identity read from stored preferences, an item inventory, a log of
 * items used in battle, word slot capacity, and queries over the words it knows. uid and supportId
 * read preferences on first get and write back only when the value changes. Items live in a
 * dictionary of EncryptedInt keyed by id, but stone and coin counts are read from status instead.
 * ResetBattle clears the battle log before the base reset, and SetupQuest runs ResetHitPoint and
 * then ResetBattle. Two players are equal when they are the same reference or both are non-null
 * with equal names.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Player : Human
{
	public string name;

	private string uid_;

	public string uid
	{
		// If the preference read yields null, uid_ stays null and the next get reads preferences
		// again.
		get { return uid_ ?? (uid_ = GameManager.PrefsGetString("userId", null)); }
		set
		{
			// Assigning the current value again skips the preference write.
			if (uid_ != value) {
				uid_ = value;
				GameManager.PrefsSet("userId", value);
			}
		}
	}

	private string supportId_;

	public string supportId
	{
		get { return supportId_ ?? (supportId_ = GameManager.PrefsGetString("supportId", string.Empty)); }
		set
		{
			if (supportId_ != value) {
				supportId_ = value;
				GameManager.PrefsSet("supportId", value);
			}
		}
	}

	// Known F series words.
	protected IEnumerable<int> knownFWords;

	// Items.
	readonly Dictionary<int, EncryptedInt> items = new Dictionary<int, EncryptedInt>();

	// Used items in battle.
	readonly List<int> usedItems = new List<int>();
	/// <summary>
	/// Parallel to usedItems: entry i is the time in milliseconds at which item i was used, because
	/// both lists are appended and cleared together.
	/// </summary>
	readonly List<int> usedTimes = new List<int>();

	public Player()
	{
	  // Awake runs before status is copied, so status is assigned after whatever Awake sets up.
	  Awake();

		// Copy status from prototype instance.
		status = GameManager.GetStatus(1).Clone();

		// Recovering player's name.
		name = GameManager.PrefsGetString("PlayerName", string.Empty);
	}

	public string GetName()
	{
		return name;
	}

	public int sex { get; set; }

	public override bool Equals(object o)
	{
		return this == (o as Player);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	// 会話内容を調べる
	public virtual string GetGreeting()
	{
		return string.Empty;
	}

	// アバターを初期化する
	public override void SetupAvatar()
	{
		avatar = new Human.Avatar(
			this,
			GameObject.Find(status.filename + "/Camera/Anchor/Panel/root"),
			true);

		GameObject animatorGo = GameObject.Find(status.filename.Replace("chara_", "bnc_"));
		if (animatorGo != null)
		{
			avatar.Animators[0] = animatorGo.GetComponent<Animator>();
			avatar.SetupCharaModel();
		}
	}

	// バトルで使用したアイテムを取得する
	public List<int> GetUsedItems()
	{
		return usedItems;
	}

	public List<int> GetUsedTimes()
	{
		return usedTimes;
	}

	// 現在のアイテム所持数表を取得する
	public int[] GetObtainedItems()
	{
		return items.Keys.ToArray();
	}

	// アイテムをすべて捨てる
	public void ResetItems()
	{
		items.Clear();
	}

	public int GetItemCount(int id)
	{
		if(id == Const.ItemId.STONE)
		{
			return status.gems;
		}
		else if(id == Const.ItemId.COIN)
		{
			return status.coins;
		}
		else
		{
			EncryptedInt ret;
			// An id never added counts as 0.
			return items.TryGetValue(id, out ret) ? (int)ret : 0;
		}
	}

	// アイテムを獲得したとき
	public void AddItem(int id, int num = 1)
	{
		// Stone and coin ids are not routed to status here, so they land in the dictionary like
		// any other id.
		if (items.ContainsKey(id)) {
			items[id] += num;
		} else {
			items[id] = new EncryptedInt(5396, num);
		}
	}

	// 指定したアイテムを所持しているか
	public bool HasItem(int id, int num = 1)
	{
		if (items.ContainsKey(id) == true) {
			// An entry used down to zero stays in the dictionary, so HasEverObtained still returns
			// true for it.
			return (items[id] >= num);
		}
		return false;
	}

	public bool UseItem(string id, int num = 1)
	{
		// Int32.Parse throws on a string that is not a number.
		return UseItem(Int32.Parse(id), num);
	}

	// アイテムを使用する
	public bool UseItem(int id, int num = 1)
	{
		// Nothing is deducted when the count is short, and a successful use is not written to the
		// battle log.
		if(HasItem(id,num) == true)
		{
			items[id] -= num;
			return true;
		}
		return false;
	}

	// バトルでアイテムを使用したときに使用済アイテムのリストに登録する
	public void AddUsedItem(int id)
	{
		// A TimeSpan tick is 100 ns, so dividing by 10000 gives milliseconds: 25,000,000 ticks
		// becomes 2500.
		AddUsedItem(id, (int)(GameManager.stopwatch.Elapsed.Ticks / 10000));
	}
	public void AddUsedItem(int id, int ms)
	{
		GetUsedItems().Add(id);
		GetUsedTimes().Add(ms);
	}

	// このアイテムを入手したことがあるか
	public bool HasEverObtained(int id)
	{
		return items.ContainsKey(id);
	}

	// 入手可能な言葉数を設定する
	int expandedWordSlotNum = 5;

	public void SetExpandedWordSlotNum(int n)
	{
		expandedWordSlotNum = n;
	}


	public int GetExpandedWordSlotNum()
	{
		return expandedWordSlotNum;
	}


	// 入手可能な言葉数を取得する
	public int GetWordSlotNum()
	{
		// The level table is indexed from zero, so level 1 reads entry 0; with 5 expanded slots
		// and a table value of 3 the result is 8.
		return expandedWordSlotNum + levelTable [GetLevel () - 1].wordSlotNum;
	}


	// 拡張可能な数
	public static int GetWordSlotMax()
	{
		return 100;
	}


	// 拡張可能かどうかを取得する
	public bool IsWordSlotExpandable()
	{
		// Expansion is allowed only while the expanded count is below 60.
		return expandedWordSlotNum < 60;
	}


	// 入手可能な言葉数を拡張するために必要となるジェムの数
	public int GetWordSlotPrice()
	{
		return 5;
	}

	public virtual void ResetHitPoint() { }

	// 初期状態に戻す
	public void Start()
	{
		status = GameManager.GetStatus(1).Clone ();
	}

	// たんごの王様クエスト
	public bool SetupQuest(QuestManager.Quest quest, System.Action onSuccess)
	{
		ResetHitPoint ();
		ResetBattle ();
		return true;
	}

	public void SetKnownFWords(IEnumerable<int> fwords)
	{
		knownFWords = fwords;
	}

	public IEnumerable<uint> GetKnownIds() {
		return words.Where(w => w.IsValid()).Select(w => w.id);
	}

	public IEnumerable<string> GetKnownWords()
	{
		return words.Where(w => w.IsValid()).Select(w => w.yomi);
	}

	public IEnumerable<int> GetKnownTimes()
	{
		return words.Where(w => w.IsValid()).Select(w => w.time);
	}

	public IEnumerable<int> GetKnownFWords()
	{
		// The first result is cached, unless SetKnownFWords already set one. The cached query is
		// lazy, so it reads words again each time it is enumerated.
		return knownFWords ?? (knownFWords = words.Where(w => w.IsValid()).Select(w => w.flag));
	}

	public IEnumerable<int> GetKnownFrames()
	{
		return words.Where(w => w.IsValid()).Select(w => w.frames);
	}

	public IEnumerable<int> GetKnownNWords()
	{
		// A word with null yomi counts as length 0.
		return words.Where(w => w.IsValid()).Select(w => w.yomi == null ? 0 : w.yomi.Length);
	}

	public IEnumerable<string> GetUnknownWords()
	{
		return words.Where(w => !w.IsValid()).Select(w => w.yomi).Distinct();
	}

	public override bool HaveYouSaid(string word)
	{
		// The quest record is checked first, and the base check runs only when it returns false.
		return QuestManager.HasPlayerSaid(word) || base.HaveYouSaid(word);
	}

	public override bool HaveYouSaid(uint id)
	{
		return QuestManager.HasPlayerSaid(id) || base.HaveYouSaid(id);
	}

	// パラメータを初期化する
	public override void ResetBattle()
	{
		// Both lists are cleared together so their indexes stay matched.
		usedItems.Clear();
		usedTimes.Clear();
		base.ResetBattle();
	}

	public static bool operator ==(Player self, Player other)
	{
		// The casts to object send the null checks past this operator and avoid recursion. Two
		// nulls are equal through ReferenceEquals.
		return System.Object.ReferenceEquals(self, other) ||
			   (((Player) null != (object) self) &&
				((Player) null != (object) other)
				&& self.GetName() == other.GetName());
	}

	public static bool operator !=(Player self, Player other)
	{
		return !(self == other);
	}
}
