using System.Linq;
using UnityEngine;
using Xunit;

public class SocialTests
{
	// A fresh start of the program, then a new account or the login of an existing one.
	static string Play(string name = null, string uid = null)
	{
		if (uid == null) {
			return GameRun.NewAccount(name);
		}
		GameRun.Relogin(uid);
		return uid;
	}

	static string[] Friends()
	{
		GameRun.Call(done => NetworkManager.LoadFriends(done));
		return FriendManager.GetFriends().Select(f => f.serverId).ToArray();
	}

	// Job 20: B finds A by the id FriendMenu shows and asks; A sees the request and accepts; both
	// list each other; A removes B and both lists are empty again.
	[Fact]
	public void FriendRequestAcceptAndRemove()
	{
		string a = Play("番長A");
		GameRun.Call(done => NetworkManager.InviteFriend(done));
		string idA = NetworkManager.GetCode();
		Assert.Equal(8, idA.Trim().Length); // FriendMenu.OnClickFriendSearch sends 8 letters only
		string b = Play("番長B");
		GameRun.Call(done => NetworkManager.InviteFriend(done));
		string idB = NetworkManager.GetCode();

		GameRun.Call(done => NetworkManager.InviteFriendConfirm(idA, done));
		Assert.Equal("番長A", FriendManager.GetCandidates()[0].GetName());
		GameRun.Call(done => NetworkManager.InviteFriendCode(idA, done));

		Play(uid: a);
		GameRun.Call(done => NetworkManager.FriendAskings(done));
		Assert.Equal(new[] { idB }, FriendManager.GetAskings().Select(f => f.serverId));
		GameRun.Call(done => NetworkManager.AcceptFriend(idB, true, done));
		Assert.Empty(FriendManager.GetAskings());
		Assert.Equal(new[] { idB }, Friends());
		Play(uid: b);
		Assert.Equal(new[] { idA }, Friends());

		Play(uid: a);
		GameRun.Call(done => NetworkManager.RemoveFriend(idB, done));
		Assert.Empty(FriendManager.GetFriends());
		Play(uid: b);
		Assert.Empty(Friends());
	}

	// Jobs 20 and 21: an invite code entered by a new player sends a present to both mail boxes;
	// receiving it credits the gems and empties the box.
	[Fact]
	public void InviteCodePresentsAreReceivedFromTheMailBox()
	{
		string a = Play("招待A");
		GameRun.Call(done => NetworkManager.Invite(done));
		string code = NetworkManager.GetCode();
		Assert.Contains(code, NetworkManager.GetMessage());
		Play("招待B");
		GameRun.Call(done => NetworkManager.InviteCode(code, done));

		foreach (string uid in new[] { null, a }) {
			if (uid != null) {
				Play(uid: uid);
			}
			GameRun.Call(done => NetworkManager.Inbox(done));
			NetworkManager.InboxInfo[] box = NetworkManager.GetInboxInformations();
			int gems = (int)GameManager.player.status.gems, coins = (int)GameManager.player.status.coins;
			GameRun.Call(done => NetworkManager.Receive(box.Select(m => m.id).ToArray(), done));
			Assert.Empty(NetworkManager.GetInboxInformations());
			Assert.Equal(gems + box.Sum(m => m.items.Where(i => i.Key == "20002").Sum(i => i.Value)), (int)GameManager.player.status.gems);
			Assert.Equal(coins + box.Sum(m => m.items.Where(i => i.Key == "20001").Sum(i => i.Value)), (int)GameManager.player.status.coins);
			Assert.Contains(box, m => m.items.ContainsKey("20002"));
		}
	}

	// Job 20 error path: a player's own invite code is refused with its dialog and sends no present.
	[Fact]
	public void OwnInviteCodeIsRefused()
	{
		Play("自分");
		UILabel shown = GameObject.Find("MsgDialog1ButtonPanel/Root/DialogText").GetComponent<UILabel>();
		GameRun.Call(done => NetworkManager.Invite(done));
		NetworkManager.InviteCode(NetworkManager.GetCode());
		Assert.True(EngineLoop.RunUntil(NetworkManager.HasErrorOccurred, 20f));

		Assert.Equal(3708, NetworkManager.GetLastErrorCode());
		Assert.Equal("自分の招待コードは使用できません。", shown.text);
		MessageDialog.ForceClose();
		NetworkManager.ResetError();
		EngineLoop.RunFrames(15);
		GameRun.Call(done => NetworkManager.Inbox(done));
		Assert.DoesNotContain(NetworkManager.GetInboxInformations(), m => m.items.ContainsKey("20002"));
	}
}
