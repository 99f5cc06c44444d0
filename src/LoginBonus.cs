/*
 * Shows a daily login bonus card: a static check decides once per new bonus state whether to show
 * it, then a coroutine builds and animates the card, and a click closes it. IsShowToday stores the
 * shown description and count in prefs, so the same bonus is not offered twice. Show starts Open
 * on the single instance that Awake registers. Open enables the BoxCollider only at its end, so
 * OnClick, Hide and Close can run only after the intro finishes. The static isActive flag guards
 * both Show and Hide, and only Close clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoginBonus : MonoBehaviour
{
	private static LoginBonus instance = null;
	public static bool isActive;
	private static Action updater;

	private GameObject goMask;
	private GameObject goPanel;
	private GameObject goCard;
	private GameObject goChara;
	private GameObject goFukidashi;
	private UILabel labelPlayerName;
	private UILabel labelDate;
	private GameObject goTodayEffect;
	private GameObject goStamp;
	private GameObject[] goDays = new GameObject[7];

	/// <summary>
	/// posChara is the character's resting position from the scene; posCharaOut is the same point
	/// moved 640 units right, used as the start of the slide-in and the end of the slide-out.
	/// </summary>
	private Vector3 posChara;
	private Vector3 posCharaOut;

	private ReffedObject roTexChara;

	void OnClick()
	{
		Hide();
	}

	/// <summary>
	/// Gives a random offset of up to 8 units on each axis, so each stamp lands slightly off
	/// centre.
	/// </summary>
	Vector3 GetStampPosition()
	{
		return new Vector3(UnityEngine.Random.Range(-8.0f, 8.0f), UnityEngine.Random.Range(-8.0f, 8.0f), 0.0f);
	}

	Vector3 GetStampAngle()
	{
		return new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-60.0f, 60.0f));
	}

	/// <summary>
	/// Icons for earlier days get a visible stamp with a random tilt and offset; other days have
	/// the stamp's scale set to zero and its alpha to 0.
	/// </summary>
	void SetupDayIcon(int index, int itemId, bool stamp = false)
	{
		GameObject goDay = goDays[index];
		UISprite sItem = goDay.transform.Find("Item").GetComponent<UISprite>();
		UISprite sStamp = goDay.transform.Find("Stamp").GetComponent<UISprite>();

		sItem.alpha = 1.0f;
		sItem.SetSpriteAtlas(ItemManager.GetItemIconSpriteName(itemId), DrawItemIconVs.GetIconAtlas());

		sStamp.alpha = (stamp) ? 1.0f : 0.0f;
		sStamp.gameObject.transform.localScale = (stamp) ? Vector3.one : Vector3.zero;
		sStamp.gameObject.transform.eulerAngles = GetStampAngle();
		sStamp.gameObject.transform.localPosition = GetStampPosition();
	}

	/// <summary>
	/// Returns true only when the server bonus differs from the stored one, then stores it, so a
	/// second call for the same state returns false. For example, with a stored count of 2, a
	/// server count of 3 and the same description, index 2's reward is checked and 3 is saved.
	/// </summary>
	public static bool IsShowToday()
	{
		NetworkManager.Bonus bonus = NetworkManager.GetLoginBonus();
		if (bonus == null) return false;

		// ボーナス数が0以下の場合
		if (bonus.times <= 0) return false;

		// 文言の更新が必要か
		string description = GameManager.PrefsGetString("LoginBonus:Description", string.Empty);
		int times = GameManager.PrefsGetInt("LoginBonus:Times", 0);
		// A new description shows the bonus again even if its count is not higher than the stored
		// one.
		if (bonus.description == description && bonus.times <= times) return false;

		// 0/1 or 1/2 ... 1/n
		int index = (bonus.times - 1);
		if (index < 0 || index >= bonus.rewards.Count()) return false;

		// アイテムを取得する
		Dictionary<string, int> reward = bonus.rewards[index];
		// Only the first key of each reward dictionary is read; an item id or count of 0 means
		// there is nothing to grant that day.
		string itemId = reward.Keys.ElementAt(0);
		int itemNum = reward[itemId];
		if (int.Parse(itemId) == 0 || itemNum == 0) return false;

		GameManager.PrefsSet("LoginBonus:Description", bonus.description);
		GameManager.PrefsSet("LoginBonus:Times", bonus.times);

		return true;
	}

	public static void Show()
	{
		if (isActive) return;
		instance.StartCoroutine(instance.Open());
	}

	IEnumerator Open()
	{
		NetworkManager.Bonus bonus = NetworkManager.GetLoginBonus();
		if (bonus == null) yield break;

		isActive = true;
		InputCanceler.SetActive(true);

		// todayIndex is zero based. With times 3, days 0 and 1 get static stamps and day 2 gets
		// the highlight and the animated stamp. From the eighth login on, the stamp and highlight
		// are skipped.
		int todayIndex = bonus.times - 1;
		bool bStamp = (todayIndex < 7);

		yield return new WaitForSeconds(0.5f);

		DrawUtil.LoadCoveredTexture(goPanel.GetComponent<UITexture>("Card"), "041_LoginBonus_Base");
		DrawUtil.LoadCoveredTexture(goPanel.GetComponent<UITexture>("Fukidashi"), "041_LoginBonus_Balloon");

		Action<ReffedObject> loadComplete = (ReffedObject ro) =>
		{
			this.roTexChara = ro;
		};

		ResourceManager.LoadResourceAsync("LoginBonus/" + bonus.character, null, loadComplete, null, true);
		// This waits until ResourceManager reports that nothing is loading, so roTexChara is set
		// by the callback before it is read; if the load yields no object, the character texture
		// is null.
		while (ResourceManager.IsLoading())
		{
			yield return null;
		}
		Texture2D texChara = (roTexChara != null) ? roTexChara.obj as Texture2D : null;

		goCard.transform.localScale = Vector3.one;
		labelPlayerName.text = GameManager.player.GetName();
		labelDate.text = bonus.description;

		for (int i = 0; i < 7; ++i)
		{
			Dictionary<string, int> reward = bonus.rewards[i];
			string itemId = reward.Keys.ElementAt(0);

			SetupDayIcon(i, int.Parse(itemId), (i < todayIndex));
		}

		if (bStamp)
		{
			goTodayEffect.SetActive(true);
			goTodayEffect.transform.position = goDays[todayIndex].transform.position;
		}
		else
		{
			goTodayEffect.SetActive(false);
		}
		
		goStamp.SetActive(false);

		goChara.GetComponent<UITexture>().SetTexture(texChara);
		goFukidashi.SetLabel("Text", bonus.message);

		DrawUtil.Show(goPanel);
		DrawUtil.Show(goMask);

		float duration = 0.2f;
		goMask.GetComponent<UIWidget>().alpha = 0.0f;
		// The mask fades from 0 to a partial alpha over the same 0.2 seconds in which the card
		// grows from zero scale.
		TweenAlpha.Begin(goMask, duration, 0.3764706f);

		goCard.transform.localScale = Vector3.zero;
		DrawUtil.FadeIn(goCard, 0.0f, duration, 0.0f, UITweener.Method.EaseOutBack);

		DrawUtil.Hide(goChara);
		DrawUtil.Hide(goFukidashi);

		GameManager.PlaySFX("se_sys_slide");

		yield return new WaitForSeconds(duration);

		// 待つ
		yield return new WaitForSeconds(1.0f);

		// The stamp phase lasts 1.0 seconds: 0.25 before impact, a 0.05 squash and grow, then 0.70
		// while the card settles back, followed by a further 0.25 pause.
		if (bStamp)
		{
			duration = 1.0f;
			float durationToStamp = 0.25f;
			float durationImpact = 0.05f;
			goStamp.SetActive(true);
			goStamp.transform.eulerAngles = GetStampAngle();
			goStamp.transform.localPosition = GetStampPosition();
			goStamp.transform.position = goDays[todayIndex].transform.position;

			yield return new WaitForSeconds(durationToStamp);
			
			GameManager.PlaySFX("se_battle_serifu01_01");
			goCard.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
			TweenScale.Begin(goCard, durationImpact, new Vector3(1.03f, 1.03f, 1.03f));

			yield return new WaitForSeconds(durationImpact);

			TweenScale.Begin(goCard, durationImpact, Vector3.one);

			yield return new WaitForSeconds(duration - durationToStamp - durationImpact);
			

			yield return new WaitForSeconds(0.25f);
		}

		duration = 0.3f;
		DrawUtil.Show(goChara);
		goChara.transform.localPosition = posCharaOut;
		TweenPosition.Begin(goChara, duration, posChara);
		GameManager.PlaySFX("se_sys_slide");
		yield return new WaitForSeconds(duration);
		yield return new WaitForSeconds(0.2f);

		duration = 0.2f;
		DrawUtil.FadeIn(goFukidashi, 0.0f, duration, 0.0f, UITweener.Method.EaseOutBack);
		yield return new WaitForSeconds(duration);

		// Only now can a click reach OnClick, because Awake and Close disable this collider.
		GetComponent<BoxCollider>().enabled = true;

		InputCanceler.SetActive(false);
	}

	static void Hide()
	{
		if (isActive == false) return;
		// The coroutine is started by name.
		instance.StartCoroutine("Close");
	}

	IEnumerator Close()
	{
		InputCanceler.SetActive(true);
		GetComponent<BoxCollider>().enabled = false;

		GameManager.PlaySFX("se_sys_back");

		float duration = 0.2f;
		float durationMoveOut = 0.3f;

		DrawUtil.FadeOut(goMask, 1.0f, duration, 0.0f, UITweener.Method.EaseOut);
		DrawUtil.FadeOut(goCard, 0.0f, duration, 0.0f, UITweener.Method.EaseOut);
		DrawUtil.FadeOut(goFukidashi, 0.0f, duration, 0.0f, UITweener.Method.EaseOut);

		TweenPosition.Begin(goChara, durationMoveOut, posCharaOut);

		yield return new WaitForSeconds(durationMoveOut);

		DrawUtil.Hide(goPanel);
		DrawUtil.Hide(goMask);

		// The textures loaded in Open are released here, and the character resource goes back to
		// ResourceManager.
		goPanel.GetComponent<UITexture>("Card").UnloadCoveredTexture();
		goPanel.GetComponent<UITexture>("Fukidashi").UnloadCoveredTexture();
		goChara.GetComponent<UITexture>().SetTexture(null);

		if (roTexChara != null)
		{
			ResourceManager.UnloadResource(roTexChara, false);
			roTexChara = null;
		}

		InputCanceler.SetActive(false);

		// Clearing the flag last keeps Show from starting a new Open while this close animation is
		// still running.
		isActive = false;
	}

	void Awake()
	{
		instance = this;

		// Awake must run before Show, because Show uses the instance stored here and the objects
		// found below.
		goMask = GameObject.Find("loginBonus/Camera/Anchor/Mask");
		goPanel = GameObject.Find("LoginBonusPanel");
		goCard = goPanel.transform.Find("Card").gameObject;
		goChara = goPanel.transform.Find("Chara").gameObject;
		goFukidashi = goPanel.transform.Find("Fukidashi").gameObject;

		goPanel.GetComponent<UITexture>("Card").UnloadCoveredTexture();
		goPanel.GetComponent<UITexture>("Fukidashi").UnloadCoveredTexture();

		labelPlayerName = goCard.transform.Find("PlayerName").GetComponent<UILabel>();
		labelDate = goCard.transform.Find("Date").GetComponent<UILabel>();

		for (int i = 0; i < 7; ++i)
		{
			goDays[i] = goCard.transform.Find("Day" + (1 + i).ToString()).gameObject;
		}

		goTodayEffect = goCard.transform.Find("TodayEffect").gameObject;
		goStamp = goPanel.transform.Find("Card/Stamp").gameObject;

		posChara = goChara.transform.localPosition;
		posCharaOut = posChara;
		posCharaOut.x = posChara.x + 640;

		GetComponent<BoxCollider>().enabled = false;

		DrawUtil.Hide(goPanel);
		DrawUtil.Hide(goMask);
	}

	void Update()
	{
		GameManager.SetFont(this);
		if (updater != null) updater();
	}
}
