/*
 * Runs the title screen: on enable it loads the title image, restores audio volumes, hides the
 * start button and support info, and starts a warning timer. The warning becomes skippable after
 * one second and closes by itself five seconds later; closing it starts ShowBoot, which reveals
 * the version, support ID and a blinking start button, and only then lets a tap move on. isActive
 * blocks input while the cache is cleared, and the other buttons open the data transfer, support
 * mail and cache clearing flows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boot : MonoBehaviour
{
    private const string APP_VERSION = "Ver.2.4.0.1";
    /**
     * Holds the state value of transiting(tapped).
     */
    [SerializeField]
    private bool canTransit;

    /**
     * Holds the state value of showing warning.
     */
    [SerializeField]
    private bool canSkipWarning;

    [SerializeField]
    private bool isActive;
    private GameObject startButton, supportInfos;
    private TweenAlpha ta;

    private void OnDisable()
    {
        //返還時にBootの背景をアンロード
        var texBG = gameObject.GetComponent<UITexture>("Camera/Anchor/BootPanel/BG");
        // Releases the texture loaded in OnEnable when leaving this screen.
        DrawUtil.UnloadCoveredTexture(texBG);
    }

    private void OnEnable()
    {
        // ゲーム中断後に再開遷移した場合を想定して、Ts分岐せず常にスピードは1倍に戻す
        Time.timeScale = 1;

        var texBG = gameObject.GetComponent<UITexture>("Camera/Anchor/BootPanel/BG");
        DrawUtil.LoadCoveredTexture(texBG, "112_TitleImage_v200");
        
        Settings.LoadBgmVolume();
        Settings.LoadSeVolume();

        startButton = GameObject.Find("StartButton");
        startButton.SetActive(false);
        supportInfos = GameObject.Find("SupportInfos");
        supportInfos.SetActive(false);
        canTransit = false;
        canSkipWarning = false;

        StartCoroutine(ShowWarning());
    }

    private void ShowAppVersion()
    {
        var labelAppVersion = GameObject.Find("AppVersion");
        DrawUtil.Show(labelAppVersion);
        labelAppVersion.GetComponent<UILabel>().text = APP_VERSION;
    }

    private void ShowSupportInfos()
    {
        // サポートIDが存在する場合に、サポートIDを表示する
        var isValid = !string.IsNullOrEmpty(GameManager.player.uid) && !string.IsNullOrEmpty(GameManager.player.supportId);
        if (isValid)
        {
            supportInfos.SetActive(true);
            DrawUtil.SetLabel(supportInfos, "SupportId", "サポートID：" + GameManager.player.supportId);
        }
    }

    private void HideWarning()
    {
        // canSkipWarning is cleared first, so the warning closes and ShowBoot starts once even if
        // a tap and the timer both arrive.
        if (canSkipWarning)
        {
            canSkipWarning = false;
            var warningPanel = GameObject.Find("WarningPanel");
            TweenAlpha.Begin(warningPanel, 0.2f, 0f);

            StartCoroutine(ShowBoot());
        }
    }

    IEnumerator ShowWarning()
    {
        yield return new WaitForSeconds(1f);
        canSkipWarning = true;

        // Forces the warning closed if no tap skipped it.
        yield return new WaitForSeconds(5f);
        HideWarning();
    }

    IEnumerator ShowBoot()
    {
        ShowAppVersion();
        ShowSupportInfos();

        yield return new WaitForSeconds(0.2f);

        GameManager.PlaySFX("Sys_Men01_016");

        yield return new WaitForSeconds(0.5f);

        startButton.SetActive(true);
        ta = TweenAlpha.Begin(startButton, 0.5f, 0f);
        ta.style = UITweener.Style.PingPong;
        // Taps move on only from here; until then OnClick just tries to close the warning.
        canTransit = true;
    }

    public void ButtonClick()
    {
        // Ignored while DeleteCache runs.
        if (isActive) return;
        switch (UIButton.current.name)
        {
            case "RestoreInfoButton":
                MessageDialog.Open("dlgPlayDataPassword", MoveOut);
                break;
            case "SupportButton":
                ServerMessageUtil.ShowSupportMail();
                break;
            case "CleanCache":
                MessageDialog.TwoButton("キャッシュ削除", "キャッシュを削除して、必要なデータを再度ダウンロードします。\n\nよろしいですか？", "削除する",
                    "キャンセル", () => StartCoroutine(DeleteCache()));
                break;
        }
    }

    private IEnumerator DeleteCache()
    {
        isActive = true;
        LoadingIcon.SetMasking(true);
        LoadingIcon.Show();
        yield return new WaitForSeconds(0.5f);
        // Both caches are cleared between short waits while the masking loading icon blocks the
        // screen.
        Dictionary.Uninitialize(true);
        ResourceManager.ResourcesAllClear(true);
        yield return new WaitForSeconds(0.5f);
        LoadingIcon.Hide();
        LoadingIcon.SetMasking(false);
        isActive = false;
    }

    private void MoveOut()
    {
        InputCanceler.SetActive(true);
        NetworkManager.MoveOut(NetworkManager.OnSuccess(() =>
        {
            Analyzer.TrackEvent(Analyzer.Category.Menu, "TakeOverCode_Output");
            // Shown only after the server call succeeds, with the support ID and NetworkManager's
            // password and expiry.
            InputDialog.RestoreInfo(GameManager.player.supportId, NetworkManager.Password, NetworkManager.Expires);
        }));
    }

    // Touch event
    public void OnClick()
    {
        if (isActive) return;
        // アプリケーション起動時に発見した警告を回収
        HideWarning();
        if (canTransit)
        {
            StartCoroutine("GoToStartUp");
            GameManager.PlaySFX("se_sys_kettei01");
            // Cleared so repeated taps cannot start the transition twice.
            canTransit = false;
        }
    }

    IEnumerator GoToStartUp()
    {
        // Speeds up the start button's blink while input is blocked for 0.8 seconds before the
        // scene change.
        ta.duration = 0.04f;
        InputCanceler.SetActive(0.8f);
        yield return new WaitForSeconds(0.8f);
        DrawUtil.FadeOut(GameObject.Find("AppVersion"));
        SceneManager.Transit("VGoToStartUp");
        InputCanceler.SetActiveInTransit();
    }

    void InitCustomAd()
    {
    }
}
