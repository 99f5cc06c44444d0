/*
 * Shows one pop-up panel listing event entries, each row with its name, cost amount and cost icon,
 * and reports a picked entry or the closing through caller callbacks. Show builds the panel from a
 * prefab and calls Open, which stores the array and callbacks and starts DoOpen to fill the list
 * view. Close, from the static method or the close button, runs DoClose, which fades the panel
 * out, releases the covered texture, clears menuDialogActive, calls onClose and destroys the
 * object. The static Instance is shared between these steps: while it is set, Show hands back the
 * open panel.
 */
using System;
using System.Collections;
using UnityEngine;

public class RannyuMenu : MonoBehaviour {
	private static RannyuMenu Instance;

	public GameObject prefabListItem;

	private EventManager.EventInfo[] infoList;
	private GameObject goRoot;
	private GameObject goListPanel;

	private Action<EventManager.EventInfo> onSelect;
	private Action onClose;

	private readonly ListViewSingle<ListViewItem<RannyuMenuInfo>> ListView = new ListViewSingle<ListViewItem<RannyuMenuInfo>>();

	void Awake() {
		goRoot = gameObject.FindChild("Camera/Anchor/Panel");
		goListPanel = goRoot.FindChild("ListBase/ListPanel");
	}

	public static GameObject Show(EventManager.EventInfo[] infoList, Action<EventManager.EventInfo> onSelect = null, Action onClose = null) {
		if (Instance != null) {
			return Instance.gameObject;
		}

		// Paired with the unload at the end of DoClose.
		DrawUtil.LoadCoveredTexture("BossStamp");

		UnityEngine.Object prefab = Resources.Load("Prefab/RannyuMenuPanel");
		if (prefab == null) {
			Debug.LogError("Error");
			return null;
		}

		GameObject root = Instantiate(prefab) as GameObject;
		RannyuMenu rm = root.GetComponent<RannyuMenu>();
		rm.Open(infoList, onSelect, onClose);

		return root;
	}

	public static void Close(GameObject panel) {
		if (panel != null) {
			RannyuMenu rm = panel.GetComponent<RannyuMenu>();
			rm.Close();
		}
	}

	private void Open(EventManager.EventInfo[] infoList, Action<EventManager.EventInfo> onSelect = null, Action onClose = null) {
		Instance = this;
		this.infoList = infoList;
		this.onSelect = onSelect;
		this.onClose = onClose;

		GameManager.PlaySFX("se_sys_dialog");

		StartCoroutine(DoOpen());
	}

	private IEnumerator DoOpen() {
		MessageDialog.menuDialogActive = true;

		ListView.Reset();

		// With an empty array, a message dialog opens, and the list, the close button wiring and
		// the fade-in are all skipped.
		if (infoList.Length == 0) {
			MessageDialog.Open("dlgBreakInEventMissing", null);
			yield break;
		}

		ListView.listRoot = goListPanel.FindChild("Root");
		ListView.scrollView = goListPanel.GetComponent<UIScrollView>();
		ListView.Initialize(infoList.Length, idx => Instantiate(prefabListItem, Vector3.zero, new Quaternion()) as GameObject, 612f, 140f, 140f, "Base");
		// Both handlers are attached before Load, so OnLoad runs when Load fills the list and
		// OnSelectItemList gets each row the user picks.
		ListView.OnOpen += OnSelectItemList;
		ListView.OnLoad += OnLoad;

		ListView.Load();

		ListView.Update(true, false);

		EventDelegate.Add(goRoot.GetComponent<UIButton>("CloseButton").onClick, OnCloseButton);

		DrawUtil.FadeIn(goRoot, 0.95f, 0.1f, 0f);
		InputCanceler.SetActive(0.2f);
	}

	private void Close() {
		GameManager.PlaySFX("se_sys_back");
		StartCoroutine(DoClose());
	}

	private IEnumerator DoClose() {
		ListView.ResetScrollView(false);
		ListView.Reset();

		ListView.listRoot = null;
		ListView.scrollView = null;

		DrawUtil.FadeOut(goRoot, 0.9f, 0.2f, 0f);
		InputCanceler.SetActive(0.25f);
		yield return new WaitForSeconds(0.2f);

		DrawUtil.UnloadCoveredTexture("BossStamp");

		MessageDialog.menuDialogActive = false;

		if (onClose != null) {
			onClose();
		}

		// onClose runs before this is cleared, so a Show called from inside onClose gets this
		// closing panel back.
		Instance = null;
		Destroy(gameObject);
	}

	public void OnCloseButton() {
		Close();
	}

	private void OnSelectItemList(ListViewItem<RannyuMenuInfo> selected) {
		// With no onSelect, a pick does nothing, not even the sound.
		if (onSelect != null) {
			GameManager.PlaySFX("se_sys_kettei02");
			onSelect(selected.item.eventInfo);
		}
	}

	private void OnLoad() {
		// Each row keeps its array index and entry, and its onUpdate fills in the row's GameObject
		// whenever the list view asks for it.
		for (int idx = 0; idx < infoList.Length; idx++) {
			ListView.AddNormalItem(new ListViewItem<RannyuMenuInfo> {
				idx = idx,
				item = new RannyuMenuInfo(idx, infoList[idx]),
				onUpdate = UpdateItemListItem
			});
		}
	}

	private void UpdateItemListItem(ListViewItem<RannyuMenuInfo> item, GameObject go) {
		var eventInfo = item.item.eventInfo;

		go.SetActive(true);

		var goListItem = go.FindChild("ListItem");

		goListItem.SetLabel("Title", eventInfo.name);
		// For example, a cost of 12345 shows as "×12,345" under a culture with comma grouping, and
		// 0 shows as "×0".
		goListItem.SetLabel("CostAmount", string.Format("×{0:#,0}", eventInfo.costAmount));
		goListItem.SetSpriteAtlas("CostIcon", ItemManager.GetItemIconSpriteName(ItemManager.GetItemIdFromTypeOrItemId(eventInfo.costType)), DrawItemIconVs.GetIconAtlas());
		goListItem.SetSprite("Chara", string.Empty);
	}
}
