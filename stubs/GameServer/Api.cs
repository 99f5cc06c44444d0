// Stand-in for the game's server: the state kept in memory (accounts keyed by uid, found by the
// session key "sid" or "uid" of each request) and one handler per API that NetworkManager posts,
// named like the API and answering the fields its Response class reads. Master data (equipment,
// grades, mission cards, NG words) is read from the game's Resources tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;

public partial class Server
{
	class Account
	{
		public string uid, sid, name, supportId, friendId, code;
		public int sex, gem = 100, coin = 3000, vsCoins, rp, avatar, grade, bestGrade, bp, nextId = 1, nextMail = 1, bonusCount;
		public int maxFriend = 20, maxEquip = 100, maxSubEquip, maxAppearance, maxWordBook = 1, maxHistory = 100;
		public int weeklyTP, weeklyAP, bestTP, bestAP;
		public double ratio = 0.5;
		public bool invited;
		public DateTime codeExpires, coinsFullAt, bonusDay, lastAccess = DateTime.Now;
		public Dictionary<string, int> items = new Dictionary<string, int>();
		public List<int[]> eqs = new List<int[]>(); // [id, eid, exp]
		public List<JsonData> avatars = new List<JsonData>(); // AvatarParam, one per slot
		public Dictionary<string, int>[] books = Enumerable.Range(0, 5).Select(i => new Dictionary<string, int>()).ToArray();
		public string[] titles = Enumerable.Repeat(string.Empty, 5).ToArray();
		public List<int> histories = new List<int>();
		public HashSet<string> friends = new HashSet<string>(), askings = new HashSet<string>(), codes = new HashSet<string>();
		public List<Mail> inbox = new List<Mail>();
		public Dictionary<string, string> store = new Dictionary<string, string>();
		public Dictionary<int, JsonData> progress = new Dictionary<int, JsonData>();
		public List<string> gemLog = new List<string>();
		public JsonData battle, enemy; // own last battle (a ghost for others), the opponent of the match
		public int[] match; // mode (0 ranking, 1 event, 2 mission, 3 duel), event id, rank param, doubled
	}

	class Mail
	{
		public string id, description, expires;
		public Dictionary<string, int> items, equips;
	}

	class Ev
	{
		public int id, type, league, costAmount;
		public string name, json, @params;
	}

	// Battle coins as PlayerVs counts them: below 4 they come back by time, one every 20 minutes
	// (PlayerVs.MinutesPerCoin at the recovery speed 1 that info's events give); items may add coins
	// above 4, up to the header's 6.
	const int CoinMinutes = 20, TimedCoins = 4, MaxCoins = 6, Coin = 20001, Gem = 20002;
	static readonly string[] Slots = { "head", "body", "accessory", "dictionary", "bg", "greeting", "cutins", "victory", "title" };
	static readonly int[] SlotPositions = { 1, 2, 3, 4, 5, 6, 7, 8, 10 };
	static readonly string[] Looks = { "sex", "face", "hair", "hairColor", "eyeColor" };
	static readonly int[][] GachaSlots = { new[] { 1, 0, 5 }, new[] { 2, 1, 300 }, new[] { 3, 20007, 1 } }; // id, cost type or item, cost
	static readonly string[] GachaNames = { "ダイヤスロット", "ボタンスロット", "チケットスロット" };
	static readonly int[][] RecycleRewards = { new[] { 1, 20004, 10 }, new[] { 2, 20003, 20 } }; // id, item, points
	static readonly Dictionary<string, int>[] BonusRewards = new[] { 300, 20003, 500, 20004, 5, 1000, 20003 }
		.Select((v, i) => i == 4 ? D(Gem, v) : v > 20000 ? D(v, 1) : D(Coin, v)).ToArray();
	static readonly Dictionary<string, int> BpReward = D(Coin, 500);
	// The gem store's products (InAppBilling's list) and the serial codes on offer (each with the
	// check digit that ServerMessageUtil's code input verifies).
	static readonly string[] Products = { "vsdia10", "vsdia27", "vsdia333", "vsdia55", "vsdia175" };
	static readonly string[] SerialCodes = { "100000000000", "200000000004", "300000000008" };

	static readonly List<string[]> Equips = Table("EquipmentInfo"), Grades = Table("Class_Grade"), Exps = Table("ExpTable"), Missions = Table("Mission_v230");
	static readonly int[] RannyuTypes = { 19, 20, 22, 23, 24, 25, 27 }; // EventInfo.IsRannyuEvent
	static readonly string[] NgWords = Table("ngword", 0, ',').Where(c => c.Length > 1 && c[1].Length > 0).Select(c => c[1]).ToArray();
	static readonly Ev[] Events = MakeEvents();

	readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
	readonly HashSet<string> moved = new HashSet<string>(), orders = new HashSet<string>();
	readonly Random rnd = new Random();
	public bool acceptPurchases; // set only by a test's own call

	// ---- accounts and login

	object login(Account none, JsonData q)
	{
		string name = S(q, "name"), uid = S(q, "uid");
		if (Has(q, "sex")) {
			return Common(NewAccount(Guid.NewGuid().ToString("N"), name, I(q, "sex")));
		}
		if (!Has(q, "uid")) {
			return new { check = string.IsNullOrEmpty(name) || Ng(name) ? 2 : accounts.Values.Any(o => o.name == name) ? 1 : 0 };
		}
		if (uid != null && moved.Contains(uid)) {
			throw new ApiError(4102, "このデータは別の端末に引き継がれました");
		}
		Account a;
		if (string.IsNullOrEmpty(uid) || !accounts.TryGetValue(uid, out a)) {
			throw new ApiError(3904, "プレイデータが見つかりません");
		}
		a.lastAccess = DateTime.Now;
		return Common(a);
	}

	object moveOut(Account a, JsonData q)
	{
		a.code = rnd.Next(100000, 1000000).ToString(); // the restore dialog takes 6 characters
		a.codeExpires = DateTime.Now.AddDays(7);
		return new { code = a.code, expires = a.codeExpires.ToString("yyyy/MM/dd HH:mm") };
	}

	object accountInfo(Account none, JsonData q)
	{
		return new { name = Mover(q, 4004).name };
	}

	object moveIn(Account none, JsonData q)
	{
		Account a = Mover(q, 4202);
		accounts.Remove(a.uid);
		moved.Add(a.uid);
		a.uid = Guid.NewGuid().ToString("N");
		a.code = a.sid = null;
		accounts[a.uid] = a;
		return new { uid = a.uid };
	}

