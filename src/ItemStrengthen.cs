/*
 * Lets the player choose one base equip and up to five material equips, previews the coin cost,
 * expected exp and recycle points, and sends the enhance request. The selection lives in static
 * fields, so it survives the component being disabled and re-enabled, and static getters expose
 * it. OnEnable looks up the scene objects again, re-checks the kept base and clears the materials
 * before redrawing. Each VsItemSelectList callback writes the selection, redraws through
 * UpdateItemInfo and closes the list. Executing checks the base, the materials and the coins, asks
 * for confirmation, then moves to the result scene on success.
 */
using UnityEngine;
using System.Linq;

public class ItemStrengthen : MonoBehaviour
{
	/// <summary>
	/// Sizes both sozaiItems and sozaiItemsIcon, and every slot loop runs to this count.
	/// </summary>
	private const int MaxSozaiNum = 5;

	private static PlayerVs.Equip baseItem;
	/// <summary>
	/// Slots may hold null; after a list selection the filled slots sit at the front.
	/// </summary>
	private static PlayerVs.Equip[] sozaiItems = new PlayerVs.Equip[ MaxSozaiNum ];
	/// <summary>
	/// Holds the last estimate written by UpdateCoinExpRecyclePointInfo, which GetEstimatedGetExps
	/// returns.
	/// </summary>
	private static int estimatedGetExps = 0;

	private GameObject mainPanel;
	private static GameObject baseItemRoot;
	private static GameObject baseItemIcon;
	private static GameObject[] sozaiItemsIcon = new GameObject[ MaxSozaiNum ];

	
	private void Awake()
	{
	}

	private void OnEnable()
	{
		MenuHeader.headerIsEnable = false;

		SetupMenuHeader();

		mainPanel = GameObject.Find("ItemStrengthenMainPanel");
		baseItemRoot = GameObject.Find("ItemStrengthenMainPanel/BaseItem");
		baseItemIcon = GameObject.Find("ItemStrengthenMainPanel/BaseItem/Top/ItemIconRoot");

		for( int i=0; i<MaxSozaiNum; ++i ) {
			// Icons are looked up by slot index, from "SozaiItem/Icon0" through "SozaiItem/Icon4".
			sozaiItemsIcon[i] = GameObject.Find( "SozaiItem/Icon" + i );
		}

		// A kept base is refreshed from player data and dropped if no longer owned or already at
		// max level.
		if (baseItem != null)
		{
			if(GameManager.playerVs.HasEquip(baseItem.id))
			{
				// Swapped for the player's current copy so the level check and the display use
				// up-to-date data.
				baseItem = GameManager.playerVs.GetEquip(baseItem.id);
				if(baseItem.GetLevel() == baseItem.GetMaxLevel())
				{
					baseItem = null;
				}
			}
			else
			{
				baseItem = null;
			}
		}

		// 素材クリア
		ResetSozaiItems();

		// 装備IDをもとに選択中素材からアイテム情報を更新
		UpdateItemInfo();

		mainPanel.SetLabelFont("CloseButton/Label");
	}

	private void SetupMenuHeader()
	{
		BgManager.SetBg(BgManager.CommonBg.fireVs);
		MenuHeader.ShowPlayerStatus();
		MenuHeader.ShowHeader(true, false);
		MenuHeader.SetHeader("017_MenuLabel_SoubiKyouka", "017_MenuLabelImage_SchoolStore", true);
		MenuHeader.SetBackButtonDelegate(BackButtonClick);
	}

	/// <summary>
	/// Clears only the materials; the base selection is kept.
	/// </summary>
	public static void ResetSozaiItems()
	{
		for(var i = 0; i < MaxSozaiNum; ++ i)
		{
			sozaiItems[i] = null;
		}
	}

	public static PlayerVs.Equip GetBaseItem()
	{
		return baseItem;
	}
	public static PlayerVs.Equip[] GetSozaiItems()
	{
		// Returns the live array rather than a copy, so callers see later slot changes.
		return sozaiItems;
	}
	public static int GetEstimatedGetExps()
	{
		return estimatedGetExps;
	}

