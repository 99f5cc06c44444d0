/*
 * Shows the player's equipment as a scrolling grid, five icons to a row, and returns the equipment
 * the user picks through callbacks; the static Show, Reload and Hide calls all go through the one
 * Instance set in Awake. Show records the mode, the callbacks and the position-derived flags. Open
 * then runs LoadItemList to build and sort dataList, and starts ListView, which calls OnLoad once
 * per row and UpdateItem for each row it draws. Rows far from the scroll position are queued in
 * delayList and built a few frames later by Update. Selection changes only set
 * reqUpdateSelectCursor, so cursors and footer text refresh once, in the next Update. Sort mode
 * and the status toggles are static and saved in prefs, so they carry over between openings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class VsItemSelectList : MonoBehaviour
{
	/// <summary>
	/// Row width in icons: row r holds dataList entries r*5 to r*5+4, and lineCount is derived from
	/// it.
	/// </summary>
	public const int itemCountInLine = 5;	// 横に表示されるアイテム数

	/// <summary>
	/// The order matters: RestoreSortMode maps a saved int into this range by modulo Count, and
	/// NextSort cycles Rarity, Level, Skill, Obtain and back to Rarity.
	/// </summary>
	private enum SortMode
	{
		SortByRarity = 0,	// レア度順
		SortByLevel,		// レベル順
		SortBySkill,		// スキル順
		SortByObtain,		// 入手順

		Count
	}

	/// <summary>
	/// x is both the spacing between icons in a row and the width of each button collider; y is the
	/// row height passed to ListView and used in OnLoad to turn a scroll offset into a row number.
	/// </summary>
	private static readonly Vector3 itemIconSize = new Vector3(120f, 150f, 0f);
	
	/// <summary>
	/// One selected item. key holds the equip id used for lookups. button stays null until the row
	/// holding that item is built, and UpdateItemLine fills it in then.
	/// </summary>
	private class CursorInfo
	{
		public int key;
		public PlayerVs.Equip equip;
		public ItemIconVsButton button;
	}

	public enum Mode
	{
		Full = 0,	// すべて
		Equip,		// 装備
		Store,		// 店/セール
		StrengthenBase,	// メインSelect
		StrengthenSozai,	// 素材Select
		Zukan,		// 図鑑
	}

	/// <summary>
	/// Number of cursor objects found in Awake (Cursor01 to Cursor10) and the selection limit in
	/// Store mode. _UpdateSelectCursors only walks this many, so a maxSelectCount above it would
	/// leave the extra selections with no cursor object.
	/// </summary>
	private const int MaxSelectCursors = 10;	// 選択処理の場合のカーソルの数
	private const float listItemViewWidth = 640f;	// アイテムリストの幅
	private static UIScrollView scrollView;
	private static SortMode sortMode = SortMode.SortBySkill; // ソートモード
	private static bool bSortableList = false;	// ソート可能かどうか

	/// <summary>
	/// Holds one entry per row, not per item; the row's VsItemListItemInfo carries the row index
	/// and that row's five button slots.
	/// </summary>
	private readonly ListViewSingle<ListViewItem<VsItemListItemInfo>> ListView = new ListViewSingle<ListViewItem<VsItemListItemInfo>>();
	private const float listItemOffsetY = 150f;	// リストの間のオフセット
	private const string prefKeyShowStatus = "VsItemSelectList.bShowStatus";
	private const string prefKeySubStatus = "VsItemSelectList.bSubStatus";
	private const string prefKeySortMode = "VsItemSelectList.sortMode";

	/// <summary>
	/// Set in Awake. The static Show, Reload and Hide calls need Awake to have run first.
	/// </summary>
	private static VsItemSelectList Instance;
	public GameObject ListItemPrefab;

	private Action onClickBackButton;
	private Action<PlayerVs.Equip[]> onSelectedItems;
	private Func<PlayerVs.Equip[],string> onSelectingItems;

	private GameObject goRootPanel;
	private GameObject goListBase;
	private GameObject goListPanel;
	private GameObject goFooter1;
	private GameObject goFooter2;
	private GameObject spacer;
	private GameObject selectCursors;
	private GameObject goStatusButton;
	private GameObject goSubStatusButton;
	private GameObject goSortButton;
	private GameObject[] goSelectCursors = new GameObject[ MaxSelectCursors ];

	private Mode mode;
	/// <summary>
	/// The main position of the requested slot, from GetMainPosition; it is used to filter items
	/// and to decide whether the list can be sorted.
	/// </summary>
	private Equipment.Position itemEquipPos = default(Equipment.Position);
	/// <summary>
	/// The slot as requested, which may be a Sub or Appearance slot. It decides whether status can
	/// be shown and which current item stays enabled in Equip mode.
	/// </summary>
	private Equipment.Position itemEquipExtPos;
	private PlayerVs.Equip.Parts _itemEquipPart;
	/// <summary>
	/// Set per mode in LoadItemList. A value of 1 makes a click return its item at once; a larger
	/// value turns on the cursors and Footer2.
	/// </summary>
	private int maxSelectCount = 0;

	private const int MaxObjCount = 500;
	/// <summary>
	/// dataList and buttonList share indexes, which are positions in the sorted list. A buttonList
	/// slot stays null until its row is first built.
	/// </summary>
	private PlayerVs.Equip[] dataList = null;
	private List<PlayerVs.Equip> disableItems = new List<PlayerVs.Equip>();	// 使用不能アイテムリスト
	private List<PlayerVs.Equip> usingItems = new List<PlayerVs.Equip>();	// 使用中アイテムリスト
	private ItemIconVsButton[] buttonList = null;
	private VsItemListItemInfo[] infoList = null;
	private int listCount = 0;
	/// <summary>
	/// lineCount is listCount divided by five, rounded up: 12 items give 3 rows, and the last row
	/// has 2 icons.
	/// </summary>
	private int lineCount = 0;

	private readonly List<CursorInfo> selectCursorList = new List<CursorInfo>();
	/// <summary>
	/// A dirty flag, so several selection changes in one frame cost a single _UpdateSelectCursors
	/// call in Update.
	/// </summary>
	private bool reqUpdateSelectCursor = false;

	private static bool bEnableDispStatus = false;	// ステータス表示が可能か（装備の場合、MainとSubは可能）
	private static bool bEnableDispSkill = false;	// スキル表示が可能か（装備の場合、Appearanceは不可能）
	private static bool _bShowStatus = false;		// ステータスを表示するか
	private static bool bSubStatus = false;			// サブステータスを表示するか
	private static GameObjectPool pool;

	/// <summary>
	/// All three lookups return the first match, or null when nothing is selected for it. They
	/// match by equip id, by IsEqual and by button reference.
	/// </summary>
	private CursorInfo GetCursorInfo(int equipId)
	{
		return selectCursorList.FirstOrDefault(e => e.key == equipId);
	}

	private CursorInfo GetCursorInfo(PlayerVs.Equip equip)
	{
		return selectCursorList.FirstOrDefault(e => e != null && e.equip.IsEqual(equip));
	}

	private CursorInfo GetCursorInfo(ItemIconVsButton button)
	{
		return selectCursorList.FirstOrDefault(e => e.button == button);
	}

	private void Update()
	{
		// Each frame, every queued row loses one from its delay, and rows already at zero are
		// built. A row queued with delay 3 is built on the fourth Update.
		if (delayList.Count() > 0) {
			var delayed = delayList.Where(e => {
				if (e.Key.delay > 0) {
					e.Key.delay--;
					return false;
				}
				return true;
			}).ToArray();
			foreach (var e in delayed) {
				UpdateItemLine(e.Key, e.Value);
				delayList.Remove(e);
			}
			if (delayList.Count() == 0) {	// UIの更新が終わった
			}
		}
		// This runs after the row building above, so buttons created this frame get their cursors
		// placed in the same frame.
		if (reqUpdateSelectCursor) {
			reqUpdateSelectCursor = false;
			_UpdateSelectCursors();
		}
	}

	private readonly List<KeyValuePair<VsItemListItemInfo,GameObject>> delayList = new List<KeyValuePair<VsItemListItemInfo,GameObject>>();

	/// <summary>
	/// ListView calls this for each row it shows. The press delegate gets the row's info. A row
	/// whose delay is 0 is built at once; any other row waits in delayList for Update.
	/// </summary>
	private void UpdateItem(ListViewItem<VsItemListItemInfo> item, GameObject go)
	{
		var info = item.item;
		{
			var press = go.AddComponent<ButtonOnPressDelegate>();
			press.info = info;
		}
		go.SetActive(true);
		var goBase = go.FindChild("ListItem/Base");

		if (info.delay == 0) {
			UpdateItemLine(info, goBase);
		} else {
			delayList.Add(new KeyValuePair<VsItemListItemInfo,GameObject>(info, goBase));
		}
	}

	/// <summary>
	/// Builds or refreshes the buttons of one row. Example: row 2 of a 12-item list starts at idx
	/// 10, fills slots 0 and 1, and stops when idx reaches 12.
	/// </summary>
	private void UpdateItemLine(VsItemListItemInfo itemInfo, GameObject goBase)
	{
		int idx = itemInfo.index * itemCountInLine;
		if (idx >= listCount) {
			return;
		}

		// Once the selection is full, every unselected item is drawn disabled, so the user has to
		// deselect before picking another.
		var isFullCursor = (selectCursorList.Count >= maxSelectCount);	// カーソルがMax
		for (int i = 0; i < itemCountInLine; ++idx, ++i) {
			if (idx >= listCount) {
				break;
			}
			var button = itemInfo.buttons[i];
			// Positions are 120*(i-2), giving -240, -120, 0, 120 and 240, which centres five icons
			// on the row.
			var position = new Vector3(itemIconSize.x * (-2 + i), 0, 0);
			var equip = dataList[idx];
			if (equip == null) {
				continue;
			}
			var cursorInfo = GetCursorInfo(equip.id);

			var isEquip = usingItems.Any(e => e!=null && e.IsEqual(equip));
			var isDisable = disableItems.Any(e => e!=null && e.IsEqual(equip));
			var isDisableByCursor = (isFullCursor && (cursorInfo == null));
			var isDisables = (isDisable || isDisableByCursor);

			var drawInfo = new DrawItemIconVs.DrawInfo
			{
				equip = equip,
				bEquip = isEquip,
				bDispStatus = bShowStatus,
				bHideSkill = !bShowSkill,
				bSubEquip = bSubStatus,
				pool = pool,
			};
			// userId is the item's index in dataList and buttonList.
			var buttonInfo = new ItemIconVsButton.DrawInfo
			{
				userId = idx,
				iconVsInfo = drawInfo,
				bDisable = isDisables,
				onClick = OnClickItem,
			};

			// A button is created only the first time its row is built; later calls reuse it
			// through UpdateButton. On creation, SetOFF takes only the list-level disable and not
			// the full-selection state.
			if (button == null) {
				button = ItemIconVsButton.Create(goBase, buttonInfo);
				button.buttonCollider.size = itemIconSize;	// サイズ調整
				button.SetOFF(isDisable);
				button.EnableButton(false);

				var go = button.gameObject;
				go.name += i.ToString();
				go.transform.localPosition = position;

				buttonList[idx] = button;
				itemInfo.buttons[i] = button;

				// A selection loaded before this row existed gets its button now, and the cursor
				// refresh is requested so that cursor can be placed.
				if (cursorInfo != null) {
					cursorInfo.button = button;
					reqUpdateSelectCursor = true;
				}
			} else {
				button.UpdateButton(buttonInfo);
			}
		}
	}

	/// <summary>
	/// Runs inside ListView.Load and rebuilds the row infos. The centre row is the scroll offset
	/// divided by 150, rounded. Rows within 5 of it build at once; rows farther away wait one frame
	/// for each row beyond 5. With centre 0, row 8 waits 3 frames.
	/// </summary>
	private void OnLoad()
	{
		var pos = goListPanel.transform.localPosition;
		var y = pos.y/ itemIconSize.y;
		var center = Mathf.RoundToInt(y);
		delayList.Clear();
		for (int i = 0; i < lineCount; ++i) {
			var dist = Mathf.Abs(i-center);
			var delay = Mathf.Max(0,dist-5);
			ListView.AddNormalItem(new ListViewItem<VsItemListItemInfo>()
			{
				idx = i,
				item = infoList[i] = new VsItemListItemInfo(i, itemCountInLine, delay),
				onUpdate = UpdateItem,
			});
		}
	}

	/// <summary>
	/// Moves the spacer below the last row so the scroll range covers every row. With 4 rows and
	/// single selection it sits at -(600-75+20) = -545. It drops another 74 when maxSelectCount
	/// &gt; 1, the case in which Footer2 is shown.
	/// </summary>
	private void OnPostUpdate()
	{
		float diffY = 20;
		float offsetY = maxSelectCount > 1 ? 74f : 0;

		Vector3 pos = new Vector3(0f, -(listItemOffsetY * lineCount - itemIconSize.y * 0.5f + diffY + offsetY), 0);
		spacer.SetActive(true);
		spacer.transform.localPosition = pos;
	}

	private void OnOpen(ListViewItem<VsItemListItemInfo> selected)
	{
	}

	/// <summary>
	/// With single selection the click hands its item straight to onSelectedItems, so that callback
	/// must be set. Otherwise the click toggles that item's cursor.
	/// </summary>
	private void OnClickItem(string buttonName, ItemIconVsButton itemButton)
	{
		GameManager.PlaySFX("se_sys_kettei02");
		var equip = itemButton.info.iconVsInfo.equip;
		if (maxSelectCount == 1) {	// 単数選択
			onSelectedItems(new PlayerVs.Equip[] { equip });
		} else {	// 複数選択
			SelectItemCursor(itemButton);
		}
	}

	public void OnClickSortButton()
	{
		if (bSortableList)
			NextSort();
	}

	private void BackButtonClick()
	{
		onClickBackButton();
	}

	// すべての選択を解除
	public void ResetSelectCursors()
	{
		GameManager.PlaySFX("se_sys_back");
		ClearSelectCursors();
	}
	
	// すべての選択を解除
	private void ClearSelectCursors()
	{
		for (int i = 0; i < MaxSelectCursors; ++i) {
			goSelectCursors[i].SetActive(false);
		}
		selectCursorList.Clear();
		reqUpdateSelectCursor = true;
	}

	/// <summary>
	/// Used as the item dialog's on-lock action. The cursor is removed before ReloadList reads the
	/// current selection, so the locked item does not come back selected.
	/// </summary>
	private void RemoveEquipFromSelection(int equipId)
	{
		RemoveSelectItemCursor(equipId);
		ReloadList(true);
	}

	private void RemoveSelectItemCursor(int equipId)
	{
		var info = GetCursorInfo(equipId);
		if (info != null) {
			selectCursorList.Remove(info);
		}
		reqUpdateSelectCursor = true;
	}

	/// <summary>
	/// Takes an equip, a button or both, and returns without doing anything if given neither.
	/// Nothing here checks for an item that is already selected; SelectItemCursor checks before
	/// calling.
	/// </summary>
	private void AddSelectItemCursor(PlayerVs.Equip equip = null, ItemIconVsButton button = null)
	{
		if (equip == null && button == null)	return;

		if (equip == null) {
			equip = button.info.iconVsInfo.equip;
		}
		var key = equip.id;
		var cursor = new CursorInfo()
		{
			key = key,
			equip = equip,
		};
		if (button) {
			cursor.button = button;
		}
		else {
			// With no button given, the built buttons are searched for one showing an equal item.
			// If its row is not built yet, the cursor keeps a null button until UpdateItemLine
			// links it.
			for (int i=0; i<listCount; ++i) {
				button = buttonList[i];	// SetDisableSelectionの整合性を保つため、buttonを取得。
				if (button != null && button.info.iconVsInfo.equip.IsEqual(equip)) {
					cursor.button = button;
					break;
				}
			}
		}
		selectCursorList.Add(cursor);
		reqUpdateSelectCursor = true;
	}

	// 初期カーソルのセッティング
	private void LoadSelectCursor(PlayerVs.Equip[] selectedItems)
	{
		ClearSelectCursors();

		foreach (var equip in selectedItems) {
			if (equip != null) {
				AddSelectItemCursor(equip: equip);
			}
		}
		reqUpdateSelectCursor = true;
	}

	// ボタンが押されたときの選択設定
	private void SelectItemCursor(ItemIconVsButton itemButton)
	{
		var cursorInfo = GetCursorInfo(itemButton);
		if (cursorInfo != null) {
			RemoveSelectItemCursor(cursorInfo.key);
		}
		else if (selectCursorList.Count < maxSelectCount) {
			AddSelectItemCursor(button: itemButton);
		}
	}

	/// <summary>
	/// First every built button's disabled-selection state is set from whether the selection is
	/// full. Then each selected button is enabled again and gets a cursor. The footer text is
	/// updated last.
	/// </summary>
	private void _UpdateSelectCursors()
	{
		// ボタンのエンライト切り替え
		if (selectCursorList.Count < maxSelectCount) {	// カーソルがMaxではない
			foreach (var button in buttonList) {
				if (button != null) {
					button.SetDisableSelection(false, false);
				}
			}
		}
		else {	// カーソルがMax
			foreach (var button in buttonList) {
				if (button != null) {
					button.SetDisableSelection(true, false);	// カーソルにはないので不可にする
				}
			}
		}

		// カーソルの位置決め
		int count = selectCursorList.Count;
		for (int i = 0; i < MaxSelectCursors; ++i) {
			var cursor = goSelectCursors[i];
			if (i < count) {	// Count計まで
				var info = selectCursorList[i];
				var button = info.button;
				// A selection whose row has not been built leaves its cursor object as it was
				// until a later refresh.
				if (button != null) {
					// The cursor's position is the sum of the local positions of the button, its
					// parent and its great-grandparent, so it depends on the depth of the row
					// prefab's hierarchy.
					cursor.transform.localPosition = button.gameObject.transform.parent.parent.parent.localPosition + button.gameObject.transform.parent.localPosition + button.gameObject.transform.localPosition;
					button.SetDisableSelection(false);
					cursor.SetActive(true);
				}
			}
			else {
				cursor.SetActive(false);	// Count以降は無し
			}
		}

		// 表示文字列
		selectCursors.SetActive(count>0);
		// The caller's text is used when it is non-empty. Otherwise the footer shows the count and
		// the limit, for example "2/5選択中".
		var text = onSelectingItems!=null ? onSelectingItems(GetSelectingEquips()) : string.Empty;
		if (!string.IsNullOrEmpty(text)) {
			goFooter2.SetLabel("SelectionText", text);
		}
		else {
			goFooter2.SetLabel("SelectionText", string.Format("{0}/{1}選択中", count, maxSelectCount));
		}
	}

	// ステータス表示を更新
	private void UpdateStatusDisp()
	{
		// The getter gives false when status display is disallowed, so every icon hides its status
		// in that case.
		foreach (var button in buttonList) {
			if (button == null)	continue;
			button.itemIconVs.DispStatus(bShowStatus);
		}
	}

	// ステータスのメイン/サブを更新
	private void UpdateStatusMainSub()
	{
		// Switches every built icon between main and sub values and redraws its status and skill.
		foreach (var button in buttonList) {
			if (button == null)	continue;
			button.itemIconVs.info.bSubEquip = bSubStatus;
			button.itemIconVs.UpdateStatus();
			button.itemIconVs.UpdateSkill(true);
		}
	}

	// 選択しているアイテムのリスト
	private PlayerVs.Equip[] GetSelectingEquips()
	{
		return selectCursorList.Select(e => e.equip).ToArray();
	}

	// 選択決定
	public void EnterSelection()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		onSelectedItems(GetSelectingEquips());
	}

	// 注意： 使用可能条件としてmodeとequipSlotを含んでいないため、他で使うと後悔するぞ
	private static bool bShowStatus {
		get { return bEnableDispStatus && _bShowStatus; }
		set { _bShowStatus = value; }
	}
	private static bool bShowSkill {
		get { return bEnableDispSkill; }
	}

	private static void RestoreShowStatus()
	{
		// bSubStatus loaded here is overwritten in SetupAndOpen from the requested slot's part.
		bShowStatus = GameManager.PrefsGetBool(prefKeyShowStatus);
		bSubStatus = GameManager.PrefsGetBool(prefKeySubStatus);
	}

	private void SetSubStatus(bool enable)
	{
		bSubStatus = enable;
		GameManager.PrefsSet(prefKeySubStatus, bSubStatus);
	}

	/// <summary>
	/// Only Equip mode is restricted: main and sub slots allow status, while Appearance slots and
	/// any other position do not. Every other mode allows it.
	/// </summary>
	private static bool IsEnableDispStatus(Mode mode, Equipment.Position equipExtPos)
	{
		bool isEnable = true;	// ステータスの表示は可能
		{
			// 装備,防具,アクセサリー,辞典--- はメイン,サブの変更可能。
			if (mode == Mode.Equip) {
				switch (equipExtPos) {
				case Equipment.Position.Head:
				case Equipment.Position.Body:
				case Equipment.Position.Accessory:
				case Equipment.Position.Dictionary:
					break;
				case Equipment.Position.HeadSub:
				case Equipment.Position.BodySub:
				case Equipment.Position.AccessorySub:
				case Equipment.Position.DictionarySub:
					break;
				case Equipment.Position.HeadAppearance:
				case Equipment.Position.BodyAppearance:
				case Equipment.Position.AccessoryAppearance:
				case Equipment.Position.DictionaryAppearance:	// Appearance(背景,称号,ダイアログ上スロット,勝利時ポーズ)はメインのみ
				default:
					isEnable = false;
					break;
				}
			}
		}
		return isEnable;
	}

	public void OnClickToggleStatusButton()
	{
		bShowStatus = !bShowStatus;
		GameManager.PrefsSet(prefKeyShowStatus, bShowStatus);
		UpdateStatusDisp();
		UpdateStatusButton();
		GameManager.PlaySFX("se_sys_kettei02");
	}

	public void OnClickToggleSubStatusButton()
	{
		SetSubStatus(!bSubStatus);
		UpdateStatusMainSub();
		UpdateStatusButton();
		GameManager.PlaySFX("se_sys_kettei02");
	}

	private void UpdateStatusButton()
	{
		goStatusButton.SetActive(bEnableDispStatus);
		if (bEnableDispStatus) {
			goStatusButton.SetLabel("Label", bShowStatus?"ステータスON":"ステータスOFF");
		}
	}

	private static void RestoreSortMode()
	{
		// 0～3の範囲
		sortMode = (SortMode)(GameManager.PrefsGetInt(prefKeySortMode) % (int)(SortMode.Count));
	}

	/// <summary>
	/// Outside Equip mode every list can be sorted. In Equip mode only slots whose type is not
	/// Customize can.
	/// </summary>
	private static bool IsSortableList(Mode mode, Equipment.Position equipPos)
	{
		if (mode != Mode.Equip)	return true;

		var type = Equipment.GetTypeFromPosition(equipPos);
		return (type != Equipment.Type.Customize);	// Customizeは出現属性が条件式なのでソートできない
	}

	/// <summary>
	/// The new mode is saved before the reload, and the reload keeps the current selections.
	/// </summary>
	private void NextSort()
	{
		switch (sortMode)
		{
		case SortMode.SortByRarity:
			sortMode = SortMode.SortByLevel;
			break;
		case SortMode.SortByLevel:
			sortMode = SortMode.SortBySkill;
			break;
		case SortMode.SortBySkill:
			sortMode = SortMode.SortByObtain;
			break;
		case SortMode.SortByObtain:
			sortMode = SortMode.SortByRarity;
			break;
		}

		GameManager.PrefsSet(prefKeySortMode, (int)(sortMode));
		ReloadList(true);
		UpdateSortButton();
	}

	private void UpdateSortButton()
	{
		goSortButton.SetActive(bSortableList);
		if (bSortableList) {
			var str = string.Empty;
			switch (sortMode)
			{
			case SortMode.SortByRarity:
				str = "レア度順";
				break;
			case SortMode.SortByLevel:
				str = "レベル順";
				break;
			case SortMode.SortBySkill:
				str = "スキル順";
				break;
			case SortMode.SortByObtain:
				str = "入手順";
				break;
			}

			goSortButton.SetLabel("Label", str);
		}
	}

	/// <summary>
	/// Sorts the given list in place and returns the same list. Each mode uses a chain of
	/// comparisons, and the first one that is not zero decides the order.
	/// </summary>
	private List<PlayerVs.Equip> SortList(List<PlayerVs.Equip> list, SortMode mode)
	{
		var myPartsType = this._itemEquipPart;

		Func<PlayerVs.Equip, int> GetValueByType = (equip) =>
		{
			// 種別ソート値の取得
			switch (equip.GetPosition())
			{
			case Equipment.Position.Head: return 23;
			case Equipment.Position.Body: return 22;
			case Equipment.Position.Accessory: return 21;
			case Equipment.Position.Dictionary: return 20;
			case Equipment.Position.Title: return 15;
			case Equipment.Position.BG: return 14;
			case Equipment.Position.Greeting: return 13;
			case Equipment.Position.CutIn: return 12;
			case Equipment.Position.Victory: return 11;
			}
			return 0;
		};
		// Skill target 0 scores 0 and so sorts last. Any other target scores 1000 minus the
		// target, so target 3 (997) sorts ahead of target 7 (993).
		Func<PlayerVs.Equip, int> GetValueBySkill = (equip) =>
		{
			var value = (int)equip.GetSkillType(myPartsType).target;	// 小さい方が優先
			return value==0 ? 0 : 1000-value;	// 大きい方優先へ
		};
		Comparison<PlayerVs.Equip> SortByType = (a, b) =>
		{
			// Rarity, level, type, skill and id sort from high to low because they subtract a from
			// b; sex and sort order sort from low to high.
			return GetValueByType(b) - GetValueByType(a);
		};
		Comparison<PlayerVs.Equip> SortBySkill = (a, b) =>
		{
			return GetValueBySkill.Invoke(b) - GetValueBySkill.Invoke(a);
		};
		Comparison<PlayerVs.Equip> SortByRarity = (a, b) =>
		{
			return b.GetRarity() - a.GetRarity();
		};
		Comparison<PlayerVs.Equip> SortByLevel = (a, b) =>
		{
			return b.GetLevel() - a.GetLevel();
		};
		Comparison<PlayerVs.Equip> SortBySex = (a, b) =>
		{
			return a.GetSex() - b.GetSex();
		};
		Comparison<PlayerVs.Equip> SortBySortId = (a, b) =>
		{
			return a.GetSortOrder() - b.GetSortOrder();
		};
		Comparison<PlayerVs.Equip> SortByObtain = (a, b) =>
		{
			return b.id - a.id;
		};
		Func<PlayerVs.Equip, PlayerVs.Equip, Comparison<PlayerVs.Equip>[], int> Sorts = (a, b, sortList) =>
		{
			foreach (var SortFunc in sortList) {
				var result = SortFunc(a, b);
				if (result != 0) {
					return result;
				}
			}
			return 0;
		};

		// The mode is chosen from the static sortMode field. Obtain order is by id alone, newest
		// id first.
		if (bSortableList) {
			// 種別優先ソート
			switch (sortMode)
			{
			case SortMode.SortByRarity:
				list.Sort((a, b) => Sorts(a, b, new Comparison<PlayerVs.Equip>[]{ SortByRarity, SortByType, SortBySortId, SortByLevel, SortBySkill, SortBySex }));
				break;
			case SortMode.SortByLevel:
				list.Sort((a, b) => Sorts(a, b, new Comparison<PlayerVs.Equip>[]{ SortByLevel, SortByType, SortBySortId, SortByRarity, SortBySkill, SortBySex }));
				break;
			case SortMode.SortBySkill:
				list.Sort((a, b) => Sorts(a, b, new Comparison<PlayerVs.Equip>[]{ SortBySkill, SortByType, SortBySortId, SortByRarity, SortByLevel, SortBySex }));
				break;
			case SortMode.SortByObtain:
				list.Sort((a, b) => Sorts(a, b, new Comparison<PlayerVs.Equip>[]{ SortByObtain }));
				break;
			}
		} else {
			// 固定ソート
			list.Sort((a, b) => Sorts(a, b, new Comparison<PlayerVs.Equip>[]{ SortByRarity, SortByType, SortBySortId, SortByLevel, SortBySex }));			
		}

		return list;
	}

	/// <summary>
	/// A sex of -1 allows either sex, and an item with sex 2 or more fits anyone. Equip mode passes
	/// -1, so only the position check applies.
	/// </summary>
	private static bool IsAvatarAvailableItem(Equipment.Position pos, PlayerVs.Equip equip, int sex = -1)
	{
		// 選択の場合は、「装備可能な」で決定する。一旦装備状態にして見てもらうために。
		return equip != null && equip.GetPosition() == pos && (sex == -1 || equip.GetSex() >= 2 || equip.GetSex() == sex);
	}

	// 選択肢一覧を取得する
	private void LoadItemList()
	{
		PlayerVs playerVs = GameManager.playerVs;
		PlayerVs.AvatarVs plAvatar = playerVs.avatar;

		usingItems.Clear();
		disableItems.Clear();
		var equipList = new List<PlayerVs.Equip>();
		bool newItemSort = true;
		bool extCategory = false;		// ソート後にフィルタリングカテゴリーの枠外を末尾に追加するか
		bool haveNowEquipped = false;	// 現在装備中も使用中リストにあるか

		Action AddUsingEquips = () =>
		{
			for (int i = 0; i < playerVs.GetAvatarSlotNum(); ++i) {
				usingItems.AddRange(playerVs.GetAvatar(i).GetCurrentEquipments());	// すべてのアバターの装備を追加
			}
		};
		Action AddUsingEquip = () =>
		{
			usingItems.AddRange(playerVs.avatar.GetCurrentEquipments());	// 現在装備のみ追加
		};
		Action AddDisableByUsings = () =>
		{
			// 使用中アイテムを使用不能にする
			disableItems.AddRange(usingItems);
		};
		Action AddDisableByLock = () =>
		{
			// ロック中アイテムを使用不能にする
			disableItems.AddRange(EquipLock.GetAllLockedEquips());
		};

		switch (mode)
		{
		case Mode.Zukan:
			maxSelectCount = 1;
			// マスターデータだけで定義された装備リスト
			foreach (var e in EquipmentManager.GetAllEquipments()) {
				if (e.position == itemEquipPos) {
					equipList.Add(new PlayerVs.Equip(e));
				}
			}
			break;

		case Mode.Full:
			maxSelectCount = 1;
			equipList = playerVs.GetEquipsAll();
			break;

		case Mode.Store:
			maxSelectCount = MaxSelectCursors;
			equipList = playerVs.GetEquipsNotDefault();
			AddUsingEquips();
			AddDisableByUsings();
			AddDisableByLock();
			break;

		// The base-item list leaves out items already chosen as Sozai and Customize-type items.
		// Max-level items show but are disabled. Items in use are only marked as equipped, not
		// disabled.
		case Mode.StrengthenBase:
			maxSelectCount = 1;
			var sozaiItems = ItemStrengthen.GetSozaiItems();
			equipList = playerVs.GetEquipsNotDefault().Where(e => !sozaiItems.Any(e2 => e2!=null && e2.IsEqual(e)) && e.GetType()!=Equipment.Type.Customize).ToList();
			disableItems.AddRange(equipList.Where(e => e.GetLevel() >= e.GetMaxLevel()));	// レベルMaxのアイテムは選択させない
			AddUsingEquips();
			break;

		case Mode.StrengthenSozai:
			maxSelectCount = 5;
			var baseItem = ItemStrengthen.GetBaseItem();
			equipList = playerVs.GetEquipsNotDefault().Where(e => e!=null && !e.IsEqual(baseItem)).ToList();
			AddUsingEquips();
			AddDisableByUsings();
			AddDisableByLock();
			break;

		// Only items for the slot's main position are listed. Items this avatar's sex cannot equip
		// go to disableItems, unless they are no-equip panels, and are added to the end of the
		// list later.
		case Mode.Equip:
			maxSelectCount = 1;
			int sex = plAvatar.Sex;
			foreach (var equip in playerVs.GetEquipsAll()) {
				if (IsAvatarAvailableItem(itemEquipPos, equip, -1)) {
					if (equip.CanEquip(sex)) {	// 装備できる
						equipList.Add(equip);
					} else if (!equip.IsNoEquipPanel()) {	// 装備できない
						disableItems.Add(equip);
					}
				}
			}
			AddUsingEquip();
			newItemSort = false;
			extCategory = true;
			haveNowEquipped = true;
			break;
		}

		// ソート処理
		if (sortMode != SortMode.SortByObtain) {
			equipList = SortList(equipList, sortMode);
			UpdateSortButton();

			// 一番最初にくるものを再調整
			if (newItemSort) {
				// 使用中アイテムが先
				var usingList = new List<PlayerVs.Equip>();
				foreach (var equip in equipList) {
					if (usingItems.Any(e=>e!=null && e.IsEqual(equip))) {
						usingList.Add(equip);
					}
				}
				usingList.Reverse();
				foreach (var equip in usingList) {
					if (equipList.Any(e=>e!=null && e.IsEqual(equip))) {
						equipList.Remove(equip);
						equipList.Insert(0, equip);
					}
				}
			}

			// 初期装備は一番上に
			{
				// No-equip panels go in front of everything else. Inserting each one at index 0
				// reverses their order among themselves.
				var equipsNoEquip = equipList.Where(equip=>equip.IsNoEquipPanel()).ToArray();
				foreach (var equip in equipsNoEquip) {
					equipList.Remove(equip);
					equipList.Insert(0, equip);
				}
			}

			// 使えないアイテムは後ろに持っていく
			if (extCategory) {
				// In Equip mode the items that cannot be equipped are sorted on their own and
				// placed after every item that can.
				disableItems = SortList(disableItems, sortMode);
				equipList.AddRange(disableItems);
			}
		}
		else {
			// 使えないアイテムは後ろに持っていく
			if (extCategory) {
				// In Obtain order the disabled items are added before sorting, so they mix in by
				// id and are not kept at the end.
				equipList.AddRange(disableItems);
			}

			equipList = SortList(equipList, sortMode);
			UpdateSortButton();

			var equipsNoEquip = equipList.Where(equip=>equip.IsNoEquipPanel()).ToArray();
			foreach (var equip in equipsNoEquip) {
				equipList.Remove(equip);
				equipList.Insert(0, equip);
			}
		}

		// The cap comes after sorting, so the items dropped are the ones at the end of the list,
		// which in Equip mode are the disabled ones.
		if (equipList.Count > 350) {
			equipList.RemoveRange(350, equipList.Count - 350);
		}

		if (haveNowEquipped) {
			var nowEquip = plAvatar.GetEquip(itemEquipExtPos);
			// In Equip mode this avatar's other equipped items are greyed out where they sit. The
			// item already in the requested slot and no-equip panels stay usable.
			disableItems.AddRange(usingItems.Where(e => e!=null && !e.IsEqual(nowEquip) && !e.IsNoEquipPanel()));
		}

		// データ整形
		dataList = equipList.ToArray();
		listCount = dataList.Count();
		lineCount = Mathf.CeilToInt((float)listCount / itemCountInLine);

		buttonList = new ItemIconVsButton[listCount];
		// infoList is sized by item count, although OnLoad fills only lineCount entries.
		infoList = new VsItemListItemInfo[listCount];
	}

	// 画面を開く
	private void SetupAndOpen(Mode mode, Action onClickBackButton, Action<PlayerVs.Equip[]> onSelectedItems, Func<PlayerVs.Equip[],string> onSelectingItems = null,
		Equipment.Position equipPos = Equipment.Position.None, PlayerVs.Equip[] selectedItems = null)
	{
		this.mode = mode;
		this.itemEquipPos = Equipment.GetMainPosition(equipPos);
		this.itemEquipExtPos = equipPos;
		this._itemEquipPart = PlayerVs.Equip.GetPartsFromPosition(itemEquipExtPos);
		bSubStatus = (_itemEquipPart == PlayerVs.Equip.Parts.Sub);
		bEnableDispStatus = IsEnableDispStatus(mode, itemEquipExtPos);
		bEnableDispSkill = (_itemEquipPart != PlayerVs.Equip.Parts.Appearance);
		bSortableList = IsSortableList(mode, itemEquipPos);

		this.onClickBackButton = onClickBackButton;
		this.onSelectedItems = onSelectedItems;
		this.onSelectingItems = onSelectingItems;

		Open(selectedItems);
	}
	
	/// <summary>
	/// When reopen is true (a reload), the header setup, the scroll reset and the fade-in are
	/// skipped. The ListView handlers added here are removed in Close, so every Open needs a
	/// matching Close or the handlers would run twice.
	/// </summary>
	private void Open(PlayerVs.Equip[] selectedItems = null, bool reopen = false)
	{
		bool bFirstOpen = !reopen;
		bool bFirstLoad = !reopen;
		SetSubStatus(bSubStatus);
		UpdateStatusButton();
		spacer.SetActive(false);	// Listの末尾位置計算が適切にできないので一旦レンダリングをOFFにして行う。
		
		if (bFirstOpen) {
			//ヘッダー表示
			MenuHeader.headerIsEnable = false;
			MenuHeader.ShowHeader(true);
			MenuHeader.SetHeader("017_MenuLabel_SoubiList", string.Empty, true);
			MenuHeader.SetBackButtonDelegate(BackButtonClick);
		}
		
		//List生成
		LoadItemList();
		scrollView = goListPanel.GetComponent<UIScrollView>();
		ListView.listRoot = goListPanel;
		ListView.scrollView = scrollView;
		if (bFirstLoad) {
			ListView.scrollView.ResetPosition();
		}
		ListView.Initialize(lineCount, idx => Instantiate(Instance.ListItemPrefab, Vector3.zero, Quaternion.identity) as GameObject, listItemViewWidth, itemIconSize.y, listItemOffsetY, "Base");
		var enableFooter2 = (maxSelectCount > 1);
		goFooter2.SetActive(enableFooter2);
		ListView.OnPostUpdate += OnPostUpdate;
		ListView.OnLoad += OnLoad;
		ListView.OnOpen += OnOpen;
		ListView.Load();
		ListView.Update(bFirstLoad, false);

		// 選択カーソルの初期化
		if (selectedItems != null) {
			LoadSelectCursor(selectedItems);
		}
		else {
			ClearSelectCursors();
		}

		UpdateStatusButton();

		// 消去時の装備・アバター一覧リフレッシュ用
		if (mode == Mode.Store || mode == Mode.StrengthenSozai) {
			ItemInfoDialogVs.SetLockActionOnClose(RemoveEquipFromSelection);
			ItemInfoDialogVs.SetUnLockActionOnClose(ReloadListOnCloseItemInfoDialog);
		}

		if (bFirstOpen) {
			DrawUtil.FadeIn(goRootPanel, 0f);
		}
		InputCanceler.SetActive( 0.3f );
		
		GameManager.PlaySFX( "se_sys_slide" );
	}
	
	// 画面を閉じる
	private void Close(bool toReload = false)
	{
		delayList.Clear();
		if (!toReload) {
			onClickBackButton = null;
			onSelectedItems = null;
			onSelectingItems = null;
		}

		ListView.OnPostUpdate -= OnPostUpdate;
		ListView.OnLoad -= OnLoad;
		ListView.OnOpen -= OnOpen;
		
		if (!toReload) {
			DrawUtil.FadeOut(goRootPanel, 0f);
			InputCanceler.SetActive( 0.3f );
			DrawUtil.DelayAction( 0.3f, ReleaseList );
		}
		else {
			ReleaseList();
		}
		
		ItemInfoDialogVs.EnableLockButton(true);
		ItemInfoDialogVs.SetLockActionOnClose(null);
		ItemInfoDialogVs.SetUnLockActionOnClose(null);
	}

	/// <summary>
	/// Returns each icon to the pool when a pool exists, then destroys the buttons and clears the
	/// per-index arrays and the ListView rows.
	/// </summary>
	private void ReleaseList()
	{
		foreach (var button in buttonList) {
			if (button != null) {
				if (pool != null) {
					pool.DestroyObject(button.goItemIconVs);
				}
				button.goItemIconVs = null;
				DestroyObject(button.gameObject);
			}
		}
		buttonList = null;
		dataList = null;
		infoList = null;
		ListView.ResetList(false, true);
	}

	private void ReloadListOnCloseItemInfoDialog()
	{
		ReloadList(true, true);
	}
	
	// リストを再読み込みする
	public void ReloadList(bool keepSelectItems = false, bool keepPosition = false)
	{
		// Close(true) leaves selectCursorList as it was, so the selection read afterwards is still
		// the one from before the reload; Open passes it on to LoadSelectCursor.
		Close(true);

		var selecting = keepSelectItems ? GetSelectingEquips() : null;
		Open(selecting, true);
	}

	// 画面を開く
	public static void Show(Mode mode, Action onClickBackButton, Action<PlayerVs.Equip[]> onSelectedItems, Func<PlayerVs.Equip[],string> onSelectingItems = null,
		Equipment.Position position = Equipment.Position.None, PlayerVs.Equip[] selectedItems = null)
	{
		Instance.SetupAndOpen(mode, onClickBackButton, onSelectedItems, onSelectingItems, position, selectedItems);
	}

	// リストを再読み込みする
	public static void Reload()
	{
		Instance.ReloadList();
	}

	// 画面を閉じる
	public static void Hide()
	{
		Instance.Close();
	}

	/// <summary>
	/// Finds the screen's objects by name under VsItemSelectPanel, including the ten cursors named
	/// with two-digit numbers. It then restores the saved status and sort settings and hides the
	/// panel until Show is called.
	/// </summary>
	private void Awake()
	{
		Instance = this;

		goRootPanel = GameObject.Find("VsItemSelectPanel");
		goListBase = goRootPanel.FindChild("VsItemSelectList");
		goListPanel = goListBase.FindChild("ListPanel");
		goFooter1 = goListBase.FindChild("Footer1");
		goFooter2 = goListBase.FindChild("Footer2");
		spacer = goListPanel.FindChild("Spacer");
		selectCursors = goListPanel.FindChild("SelectCursors");

		spacer.SetActive(false);
		goStatusButton = goFooter1.FindChild("ToggleStatusButton");
		goSubStatusButton = goFooter1.FindChild("ToggleSubStatusButton");
		goSubStatusButton.SetActive(false);	// 最初は表示しない

		goSortButton = goFooter1.FindChild("SortButton");


		// 選択カーソルのTransform取得
		for (int i = 0; i < MaxSelectCursors; ++i) {
			goSelectCursors[i] = selectCursors.FindChild("Cursor" + (1+i).ToString("00"));
		}

		RestoreShowStatus();
		RestoreSortMode();
		DrawUtil.Hide(goRootPanel);
	}

	public static void InitPool(GameObject prefab)
	{
	}

	/// <summary>
	/// Gives the shared pool back through GameObjectPool.Release, which takes the field by
	/// reference.
	/// </summary>
	private static void ReleasePool()
	{
		GameObjectPool.Release(ref pool);
	}
}