	object debug(Account a, JsonData q)
	{
		if (B(q, "delete")) {
			accounts.Remove(a.uid);
			return null;
		}
		if (B(q, "init")) {
			Account b = NewAccount(a.uid, a.name, a.sex);
			b.sid = a.sid;
			b.supportId = a.supportId;
			b.friendId = a.friendId;
			a = b;
		}
		JsonData status = F(q, "status"), items = F(F(q, "items"), "items");
		if (status != null) {
			a.gem = I(status, "gem");
			a.coin = I(status, "coin");
		}
		if (items != null) {
			a.items = items.Keys.ToDictionary(k => k, k => I(items[k]));
		}
		return new { status = Status(a), items = Items(a), uid = a.uid, sid = a.sid, name = a.name };
	}

	object cheat(Account a, JsonData q)
	{
		Console.Error.WriteLine("cheat reported by " + a.name + ": " + S(q, "type"));
		return null;
	}

	object save(Account a, JsonData q)
	{
		a.store[S(q, "key") ?? string.Empty] = S(q, "value");
		return null;
	}

	object load(Account a, JsonData q)
	{
		string v;
		if (!a.store.TryGetValue(S(q, "key") ?? string.Empty, out v)) {
			throw new ApiError(4602, "データがありません");
		}
		return new { text = v };
	}

	// ---- news, mail, bonuses, codes, purchases

	object info(Account a, JsonData q)
	{
		long now = DateTimeOffset.Now.ToUnixTimeMilliseconds(), day = 24L * 3600 * 1000;
		return new {
			infos = new Dictionary<string, string> { { "1", "口先番長VSへようこそ！\nしりとりで番長をめざそう。" } },
			campaigns = new[] { new { pic = Url + "/img/campaign1.png", content = string.Empty } },
			eventInfos = Events.Select(e => new {
				e.id, e.league, e.type, e.name, start = now - day, end = now + 30 * day,
				mainImage = Url + "/img/event" + e.id + ".png", mainTarget = string.Empty, bannerImage = Url + "/img/banner" + e.id + ".png",
				bannerTarget = string.Empty, value = 1.0, costType = 0, e.costAmount, sort = e.id, e.json, e.@params
			}).ToArray(),
			dictionary = Dic(),
			evProgress = Events.Select(e => Progress(a, e.id)).ToArray(),
			evRewards = new object[0],
		};
	}

	object privateInfo(Account a, JsonData q)
	{
		return new {
			infos = a.askings.Select((id, i) => new { i, o = ByFriendId(id) }).Where(x => x.o != null)
				.ToDictionary(x => (x.i + 1).ToString(), x => x.o.name + "さんからフレンド申請が届いています。"),
			status = Status(a), items = Items(a),
		};
	}

	object loginBonus(Account a, JsonData q)
	{
		// The day turns at 04:00; a new week of seven rewards starts after the seventh day.
		DateTime today = DateTime.Now.AddHours(-4).Date;
		if (a.bonusDay != today) {
			a.bonusDay = today;
			a.bonusCount++;
			Send(a, string.Format("ログインボーナス {0}日目", (a.bonusCount - 1) % 7 + 1), BonusRewards[(a.bonusCount - 1) % 7]);
		}
		int times = (a.bonusCount - 1) % 7 + 1;
		return new {
			bonus = new {
				title = "ログインボーナス", description = today.AddDays(1 - times).ToString("M/d") + "からの7日間", rewards = BonusRewards,
				times, message = "今日もしりとりでがんばろう！", character = "chara01",
			}
		};
	}

	object inbox(Account a, JsonData q)
	{
		return new { inbox = a.inbox, asked = a.askings.Count > 0 };
	}

	object receive(Account a, JsonData q)
	{
		foreach (JsonData id in L(F(q, "ids"))) {
			Mail m = a.inbox.FirstOrDefault(x => x.id == (string)id);
			if (m != null) {
				a.inbox.Remove(m);
				foreach (var i in m.items) {
					AddItem(a, i.Key, i.Value);
				}
				foreach (var e in m.equips) {
					a.eqs.Add(new[] { a.nextId++, int.Parse(e.Key), e.Value });
				}
			}
		}
		return new { inbox = a.inbox, status = Status(a), items = Items(a), statusVs = StatusVs(a) };
	}

	object campaign(Account a, JsonData q)
	{
		if (!SerialCodes.Contains(S(q, "code"))) {
			throw new ApiError(3203, "コードが正しくありません");
		}
		if (!a.codes.Add(S(q, "code"))) {
			throw new ApiError(3204, "このコードは使用済みです");
		}
		Send(a, "シリアルコードのプレゼント", D(20003, 1));
		return new { status = Status(a), items = Items(a), text = "メールボックスにプレゼントを送りました。" };
	}

	object invite(Account a, JsonData q)
	{
		return new { code = a.friendId, text = "あなたの招待コード：" + a.friendId + "\nお友達が入力すると、ふたりにダイヤをプレゼント！" };
	}

	object inviteCode(Account a, JsonData q)
	{
		Account o = ByFriendId(S(q, "code"));
		if (o == null) {
			throw new ApiError(3709, "招待コードが正しくありません");
		}
		if (o == a) {
			throw new ApiError(3708, "自分の招待コードです");
		}
		if (a.invited) {
			throw new ApiError(3705, "招待コードは入力済みです");
		}
		a.invited = true;
		Send(a, "招待コード入力のプレゼント", D(Gem, 10));
		Send(o, "お友達招待のプレゼント", D(Gem, 10));
		return new { status = Status(a), items = Items(a), text = "メールボックスにプレゼントを送りました。" };
	}

	object gem(Account a, JsonData q)
	{
		// The store is unpaid: no order is credited unless a test's own call set acceptPurchases. Then
		// an order is credited once, with the gems of the product that its receipt names (the stand-in
		// store's test receipts begin with the product id, "vsdia10.…"; the number is the gems).
		string order = S(q, "id"), product = (S(q, "validationId") ?? string.Empty).Split('.')[0];
		if (!acceptPurchases || string.IsNullOrEmpty(order) || !Products.Contains(product)) {
			throw new ApiError(9001, "購入:購入を確認できませんでした");
		}
		if (orders.Add(order)) {
			int gems = int.Parse(product.Substring("vsdia".Length));
			a.gem += gems;
			a.gemLog.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm") + " 購入 " + gems + "個");
		}
		return new { status = Status(a) };
	}

	object gemInfo(Account a, JsonData q)
	{
		return "<html><body>" + (a.gemLog.Count == 0 ? "購入履歴はありません。" : string.Join("<br>", a.gemLog)) + "</body></html>";
	}

	object timeout(Account a, JsonData q)
	{
		JsonData items = F(q, "items");
		a.gem -= I(q, "amount");
		foreach (string k in items != null && items.IsObject ? items.Keys : new string[0]) {
			AddItem(a, k, I(items[k]));
		}
		return null;
	}

