/*
 * Connects to the Noah library and handles its callbacks, which arrive as JSON strings, keeping
 * all state in static fields so that CanOffer, Offer and ShowBanner can be called from anywhere.
 * Start, and Connect after a resume, open the connection; OnConnect either marks the connection
 * supported or, when a GUID has been stored, sends it and leaves OnGUID to mark it supported.
 * Failed connect and GUID callbacks retry with a shared counter until MAX_RETRY is reached, then
 * give up with isSupported false. A banner asked for before the connection is ready is remembered
 * and shown once the connection succeeds.
 */
using UnityEngine;
using System.Collections;
using NoahUnity;	// Noah namespaces

public class NoahHandler : MonoBehaviour, NoahHandlerInterface {
	// App env config here
	public static string app_name = "KuchisakiBanchoVS";
	public static string consumer_key = "YOUR_CONSUMER_KEY";
	public static string secret_key = "YOUR_SECRET_KEY";
	public static string action_id = "YOUR_ACTION_ID";
    /// <summary>
    /// With the pre-increment check against 4, failures one to three retry (counter 1, 2, 3) and
    /// the fourth resets the counter and gives up.
    /// </summary>
    private static int MAX_RETRY = 4;
	
	/// <summary>
	/// retryCounter_ is shared by the connect and GUID callbacks and reset by CloseBanner;
	/// commitRetry_ counts only commit errors.
	/// </summary>
	private static int retryCounter_=0;
	private static int commitRetry_=0;
    private static bool doesAppRequireOffer_ = true;
	
	public static bool noahDebug = false;
	/// <summary>
	/// True only after OnConnect succeeds with no GUID stored or after OnGUID succeeds; Connect and
	/// a final failure set it back to false.
	/// </summary>
	public static bool isSupported = false;
	
	/// <summary>
	/// Set when ShowBanner runs before the connection is ready; the success callbacks show the
	/// banner and clear it.
	/// </summary>
	public static bool isWaitingForShowBanner;

	// Debug Output method
	private static void DebugLog(string s) {
		Debug.Log (s);
	}
	/// <summary>
	/// Connects once when the component starts; the static Connect does the same but also clears
	/// isSupported.
	/// </summary>
	public void Start () {
		Noah.Instance.SetDebugMode (noahDebug);
		Noah.Instance.Connect (consumer_key, secret_key, action_id);
		DebugLog ("-- Noah Connection");
	}
	
	public void Update () {
	}
	
	// Sets flag to show the dialog when the app starts
	// Normally YES
	public static void SetOfferMode(bool isEnable) {
		doesAppRequireOffer_ = isEnable;
	}
	
	// Decide whether we can Offer() or not
	public static bool CanOffer () {
		// The checks run in order: app setting, then connection state, then the library's own
		// offer flag.
		if (!doesAppRequireOffer_) {
			DebugLog ("-- Noah CanOffer : NO - App required");
			return false;
		}
		
		if (!isSupported) {
			DebugLog ("-- Noah CanOffer : NO - Connection failure or something");
			return false;
		}
		
		// Check flag of dialog library
		if (Noah.Instance.GetOfferFlag()) {
			DebugLog ("-- Noah CanOffer : OK - GetOfferFlag() returns true");
			return true;
		} else {
			DebugLog ("-- Noah CanOffer : NO - GetOfferFlag() returns false");
			return false;
		}
	}
	
	// Connect
	public static void Connect () {
		// Clearing isSupported first makes Offer and ShowBanner refuse or defer until a callback
		// confirms the new connection.
		isSupported = false;
		Noah.Instance.SetDebugMode (noahDebug);
		Noah.Instance.Connect (consumer_key, secret_key, action_id);
		DebugLog ("-- Noah Connection");
	}
	
	// Offer Promo Dialog
	private static string userGuid_ = string.Empty;
	public static void Offer (string guid) {
		if (isSupported == false)
			return;
		// The GUID is kept so that a later successful OnConnect sends it again through SetGUID.
		userGuid_ = guid;
		Noah.Instance.Offer (userGuid_, Noah.Orientation.Landscape);
	}

	// GUID changed
	public static void SetGUID(string guid) {
		// Only stores the GUID; it is sent on the next successful OnConnect, for example after the
		// app resumes.
		userGuid_ = guid;
	}
	
