using UnityEngine;

/// <summary>
/// Speech balloon of the text-input screen, showing what the other side says during a duel. It
/// sits on the balloon object, which holds a "Label" child; with no balloon in the scene nothing
/// is shown.
/// </summary>
public class ChatFukidashi : MonoBehaviour
{
	public enum ChatType
	{
		duel,
	}

	const float ShowSeconds = 2f;

	static ChatFukidashi instance;

	void Awake()
	{
		instance = this;
		gameObject.SetActive(false);
	}

	public static void Show(ChatType type, string yomi, PlayerVs speaker)
	{
		if (instance == null) {
			return;
		}
		var go = instance.gameObject;
		go.SetActive(true);
		go.SetLabel("Label", speaker.HowDoYouSay(yomi));
		instance.CancelInvoke("Hide");
		instance.Invoke("Hide", ShowSeconds);
	}

	void Hide()
	{
		gameObject.SetActive(false);
	}
}