	// ---- versus status, avatars and equipment

	object expand(Account a, JsonData q)
	{
		int type = I(q, "type");
		if (type == 4) {
			if (a.avatars.Count >= 3) {
				throw new ApiError(9001, "上限:これ以上キャラクターを増やせません");
			}
			Pay(a, 0, a.avatars.Count == 0 || a.avatars.Count == 1 && Col(Grade(a.bestGrade), 0) >= 3 ? 0 : 30 * a.avatars.Count);
			// A new character comes with its look only; its empty slots (the client reads all 17) get the
			// default items of its sex, a sub or appearance slot the one of its main position (as PutOff).
			JsonData p = F(q, "avatar") ?? new JsonData();
			for (int i = 0; i < Slots.Length; i++) {
				if (I(p, Slots[i]) == 0) {
					p[Slots[i]] = DefaultEquip(a, SlotPositions[i], I(p, "sex"));
				}
			}
			foreach (string k in new[] { "sub", "appearance" }) {
				int[] ids = L(F(p, k)).Select(I).Concat(new int[4]).Take(4).ToArray();
				p[k] = J(ids.Select((id, i) => id != 0 ? id : DefaultEquip(a, i + 1, I(p, "sex"))).ToArray());
			}
			a.avatars.Add(p);
		} else if (type == 5 || type == 6 || type == 7) {
			Pay(a, 0, 5);
			a.maxFriend += type == 5 ? 5 : 0;
			a.maxEquip += type == 6 ? 10 : 0;
			a.maxHistory += type == 7 ? 50 : 0;
		} else if (type == 8) {
			Pay(a, 0, a.maxWordBook == 1 ? 30 : 50);
			a.maxWordBook = Math.Min(a.maxWordBook + 1, a.books.Length);
		} else if (type >= 9 && type <= 16) {
			// As PlayerVs.GetSubEquipSlotPrice: 30 per class step that the best class still lacks of
			// the slot's unlock class (wind, 2, for the first, one class more for each next one).
			int best = Col(Grade(a.bestGrade), 0), unlock = type - 9 + 2;
			Pay(a, 0, best >= unlock ? 0 : 30 * (unlock - best));
			a.maxSubEquip |= type <= 12 ? 1 << (type - 9) : 0;
			a.maxAppearance |= type >= 13 ? 1 << (type - 13) : 0;
		}
		return new { status = Status(a), statusVs = StatusVs(a) };
	}

	object avatar(Account a, JsonData q)
	{
		// Changing the look of a character costs 5 gems; equipment changes are free.
		List<JsonData> sent = L(F(q, "avatars")).Take(a.avatars.Count).ToList();
		if (sent.Where((p, i) => Looks.Any(k => I(p, k) != I(a.avatars[i], k))).Any()) {
			Pay(a, 0, 5);
		}
		a.avatars = sent;
		a.avatar = Math.Max(0, Math.Min(I(q, "avatar"), sent.Count - 1));
		return new { status = Status(a), statusVs = StatusVs(a) };
	}

	object sellEquip(Account a, JsonData q)
	{
		foreach (JsonData id in L(F(q, "equips"))) {
			int[] row = TakeEquip(a, I(id));
			string[] e = Equip(row[1]);
			a.coin += Col(e, 10) + 50 * Level(row);
			a.rp += Col(e, 20);
		}
		return new { status = Status(a), statusVs = StatusVs(a) };
	}

	object enhanceEquip(Account a, JsonData q)
	{
		int[] target = a.eqs.FirstOrDefault(x => x[0] == I(q, "target"));
		if (target == null) {
			throw new ApiError(9001, "強化:装備品がありません");
		}
		List<JsonData> materials = L(F(q, "materials")).ToList();
		// As the screen: 100 coins times the base's level per material, and per material its synth
		// exp times its level, times 1.5 when it shares the base's position.
		Pay(a, 1, 100 * Level(target) * materials.Count);
		foreach (JsonData id in materials) {
			int[] row = TakeEquip(a, I(id));
			string[] e = Equip(row[1]);
			target[2] += (int)(Col(e, 9) * Level(row) * (Col(e, 4) == Col(Equip(target[1]), 4) ? 1.5 : 1));
			a.rp += Col(e, 20);
		}
		return new { status = Status(a), statusVs = StatusVs(a) };
	}

	object recycleList(Account a, JsonData q)
	{
		return new { recycle = Recycles() };
	}

	object recycle(Account a, JsonData q)
	{
		int[] r = RecycleRewards.FirstOrDefault(x => x[0] == I(q, "id"));
		if (r == null || a.rp < r[2]) {
			throw new ApiError(9001, "交換:ポイントが足りません");
		}
		a.rp -= r[2];
		Send(a, "リサイクル交換", D(r[1], 1));
		return new { status = Status(a), statusVs = StatusVs(a), recycle = Recycles() };
	}

	object vsRecover(Account a, JsonData q)
	{
		// 0: gems refill the battle coins, 1: a full bottle refills them, 2: a half bottle gives two.
		int type = I(q, "type"), n = VsCoins(a);
		Pay(a, type == 0 ? 0 : type == 1 ? 20003 : 20004, type == 0 ? 5 : 1);
		a.vsCoins = type == 2 && n + 2 > TimedCoins ? Math.Min(n + 2, MaxCoins) : a.vsCoins;
		a.coinsFullAt = type == 2 ? CoinsFullAt(a).AddMinutes(-2 * CoinMinutes) : DateTime.Now;
		return new { status = Status(a), items = Items(a), statusVs = StatusVs(a) };
	}

	object vsGachaInfo(Account a, JsonData q)
	{
		return new { infos = GachaInfos() };
	}

	object vsGacha(Account a, JsonData q)
	{
		int[] slot = GachaSlots.FirstOrDefault(s => s[0] == I(q, "id"));
		if (slot == null) {
			throw new ApiError(4902, "このスロットは終了しました");
		}
		Pay(a, slot[1], slot[2]);
		// The button slot draws a half bottle, the others an equipment of rarity 1 or more.
		var ids = new List<int>();
		List<string[]> pool = Equips.Where(c => Col(c, 11) > 0).ToList();
		if (slot[1] == 1 || pool.Count == 0) {
			AddItem(a, "20004", 1);
		} else {
			int eid = Col(pool[rnd.Next(pool.Count)], 0);
			if (a.eqs.All(e => e[1] != eid)) {
				ids.Add(eid);
			}
			a.eqs.Add(new[] { a.nextId++, eid, 0 });
		}
		return new { infos = GachaInfos(), status = Status(a), items = Items(a), statusVs = StatusVs(a), ids };
	}

