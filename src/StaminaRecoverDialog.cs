/*
 * Shows a two-panel dialog for refilling battle coins with gems or with one of two recovery items,
 * and closes it with a fade. Open is static and uses the panels that OnEnable found by name, so
 * the component must have been enabled first; closing runs as a coroutine on the instance.
 * MessageDialog.menuDialogActive is set on open and cleared only when the close coroutine ends,
 * and the stored onFinish runs at most once per open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StaminaRecoverDialog : MonoBehaviour
{
	private static GameObject basePanel;
	private static GameObject listPanel;
	private static Action onFinish;
    private static Dictionary<string, int> bes;

	void OnEnable()
	{
		// Panels are found by name on each enable and hidden, so Open starts from a known state.
		basePanel = GameObject.Find("StaminaRecoverBasePanel");
		listPanel = GameObject.Find("StaminaRecoverPanel");

		basePanel.SetActive(false);
		listPanel.SetActive(false);
	}

	public static void Open()
	{
		Open(null);
	}

	public static void Open(Action onFinish)
	{
		MessageDialog.menuDialogActive = true;
		// Open() stores null, so that close runs no callback.
		StaminaRecoverDialog.onFinish = onFinish;

		// update list panel
		UpdateList();

		basePanel.SetActive(true);
		listPanel.SetActive(true);

		InputCanceler.SetActive(0.1f);
		DrawUtil.FadeIn(basePanel, 0.95f, 0.1f);
		DrawUtil.FadeIn(listPanel, 0.95f, 0.1f);

		GameManager.PlaySFX("se_sys_kettei02");
	}

	private static void UpdateList()
	{
		int price = EventManager.GetVsCoinRecoverPrice();
		// A price of exactly 5 is shown plain; any other price wraps the count in colour markup.
		if ( price == 5 ) {
			listPanel.SetLabel("Root/UseDia/ItemName", string.Format("ダイヤ{0}個で回復する", price));
		}
		else {
			listPanel.SetLabel("Root/UseDia/ItemName", string.Format("ダイヤ[dd4827]{0}個[-]で回復する", price));
		}
		// The full option shows the AP_RECOVER item count, the half option the count of item
		// 20004.
		listPanel.SetLabel("Root/UseFull/Num", "残り " + GameManager.player.GetItemCount(Const.ItemId.AP_RECOVER).ToString() + "個");
		listPanel.SetLabel("Root/UseHalf/Num", "残り " + GameManager.player.GetItemCount(20004).ToString() + "個");
	}

	private void UpdateListOnSuccess()
	{
		UpdateList();
		EventManager.UpdateVsCoinRecoverSpeed();
	}

	public void OnClickListItem()
	{
        // At 6 coins the max dialog opens and no option runs.
        if (GameManager.playerVs.GetVsCoins() == 6)  {
           
            MessageDialog.Open("dlgBattleCoinMax", null);
            return;
        }
        // The clicked button's GameObject name picks the option, so the buttons must keep these
        // names.
        switch (UIButton.current.name)
		{
			case "UseDia":
                Action onSuccess = () => CloseOnSuccess();
                UseGemProcessUtil.StartProcess(UseGemProcessUtil.UseGemMode.VsCoinRecoverFull, 0, onSuccess);
              
				break;
			case "UseFull":
				// With zero items the click does nothing; otherwise a confirm dialog leads to
				// RecoverVs, and on success a result dialog whose close also closes this one.
				if ( GameManager.player.GetItemCount(Const.ItemId.AP_RECOVER) > 0)
				{   
					MessageDialog.Open("dlgFullBottleUseBattleCoin", () => {
						NetworkManager.RecoverVs(1, NetworkManager.OnSuccess(() => 
                        {
                            Analyzer.TrackUseItem("RecoverMedal_02");
							MessageDialog.Open("dlgBattleCoinFull", this.CloseOnSuccess);
                        }), true);
					});
				}
				break;
			case "UseHalf":
				if ( GameManager.player.GetItemCount(20004) > 0)
				{
					MessageDialog.Open("dlgHalfBottleUseBattleCoin", () => {
						NetworkManager.RecoverVs(2, NetworkManager.OnSuccess(() => 
                        {
                            Analyzer.TrackUseItem("RecoverMedal_01");
                            // Half recovery keeps this dialog open, refreshing the counts and the
                            // recover speed instead.
                            MessageDialog.Open("dlgBattleCoinHalf", this.UpdateListOnSuccess);

                        }), true);
					});
				}
				break;
		}
	}

	public void OnClickCloseButton()
	{
		Close();
	}

	private void Close()
	{
		StartCoroutine(CloseDialog());
		GameManager.PlaySFX("se_sys_back");
	}

	private void CloseOnSuccess()
	{
		Close();
		EventManager.UpdateVsCoinRecoverSpeed();
	}

	private System.Collections.IEnumerator CloseDialog()
	{
		InputCanceler.SetActive(0.25f);
		DrawUtil.FadeOut(basePanel, 1f, 0.2f);
		DrawUtil.FadeOut(listPanel, 1f, 0.2f);

		// Waits out the 0.2 s fade plus one frame before hiding the panels.
		yield return new WaitForSeconds(.2f);
		yield return null;

		if ( onFinish != null )
		{
			onFinish();
			// Cleared after the call so a later close without Open runs nothing.
			onFinish = null;
		}

		basePanel.SetActive(false);
		listPanel.SetActive(false);

		MessageDialog.menuDialogActive = false;
	}
}
