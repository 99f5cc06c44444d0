/*
 * Drives the duel lobby screen, switching between three panels as the player picks rules, creates
 * or searches for a room, waits for an opponent and moves on to battle. SetMode is the single
 * place that records the mode and shows the panels. Update polls DuelUtil for an arriving
 * opponent, and the back button acts on whichever mode is current. Rule choices live in the static
 * rules dictionary and become the static matchParams just before a room is created, so they carry
 * over between visits to the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DuelMenu : MonoBehaviour
{
	private enum Mode
	{
		Menu = 0x0,
		Rule = 0x1,
		Matching = 0x2,
		WaitingForBattle = 0x3
	}

	private enum RuleId
	{
		Equip = 0x1,
		MyDict = 0x2,
		Candidate = 0x3
	}

	/// <summary>
	/// Fixed equipment list. The static constructor parses it once into ruleEquips, and GotoBattle
	/// applies it when the match uses rule equipment.
	/// </summary>
	private const string ruleEquipsJSON = "[{\"eid\":19998,\"exp\":0},{\"eid\":25002,\"exp\":667836},{\"eid\":39998,\"exp\":0},{\"eid\":49999,\"exp\":0},{\"eid\":19999,\"exp\":0},{\"eid\":25003,\"exp\":667836},{\"eid\":39999,\"exp\":0},{\"eid\":49999,\"exp\":0}]";

	public static bool isDebug;

	private GameObject goMenuPanel;

	private GameObject goRulePanel;

	private GameObject goMatchingPanel;

	private GameObject goConnectingIcon;

	private UILabel labelRoomId;

	private UILabel labelRuleDisp;

	private UILabel labelConnectionState;

	private static PlayerVs.MatchParams matchParams;

	private static PlayerVs.RuleEquip[] ruleEquips;

	private Mode mode;

	/// <summary>
	/// Keyed by RuleId, with Equip and MyDict starting on and Candidate off. The Rule panel reads
	/// and writes it, and SetupMatchParams turns it into match parameters.
	/// </summary>
	private static readonly Dictionary<RuleId, bool> rules;

	static DuelMenu()
	{
		isDebug = false;
		matchParams = new PlayerVs.MatchParams();
		ruleEquips = NetworkManager.FromJson<PlayerVs.RuleEquip[]>(ruleEquipsJSON);
		rules = new Dictionary<RuleId, bool>
		{
			{
				RuleId.Equip,
				true
			},
			{
				RuleId.MyDict,
				true
			},
			{
				RuleId.Candidate,
				false
			}
		};
	}

	private void Awake()
	{
		GameObject anchor = base.gameObject.FindChild("Camera/Anchor");
		goMenuPanel = anchor.FindChild("DuelMenuPanel");
		goRulePanel = anchor.FindChild("DuelRulePanel");
		goMatchingPanel = anchor.FindChild("DuelMatchingPanel");
		goMenuPanel.SetActive(false);
		goRulePanel.SetActive(false);
		goMatchingPanel.SetActive(false);
		goConnectingIcon = goMatchingPanel.FindChild("ConnectingIcon");
		labelRoomId = goMatchingPanel.GetComponent<UILabel>("Info/TextBase/RoomId");
		labelRuleDisp = goMatchingPanel.GetComponent<UILabel>("Rule/Rule");
		labelConnectionState = goMatchingPanel.GetComponent<UILabel>("ConnectionState");
		// Gives matchParams values from the current rules before any button is pressed.
		SetupMatchParams();
	}

	private void OnEnable()
	{
		mode = Mode.Menu;
		SetupHeader();
		BgManager.SetBg(BgManager.CommonBg.fire);
		VsMenu.PlayBGM();
		goMenuPanel.FindChild("Search/InputBox").GetComponent<UIInput>().value = string.Empty;
		UpdateRuleSwitch();
		SetMode(Mode.Menu);
	}

	private void SetupMatchParams()
	{
		// Starts with the five low bits set, then clears bit 0 for MyDict, bit 1 for Equip and bit
		// 2 for Candidate. With the defaults (MyDict and Equip on, Candidate off), 31 becomes 28.
		// ruleEquips is the inverse of the Equip switch, so turning equipment off makes the battle
		// use the fixed rule equipment.
		int wbSetting = 0x1F;
		if (rules[RuleId.MyDict])
		{
			wbSetting &= -2;
		}
		if (rules[RuleId.Equip])
		{
			wbSetting &= -3;
		}
		if (rules[RuleId.Candidate])
		{
			wbSetting &= -5;
		}
		matchParams.wbSetting = wbSetting;
		matchParams.companion = rules[RuleId.Candidate];
		matchParams.ruleEquips = !rules[RuleId.Equip];
	}

	private void UpdateRuleSwitch()
	{
		foreach (RuleId ruleId in (RuleId[])Enum.GetValues(typeof(RuleId)))
		{
			// Panels are named Rule1 to Rule3 after the enum values, and a missing panel is
			// skipped. The On and Off buttons always show opposite sprites and checks.
			GameObject rulePanel = goRulePanel.FindChild("Rule" + (int)ruleId);
			if (!(rulePanel == null))
			{
				bool isOn = rules[ruleId];
				rulePanel.FindChild("OnButton").SetSprite((!isOn) ? "023_Button1_Base_OFF" : "023_Button1_Base");
				rulePanel.FindChild("OffButton").SetSprite((!isOn) ? "023_Button1_Base" : "023_Button1_Base_OFF");
				rulePanel.FindChild("OnButton/Check").SetActive(isOn);
				rulePanel.FindChild("OffButton/Check").SetActive(!isOn);
			}
		}
	}

	private string GetRuleOnOffText(bool bOK)
	{
		return (!bOK) ? "なし" : "あり";
	}

	/// <summary>
	/// Reads DuelUtil.matchParam rather than the local matchParams and inverts the encoding from
	/// SetupMatchParams. Equipment counts as on when ruleEquips is false, and the word book counts
	/// as on when bit 0 is clear.
	/// </summary>
	private string[] GetRuleTexts()
	{
		string equipText = "装備" + GetRuleOnOffText(!DuelUtil.matchParam.ruleEquips);
		string wordBookText = "My単語帳" + GetRuleOnOffText((DuelUtil.matchParam.wbSetting & 1) == 0);
		string companionText = "助っ人" + GetRuleOnOffText(DuelUtil.matchParam.companion);
		return new string[3]
		{
			equipText,
			wordBookText,
			companionText
		};
	}

	private string GetRuleText()
	{
		string[] ruleTexts = GetRuleTexts();
		return $"{ruleTexts[0]}、{ruleTexts[1]}、{ruleTexts[2]}";
	}

	public void SetupHeader()
	{
		MenuHeader.ShowPlayerStatus();
		MenuHeader.ShowHeader(true, true);
		switch (mode)
		{
		case Mode.Menu:
			MenuHeader.SetHeader("017_MenuLabel_Duel", string.Empty, true);
			break;
		case Mode.Rule:
			MenuHeader.SetHeader("017_MenuLabel_RoomMake", string.Empty, true);
			break;
		case Mode.Matching:
		case Mode.WaitingForBattle:
			MenuHeader.SetHeader("017_MenuLabel_VsRoom", string.Empty, true);
			break;
		}
		MenuHeader.SetBackButtonDelegate(BackButtonClick);
	}

	private void SetMode(Mode mode)
	{
		this.mode = mode;
		LoadingIcon.Hide();
		switch (mode)
		{
		case Mode.Menu:
			SetupHeader();
			goMenuPanel.SetActive(true);
			goRulePanel.SetActive(false);
			goMatchingPanel.SetActive(false);
			break;
		case Mode.Rule:
			SetupHeader();
			goMenuPanel.SetActive(false);
			goRulePanel.SetActive(true);
			goMatchingPanel.SetActive(false);
			UpdateRuleSwitch();
			break;
		case Mode.Matching:
			SetupHeader();
			goMenuPanel.SetActive(false);
			goRulePanel.SetActive(false);
			goMatchingPanel.SetActive(true);
			goConnectingIcon.SetActive(true);
			labelConnectionState.SetText("対戦者を待っています…");
			labelRuleDisp.SetText(GetRuleText());
			// Shows a placeholder when no room key is known yet.
			labelRoomId.SetText((!string.IsNullOrEmpty(DuelUtil.roomKey)) ? DuelUtil.roomKey : "(Room ID)");
			break;
		case Mode.WaitingForBattle:
			SetupHeader();
			goConnectingIcon.SetActive(false);
			// The room owner and the joining player get different messages, and both name the
			// opponent.
			labelConnectionState.SetText(string.Format((!DuelUtil.IsOwner) ? "「{0}」の\n部屋に入りました。" : "「{0}」が\n現れました。", DuelUtil.EnemyName));
			// The battle starts about one second later from DoGotoBattle.
			StartCoroutine(DoGotoBattle());
			break;
		}
	}

	private void BackButtonClick()
	{
		switch (mode)
		{
		case Mode.Menu:
			DuelUtil.onDisconnected = null;
			if (isDebug)
			{
				SceneManager.Transit("VGoToDebugSettings", false);
				isDebug = false;
			}
			else
			{
				SceneManager.Transit("VGoToTopMenu", false);
			}
			InputCanceler.SetActiveInTransit();
			break;
		case Mode.Rule:
			SetMode(Mode.Menu);
			break;
		case Mode.Matching:
			MessageDialog.Open("dlgDuelRoomOut", delegate
			{
				DuelUtil.LeaveDuel(delegate
				{
					SetMode(Mode.Menu);
				});
			});
			break;
		// Back is ignored while the countdown to battle runs.
		case Mode.WaitingForBattle:
			break;
		}
	}

	private void Update()
	{
		// Fires once per match, because after the switch to WaitingForBattle this condition no
		// longer holds. Any open dialog, such as the leave-room confirmation, is closed first.
		if (mode == Mode.Matching && DuelUtil.IsEnemy)
		{
			if (MessageDialog.isActive)
			{
				MessageDialog.ForceClose();
			}
			SetMode(Mode.WaitingForBattle);
		}
	}

	private void OnDisconnected()
	{
		LoadingIcon.Hide();
		MessageDialog.Open("dlgDuelFailed", delegate
		{
			SetMode(Mode.Menu);
		});
	}

	public void OnClickDuelHelp()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		ServerMessageUtil.ShowDuelHelp();
	}

	public void OnClickStartCreate()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		SetMode(Mode.Rule);
	}

	public void OnClickRuleButton()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		UIButton button = UIButton.current;
		// The parent object's name, for example Rule2, gives the rule index. A parent with a
		// differently shaped name makes int.Parse throw.
		int ruleIndex = int.Parse(button.transform.parent.name.Replace("Rule", string.Empty));
		if (button.name.StartsWith("Help"))
		{
			switch (ruleIndex)
			{
			case 1:
				MessageDialog.Open("dlgDuelRoomRuleEquipment");
				break;
			case 2:
				MessageDialog.Open("dlgDuelRoomRuleWordbook");
				break;
			}
			return;
		}
		// Any button whose name does not start with On, such as OffButton, turns the rule off.
		bool isOn = button.name.StartsWith("On");
		rules[(RuleId)ruleIndex] = isOn;
		UpdateRuleSwitch();
	}

	public void OnClickCreateRoom()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		// Registered before matching, so a lost connection returns to the menu through a dialog.
		DuelUtil.onDisconnected = OnDisconnected;
		SetupMatchParams();
		// The panel changes to Matching only if the callback finds the room joined.
		DuelUtil.DuelMatching(matchParams, delegate
		{
			if (DuelUtil.IsJoined)
			{
				SetMode(Mode.Matching);
			}
		});
	}

	public void OnClickSearchRoom()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		string roomId = goMenuPanel.FindChild("Search/InputBox").GetComponent<UIInput>().value;
		// Knocks first, then shows the opponent's name and the rules, and joins only after the
		// player confirms.
		DuelUtil.KnockDuel(roomId, delegate
		{
			string[] ruleTexts = GetRuleTexts();
			string[] messages = new string[4]
			{
				DuelUtil.EnemyName,
				ruleTexts[0],
				ruleTexts[1],
				ruleTexts[2]
			};
			MessageDialog.Open("dlgDuelRoomInRuleDescription", delegate
			{
				DuelUtil.JoinDuel(roomId, delegate
				{
					SetMode(Mode.Matching);
				});
			}, null, messages);
		});
	}

	public void OnClickBattle()
	{
		GameManager.PlaySFX("se_sys_kettei02");
		MessageDialog.TwoButton(string.Empty, "バトル開始（マッチ画面へ）", "開始", "CANCEL", GotoBattle, null);
	}

	private IEnumerator DoGotoBattle()
	{
		yield return new WaitForSeconds(1f);
		GotoBattle();
	}

	private void GotoBattle()
	{
		// Replaces the equipment of the player and the avatars with the fixed rule set before
		// leaving.
		if (DuelUtil.matchParam.ruleEquips)
		{
			GameManager.playerVs.SetRuleEquips(ruleEquips);
			GameManager.playerVs.SetRuleEquipsToAvatars();
		}
		// Clears the handler set in OnClickCreateRoom before the scene transition.
		DuelUtil.onDisconnected = null;
		VersusManager.SelectBattleMode(VersusManager.BattleMode.Duel);
		SceneManager.Transit("VGoToVsMatch", false);
		InputCanceler.SetActiveInTransit();
	}
}
