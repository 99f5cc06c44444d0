/*
 * Posts a tweet, optionally with a rendered word card image, through the Prime31 Twitter plugin,
 * and wraps Lobi screen recording behind saved on/off switches. PostTweet starts StartPostTweet on
 * the scene instance, which renders the card when word is set and opens a confirmation dialog.
 * Confirming only raises requiredTweet_; the next Update then starts DoPostTweet, which logs in if
 * needed, posts the text and image, and waits for the result. The Twitter event handlers write
 * resultString_, which DoPostTweet clears and then polls each frame to learn the outcome of its
 * login and its post.
 */
using System.Collections;
using UnityEngine;

public class SnsPostUtil : MonoBehaviour
{
	private const string TW_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
	private const string TW_CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";
	private const string prefsKeyMovieRecOn = "SnsPostUtil.movieRecOn";
	private const string prefsKeyContainWordInput = "SnsPostUtil.containWordInput";
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; PostTweet dereferences it, so a live instance must
	/// exist before posting.
	/// </summary>
	public static SnsPostUtil Instance;
	/// <summary>
	/// Static, so the plugin init runs once per process even if the component is recreated; Update
	/// and DoPostTweet both check it.
	/// </summary>
	private static bool isInit;
	/// <summary>
	/// Raised by the static confirm callback and consumed in Update, where the coroutine can be
	/// started on the instance.
	/// </summary>
	private static bool requiredTweet_;
	/// <summary>
	/// Empty means no result has arrived yet; the handlers prefix results with SUCCESS: or FAILED:.
	/// </summary>
	private static string resultString_ = string.Empty;
    private static GameObject cameraForSns;
	/// <summary>
	/// Reused by GenerateTweetImage when non-null, otherwise a new 640x323 texture is made.
	/// </summary>
	public static Texture2D image;
	public static string text = string.Empty;
	public static string word = string.Empty;
	public static readonly string tweetUrl = "http://www.word-battle.example/tw";
	public static bool movieRecOn;
	public static bool containWordInput = true;
	private static bool movieSupported;
	private static bool movieRecording;

	private void Awake()
	{
		SnsPostUtil.Instance = this;
		// The capture camera is moved off to (2000, 2000) and kept inactive, so it renders only
		// during GenerateTweetImage.
		cameraForSns = gameObject.transform.FindChild("CameraForSNS").gameObject;
		cameraForSns.transform.localPosition = new Vector3(2000f, 2000f);
		cameraForSns.SetActive(false);
		MovieInit();
	}

	private void OnDestroy()
	{
		SnsPostUtil.Instance = null;
	}

	private void OnEnable()
	{
		// The handlers are static, so pairing += here with -= in OnDisable ties the subscription
		// to this component's enabled state.
		Prime31.TwitterManager.loginSucceededEvent += TwLoginSuccess;
		Prime31.TwitterManager.loginFailedEvent += TwLoginFailed;
		Prime31.TwitterManager.requestDidFinishEvent += TwDidFinish;
		Prime31.TwitterManager.requestDidFailEvent += TwDidFail;
	}

	private void OnDisable()
	{
		Prime31.TwitterManager.loginSucceededEvent -= TwLoginSuccess;
		Prime31.TwitterManager.loginFailedEvent -= TwLoginFailed;
		Prime31.TwitterManager.requestDidFinishEvent -= TwDidFinish;
		Prime31.TwitterManager.requestDidFailEvent -= TwDidFail;
	}

	private void Update()
	{
        if (!isInit)
        {
            Prime31.TwitterAndroid.init(TW_CONSUMER_KEY, TW_CONSUMER_SECRET, "twitterplugin");
            Debug.Log("/********** Init Twitter **********/");
            isInit = true;	
        }

        if (requiredTweet_)
		{
			requiredTweet_ = false;
			// Started by name, so the string must match the coroutine's method name.
			StartCoroutine("DoPostTweet");
		}
	}

	public static string GetTweetText(string text)
	{
		// Appends a fixed suffix with tweetUrl and a hashtag; an empty text yields just the
		// suffix.
		return text + "---しりとり全国対戦！『口先番長VS』 " + tweetUrl + " #口先番長";
	}

