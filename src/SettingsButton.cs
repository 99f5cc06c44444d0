/*
 * Passes this object's name to an optional click callback when clicked.
 */
using System;
using UnityEngine;

public class SettingsButton : MonoBehaviour
{
    public Action<string> onClick { get; set; }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(name);
        }
    }
}
