/*
 * Adds a Reset extension to SkeletonAnimation, which reinitialises it through Initialize(true).
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public static class SkeletonAnimationExtensions
{
	public static void Reset(this SkeletonAnimation anim)
	{
		anim.Initialize(true);
	}
}
