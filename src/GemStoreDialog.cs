/*
 * Runs the in-app gem store dialog as a state machine held in static fields. The updater delegate,
 * called once per frame from Update, is the current state, and billing callbacks switch it.
 * OpenDialog initializes billing, whose success callback requests the inventory, and
 * whenGotInventory fills up to six offer rows sorted by price. A Buy click records the product
 * number and asks for confirmation, and Purchase starts the store purchase. On success the order
 * is saved to prefs and sent to the server, then cleared and finished once the server call ends.
 * Awake must run before OpenDialog, since it looks up the panels the static methods use.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class GemStoreDialog : MonoBehaviour
{
	private static GameObject gemStoreBasePanel;
	private static GameObject gemStorePanel;
	private static GameObject offerListItem;
	public static bool isActive = false;

	/// <summary>
	/// Six fixed rows, Root/Gem0 to Gem5; rows without a product are hidden.
	/// </summary>
	private static readonly GameObject[] listItems = new GameObject[6];
	/// <summary>
	/// Product number parsed from the product id with InAppBilling.originalSkuSignature removed.
	/// Purchase rebuilds the id from it, and the prefs backup and analytics also use it.
	/// </summary>
	private static int buyNum;
	private static System.Action updater;
	private static List<Sku> skus;

	public class Sku {
		public string title;
		public int price;
		public string type;
		public string description;
		public string productId;

		/// <summary>
		/// price keeps only the first run of digits, commas and dots, with the separators removed:
		/// a price string ¥1,200 gives 1200. With no digits the price is -1 and an error is logged.
		/// </summary>
		public Sku(GoogleSkuInfo sku) {
			this.title = sku.title;

			var priceString = sku.price;
			var priceValue = -1;
			var priceMatch = Regex.Match (priceString, @"([\d\,\.]+)");
			if (priceMatch.Success) {
				var str = priceMatch.Groups [1].ToString ();
				str = Regex.Replace (str, @"[,\.]", "");
				priceValue = int.Parse (str);

			} else {
				Debug.LogError ("Invalid price");
			}
			this.price = priceValue;

			this.type = sku.type;
			this.description = sku.description;
			this.productId = sku.productId;
		}
	}

	/// <summary>
	/// Shared failure callback that clears the state, so nothing runs each frame. A user cancel
	/// only shows the cancel dialog and keeps the store open. Any other error shows a one-button
	/// dialog whose OK closes the store, with the billing-v3 check error replaced by a message
	/// about device settings.
	/// </summary>
	private static readonly System.Action<string> errorHandler = (string error) =>
	{
		LoadingIcon.Hide ();
		updater = null;
		
		Debug.Log(error);
		if (error.Contains ("User canceled.")) {
			MessageDialog.Open ("dlgBuyCancel");
			return;
		}
		if (error.Contains ("Error checking for billing v3")) {
			error = "お使いの端末の設定では購入することができません。\n設定を再度ご確認ください。";
		}
		MessageDialog.OneButton ("エラー", error, "OK", CloseDialog);
		return;
	};

	private static readonly System.Action whenSupported = () => 
	{
		updater = gettingInventory;
		InAppBilling.GetInventory (whenGotInventory, errorHandler);
		return;
	};

	/// <summary>
	/// Sorting ascending by price fixes the row order, and ButtonClick relies on it: button BuyN
	/// maps to skus[N]. When the offer row is visible it takes the top spot and every gem row moves
	/// down 135, so row 2 sits at y = -270 - 135 = -405.
	/// </summary>
	private static readonly System.Action<List<Sku>> whenGotInventory = (List<Sku> skus) => 
	{
		LoadingIcon.Hide ();

		GemStoreDialog.skus = skus;

		var i = 0;
		var offset = 0f;

		skus.Sort((p1, p2) => {
			return p1.price - p2.price;
		});
		if (NoahHandler.CanOffer()) {
			offerListItem.SetActive(true);
			offset = -135f;
		} else {
			offerListItem.SetActive(false);
		}
		foreach (var sku in skus) {
			
			listItems[i].SetActive(true);

			var skuTitle = sku.title.ToString();
			// Keeps only the text before the first " (" of the store title.
			skuTitle = skuTitle.Substring(0, skuTitle.IndexOf(" ("));
			listItems[i].transform.Find("GemSetName").GetComponent<UILabel>().text = skuTitle;
			listItems[i].transform.Find("GemValue").GetComponent<UILabel>().text = "￥" + sku.price.ToString("#,0");
			listItems[i].transform.Find("Text").GetComponent<UILabel>().text = string.Empty;

			// For the listed product numbers the row gets a red bonus label; others keep an empty
			// text.
			var buyNum = int.Parse(sku.productId.Replace(InAppBilling.originalSkuSignature, string.Empty));
			if (buyNum == 27) {
				listItems[i].transform.Find("Text").GetComponent<UILabel>().text = "[FF0000]＋2個[-] お得！";
			}
			if (buyNum == 55) {
				listItems[i].transform.Find("Text").GetComponent<UILabel>().text = "[FF0000]＋5個[-] お得！";
			}
			if (buyNum == 147) {
				listItems[i].transform.Find("Text").GetComponent<UILabel>().text = "[FF0000]＋22個[-] お得！";
			}
			if (buyNum == 175) {
				listItems[i].transform.Find("Text").GetComponent<UILabel>().text = "[FF0000]＋25個[-] お得！";
			}
			if (buyNum == 333) {
				listItems[i].transform.Find("Text").GetComponent<UILabel>().text = "[FF0000]＋83個[-] お得！";
			}
			listItems[i].transform.localPosition = new Vector3 (0f, -135f * i + offset, 0f);
			i++;
		}
		for (var j = i; j < 6; j++) {
			listItems[j].SetActive(false);
		}
		gemStorePanel.GetComponent<UIScrollView> ().ResetPosition();
		updater = waitingForSelecting;
	};

	private void Awake ()
	{
		gemStoreBasePanel = GameObject.Find ("GemStoreBasePanel");
		gemStorePanel = GameObject.Find ("GemStorePanel");
		offerListItem = gemStorePanel.FindChild("Root/Offer");
		offerListItem.SetActive (false);
		for (int i = 0; i < 6; i++) {
			listItems[i] = gemStorePanel.FindChild("Root/Gem" + i);
			listItems[i].SetActive(false);
		}
		DrawUtil.Hide (gemStoreBasePanel);
		DrawUtil.Hide (gemStorePanel);
		gemStoreBasePanel.transform.FindChild("Base").GetComponent<BoxCollider>().enabled = false;
	}

	/// <summary>
	/// Billing is initialized on every call, but the input block, collider and fade-in are set only
	/// when the dialog is not already open.
	/// </summary>
	public static void OpenDialog ()
	{
		updater = initializing;
		GameManager.ClearAudioClips ();

		InAppBilling.Init (whenSupported, errorHandler);

		if (!isActive) {
			InputCanceler.SetActive (0.2f);
			gemStoreBasePanel.transform.FindChild("Base").GetComponent<BoxCollider>().enabled = true;

			DrawUtil.FadeIn (gemStoreBasePanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
			DrawUtil.FadeIn (gemStorePanel, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);

			isActive = true;
		}
	}

	private static void initializing ()
	{
		LoadingIcon.Show ();
	}

	private static void gettingInventory ()
	{
		LoadingIcon.Show ();
	}

	private static void waitingForSelecting ()
	{
	}

	public void ButtonClick ()
	{
		if (UIButton.current.name == "CancelButton") {
			CloseDialog ();
		}
		if (UIButton.current.name == "Offer") {
			NoahHandler.Offer(GameManager.player.uid);
		}
		// A button named Buy2 picks skus[2] and stores its product number for Purchase, which runs
		// only if the confirmation dialog calls it.
		if (UIButton.current.name.StartsWith ("Buy")) {
			var opt = int.Parse(UIButton.current.name.Replace("Buy", string.Empty));
			buyNum = int.Parse(skus[opt].productId.Replace(InAppBilling.originalSkuSignature, string.Empty));
			MessageDialog.Open ("dlgBuyStartCheck", Purchase);
			GameManager.PlaySFX ("se_sys_kettei02");
		}
	}

	private static void Purchase ()
	{
		updater = purchasing;
		var sku = InAppBilling.originalSkuSignature + buyNum.ToString();
		InAppBilling.Purchase(sku, whenPurchaseSucceeded, errorHandler, whenPurchaseCancelled);
	}

	private static void purchasing ()
	{
		LoadingIcon.Show ();
	}

	private static void whenPurchaseSucceeded (string orderId, string validationId)
	{
		LoadingIcon.Hide ();

		const string debugValidationId = "ewoJInNpZ25hdHVyZSIgPSAiQXBkeEpkdE53UFUyckE1L2NuM2tJTzFPVGsyNWZlREthMGFhZ3l5UnZlV2xjRmxnbHY2UkY2em5raUJTM3VtOVVjN3BWb2IrUHFaUjJUOHd5VnJITnBsb2YzRFgzSXFET2xXcSs5MGE3WWwrcXJSN0E3ald3dml3NzA4UFMrNjdQeUhSbmhPL0c3YlZxZ1JwRXI2RXVGeWJpVTFGWEFpWEpjNmxzMVlBc3NReEFBQURWekNDQTFNd2dnSTdvQU1DQVFJQ0NHVVVrVTNaV0FTMU1BMEdDU3FHU0liM0RRRUJCUVVBTUg4eEN6QUpCZ05WQkFZVEFsVlRNUk13RVFZRFZRUUtEQXBCY0hCc1pTQkpibU11TVNZd0pBWURWUVFMREIxQmNIQnNaU0JEWlhKMGFXWnBZMkYwYVc5dUlFRjFkR2h2Y21sMGVURXpNREVHQTFVRUF3d3FRWEJ3YkdVZ2FWUjFibVZ6SUZOMGIzSmxJRU5sY25ScFptbGpZWFJwYjI0Z1FYVjBhRzl5YVhSNU1CNFhEVEE1TURZeE5USXlNRFUxTmxvWERURTBNRFl4TkRJeU1EVTFObG93WkRFak1DRUdBMVVFQXd3YVVIVnlZMmhoYzJWU1pXTmxhWEIwUTJWeWRHbG1hV05oZEdVeEd6QVpCZ05WQkFzTUVrRndjR3hsSUdsVWRXNWxjeUJUZEc5eVpURVRNQkVHQTFVRUNnd0tRWEJ3YkdVZ1NXNWpMakVMTUFrR0ExVUVCaE1DVlZNd2daOHdEUVlKS29aSWh2Y05BUUVCQlFBRGdZMEFNSUdKQW9HQkFNclJqRjJjdDRJclNkaVRDaGFJMGc4cHd2L2NtSHM4cC9Sd1YvcnQvOTFYS1ZoTmw0WElCaW1LalFRTmZnSHNEczZ5anUrK0RyS0pFN3VLc3BoTWRkS1lmRkU1ckdYc0FkQkVqQndSSXhleFRldngzSExFRkdBdDFtb0t4NTA5ZGh4dGlJZERnSnYyWWFWczQ5QjB1SnZOZHk2U01xTk5MSHNETHpEUzlvWkhBZ01CQUFHamNqQndNQXdHQTFVZEV3RUIvd1FDTUFBd0h3WURWUjBqQkJnd0ZvQVVOaDNvNHAyQzBnRVl0VEpyRHRkREM1RllRem93RGdZRFZSMFBBUUgvQkFRREFnZUFNQjBHQTFVZERnUVdCQlNwZzRQeUdVakZQaEpYQ0JUTXphTittVjhrOVRBUUJnb3Foa2lHOTJOa0JnVUJCQUlGQURBTkJna3Foa2lHOXcwQkFRVUZBQU9DQVFFQUVhU2JQanRtTjRDL0lCM1FFcEszMlJ4YWNDRFhkVlhBZVZSZVM1RmFaeGMrdDg4cFFQOTNCaUF4dmRXLzNlVFNNR1k1RmJlQVlMM2V0cVA1Z204d3JGb2pYMGlreVZSU3RRKy9BUTBLRWp0cUIwN2tMczlRVWU4Y3pSOFVHZmRNMUV1bVYvVWd2RGQ0TndOWXhMUU1nNFdUUWZna1FRVnk4R1had1ZIZ2JFL1VDNlk3MDUzcEdYQms1MU5QTTN3b3hoZDNnU1JMdlhqK2xvSHNTdGNURXFlOXBCRHBtRzUrc2s0dHcrR0szR01lRU41LytlMVFUOW5wL0tsMW5qK2FCdzdDMHhzeTBiRm5hQWQxY1NTNnhkb3J5L0NVdk02Z3RLc21uT09kcVRlc2JwMGJzOHNuNldxczBDOWRnY3hSSHVPTVoydG04bnBMVW03YXJnT1N6UT09IjsKCSJwdXJjaGFzZS1pbmZvIiA9ICJld29KSW05eWFXZHBibUZzTFhCMWNtTm9ZWE5sTFdSaGRHVXRjSE4wSWlBOUlDSXlNREV5TFRBM0xURXlJREExT2pVME9qTTFJRUZ0WlhKcFkyRXZURzl6WDBGdVoyVnNaWE1pT3dvSkluQjFjbU5vWVhObExXUmhkR1V0YlhNaUlEMGdJakV6TkRJd09UYzJOelU0T0RJaU93b0pJbTl5YVdkcGJtRnNMWFJ5WVc1ellXTjBhVzl1TFdsa0lpQTlJQ0l4TnpBd01EQXdNamswTkRrME1qQWlPd29KSW1KMmNuTWlJRDBnSWpFdU5DSTdDZ2tpWVhCd0xXbDBaVzB0YVdRaUlEMGdJalExTURVME1qSXpNeUk3Q2draWRISmhibk5oWTNScGIyNHRhV1FpSUQwZ0lqRTNNREF3TURBeU9UUTBPVFF5TUNJN0Nna2ljWFZoYm5ScGRIa2lJRDBnSWpFaU93b0pJbTl5YVdkcGJtRnNMWEIxY21Ob1lYTmxMV1JoZEdVdGJYTWlJRDBnSWpFek5ESXdPVGMyTnpVNE9ESWlPd29KSW1sMFpXMHRhV1FpSUQwZ0lqVXpOREU0TlRBME1pSTdDZ2tpZG1WeWMybHZiaTFsZUhSbGNtNWhiQzFwWkdWdWRHbG1hV1Z5SWlBOUlDSTVNRFV4TWpNMklqc0tDU0p3Y205a2RXTjBMV2xrSWlBOUlDSmpiMjB1ZW1Wd2RHOXNZV0l1WTNSeVltOXVkWE11YzNWd1pYSndiM2RsY2pFaU93b0pJbkIxY21Ob1lYTmxMV1JoZEdVaUlEMGdJakl3TVRJdE1EY3RNVElnTVRJNk5UUTZNelVnUlhSakwwZE5WQ0k3Q2draWIzSnBaMmx1WVd3dGNIVnlZMmhoYzJVdFpHRjBaU0lnUFNBaU1qQXhNaTB3TnkweE1pQXhNam8xTkRvek5TQkZkR012UjAxVUlqc0tDU0ppYVdRaUlEMGdJbU52YlM1NlpYQjBiMnhoWWk1amRISmxlSEJsY21sdFpXNTBjeUk3Q2draWNIVnlZMmhoYzJVdFpHRjBaUzF3YzNRaUlEMGdJakl3TVRJdE1EY3RNVElnTURVNk5UUTZNelVnUVcxbGNtbGpZUzlNYjNOZlFXNW5aV3hsY3lJN0NuMD0iOwoJInBvZCIgPSAiMTciOwoJInNpZ25pbmctc3RhdHVzIiA9ICIwIjsKfQ==";

		// A missing validation id, or one equal to the fixed constant, is reported through
		// NetworkManager.Cheat and sends the game back to boot without saving or sending the
		// order.
		if (validationId == null || validationId == debugValidationId) {
			NetworkManager.Cheat ("validationId が不正:" + (validationId ?? "null"));
			MessageDialog.Open ("dlgErrorCriticalError", SceneManager.GoToBoot);
			updater = null;
			return;
		}
		// 購入トランザクションをバックアップする
		GameManager.PrefsSet ("GemOrderNum", buyNum);
		GameManager.PrefsSet ("GemOrderId", orderId);
		GameManager.PrefsSet ("GemValidationId", validationId);

		// The prefs keys written above are deleted in reflecting only after this request
		// completes.
		NetworkManager.BuyGem (buyNum, orderId, validationId);
		updater = reflecting;
	}

	private static void whenPurchaseCancelled (string error)
	{
		LoadingIcon.Hide ();

		Debug.Log (error);
		updater = waitingForSelecting;
	}

	/// <summary>
	/// Polled every frame after BuyGem. It returns while the request is in flight or an error flag
	/// is set, so analytics, key removal and InAppBilling.Finish run once, after a completed call.
	/// </summary>
	private static void reflecting ()
	{
		if (NetworkManager.IsCommunicating () || NetworkManager.HasErrorOccurred ()) {
			return;
		}
		Analyzer.TrackPurchase(buyNum);

		GameManager.PrefsDeleteKey ("GemOrderNum");
		GameManager.PrefsDeleteKey ("GemOrderId");
		GameManager.PrefsDeleteKey ("GemValidationId");

		updater = finishing;

		InAppBilling.Finish (whenFinishSucceeded, errorHandler);
	}

	private static void whenFinishSucceeded (string orderId)
	{
		MessageDialog.Open ("dlgBuyFinish", CloseDialog);
		updater = null;
	}

	/// <summary>
	/// Guarded by isActive so a second call does not repeat the billing shutdown, fade and sound.
	/// </summary>
	public static void CloseDialog ()
	{
		if (!isActive) {
			return;
		}

		InAppBilling.Term ();

		InputCanceler.SetActive (0.2f);
		gemStoreBasePanel.transform.FindChild("Base").GetComponent<BoxCollider>().enabled = false;
		DrawUtil.FadeOut (gemStoreBasePanel, 1f, 0.2f, 0f, UITweener.Method.EaseOut);
		DrawUtil.FadeOut (gemStorePanel, 1f, 0.2f, 0f, UITweener.Method.EaseOut);

		isActive = false;

		GameManager.PlaySFX ("se_sys_back");
	}

	private static void finishing ()
	{
	}

	public static void Cancel ()
	{
		MessageDialog.Open ("dlgBuyCancel");
	}

	/// <summary>
	/// Running the state delegate here makes the loading states show the icon every frame until a
	/// callback replaces them.
	/// </summary>
	private void Update ()
	{
		GameManager.SetFont (this);

		if (updater != null) {
			updater ();
		}
	}
}
