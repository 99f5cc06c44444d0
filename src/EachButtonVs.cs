/*
 * Handles presses on the versus-mode keyboard buttons, each identified by its GameObject name. A
 * press-down is ignored after time is up. Otherwise the first press other than backspace starts
 * the stopwatch, resumes the input background effect and starts the music. Character keys charge
 * the character counter in Char input mode and go through DoPress, which plays a voice and a sound
 * and appends the label's first character to InputTextVs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EachButtonVs : MonoBehaviour
{
	private static readonly System.TimeSpan SkipSecond = new System.TimeSpan(0, 0, 1);

	private static readonly Dictionary<char, char> BoinMap = new Dictionary<char, char>
	{
		{
			'a',
			'あ'
		},
		{
			'i',
			'い'
		},
		{
			'u',
			'う'
		},
		{
			'e',
			'え'
		},
		{
			'o',
			'お'
		}
	};

	private UILabel label;

	private InputTextVs inputTextVs;

	private void Awake()
	{
		label = GetComponentInChildren<UILabel>();
		inputTextVs = GameObject.Find("TextInputButton").GetComponent<InputTextVs>();
	}

	private void DoPress()
	{
		if (label.text.First() != 'ー')
		{
			GameManager.PlayVoice(label.text.First());
		}
		else
		{
			string text = inputTextVs.GetText().Replace("ー", string.Empty);
			string voiceSFX = GameManager.GetVoiceSFX(text[text.Length - 1]);
			if (!voiceSFX.EndsWith("n"))
			{
				GameManager.PlayVoice(BoinMap[voiceSFX[voiceSFX.Length - 1]]);
			}
		}
		GameManager.PlaySFX("se_shiritori_type");
		inputTextVs.AddChar(label.text.First());
	}

	private void OnPress(bool isDown)
	{
		if (!isDown)
		{
			return;
		}
		if (TimeCounterVs.TimeUp())
		{
			return;
		}
		if (!GameManager.stopwatch.IsRunning && base.name != "BackSpaceButton")
		{
			GameManager.stopwatch.Start();
			TextInputBgEffect.Pause(false);
			BattleVs.PlayBattleMusic(battleBGM: false);
		}
		switch (base.name)
		{
		case "TimeCounter":
			if (GameManager.playerVs.GetInputType() == PlayerVs.InputType.Time)
			{
				if (!VersusManager.IsDuelBattle())
				{
					GameManager.PlaySFX("se_sys_kettei02");
					TimeCounterVs.SubTime(SkipSecond);
				}
			}
			break;
		case "BackSpaceButton":
		{
			// SubChar(-1) runs only when a character was actually removed and the input type is
			// Char.
			if (inputTextVs.BackSpace())
			{
				switch (GameManager.playerVs.GetInputType())
				{
				case PlayerVs.InputType.Char:
					TimeCounterVs.SubChar(-1);
					break;
				}
			}
			GameManager.PlaySFX("se_shiritori_cancel");
			break;
		}
		case "FuncButton03":
			if (GameManager.playerVs.CanTypeHyphen)
			{
				switch (GameManager.playerVs.GetInputType())
				{
				case PlayerVs.InputType.Char:
					TimeCounterVs.SubChar(1);
					break;
				}
				DoPress();
			}
			break;
		case "FuncButton01":
			if (GameManager.playerVs.CanTypeDakuon)
			{
				// Converts the last character in place and plays its voice without charging a
				// character.
				char c = Chars.ConvertChar(inputTextVs.GetLastChar());
				inputTextVs.ReplaceLast(c);
				GameManager.PlayVoice(c);
			}
			break;
		case "FuncButton02":
			if (GameManager.playerVs.CanTypeN)
			{
				switch (GameManager.playerVs.GetInputType())
				{
				case PlayerVs.InputType.Char:
					TimeCounterVs.SubChar(1);
					break;
				}
				DoPress();
			}
			break;
		default:
			switch (GameManager.playerVs.GetInputType())
			{
			case PlayerVs.InputType.Char:
				TimeCounterVs.SubChar(1);
				break;
			}
			DoPress();
			break;
		}
	}
}
