/*
 * Drives the friend menu screen. On enable it sets the header and shows the player's own search
 * id, fetching and storing one the first time. It also shows badges that count the friends and
 * requests FriendManager reports as unseen. Buttons open the friend list for removal or the
 * request list for acceptance. Opening an entry's dialog marks it as seen, and closing the list
 * recomputes the badges. A search by id runs a confirm request, then a confirmation dialog, then
 * the actual request, with error handlers registered before each network call.
 */
using System;
using UnityEngine;

public class FriendMenu : MonoBehaviour
{
	private const string MyIdPrefsKey = "MyFriendInvitationId";
	private GameObject panel;
	private PlayerVs selectedFriend;

	private void OnEnable()
	{
		MenuHeader.headerIsEnable = false;
		BgManager.SetBg(BgManager.CommonBg.fireVs);
		ResetHeader();

		// The panel is looked up by name only once and then reused on later enables.
		panel = panel ?? GameObject.Find("FriendMenuPanel");
		SetupMyId();
		UpdateCounters();
		panel.SetLabelFont("Menu/FriendList/Counter/Label");
		panel.SetLabelFont("Menu/FriendRequest/Counter/Label");

		TopMenu.OpenAd();
	}

	public void ResetHeader()
	{
		MenuHeader.ShowHeader(true, true);
		MenuHeader.SetHeader("017_MenuLabel_Frend","017_MenuLabelImage_Friend");
		MenuHeader.SetBackButtonDelegate(BackButtonClick);
	}

	private void SetupMyId()
	{
		// If already registered, show current id.
		if (GameManager.PrefsHasKey(MyIdPrefsKey)) {
			SetMyId(GameManager.PrefsGet<string>(MyIdPrefsKey));
		}
		// Or register as a candidate.
		else {
			// With no stored id, the code from NetworkManager is shown and saved in the callback,
			// so later enables read it from prefs instead of asking the server again.
			NetworkManager.InviteFriend(() => {
					string code = NetworkManager.GetCode();
					SetMyId(code);
					GameManager.PrefsSet(MyIdPrefsKey, code);
				});
		}
	}

	private void SetMyId(string id)
	{
		panel.SetLabel("SearchAndMyId/MyIdBox/Label", id);
	}

	private void UpdateCounters()
	{
		SetFriendListCounter(FriendManager.GetNewFriendCount());
		SetFriendRequestCounter(FriendManager.GetNewAskingCount());
	}

	/// <summary>
	/// A positive count shows the badge with the number, so 3 shows "3". Zero or less hides the
	/// badge.
	/// </summary>
	private void SetFriendListCounter(int num)
	{
		if (num > 0) {
			panel.FindChild("Menu/FriendList/Counter").SetActive(true);
			panel.SetLabel("Menu/FriendList/Counter/Label", num.ToString());
		} else {
			panel.FindChild("Menu/FriendList/Counter").SetActive(false);
		}
	}

	private void SetFriendRequestCounter(int num)
	{
		if (num > 0) {
			panel.FindChild("Menu/FriendRequest/Counter").SetActive(true);
			panel.SetLabel("Menu/FriendRequest/Counter/Label", num.ToString());
		} else {
			panel.FindChild("Menu/FriendRequest/Counter").SetActive(false);
		}
	}

