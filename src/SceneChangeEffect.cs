/*
 * Plays scene transitions by turning on one of two overlay objects found by name and playing its
 * tweeners. Awake stores both objects and their tweeners in static fields and hides the overlays,
 * so FadeOut and FadeIn need an instance to have woken first. FadeOut plays the first tweener of
 * the chosen overlay and FadeIn plays the second, in the order GetComponentsInChildren returns
 * them. Both return that tweener's duration, and both return 0 and do nothing for none. isActive
 * is true from FadeOut until FadeIn starts.
 */
using System;
using UnityEngine;

public class SceneChangeEffect : MonoBehaviour {
	public static bool isActive = false;
	private static GameObject goFadeAlpha;
	private static GameObject goSlideLeft;

	private static UITweener[] fadeTweeners;
	private static UITweener[] slideTweeners;

	void Awake() {
		//--親から順にチェックしなくても勝手にチェック入る
		goFadeAlpha = GameObject.Find("ScFadeAlpha");
		goSlideLeft = GameObject.Find("ScSlideLeft");

		fadeTweeners  = goFadeAlpha.GetComponentsInChildren<UITweener>();
		slideTweeners = goSlideLeft.GetComponentsInChildren<UITweener>();

		HideAll();
	}

	private static void HideAll() {
		goFadeAlpha.SetActive(false);
		goSlideLeft.SetActive(false);
	}

	private static void OnFinishedFadeOut() {
		HideAll();
	}

	public static float FadeOut(SceneManager.TransitionType type, Action onFinish = null) {
		float ret = 0f;
		if (type == SceneManager.TransitionType.none) {
			return ret;
		}

		//--遷移開始
		isActive = true;

		UITweener tweener;

		switch (type) {
			case SceneManager.TransitionType.fade:
				goFadeAlpha.SetActive(true);
				tweener = fadeTweeners[0];
				break;

			default:
				goSlideLeft.SetActive(true);
				tweener = slideTweeners[0];
				break;

		} // end switch

		tweener.ResetToBeginning();
		tweener.PlayForward();
		ret = tweener.duration;

		// onFinish runs right after the tween starts, not when it ends. The same holds in FadeIn.
		if (onFinish != null) {
			onFinish();
		}

		return ret;
	}

	public static float FadeIn(SceneManager.TransitionType type, Action onFinish = null) {
		float ret = 0f;
		if (type == SceneManager.TransitionType.none) {
			return ret;
		}

		UITweener tweener;

		switch (type) {
			case SceneManager.TransitionType.fade:
				goFadeAlpha.SetActive(true);
				goSlideLeft.SetActive(false);

				tweener = fadeTweeners[1];
				break;

			default:
			case SceneManager.TransitionType.slideLeft:
				goFadeAlpha.SetActive(false);
				goSlideLeft.SetActive(true);

				tweener = slideTweeners[1];
				break;

		}

		tweener.ResetToBeginning();
		tweener.PlayForward();

		// When the fade-in tween ends, both overlays are hidden again.
		EventDelegate.Add(tweener.onFinished, OnFinishedFadeOut);
		ret = tweener.duration;

		isActive = false;

		if (onFinish != null) {
			onFinish();
		}

		return ret;
	}
}
