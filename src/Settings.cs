/*
 * Runs the settings menu screen. Awake turns the static MenuList into buttons by renaming template
 * children of the button panel, and every button click returns to ButtonClick, which finds the
 * entry by object name and runs its action. OnEnable stacks the visible entries downward and hides
 * the code entries when no campaign is running. The volume panel reads and writes BGM and
 * sound-effect volumes through GameManager prefs and applies each value to the players whenever it
 * is loaded or saved.
 */
using System;
using System.Linq;
using UnityEngine;

public class Settings : MonoBehaviour
{
    public GameObject buttonPrefab;
    /// <summary>
    /// Guards the slider callbacks so they only save while the volume panel is open.
    /// </summary>
    private static bool volumeSettingIsActive;
    /// <summary>
    /// The last loaded or saved sound-effect volume.
    /// </summary>
    public static float seVolume = 1.0f;
    private static GameObject volumeSettingPanel;
    private static UISlider bgmVolumeSlider;
    private static UISlider seVolumeSlider;
    private static UILabel bgmVolumeLabel;
    private static UILabel seVolumeLabel;
    /// <summary>
    /// Entries that OnEnable hides, matched by menu name, while NetworkManager reports no campaign.
    /// </summary>
    private static readonly string[] HiddenButtons = new string[]
    {
        "---- Code ----",
        "CodeInput"
    };
    /// <summary>
    /// The array order sets the on-screen order. Names must be unique, because ButtonClick and the
    /// label updates look entries up by name and stop at the first match.
    /// </summary>
    private static readonly Menu[] MenuList = new Menu[]
    {
        new Menu { name="---- User ----", label ="ユーザー情報", group = true },
        new Menu { name="Activity", label ="アクティビティ", action = () => ServerMessageUtil.OpenActivityDialog() },
        new Menu { name="UserInfo", label ="購入履歴", action = () => ServerMessageUtil.OpenGemTradeHistoryDialog() },
        new Menu { name="---- Code ----", label ="コード入力／発行", group = true },
        new Menu { name="CodeInput", label ="プレゼントコード入力", action = () => InputDialog.CodeInput(ServerMessageUtil.Campaign) },
        new Menu { name="RestoreInfo", label ="引き継ぎパスワード発行", action = () => MessageDialog.Open("dlgPlayDataPassword", MoveOut) },
        new Menu { name="---- Help ----", label ="ヘルプ", group = true },
        new Menu { name="Guide", label ="プレイガイド", action = () => ServerMessageUtil.ShowBattleGuide() },
        new Menu { name="Help", label ="ストーリー", action = () =>
            {
                SceneManager.Transit("VGoToHelp");
                InputCanceler.SetActiveInTransit();
                MenuHeader.headerIsEnable = false;
                GameManager.PlaySFX("se_sys_kettei02");
            } },
        new Menu { name="SupportMail", label ="お問い合わせ", action = () => ServerMessageUtil.ShowSupportMail() },
        new Menu { name="Support", label ="サポート", action = () => ServerMessageUtil.ShowSupport() },
        new Menu { name="Eula", label ="利用規約", action = () => ServerMessageUtil.ShowEula() },
        new Menu { name="Syotori", label ="「特定商取引に関する法律」に基づく表示", action = () => ServerMessageUtil.ShowSyotori() },
        new Menu { name="---- Option ----", label ="オプション", group = true },
        new Menu { name="Volume", label ="音量設定", action = () => OpenVolumeSetting() },
        new Menu { name="Color", label ="文字パネル", action = () => {
                GameManager.IsColored = !GameManager.IsColored;
                UpdatePanelColorLabel();
            } },
        new Menu { name="MovieCapture", label ="動画撮影", action = () => {
                SnsPostUtil.containWordInput = !SnsPostUtil.containWordInput;
                SnsPostUtil.SaveContainWordInputSwitch();
                UpdateMovieCaptureSettingLabel();
            } },
        new Menu { name="Credit", label ="クレジット", action = () => ServerMessageUtil.ShowCredit() },
    };