	// ---- words

	object vsSaveWord(Account a, JsonData q)
	{
		string[] titles = L(F(q, "titles")).Select(t => t == null ? string.Empty : (string)t).ToArray();
		if (titles.Any(Ng)) {
			throw new ApiError(6021, "この名前は使用できません");
		}
		Dictionary<string, int>[] books = L(F(q, "words2")).Select((words, i) => L(words).Select(w => I(w).ToString()).Distinct()
			.ToDictionary(k => k, k => i < a.books.Length && a.books[i].ContainsKey(k) ? a.books[i][k] : 1)).ToArray();
		a.books = books.Concat(a.books.Skip(books.Length)).ToArray();
		a.titles = a.books.Select((b, i) => i < titles.Length ? titles[i] : i < a.titles.Length ? a.titles[i] : string.Empty).ToArray();
		return null;
	}

	object vsLoadWord(Account a, JsonData q)
	{
		return new { words3 = a.books, wbTitles = a.titles };
	}

	object vsWordHis(Account a, JsonData q)
	{
		return new { histories = a.histories, words3 = a.books, wbTitles = a.titles };
	}

	// ---- friends

	object friendList(Account a, JsonData q)
	{
		return new { friends = Friends(a.friends) };
	}

	object friendListAll(Account a, JsonData q)
	{
		return new { friends = Friends(a.friends), askings = Friends(a.askings) };
	}

	object friendAskList(Account a, JsonData q)
	{
		return new { friends = Friends(a.askings) };
	}

	object friendCandidates(Account a, JsonData q)
	{
		List<Account> c = Candidates(a);
		return new { candidates = c.Select(Friend).ToArray(), candInfos = CandInfos(a, c) };
	}

	object friendAsk(Account a, JsonData q)
	{
		Ask(a, S(q, "id"));
		return null;
	}

	object inviteFriendCode(Account a, JsonData q)
	{
		Ask(a, S(q, "code"));
		return null;
	}

	object inviteFriend(Account a, JsonData q)
	{
		return new { code = a.friendId };
	}

	object inviteFriendConfirm(Account a, JsonData q)
	{
		return new { friend = Friend(Other(a, S(q, "code"))) };
	}

	object friendAccept(Account a, JsonData q)
	{
		Account o = Other(a, S(q, "friend"));
		if (B(q, "accept") && !a.friends.Contains(o.friendId)) {
			if (a.friends.Count >= a.maxFriend) {
				throw new ApiError(6001, "フレンドがいっぱいです");
			}
			if (o.friends.Count >= o.maxFriend) {
				throw new ApiError(6002, "相手のフレンドがいっぱいです");
			}
			a.friends.Add(o.friendId);
			o.friends.Add(a.friendId);
			o.askings.Remove(a.friendId);
		}
		a.askings.Remove(o.friendId);
		return new { friends = Friends(a.askings) };
	}

	object friendRemove(Account a, JsonData q)
	{
		Account o = Other(a, S(q, "friend"));
		a.friends.Remove(o.friendId);
		o.friends.Remove(a.friendId);
		return new { friends = Friends(a.friends) };
	}

	// ---- rankings, matching and results

	object vsRanking(Account a, JsonData q)
	{
		return new { ranks = accounts.Values.OrderByDescending(o => o.bp).Take(100).Select(Friend).ToArray(), statusVs = StatusVs(a) };
	}

	object rankingMatchInfo(Account a, JsonData q)
	{
		return new { bp = a.bp, nextBp = NextBp(a.bp), reward = JsonMapper.ToJson(new { reward = new { items = BpReward } }) };
	}

	object rankingMatching(Account a, JsonData q)
	{
		return Match(a, q, 0);
	}

	object eventMatching(Account a, JsonData q)
	{
		return Match(a, q, 1);
	}

	object missionMatching(Account a, JsonData q)
	{
		return Match(a, q, 2);
	}

	object duelMatching(Account a, JsonData q)
	{
		a.match = new[] { 3, 0, -1, 0 };
		List<Account> c = Candidates(a);
		return new {
			roomKey = SocketRelay.OpenRoom(S(q, "param")), url = Url + "/socket.io", status = Status(a), statusVs = StatusVs(a),
			candidates = c.Select(Friend).ToArray(), candInfos = CandInfos(a, c),
		};
	}

	// The battle itself: the companion's words and a doubled bet for ranking battles.
	object rankingMatch(Account a, JsonData q)
	{
		Account f = ByFriendId(S(q, "friend"));
		a.avatar = Math.Max(0, Math.Min(I(q, "avatar"), a.avatars.Count - 1));
		if (a.match != null && B(q, "up")) {
			a.match[3] = 1;
		}
		return new { words = f == null ? new int[0] : f.books[0].Keys.Select(int.Parse).ToArray(), statusVs = StatusVs(a), sysWords = new int[0] };
	}

	object missionProgress(Account a, JsonData q)
	{
		return null;
	}

	object vsResult(Account a, JsonData q)
	{
		return Result(a, q);
	}

	object duelResult(Account a, JsonData q)
	{
		return Result(a, q);
	}

	object Match(Account a, JsonData q, int mode)
	{
		Ev ev = mode == 0 ? null : Events.FirstOrDefault(e => e.id == I(q, "id"));
		if (mode > 0 && ev == null) {
			throw new ApiError(6011, "このイベントは終了しました");
		}
		foreach (JsonData p in L(F(q, "evProgresses")).Concat(new[] { F(q, "evProgress") }).Where(p => p != null && p.IsObject)) {
			a.progress[I(p, "eventId")] = p;
		}
		bool hot = B(q, "hot") && a.enemy != null;
		// A ranking match may call in a rannyu event (VsMatch.OnClickCallButton): its cost (gems) instead
		// of a battle coin, a CPU of the event's league, no grade gauge in the result.
		Ev call = mode == 0 ? Events.FirstOrDefault(e => e.id == I(q, "id") && RannyuTypes.Contains(e.type) && e.costAmount > 0) : null;
		if (call != null) {
			Pay(a, 0, call.costAmount);
		} else if (!hot && (ev == null || ev.type != 9)) {
			int n = VsCoins(a);
			if (n == 0) {
				throw new ApiError(9001, "バトルコイン:バトルコインが足りません");
			}
			a.vsCoins = n > TimedCoins ? n - 1 : 0;
			a.coinsFullAt = n > TimedCoins ? a.coinsFullAt : CoinsFullAt(a).AddMinutes(CoinMinutes);
		}
		ev = ev ?? call;
		a.match = new[] { mode, ev == null ? 0 : ev.id, Has(q, "rank") ? I(q, "rank") : -1, 0 };
		JsonData boss = Boss(a, ev, a.match[2]);
		if (!hot) {
			a.enemy = Enemy(a, ev, boss);
		}
		// A boss starts with the HP of its table; a raid boss with what the last battle left of it.
		JsonData kept = ev != null && ev.type == 34 && boss != null ? L(F(F(Progress(a, ev.id), "battles"), S(boss, "rank"))).LastOrDefault() : null;
		List<Account> c = Candidates(a);
		return new {
			battleInfo = a.enemy, status = Status(a), statusVs = StatusVs(a), candidates = c.Select(Friend).ToArray(), candInfos = CandInfos(a, c),
			hp = I(kept, "hp") > 0 ? I(kept, "hp") : I(boss, "initHP"),
		};
	}

