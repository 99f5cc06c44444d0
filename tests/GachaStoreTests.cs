using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class GachaStoreTests
{
	static MessageDialog dialog;

	static void NewAccount(string name)
	{
		GameRun.Start();
		Make("InputCanceler", typeof(InputCanceler));
		GameManager.player.sex = 0;
		GameManager.player.name = GameManager.playerVs.name = name;
		GameRun.Call(done => NetworkManager.Create(done));
	}

	// The objects a scene holds and the code finds by name: a path of GameObjects, components on the last.
	static GameObject Make(string path, params Type[] components)
	{
		Transform t = null;
		foreach (string part in path.Split('/')) {
			Transform next = t == null ? GameObject.Find(part)?.transform : t.Find(part);
			if (next == null) {
				next = new GameObject(part).transform;
				next.parent = t;
			}
			t = next;
		}
		foreach (Type c in components) {
			t.gameObject.AddComponent(c);
		}
		return t.gameObject;
	}

	// The message dialogs of the common scene.
	static void Dialogs()
	{
		foreach (string p in new[] { "MsgDialog1ButtonPanel/Root/Button/ButtonLabel", "MsgDialog2ButtonPanel/Root/ButtonLeft/ButtonLabelLeft",
			"MsgDialog2ButtonPanel/Root/ButtonRight/ButtonLabelRight", "MsgDialog1ButtonPanel/Root/DialogText", "MsgDialog2ButtonPanel/Root/DialogText",
			"MsgDialog1ButtonPanel/Root/DialogTitle", "MsgDialog2ButtonPanel/Root/DialogTitle" }) {
			Make(p, typeof(UILabel));
		}
		Make("MsgDialogLongBasePanel/Root/DialogTextBase/Image", typeof(UITexture));
		Make("MsgDialogLongTextPanel");
		Make("MsgDialogWithImageBasePanel/Root/Image", typeof(UITexture));
		Make("MsgDialogWithImageTextPanel");
		dialog = Make("MessageDialog", typeof(MessageDialog)).GetComponent<MessageDialog>();
		if (MessageDialog.isActive) {
			MessageDialog.ForceClose(); // left open by a failed test
			EngineLoop.RunFrames(15);
		}
	}

	// The text of the last dialog with that many buttons.
	static string Shown(int buttons)
	{
		return GameObject.Find("MsgDialog" + buttons + "ButtonPanel/Root/DialogText").GetComponent<UILabel>().text;
	}

	// A tap on a button of that name whose onClick calls the handler, then the frames of the dialogs' fades.
	static void Click(string name, EventDelegate.Callback handler)
	{
		var button = new GameObject(name).AddComponent<UIButton>();
		EventDelegate.Add(button.onClick, handler);
		button.OnClick();
		EngineLoop.RunFrames(15);
	}

	// Job 14: the gem slot takes its price and adds the drawn equipment, marked new.
	[Fact]
	public void GachaDrawAddsEquipment()
	{
		NewAccount("ガチャ");
		GameRun.Call(done => NetworkManager.GachaInfoVs(done));
		NetworkManager.GachaInfo slot = NetworkManager.GetGachaInfos().First(i => ItemManager.GetItemIdFromTypeOrItemId(i.expenseType) == 20002);
		int gems = GameManager.playerVs.GetGems(), count = GameManager.playerVs.GetEquipsAll().Count;

		GameRun.Call(done => NetworkManager.GachaVs(slot.id, done));

		PlayerVs.Equip got = NetworkManager.GetGachaEquips().Single();
		Assert.Equal(gems - slot.expenseCost, GameManager.playerVs.GetGems());
		Assert.Equal(count + 1, GameManager.playerVs.GetEquipsAll().Count);
		Assert.True(GameManager.playerVs.HasEquip(got.id));
		Assert.InRange(got.GetRarity(), 1, 5);
		Assert.True(NetworkManager.IsNew(got));
	}

	// Job 15: the gem store lists the products; the unpaid store cancels the purchase and no gem is
	// credited; a paid purchase (the test's own switch) is credited once and listed in gemInfo.
	[Fact]
	public void GemPurchaseIsRefusedUnpaidAndCreditedWhenPaid()
	{
		NewAccount("ダイヤ");
		Dialogs();
		Make("GemStoreBasePanel/Base", typeof(BoxCollider));
		Make("GemStorePanel", typeof(UIScrollView));
		Make("GemStorePanel/Root/Offer");
		for (int i = 0; i < 6; i++) {
			foreach (string label in new[] { "GemSetName", "GemValue", "Text" }) {
				Make("GemStorePanel/Root/Gem" + i + "/" + label, typeof(UILabel));
			}
		}
		var store = Make("GemStore", typeof(GemStoreDialog)).GetComponent<GemStoreDialog>();
		int gems = GameManager.playerVs.GetGems();

		GemStoreDialog.OpenDialog();
		EngineLoop.RunFrames(5);
		Assert.Equal("vsdia10", GameObject.Find("GemStorePanel/Root/Gem0/GemSetName").GetComponent<UILabel>().text);
		Click("Buy0", store.ButtonClick);
		Click("ButtonLeft", dialog.MsgDialogButtonClick);
		Assert.Equal("購入をキャンセルしました。", Shown(1));
		Assert.Equal(gems, GameManager.playerVs.GetGems());
		Assert.False(GameManager.PrefsHasKey("GemOrderNum"));
		Click("Button", dialog.MsgDialogButtonClick);

		GoogleIAB.testPurchaseSucceeds = true;
		try {
			Click("Buy0", store.ButtonClick);
			Click("ButtonLeft", dialog.MsgDialogButtonClick);
			EngineLoop.RunUntil(() => MessageDialog.isActive, 10f);
		} finally {
			GoogleIAB.testPurchaseSucceeds = false;
		}
		Assert.Equal("購入が完了しました。", Shown(1));
		Assert.Equal(gems + 10, GameManager.playerVs.GetGems());
		Assert.False(GameManager.PrefsHasKey("GemOrderNum"));
		GameRun.Call(done => NetworkManager.GetGemInfo(done));
		Assert.Contains("購入 10個", NetworkManager.GetRawText());
		Click("Button", dialog.MsgDialogButtonClick);
		Assert.False(GemStoreDialog.isActive);
	}

	// Job 15: a battle coin spent on matching is refilled for the event's price in gems from the
	// stamina dialog.
	[Fact]
	public void StaminaRecoverRefillsBattleCoinsForGems()
	{
		NewAccount("スタミナ");
		Dialogs();
		Make("StaminaRecoverBasePanel");
		foreach (string label in new[] { "UseDia/ItemName", "UseFull/Num", "UseHalf/Num" }) {
			Make("StaminaRecoverPanel/Root/" + label, typeof(UILabel));
		}
		var recover = Make("StaminaRecover", typeof(StaminaRecoverDialog)).GetComponent<StaminaRecoverDialog>();
		GameRun.Call(done => NetworkManager.RankingMatching(false, 0, done));
		int gems = GameManager.playerVs.GetGems();
		Assert.Equal(5, GameManager.playerVs.GetVsCoins());

		StaminaRecoverDialog.Open();
		Click("UseDia", recover.OnClickListItem);
		Click("ButtonLeft", dialog.MsgDialogButtonClick);
		EngineLoop.RunUntil(() => MessageDialog.isActive, 10f);

		Assert.Equal("バトルコインが全回復しました。", Shown(1));
		Assert.Equal(6, GameManager.playerVs.GetVsCoins());
		Assert.Equal(gems - EventManager.GetVsCoinRecoverPrice(), GameManager.playerVs.GetGems());
		Click("Button", dialog.MsgDialogButtonClick);
	}
}
