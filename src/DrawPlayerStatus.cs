/*
 * Keeps the shared header up to date: name, class grade icon, coins, gems, recycle points, VS coin
 * slots with recovery time, equipment count and a scrolling ticker. Every UI reference is static
 * and captured by Awake from the scene object CommonPlayerStatus, so the static methods need that
 * Awake to have run. While enabled, Update redraws currency labels only when their values change
 * and refreshes VS coins and equipment count about once per second via a stopwatch. A coroutine
 * started on enable cycles ticker text.
 */
using UnityEngine;
using Master;

public class DrawPlayerStatus : MonoBehaviour {

	static GameObject rootGo;
	static UILabel playerName;
	static GameObject classGradeIcon;
	static UILabel coins;
	static UILabel gems;
	static UILabel recyclePoints;
	static GameObject recoverSpeedUp;
	static UILabel vsCoinFullRecoverRemain;
	static UILabel vsCoinFullRecoverTime;
	static UILabel equipNum;
	static GameObject infoText;
	static GameObject openGemStoreButton;
	/// <summary>
	/// Gates both Update and the ticker coroutine; toggled from outside by the Enable and Disable
	/// methods.
	/// </summary>
	static bool IsEnable = false;
	readonly System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

	/// <summary>
	/// Static caches starting at -1 force the first draw. Coins, gems and points also redraw when
	/// their label text is empty, which covers a freshly created header.
	/// </summary>
	static int lastGem = -1;
	static int lastCoins = -1;
	static int lastVsCoin = -1;
	static int lastRecyclePoints = -1;
	static bool isEnableGemStoreButton = true;

	void Awake() {
		rootGo = GameObject.Find("CommonPlayerStatus");
		playerName = DrawUtil.GetLabel("PlayerNameText");
		classGradeIcon = rootGo.FindChild("ClassGradeIcon/Icon");
		coins = DrawUtil.GetLabel("CoinValue");
		gems = DrawUtil.GetLabel("GemValue");
		recyclePoints = DrawUtil.GetLabel("RecyclePointValue");
		recoverSpeedUp = rootGo.FindChild("RecoverSpeedUp");
		vsCoinFullRecoverRemain = DrawUtil.GetLabel("CommonPlayerStatus/VsCoinFullRecoverRemain");
		vsCoinFullRecoverTime = DrawUtil.GetLabel("CommonPlayerStatus/VsCoinFullRecoverTime");
		equipNum = DrawUtil.GetLabel("CommonPlayerStatus/EquipNum");
		infoText = rootGo.FindChild("InfoText/Label");
		openGemStoreButton = rootGo.FindChild("OpenGemStoreButton");
		// The coin slots of a new header are drawn on the first update.
		lastVsCoin = -1;
		stopwatch.Start();
	}

	void OnEnable() {
		StartCoroutine("InfoTextUpdater");
	}

	public static void UpdatePlayerStatus() {
		playerName.text = GameManager.player.GetName();
		SetClassGradeIcon();
		UpdateCoins();
		UpdateGems();
	}

	static void SetClassGradeIcon() {
		// Places the grade icon just right of the name, using the name label's width.
		classGradeIcon.transform.localPosition = new Vector3(playerName.localSize.x, 0, 0);
		DrawUtil.DrawClassGradeIcon(classGradeIcon);
	}