	// A ranking opponent is the last battle another player posted, else (and for events) a CPU, named
	// after the row of its boss table where the event has one.
	JsonData Enemy(Account a, Ev ev, JsonData boss)
	{
		Account ghost = ev != null ? null : accounts.Values.Where(o => o != a && o.battle != null).OrderByDescending(o => o.lastAccess).FirstOrDefault();
		if (ghost != null) {
			return ghost.battle;
		}
		var cpu = new Account { name = boss != null ? S(boss, "charName") : ev == null ? "番長CPU" : ev.name, grade = a.grade };
		AddDefaultEquips(cpu);
		string[] g = Grade(a.grade);
		return J(new {
			// An event CPU has no grade (class and grade 0), so PlayerVs.League is the event's league.
			cpu.name, league = ev == null ? Col(g, 4) : ev.league, classId = ev == null ? Col(g, 0) : 0, gradeId = ev == null ? Col(g, 1) : 0, ticks = rnd.Next(3 * 60 * 60),
			avatarEquip = AvatarEquip(cpu), words = new int[0], wTimes = new int[0], fWords = new int[0], items = new int[0], iTimes = new int[0],
		});
	}

	object Result(Account a, JsonData q)
	{
		int[] m = a.match ?? new[] { 3, 0, -1, 0 };
		a.match = null;
		a.enemy = null;
		JsonData info = F(q, "battleInfo");
		int result = I(q, "result"), TP = I(q, "TP"), AP = I(q, "AP");
		bool win = result > 1;
		a.gem -= I(q, "gem");
		foreach (JsonData id in L(F(info, "items"))) {
			AddItem(a, I(id).ToString(), -1);
		}
		foreach (int w in L(F(info, "words")).Select(I)) {
			a.histories.Remove(w);
			a.histories.Insert(0, w);
		}
		a.histories = a.histories.Take(a.maxHistory).ToList();
		// A word said from the own word book (its fWords flag 4) counts one use in each book that holds it.
		foreach (string w in L(F(info, "words")).Zip(L(F(info, "fWords")), (w, f) => (I(f) & 4) != 0 ? I(w).ToString() : null)) {
			foreach (Dictionary<string, int> book in a.books.Where(b => w != null && b.ContainsKey(w))) {
				book[w]++;
			}
		}
		string[] g = Grade(a.grade);
		if (m[0] == 0 && info != null && info.IsObject) {
			// A ranking battle stays as a ghost for others: the posted words, times and items, and who fought.
			foreach (string k in new[] { "words", "wTimes", "fWords", "items", "iTimes" }.Where(k => F(info, k) == null)) {
				info[k] = J(new int[0]);
			}
			info["name"] = a.name;
			info["league"] = Col(g, 4);
			info["classId"] = Col(g, 0);
			info["gradeId"] = Col(g, 1);
			info["avatarEquip"] = AvatarEquip(a);
			a.battle = info;
		}
		a.weeklyTP += TP;
		a.weeklyAP += AP;
		a.bestTP = Math.Max(a.bestTP, TP);
		a.bestAP = Math.Max(a.bestAP, AP);
		int coins = win ? 100 : 20, bp = m[0] != 0 ? 0 : (win ? 10 : 2) * (m[3] + 1);
		a.coin += coins;
		if (a.bp + bp >= NextBp(a.bp)) {
			Send(a, "バトルポイント達成ボーナス", BpReward);
		}
		a.bp += bp;
		if (m[0] == 0 && m[1] == 0) {
			// The grade gauge: a win at a full gauge goes up a grade, a loss at an empty one down.
			if (win && a.ratio >= 1 && a.grade + 1 < Grades.Count || !win && a.ratio <= 0 && a.grade > 0) {
				a.grade += win ? 1 : -1;
				a.ratio = 0.5;
			} else {
				a.ratio = Math.Max(0, Math.Min(1, a.ratio + (win ? Dbl(g, 2) : -Dbl(g, 3))));
			}
			a.bestGrade = Math.Max(a.bestGrade, a.grade);
		}
		Ev e = Events.FirstOrDefault(x => x.id == m[1]);
		bool rannyuBoss = m[0] == 0 && e != null && (e.type == 19 || e.type == 20);
		JsonData ev = m[0] == 1 || m[0] == 2 || rannyuBoss ? Progress(a, m[1]) : null, boss = Boss(a, e, m[2]);
		if (e != null && e.type == 34 && boss != null) {
			// A raid boss keeps the HP that the battle left (EHP), per rank as VsBossRaidEvent reads it.
			JsonData battles = Child(ev, "battles"), last = L(F(battles, S(boss, "rank"))).LastOrDefault();
			battles[S(boss, "rank")] = J(new[] { new {
				rank = I(boss, "rank"), name = S(boss, "charName"), hp = I(q, "EHP"), lastBattle = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
				battleCnt = I(last, "battleCnt") + 1, defeatedCnt = I(last, "defeatedCnt") + (win ? 1 : 0),
			} });
		}
		if (m[0] == 1 || rannyuBoss) {
			ev["progress"] = I(ev, "progress") + (win ? 1 : 0);
			JsonData count = Child(ev, win ? "wins" : "loses");
			count[m[2].ToString()] = I(count, m[2].ToString()) + 1;
		} else if (m[0] == 2 && m[2] >= 0) {
			// As EventProgress.SetCleared: a mission success counts up, a failure resets.
			List<int> cleared = L(F(ev, "cleared")).Select(I).ToList();
			cleared.AddRange(new int[Math.Max(0, m[2] + 1 - cleared.Count)]);
			cleared[m[2]] = result == 5 ? cleared[m[2]] + 1 : 0;
			ev["cleared"] = J(cleared);
		}
		var rewards = new List<object> { new { name = win ? "勝利ボーナス" : "参加ボーナス", bp, coin = coins, eqs = new int[0][], description = coins + "ボタン獲得", se = string.Empty, words = new int[0], items = new Dictionary<string, int>() } };
		var ids = new List<int>();
		if (boss != null && win && m[2] < 0) {
			// A boss event pays the reward of the opponent just beaten (the row VsBossEvent.DoStamp
			// stamps as got; the last row once past the list).
			rewards.Add(Pay(a, F(boss, "reward"), "撃破報酬", ids));
		}
		if (m[0] == 2 && m[2] >= 0 && L(F(ev, "cleared")).Select(I).ElementAt(m[2]) == 1) {
			// A mission's first clear (Mission.IsFirstClear) pays its reward: the card is the normal
			// missions' tenth of the index, or the event mission's own card.
			int card = e.type == 26 ? m[2] / 10 + 1 : int.Parse(e.@params);
			string[] row = Missions.FirstOrDefault(r => Col(r, 2) == card && Col(r, 3) == m[2] % 10 + 1);
			if (row != null) {
				rewards.Add(Pay(a, JsonMapper.ToObject(row[13])["reward"], "ミッション報酬", ids));
			}
		}
		return new {
			status = Status(a), items = Items(a), statusVs = StatusVs(a), ids, rewards,
			evProgress = ev, message = string.Empty, nextBp = NextBp(a.bp), reward = JsonMapper.ToJson(new { reward = new { items = BpReward } }),
		};
	}

