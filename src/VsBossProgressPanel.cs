/*
 * Shows a boss progress panel on a result screen, using the shared MessageDialog.menuDialogActive
 * flag so that it does not open while another menu dialog is open. Show instantiates the panel
 * prefab inactive, stores the event data and callback on Instance, and starts DoOpen through
 * GameManager. DoOpen checks the boss table, loads textures and the character atlas, activates the
 * panel and runs DoAction. DoAction draws the current progress entry and, when gekihaAnim is set,
 * plays a timed sequence from the previous entry to the current one. The close button runs
 * DoClose, which clears the flag, calls onFinish, releases the loaded assets and destroys the
 * instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class VsBossProgressPanel : MonoBehaviour
{
	/// <summary>
	/// The spawned panel. It stays inactive until DoOpen finishes loading. Both destroy paths null
	/// this field before calling Destroy.
	/// </summary>
	private static GameObject _instanceFromPrefab;

	/// <summary>
	/// Assigned in Awake. Show writes its arguments into it and runs DoOpen on it.
	/// </summary>
	private static VsBossProgressPanel Instance;

	private EventManager.EventInfo eventInfo;
	private VsBossProgressPanel.Type type;
	private System.Action onFinish;
	/// <summary>
	/// When true, DoAction first shows the previous progress entry and then animates to the current
	/// one. When false, it shows only the current state, with the close button visible at once.
	/// </summary>
	private bool gekihaAnim;
	/// <summary>
	/// Found in Awake. Every child lookup in the open, action and close paths is relative to this
	/// object.
	/// </summary>
	GameObject goRoot;

	// ボス撃沈進捗一覧を結果画面に出す
	//  戻ったあとの一覧は、gekihaAnimをfalseにして呼び出してください
	public static void Show(EventManager.EventInfo eventInfo, bool gekihaAnim = false, System.Action onFinish = null)
	{
		// With no event, nothing is created, but onFinish still runs so the caller's flow
		// continues.
		if (eventInfo == null)
		{
			Debug.LogError("ERROR");
			if (onFinish != null) { onFinish(); }
			return;
		}

		// Another menu dialog already owns the screen, so the panel is skipped and the caller is
		// still released through onFinish.
		if (MessageDialog.menuDialogActive)
		{
			if (onFinish != null) { onFinish(); }
			return;
		}


		// This is set before any loading starts. Only DoOpen's failure path or DoClose clears it
		// again.
		MessageDialog.menuDialogActive = true;

		var type = VsBossProgressPanel.Type.Boss_Rannyu_01;

		var prefab = Resources.Load("Prefab/bossProgressPanel") as GameObject;
		if (prefab != null)
		{
			_instanceFromPrefab = Instantiate(prefab) as GameObject;
			_instanceFromPrefab.SetActive(false);
		}
		else
		{
			Debug.LogError("Not Find Prefab: bossProgressPanel");
		}
		Instance.eventInfo = eventInfo;
		Instance.type = type;
		Instance.gekihaAnim = gekihaAnim;
		// A null callback becomes an empty one, so DoOpen and DoClose can call onFinish without
		// checking.
		Instance.onFinish = onFinish ?? (() => { });

		GameManager.StartCoroutine(Instance.DoOpen());
	}
	// 閉じるボタンを押したときの処理
	public void OnClickCloseButton()
	{
		GameManager.StartCoroutine(Instance.DoClose());
	}

	// --- 内部の処理
	public enum Type
	{
		Boss_Rannyu_01,
	}

	IEnumerator DoOpen()
	{
		// データチェック
		EventManager.Boss.BossTable bossTable = this.eventInfo != null ? this.eventInfo.bossTable : null;
		// On failure, the flag is released, the unshown instance is destroyed and onFinish is
		// called, so the caller is not left waiting.
		if (bossTable == null)
		{
			Debug.LogError("ERROR");
			MessageDialog.menuDialogActive = false;
			if (_instanceFromPrefab != null)
			{
				var failedGo = _instanceFromPrefab;
				_instanceFromPrefab = null;
				Destroy(failedGo);
			}
			this.onFinish();
			yield break;
		}

		// These loads must stay paired by name with the unloads in DoClose.
		DrawUtil.LoadCoveredTexture("BossStamp");
		DrawUtil.LoadCoveredTexture(goRoot.GetComponent<UITexture>("Info/Panel/Base"), "162_RannyuCheckBossList_Base");
		// The atlas must finish loading first, because SetupBossPanel fetches this same atlas for
		// the character icons.
		yield return DrawUtil.LoadAssetBundledAtlas("BossEventCharaAll");

		// 表示開始
		_instanceFromPrefab.SetActive(true);
		// The fade is passed as onOpen so it starts only after DoAction has set the initial state,
		// which keeps a half-built panel from showing.
		yield return StartCoroutine(DoAction(bossTable, () =>
		{
			DrawUtil.FadeIn(goRoot, target_alpha: 0.95f, delay: 0.1f, duration: 0.0f, method: UITweener.Method.EaseOut);
		}));
	}

	IEnumerator DoClose()
	{
		// Input is blocked for 0.3 s, which covers the 0.2 s fade wait below.
		InputCanceler.SetActive(0.3f);
		DrawUtil.FadeOut(goRoot, target_alpha: 0.9f, delay: 0.2f, duration: 0.0f, method: UITweener.Method.EaseOut);
		yield return new WaitForSeconds(0.2f);
		// The caller is released right after the fade. Asset release and destruction happen
		// afterwards.
		MessageDialog.menuDialogActive = false;
		this.onFinish();

		DrawUtil.UnloadCoveredTexture("BossStamp");
		DrawUtil.UnloadCoveredTexture(goRoot.GetComponent<UITexture>("Info/Panel/Base"));
		// The Chara sprite atlas references are cleared before the shared atlas is unloaded.
		goRoot.FindChild("Info/Panel").SetSpriteAtlas("Chara", string.Empty);
		goRoot.FindChild("Info/PanelNext").SetSpriteAtlas("Chara", string.Empty);
		DrawUtil.UnloadAssetBundledAtlas("BossEventCharaAll");
		if (_instanceFromPrefab != null)
		{
			var instGo = _instanceFromPrefab;
			_instanceFromPrefab = null;
			Destroy(instGo);
		}
	}

	void Awake()
	{
		Instance = this;
		goRoot = gameObject.FindChild("Camera/Anchor/Panel");
	}

	IEnumerator DoAction(EventManager.Boss.BossTable bossTable, System.Action onOpen)
	{
		GameObject goInfo = goRoot.FindChild("Info");
		GameObject goInfoText = goInfo.FindChild("Text");
		GameObject goInfoPanel = goInfo.FindChild("Panel");
		GameObject goInfoPanelNext = goInfo.FindChild("PanelNext");
		GameObject goCloseButton = goRoot.FindChild("CloseButton");

		// ゲキ破が起こっていた場合、アニメーションの準備をする
		UILabel labelGekiha = goRoot.GetComponent<UILabel>("Title/Gekiha");
		int index = this.eventInfo.progress.progress;
		// Example: progress 3 with gekihaAnim gives lastIndex 2, so info is entry 2 and newInfo is
		// entry 3. Progress 0 clamps to 0, so both are entry 0. Without gekihaAnim, both are the
		// current entry.
		int lastIndex = this.gekihaAnim ? Mathf.Max(0, index - 1) : index;
		EventManager.Boss.Info info = bossTable.GetInfo(gekihaAnim ? lastIndex : index);
		EventManager.Boss.Info newInfo = bossTable.GetInfo(index);
		bool isComplete = bossTable.IsComplete(index);

		// ゲキ破前の撃沈まで必要な人数
		int remainCount = info.boss;

		float delay = 0.3f;

		// 初期表示
		goCloseButton.SetActive(!this.gekihaAnim);
		labelGekiha.gameObject.SetActive(false);

		// The title label appears only once the main image download finishes, and only if a menu
		// dialog is still marked active then.
		goRoot.GetComponent<UITexture>("Title/Image").Download(this.eventInfo.mainImage, () =>
		{
			if (MessageDialog.menuDialogActive)
			{
				labelGekiha.gameObject.SetActive(true);
			}

			return;
		});

		// The label starts at lastIndex, and GekihaCountAnim later sets it to index, for example 2
		// then 3.
		labelGekiha.text = lastIndex.ToString();

		// While animating, isWaiting hides the remaining-count text until it is shown again with
		// newInfo after the sequence.
		SetupRemainCount(goInfoText, info, isComplete, isAnim: this.gekihaAnim, isWaiting: this.gekihaAnim);
		SetupBossPanel(goInfoPanel, info, on: this.gekihaAnim || !isComplete);
		// The next-boss panel is prepared only when the previous entry was a boss and the table is
		// not yet complete.
		if (this.gekihaAnim && info.IsBoss() && !isComplete)
		{
			SetupBossPanel(goInfoPanelNext, newInfo, on: true);
		}

		if (!this.gekihaAnim && isComplete)
		{
			SetupStamp(goInfo, disp: true, isComplete: true);
		}

		onOpen();

		// 以降はゲキ破しているとき
		if (!this.gekihaAnim)
		{
			yield break;
		}

		// Input stays blocked for the whole sequence and is released at the end of DoAction.
		InputCanceler.SetActive(true);

		if (this.gekihaAnim)
		{
			yield return new WaitForSeconds(1.5f);
			// For a non-boss entry, only the count label changes. For a boss entry, a stamp,
			// dimming, sound and shake play as well.
			if (!info.IsBoss())
			{
				// 破ってない
				StartCoroutine(GekihaCountAnim(labelGekiha, index));
			}
			else
			{
				StartCoroutine(GekihaCountAnim(labelGekiha, index, delay: 0.1f));

				SetupStamp(goInfo, disp: true, isComplete: isComplete, isAnim: true);

				yield return new WaitForSeconds(0.25f);
				SetupBossPanel(goInfoPanel, info, on: false);
				GameManager.PlaySFX("Sys_Men01_065");	// 敗北はSys_Men01_064
				DrawUtil.ShakePanel(goRoot);

				if (isComplete) {
					// 破撃成功
				}
				else {
					// ゲキ破だ！
					yield return new WaitForSeconds(1.0f);
					goInfoPanelNext.SetActive(true);
					yield return new WaitForSeconds(0.5f);

					SetupBossPanel(goInfoPanel, newInfo, on: true);
					SetupStamp(goInfo, disp: false, isComplete: false, isAnim: false);

					var goShadow = goInfoPanelNext.FindChild("Shadow");
					// Both loops wait one frame at a time on the PanelNext animation: first until
					// Shadow is deactivated, then until the panel alpha reaches 0.
					while (goShadow.activeSelf)
					{
						yield return null;
					}
					DrawUtil.ShakePanel(goRoot);
					var goPanelNextPanel = goInfoPanelNext.GetComponent<UIPanel>();
					while (goPanelNextPanel.alpha > 0.0f)
					{
						yield return null;
					}
					goInfoPanelNext.SetActive(false);
				}
			}

			// The text now uses newInfo, with isWaiting false, so it becomes visible and its
			// animator starts.
			SetupRemainCount(goInfoText, newInfo, isComplete, isAnim: this.gekihaAnim, isWaiting: false);
			GameManager.PlaySFX("se_result_koumoku");
			if (!isComplete) { SetupStamp(goInfo, disp: false, isComplete: false, isAnim: false); }
		}


		// 閉じるボタン
		goCloseButton.SetActive(true);
		goCloseButton.Hide();
		DrawUtil.FadeIn(goCloseButton, target_alpha: 1.1f, delay: 0.3f, duration: 0.0f, method: UITweener.Method.BounceIn);

		yield return new WaitForSeconds(0.0f);
		InputCanceler.SetActive(false);
	}

	// ゲキ破演出を行う
	IEnumerator GekihaCountAnim(UILabel label, int count, float delay = 0.0f)
	{
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}
		// The animator is enabled first, and the number changes 0.02 s later, once the animation
		// has begun.
		label.gameObject.GetComponent<Animator>().enabled = true;
		yield return new WaitForSeconds(0.02f);
		label.text = count.ToString();
	}

	/// <summary>
	/// ゲキ破までのカウントダウンと文字の計算
	/// </summary>
	void SetupRemainCount(GameObject go, EventManager.Boss.Info info, bool isComplete, bool isAnim = false, bool isWaiting = false)
	{
		// A complete table hides the whole text. Later, isWaiting hides it regardless of the
		// entry.
		go.SetActive(!isComplete);
		if (isComplete)
		{
		}
		else if (info.IsBoss())
		{
			go.FindChild("Remain").SetActive(false);
			go.FindChild("Boss").SetActive(true);
		}
		else
		{
			// あと○人
			go.FindChild("Remain").SetActive(true);
			go.FindChild("Boss").SetActive(false);
			// For example, info.boss of 5 shows "5人".
			go.SetLabel("Remain/Remain", info.boss.ToString() + "人");
		}

		if (isWaiting)
		{
			// アニメ待ち
			go.SetActive(false);
		}
		else if (isAnim)
		{
			go.GetComponent<Animator>().enabled = true;
		}
	}

	// 撃沈情報の計算
	void SetupBossPanel(GameObject go, EventManager.Boss.Info info, bool on = true)
	{
		// When on, widgets are white and the reward icon is at full brightness. When off, widgets
		// are gray and the icon is at half brightness.
		float a = on ? 1.0f : 0.5f;
		Color c = on ? Color.white : Color.gray;
		Color stipeColor = new Color32(30, 138, 9, 255);

		var widgets = go.GetComponentsInChildren<UIWidget>();
		foreach (var widget in widgets)
		{
			switch (widget.name)
			{
				case "PlayerTitle":
					widget.GetComponent<UILabel>().effectColor = c;
					break;
				case "PlayerName":
					widget.color = c;
					break;
				case "ItemName":
					break;
				case "ItemInfo":
					// The green tint is multiplied by c, so a dimmed panel shows a darker green.
					// ItemName is left unchanged.
					widget.color = stipeColor * c;
					break;
				default:
					widget.color = c;
					break;
			}
		}

		go.SetLabel("Plate/PlayerTitle", info.title);
		go.SetLabel("Plate/PlayerName", info.charName);
		go.SetSpriteAtlas("Chara", info.iconData, DrawUtil.GetAssetBundledAtlas("BossEventCharaAll"));

		var reward = info.reward;
		var goItemIcon = go.FindChild("Item/Icon");

		// 最初のひとつだけ
			if (reward.equips != null && reward.equips.Count > 0)
			{
				// Equips take precedence over items, and only the first entry is used. The
				// dictionary key is parsed as an int id, and int.Parse throws on a non-numeric
				// key.
				int equipId = int.Parse(reward.equips.First().Key);
				Equipment equip = EquipmentManager.GetInfo(equipId);
				go.SetLabel("Item/ItemName", equip.name);
				DrawItemIconVs.Draw(goItemIcon, new DrawItemIconVs.DrawInfo()
				{
					equip = new PlayerVs.Equip(equip),
					mode = DrawItemIconVs.Mode.iconAndFrame
				});

				DrawItemIconVs.SetBrightness(DrawItemIconVs.GetIconObject(goItemIcon), a);
			}
			else if (info.reward.items != null && info.reward.items.Count > 0)
			{
				var slot = info.reward.items.First();
				int itemId = int.Parse(slot.Key);

				Item item = ItemManager.GetItemInfo(itemId);
				go.SetLabel("Item/ItemName", item.name);
				DrawUtil.UpdateIcon(goItemIcon, item.id, 1, DrawUtil.ItemIconShowType.itemInfo);
				DrawUtil.SetIconBrightness(goItemIcon, a);
			}
			else
			{
				// With neither equips nor items, the name is cleared and the icon is left as it
				// was.
				Debug.LogError("ERROR! : not enough reward field");
				go.SetLabel("Item/ItemName", string.Empty);
			}

		go.SetLabel("Item/ItemInfo", info.description);
	}

	// スタンプの表示
	void SetupStamp(GameObject go, bool disp = true, bool isComplete = false, bool isAnim = false)
	{
		// disp false hides all three stamps whatever isComplete is.
		if (!disp)
		{
			// 常時表示しない
			go.FindChild("GekihaStamp").SetActive(false);
			go.FindChild("CompleteStamp").SetActive(false);
			go.FindChild("CompleteStamp_noanim").SetActive(false);
			return;
		}

		// If the table is not complete, only GekihaStamp can show, and only while animating. If it
		// is complete, either the animated or the static complete stamp shows.
		if (!isComplete)
		{
			go.FindChild("GekihaStamp").SetActive(isAnim);
			go.FindChild("CompleteStamp").SetActive(false);
			go.FindChild("CompleteStamp_noanim").SetActive(false);
		}
		else
		{
			go.FindChild("GekihaStamp").SetActive(false);
			go.FindChild("CompleteStamp").SetActive(isAnim);
			go.FindChild("CompleteStamp_noanim").SetActive(!isAnim);
		}
	}
}
