/*
 * Debug overlay that writes the battle ratio and FPS into a label on every frame. Init has to run
 * before Update shows anything.
 */
using UnityEngine;

public class _DebugInfo : MonoBehaviour
{
    private static UILabel label;
    private static bool isStarted;
    private static bool isActive = true;

    public static void Init()
    {
        // A host name containing "prod" deactivates the overlay object and leaves isStarted false,
        // so Update does nothing.
        if (!NetworkManager.GetConnectingHost().Contains("prod"))
        {
            label = GameObject.Find("_DebugInfo/Root/Label").GetComponent<UILabel>();
            isStarted = true;
        }
        else
        {
            GameObject go = GameObject.Find("_DebugInfo");
            if (go != null)
            {
                go.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (isStarted)
        {
            string text = string.Empty;
            text += GetRatio();
            text += "----------------------\n";
            text += GetFPS();
            // While switched off, the text is still built but the label is cleared.
            label.text = isActive ? text : string.Empty;
        }
    }

    string GetRatio()
    {
        return string.Format("Battle Ratio: {0}\n", GameManager.playerVs.Ratio.ToString());
    }

    string GetFPS()
    {
        // The rate is computed from the last frame only; a delta of 0.02 seconds shows 50.00.
        return string.Format("FPS: {0:F2}\n", 1f / Time.deltaTime);
    }

    string GetTotalMem()
    {
        // バイト単位をメガバイト単位に変換します.
        const float TO_MB_SIZE = 1000000.0f;
        // Passing true makes the garbage collector run before the measurement, and 1,000,000 bytes
        // count as one MB.
        return string.Format("Memory: {0:F2}MB\n", (int)System.GC.GetTotalMemory(true) / TO_MB_SIZE);
    }

    public static void SwitchActive()
    {
        isActive = !isActive;
    }
}
