/*
 * Static Show and Hide only raise flags, and Update on the scene instance turns them into
 * coroutines on the next frame. Show also blocks input at once, while DoHide fades the shared
 * panel out, disables it and unblocks input. While isLock is true, Hide is ignored.
 */
using UnityEngine;
using System.Collections;

public class LoadingIcon : MonoBehaviour {
	static GameObject loadingIconPanel = null;
	static bool bMasking = false;
	static bool bShow = false;
	static bool bHide = false;
	static bool _isLock = false;

	public static void SetMasking(bool isMasking) {
		bMasking = isMasking;
	}

	public static bool isLock {
		get {
			return _isLock;
		}
		set {
			if (value && _isLock == value) {
				Debug.LogError("Already Lock");
			}

			_isLock = value;
		}
	}

	void Awake () {
		loadingIconPanel = GameObject.Find("LoadingIconPanel");
		loadingIconPanel.SetActive(false);
	}

	void Update () {
		if (bShow) {
			// Stopping DoHide first keeps a pending fade-out from disabling a panel that was just
			// shown.
			StopCoroutine("DoHide");
			StartCoroutine("DoShow");
			bShow = false;
		}

		if (bHide) {
			StopCoroutine("DoHide");
			StartCoroutine("DoHide");
			bHide = false;
		}
	}

	public static void Show() {
		InputCanceler.SetActive(true);
		bShow = true;
	}

	IEnumerator DoShow () {
		loadingIconPanel.SetActive(true);

		TweenAlpha.Begin(loadingIconPanel, 0f, 1f);
		loadingIconPanel.FindChild("LoadingIcon/Mask").SetActive(bMasking);
		yield return null;
	}

	public static void Hide() {
		if (! isLock) {
			bHide = true;
		}
	}

	IEnumerator DoHide () {
		yield return new WaitForSeconds(0.1f);

		TweenAlpha.Begin(loadingIconPanel, 0.1f, 0);
		// The 0.11 s wait lets the 0.1 s fade finish before the panel is disabled.
		yield return new WaitForSeconds(0.11f);

		loadingIconPanel.SetActive(false);
		InputCanceler.SetActive(false);
	}
}
