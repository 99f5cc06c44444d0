using System.Linq;
using UnityEngine;
using Xunit;
using static GameRun;

public class GachaStoreTests
{
	// The text of the last dialog with that many buttons.
	static string Shown(int buttons)
	{
		return Text("MsgDialog" + buttons + "ButtonPanel/Root/DialogText");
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
	// credited; a paid purchase (the test's own switch, store and server) is credited once with its
	// product's gems and listed in gemInfo.
	[Fact]
	public void GemPurchaseIsRefusedUnpaidAndCreditedWhenPaid()
	{
		NewAccount("ダイヤ");
		var dialog = Node("dialogs").GetComponent<MessageDialog>();
		Node("GemStoreBasePanel/Base", typeof(BoxCollider));
		Node("GemStorePanel", typeof(UIScrollView));
		Node("GemStorePanel/Root/Offer");
		for (int i = 0; i < 6; i++) {
			foreach (string label in new[] { "GemSetName", "GemValue", "Text" }) {
				Node("GemStorePanel/Root/Gem" + i + "/" + label, typeof(UILabel));
			}
		}
		var store = Node("GemStore", typeof(GemStoreDialog)).GetComponent<GemStoreDialog>();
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

		GoogleIAB.testPurchaseSucceeds = GameRun.Server.acceptPurchases = true;
		try {
			Click("Buy0", store.ButtonClick);
			Click("ButtonLeft", dialog.MsgDialogButtonClick);
			EngineLoop.RunUntil(() => MessageDialog.isActive, 10f);
		} finally {
			GoogleIAB.testPurchaseSucceeds = GameRun.Server.acceptPurchases = false;
		}
		Assert.Equal("購入が完了しました。", Shown(1));
		Assert.Equal(gems + 10, GameManager.playerVs.GetGems());
		Assert.False(GameManager.PrefsHasKey("GemOrderNum"));
		GameRun.Call(done => NetworkManager.GetGemInfo(done));
		Assert.Contains("購入 10個", NetworkManager.GetRawText());
		Click("Button", dialog.MsgDialogButtonClick);
		Assert.False(GemStoreDialog.isActive);

		// An order that StartUp sends again from the prefs is refused while the store is unpaid.
		NetworkManager.BuyGem(333, "TEST.backup", "vsdia333.backup");
		Assert.True(EngineLoop.RunUntil(NetworkManager.HasErrorOccurred, 10f));
		Assert.Equal(gems + 10, GameManager.playerVs.GetGems());
	}

	// Job 15: a battle coin spent on matching is refilled for the event's price in gems from the
	// stamina dialog.
	[Fact]
	public void StaminaRecoverRefillsBattleCoinsForGems()
	{
		NewAccount("スタミナ");
		EventManager.UpdateVsCoinRecoverSpeed(); // as the top menu does
		var dialog = Node("dialogs").GetComponent<MessageDialog>();
		Node("StaminaRecoverBasePanel");
		foreach (string label in new[] { "UseDia/ItemName", "UseFull/Num", "UseHalf/Num" }) {
			Node("StaminaRecoverPanel/Root/" + label, typeof(UILabel));
		}
		var recover = Node("StaminaRecover", typeof(StaminaRecoverDialog)).GetComponent<StaminaRecoverDialog>();
		GameRun.Call(done => NetworkManager.RankingMatching(false, 0, done));
		int gems = GameManager.playerVs.GetGems();
		Assert.Equal(3, GameManager.playerVs.GetVsCoins());

		StaminaRecoverDialog.Open();
		Click("UseDia", recover.OnClickListItem);
		Click("ButtonLeft", dialog.MsgDialogButtonClick);
		EngineLoop.RunUntil(() => MessageDialog.isActive, 10f);

		Assert.Equal("バトルコインが全回復しました。", Shown(1));
		Assert.Equal(4, GameManager.playerVs.GetVsCoins());
		Assert.Equal(gems - EventManager.GetVsCoinRecoverPrice(), GameManager.playerVs.GetGems());
		Click("Button", dialog.MsgDialogButtonClick);
	}
}
