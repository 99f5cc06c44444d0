/*
 * Shows the result of a gacha draw. It fetches the won equipment and items from GachaVs and fills
 * up to fifteen slots on the result panel, then hides them. It then reveals the title, each slot
 * and the back button in turn with fades and sound effects. The reveal is a chain of coroutines
 * named in a list, and each step calls GoToNextState to start the next. The skip button either
 * advances the chain or, at the last step, leaves for the gacha menu. OnEnable's call order
 * matters, since UpdateResult finds the panel that HideGuis and the states use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GachaVsResult : MonoBehaviour
{
	private const int MAX_GET_ITEM_NUM = 15;

	private GameObject panel;
	private Dictionary<int, int> getItems;
	private List<PlayerVs.Equip> getEquips;
	/// <summary>
	/// Only equipment slots are ever set here; item slots stay false after the clear in
	/// UpdateResult, so ShowGetItems opens the new-equipment dialog only for equipment.
	/// </summary>
	private bool[] isNewEquip = new bool[MAX_GET_ITEM_NUM];
	private bool bWaitForCloseItemInfoDialog;
	
	private int currentState;
	/// <summary>
	/// Coroutine method names in play order, started and stopped by name; currentState indexes into
	/// this list.
	/// </summary>
	private List<string> ienums = new List<string> ();

	private void OnEnable ()
	{
		this.SetupHeaderAndBg ();
		this.SetupResult ();
		this.UpdateResult ();
		this.HideGuis ();
		this.SetupState ();
		this.StartState ();

		MusicPlayer.Play (MusicPlayer.Musics.Scenario);
	}

	private void SetupHeaderAndBg ()
	{
		MenuHeader.HideHeader ();
		MenuHeader.ShowPlayerStatus ();
		BgManager.SetBg (BgManager.CommonBg.fireVs);
	}

	private void SetupResult ()
	{
		getItems = GachaVs.GetGetItems ();
		getEquips = GachaVs.GetGetEquips ();
	}

	/// <summary>
	/// Equipment fills the first slots and dictionary items follow in enumeration order, up to
	/// fifteen slots. For example, 10 equipment and 8 item kinds fill slots 0–9 and 10–14, and
	/// three items are not shown. Unused slots are deactivated.
	/// </summary>
	private void UpdateResult ()
	{
		panel = GameObject.Find ("GachaVsResultPanel");
		int indexItem = 0;
		System.Array.Clear (isNewEquip, 0, isNewEquip.Length);
		for (int i = 0; i < getEquips.Count (); ++i) {
			if (indexItem >= MAX_GET_ITEM_NUM) {
				break;
			}
			panel.FindChild ("Item" + indexItem).SetActive (true);
			isNewEquip [indexItem] = NetworkManager.IsNew (getEquips [i]);
			DrawItemIconVs.Draw (
				panel.FindChild ("Item" + indexItem), 
				new DrawItemIconVs.DrawInfo{ 
					equip = getEquips [i], 
					isNew = isNewEquip [indexItem]
				});

			// Each slot has an ItemIconVs child for equipment and an Icon child for items; the
			// unused one is turned off when it exists.
			panel.FindChild ("Item" + indexItem + "/ItemIconVs").SetActive (true);
			GameObject icon = panel.FindChild ("Item" + indexItem + "/Icon");
			if (icon != null) {
				icon.SetActive (false);
			}
			indexItem++;
		}
		foreach (KeyValuePair<int, int> p in getItems) {
			if (indexItem >= MAX_GET_ITEM_NUM) {
				break;
			}
			panel.FindChild ("Item" + indexItem).SetActive (true);
			DrawUtil.UpdateIcon (
				panel.FindChild ("Item" + indexItem), 
				p.Key, 
				p.Value, 
				DrawUtil.ItemIconShowType.itemList);
			panel.FindChild ("Item" + indexItem + "/Icon").SetActive (true);
			GameObject itemIconVs = panel.FindChild ("Item" + indexItem + "/ItemIconVs");
			if (itemIconVs != null) {
				itemIconVs.SetActive (false);
			}
			indexItem++;
		}
		for (int i = indexItem; i < MAX_GET_ITEM_NUM; ++i) {
			panel.transform.FindChild ("Item" + i).gameObject.SetActive (false);
		}

		panel.SetLabelFont ("Title/Text");
		panel.SetLabelFont ("Title/Text/TextShadow");
		panel.SetLabelFont ("BackButton/Label");
	}

	private void HideGuis ()
	{
		DrawUtil.HideWithChildren (panel.transform.FindChild ("Title").gameObject);
		DrawUtil.HideWithChildren (panel.transform.FindChild ("GetItems").gameObject);
		for (int i = 0; i < MAX_GET_ITEM_NUM; ++i) {
			DrawUtil.HideWithChildren (panel.transform.FindChild ("Item" + i).gameObject);
		}
		DrawUtil.HideWithChildren (panel.transform.FindChild ("BackButton").gameObject);
	}

	/// <summary>
	/// OnClickSkipButton matches the names Wait and WaitForBackToMenu, so these strings must stay
	/// in step with it.
	/// </summary>
	private void SetupState ()
	{
		this.ResetState ();

		AddState ("ShowTitle");
		AddState ("FixTitle");
		AddState ("ShowGetItems");
		AddState ("FixGetItems");
		AddState ("ShowBackButton");
		AddState ("Wait");
		AddState ("WaitForBackToMenu");
	}

	private IEnumerator ShowTitle ()
	{
		yield return new WaitForSeconds (1.0f);
		this.FadeInGui (panel.transform.FindChild ("Title").gameObject);
		yield return new WaitForSeconds (0.1f);
		this.PlayFixSe ();
		yield return new WaitForSeconds (0.3f);
		this.GoToNextState ();
	}

	private IEnumerator FixTitle ()
	{
		this.FixGui (panel.transform.FindChild ("Title").gameObject);
		this.GoToNextState ();
		yield return null;
	}

	private void OnCloseItemInfoDialog ()
	{
		bWaitForCloseItemInfoDialog = false;
	}

	private IEnumerator ShowGetItems ()
	{
		this.FadeInGui (panel.transform.FindChild ("GetItems").gameObject);
		yield return new WaitForSeconds (0.1f);
		this.PlayFixSe ();
		yield return new WaitForSeconds (0.3f);

		// getEquips[i] is read only when isNewEquip[i] is set, which happens only for the leading
		// equipment slots.
		for (int i = 0; i < getEquips.Count () + getItems.Count (); ++i) {
			if (i >= MAX_GET_ITEM_NUM) {
				break;
			}
			this.FadeInGui (panel.transform.FindChild ("Item" + i).gameObject);
			yield return new WaitForSeconds (0.1f);
			this.PlayFixSe ();
			yield return new WaitForSeconds (0.3f);
			if (isNewEquip [i]) {
				ItemInfoDialogVs.Open(getEquips[i], OnCloseItemInfoDialog, ItemInfoDialogVs.Mode.NewGet);
				bWaitForCloseItemInfoDialog = true;
				// Holds here until the dialog calls OnCloseItemInfoDialog when it closes.
				while (bWaitForCloseItemInfoDialog) {
					yield return null;
				}
			}
		}
		this.GoToNextState ();
	}

	private IEnumerator FixGetItems ()
	{
		for (int i = 0; i < getEquips.Count () + getItems.Count (); ++i) {
			if (i >= MAX_GET_ITEM_NUM) {
				break;
			}
			this.FixGui (panel.transform.FindChild ("Item" + i).gameObject);
		}
		this.GoToNextState ();
		yield return null;
	}

	private IEnumerator ShowBackButton ()
	{
		this.FadeInGui (panel.transform.FindChild ("BackButton").gameObject);
		yield return new WaitForSeconds (0.1f);
		GameManager.PlaySFX ("se_result_word");

		this.GoToNextState ();
	}

	private IEnumerator Wait ()
	{
		yield return new WaitForSeconds (0.3f);
		this.GoToNextState ();
	}

	/// <summary>
	/// Idles as the last state so that a skip can leave for the menu.
	/// </summary>
	private IEnumerator WaitForBackToMenu ()
	{
		while (true) {
			yield return null;
		}
	}

	private void FadeInGui (GameObject go)
	{
		DrawUtil.FadeInWithChildren (go, 1.1f, 0.1f,0f, UITweener.Method.EaseIn);
	}

	private void FixGui (GameObject go)
	{
		DrawUtil.ShowWithChildren (go);
	}

	private void PlayFixSe ()
	{
		GameManager.PlaySFX ("se_result_koumoku");
	}

	private void ResetState ()
	{
		ienums.Clear ();
		currentState = 0;
	}

	private void AddState (string state)
	{
		ienums.Add (state);
	}

	private void StartState ()
	{
		StartCoroutine (ienums [currentState]);
	}

	/// <summary>
	/// On the last state it returns without starting anything, so the chain stops at
	/// WaitForBackToMenu.
	/// </summary>
	private void GoToNextState ()
	{
		if (currentState >= ienums.Count - 1) {
			return;
		}
		StopCoroutine (ienums [currentState]);
		StartCoroutine (ienums [++currentState]);
	}

	private void StopAllState ()
	{
		foreach (string state in ienums.ToArray()) {
			StopCoroutine (state);
		}
	}

	/// <summary>
	/// A skip during Wait is ignored, and during the last state it stops every state and transits
	/// to the gacha menu. Otherwise it jumps ahead: during ShowTitle it starts FixTitle, which
	/// shows the title at once and goes on to ShowGetItems.
	/// </summary>
	public void OnClickSkipButton ()
	{
		switch(ienums [currentState]) {
		case "Wait":
			break;
		case "WaitForBackToMenu":
			this.StopAllState ();
			SceneManager.Transit ("VGoToGachaMenu");
			InputCanceler.SetActiveInTransit ();
			break;
		default:
			this.GoToNextState ();
			break;
		}
	}

	public void OnClickTweetButton ()
	{
		Debug.Log ("TODO：ツイート機能の実装");
	}
}