	/// <summary>
	/// Waits 5 s once, then for each message jumps to x 700, waits one frame, slides to 0 over 0.6
	/// s, holds 1.8 s and scrolls left to -(width+80) over width*0.015 s; a 400 wide label takes 6
	/// s to reach -480.
	/// </summary>
	System.Collections.IEnumerator InfoTextUpdater() {
		bool isStarted = false;
		string text = string.Empty;
		float length = 0;
		while (true) {
			if (IsEnable) {
				if (!isStarted) {
					yield return new WaitForSeconds(5);
					isStarted = true;
				}
				if (text == string.Empty) {
					text = Ticker.GetText();
					infoText.SetLabel(text);
					TweenPosition.Begin(infoText, 0, new Vector3(700, 0, 0));
					yield return null;
					TweenPosition.Begin(infoText, 0.6f, Vector3.zero);
					yield return new WaitForSeconds(1.8f);
					length = infoText.GetComponent<UILabel>().localSize.x;
					TweenPosition.Begin(infoText, length * 0.015f, new Vector3(-(length + 80), 0, 0));
				}
				if (text != string.Empty) {
					// Compares one unit short of the tween end so reaching the end counts;
					// clearing text makes the next pass fetch a new message.
					if (infoText.transform.localPosition.x < -(length + 79)) {
						text = string.Empty;
					}
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Shows time to the next coin, not to full: remaining time rounds up to whole seconds and
	/// minutes wrap by MinutesPerCoin. If that were 10, 0:04:59.2 gives 05:00, and exactly 20
	/// minutes gives 10:00 instead of 00:00.
	/// </summary>
	static void UpdateRemainCoinTime() {
		var fullRecoverAt = GameManager.playerVs.vsCoinFullRecoverAt;
		var now = System.DateTime.Now;
		var timespan = fullRecoverAt.Subtract(now);
		if ((timespan.Hours > 0) || (timespan.Minutes > 0) || (timespan.Seconds > 0) || (timespan.Milliseconds > 0)) {

			vsCoinFullRecoverRemain.text = "あと";

			int addSeconds = (timespan.Seconds + ((timespan.Milliseconds>0) ? 1 : 0));
			int totalMin   = timespan.Hours * 60 + timespan.Minutes + addSeconds/60;

			int min        = totalMin % PlayerVs.MinutesPerCoin();
			int sec        = addSeconds % 60;

			// コイン回復タイミングで残りが丁度0になるとコイン１枚分数が回復するので補正.
			if ((totalMin>0) && (min==0) && (sec==0)) {
				min = PlayerVs.MinutesPerCoin();
			}

			vsCoinFullRecoverTime.text = string.Format("{0}:{1}", min.ToString("00"), sec.ToString("00"));
		}
		else {
			vsCoinFullRecoverRemain.text = string.Empty;
			vsCoinFullRecoverTime.text = string.Empty;
		}
	}

	static void UpdateVsCoins() {
		int vsCoin = GameManager.playerVs.GetVsCoins();
		if (lastVsCoin != vsCoin) {
			// Six slot objects VsCoin0 to VsCoin5; the first vsCoin of them are shown, and only
			// when the count changes.
			for (int index = 0; index < 6; index++) {
				GameObject stamina = rootGo.FindChild("VsCoin" + index);
				stamina.SetActive(index < vsCoin);
			}
			lastVsCoin = vsCoin;
		}
		recoverSpeedUp.SetActive(IsRecoverSpeedUp());
	}

	static bool IsRecoverSpeedUp() {
		// コイン回復速度増加判定.
		return (EventManager.GetCurrentValue(EventManager.EventType.VsCoinRecoverSpeedUp) > 0.0f);
	}

	static void UpdateCoins() {
		EncryptedInt coin = GameManager.player.status.coins;
		if (string.IsNullOrEmpty(coins.text) || lastCoins != (int)coin) {
			coins.text = string.Format("{0:#,0}", (int)coin);
			lastCoins = (int)coin;
		}
	}

	static void UpdateGems() {
		EncryptedInt gem = GameManager.player.status.gems;
		if (string.IsNullOrEmpty(gems.text) || lastGem != (int)gem) {
			gems.text = string.Format("{0:#,0}", (int)gem);
			lastGem = (int)gem;
		}
	}

	static void UpdateRecyclePoints() {
		int point = GameManager.playerVs.RecyclePoint;
		if (string.IsNullOrEmpty(recyclePoints.text) || lastRecyclePoints != point) {
			recyclePoints.text = string.Format("{0:#,0}", point);
			lastRecyclePoints = point;
		}
	}

	/// <summary>
	/// 所持コスチューム数表示更新.
	/// </summary>
	static void UpdateEquipNum() {
		// NGUI colour markup draws the current count red when the equipment slots are full and
		// white otherwise.
		equipNum.text = string.Format("[{0}]{1}[-]/{2}", UseGemProcessUtil.IsEquipSlotFull()? "ff4444" : "ffffff", UseGemProcessUtil.GetEquipCountWithoutNoEquip(), GameManager.playerVs.GetMaxEquip());
	}

	void Update() {
		GameManager.SetFont(this);
		if (IsEnable) {
			UpdateCoins();
			UpdateGems();
			UpdateRecyclePoints();
			var elapsed = stopwatch.ElapsedMilliseconds;
			// Runs at most about once per second; VS coin display updates only while the recovery
			// speed is positive.
			if (elapsed > 1000) {
				if (EventManager.GetVsCoinRecoverSpeed() > 0.0f) {
					UpdateRemainCoinTime();
					UpdateVsCoins();
				}
				UpdateEquipNum();
				stopwatch.Reset();
				stopwatch.Start();
			}
		}
	}

	/// <summary>
	/// Stores the flag that OnClickOpenGemStoreButton checks and swaps the button sprite to match.
	/// </summary>
	public static void GemStoreButtonIsActive(bool isActive) {
		isEnableGemStoreButton = isActive;
		openGemStoreButton.SetSprite(isActive ? "111_HeaderMenu_DiaPlus_ON" : "111_HeaderMenu_DiaPlus_OFF");
	}

	public void OnClickOpenGemStoreButton() {
		if (isEnableGemStoreButton) {
			TopMenu.CloseAd();
			GemStoreDialog.OpenDialog();
		}
	}

	public static void EnablePlayerStatusUpdate() {
		IsEnable = true;
	}

	public static void DisablePlayerStatusUpdate() {
		IsEnable = false;
	}
}