	private void UpdateItemInfo()
	{
		// ベースアイテム
		baseItemIcon.transform.FindChild( "ItemIconVs" ).gameObject.SetActive( baseItem != null );
		ItemInfoDialogVs.UpdateInfoFromItemStrengthen( baseItemRoot, baseItem, false );

		for( var i=0; i<MaxSozaiNum; ++i ) {
			if( sozaiItems[i] != null ){
				sozaiItemsIcon[i].transform.FindChild( "ItemIconVs" ).gameObject.SetActive( true );
				DrawItemIconVs.Draw(
					sozaiItemsIcon[i],
					new DrawItemIconVs.DrawInfo(){
						equip = sozaiItems[i],
					}
				);
			} else {
				sozaiItemsIcon[i].transform.FindChild( "ItemIconVs" ).gameObject.SetActive( false );
			}
		}

		UpdateCoinExpRecyclePointInfo();
	}

	private void UpdateCoinExpRecyclePointInfo()
	{
		// 必要ボタン数
		var needCoins = CalcNeedCoins(baseItem, sozaiItems);
		mainPanel.SetLabel("ButtonsAndExps/NeedButtons/Value", needCoins.ToString());
		// Shown red when the cost exceeds the player's current coins.
		mainPanel.SetLabelColor("ButtonsAndExps/NeedButtons/Value", needCoins > (int)GameManager.player.status.coins ? Color.red : Color.black);

		// 予想レベルアップ数値
		estimatedGetExps = CalcGetExps(baseItem, sozaiItems);
		mainPanel.SetLabel("ButtonsAndExps/GetExps/Value", estimatedGetExps.ToString());

		// 次元の鍵
		mainPanel.SetLabel("RecyclePoint/Label", string.Format("+{0}", CalcGetRecyclePoints(sozaiItems)));
	}

	// 必要コイン
	private int CalcNeedCoins(PlayerVs.Equip baseItem, PlayerVs.Equip[] sozaiItems)
	{
		// Each filled slot costs 100 times the base level, and with no base the level stays 0, so
		// the cost is 0; e.g. a level 4 base with 3 materials costs 1200.
		int needCoins = 0;
		foreach (var sozaiItem in sozaiItems)
		{
			var baseItemLevel = 0;
			if (baseItem != null)
			{
				baseItemLevel = baseItem.GetLevel();
			}
			if (sozaiItem != null)
			{
				needCoins += 100 * baseItemLevel;
			}
		}
		return needCoins;
	}

	// 期待レベルアップ数値
	private int CalcGetExps(PlayerVs.Equip baseItem, PlayerVs.Equip[] sozaiItems)
	{
		int estimatedGetExps = 0;
		foreach (var sozaiItem in sozaiItems)
		{
			if (sozaiItem != null)
			{
				// Without a base there is no position to match, so no bonus applies.
				var positionalBonus = 1.0f;
				if (baseItem != null)
				{
					positionalBonus = baseItem.GetPosition() == sozaiItem.GetPosition() ? 1.5f : 1.0f;
				}
				// Each material gives synth exp times its level, times 1.5 when it shares the
				// base's position, floored per material; e.g. exp 10, level 3, same position gives
				// 45.
				estimatedGetExps += Mathf.FloorToInt(sozaiItem.GetSynthExp() * sozaiItem.GetLevel() * positionalBonus);
			}
		}
		return estimatedGetExps;
	}

	// 受け取る次元の鍵
	private int CalcGetRecyclePoints(PlayerVs.Equip[] sozaiItems)
	{
		// Sums points over the filled slots only and does not depend on the base.
		int getPoints = 0;
		foreach (var sozaiItem in sozaiItems)
		{
			if (sozaiItem != null)
			{
				getPoints += sozaiItem.GetRecylePoint();
			}
		}
		return getPoints;
	}

