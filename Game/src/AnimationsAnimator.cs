using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class <c>AnimationsAnimator</c> uses an Animator to animate the player sprites
/// </summary>
public class AnimationsAnimator : MonoBehaviour
{
    public string TurboAnimationName;
    [Range(0f, 2f)] public float TurboMovementDisabledTime = 0.3f; // This determines how long the movement should be disabled after starting the Turbo animation
    public bool DisableMovementOnTurbo = true;

    public bool Frozen;

    private Player player;
    private Animator animator;
    private SpriteRenderer[] allAnimBones;

    private void Start()
    {
        player = GetComponent<Player>();
        player.OnPlayAnimation += PlayAnimation;
        player.OnAnimationFreeze += AnimationFreeze;
        player.OnTurboAnimationStarted += OnTurboAnimationStarted;

        animator = GetComponentInChildren<Animator>();
        allAnimBones = animator.GetComponentsInChildren<SpriteRenderer>();
    }

    private void Update()
    {
        animator.speed = Frozen ? 0 : 1;
    }

    private void PlayAnimation(Direction animationDir, string animationState)
    {
        // The name is built as state then direction, e.g. "Run" + Left gives "RunLeft". While
        // frozen the request is dropped, not queued.
        string animationName = animationState + animationDir;
        if (Frozen) { return; }

        // Left is drawn by mirroring the side clips, so "RunLeft" plays "RunSide" at x scale -1
        // and "RunRight" plays "RunSide" at x scale 1.
        animator.transform.localScale = animationName.Contains("Left") ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);
        animationName = animationName.Replace("Left", "Side");
        animationName = animationName.Replace("Right", "Side");
        // A mirror sentry never plays Run; it shows Idle in the same direction instead.
        if (player.IsMirrorSentry)
        {
            animationName = animationName.Replace("Run", "Idle");
        }

        animator.Play(animationName);
    }

    private void AnimationFreeze(bool freeze)
    {
        Frozen = freeze;
    }

    private void OnTurboAnimationStarted()
    {
        // The state before the turbo is captured so it can be played again when the turbo clip
        // ends.
        int oldAnimHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
        float turboAnimationLength = 0f;

        if (DisableMovementOnTurbo)
        {
            player.MovementDisableRequests.Add(this);
        }

        if (!string.IsNullOrEmpty(TurboAnimationName))
        {
            animator.Play(TurboAnimationName);
            // Play switches the state at the next animator update; updating now makes the clip
            // info read below the turbo's.
            animator.Update(0f);
            turboAnimationLength = animator.GetCurrentAnimatorClipInfo(0)[0].clip.length;
        }
        // Movement returns after TurboMovementDisabledTime and the old state after the clip
        // length, if the turbo still plays then. For example, 0.3 and 1.0 give movement at 0.3 s
        // and the old state at 1.0 s. With no TurboAnimationName the length stays 0.
        StartCoroutine(SetMovementEnabledAndPlayAnimAfterDifferentDelays(TurboMovementDisabledTime, turboAnimationLength, oldAnimHash));
    }

    private IEnumerator SetMovementEnabledAndPlayAnimAfterDifferentDelays(float movementEnabledDelay, float playAnimDelay, int animHash)
    {
        yield return new WaitForSeconds(movementEnabledDelay);

        if (DisableMovementOnTurbo)
        {
            player.MovementDisableRequests.Remove(this);
        }

        yield return new WaitForSeconds(playAnimDelay - movementEnabledDelay);

        // An animation played since has replaced the turbo, so the old state is not brought back.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName(TurboAnimationName))
            animator.Play(animHash);
    }
}
