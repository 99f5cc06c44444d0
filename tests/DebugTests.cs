using System.Linq;
using UnityEngine;
using Xunit;

public class DebugTests
{
	// The debug settings screen as its scene holds it: the buttons panel, the two button prefabs,
	// and the screen's own Awake building one button per menu.
	static GameObject OpenDebugSettings()
	{
		var panel = new GameObject("SettingButtonsPanel");
		var button = new GameObject("SettingButton");
		button.AddComponent<UILabel>();
		var field = Object.Instantiate(button);
		field.AddComponent<UIInput>();
		var screen = new GameObject("DebugSettings");
		screen.SetActive(false);
		var settings = screen.AddComponent<_DebugSettings>();
		settings.settingButtonPrefab = button;
		settings.settingButtonWithTextFieldPrefab = field;
		settings.enabled = false;
		screen.SetActive(true);
		return panel;
	}

	// A tap on the button whose label reads text; then the debug request it sent runs to its end.
	static void Click(GameObject panel, string text)
	{
		UILabel label = panel.GetComponentsInChildren<UILabel>().First(l => l.text == text);
		label.gameObject.SendMessage("OnClick");
		Assert.True(EngineLoop.RunUntil(() => !NetworkManager.IsCommunicating(), 20));
		Assert.False(NetworkManager.HasErrorOccurred(), NetworkManager.GetLastReceived());
	}

	// Job 27: the debug buttons change the account the server holds (coins, all items), the reset
	// gives a new account back, toggles show their state; the debug overlay is off on the prod host.
	[Fact]
	public void DebugButtonsChangeServerAccount()
	{
		GameRun.NewAccount("デバッグ");
		ItemManager.Load(); // the item table StartUp reads from the asset bundle
		int coins = GameManager.player.status.coins;
		GameObject panel = OpenDebugSettings();

		Click(panel, "コイン：+100000");
		Click(panel, "アイテム：全てゲット");
		GameManager.player.status.coins.value = 0;
		GameManager.player.ResetItems();
		GameRun.Call(done => NetworkManager.Login(done, false));
		Assert.Equal(coins + 100000, (int)GameManager.player.status.coins);
		Assert.All(ItemManager.GetAllItemIds(), id => Assert.True(GameManager.player.GetItemCount(id) > 0));

		NetworkManager.InitPlayer();
		Assert.True(EngineLoop.RunUntil(() => GameManager.player.status.coins == coins, 20));
		Assert.Empty(GameManager.player.GetObtainedItems());

		Click(panel, "各種テーブルをロードする");
		Assert.Contains(panel.GetComponentsInChildren<UILabel>(), l => l.text == "各種テーブルをロードしない");

		var info = new GameObject("_DebugInfo");
		info.AddComponent<_DebugInfo>();
		_DebugInfo.Init();
		Assert.False(info.activeSelf);
	}

	// Job 27: the forced timeout: the delay is fixed when pressed (limit 10 s + 1), then a 1-second
	// limit makes the next call time out.
	[Fact]
	public void ForcedTimeoutMakesNextCallTimeOut()
	{
		GameRun.NewAccount("タイムアウト");
		GameObject panel = OpenDebugSettings();
		try {
			Click(panel, "タイアウトまで10秒");
			Click(panel, "強制タイアウトさせる");
			Click(panel, "タイアウトまで1秒");
			NetworkManager.Login(null, false);
			Assert.True(EngineLoop.RunUntil(NetworkManager.HasErrorOccurred, 8));
			Assert.Equal(NetworkManager.ERROR_TIMEOUT, NetworkManager.GetLastErrorCode());
		} finally {
			NetworkManager.SetDelayTime(0);
			NetworkManager.TIMEOUT = 12;
		}
	}
}
