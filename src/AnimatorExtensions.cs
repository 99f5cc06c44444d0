/*
 * Queries an Animator's current state on one layer, layer 0 by default. A state counts as finished
 * only when no transition is running and its normalized time has reached 1, and the named overload
 * also requires the state to match.
 */
using UnityEngine;

internal static class AnimatorExtensions
{
	public static bool IsCurrentAnim(this Animator animator, string animName, int layerIndex = 0)
	{
		return animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(animName);
	}

	public static bool IsLoop(this Animator animator, int layerIndex = 0)
	{
		return animator.GetCurrentAnimatorStateInfo(layerIndex).loop;
	}

	public static bool IsFinishedAnim(this Animator animator, int layerIndex = 0)
	{
		return !animator.IsInTransition(layerIndex) && animator.GetCurrentAnimatorStateInfo(layerIndex).normalizedTime >= 1f;
	}

	public static bool IsFinishedAnim(this Animator animator, string animName, int layerIndex = 0)
	{
		return !animator.IsInTransition(layerIndex) && animator.IsCurrentAnim(animName, layerIndex) && animator.GetCurrentAnimatorStateInfo(layerIndex).normalizedTime >= 1f;
	}
}