	private static void TwLoginSuccess(string result)
	{
		Debug.Log("[Twitter Login] Success " + result);
		resultString_ = "SUCCESS:" + result;
	}

	private static void TwLoginFailed(string result)
	{
		Debug.Log("[Twitter Login] Failed " + result);
		resultString_ = "FAILED:" + result;
	}

	private static void TwDidFinish(object obj)
	{
		Debug.Log("[Twitter Request Finished] " + obj.GetType());
		// Only the response's type is recorded; any non-empty value ends the wait in DoPostTweet.
		resultString_ = "SUCCESS:" + obj.GetType();
	}

	private static void TwDidFail(string result)
	{
		Debug.Log("[Twitter Request Failed] " + result);
		resultString_ = "FAILED:" + result;
		// A failed request also shows an error dialog and logs the plugin out.
		MessageDialog.OneButton("エラー", "Twitter投稿に失敗しました", "OK");
		Prime31.TwitterAndroid.logout();
	}

	public static void PostTweet()
	{
		Instance.StartCoroutine("StartPostTweet");
	}

	private IEnumerator StartPostTweet()
	{
		// Only a non-empty word produces a card, and only then does the dialog show an image.
		if (word != string.Empty)
		{
			yield return StartCoroutine("GenerateTweetImage");
		}

		string dlgMessage = "Twitterに以下の内容で投稿します。\nよろしければ「投稿する」ボタンを押してください。\n" +
							"\n────────────────\n" +
							"[4d9a08]" + text + "[-]" +
							"\n────────────────";
		Texture2D dlgImage = word != string.Empty ? SnsPostUtil.image : null;
		// Both callbacks are static: ReqPostTwitter only sets the flag, CancelPostTwitter destroys
		// the rendered image.
		MessageDialog.TwoButtonLong("Twitterに投稿", dlgMessage, "投稿する", "やめる", ReqPostTwitter, CancelPostTwitter, false, dlgImage);
	}

	private static void ReqPostTwitter()
	{
		requiredTweet_ = true;
	}

	private static void CancelPostTwitter()
	{
		ReleaseTweetImage();
	}

	private IEnumerator DoPostTweet()
	{
		// Moving the texture to a local and clearing the field hands it to this coroutine, so a
		// later GenerateTweetImage allocates a fresh texture and ReleaseTweetImage leaves this one
		// alone.
		Texture2D _image = image;
		image = null;

        if (!isInit)
        {
            Prime31.TwitterAndroid.init(TW_CONSUMER_KEY, TW_CONSUMER_SECRET, "twitterplugin");
            isInit = true;
        }
        if (!Prime31.TwitterAndroid.isLoggedIn())
		{
			// Cleared first so the loop below waits for this login's event rather than an older
			// result.
			resultString_ = string.Empty;
			Prime31.TwitterAndroid.showLoginDialog(false);
			while (resultString_ == string.Empty) yield return true;

			// Any result not starting with SUCCESS ends the coroutine without posting.
			if (!resultString_.StartsWith("SUCCESS")) yield break;
			yield return new WaitForSeconds(1f);

		}

		// Cleared again so the wait below ends only on the post's finish or fail event.
		resultString_ = string.Empty;
		if (_image != null)
		{
			// The image goes out as PNG bytes; without one only the text is posted.
			byte[] bytesImage = _image.EncodeToPNG();
			Prime31.TwitterAndroid.postStatusUpdate(text, bytesImage);
		}
		else
		{
			Prime31.TwitterAndroid.postStatusUpdate(text);
		}
		Analyzer.TrackEvent(Analyzer.Category.Menu, "PostTwitter");

		while (resultString_ == string.Empty) yield return true;

		// Destroyed once a result arrives, whether it reported success or failure.
		if (_image != null)
		{
			UnityEngine.Object.Destroy(_image);
		}
	}

	public static void ReleaseTweetImage()
	{
		// Destroying and nulling the field lets the next GenerateTweetImage allocate a new
		// texture.
		if (image != null)
		{
			UnityEngine.Object.Destroy(image);
			image = null;
		}
	}

