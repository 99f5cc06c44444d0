/*
 * Runs a single mission popup. Awake registers the instance, finds its child objects by fixed
 * paths and hides the root. Show is ignored while the dialog is open. Otherwise Open fills the
 * title, text and reward icons and wires the buttons: left and right when a go callback is given,
 * center alone when it is not. Every button closes through a coroutine that fades out, waits,
 * hides the root, destroys the reward icons it created and only then runs the chosen callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionDialog : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so Show needs the dialog to have woken first.
    /// </summary>
    static private MissionDialog Instance = null;
    /// <summary>
    /// True from Open until the close coroutine finishes; Show does nothing during that time.
    /// </summary>
    static public bool isActive = false;

    /// <summary>
    /// These serialized references are overwritten in Awake by path lookups.
    /// </summary>
    [SerializeField] GameObject goRoot = null;
    [SerializeField] GameObject goTextPanel = null;
    [SerializeField] GameObject goTextSecret = null;
    [SerializeField] GameObject goReward = null;
    [SerializeField] GameObject goButtonLeft = null;
    [SerializeField] GameObject goButtonRight = null;
    [SerializeField] GameObject goButtonCenter = null;
    [SerializeField] UILabel labelTitle = null;
    [SerializeField] UILabel labelText = null;

    Action onClickLeftButton;
    Action onClickRightButton;
    Action onClickCenterButton;
    /// <summary>
    /// Icons created for the current mission, destroyed on close.
    /// </summary>
    readonly List<GameObject> rewardGoList = new List<GameObject>();

    void Awake()
    {
        Instance = this;

        // Lookups depend on these exact child names and paths under the root.
        goRoot = gameObject;
        var goDialog = goRoot.FindChild("Root");
        goTextPanel = goDialog.FindChild("TextPanel");
        goTextSecret = goDialog.FindChild("TextSecret");
        goReward = goDialog.FindChild("RewardBase");
        goButtonLeft = goDialog.FindChild("ButtonLeft");
        goButtonRight = goDialog.FindChild("ButtonRight");
        goButtonCenter = goDialog.FindChild("ButtonCenter");
        labelTitle = goDialog.GetComponent<UILabel>("Title");
        labelText = goDialog.GetComponent<UILabel>("TextPanel/Root/Text");

        goRoot.SetActive(false);
    }

    public void OnClickLeftButton()
    {
        // Left is the confirm action, hence the decision sound; right and center play the back
        // sound.
        Close(onClickLeftButton);
        GameManager.PlaySFX("se_sys_kettei02");
    }

    public void OnClickRightButton()
    {
        Close(onClickRightButton);
        GameManager.PlaySFX("se_sys_back");
    }

    public void OnClickCenterButton()
    {
        Close(onClickCenterButton);
        GameManager.PlaySFX("se_sys_back");
    }

    static public void Show(Mission mission, Action onGo = null, Action onClose = null)
    {
        // A Show call that arrives while open or closing is dropped, and its callbacks never run.
        if (isActive) { return; }
        Instance.Open(mission, onGo, onClose);
    }

    void Open(Mission mission, Action onGo, Action onClose)
    {
        isActive = true;
        goRoot.SetActive(true);
        Setup(mission);
        goTextPanel.GetComponent<UIScrollView>().ResetPosition();

        // Cleared so callbacks from a previous mission cannot fire.
        onClickLeftButton = null;
        onClickRightButton = null;
        onClickCenterButton = null;
        if (onGo != null)
        {
            onClickRightButton = onClose;
            onClickLeftButton = delegate {
                // No invalid avatars goes straight to onGo; some invalid asks for confirmation
                // that can still go; all slots invalid offers only onClose. E.g. with 3 slots and
                // 1 invalid, the confirmation dialog opens.
                int invalidCount = MissionManager.GetInvalidAvatarCount(mission, GameManager.playerVs);
                if (invalidCount == 0) {
                    onGo();
                }
                else if (invalidCount < GameManager.playerVs.GetAvatarSlotNum()) {
                    MessageDialog.Open("dlgMissionneedSomeCharacter", onGo, onClose, null, false);
                }
                else {
                    MessageDialog.Open("dlgMissionneedNoCharacter", onClose, null, null, false);
                }
            };
            goButtonLeft.SetActive(true);
            goButtonRight.SetActive(true);
            goButtonCenter.SetActive(false);
        }
        else
        {
            // Without onGo only the center button is shown, and it just closes.
            onClickCenterButton = onClose;
            goButtonLeft.SetActive(false);
            goButtonRight.SetActive(false);
            goButtonCenter.SetActive(true);
        }

        DrawUtil.FadeIn(goRoot, 0.95f, 0.1f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.2f);
        GameManager.PlaySFX("se_sys_dialog");
    }

    GameObject GetRewardItemGo(int count)
    {
        // Slots are named with two-digit numbers, e.g. count 3 gives "ItemIconVs-03".
        return goReward.FindChild(string.Format("ItemIconVs-{0:00}", count));
    }

    void Setup(Mission mission)
    {
        // シークレットミッション
        if (mission.IsBoss && !mission.card.BeBoss)
        {
            labelTitle.SetText("? ? ?");
            goTextPanel.SetActive(false);
            goTextSecret.SetActive(true);
        }
        else
        {
            string text = mission.description;
            text = "\n" + text;

            goTextPanel.SetActive(true);
            goTextSecret.SetActive(false);
            // Newlines in the name become spaces for the one-line title.
            labelTitle.SetText(mission.name.Replace("\n", " "));
            labelText.SetText(text);
        }

        // This is true when the mission is not yet cleared; rewards show only
        // then.
        bool notCleared = !mission.cleared;
        bool isSecret = false;
        goReward.FindChild("Secret").SetActive(notCleared && isSecret);
        if (notCleared && !isSecret)
        {
            var reward = mission.reward.reward;
            int count = 0;
            if (reward.equips != null && reward.exp != null)
            {
                string[] keys = reward.equips.Keys.ToArray();
                int[] values = reward.exp.Values.ToArray();
                for (int i = 0; i < keys.Length; i++)
                {
                    // count keeps running into the item loop, so item icons take the slots after
                    // the equip icons.
                    var equip = new PlayerVs.Equip(0, int.Parse(keys[i]), values[i]);
                    var go = DrawItemIconVs.Draw(GetRewardItemGo(count), new DrawItemIconVs.DrawInfo { equip = equip });
                    rewardGoList.Add(go);
                    count++;
                }
            }
            if (reward.items != null)
            {
                string[] keys = reward.items.Keys.ToArray();
                int[] values = reward.items.Values.ToArray();
                for (int i = 0; i < reward.items.Values.Count; i++)
                {
                    int item_type_id = int.Parse(keys[i]);
                    var go = DrawUtil.CreateIcon(GetRewardItemGo(count), DrawUtil.ItemIconShowType.itemList, item_type_id, values[i]);
                    rewardGoList.Add(go);
                    count++;
                }
            }

            // 横幅指定
            float x = -(count - 1) * 112f * 0.5f;
            for (int i = 0; i < rewardGoList.Count; i++)
            {
                // Moves the slot parent, not the icon itself.
                var parent = rewardGoList[i].transform.parent.gameObject;
                var pos = parent.transform.localPosition;
                pos.x = x;
                x += 112f;
                parent.transform.localPosition = pos;
            }
        }
    }

    void Close(Action action)
    {
        StartCoroutine(DoClose(action));
    }

    System.Collections.IEnumerator DoClose(Action action)
    {
        // The 0.2 s fade matches the wait below, so the root is hidden after the fade ends.
        DrawUtil.FadeOut(goRoot, 0.9f, 0.2f, 0f, UITweener.Method.EaseOut);
        InputCanceler.SetActive(0.25f);
        yield return new WaitForSeconds(0.2f);
        goRoot.SetActive(false);
        isActive = false;
        // Created icons are destroyed so the next Open starts with an empty list.
        for (int i = 0; i < rewardGoList.Count; i++) { Destroy(rewardGoList[i]); }
        rewardGoList.Clear();
        // Runs last, after isActive is reset, so the callback can call Show again.
        if (action != null) { action(); }
    }
}
