/*
 * Schedules actions to run after a delay in seconds or after a number of frames, and offers small
 * string helpers. Each public overload only starts the matching private coroutine, either through
 * GameManager.StartCoroutine or on a caller-supplied MonoBehaviour. That coroutine waits, then
 * invokes the action once.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class Util
{
    public static void DelayAction(float delay, Action action)
    {
        GameManager.StartCoroutine(DoDelayAction(delay, action));
    }

    public static void DelayAction(MonoBehaviour mb, float delay, Action action)
    {
        mb.StartCoroutine(DoDelayAction(delay, action));
    }

    private static IEnumerator DoDelayAction(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    public static void DelayActionAfterFrames(int frames, Action action)
    {
        GameManager.StartCoroutine(DoDelayActionAfterFrames(frames, action));
    }

    public static void DelayActionAfterFrames(MonoBehaviour mb, int frames, Action action)
    {
        mb.StartCoroutine(DoDelayActionAfterFrames(frames, action));
    }

    private static IEnumerator DoDelayActionAfterFrames(int frames, Action action)
    {
       // Each yield null waits one frame, so frames = 3 runs the action three frames later; zero
       // or negative frames runs it at once, inside the StartCoroutine call.
       while (frames > 0) {
            yield return null;
            frames--;
        }
        action();
    }

    public static void DelayActionAfterFrames(int frames, Action<Dictionary<string, string>> action, Dictionary<string, string> param = null)
    {
        GameManager.StartCoroutine(DoDelayActionAfterFrames(frames, action, param));
    }

    public static void DelayActionAfterFrames(MonoBehaviour mb, int frames, Action<Dictionary<string, string>> action, Dictionary<string, string> param = null)
    {
        mb.StartCoroutine(DoDelayActionAfterFrames(frames, action, param));
    }

    /// <summary>
    /// Counts frames like the parameterless version, then passes param to the action, null if none
    /// was given.
    /// </summary>
    private static IEnumerator DoDelayActionAfterFrames(int frames, Action<Dictionary<string, string>> action, Dictionary<string, string> param = null)
    {
        while (frames > 0) {
            yield return null;
            frames--;
        }
        action(param);
    }


    public static class String
    {
        public static string ReplaceCR(string text)
        {
            // Turns the two-character sequence backslash plus n into a real newline.
            return text.Replace("\\n", "\n");
        }

        public static string RemoveCR(string text)
        {
            return text.Replace("\n", string.Empty);
        }

        public static string ColoredText(string colorString, string text)
        {
            // Wraps text in colour tags, so ("ff0000", "Hi") gives "[ff0000]Hi[-]"; a null or
            // empty colour returns the text unchanged.
            return string.IsNullOrEmpty(colorString) ? text : string.Format("[{0}]{1}[-]", colorString, text);
        }
    }
}