	// Gives a reward {items, equips} and answers its entry in a result's rewards; new equipment ids go to ids.
	object Pay(Account a, JsonData reward, string name, List<int> ids)
	{
		JsonData items = F(reward, "items"), equips = F(reward, "equips");
		var got = new Dictionary<string, int>();
		var eqs = new List<int[]>();
		foreach (string k in items != null && items.IsObject ? items.Keys : new string[0]) {
			AddItem(a, k, got[k] = I(items[k]));
		}
		foreach (string k in equips != null && equips.IsObject ? equips.Keys : new string[0]) {
			for (int n = 0; n < I(equips[k]); n++) {
				if (a.eqs.All(e => e[1] != int.Parse(k))) {
					ids.Add(int.Parse(k));
				}
				eqs.Add(new[] { a.nextId++, int.Parse(k), 0 });
				a.eqs.Add(eqs.Last());
			}
		}
		return new { name, bp = 0, coin = 0, eqs, description = "報酬を受け取りました", se = string.Empty, words = new int[0], items = got };
	}

	// The row of an event's boss table that a battle is against: the rank asked for (a rematch's row),
	// else the one its progress has reached, the last once past the table; null without a table.
	JsonData Boss(Account a, Ev ev, int rank)
	{
		JsonData infos = ev == null || ev.json == null ? null : JsonMapper.ToObject(ev.json)["display"]["infos"];
		return infos == null ? null : infos[Math.Min(rank >= 0 ? rank : I(Progress(a, ev.id), "progress"), infos.Count - 1)];
	}

	// The header ticker's lines (start, expiry, text after a header row): the events on offer, as info gives them.
	string Ticker()
	{
		Func<double, string> day = d => DateTime.Now.AddDays(d).ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
		return "start\texpire\ttext\n" + string.Concat(Events.Where(e => e.type != 9).Select(e => day(-1) + "\t" + day(30) + "\t「" + e.name + "」開催中！\n"));
	}

	// ---- shared parts of the answers

	object Common(Account a)
	{
		a.sid = Guid.NewGuid().ToString("N");
		return new {
			status = Status(a), statusVs = StatusVs(a), items = Items(a), a.uid, a.sid, a.name, campaign = false, a.supportId,
			dictionary = Dic(), words3 = a.books, wbTitles = a.titles, histories = a.histories,
			suspend = a.match == null || a.match[0] > 1 ? null : new[] { a.match[0] == 1 ? a.match[1] : 0, 1 },
			asset = new { ver = 1, url = Url + "/Asset/" }, duelUrl = Url + "/socket.io",
		};
	}

	object Dic()
	{
		return new { ver = 47, url = Url + "/Dic/130CowKBV8/" };
	}

	static object Status(Account a)
	{
		return new { a.gem, a.coin };
	}

	static object Items(Account a)
	{
		return new { a.items };
	}

	object StatusVs(Account a)
	{
		string[] g = Grade(a.grade), best = Grade(a.bestGrade);
		return new {
			league = Col(g, 4), a.rp, vsCoin = VsCoins(a), recovery = (int)(CoinsFullAt(a) - DateTime.Now).TotalSeconds,
			a.eqs, a.avatar, a.avatars, a.bp, rank = Rank(a), a.maxHistory, a.maxFriend, a.maxEquip, a.maxSubEquip, a.maxAppearance,
			a.maxWordBook, classId = Col(g, 0), gradeId = Col(g, 1), a.ratio, bestClassId = Col(best, 0), bestGradeId = Col(best, 1),
			a.weeklyTP, a.weeklyAP, a.bestTP, a.bestAP,
		};
	}

	object Friend(Account o)
	{
		string[] g = Grade(o.grade);
		return new {
			id = o.friendId, o.name, league = Col(g, 4), rank = Rank(o), classId = Col(g, 0), gradeId = Col(g, 1),
			lastAccess = o.lastAccess.ToString("yyyy/MM/dd HH:mm"), avatarEquip = AvatarEquip(o), trends = (int[])null, o.bp, wbTitle = o.titles[0],
		};
	}

	object[] Friends(IEnumerable<string> ids)
	{
		return ids.Select(ByFriendId).Where(o => o != null).Select(Friend).ToArray();
	}

	// Friends first, then the players seen last.
	List<Account> Candidates(Account a)
	{
		return accounts.Values.Where(o => o != a).OrderByDescending(o => a.friends.Contains(o.friendId)).ThenByDescending(o => o.lastAccess).Take(10).ToList();
	}

	static object[] CandInfos(Account a, List<Account> c)
	{
		return c.Select(o => (object)new { isFriend = a.friends.Contains(o.friendId), bonus = a.friends.Contains(o.friendId) ? 10 : 5 }).ToArray();
	}

	// An AvatarEquip: the current character's slots as rows [slot number 1..17, eid, exp].
	static JsonData AvatarEquip(Account o)
	{
		JsonData p = o.avatars.Count > 0 ? o.avatars[Math.Min(o.avatar, o.avatars.Count - 1)] : DefaultAvatar(o);
		Func<int, JsonData, JsonData> row = (slot, id) => {
			int[] e = o.eqs.FirstOrDefault(x => x[0] == I(id));
			return J(new[] { slot, e == null ? 0 : e[1], e == null ? 0 : e[2] });
		};
		var r = new JsonData();
		foreach (string k in Looks.Concat(new[] { "wordBook" })) {
			r[k] = I(p, k);
		}
		for (int i = 0; i < Slots.Length; i++) {
			r[Slots[i]] = row(i + 1, F(p, Slots[i]));
		}
		r["sub"] = J(Enumerable.Range(0, 4).Select(i => row(10 + i, L(F(p, "sub")).ElementAtOrDefault(i))).ToArray());
		r["appearance"] = J(Enumerable.Range(0, 4).Select(i => row(14 + i, L(F(p, "appearance")).ElementAtOrDefault(i))).ToArray());
		return r;
	}