    /// <summary>
    /// The clicked object's name selects the entry, because Awake renamed each button after its
    /// menu entry. The volume panel's close button is matched before the menu list is searched.
    /// </summary>
    public void ButtonClick()
    {
        var settingsName = UIButton.current.gameObject.name;

        switch (settingsName)
        {
            case "VolumeSettingCloseButton":
                CloseVolumeSetting();
                GameManager.PlaySFX("se_sys_back");
                break;
            default:
                foreach (var menu in MenuList)
                {
                    if (menu.name == settingsName)
                    {
                        menu.action();
                        break;
                    }
                }
                // The confirm sound plays even when no entry matched the name.
                GameManager.PlaySFX("se_sys_kettei02");
                break;
        }
    }

    /// <summary>
    /// Slider values are assigned here while volumeSettingIsActive is still false, so any change
    /// callback they trigger does not write the prefs back.
    /// </summary>
    private void InitVolumeSetting()
    {
        volumeSettingPanel = GameObject.Find("VolumeSettingPanel");
        DrawUtil.Hide(volumeSettingPanel);
        bgmVolumeSlider = GameObject.Find("VolumeBgm").GetComponent<UISlider>();
        seVolumeSlider = GameObject.Find("VolumeSe").GetComponent<UISlider>();
        bgmVolumeLabel = GameObject.Find("BgmValue/Base/Label").GetComponent<UILabel>();
        seVolumeLabel = GameObject.Find("SeValue/Base/Label").GetComponent<UILabel>();
        bgmVolumeSlider.value = LoadBgmVolume();
        seVolumeSlider.value = LoadSeVolume();
    }

    /// <summary>
    /// Floors to a whole percent and returns it. Zero is written as OFF because the "###" format
    /// prints nothing for 0. Example: 0.456 gives 45 and the label 45%.
    /// </summary>
    private static float SetVolLabel(UILabel label, float vol)
    {
        var percentage = Mathf.Floor(vol * 100.0f);
        label.text = percentage == 0 ? "OFF" : percentage.ToString("###") + "%";

        return percentage;
    }

    private static void OpenVolumeSetting()
    {
        DrawUtil.FadeIn(volumeSettingPanel);
        volumeSettingPanel.GetComponent<BoxCollider>().enabled = true;
        var percentage = SetVolLabel(bgmVolumeLabel, LoadBgmVolume());
        // The slider snaps to the floored percent, so a stored 0.456 shows as 0.45.
        bgmVolumeSlider.value = percentage / 100;
        percentage = SetVolLabel(seVolumeLabel, LoadSeVolume());
        seVolumeSlider.value = percentage / 100;
        // Set only after the sliders are moved, so those assignments are not saved.
        volumeSettingIsActive = true;
    }

    private void CloseVolumeSetting()
    {
        DrawUtil.FadeOut(volumeSettingPanel);
        volumeSettingPanel.GetComponent<BoxCollider>().enabled = false;
        volumeSettingIsActive = false;
    }

    public void VolumeBgmUpdate()
    {
        if (volumeSettingIsActive)
        {
            var percentage = SetVolLabel(bgmVolumeLabel, UIProgressBar.current.value);
            // Saved volumes are therefore whole percents divided by 100.
            SaveBgmVolume(percentage / 100);
        }
    }

    public void VolumeSeUpdate()
    {
        if (volumeSettingIsActive)
        {
            var percentage = SetVolLabel(seVolumeLabel, UIProgressBar.current.value);
            SaveSeVolume(percentage / 100);
            // A sound plays on each change so the user hears the new level.
            GameManager.PlaySFX("se_sys_count");
        }
    }

    public static float LoadBgmVolume()
    {
        // Defaults to 1.0 when nothing is saved; loading also applies the volume to the music
        // player.
        var vol = GameManager.PrefsGetFloat("BgmVolume", 1.0f);
        MusicPlayer.SetVolume(vol);
        return vol;
    }

    private static void SaveBgmVolume(float vol)
    {
        MusicPlayer.SetVolume(vol);
        GameManager.PrefsSet("BgmVolume", vol);
    }

    public static float LoadSeVolume()
    {
        // Defaults to 1.0 when nothing is saved. The value goes to both SoundManager and
        // GameManager's own setter and is cached in seVolume.
        seVolume = GameManager.PrefsGetFloat("SeVolume", 1.0f);
        SoundManager.SetVolume(seVolume);
        GameManager.SetSpecialSeVolue(seVolume);
        return seVolume;
    }