	public void OnClickBaseItemButton()
	{
		// Unlike the material list, no preview callback and no current selection are passed.
		VsItemSelectList.Show(VsItemSelectList.Mode.StrengthenBase, OnCloseItemList, OnSelectedBaseItemList, null, Equipment.Position.Body, null);
	}
	public void OnClickSozaiItemsButton()
	{
		// The current slots are passed in, and OnSelectingSozaiItemList supplies the live preview
		// text while the player is choosing.
		VsItemSelectList.Show(VsItemSelectList.Mode.StrengthenSozai, OnCloseItemList, OnSelectedSozaiItemsList, OnSelectingSozaiItemList, Equipment.Position.Body, sozaiItems);
	}
	public void OnClickExecButton()
	{
		if (baseItem == null)
		{
			MessageDialog.OneButton(string.Empty, "ベースとなる装備品を\n選択してください。", "閉じる");
			return;
		}
		// Only slot 0 is checked; OnSelectedSozaiItemsList fills slots from the front, so an empty
		// slot 0 means no materials.
		if (sozaiItems[0] == null)
		{
			MessageDialog.OneButton(string.Empty, "素材となる装備品を\n選択してください。", "閉じる");
			return;
		}
		var needCoins = CalcNeedCoins(baseItem, sozaiItems);
		// Uses the same comparison that turns the cost label red.
		if (needCoins > (int)GameManager.player.status.coins)
		{
			MessageDialog.OneButton(string.Empty, "ボタンが足りません。", "閉じる");
			return;
		}

		// DoStrengthen runs only if the player confirms.
		MessageDialog.TwoButton(string.Empty, "素材に使った装備品は\nなくなってしまいます。\n実行してよろしいですか？", "はい", "いいえ", DoStrengthen);
	}
	private void DoStrengthen()
	{
		// Cost is recomputed here for tracking after success, using the selection at the moment of
		// confirmation.
		var needCoins = CalcNeedCoins(baseItem, sozaiItems);
		// The pre-enhance base is stored before the request so the result screen can compare.
		ItemStrengthenResult.SetPrevBaseItem(baseItem);
		// Empty slots are dropped so only chosen material ids are sent.
		NetworkManager.EnhanceEquip(baseItem.id, sozaiItems.Where(i => i != null).Select(i => i.id).ToArray(),
			NetworkManager.OnSuccess(() =>
			{
				Analyzer.TrackUseButton("Synthesis", needCoins);
				GoToResult();
			}),
			bIcon: true);
	}
	private void GoToResult()
	{
		// 外部依存処理できりのいいタイミングでロックを解除できないので、自力でロックを折る
		InputCanceler.SetActive(false);
		// Turning the canceler off and back on resets it before it is locked; endAction unlocks it
		// once the result scene's onEnable runs.
		InputCanceler.SetActive(true);
		InputCanceler.isLock = true;

		System.Action endAction = () =>
		{
			InputCanceler.isLock = false;
			InputCanceler.SetActive(false);
		};
		SceneManager.Transit("VGoToItemStrengthenResult", onEnable: endAction);
		MenuHeader.headerIsEnable = false;
	}

	private void OnSelectedBaseItemList(PlayerVs.Equip[] selectedItems)
	{
		// 選択してきた装備品情報を持っておく
		baseItem = selectedItems[0];
		UpdateItemInfo();
		OnCloseItemList();
	}

	private string OnSelectingSozaiItemList(PlayerVs.Equip[] selectingItems)
	{
		// Uses the current base so the position bonus in the preview matches the estimate drawn
		// after selection.
		return string.Format("[4FDCFF]計 {0:N0} EXP[-]\n[BDFF83]+{1:N0}[-]", CalcGetExps(baseItem, selectingItems), CalcGetRecyclePoints(selectingItems));
	}

	private void OnSelectedSozaiItemsList(PlayerVs.Equip[] selectedItems)
	{
		int i;
		int plus_num = selectedItems.Length;
		// Assumes at most MaxSozaiNum selections; more would overrun the array. Remaining slots
		// are nulled.
		for (i = 0; i < plus_num; i++)
		{
			sozaiItems[i] = selectedItems[i];
		}
		for ( ; i < MaxSozaiNum ; i++ )
		{
			sozaiItems[i] = null;
		}
		UpdateItemInfo();
		OnCloseItemList();
	}

	private void OnCloseItemList()
	{
		VsItemSelectList.Hide();
		SetupMenuHeader();
	}

	private void BackButtonClick()
	{
		// The static selection is left as it is, so returning here re-checks the base in OnEnable.
		SceneManager.Transit("VGoToItemStoreVs");
		InputCanceler.SetActiveInTransit();
		MenuHeader.headerIsEnable = false;
	}
}