	// An AvatarParam wearing the default item (rarity 0) of each position.
	static JsonData DefaultAvatar(Account o)
	{
		Func<int, int> id = pos => DefaultEquip(o, pos, o.sex);
		var p = new JsonData();
		foreach (string k in Looks.Concat(new[] { "wordBook" })) {
			p[k] = k == "sex" ? o.sex : 0;
		}
		for (int i = 0; i < Slots.Length; i++) {
			p[Slots[i]] = id(SlotPositions[i]);
		}
		p["sub"] = J(Enumerable.Range(1, 4).Select(id).ToArray());
		p["appearance"] = J(Enumerable.Range(1, 4).Select(id).ToArray());
		return p;
	}

	// The id of the account's default item (rarity 0) of a position that fits the sex, else 0.
	static int DefaultEquip(Account o, int pos, int sex)
	{
		return o.eqs.Select(e => new { e, c = Equip(e[1]) })
			.Where(x => Col(x.c, 4) == pos && Col(x.c, 11) == 0 && (Col(x.c, 13) == 2 || Col(x.c, 13) == sex)).Select(x => x.e[0]).FirstOrDefault();
	}

	Account NewAccount(string uid, string name, int sex)
	{
		var a = new Account { uid = uid, name = name, sex = sex };
		a.supportId = string.Join(".", Enumerable.Range(0, 3).Select(i => rnd.Next(100, 1000)));
		do {
			a.friendId = rnd.Next(10000000, 100000000).ToString(); // 8 digits, as the friend search and code input take
		} while (ByFriendId(a.friendId) != null);
		AddDefaultEquips(a);
		Send(a, "はじめてのプレゼント", D(Coin, 500, 20003, 1));
		accounts[uid] = a;
		return a;
	}

	static void AddDefaultEquips(Account a)
	{
		foreach (string[] c in Equips.Where(c => Col(c, 11) == 0)) {
			a.eqs.Add(new[] { a.nextId++, Col(c, 0), 0 });
		}
	}

	Account Mover(JsonData q, int missing)
	{
		Account a = accounts.Values.FirstOrDefault(o => o.supportId == S(q, "supportId") && o.code != null && o.code == S(q, "code"));
		if (a == null) {
			throw new ApiError(missing, "データがありません");
		}
		if (a.codeExpires < DateTime.Now) {
			throw new ApiError(4003, "パスワードの有効期限が切れています");
		}
		return a;
	}

	// The account of a request: by its session key, else by its uid.
	Account Who(string api, JsonData q)
	{
		if (api == "login" || api == "accountInfo" || api == "moveIn") {
			return null;
		}
		string sid = S(q, "sid"), uid = S(q, "uid");
		Account a = accounts.Values.FirstOrDefault(o => !string.IsNullOrEmpty(sid) && o.sid == sid || uid != null && o.uid == uid);
		if (a == null) {
			throw new ApiError(10003, "セッション:もう一度ログインしてください");
		}
		a.lastAccess = DateTime.Now;
		return a;
	}

	Account ByFriendId(string id)
	{
		return accounts.Values.FirstOrDefault(o => o.friendId == id);
	}

	Account Other(Account a, string id)
	{
		Account o = ByFriendId(id);
		if (o == null) {
			throw new ApiError(6031, "IDが見つかりません");
		}
		if (o == a) {
			throw new ApiError(6032, "自分のIDです");
		}
		return o;
	}

	void Ask(Account a, string id)
	{
		Account o = Other(a, id);
		if (!o.friends.Contains(a.friendId)) {
			o.askings.Add(a.friendId);
		}
	}

	// Takes an equipment away; one that a character wears cannot go.
	static int[] TakeEquip(Account a, int id)
	{
		int[] e = a.eqs.FirstOrDefault(x => x[0] == id);
		if (e == null || a.avatars.Any(p => Slots.Select(s => I(p, s)).Concat(L(F(p, "sub")).Concat(L(F(p, "appearance"))).Select(I)).Contains(id))) {
			throw new ApiError(9001, "装備:この装備品は使えません");
		}
		a.eqs.Remove(e);
		return e;
	}

	// Spends gems (0), coins (1) or an item (its id).
	static void Pay(Account a, int type, int n)
	{
		int have = type == 0 ? a.gem : type == 1 ? a.coin : a.items.ContainsKey(type.ToString()) ? a.items[type.ToString()] : 0;
		if (have < n) {
			throw new ApiError(9001, type == 0 ? "ダイヤ:ダイヤが足りません" : type == 1 ? "ボタン:ボタンが足りません" : "アイテム:アイテムが足りません");
		}
		if (type > 1) {
			AddItem(a, type.ToString(), -n);
		} else if (type == 1) {
			a.coin -= n;
		} else {
			a.gem -= n;
		}
	}

	static void AddItem(Account a, string id, int n)
	{
		if (id == Coin.ToString()) {
			a.coin += n;
		} else if (id == Gem.ToString()) {
			a.gem += n;
		} else {
			a.items[id] = Math.Max(0, (a.items.ContainsKey(id) ? a.items[id] : 0) + n);
		}
	}

	void Send(Account a, string text, Dictionary<string, int> items)
	{
		a.inbox.Add(new Mail {
			id = (a.nextMail++).ToString(), description = text, expires = DateTime.Now.AddDays(30).ToString("yyyy/MM/dd"),
			items = items, equips = new Dictionary<string, int>(),
		});
	}

	JsonData Progress(Account a, int id)
	{
		JsonData p;
		if (!a.progress.TryGetValue(id, out p)) {
			Ev ev = Events.FirstOrDefault(e => e.id == id);
			a.progress[id] = p = J(new {
				eventId = id, leagueId = ev == null ? 0 : ev.league, progress = 0, cleared = new int[0], wins = new Dictionary<string, int>(),
				loses = new Dictionary<string, int>(), battles = new Dictionary<string, int>(), bestTP = 0, bestAP = 0,
			});
		}
		return p;
	}

	object[] GachaInfos()
	{
		return GachaSlots.Select(s => (object)new {
			id = s[0], name = GachaNames[s[0] - 1], expenseType = s[1], expenseCost = s[2], image = Url + "/img/slot" + s[0] + ".png", target = string.Empty, sort = s[0],
		}).ToArray();
	}