	// Banner
	public static bool ShowBanner() {
		// Noah not connected
		if (isSupported == false) {
			isWaitingForShowBanner = true;
			return false;
		}
		
		// The banner is placed at x 0 and y equal to the screen height minus the banner height;
		// with a height of 90 on a 768-pixel-tall screen, y is 678.
		Vector2 bannerSize = Noah.Instance.GetBannerSize(Noah.BannerSize.TABLET_728_90);
		Noah.Instance.ShowBannerView(Noah.BannerSize.TABLET_728_90, 0f, Screen.height - bannerSize.y);
		Noah.Instance.SetBannerEffect(Noah.BannerEffect.IN_OUT_ANIMATION);
		return true;
	}
	
	// Close Banner
	public static void CloseBanner () {
		// Closing also cancels a deferred banner request and resets the connect and GUID retry
		// counter.
		isWaitingForShowBanner = false;
		retryCounter_ = 0;
		Noah.Instance.CloseBanner ();
		DebugLog ("-- Noah Close Banner");
	}
	
	public static bool GetOfferFlag() {
		return Noah.Instance.GetOfferFlag();
	}
	
	// init... keep this object across scenes
	public void Awake () {
		// Keeps this callback receiver alive across scene loads.
		DontDestroyOnLoad (transform.gameObject);
	}
	
	public void OnApplicationPause(bool flag) {
		// On pause the banner is closed and the library suspended; on resume it is resumed and
		// reconnected, which clears isSupported until OnConnect answers.
		if (flag == true) {
			Noah.Instance.CloseBanner ();
			Noah.Instance.Suspend ();
		} else {
			System.GC.Collect();
			
			Noah.Instance.Resume ();
			Connect ();
			DebugLog ("-- Noah OnApplicationPause(CB) : Resume and retrieve connection.");
		}
	}
	
	public void OnDestroy() {
		Noah.Instance.Suspend ();
		Noah.Instance.Close ();
	}
	
	public void On15minutes () {}	// event
	
