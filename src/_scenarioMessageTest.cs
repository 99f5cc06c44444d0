/*
 * Debug screen that previews teacher messages by number. On enable it sets up the header, whose
 * back button returns to debug settings, and shows the current number. Arrow keys or buttons step
 * that number, refreshing the input field and preview. The start button reloads messages, then
 * jumps to the typed number.
 */
using System;
using UnityEngine;

public class _scenarioMessageTest : MonoBehaviour
{
	/// <summary>
	/// Static, so the chosen number survives the screen being disabled and re-enabled.
	/// </summary>
	private static int messageId = 1;
	public GameObject goMessageSmall;
	public GameObject goMessageLarge;

	public UIInput input;
	public UILabel smallMessage;
	public UILabel largeMessage;

	void OnEnable()
	{
		MenuHeader.headerIsEnable = false;
		MenuHeader.ShowPlayerStatus();
		MenuHeader.ShowHeader(true, true);
		MenuHeader.SetHeader("017_MenuLabel_ETC", string.Empty, true);
		MenuHeader.SetBackButtonDelegate(BackButtonClick);
		BgManager.SetBg(BgManager.CommonBg.none);

		UpdateInput();

		ShowMessage(messageId);
	}

	private void BackButtonClick()
	{
		SceneManager.Transit("VGoToDebugSettings", false, null, null, null);
		InputCanceler.SetActiveInTransit();
		MenuHeader.headerIsEnable = false;
	}

	private void UpdateInput()
	{
		input.label.text = messageId.ToString();
	}

	private void ShowMessage(int id)
	{
		Teacher.Message message = Teacher.GetMessage(messageId);
		// An unknown number blanks both labels but leaves the panel visibility as it was.
		if (message == null)
		{
			smallMessage.text = string.Empty;
			largeMessage.text = string.Empty;
			return;
		}

		// VsLeagueEvent messages use the small panel, all other types the large one.
		bool isSmall = message.type == Teacher.Message.Type.VsLeagueEvent;
		string outputText;
		Teacher.ChoiceAndReplaceVariableMessage(new Teacher.Message[] { message }, out outputText, true);

		goMessageLarge.SetActive(!isSmall);
		goMessageSmall.SetActive(isSmall);

		if (isSmall)
		{
			smallMessage.text = outputText;
		}
		else
		{
			largeMessage.text = outputText;
		}
	}

	public void ClickUpButton()
	{
		messageId++;
		UpdateInput();
		ShowMessage(messageId);
	}

	public void ClickDownButton()
	{
		// Not clamped, so stepping below 1 reaches 0 and negative numbers.
		messageId--;
		UpdateInput();
		ShowMessage(messageId);
	}

	public void ClickStartButton()
	{
		// Reloads even when the field text then fails to parse.
		Teacher.ReloadTeacherMessage();

		int id;
		if (!int.TryParse(input.label.text, out id))
		{
			return;
		}

		messageId = id;
		ShowMessage(messageId);
	}

	void Update()
	{
		// Up wins if both arrows are pressed in the same frame.
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			ClickUpButton();
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			ClickDownButton();
		}
	}
}
