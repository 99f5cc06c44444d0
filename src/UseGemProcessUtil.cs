using System;

/// <summary>
/// Spending gems on a slot expansion or a battle-coin recovery: asks, checks the gems, calls the
/// server and reports success; with too few gems it offers the gem store.
/// </summary>
public static class UseGemProcessUtil
{
	public enum UseGemMode
	{
		VsCoinRecoverFull,
		ExpandAvatarSlot,
		ExpandSubEquipSlot,
		ExpandFriendSlot,
		ExpandEquipSlot,
		ExpandWordBookSlot,
	}

	/// <summary>
	/// Friend slots can be bought up to this many.
	/// </summary>
	const int FriendSlotMax = 100;

	/// <summary>
	/// vsRecover type for a full recovery paid in gems (1 and 2 are the full and half bottles).
	/// </summary>
	const int RecoverTypeGem = 0;

	public static bool IsFriendSlotExpandable()
	{
		return FriendManager.GetMax() < FriendSlotMax;
	}

	/// <summary>
	/// Owned equipment, not counting the default items every avatar has.
	/// </summary>
	public static int GetEquipCountWithoutNoEquip()
	{
		return GameManager.playerVs.GetEquipsNotDefault().Count;
	}

	public static bool IsEquipSlotFull()
	{
		return GetEquipCountWithoutNoEquip() >= GameManager.playerVs.GetMaxEquip();
	}

	public static void FriendSlotExpand(Action onSuccess = null)
	{
		StartProcess(UseGemMode.ExpandFriendSlot, 0, onSuccess);
	}

	public static void EquipSlotExpand(Action onSuccess = null)
	{
		StartProcess(UseGemMode.ExpandEquipSlot, 0, onSuccess);
	}

	public static void WordBookSlotExpand(Action onSuccess = null)
	{
		StartProcess(UseGemMode.ExpandWordBookSlot, 0, onSuccess);
	}

	/// <summary>
	/// param is the sub-equipment slot (0..3 sub, 4..7 appearance) for ExpandSubEquipSlot.
	/// </summary>
	public static void StartProcess(UseGemMode mode, int param, Action onSuccess)
	{
		var player = GameManager.playerVs;
		int price;
		string what;
		switch (mode) {
			case UseGemMode.VsCoinRecoverFull:
				price = EventManager.GetVsCoinRecoverPrice();
				what = "バトルコインを全回復";
				break;
			case UseGemMode.ExpandAvatarSlot:
				price = player.GetAvatarSlotPrice();
				what = "キャラクター枠を拡張";
				break;
			case UseGemMode.ExpandSubEquipSlot:
				price = player.GetSubEquipSlotPrice(param);
				what = "装備枠を解放";
				break;
			case UseGemMode.ExpandFriendSlot:
				price = player.GetFriendSlotPrice();
				what = "フレンド枠を拡張";
				break;
			case UseGemMode.ExpandEquipSlot:
				price = player.GetEquipSlotPrice();
				what = "装備品所持数を拡張";
				break;
			default:
				price = player.GetWordBookSlotPrice();
				what = "単語帳を追加";
				break;
		}
		MessageDialog.TwoButton(
			string.Empty,
			string.Format("ダイヤを{0}個使って{1}しますか？", price, what),
			"はい",
			"いいえ",
			() => {
				if (player.GetGems() < price) {
					MessageDialog.Open("dlgGemLackBuy", GemStoreDialog.OpenDialog, null);
					return;
				}
				Action done = NetworkManager.OnSuccess(() => {
					Analyzer.TrackUseGem(mode == UseGemMode.VsCoinRecoverFull ? Analyzer.DiaType.Other : Analyzer.DiaType.Extention, mode.ToString(), price);
					if (mode == UseGemMode.VsCoinRecoverFull) {
						MessageDialog.Open("dlgBattleCoinFull", onSuccess);
					}
					else if (onSuccess != null) {
						onSuccess();
					}
				});
				if (mode == UseGemMode.VsCoinRecoverFull) {
					NetworkManager.RecoverVs(RecoverTypeGem, done);
				}
				else {
					NetworkManager.Expand(GetExpandType(mode, param), done);
				}
			},
			null);
	}

	static NetworkManager.ExpandType GetExpandType(UseGemMode mode, int param)
	{
		switch (mode) {
			case UseGemMode.ExpandAvatarSlot: return NetworkManager.ExpandType.Avatar;
			// The sub slots follow EquipHeadSub in the same order as param.
			case UseGemMode.ExpandSubEquipSlot: return NetworkManager.ExpandType.EquipHeadSub + param;
			case UseGemMode.ExpandFriendSlot: return NetworkManager.ExpandType.Friend;
			case UseGemMode.ExpandEquipSlot: return NetworkManager.ExpandType.Equip;
			default: return NetworkManager.ExpandType.WordBook;
		}
	}
}