	private IEnumerator GenerateTweetImage()
	{
		if (image == null)
		{
			image = new Texture2D(640, 323, TextureFormat.ARGB32, false);
		}

		// Waits for the end of the frame before setting up the capture.
		yield return new WaitForEndOfFrame();

		if (image && cameraForSns != null)
		{
            // A 2:1 temporary target, released at the end of this block.
            var renderTex = RenderTexture.GetTemporary(1024, 512);
			if (renderTex)
			{
                cameraForSns.SetActive(true);
                var camera = cameraForSns.GetComponent<Camera>();
                camera.targetTexture = renderTex;

                // rescale, x:y=2:1
                var root = GameObject.Find("common").GetComponent<UIRoot>();
                var baseHeight = root.activeHeight;

                // The product reduces to 512 / baseHeight: with activeHeight 640 on a 1280-pixel
                // screen, 2.0 × 0.4 = 0.8, the same on any screen height.
                var screenScale = Screen.height / (float)baseHeight;
                var cameraScale = 512.0f / Screen.height;
                camera.orthographicSize = cameraScale * screenScale;

				string yomi = GameManager.player.HowDoYouRead(SnsPostUtil.word);
                string wordText = GameManager.player.HowDoYouSay(SnsPostUtil.word);
				// The frame asset follows the reading's length clamped to 2..10: one character
				// loads SnsImage_wd02, four load SnsImage_wd04, twelve load SnsImage_wd10.
				int yomiCount = Mathf.Clamp(yomi.Length, 2, 10);
				string imageName = string.Format("SnsImage_wd{0:00}", yomiCount);

				Debug.Log("[Tweet] word:" + SnsPostUtil.word + " yomi:" + yomi + " text:" + wordText + " yomiCount:" + yomiCount + " imageName:" + imageName);

				ReffedObject roTexFrame = null;
                var snsFrame = root.transform.FindChild("CameraForSNS/Frame").GetComponent<UITexture>();
				// The callback keeps the loaded handle in roTexFrame so it can be unloaded after
				// capture.
				yield return ResourceManager.LoadResourceAsync("SnsImage/" + imageName, null, (ro) =>
				{
					roTexFrame = ro;
					snsFrame.SetTexture(ro.obj as Texture2D);
				});

				DrawUtil.SetLabelFont(cameraForSns, "Frame/Label-Yomi");
				DrawUtil.SetLabelFont(cameraForSns, "Frame/Label-Word");
				DrawUtil.SetLabelFont(cameraForSns, "Frame/Label-Player");
				DrawUtil.SetLabel(cameraForSns, "Frame/Label-Yomi", yomi);
				DrawUtil.SetLabel(cameraForSns, "Frame/Label-Word", wordText);
				DrawUtil.SetLabel(cameraForSns, "Frame/Label-Point", Score.Calc(word).ToString() + "点");
				DrawUtil.SetLabel(cameraForSns, "Frame/Label-Player", GameManager.player.GetName());

				// Yields one frame after setting the labels, before the camera renders.
				yield return true;

                camera.Render();
				yield return new WaitForEndOfFrame();

                RenderTexture.active = renderTex;
				// ReadPixels reads from RenderTexture.active; the rect centres 640x323 inside
				// 1024x512: x = ceil(384 × 0.5) = 192, y = ceil(189 × 0.5) = 95.
				image.ReadPixels(new Rect(
					Mathf.Ceil( (renderTex.width - image.width) * 0.5f ), Mathf.Ceil( (renderTex.height - image.height) * 0.5f ),   // 座標起点が左下なので、半エリア(*0.5f)だけ座標移動する。
					image.width, image.height),
					0, 0 );
				image.Apply();

                // The frame texture is detached before its resource is unloaded, and the active
                // target and camera target are reset before the temporary texture is released.
                snsFrame.SetTexture(null);
                ResourceManager.UnloadResource(roTexFrame);
				roTexFrame = null;

                RenderTexture.active = null;
                camera.targetTexture = null;
                RenderTexture.ReleaseTemporary(renderTex);
                renderTex = null;
                cameraForSns.SetActive(false);
			}
		}

		yield break;
	}