	public void OnCommit (string arg) {
		// A payload that does not decode to a Hashtable is ignored; after that the keys are read
		// directly and result is parsed with int.Parse.
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		// This local shadows the static field, so the retry below names NoahHandler.action_id
		// explicitly.
		string action_id = json["action_id"].ToString();
		
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			commitRetry_=0;
			DebugLog ("-- Noah Commit : Unconnected");
			break;
		case Noah.ResultState.ERROR:
			DebugLog ("-- Noah Commit : Failure");
			// Errors commit again while the count stays below MAX_RETRY; every other result resets
			// the count.
			++commitRetry_;
			if (commitRetry_<MAX_RETRY) {
				DebugLog ("-- Noah Commit : Retry");
				Noah.Instance.Commit(NoahHandler.action_id);
			} else {
				DebugLog ("-- Noah Commit : Retry fallback in fail.");
				commitRetry_=0;
			}
			break;
		case Noah.ResultState.SUCCESS:
			commitRetry_=0;
			DebugLog ("-- Noah Commit : Success");
			break;
		case Noah.ResultState.COMMIT_OVER:
			commitRetry_=0;
			DebugLog ("-- Noah Commit : CommitOver");
			break;
		}
	}
	
	public void OnConnect (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		// A payload that fails to decode is retried the same way as a failed result.
		if (json == null) {
			if ((++retryCounter_) < MAX_RETRY) {
				Connect ();
				DebugLog ("-- Noah Connect(CB) : Retry(invalid token) count="+retryCounter_);
			} else{
				retryCounter_=0;
				isSupported = false;
			}
			return;
		}
		string result = json["result"].ToString ();
		Noah.ResultState resultState = Noah.ConvertResultState(int.Parse(result));
		if (resultState != Noah.ResultState.SUCCESS) {
			if ((++retryCounter_) < MAX_RETRY) {
				Connect ();
				DebugLog ("-- Noah Connect(CB) : Retry count="+retryCounter_);
			} else {
				retryCounter_ = 0;
				isSupported = false;
				DebugLog ("-- Noah Connect(CB) : Failure");
				return;
			}
		} else {
			// The counter is reset here, so the GUID step gets its own full set of retries.
			retryCounter_=0;
			if (userGuid_ != string.Empty) {
				// With a stored GUID, isSupported stays false until OnGUID confirms it.
				isSupported = false;
				Noah.Instance.SetGUID(userGuid_);
				DebugLog ("-- Noah Connect(CB) : Connection SUCCEED and trying to SetGUID");
			} else {
				// isSupported is set before ShowBanner, so ShowBanner shows the banner instead of
				// deferring it again.
				isSupported = true;
				if (isWaitingForShowBanner) {
					ShowBanner();
					isWaitingForShowBanner = false;
				}
				DebugLog ("-- Noah Connect(CB) : Connection SUCCEED but NO GUID is specified.");
			}
		}
	}
	
	public void OnDelete (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			break;
		case Noah.ResultState.ERROR:
			break;
		case Noah.ResultState.SUCCESS:
			break;
		}
	}
	
	public void OnGetPoint (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		string point = json["point"].ToString();
		
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			break;
		case Noah.ResultState.ERROR:
			break;
		case Noah.ResultState.SUCCESS:
			break;
		}
	}
	
	public void OnGUID (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null) {
			if ((++retryCounter_) < MAX_RETRY) {
				// Each retry sends the stored GUID again, not a new one.
				Noah.Instance.SetGUID(userGuid_);
				DebugLog ("-- Noah GUID(CB) : invalid token retry - "+ retryCounter_);
			} else {
				retryCounter_ = 0;
				isSupported = false;
				DebugLog ("-- Noah GUID(CB) : invalid token");
			}
			return;
		}
		string result = json["result"].ToString ();
		Noah.ResultState resultState = Noah.ConvertResultState(int.Parse(result));
		if (resultState != Noah.ResultState.SUCCESS) {
			if ((++retryCounter_) < MAX_RETRY) {
				Noah.Instance.SetGUID(userGuid_);
				DebugLog ("-- Noah GUID(CB) : Failure or Unconnected - "+ retryCounter_);
			} else {
				retryCounter_ = 0;
				isSupported = false;
				DebugLog ("-- Noah GUID(CB) : invalid token");
			}
			return;
		} else {
			retryCounter_ = 0;
			// Completes the connection; a deferred banner is shown now.
			isSupported = true;
			if (isWaitingForShowBanner) {
				ShowBanner();
				isWaitingForShowBanner = false;
			}
			DebugLog ("-- Noah GUID(CB) : SUCCESS");
		}
	}
	
	public void OnPurchased (string arg) {	// must be carefully call
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		string goods_count = json["goods_count"].ToString();
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			break;
		case Noah.ResultState.ERROR:	// may be caused due to un-consumation
			break;
		case Noah.ResultState.SUCCESS:
			break;
		}
	}
	
	public void OnUsedPoint (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		string point = json["point"].ToString();
		
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			break;
		case Noah.ResultState.ERROR:
			break;
		case Noah.ResultState.SUCCESS:
			break;
		case Noah.ResultState.NOT_ENOUGH_POINT:
			break;
		case Noah.ResultState.CANCEL:
			break;
		}
	}
	
	public void OnBannerView (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		
		// Banner results are only logged; no state in this class changes.
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			DebugLog ("-- Noah Banner : Unconnected");
			break;
		case Noah.ResultState.ERROR:
			DebugLog ("-- Noah Banner : Failure");
			break;
		case Noah.ResultState.SUCCESS:
			DebugLog ("-- Noah Banner : Success");
			break;
		case Noah.ResultState.OK:
			DebugLog ("-- Noah Banner : Ok");
			break;
		case Noah.ResultState.CLOSE:
			DebugLog ("-- Noah Banner : Close");
			break;
		case Noah.ResultState.CHANGE:
			DebugLog ("-- Noah Banner : Change");
			break;
		}
	}
	
	public void OnReview (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			break;
		case Noah.ResultState.ERROR:
			break;
		case Noah.ResultState.SUCCESS:
			break;
		case Noah.ResultState.OK:
			break;
		case Noah.ResultState.CLOSE:
			break;
		}
	}
	
	public void OnRewardView (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.UNCONNECTED:
			break;
		case Noah.ResultState.ERROR:
			break;
		case Noah.ResultState.SUCCESS:
			break;
		}
	}
	
	public void OnOffer (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		
		// Offer results are only logged; only SUCCESS and CLOSE are told apart.
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.SUCCESS:
			DebugLog ("-- Noah(iOS-CB) : Offer Success");
			break;
		case Noah.ResultState.CLOSE:
			DebugLog ("-- Noah(iOS-CB) : Offer Close");
			break;
		}
	}
	
	public void OnShop (string arg) {
		Hashtable json = NewJSON.JsonDecode(arg) as System.Collections.Hashtable;
		if (json == null)
			return;
		string result = json["result"].ToString();
		
		switch(Noah.ConvertResultState(int.Parse(result))) {
		case Noah.ResultState.SUCCESS:
			break;
		case Noah.ResultState.CLOSE:
			break;
		}
	}
	
	public void NoahBannerWallViewControllerDidFnish (string arg) {}
	
	// Obsolete
	public void NoahOfferViewControllerDidDisappear (string arg) {}
}
