/*
 * Runs a boss raid event menu that shows the event's enemies as stacked list panels and starts an
 * event battle against the entry that matches current progress, sometimes after a pre-battle
 * scenario. On enable it loads two atlases, reads the boss table and progress from the static
 * eventInfo, and builds the panel list. Each regular entry is a clone of the boss prefab, and the
 * scene's loop panel is reused as an extra top entry. It then lays the list out and scrolls to the
 * current rank. Static flags carry state across scene transitions: BattleWin sets afterBattleWin
 * so the next enable plays the stamp animation, and autoStartEventBattle makes the next enable
 * start the battle directly. OnDisable and OnDestroy restore atlases and destroy the cloned
 * panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static PlayerVs;

using Text = System.Text;
using Math = System.Math;

public class VsBossRaidEvent : MonoBehaviour
{
	/// <summary>
	/// Template panel found under the list root in Awake, hidden there, and cloned once per regular
	/// entry.
	/// </summary>
	private GameObject prefabBoss;
	private GameObject prefabZako;
	private static GameObject goListPanel;
	private static GameObject goListRoot;
	private static UIScrollView scrollView;

	/// <summary>
	/// Stamp objects animated by DoStamp; they are reparented onto the current panel while playing
	/// and moved back to the list root afterwards.
	/// </summary>
	private static GameObject goGekihaStampAnim;
	private static GameObject goGekihaStamp2Anim;
	private static GameObject goKakutokuStampAnim;
	private static GameObject goLoopPanel;
	/// <summary>
	/// Original name of the loop panel, restored in OnDisable because CorDoOnEnable renames the
	/// panel to its list number.
	/// </summary>
	private static string nameLoopPanel;

	/// <summary>
	/// Must be set before this component is enabled; CorDoOnEnable reads the boss table and
	/// progress from it.
	/// </summary>
	public static EventManager.EventInfo eventInfo = null;
	public static int beforeBattleScenarioId = 0;
	public static int afterBattleScenarioId = 0;
	/// <summary>
	/// -1 means normal progression; any other value is the rank being replayed, which is how
	/// IsReMatch is decided.
	/// </summary>
	public static int battleEventRankParam = 0;
	/// <summary>
	/// While true, GetWinCount subtracts one, so the list keeps showing the state before the newest
	/// win until DoStamp clears it.
	/// </summary>
	public static bool afterBattleWin = false;
	/// <summary>
	/// Set just before the transit that follows a pre-battle scenario; the next CorDoOnEnable
	/// consumes it and starts the battle at once.
	/// </summary>
	private static bool autoStartEventBattle = false;
	/// <summary>
	/// Blocks list selection and the back button once a transit or battle has been started.
	/// </summary>
	private bool leaving = false;

	private static readonly string[] UnLoadSceneNameList = new string[] { };
	/// <summary>
	/// Number of regular entries, read from the boss table; HasLoop adds one extra entry above
	/// them.
	/// </summary>
	private static int EnemyListCount = 1;
	private static bool HasLoop = false;
	/// <summary>
	/// Original label colours from the prefab, keyed by widget name, so dimming always scales from
	/// the originals and never compounds.
	/// </summary>
	private readonly Dictionary<string, UILabel> labelDic = new Dictionary<string, UILabel>();
	/// <summary>
	/// Indexed by rank, so index 0 is the first enemy; when HasLoop is set, the last element is the
	/// loop panel.
	/// </summary>
	private GameObject[] goList = null;
	private static EventManager.Boss.BossTable bossTable = null;
	private static EventManager.EventProgress progress;

	public static void SetEnableDebugFunctions(bool enable) {
	}

	#region パラメータ
	/// <summary>
	/// For example, 5 enemies with a loop gives 6; without a loop it gives 5.
	/// </summary>
	private static int MaxListCount
	{
		get
		{
			return EnemyListCount + (HasLoop ? 1 : 0);
		}
	}

	/// <summary>
	/// The loop entry is counted only once the current index has reached it.
	/// </summary>
	private static int DisplayListCount
	{
		get
		{
			return IsInLoop() ? MaxListCount : EnemyListCount;
		}
	}

	/// <summary>
	/// For example, progress 3 with afterBattleWin still set gives 2; the result is never below 0.
	/// </summary>
	private static int GetWinCount()
	{
		return Mathf.Max(0, progress.progress + (afterBattleWin ? -1 : 0));
	}

	/// <summary>
	/// Wins beyond the regular enemies, e.g. 5 enemies and 8 wins give 3.
	/// </summary>
	private static int GetLoopGekihaCount()
	{
		return Mathf.Max(0, GetWinCount() - EnemyListCount);
	}

	/// <summary>
	/// For example, with 5 enemies and a loop, 8 wins clamp to index 5 (the loop entry); without a
	/// loop they clamp to 4.
	/// </summary>
	private static int GetCurrentIndex()
	{
		return Mathf.Clamp(GetWinCount(), 0, MaxListCount - 1);
	}

	/// <summary>
	/// True for the last regular entry and for any index after it.
	/// </summary>
	private static bool IsLastEnemyIndex(int index)
	{
		return index >= EnemyListCount - 1;
	}

	private static bool IsLoopIndex(int index)
	{
		return HasLoop && ((index >= EnemyListCount));
	}

	private static bool IsInLoop()
	{
		return IsLoopIndex(GetCurrentIndex());
	}

	/// <summary>
	/// Uses the replayed rank when one is set, otherwise the current index; bossTable must already
	/// be loaded.
	/// </summary>
	public static bool IsBossBattle()
	{
		int rank = battleEventRankParam != -1 ? battleEventRankParam : GetCurrentIndex();
		var info = bossTable.GetInfo(rank);
		return info.IsBoss();
	}

	public static bool IsReMatch() {
		return (battleEventRankParam != -1);
	}

	public static int GetCurrentBattle() {
		return IsReMatch() ? battleEventRankParam : GetWinCount();
	}
	#endregion

	/// <summary>
	/// Regular entries name the opponent in the prompt; the loop entry gets a generic prompt.
	/// </summary>
	private string GetDialogText(int index) {
		if (index < EnemyListCount) {
			var info = bossTable.GetInfo(index);
			return string.Format("【{0}】\n\n{1}との対戦を\n開始します。よろしいですか？",
				eventInfo.name, info.charName);
		}

		return string.Format("【{0}】\n\n対戦を開始します。\nよろしいですか？",
			eventInfo.name);
	}

	public void OnSelectList()
	{
		if (leaving) {
			return;
		}

		if (eventInfo == null) {
			return;
		}

		// Button names are the 1-based numbers assigned in CorDoOnEnable, so subtracting 1 gives
		// the list index.
		int clickIndex = (int.Parse(UIButton.current.name));
		int index = clickIndex - 1;
		// Any index that passes the check below leaves this at -1, because it either equals the
		// win count or is the loop entry.
		battleEventRankParam = (!IsLoopIndex(index) && index < GetWinCount()) ? index : -1;
		// Only the entry matching current progress continues; the loop entry is compared with the
		// clamped current index because the win count can exceed it.
		if (index != (IsLoopIndex(index) ? GetCurrentIndex() : GetWinCount())) {
			return;
		}

		GameManager.PlaySFX("se_sys_kettei02");

		string dialogMessage = GetDialogText(index);
		MessageDialog.TwoButton(string.Empty, dialogMessage, "はい", "いいえ", () => {
			// The callback given as isStartScenario chooses the pre-battle scenario from the boss
			// HP, and it returns true only when it started one.
			StartEventBattle(eventInfo, battleEventRankParam, () => {
				int currentBattle = GetCurrentBattle();
				var info = bossTable.GetInfo(currentBattle);
				beforeBattleScenarioId = GetBeforeBattleScenarioId(index);

				afterBattleScenarioId = info.afterScenario;
				if (VsScenario.IsValidScenarioId(beforeBattleScenarioId)) {
					// Runs when the scenario ends: it re-enters this menu through a transit with
					// autoStartEventBattle set, so the next enable starts the battle.
					Action battleFunc = () =>
					{
						VersusManager.SetEventId(eventInfo.id, battleEventRankParam);
						autoStartEventBattle = true;
						SceneManager.Transit("VGoToBossRaidEvent");
						InputCanceler.SetActiveInTransit();
						leaving = true;
					};
					VsScenario.StartScenario(beforeBattleScenarioId, false, false, null, battleFunc);
					leaving = true;
					return true;
				}
				return false;
			});
		}, null);
	}

	#region Layout
	private int GetBossMaxHp(int index)
	{
		var info = bossTable.GetInfo(index);
		return info.initHP;
	}

	/// <summary>
	/// Reads the HP of the last enemy recorded for this rank in progress.battles (keyed by the rank
	/// as a string); a missing record or a negative value counts as full HP.
	/// </summary>
	private int GetBossHp(int index)
	{
		var info = bossTable.GetInfo(index);
		int rank = info.rank;
		EventManager.EventEnemy[] enemies = info != null ? eventInfo.progress.battles.ContainsKey(rank.ToString()) ? eventInfo.progress.battles[rank.ToString()] : null : null;
		int hp = enemies != null ? enemies[enemies.Length - 1].hp : -1;
		return hp < 0 ? GetBossMaxHp(index) : hp;
	}

	private int GetBossHpPercentage(int index)
	{
		int hp = GetBossHp(index);
		int maxHp = GetBossMaxHp(index);
		// Only exactly 0 or full HP give 0 or 100; e.g. 5 of 1000 gives 0 by integer division and
		// is clamped to 1, while 999 of 1000 gives 99.
		return hp == 0 ? 0 : hp == maxHp ? 100 : Mathf.Clamp(hp * 100 / maxHp, 1, 99);
	}

	/// <summary>
	/// Tests scenarioCondition in array order, and the first match returns the scenarioGp entry at
	/// the same position. For example, at 25% with conditions [201, 202, 204], 201 needs 15% or
	/// less and fails, 202 needs 30% or less and matches, so scenarioGp[1] is returned.
	/// </summary>
	private int GetBeforeBattleScenarioId(int index) {
		var info = bossTable.GetInfo(index);
		var percentage = GetBossHpPercentage(index);

		int scenarios = info.scenarioCondition.Length;
		for (int i = 0; i < scenarios; i++) {
			bool bValid = false;
			switch (info.scenarioCondition[i]) {
			case 201:
				if (percentage <= 15) {
					bValid = true;
				}
				break;
			case 202:
				if (percentage <= 30) {
					bValid = true;
				}
				break;
			case 203:
				if (percentage <= 50) {
					bValid = true;
				}
				break;
			case 204:
				if (percentage < 100) {
					bValid = true;
				}
				break;
			case 205:
				if (percentage == 100) {
					bValid = true;
				}
				break;
			}
			if (bValid) {
				return info.scenarioGp[i];
			}
		}

		// With no match, 0 is returned, which callers pass to VsScenario.IsValidScenarioId.
		Debug.LogError("Error: No Match Scenario Condition.");
		return 0;
	}
	#endregion

	#region battle
	/// <summary>
	/// Registers the event and rank with VersusManager, selects event mode, and hands over two
	/// callbacks: one restores this menu's header and the other goes to battle and sets leaving.
	/// </summary>
	void StartEventBattle(EventManager.EventInfo e, int rankParam, Func<bool> isStartScenario = null)
	{
		if (e == null) {
			return;
		}
		VersusManager.SetEventId(e.id, rankParam);
		VersusManager.SelectBattleMode(VersusManager.BattleMode.Event);
		VersusManager.ReadyToBattle(isStartScenario, () => { SetupMenuHeader(); }, () => {
			VersusManager.GoBattle();
			leaving = true;
		});
	}
	#endregion


	#region リスト表示
	private void SetupGekihaCount(GameObject goPanel, int count)
	{
		if (goPanel == null) {
			return;
		}
		goPanel.SetLabel("WinCounter", count.ToString());
	}

	/// <summary>
	/// The entry's state comes from the win count: an earlier index is won and shows both stamps,
	/// an equal index is current and drawn at full brightness, and a later index is locked and
	/// shows only its cover.
	/// </summary>
	private void SetupInfo(int index, GameObject go, EventManager.Boss.Info info)
	{
		if (go == null) {
			return;
		}

		GameObject goCover = go.FindChild("Cover");
		GameObject goPanel = go.FindChild("Panel");

		GameObject goKakuToku = goPanel.FindChild("KakutokuStamp");
		GameObject goGekiha = goPanel.FindChild("GekihaStamp");

		int number = 1 + index;

		bool bCurrent = (index == GetWinCount());
		bool bWin = (index < GetWinCount());
		bool bLock = (index > GetWinCount());

		if (bLock) {
			goCover.SetActive(true);
			goPanel.SetActive(false);
			goKakuToku.SetActive(false);
			goGekiha.SetActive(false);
			return;
		}

		goCover.SetActive(false);
		goPanel.SetActive(true);
		goKakuToku.SetActive(bWin);
		goGekiha.SetActive(bWin);

		// Labels listed in labelDic get the prefab's colours scaled by brightness, and all other
		// widgets get white or gray.
		float brightness = bCurrent ? 1.0f : 0.5f;
		var color = bCurrent ? Color.white : Color.gray;

		var widgets = goPanel.GetComponentsInChildren<UIWidget>();
		foreach (var item in widgets) {
			var label = labelDic.ContainsKey(item.name) ? labelDic[item.name] : null;
			if (label != null) {
				var itemLabel = item.GetComponent<UILabel>();
				itemLabel.color = label.color.ScaleRGB(brightness);
				itemLabel.effectColor = label.effectColor.ScaleRGB(brightness);
				itemLabel.gradientTop = label.gradientTop.ScaleRGB(brightness);
				itemLabel.gradientBottom = label.gradientBottom.ScaleRGB(brightness);
			} else {
				item.color = color;
			}
		}

		// The loop entry shows only the retry base sprite and its extra-win counter.
		if (IsLoopIndex(index)) {
			goPanel.SetSprite("160_BossVsList_Retry_Base");
			this.SetupGekihaCount(goPanel, GetLoopGekihaCount());
		} else {
			var numLabel = goPanel.GetComponent<UILabel>("Number");
			numLabel.text = number.ToString();
			numLabel.color = color;

			goPanel.SetSprite("Base", info.listData);
			goPanel.SetLabel("Plate/PlayerTitle", info.title);
			goPanel.SetLabel("Plate/PlayerName", info.charName);

			var goItem = goPanel.FindChild("Item/Icon");
			string itemName = string.Empty;
			int[] equipIds = info.reward.equipIds;
			// The reward shown is the first equipment when there is any, otherwise the first item.
			if (equipIds.Length > 0) {
				var equip = EquipmentManager.GetInfo(equipIds[0]);
				itemName = equip.name;
				DrawItemIconVs.Draw(goItem, new DrawItemIconVs.DrawInfo() { equip = new Equip(equip), mode = DrawItemIconVs.Mode.iconAndFrame });
				DrawItemIconVs.SetBrightness(DrawItemIconVs.GetIconObject(goItem), brightness);
			} else {
				var item = ItemManager.GetItemInfo(info.reward.itemIds[0]);
				itemName = item.name;
				DrawUtil.UpdateIcon(goItem, item.id, 1, DrawUtil.ItemIconShowType.itemInfo);
				DrawUtil.SetIconBrightness(goItem, brightness);
			}
			goPanel.SetLabel("Item/ItemName", itemName);
			goPanel.SetLabel("Item/ItemInfo", info.description);

			// Won entries always read zero HP, whatever progress records.
			string hpText = bWin ? "0  (0%)" : string.Format(@"{0:N0}  ({1}%)", GetBossHp(index), GetBossHpPercentage(index));
			goPanel.SetLabel("Hp/HpValue", hpText);
			goPanel.SetLabel("Hp/HpValueShadow", hpText);

			goPanel.SetSpriteAtlas("Chara", info.iconData, DrawUtil.GetAssetBundledAtlas("BossEventCharaAll"));
		}
	}

	/// <summary>
	/// Places go at posy and returns the y for the next item, one box height lower; e.g. posy 0
	/// with a 200-high box places it at 0 and returns -200.
	/// </summary>
	private static float LayoutListItem(GameObject go, float posy, BoxCollider box) {
		var pos = go.transform.localPosition;
		float boxsizey = box.size.y;

		pos.y = posy;
		go.transform.localPosition = pos;
		posy -= boxsizey;
		return posy;
	}

	/// <summary>
	/// Lays entries out top-down starting with the highest index, so the first enemy ends up at the
	/// bottom, then scrolls so the current entry is centred, clamped to the top or bottom of the
	/// list.
	/// </summary>
	private void SetupList(bool scrollAnim = false)
	{
		if (bossTable == null) {
			Debug.LogError("Error");
		}

		gameObject.SetLabel("Title/Text", string.Empty);
		gameObject.SetLabel("Title/Text/TextShadow", string.Empty);
		gameObject.SetLabelFont("Title/Text");
		gameObject.SetLabelFont("Title/Text/TextShadow");
		gameObject.SetLabel("Title/Text", eventInfo.name);
		gameObject.SetLabel("Title/Text/TextShadow", eventInfo.name);

		scrollView = goListPanel.GetComponent<UIScrollView>();
		scrollView.clippingByBoxCollider = true;
		scrollView.UpdateAndSetDisableCalculateBounds(false);

		GameObject go;
		float yPos = 0;

		//「半分」のサイズを加味
		go = goListRoot.FindChild("TopSpacer");
		yPos = LayoutListItem(go, yPos, go.GetComponent<BoxCollider>("Spacer"));

		//最大長の時にだけ表示するので、不要時だけ表示OFF
		if (HasLoop) {
			// The loop panel is active only while it is part of the displayed range.
			goList[MaxListCount - 1].SetActive((DisplayListCount >= MaxListCount));
		}

		for (int i = DisplayListCount - 1; i >= 0; --i) {
			go = goList[i];
			yPos = LayoutListItem(go, yPos, go.GetComponent<BoxCollider>());
			this.SetupInfo(i, go, bossTable.GetInfo(i));
		}

		scrollView.UpdateAndSetDisableCalculateBounds(true);

		// scrollPos starts as the current entry's distance below the top of the list.
		GameObject goNow = goList[GetCurrentIndex()];
		float boxScaleY = goNow.GetComponent<BoxCollider>().size.y;
		float scrollPos = -goNow.transform.localPosition.y;

		UIPanel panel = scrollView.gameObject.GetComponent<UIPanel>();
		//マスク高さ
		float maskHeight = panel.height;
		//一番上の座標値
		float topY = -yPos;
		//マスクの半分
		float halfPosy = maskHeight * 0.5f;
		// For example, with a 600 mask, a 200 box, a 2000 total height and the entry at -1000:
		// 1000 is neither under 300 nor at least 1500, so it becomes 1000 - (300 - 100) = 800.
		if (scrollPos < halfPosy) {
			//最初の位置
			scrollPos = 0;
		} else if (scrollPos >= (topY - (halfPosy + boxScaleY))) {
			//最後の位置
			scrollPos = topY - maskHeight + panel.clipSoftness.y;
		} else {
			scrollPos -= halfPosy - (boxScaleY * 0.5f);
		}

		if (scrollAnim) {
			// The animated path turns the offset into a fraction of the mask height, after
			// dividing by the screen scale.
			float dy = scrollPos - scrollView.gameObject.transform.localPosition.y;
			float calcDy = -dy / DrawUtil.screenScale;
			float yRatio = calcDy / maskHeight;
			scrollView.Scroll(yRatio);
		} else {
			scrollView.ResetPosition();
			scrollView.MoveRelative(new Vector3(0, scrollPos, 0));
		}
	}
	#endregion

	private Vector3 GetStampPosition()
	{
		return Vector3.zero;
	}
	private Vector3 GetStampAngle()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Does nothing for rematches. Loop and last-enemy state are captured before anything changes,
	/// then it waits for the transition to finish and stamps the current panel. Regular entries get
	/// a defeat stamp and then an acquired stamp, each with a scale bounce; the loop entry gets the
	/// second defeat stamp. It then shows the reward dialog and refreshes the list, keeping input
	/// blocked until the end.
	/// </summary>
	private IEnumerator DoStamp()
	{
		if (IsReMatch()) {
			yield break;
		}
		bool wasInLoopBattle = IsInLoop();
		bool wasLastEnemy = IsLastEnemyIndex(GetWinCount());

		InputCanceler.SetActive(true);
		while (SceneManager.IsTransitting()) {
			yield return null;
		}
		InputCanceler.SetActive(true);

		var goNow = goList[GetCurrentIndex()];
		var goPanel = goNow.FindChild("Panel");
		yield return new WaitForSeconds(1.0f);

		if (!wasInLoopBattle) {
			GameObject goGekihaStamp = goPanel.FindChild("GekihaStamp");
			goGekihaStampAnim.SetActive(true);
			goGekihaStampAnim.SetParentAndKeepTransform(goNow);
			goGekihaStampAnim.transform.eulerAngles = goGekihaStamp.transform.eulerAngles + this.GetStampAngle();
			goGekihaStampAnim.transform.localPosition = this.GetStampPosition();
			goGekihaStampAnim.transform.position = goGekihaStamp.transform.position;
			yield return new WaitForSeconds(0.25f);

			GameManager.PlaySFX("se_battle_serifu01_01");
			GameManager.PlaySFX(IsBossBattle() ? "Sys_Men01_065" : "Sys_Men01_064");
			goNow.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
			TweenScale.Begin(goNow, 0.05f, new Vector3(1.03f, 1.03f, 1.03f));
			yield return new WaitForSeconds(0.05f);
			TweenScale.Begin(goNow, 0.05f, Vector3.one);
			// Boss wins hold for 2 seconds before the second stamp, other wins for 1.
			yield return new WaitForSeconds(IsBossBattle() ? 2.0f : 1.0f);

			GameObject goKakutokuStamp = goPanel.FindChild("KakutokuStamp");
			goKakutokuStampAnim.SetActive(true);
			goKakutokuStampAnim.SetParentAndKeepTransform(goNow);
			goKakutokuStampAnim.transform.eulerAngles = goKakutokuStamp.transform.eulerAngles + this.GetStampAngle();
			goKakutokuStampAnim.transform.localPosition = this.GetStampPosition();
			goKakutokuStampAnim.transform.position = goKakutokuStamp.transform.position;
			yield return new WaitForSeconds(0.25f);

			GameManager.PlaySFX("se_battle_serifu01_01");
			GameManager.PlaySFX("Sys_Men01_062");
			goNow.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
			TweenScale.Begin(goNow, 0.05f, new Vector3(1.03f, 1.03f, 1.03f));
			yield return new WaitForSeconds(0.05f);
			TweenScale.Begin(goNow, 0.05f, Vector3.one);
			yield return new WaitForSeconds(1.5f);
		} else {
			GameObject goGekihaStamp = goPanel.FindChild("GekihaStamp");
			goGekihaStamp2Anim.SetActive(true);
			goGekihaStamp2Anim.SetParentAndKeepTransform(goNow);
			goGekihaStamp2Anim.transform.eulerAngles = goGekihaStamp.transform.eulerAngles + this.GetStampAngle();
			goGekihaStamp2Anim.transform.localPosition = this.GetStampPosition();
			goGekihaStamp2Anim.transform.position = goGekihaStamp.transform.position;
			yield return new WaitForSeconds(0.25f);

			int winCount = GetLoopGekihaCount();
			// Plus one because afterBattleWin is still set, so the stored count does not include
			// this win yet.
			this.SetupGekihaCount(goPanel, winCount + 1);

			GameManager.PlaySFX("se_battle_serifu01_01");
			GameManager.PlaySFX(IsBossBattle() ? "Sys_Men01_065" : "Sys_Men01_064");
			goNow.transform.localScale = new Vector3(0.98f, 0.98f, 0.98f);
			TweenScale.Begin(goNow, 0.05f, new Vector3(1.03f, 1.03f, 1.03f));
			yield return new WaitForSeconds(0.05f);
			TweenScale.Begin(goNow, 0.05f, Vector3.one);
			yield return new WaitForSeconds(1.5f);
		}

		// GetWinCount still leaves out the new win here, so this is the rank that was just
		// cleared.
		var info = bossTable.GetInfo(GetWinCount());
		if (info.reward.IsReward()) {
			MessageDialog.Open("dlgRewardNotice", null);
			while (MessageDialog.isAnyDialogActive()) {
				yield return null;
			}
			InputCanceler.SetActive(true);
			yield return new WaitForSeconds(0.5f);
		}

		// Clearing this makes GetWinCount include the new win, so the rebuild below shows the next
		// entry as current.
		afterBattleWin = false;

		if (!wasInLoopBattle) {
			// The list is rebuilt only after a regular win; the scroll is animated unless the last
			// regular enemy was beaten. After a loop win the list is not rebuilt, since the
			// counter has already been updated.
			SetupList(!wasLastEnemy);
		}

		yield return null;
		// Moving the stamps back under the list root keeps them from being destroyed with a cloned
		// panel in OnDisable.
		goGekihaStampAnim.SetParentAndKeepTransform(goListRoot);
		goKakutokuStampAnim.SetParentAndKeepTransform(goListRoot);
		goGekihaStamp2Anim.SetParentAndKeepTransform(goListRoot);

		goGekihaStampAnim.SetActive(false);
		goGekihaStamp2Anim.SetActive(false);
		goKakutokuStampAnim.SetActive(false);
		InputCanceler.SetActive(false);
	}

	public void BackButtonClick()
	{
		if (leaving) {
			return;
		}

		VsMenu.WantToGoLeagueEvent((bool bShowRankingMatchResult) => {
			SceneManager.Transit("VGoToEventMenu");
			InputCanceler.SetActiveInTransit();
			leaving = true;
		});
	}

	/// <summary>
	/// Called after a won battle; rematch wins do not mark the list for a stamp.
	/// </summary>
	public static void BattleWin()
	{
		if (!IsReMatch()) {
			afterBattleWin = true;
		}
	}

	private void SetupMenuHeader() {
		MenuHeader.ShowPlayerStatus();
		MenuHeader.ShowHeader(true, true);
		MenuHeader.SetHeader("017_MenuLabel_KOstamp", string.Empty, true);
		MenuHeader.SetBackButtonDelegate(BackButtonClick);
	}

	#region 共通処理
	void OnEnable()
	{
		StartCoroutine(CorDoOnEnable());
	}

	private IEnumerator CorDoOnEnable()
	{
		// Transits stay paused until the atlases, list and background are ready.
		SceneManager.IsPauseTransit = true;

		yield return DrawUtil.LoadAssetBundledAtlas("BossEventCharaAll");
		yield return DrawUtil.LoadAssetBundledAtlas("BossEventPanels");

		yield return null;

		bossTable = eventInfo.bossTable;
		progress = eventInfo.progress;
		EnemyListCount = bossTable.GetListCount();
		HasLoop = bossTable.HasLoop();

		// number counts down from MaxListCount, so when HasLoop is set the first pass takes the
		// loop panel. The list is then reversed; e.g. 3 enemies plus the loop give numbers 4, 3,
		// 2, 1, which become [1, 2, 3, 4].
		List<GameObject> list = new List<GameObject>(MaxListCount);

		int number;
		for (int i = 0; i < MaxListCount; i++) {
			GameObject go;
			number = MaxListCount - i;
			if (HasLoop && number == MaxListCount) {
				go = goLoopPanel;
			} else {
				go = Instantiate(prefabBoss) as GameObject;
				go.SetAtlas("Cover", DrawUtil.GetAssetBundledAtlas("BossEventPanels"));
				go.SetActive(true);
			}
			go.SetParentAndKeepTransform(goListRoot);
			go.SetAtlas("Panel/Base", DrawUtil.GetAssetBundledAtlas("BossEventPanels"));

			list.Add(go);
			go.name = number.ToString();

			// OnSelectList finds the clicked entry through the button name set above.
			EventDelegate.Add(go.GetComponent<UIButton>().onClick, OnSelectList);
		}

		list.Reverse();
		goList = list.ToArray();

		BgManager.SetBg(eventInfo.GetLeague().menuSceneId);
		this.SetupMenuHeader();

		VsMenu.PlayBGM();

		this.leaving = false;

		// Hidden here; SetupList turns it back on when the loop entry is displayed.
		goLoopPanel.SetActive(false);
		goGekihaStampAnim.SetActive(false);
		goGekihaStamp2Anim.SetActive(false);
		goKakutokuStampAnim.SetActive(false);

		this.SetupList();
		// A battle started through a scenario takes priority over playing the stamp for an earlier
		// win.
		if (autoStartEventBattle) {
			autoStartEventBattle = false;
			StartEventBattle(VersusManager.GetEventInfo(), battleEventRankParam);
		} else if (afterBattleWin && !IsReMatch()) {
			StartCoroutine(DoStamp());
		}

		SceneManager.DeferredRemove(UnLoadSceneNameList);

		while (BgManager.IsChangingBg) {
			yield return null;
		}

		SceneManager.IsPauseTransit = false;
	}

	/// <summary>
	/// Restores the loop panel's name so the destroy loop can skip it, and moves the stamps back to
	/// the list root before the cloned panels are destroyed.
	/// </summary>
	void OnDisable()
	{
		leaving = false;
		if (goList != null) {
			foreach (GameObject item in goList) {
				item.ResetSpriteAtlas("Panel/Base");
				item.ResetSpriteAtlas("Panel/Chara");
			}
		}

		DrawUtil.UnloadAssetBundledAtlas("BossEventCharaAll");
		DrawUtil.UnloadAssetBundledAtlas("BossEventPanels");

		goGekihaStampAnim.SetParentAndKeepTransform(goListRoot);

		goKakutokuStampAnim.SetParentAndKeepTransform(goListRoot);

		goGekihaStamp2Anim.SetParentAndKeepTransform(goListRoot);

		goLoopPanel.name = nameLoopPanel;
		if (goList != null) {
			foreach (GameObject item in goList) {
				if (item == null || item.name == goLoopPanel.name) {
					continue;
				}
				Destroy(item);
			}
			goList = null;
		}
	}
	#endregion

	#region 初期化
	/// <summary>
	/// Caches the scene objects, which the static fields keep between enables, records the prefab
	/// label colours, and hides the templates and the loop panel.
	/// </summary>
	void Awake()
	{

		goListPanel = this.gameObject.FindChild("ListPanel");
		goListRoot = goListPanel.FindChild("ListRoot");

		goGekihaStampAnim = goListRoot.FindChild("GekihaStamp");
		goGekihaStamp2Anim = goListRoot.FindChild("GekihaStamp2");
		goKakutokuStampAnim = goListRoot.FindChild("KakutokuStamp");
		goLoopPanel = goListRoot.FindChild("BossRaidEvent_LastBoss");
		nameLoopPanel = goLoopPanel.name;
		prefabBoss = goListRoot.FindChild("BossRaidEvent_Boss");
		prefabZako = goListRoot.FindChild("BossRaidEvent_Zako");

		string[] uiBossPanelLabels = new string[] {
			"PlayerTitle",
			"PlayerName",
			"ItemName",
			"ItemInfo",
			"HpValue",
		};

		//Prefab側のLabelを操作するため
		//(ラベル種類別に色を取得したり、疑似グラジエーション)
		//Prefab(BossRaidEvent_Boss)に含まれるUILabelのうち　↑　に一致するものを取得する
		UIWidget[] uiWidgets = prefabBoss.GetComponentsInChildren<UIWidget>();
		foreach (var item in uiBossPanelLabels) {
			var name = item;
			var foundObj = uiWidgets.FirstOrDefault((w) => w.name == name);
			if (foundObj != null) {
				labelDic[name] = foundObj.GetComponent<UILabel>(); //ラベル取得 C#の辞書　名前(Key)と値(Value)の組み合わせ
			}
		}

		goLoopPanel.SetActive(false); //追加ボスパネル
		prefabBoss.SetActive(false); //ボスパネルPrefab
		prefabZako.SetActive(false); //ザコパネルPrefab
	}

	/// <summary>
	/// The list only has entries here when OnDisable has not already cleared goList.
	/// </summary>
	void OnDestroy()
	{
		if (goList == null) {
			return;
		}
		foreach (GameObject item in goList) {
			Destroy(item);
		}
	}
	#endregion
}
