/*
 * Runs the store menu screen: enabling it sets the background, header and music, caches the
 * recycle list panels and starts a coroutine that builds the shared list view. The recycle
 * exchange is a chain in which the exchange button fetches the list over the network,
 * OnLoadRecycleItemList reloads the list view, and the OnLoad handler fills it in sorted order and
 * opens the panel. Selling equipment goes through VsItemSelectList, with callbacks for the running
 * total, confirmation, a second check for rare items and the sell request. The other buttons move
 * to other scenes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemStoreVs : MonoBehaviour
{
	/// <summary>
	/// Pool size for the list view, which CalcSellValue also uses as the amount added per equipment
	/// level.
	/// </summary>
	private const int maxRecycleItemNum = 50;

	public GameObject vsStoreRecycleListItemPrefab;

	private static GameObject vsStoreRecycleListPanel;
	private static GameObject vsStoreMaskPanel;
	/// <summary>
	/// Because it is static, its state outlives a single enable of this component.
	/// </summary>
	private static readonly ListViewSingle<ListViewItem<NetworkManager.RecycleItem>> ListView = new ListViewSingle<ListViewItem<NetworkManager.RecycleItem>>();


	private void Awake()
	{
	}

	private void OnEnable()
	{
		BgManager.SetBgImage("126_SchStore_BG", false, false);

		MenuHeader.headerIsEnable = false;
		MenuHeader.ShowPlayerStatus();

		TopMenu.PlayBGM();

		SetupMenuHeader();
		ShowMenu();

		DrawUtil.DelayAction(0.25f, () => GameManager.PlaySFX("Sys_Women01_019"));

		// The panels are cached statically; once found they are reused on later enables and only
		// searched again after they have been destroyed.
		vsStoreRecycleListPanel = vsStoreRecycleListPanel != null ? vsStoreRecycleListPanel : GameObject.Find("VsStoreRecycleListPanel");
		vsStoreMaskPanel = vsStoreMaskPanel != null ? vsStoreMaskPanel : GameObject.Find("VsStoreMaskPanel");
		StartCoroutine(RecycleItemListInit());

		if ( Tutorial.StartTutorial( Tutorial.TutorialType.vsItemStore ) ) {
		}
	}

	private void OnDisable()
	{
		// Clearing listRoot makes RecycleItemListInit search for the Root child again on the next
		// enable.
		ListView.ResetScrollView();
		ListView.Reset();
		ListView.listRoot = null;
		ListView.scrollView = null;
	}

	private static void SetupMenuHeader()
	{
		MenuHeader.SetBackButtonDelegate(BackButtonClick);
		MenuHeader.ShowHeader(true, true);
		MenuHeader.SetHeader("017_MenuLabel_SchoolStore", "017_MenuLabelImage_SchoolStore", true);
	}

	private void Update()
	{
	}

	private void ShowMenu()
	{
		DrawUtil.FadeIn(GameObject.Find("VsStoreMenuPanel"), 0.3f);
	}

	/// <summary>
	/// Polls once per frame until the list panel's Root child is found, then builds a pool of
	/// maxRecycleItemNum rows from the prefab, subscribes the handlers, and hides the panel until
	/// an exchange list is loaded.
	/// </summary>
	private System.Collections.IEnumerator RecycleItemListInit()
	{
		while (ListView.listRoot == null)
		{
			ListView.listRoot = vsStoreRecycleListPanel.FindChild("Root");
			yield return null;
		}

		ListView.scrollView = vsStoreRecycleListPanel.GetComponent<UIScrollView>();
		ListView.Initialize
		(
			maxRecycleItemNum,

			(idx) => { return Instantiate(vsStoreRecycleListItemPrefab, Vector3.zero, new Quaternion()) as GameObject; },

			640.0f,
			140.0f,
			140.0f,
			"Base"
		);
		ListView.OnUpdate += OnUpdateRecycleItemList;
		ListView.OnOpen += OnSelectRecycleItemList;
		ListView.OnLoad += OnLoad;

		HideRecycleItemList();
	}
	
	/// <summary>
	/// Closes the recycle list and restores the store's header and back handler, which
	/// OpenRecycleItemList had replaced.
	/// </summary>
	private static void BackButtonClickOnRecycleItemList()
	{
		MenuHeader.HideHeader();
		HideRecycleItemList();
		ListView.ResetScrollView(false);
		SetupMenuHeader();
	}
	
	/// <summary>
	/// Success callback of GetRecycleList, which empties the list view of earlier rows before
	/// loading.
	/// </summary>
	private static void OnLoadRecycleItemList()
	{
		ListView.ClearItems();
		ListView.Load();
		ListView.Update(true, false);
	}

	private static void OnLoad()
	{
		var recycles = NetworkManager.GetRecycleItems().ToList();
		// With no exchangeable entries, only a dialog is shown and the list panel stays closed.
		if(recycles.Count() == 0)
		{
			MessageDialog.Open("dlgRecycleNoItem", null, null, null);
			return;
		}

		// Sorts in ascending order of sort, so entries with sort 3 and 1 end up with 1 first, and
		// idx below is the position after sorting.
		recycles.Sort((ib, ia) => (ib.sort - ia.sort));

		for (int i = 0; i < recycles.Count(); i++)
		{
			ListView.AddNormalItem
			(
				new ListViewItem<NetworkManager.RecycleItem>()
				{
					idx = i,
					item = recycles[i],
					onUpdate = UpdateRecycleItemListItem,
				}
			);
		}

		OpenRecycleItemList();
	}

	/// <summary>
	/// Replaces the back button delegate so that Back closes this list instead of leaving the
	/// store.
	/// </summary>
	private static void OpenRecycleItemList()
	{
		MenuHeader.headerIsEnable = false;
		MenuHeader.ShowHeader(true, true);
		MenuHeader.SetHeader("017_MenuLabel_Recycle", "017_MenuLabelImage_SchoolStore", true);
		MenuHeader.SetBackButtonDelegate(BackButtonClickOnRecycleItemList);
		ShowRecycleItemList();
	}

	private static void ShowRecycleItemList()
	{
		ShowObject(vsStoreRecycleListPanel);
		ShowObject(vsStoreMaskPanel);
	}

	private static void ShowObject(GameObject go)
	{
		go.SetActive(true);
		// Alpha is set to zero before FadeIn so the panel starts out invisible.
		go.GetComponent<UIPanel>().alpha = 0.0f;
		go.FadeIn(0f);
	}

	private static void HideRecycleItemList()
	{
		vsStoreRecycleListPanel.SetActive(false);
		vsStoreMaskPanel.SetActive(false);
	}

	/// <summary>
	/// An entry with equipment shows its first equipment's icon and name with a level suffix.
	/// Otherwise the first key of its items dictionary is parsed as the item id and drawn with the
	/// item icon. Title, description and price are set in both cases.
	/// </summary>
	private static void UpdateRecycleItemListItem(ListViewItem<NetworkManager.RecycleItem> item, GameObject go)
	{
		go.SetActive(true);

		string itemName = string.Empty;
		if(item.item.equips != null && item.item.equips.Count > 0)
		{
			// 装備を選択した場合
			PlayerVs.Equip equip = item.item.equips.ElementAt(0);
			itemName = equip.GetName();
			// Level 1 gets no suffix. Customize types show the level minus one, so level 3 becomes
			// " +2", while other types show " Lv3" unless their position is Dictionary.
			if (equip.GetLevel() > 1)
			{
				if (equip.GetType() != Equipment.Type.Customize)
				{
					// 強化不可扱いの防具系はLvで表示
					if ( equip.GetPosition() != Equipment.Position.Dictionary ) {
						itemName += " Lv" + equip.GetLevel().ToString();
					}
				}
				else
				{
					itemName += " +" + (equip.GetLevel() - 1).ToString();
				}
			}

			go.transform.FindChild( "ListItem/Icon" ).gameObject.SetActive( false );
			go.transform.FindChild( "ListItem/ItemIconVs" ).gameObject.SetActive( true );
			DrawItemIconVs.Draw( go.transform.FindChild( "ListItem" ).gameObject,
				new DrawItemIconVs.DrawInfo(){
						equip = equip,
						mode = DrawItemIconVs.Mode.iconAndFrame,
				}
			);
		}
		// This branch is also taken when the equipment's name is empty, not only when there is no
		// equipment.
		if(itemName == string.Empty)
		{
			// アイテムを選択した場合
			string itemKey = item.item.items.Keys.ElementAt(0);
			int count = item.item.items[itemKey];
			int itemId = int.Parse(itemKey);
			var itemInfo = ItemManager.GetItemInfo(itemId);
			// Stones put the count in front of the name, so a count of 5 gives "5" followed by the
			// name.
			if (itemId == Const.ItemId.STONE)
			{
				itemName = count + itemInfo.name;
			}
			else
			{
				itemName = itemInfo.name;
			}

			go.transform.FindChild( "ListItem/Icon" ).gameObject.SetActive( true );
			DrawUtil.UpdateIcon(go.transform.FindChild("ListItem").gameObject, itemId, count, DrawUtil.ItemIconShowType.itemInfo);
			go.transform.FindChild( "ListItem/ItemIconVs" ).gameObject.SetActive( false );
		}
		go.SetLabel("ListItem/Title", itemName, true, 24);
		go.SetLabel("ListItem/Text", item.item.description);
		go.SetLabel("ListItem/PriceValue", item.item.price.ToString());
	}

	/// <summary>
	/// A price equal to the player's recycle points is allowed, and only a higher price brings up
	/// the shortage dialog. Both dialogs receive the name and price as arguments.
	/// </summary>
	private void OnSelectRecycleItemList(ListViewItem<NetworkManager.RecycleItem> selected)
	{
		string itemName = string.Empty;
		if(selected.item.equips != null && selected.item.equips.Count > 0)
		{
			itemName = selected.item.equips.ElementAt(0).GetName();
		}
		if(itemName == string.Empty)
		{
			int itemId = int.Parse(selected.item.items.Keys.ElementAt(0));
			itemName = ItemManager.GetItemInfo(itemId).name;
		}
		if(selected.item.price > GameManager.playerVs.RecyclePoint)
		{
			MessageDialog.Open("dlgRecycleNotEnoughPoints", null, null, new [] { itemName, selected.item.price.ToString() });
		}
		else
		{
			MessageDialog.Open( "dlgRecycleAskExchange", () =>
			{
				// Runs only after the player confirms. OnFinishRecycle then reports completion and
				// flags the inbox for an update.
				NetworkManager.Recycle(selected.item.id, OnFinishRecycle, bIcon: true);
			}, null, new [] { itemName, selected.item.price.ToString() });
		}
	}

	private void OnFinishRecycle()
	{
		MessageDialog.Open("dlgRecycleFinishExchange", null, null, null);
		TopMenu.NeedUpdateInbox();
	}

	private void OnUpdateRecycleItemList()
	{
	}

	public void OnClickItemSellButton()
	{
		OpenItemListForSale();
	}

	/// <summary>
	/// Label shown while choosing items, giving the sell total and the recycle points gained with
	/// thousands separators, the points inside a color tag.
	/// </summary>
	private string OnSelectingItemListForSell(PlayerVs.Equip[] selectingItems)
	{
		return string.Format("計{0:N0}ボタン\n[BDFF83]+{1:N0}[-]", CalcSellValue(selectingItems), CalcRecyclePoints(selectingItems));
	}

	/// <summary>
	/// An empty selection or full coins stops here with a one-button dialog. Otherwise the
	/// confirmation lists each item with its rarity text and colors rarities above 2.
	/// </summary>
	private void OnSelectedItemListForSell(PlayerVs.Equip[] selectedItems)
	{
		string message = string.Empty;
		if (0 < selectedItems.Length)
		{
			if (DrawUtil.IsCoinFull())
			{
				MessageDialog.OneButton(string.Empty, "ボタンがいっぱいです。\n購買部で強化などを\n行ってください。", "閉じる");
				return;
			}

			message = string.Format("以下の装備品を\n{0}ボタン(+{1}ペロ)\nで売却します。よろしいですか？\n\n", CalcSellValue(selectedItems), CalcRecyclePoints(selectedItems));
			foreach (var item in selectedItems)
			{
				message += string.Format( "{0}【{1}】{2}{3}\n", item.GetRarity()>2 ? "[dd4827]" : string.Empty, GetRarityText(item.GetRarity()), item.GetName(), item.GetRarity()>2 ? "[-]" : string.Empty );
			}
			MessageDialog.TwoButtonLong(string.Empty, message, "はい", "いいえ", () =>
			{
				CheckRarityForSell(selectedItems);
			});
		}
		else
		{
			MessageDialog.OneButton(string.Empty, "売却する装備品を\n選択してください。", "閉じる");
		}
	}

	/// <summary>
	/// Rarity values 1 to 5 map to labels, and anything else gives an empty string.
	/// </summary>
	private string GetRarityText( int rarity )
	{
		switch ( rarity ) {
			case 5: return "UR";
			case 4: return "SR";
			case 3: return "R";
			case 2: return "HN";
			case 1: return "N";
			default: return string.Empty;
		}
	}

	/// <summary>
	/// Asks a second time when any item has rarity above 2, which is R or higher by GetRarityText.
	/// Both paths send the same ids to DoSell.
	/// </summary>
	private void CheckRarityForSell(PlayerVs.Equip[] selectedItems)
	{
		bool needCheck = false;
		foreach ( PlayerVs.Equip item in selectedItems )
		{
			if ( item.GetRarity() > 2 )
			{
				needCheck = true;
			}
		}

		if ( needCheck )
		{
			MessageDialog.TwoButton( string.Empty, "レア以上の装備品が\n含まれています。\n本当に売却してよろしいですか？"
			, "はい", "いいえ", () => { DoSell(selectedItems.Select(i => i.id).ToArray()); } );
		}
		else
		{
			DoSell(selectedItems.Select(i => i.id).ToArray());
		}
	}

	/// <summary>
	/// On success, ReloadItemListForSale refreshes the list and the player status and plays the
	/// shop sound.
	/// </summary>
	private void DoSell( int[] ids )
	{
		NetworkManager.SellEquip(ids, NetworkManager.OnSuccess(() =>
		{
			ReloadItemListForSale();
		}), bIcon: true);
	}

	/// <summary>
	/// Sums the price plus the level times 50 for each item, so one item priced 100 at level 3
	/// gives 100 + 150 = 250.
	/// </summary>
	private static int CalcSellValue(IEnumerable<PlayerVs.Equip> sellItems)
	{
		return sellItems.Select(item => item.GetPrice() + (item.GetLevel() * maxRecycleItemNum)).Sum();
	}

	private int CalcRecyclePoints(IEnumerable<PlayerVs.Equip> sellItems)
	{
		return sellItems.Select(item => item.GetRecylePoint()).Sum();
	}

	private void OpenItemListForSale()
	{
		VsItemSelectList.Show(VsItemSelectList.Mode.Store, OnCloseItemList, OnSelectedItemListForSell, OnSelectingItemListForSell, Equipment.Position.None, null);
	}

	private void ReloadItemListForSale()
	{
		VsItemSelectList.Reload();
		DrawPlayerStatus.UpdatePlayerStatus();
		GameManager.PlaySFX("se_sys_shop");
	}

	private void OnCloseItemList()
	{
		VsItemSelectList.Hide();
		SetupMenuHeader();
		DrawPlayerStatus.UpdatePlayerStatus();
	}

	public void OnClickGoToItemStrengthenButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		SceneManager.Transit("VGoToItemStrengthen");
		InputCanceler.SetActiveInTransit();
		MenuHeader.headerIsEnable = false;
	}
	public void OnClickExpandFriendButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		UseGemProcessUtil.FriendSlotExpand();
	}
	public void OnClickExpandItemBoxButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		UseGemProcessUtil.EquipSlotExpand();
	}
	public void OnClickExchangeRecyclePointButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		NetworkManager.GetRecycleList(OnLoadRecycleItemList, bIcon: true);
	}
	public void OnClickGoToItemStoreButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");

		SceneManager.Transit("VGoToItemStore");
		InputCanceler.SetActiveInTransit();
		MenuHeader.headerIsEnable = false;
	}
	public void OnClickGoToGachaButton()
	{
		SceneManager.Transit("VGoToGachaMenu");
		InputCanceler.SetActiveInTransit();
		GameManager.PlaySFX("se_sys_kettei02");
	}

	/// <summary>
	/// Back handler for the store screen itself, which leaves for the top menu.
	/// </summary>
	private static void BackButtonClick()
	{
		GameManager.PlaySFX("Sys_Women01_020");	// バックボタン
		SceneManager.Transit("VGoToTopMenu");
		InputCanceler.SetActiveInTransit();
		MenuHeader.headerIsEnable = false;
	}

	public void ButtonClick()
	{
	}
}
