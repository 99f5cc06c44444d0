/*
 * Runs a modal player dialog whose text, button set and button actions depend on a Mode. Its UI
 * references and callbacks are static fields filled when OnEnable runs on the scene instance, so
 * Open can only be used after that. Open starts DoOpen, which lays out one, two or three buttons,
 * draws the player card and equipment, loads the wallpaper and requests an avatar render.
 * ButtonClick maps the pressed button to its stored callback and runs it through DelayAction.
 * DelayAction fades the panel out, invokes the callback, then releases textures and restores
 * shared dialog state in AfterClose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendDialog : MonoBehaviour
{
    /// <summary>
    /// Selects the text and button layout: Info shows one button, Add three, and the rest two.
    /// </summary>
    public enum Mode
	{
        Info,
        RankingBattle,
        FriendBattle,
        Add,
        Remove,
		Invitation,
    }

    /// <summary>
    /// Mode of the dialog most recently opened; DoOpen overwrites it.
    /// </summary>
    static Mode mode = Mode.Info;

    /// <summary>
    /// Builds the body text and button labels for a mode. Labels a mode does not use stay empty;
    /// e.g. Info fills only the center label.
    /// </summary>
    static DialogText GetText(Mode mode)
    {
        var text = new DialogText();

        switch( mode )
        {
        case Mode.Info:
            text.text = "";
            text.centerButtonLabel = "閉じる";
            break;
        case Mode.RankingBattle:
            text.text = "この助っ人を連れて行きますか？";
            text.leftButtonLabel = "はい";
            text.rightButtonLabel = "いいえ";
            break;
        case Mode.FriendBattle:
            text.text = "このフレンドと対戦しますか？";
            text.leftButtonLabel = "対戦する";
            text.rightButtonLabel = "キャンセル";
            break;
        case Mode.Remove:
            text.text = "フレンドから削除すると、相手のフレンドリストから\n自分が削除されます。";
            text.leftButtonLabel = "フレンドから削除";
            text.rightButtonLabel = "閉じる";
            break;
        case Mode.Add:
            text.text = "この助っ人とフレンドになりますか？";
            text.leftButtonLabel = "フレンドになる";
            text.centerButtonLabel = "拒否する";
            text.rightButtonLabel = "閉じる";
            break;
		case Mode.Invitation:
            text.text = "この助っ人にフレンド申請を送りますか？";
            text.leftButtonLabel = "送る";
            text.rightButtonLabel = "送らない";
            break;
        }

        return text;
    }

    /// <summary>
    /// Body text and button labels for one mode; every field defaults to the empty string.
    /// </summary>
    class DialogText
    {
        public string text, leftButtonLabel, rightButtonLabel, centerButtonLabel;

        public DialogText(string _text = "", string _leftButtonLabel = "", string _rightButtonLabel = "", string _centerButtonLabel = "")
        {
            text = _text;
            leftButtonLabel = _leftButtonLabel;
            rightButtonLabel = _rightButtonLabel;
            centerButtonLabel = _centerButtonLabel;
        }
    }
    
    /// <summary>
    /// Shared static references to the panel and its children, assigned in OnEnable.
    /// </summary>
    static GameObject panel, button2_left, button2_right, button3_left, button3_right, button3_center, goPlayer;

    static UITexture texPlayerBg, texAvatarImage, texAvatarImage2;
    static RenderTexture playerRenderTexture;
    static Texture2D playerBgTex;

    /// <summary>
    /// Callbacks for the current opening. ButtonClick picks one by button name, and any of them may
    /// be null.
    /// </summary>
    static System.Action actionLeft, actionRight, actionCenter;

    /// <summary>
    /// Looks the panel up by name in the scene, caches its child widgets in the static fields and
    /// hides it.
    /// </summary>
    void OnEnable()
    {
        panel = GameObject.Find("FriendDialogPanel");

        button2_left = panel.FindChild("2Button_Left");
        button2_right = panel.FindChild("2Button_Right");
        button3_left = panel.FindChild("3Button_Left");
        button3_right = panel.FindChild("3Button_Right");
        button3_center = panel.FindChild("3Button_Center");
        goPlayer = panel.FindChild("Player");

        texPlayerBg = goPlayer.GetComponent<UITexture>("BG");
        texAvatarImage = goPlayer.GetComponent<UITexture>("avatarImage");
        texAvatarImage2 = goPlayer.GetComponent<UITexture>("avatarImage2");

        panel.SetActive(false);
    }

    public static void Open(Mode mode, PlayerVs playerVs, System.Action left = null, System.Action right = null, System.Action center = null)
    {
        // Runs through GameManager's coroutine starter because this method is static.
        GameManager.StartCoroutine(DoOpen(mode, playerVs, left, right, center));
    }

    static IEnumerator DoOpen(Mode mode, PlayerVs playerVs, System.Action left = null, System.Action right = null, System.Action center = null)
    {
        // Marks a menu dialog as open and disables the item lock button; AfterClose reverses both.
        MessageDialog.menuDialogActive = true;

        FriendDialog.mode = mode;

        ItemInfoDialogVs.EnableLockButton(false);

        // Input is blocked briefly while the panel fades in.
        InputCanceler.SetActive(0.2f);

        panel.SetActive(true);
        panel.FadeIn(0.95f, 0.1f, 0, UITweener.Method.EaseOut);

        actionLeft = left;
        actionRight = right;
        actionCenter = center;

        var text = GetText(mode);
        DrawUtil.SetLabel(panel, "Text", text.text);

        // Only the mode's buttons are activated. The others are turned off, so the layout of an
        // earlier opening does not remain.
        switch (mode)
        {
            case Mode.Info:
                button2_left.SetActive(false);
                button2_right.SetActive(false);
                button3_left.SetActive(false);
                button3_center.SetActive(true);
                button3_right.SetActive(false);
                
                button3_center.SetLabel("Label", text.centerButtonLabel);
                break;
            
            case Mode.RankingBattle:
            case Mode.FriendBattle:
            case Mode.Remove:
			case Mode.Invitation:
                button2_left.SetActive(true);
                button2_right.SetActive(true);
                button3_left.SetActive(false);
                button3_center.SetActive(false);
                button3_right.SetActive(false);

                button2_left.SetLabel("Label", text.leftButtonLabel);
                button2_right.SetLabel("Label", text.rightButtonLabel);

                break;
            
            case Mode.Add:
                button2_left.SetActive(false);
                button2_right.SetActive(false);
                button3_left.SetActive(true);
                button3_center.SetActive(true);
                button3_right.SetActive(true);
                button3_left.SetLabel("Label", text.leftButtonLabel);
                button3_center.SetLabel("Label", text.centerButtonLabel);
                button3_right.SetLabel("Label", text.rightButtonLabel);

                break;
        }

        DrawVsPlayerCard.UpdateStatus(goPlayer, playerVs, DrawVsPlayerCard.DrawMode.friendList);

        // アバター部品の表示
        {
            PlayerVs.AvatarVs av = playerVs.avatar;
            
            // The equipment icons are for display only; their click handler does nothing.
            ItemIconVsButton.DelegateOnClick onClickItem = (string buttonName, ItemIconVsButton itemButton) =>
            {
                return;
            };
            
            // The four slots show head, body, accessory and dictionary, with userId 1 to 3 set for
            // the last three.
            ItemIconVsButton.Create(goPlayer.FindChild("EquipGroup/Item1"), new ItemIconVsButton.DrawInfo()
                                    {
                iconVsInfo = new DrawItemIconVs.DrawInfo(){equip = av.Head},
                onClick=onClickItem
            });
            
            ItemIconVsButton.Create(goPlayer.FindChild("EquipGroup/Item2"), new ItemIconVsButton.DrawInfo()
                                    {
                userId=1,
                iconVsInfo=new DrawItemIconVs.DrawInfo(){equip = av.Body},
                onClick=onClickItem
            });
            
            ItemIconVsButton.Create(goPlayer.FindChild("EquipGroup/Item3"), new ItemIconVsButton.DrawInfo()
                                    {
                userId=2,
                iconVsInfo=new DrawItemIconVs.DrawInfo(){equip = av.Accessory},
                onClick=onClickItem
            });
            
            ItemIconVsButton.Create(goPlayer.FindChild("EquipGroup/Item4"), new ItemIconVsButton.DrawInfo()
                                    {
                userId=3,
                iconVsInfo=new DrawItemIconVs.DrawInfo(){equip = av.Dictionary},
                onClick=onClickItem
            });
            
            GameObject goDic = goPlayer.FindChild("EquipGroup/MyDic");
            int dicIndex = playerVs.avatar.WordBook;
            DrawUtil.SetWordBookIconAndTitle(goDic,playerVs,  -1);
        }
        
        ItemInfoDialogVs.refPlayerVs = playerVs;
        
        // The previous wallpaper is released before a new one is loaded.
        UnloadPlayerBgTex();

        System.Action<ReffedObject> actionLoadBG = (ReffedObject ro) =>
        {
            playerBgTex = ro.obj as Texture2D;
            texPlayerBg.SetTexture(playerBgTex);
        };
        ResourceManager.LoadResourceAsync("VsWallpaper/" + playerVs.avatar.GetBgImageName(), null, actionLoadBG);

        // Waits while any resource is loading, not just this wallpaper.
        while (ResourceManager.IsLoading())
        {
            yield return null;
        }

        // A render texture left from an earlier opening is destroyed before a new render is
        // requested.
        if (playerRenderTexture != null)
        {
            Destroy(playerRenderTexture);
        }
        var camera = DrawUtil.photoCamera;

        System.Action<GameObject, RenderTexture> onRenderEnd = (GameObject o, RenderTexture rt) =>
        {
            playerRenderTexture = rt;
            texAvatarImage.SetTexture(rt);
            texAvatarImage2.SetTexture(rt);
        };
        
        // Renders the avatar at 1024 with interrupt priority. onRenderEnd keeps the render texture
        // and shows it in both avatar widgets.
        VsRenderManager.RequestRender(
            texAvatarImage.gameObject,
            1024,
            camera,
            false,
            playerVs,
            null,
            false,
            ModelManager.GetTmpPlayerForPlayerDialog(playerVs.avatar.Sex),
            "avatarForPlayerDialog",
            false,
            null,
            null,
            onRenderEnd,
            VsRenderManager.RequestMode.Interupt
            );
    }
    
    /// <summary>
    /// Clears the background widget and releases the held wallpaper; does nothing when none is
    /// held.
    /// </summary>
    static void UnloadPlayerBgTex()
    {
        if (playerBgTex != null)
        {
            texPlayerBg.SetTexture(null);
            ResourceManager.UnloadResourceByObject(playerBgTex);
            playerBgTex = null;
        }
    }

    /// <summary>
    /// Hides the panel, frees the avatar render texture and wallpaper, and undoes the shared state
    /// set in DoOpen.
    /// </summary>
    void AfterClose()
    {
        panel.SetActive(false);

        if (playerRenderTexture != null)
        {
            texAvatarImage.SetTexture(null);
            texAvatarImage2.SetTexture(null);
            Destroy(playerRenderTexture);
            playerRenderTexture = null;
            
            UnloadPlayerBgTex();
        }
        ItemInfoDialogVs.refPlayerVs = null;
        
        MessageDialog.menuDialogActive = false;
        
        ItemInfoDialogVs.EnableLockButton(true);
    }

    /// <summary>
    /// Left and center buttons play the decision sound and right buttons the back sound. The
    /// callback itself runs later, in DelayAction.
    /// </summary>
    public void ButtonClick()
    {
        var button = UIButton.current;

        switch (button.name)
        {
        case "2Button_Left":
            GameManager.StartCoroutine(DelayAction(actionLeft));
            GameManager.PlaySFX("se_sys_kettei02");
            break;
        
        case "2Button_Right":
            GameManager.StartCoroutine(DelayAction(actionRight));
            GameManager.PlaySFX("se_sys_back");
            break;
        
        case "3Button_Left":
            GameManager.StartCoroutine(DelayAction(actionLeft));
            GameManager.PlaySFX("se_sys_kettei02");
            break;
        
        case "3Button_Center":
            GameManager.StartCoroutine(DelayAction(actionCenter));
            GameManager.PlaySFX("se_sys_kettei02");
            break;
        
        case "3Button_Right":
            GameManager.StartCoroutine(DelayAction(actionRight));
            GameManager.PlaySFX("se_sys_back");
            break;
        }
    }

    /// <summary>
    /// Fades the panel out over 0.2 seconds, then runs the callback while the panel is still
    /// active. AfterClose follows one frame later.
    /// </summary>
    IEnumerator DelayAction(System.Action action)
    {
        // Input is blocked for 0.25 seconds to cover the fade-out, unless a block is already
        // active.
        if ( ! InputCanceler.IsActive())
        {
            InputCanceler.SetActive(0.25f);
        }

        panel.FadeOut(0.9f, 0.2f, 0, UITweener.Method.EaseOut);

        yield return new WaitForSeconds(0.2f);

        if (action != null)
        {
            action();
        }

        yield return null;

        AfterClose();
    }
}