	public void OnClickOpenFriendList()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		VsFriendSelectList.Show(
			VsFriendSelectList.Mode.Remove,
			CloseFriendList,
			OpenFriendDialogForRemove);
		TopMenu.CloseAd();
	}

	/// <summary>
	/// The friend is marked checked and the New mark is hidden when the dialog opens, not after a
	/// removal. Just viewing an entry clears its new state.
	/// </summary>
	public void OpenFriendDialogForRemove(VsFriendListItemInfo friend)
	{
		FriendDialog.Open(
			FriendDialog.Mode.Remove,
			friend.playerVs,
			() => OnClickFriendRemove(friend.playerVs.serverId),
			null,
			null);

		selectedFriend = friend.playerVs;
		FriendManager.AddCheckedFriend(friend.playerVs);
		friend.go.FindChild("ListItem/New").SetActive(false);
	}

	public void OnClickOpenFriendRequest()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		VsFriendSelectList.Show(
			VsFriendSelectList.Mode.Add,
			CloseFriendList,
			OpenFriendDialogForAccept);
		TopMenu.CloseAd();
	}

	/// <summary>
	/// Accept goes through FriendAccept, and the dialog's last callback rejects through
	/// RequestReject. As with removal, opening the dialog already counts the request as seen.
	/// </summary>
	public void OpenFriendDialogForAccept(VsFriendListItemInfo friend)
	{
		string id = friend.playerVs.serverId;
		FriendDialog.Open(
			FriendDialog.Mode.Add,
			friend.playerVs,
			() => FriendAccept(id),
			null,
			() => RequestReject(id));

		selectedFriend = friend.playerVs;
		FriendManager.AddCheckedAsking(friend.playerVs);
		friend.go.FindChild("ListItem/New").SetActive(false);
	}

	/// <summary>
	/// The counters are recomputed here because entries may have been marked as seen while the list
	/// was open.
	/// </summary>
	public void CloseFriendList()
	{
		VsFriendSelectList.Hide();
		ResetHeader();
		UpdateCounters();
		TopMenu.OpenAd();
	}

	public void OnClickInviteCodePublish()
	{
		ServerMessageUtil.Invite();
		TopMenu.CloseAd();
	}

	public void OnClickInviteCodeInput()
	{
		InputDialog.CodeInput(
			ServerMessageUtil.InviteCode,
			null,
			8);
		TopMenu.CloseAd();
	}

	public void OnClickFriendSearch()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		string id = panel.FindChild("SearchAndMyId/InputBox").GetComponent<UIInput>().value;
		// Only input that is exactly eight characters after trimming is sent. Anything else just
		// plays the error sound and makes no request.
		if (id.Trim().Length == 8) {
			// The handlers are registered before each request so they are in place when the server
			// answers with those codes.
			RegistIdError();
			NetworkManager.InviteFriendConfirm(
				id,
				NetworkManager.OnSuccess(() => {
					AskInviteFriendExec(id);
				}));
		} else {
			GameManager.PlaySFX("se_sys_error");
		}
	}

	// フレンド申請確認
	private void AskInviteFriendExec(string id)
	{
		// This shows the first candidate's name, so the candidate list must be non-empty once the
		// confirm call has succeeded.
		var players = FriendManager.GetCandidates();
		MessageDialog.TwoButton(
			string.Empty,
			$"[4d9a08]{players[0].GetName()}[-]\n\nこのプレイヤーに\nフレンド申請しますか？",
			"申請する",
			"キャンセル",
			() => OnExecInviteFriendCode(id),
			null);
	}

	private void OnExecInviteFriendCode(string id)
	{
		RegistIdError();
		NetworkManager.InviteFriendCode(
			id,
			NetworkManager.OnSuccess(() => {
				MessageDialog.OneButton(string.Empty, "フレンド申請しました。", "閉じる", null);
				Analyzer.TrackEvent(Analyzer.Category.Friend, "Friend_Ask_After_Search");	
			}));	
	}

	private void RegistIdError()
	{
		// Each handler clears the error state before it opens its own dialog.
		NetworkManager.RegisterErrorHandler(6031, () => {
			NetworkManager.ResetError();
			MessageDialog.Open("dlgUserIDError");
		});
		// 自分のIDで申請してきた
		NetworkManager.RegisterErrorHandler(6032, () => {
			NetworkManager.ResetError();
			MessageDialog.Open("dlgOwnIDError");
		});
	}

	public void OnClickCopyToClipboardMyId()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		ClipBoard.ExportString(GameManager.PrefsGet<string>(MyIdPrefsKey));
	}

	public void OnClickTweetMyId()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		SnsPostUtil.text = GetPostMyIdText();
		SnsPostUtil.word = string.Empty;
		SnsPostUtil.PostTweet();
	}

	public void OnClickSendLineMyId()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		SnsPostUtil.PostLINE(GetPostMyIdText());
	}

	private string GetPostMyIdText()
	{
		return SnsPostUtil.GetTweetText($"フレンド募集中！\n【検索用ID】{GameManager.PrefsGet<string>(MyIdPrefsKey)}\n\n");
	}
		
	
	public void OnClickFriendRemove(string id)
	{	
		// Removal asks for a second confirmation in a dialog before the server call is made.
		MessageDialog.Open("dlgFriendDeleteCheck", () => FriendRemove(id));
	}

	public void FriendRemove(string id)
	{
		NetworkManager.RemoveFriend(
			id,
			NetworkManager.OnSuccess(() => {
				VsFriendSelectList.UpdateList() ;
				// After a successful removal the id leaves the checked list, so the player would
				// count as new if added again.
				FriendManager.RemoveCheckedFriend(id);
				Analyzer.TrackEvent(Analyzer.Category.Friend, "Friend_Remove");
			}));
	}

	public void FriendAccept(string id)
	{
		// The local slot check runs first, so a full list never reaches the server. The handler
		// below covers the case where the server still reports the list as full.
		if (FriendManager.GetMax() <= FriendManager.GetFriends().Count) {
			AskExpandFriendSlot();
		} else {
			// フレンドが満員
			NetworkManager.RegisterErrorHandler(6001, () => {
				NetworkManager.ResetError();
				AskExpandFriendSlot();
			});						
			// 相手のフレンドが満員
			NetworkManager.RegisterErrorHandler(6002, () => {
				NetworkManager.ResetError();
				AskRequestReject(id);
			});

			NetworkManager.AcceptFriend(
				id,
				true,
				NetworkManager.OnSuccess(() => {
					VsFriendSelectList.UpdateList();
					// The accepted id moves from the checked requests to the checked friends, so
					// the new friend is not counted as new.
					FriendManager.RemoveCheckedAsking(id);
					FriendManager.AddCheckedFriend(id);
					Analyzer.TrackEvent(Analyzer.Category.Friend, "Friend_Accept");
				}));	
		}	
	}

	private void AskExpandFriendSlot()
	{
		if (UseGemProcessUtil.IsFriendSlotExpandable()) {
			MessageDialog.TwoButton(
					string.Empty,
					"自分のフレンド枠が一杯のため、\nこれ以上承認できません。\nフレンド枠を拡張しますか？",
					"はい",
					"いいえ",
					() => UseGemProcessUtil.FriendSlotExpand(null),
					null);
		} else {
			MessageDialog.OneButton(
				string.Empty,
				"自分のフレンド枠が一杯のため、\nこれ以上承認できません。",
				"閉じる",
				null);
		}
	}

	private void AskRequestReject(string id)
	{
		MessageDialog.TwoButton(
			string.Empty,
			"相手のフレンド枠が一杯のため、\n承認できませんでした。\nこの申請を拒否しますか？",
			"はい",
			"いいえ",
			() => RequestReject(id),
			null);
	}

	/// <summary>
	/// Rejecting uses the same accept call with false, then refreshes the list on success.
	/// </summary>
	public void RequestReject(string id)
	{
		NetworkManager.AcceptFriend(
				id,
				false,
				NetworkManager.OnSuccess(() => VsFriendSelectList.UpdateList()));		
	}

	/// <summary>
	/// This needs no instance state, so it can be static and still serve as the back-button
	/// delegate set in ResetHeader.
	/// </summary>
	private static void BackButtonClick()
	{
		SceneManager.Transit("VGoToTopMenu");
		InputCanceler.SetActiveInTransit();
		MenuHeader.headerIsEnable = false;
		TopMenu.CloseAd();
	}

	private void ClearFriendSearch()
	{
	}
}
