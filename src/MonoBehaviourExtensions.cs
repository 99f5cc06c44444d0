/*
 * Extension method that runs an action once, after a delay in seconds, through a coroutine on the
 * given MonoBehaviour.
 */
using System;
using System.Collections;
using UnityEngine;


static class MonoBehaviourExtensions
{
    public static void DelayAction(this MonoBehaviour mb, float delay, Action action)
    {
        mb.StartCoroutine(DoDelayAction(delay, action));
    }

    private static IEnumerator DoDelayAction(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
}