	static object[] Recycles()
	{
		return RecycleRewards.Select(r => (object)new {
			id = r[0], itemList = JsonMapper.ToJson(new { reward = new { items = D(r[1], 1) } }), description = "アイテムと交換", pts = r[2], sort = r[0],
		}).ToArray();
	}

	static DateTime CoinsFullAt(Account a)
	{
		return a.coinsFullAt > DateTime.Now ? a.coinsFullAt : DateTime.Now;
	}

	// As PlayerVs.GetVsCoins: a count of 4 or more stands; below, a coin is missing for each started
	// interval of the whole minutes (any part counting) until full.
	static int VsCoins(Account a)
	{
		double minutes = Math.Ceiling(Math.Max(0, (a.coinsFullAt - DateTime.Now).TotalMinutes));
		return a.vsCoins >= TimedCoins ? a.vsCoins : Math.Max(0, TimedCoins - (int)Math.Ceiling(minutes / CoinMinutes));
	}

	int Rank(Account a)
	{
		return 1 + accounts.Values.Count(o => o.bp > a.bp);
	}

	static int NextBp(int bp)
	{
		return (bp / 100 + 1) * 100;
	}

	static string[] Grade(int i)
	{
		return i < Grades.Count ? Grades[i] : new[] { "1", "1", "0.5", "0.5", "1", "0" };
	}

	// The level of an equipment row [id, eid, exp]: the ExpTable row of its rarity whose threshold
	// its exp has not reached, less one (the last level past them all); rarity 0 is level 1.
	static int Level(int[] e)
	{
		int rarity = Col(Equip(e[1]), 11);
		List<string[]> rows = Exps.Where(r => Col(r, 0) == rarity).ToList();
		string[] next = rows.FirstOrDefault(r => Col(r, 3) > e[2]);
		return rarity == 0 ? 1 : next == null ? rows.Count : Col(next, 2) - 1;
	}

	static string[] Equip(int eid)
	{
		return Equips.FirstOrDefault(c => Col(c, 0) == eid);
	}

	static bool Ng(string text)
	{
		return !string.IsNullOrEmpty(text) && NgWords.Any(text.Contains);
	}

	// The events on offer, each in its own event row of the League table (the game copies a result's
	// progress to every event of its league and keys the boss tables by league).
	static Ev[] MakeEvents()
	{
		List<string[]> cards = Table("MissionCard_v230");
		var list = new[] {
			new Ev { id = 1, type = 9, league = 1003, name = "tutorial1" }, new Ev { id = 2, type = 9, league = 1004, name = "tutorial2" },
			new Ev { id = 3, type = 8, league = 1001, name = "放課後バトル" }, new Ev { id = 4, type = 27, league = 1005, name = "乱入バトル", costAmount = 1 },
			new Ev { id = 5, type = 26, league = 1006, name = "ミッション", @params = Math.Max(1, cards.Count(c => Col(c, 0) < 1000)).ToString() },
			new Ev { id = 6, type = 35, league = 1007, name = "イベントミッション", @params = cards.Select(c => Col(c, 0)).FirstOrDefault(id => id >= 1000).ToString() },
			new Ev { id = 7, type = 10, league = 1002, name = "番長襲来", @params = "3" }, new Ev { id = 8, type = 34, league = 1008, name = "レイドバトル" },
			new Ev { id = 9, type = 19, league = 1009, name = "乱入番長", costAmount = 1 },
		};
		foreach (Ev e in list.Where(e => e.type == 10 || e.type == 34 || e.type == 19)) {
			e.json = JsonMapper.ToJson(new {
				display = new {
					e.league, infos = Enumerable.Range(1, 3).Select(r => new {
						rank = r, charName = "番長" + r, title = string.Empty, iconData = string.Empty, boss = r == 3 ? 0 : 1, loop = 0,
						description = string.Empty, scenario = 0, scenarioCondition = new int[0], scenarioGp = new int[0], afterScenario = 0,
						listData = string.Empty, initHP = 2000 * r, reward = new { items = D(Coin, 100 * r) },
					}).ToArray(),
				}
			});
		}
		return list;
	}

	// A text table of the game's Resources: rows after the header, "#" rows skipped, split by sep.
	static List<string[]> Table(string name, int skip = 1, char sep = '\t')
	{
		string dir = Locations.Resources;
		string file = dir == null ? null : Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
		return file == null ? new List<string[]>() : File.ReadAllText(file).Split('\n').Skip(skip)
			.Where(r => !r.StartsWith("#") && r.Trim().Length > 0).Select(r => r.Trim().Split(sep)).ToList();
	}

	// ---- small JSON helpers

	static Dictionary<string, int> D(params int[] kv)
	{
		return Enumerable.Range(0, kv.Length / 2).ToDictionary(i => kv[2 * i].ToString(), i => kv[2 * i + 1]);
	}

	// LitJson's validating writer refuses a JsonData as the value of a member, so this one does not validate.
	static JsonData J(object o)
	{
		var writer = new JsonWriter { Validate = false };
		JsonMapper.ToJson(o, writer);
		return JsonMapper.ToObject(writer.ToString());
	}

	// The object under k, made anew where it is missing or not an object.
	static JsonData Child(JsonData q, string k)
	{
		JsonData v = F(q, k);
		return v != null && v.IsObject ? v : q[k] = J(new Dictionary<string, int>());
	}

	static bool Has(JsonData q, string k)
	{
		return q != null && q.IsObject && q.ContainsKey(k);
	}

	static JsonData F(JsonData q, string k)
	{
		return Has(q, k) ? q[k] : null;
	}

	static string S(JsonData q, string k)
	{
		JsonData v = F(q, k);
		return v == null ? null : v.IsString ? (string)v : v.ToJson();
	}

	static int I(JsonData v)
	{
		return v == null ? 0 : v.IsString ? int.Parse((string)v) : v.IsBoolean ? ((bool)v ? 1 : 0) : (int)Convert.ToDouble(v.ToString());
	}

	static int I(JsonData q, string k)
	{
		return I(F(q, k));
	}

	static bool B(JsonData q, string k)
	{
		JsonData v = F(q, k);
		return v != null && v.IsBoolean && (bool)v;
	}

	static IEnumerable<JsonData> L(JsonData v)
	{
		return v != null && v.IsArray ? Enumerable.Range(0, v.Count).Select(i => v[i]) : Enumerable.Empty<JsonData>();
	}

	static int Col(string[] c, int i)
	{
		int v;
		return c != null && i < c.Length && int.TryParse(c[i], out v) ? v : 0;
	}

	static double Dbl(string[] c, int i)
	{
		double v;
		return c != null && i < c.Length && double.TryParse(c[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0.5;
	}
}
