/*
 * Ends the app: requests quit, freezes game time, logs it and routes back to the boot scene.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class BootUtil : MonoBehaviour
{
    public static void AppExit()
    {
        Application.Quit();

        Time.timeScale = 0;
        Debug.LogError("App Exit");

        // BootSceneへ遷移する
        SceneManager.GoToBoot();
    }

    [DllImport("WebView", EntryPoint = "_ExitApplication")]
    private static extern void _ExitApplication();
}