	/// <summary>
	/// Renders the card into the static image without opening the post dialog.
	/// </summary>
	public void StartGenerateTweetImage()
	{
		StartCoroutine("GenerateTweetImage");
	}

	// -- LINE share---
	public static void PostLINE(string text)
	{
		MessageDialog.OneButton(string.Empty, "Androidでは対応していません。", "閉じる");
	}

	/// <summary>
	/// True only when the device supports recording and the user switch is on.
	/// </summary>
	public static bool IsMovieOn  { get { return movieSupported && movieRecOn; } }
	public static bool IsMovieRecording { get { return movieRecording; } }

	private static void MovieInit()
	{
		// containWordInput is written back with its current value when no saved value exists, so
		// the key exists afterwards.
		movieRecOn = GameManager.PrefsTryGet<bool>(prefsKeyMovieRecOn);
		if (GameManager.PrefsHasKey(prefsKeyContainWordInput))
		{
			containWordInput = GameManager.PrefsGet<bool>(prefsKeyContainWordInput);
		}
		else
		{
			SaveContainWordInputSwitch();
		}
		// Support is queried once, when the component wakes.
		movieSupported = Kayac.Lobi.SDK.LobiRecBridge.IsSupported();
		movieRecording = false;
	}

	public static void SaveMovieRecSwitch()
	{
		GameManager.PrefsSet<bool>(prefsKeyMovieRecOn, movieRecOn);
	}

	public static void SaveContainWordInputSwitch()
	{
		GameManager.PrefsSet<bool>(prefsKeyContainWordInput, containWordInput);
	}

	public static bool IsMovieSupported()
	{
		return movieSupported;
	}
	/// <summary>
	/// Returns true only when capture actually started; false when unsupported, switched off, or
	/// already recording.
	/// </summary>
	public static bool MovieRecStart()
	{
		if (!IsMovieSupported())
		{
			Debug.Log("Movie: IsSupported() = " + (movieSupported ? "true" : "false"));
			return false;
		}
		if (!movieRecOn)
		{
			return false;
		}
		if (movieRecording)
		{
            Debug.LogError("Movie: Recording Now!");
			return false;
		}

		movieRecording = true;
        // Capture settings are applied before StartCapturing: mic off, no live wipe, spoiler
        // prevention off, capture-per-frame value 2.
        Kayac.Lobi.SDK.LobiRecBridge.SetMicEnable(false);
        Kayac.Lobi.SDK.LobiRecBridge.SetLiveWipeStatus(Kayac.Lobi.SDK.LobiRecBridge.LiveWipeStatus.None);
        Kayac.Lobi.SDK.LobiRecBridge.SetPreventSpoiler(false);
        Kayac.Lobi.SDK.LobiRecBridge.SetCapturePerFrame(2);
        Kayac.Lobi.SDK.LobiRecBridge.StartCapturing();
        return true;
	}
	public static void MovieRecStop()
	{
		// Stopping when not recording only logs an error and changes no state.
		if (movieRecording)
		{
            Kayac.Lobi.SDK.LobiRecBridge.StopCapturing();
            movieRecording = false;
		}
		else
		{
            Debug.LogError("Movie: not Recording!");
        }
	}

	public static void MoviePost()
	{
		// A recording in progress is stopped before the post screen opens.
		if (movieRecording)
		{
            Debug.LogError("Movie: Recording Now!");
            MovieRecStop();
		}

        Kayac.Lobi.SDK.LobiRecBridge.PresentLobiPost("口先番長VS", string.Empty, 0, "{\"type\":\"Video\",\"game_engine\":\"unity\"}");
        Analyzer.TrackEvent(Analyzer.Category.Menu, "PostVideo");
    }
	public static void MoviePlay() // Lobi再生
	{
		// movieRecOn:ON/OFFの状態にかかわらず、Lobi再生は常にできるようにしておく
		if (movieRecording)
		{
            Debug.LogError("Movie: Recording Now!");
            MovieRecStop();
		}

		// Lobi再生
        Kayac.Lobi.SDK.LobiRecBridge.PresentLobiPlay();
    }
}