    private static void SaveSeVolume(float vol)
    {
        SoundManager.SetVolume(vol);
        GameManager.SetSpecialSeVolue(vol);
        GameManager.PrefsSet("SeVolume", vol);
        seVolume = vol;
    }

    #region Button

    private void BackButtonClick()
    {
        SceneManager.Transit("VGoToTopMenu");
        InputCanceler.SetActiveInTransit();
        MenuHeader.headerIsEnable = false;
    }
    /// <summary>
    /// Blocks input and asks the server for a transfer password; on success it shows the support
    /// id, password and expiry through InputDialog.
    /// </summary>
    private static void MoveOut()
    {
        InputCanceler.SetActive(true);
        NetworkManager.MoveOut(NetworkManager.OnSuccess(() =>
        {
            Analyzer.TrackEvent(Analyzer.Category.Menu, "TakeOverCode_Output");
            InputDialog.RestoreInfo(GameManager.player.supportId, NetworkManager.Password, NetworkManager.Expires);
        }), true);
    }
    #endregion //Button

    #region MonoBehaviour

    void Awake()
    {
        InitVolumeSetting();

        var anchorObj = this.gameObject.FindChild("Camera/Anchor");
        var settingGridObj = anchorObj.FindChild("SettingButtonsPanel");

        // Each FindChild looks up a template by its generic name, and the template is then
        // renamed, so the next lookup finds the next unused template. The panel needs at least as
        // many templates of each kind as there are entries of that kind.
        for (var i = 0; i < MenuList.Length; i++)
        {
            var menu = MenuList[i];
            var settingObj = settingGridObj.FindChild(menu.group ? "SettingsNewGroup" : "SettingsNewButton");
            // Menu is a struct, so the object is written into the array element itself; assigning
            // it to the local copy would be lost.
            MenuList[i].go = settingObj;
            settingObj.name = menu.name;
            settingObj.SetLabel("Label", menu.label);
            // Group headers get no click handler.
            if (menu.group == false)
            {
                EventDelegate.Add(settingObj.GetComponent<UIButton>().onClick, ButtonClick);
            }
        }
    }

    void OnEnable()
    {
        MenuHeader.headerIsEnable = false;
        MenuHeader.ShowHeader(true, true);
        MenuHeader.SetHeader("017_MenuLabel_ETC");
        MenuHeader.SetBackButtonDelegate(BackButtonClick);
        BgManager.SetBg(BgManager.CommonBg.topMenu);

        // Visible entries are laid out from y = 200 downward, each shifting the next by its
        // collider height; e.g. heights 60 and 100 place the first three at 200, 140 and 40.
        float setPos = 200;
        foreach (var menu in MenuList)
        {
            // Hidden entries take no space in the layout.
            if (NetworkManager.IsCampaigning() == false && HiddenButtons.Contains(menu.name))
            {
                menu.go.SetActive(false);
            }
            else
            {
                menu.go.transform.localPosition = new Vector3(0, setPos, 0);
                setPos -= menu.go.GetComponent<BoxCollider>().size.y;
            }
        }

        UpdatePanelColorLabel();
        UpdateMovieCaptureSettingLabel();
    }

    /// <summary>
    /// Finds the entry by name and rewrites its Label text to show the current colour setting.
    /// </summary>
    private static void UpdatePanelColorLabel()
    {
        foreach (var menu in MenuList)
        {
            if (menu.name == "Color")
            {
                menu.go.SetLabel("Label", "文字パネル： " + (GameManager.IsColored ? "カラーあり" : "カラーなし"));
                break;
            }
        }
    }

    private static void UpdateMovieCaptureSettingLabel()
    {
        foreach (var menu in MenuList)
        {
            if (menu.name == "MovieCapture")
            {
                menu.go.SetLabel("Label", "動画撮影： " + (SnsPostUtil.containWordInput ? "単語入力を含める" : "単語入力を含めない"));
                break;
            }
        }
    }

    void Update()
    {
        GameManager.SetFont(this);
    }

    #endregion //MonoBehaviour

    /// <summary>
    /// Awake fills in go; group marks a header row that has no action.
    /// </summary>
    private struct Menu
    {
        public string name;
        public string label;
        public bool group;
        public Action action;
        public GameObject go;
    }
}
