/*
 * Holds the friend data for the game in static fields: the friend, request and candidate lists
 * that callers hand in, plus the per-candidate details. It also keeps two lists of server ids the
 * user has already seen, which are saved in prefs. The setters store the passed lists as they are.
 * Lookups such as IsFriend and GetBonus match players by serverId. AskCompanion checks the friend
 * slot limit before it sends a request. The seen-id lists must be loaded through LoadCheckedLists
 * before any counting or checking method runs.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class FriendManager : MonoBehaviour
{
	/// <summary>
	/// Each setter below stores the list object it is given, so later changes the caller makes to
	/// that list show up here.
	/// </summary>
	private static List<PlayerVs> friends = new List<PlayerVs>();
	private static List<PlayerVs> askings = new List<PlayerVs>();
	private static List<PlayerVs> candidates = new List<PlayerVs>();
	/// <summary>
	/// IsFriend and GetBonus first find the matching object in candidates by serverId, and only
	/// then use that object as the key here.
	/// </summary>
	private static Dictionary<PlayerVs, NetworkManager.CandInfo> candInfos = new Dictionary<PlayerVs, NetworkManager.CandInfo>();

	/// <summary>
	/// The friend slot limit stays 0 until SetMax runs. With 0, AskCompanion treats the list as
	/// full even when it is empty, because 0 &lt;= 0.
	/// </summary>
	private static int max = 0;

	private static bool isAsked = false;

	public static void SetAsked(bool isAsked)
	{
		FriendManager.isAsked = isAsked;
	}

	public static bool IsAsked()
	{
		return isAsked;
	}

	public static void SetFriends(List<PlayerVs> players)
	{
		friends = players;
		VsRenderManager.cacheFriendsDic.RemoveUnuseCache();
	}

	public static void SetAskings(List<PlayerVs> players)
	{
		askings = players;
		// Any non-empty request list sets the flag, and an empty one clears it.
		isAsked = players.Any();
	}

	public static void SetCandidates(List<PlayerVs> players, NetworkManager.CandInfo[] candInfos)
	{
		candidates = players;

		// Old entries are cleared first, so only the current candidates remain. candInfos is
		// paired with players by index, so it needs at least as many entries, and a player listed
		// twice would make Add throw.
		FriendManager.candInfos.Clear();
		for (int i = 0; i < candidates.Count; i++) {
			FriendManager.candInfos.Add(candidates[i], candInfos[i]);
		}

		VsRenderManager.cacheFriendsDic.RemoveUnuseCache();
	}

	public static void SetCandidate(PlayerVs player)
	{
		candidates = new List<PlayerVs>{ player };
		VsRenderManager.cacheFriendsDic.RemoveUnuseCache();
	}

	public static List<PlayerVs> GetFriends()
	{
		return friends;
	}

	public static List<PlayerVs> GetCandidates()
	{
		return candidates;
	}

	public static List<PlayerVs> GetAskings()
	{
		return askings;
	}

	public static void SetMax(int maxFriend)
	{
		max = maxFriend;
	}

	public static int GetMax()
	{
		return max;
	}

	/// <summary>
	/// Matching is by serverId. A hit in the friend list returns true first. Otherwise a
	/// candidate's stored isFriend flag decides, and a player in neither list gives false.
	/// </summary>
	public static bool IsFriend(PlayerVs who)
	{
		// 自分のフレンドリストから特定ユーザーを探す
		PlayerVs friend = friends.FirstOrDefault(f => f.serverId.Equals(who.serverId));
		if (friend != null) {
			return true;
		}

		// 自分のフレンド申請の候補者一覧から特定ユーザーを探す
		PlayerVs cand = candidates.FirstOrDefault(f => f.serverId.Equals(who.serverId));
		if (cand != null) {
			return candInfos[cand].isFriend;
		}

		return false;
	}

	public static int GetBonus(PlayerVs who)
	{
		PlayerVs cand = candidates.FirstOrDefault(f => f.serverId.Equals(who.serverId));
		// A player who is not among the candidates gets a bonus of 0.
		return cand != null ? candInfos[cand].bonus : 0;
	}

	/// <summary>
	/// When friends are at or above max (for example max 30 with 30 friends), this only shows a
	/// dialog, which offers an expansion if UseGemProcessUtil allows one. Otherwise it sends the
	/// request and logs the event. onSuccess is passed on only on the send path.
	/// </summary>
	public static void AskCompanion(PlayerVs companion, Action onSuccess, Action onFriendSlotMax, Action onSuccessSlotExpand, Action onCancelSlotExpand)
	{
		if (GetMax() <= GetFriends().Count) {
			if (UseGemProcessUtil.IsFriendSlotExpandable()) {
				// フレンドが満杯の場合はフレンド枠を増やすか聞く
				MessageDialog.TwoButton(
						string.Empty,
						"自分のフレンド枠が一杯のため、\nこれ以上申請できません。\nフレンド枠を拡張しますか？",
						"はい",
						"いいえ",
						() => {
							UseGemProcessUtil.FriendSlotExpand(() => {
								onSuccessSlotExpand();
							});
						},
						onCancelSlotExpand);
			} else {
				// フレンドが満杯の場合は申請できないと伝える
				MessageDialog.OneButton(
					string.Empty,
					"自分のフレンド枠が一杯のため、\nこれ以上申請できません。",
					"閉じる",
					onFriendSlotMax);
			}
		} else {
			NetworkManager.AskFriend(companion.serverId, NetworkManager.OnSuccess(onSuccess), false);
			Analyzer.TrackEvent(Analyzer.Category.Friend, "Friend_Ask_After_Battle");
		}
	}



	private const string CheckedFriendListPrefsKey = "CheckedFriendList";
	private const string CheckedAskingListPrefsKey = "CheckedAskingList";
	/// <summary>
	/// Both lists stay null until LoadCheckedLists runs, so every method below that reads them
	/// depends on that call having been made first.
	/// </summary>
	private static List<string> checkedFriends;
	private static List<string> checkedAskings;

	public static void LoadCheckedLists()
	{
		if (GameManager.PrefsHasKey(CheckedFriendListPrefsKey)) {
			checkedFriends = GameManager.PrefsGet<List<string>>(CheckedFriendListPrefsKey);
		} else {
			checkedFriends = new List<string>();
			// A missing key is written at once with an empty list, so the prefs entry exists from
			// then on.
			SaveCheckedFriendList();
		}

		if (GameManager.PrefsHasKey(CheckedAskingListPrefsKey)) {
			checkedAskings = GameManager.PrefsGet<List<string>>(CheckedAskingListPrefsKey);
		} else {
			checkedAskings = new List<string>();
			SaveCheckedAskingList();
		}
	}

	private static void SaveCheckedFriendList()
	{
		GameManager.PrefsSet(CheckedFriendListPrefsKey, checkedFriends);
	}

	private static void SaveCheckedAskingList()
	{
		GameManager.PrefsSet(CheckedAskingListPrefsKey, checkedAskings);
	}

	public static int GetNewFriendCount()
	{
		// Counts friends whose id is not in the checked list. For example, 5 friends with 3 of
		// their ids checked gives 2.
		int count = 0;
		foreach (var friend in friends) {
			if (!checkedFriends.Contains(friend.serverId)) {
				count++;
			}
		}
		return count;
	}

	public static int GetNewAskingCount()
	{
		int count = 0;
		foreach (var asking in askings) {
			if (!checkedAskings.Contains(asking.serverId)) {
				count++;
			}
		}
		return count;
	}

	public static bool IsNewFriend(PlayerVs who)
	{
		if (!checkedFriends.Contains(who.serverId)) {
			return true;
		}
		return false;
	}

	public static bool IsNewAsking(PlayerVs who)
	{
		if (!checkedAskings.Contains(who.serverId)) {
			return true;
		}
		return false;
	}

	public static void AddCheckedFriend(PlayerVs who)
	{
		AddCheckedFriend(who.serverId);
	}

	/// <summary>
	/// Duplicate ids are skipped, but the list is saved on every call even when nothing changed.
	/// </summary>
	public static void AddCheckedFriend(string id)
	{
		if (!checkedFriends.Contains(id)) {
			checkedFriends.Add(id);
		}
		SaveCheckedFriendList();
	}

	public static void AddCheckedAsking(PlayerVs who)
	{
		if (!checkedAskings.Contains(who.serverId)) {
			checkedAskings.Add(who.serverId);
		}
		SaveCheckedAskingList();
	}

	/// <summary>
	/// Once an id is removed, the same player counts as new again if they reappear.
	/// </summary>
	public static void RemoveCheckedFriend(string id)
	{
		if (checkedFriends.Contains(id)) {
			checkedFriends.Remove(id);
		}
		SaveCheckedFriendList();
	}

	public static void RemoveCheckedAsking(string id)
	{
		if (checkedAskings.Contains(id)) {
			checkedAskings.Remove(id);
		}
		SaveCheckedAskingList();
	}


	// @debug methods.
	public static void _DebugClearCheckedLists()
	{
		// Only the stored keys are deleted. The in-memory lists keep their contents until
		// LoadCheckedLists runs again and recreates them empty.
		GameManager.PrefsDeleteKey(CheckedFriendListPrefsKey);
		GameManager.PrefsDeleteKey(CheckedAskingListPrefsKey);
	}
}
