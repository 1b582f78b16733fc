/*
 * Animates the player with three baked Unity Animator prefabs, one per facing, instead of a live
 * Spine skeleton. Start instantiates each prefab under the "AnimBaked" child and keeps its "root"
 * object and Animator. PlayAnimation activates only the root that matches the direction and plays
 * Run, Idle or Hit1 on that animator. The turbo event plays the turbo state on the current
 * animator and holds a movement lock. A coroutine then lifts the lock and puts the earlier state
 * back.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class <c>AnimationsSpineBaked</c> uses a baked Unity Animation to animate the player sprites
/// </summary>
public class AnimationsSpineBaked : MonoBehaviour
{
    public UnityEngine.GameObject UpAnimationPrefab;
    public UnityEngine.GameObject DownAnimationPrefab;
    public UnityEngine.GameObject SideAnimationPrefab;
    /// <summary>
    /// Instances created in Start. All three stay alive, and only their "root" children are toggled
    /// to show one view.
    /// </summary>
    private UnityEngine.GameObject upAnimation;
    private UnityEngine.GameObject downAnimation;
    private UnityEngine.GameObject sideAnimation;
    private UnityEngine.GameObject upAnimationRoot;
    private UnityEngine.GameObject downAnimationRoot;
    private UnityEngine.GameObject sideAnimationRoot;
    private UnityEngine.Animator upAnimator;
    private UnityEngine.Animator downAnimator;
    private UnityEngine.Animator sideAnimator;

    public string TurboAnimationName; // This is optional
    [Range(0f, 2f)] public float TurboMovementDisabledTime = 0.3f; // This determines how long the movement should be disabled after starting the Turbo animation
    public bool DisableMovementOnTurbo = true;

    private Player player;
    /// <summary>
    /// Set by PlayAnimation, so a turbo can only play after at least one animation request has
    /// picked an animator.
    /// </summary>
    private UnityEngine.Animator currentAnimator;
    /// <summary>
    /// Keeps its last value when the state is none of Run, Idle or Hit, so the previous state is
    /// played again on the newly chosen animator.
    /// </summary>
    private string currentAnimation;

    private void Start()
    {
        player = GetComponent<Player>();
        player.OnPlayAnimation += PlayAnimation;
        player.OnTurboAnimationStarted += OnTurboAnimationStarted;

        // Every prefab needs a child named "root" and an Animator on its top object, or the
        // lookups in this method fail.
        var animBone = this.transform.Find("AnimBaked");
        upAnimation = UnityEngine.Object.Instantiate(UpAnimationPrefab);
        upAnimation.transform.parent = animBone;
        upAnimation.transform.localPosition = UnityEngine.Vector3.zero;
        upAnimationRoot = upAnimation.transform.Find("root").gameObject;
        upAnimator = upAnimation.GetComponent<UnityEngine.Animator>();

        downAnimation = UnityEngine.Object.Instantiate(DownAnimationPrefab);
        downAnimation.transform.parent = animBone;
        downAnimation.transform.localPosition = UnityEngine.Vector3.zero;
        downAnimationRoot = downAnimation.transform.Find("root").gameObject;
        downAnimator = downAnimation.GetComponent<UnityEngine.Animator>();

        sideAnimation = UnityEngine.Object.Instantiate(SideAnimationPrefab);
        sideAnimation.transform.parent = animBone;
        sideAnimation.transform.localPosition = UnityEngine.Vector3.zero;
        sideAnimationRoot = sideAnimation.transform.Find("root").gameObject;
        sideAnimator = sideAnimation.GetComponent<UnityEngine.Animator>();
    }

    private void Update()
    {
    }

    private void PlayAnimation(Direction animationDir, string animationState)
    {
        // Built as state plus direction, for example "RunLeft". The checks below search this
        // combined string, with Up tested first.
        string animationName = animationState + animationDir;

        // All roots are hidden first, so only the root picked below is visible afterwards.
        upAnimationRoot.SetActive(false);
        downAnimationRoot.SetActive(false);
        sideAnimationRoot.SetActive(false);

        if (animationName.Contains("Up"))
        {
            currentAnimator = upAnimator;
            upAnimationRoot.SetActive(true);
        }
        else if (animationName.Contains("Down"))
        {
            currentAnimator = downAnimator;
            downAnimationRoot.SetActive(true);
        }
        else if (animationName.Contains("Left") || animationName.Contains("Right"))
        {
            currentAnimator = sideAnimator;
            sideAnimationRoot.SetActive(true);
        }

        // Only Left mirrors. Right and the up and down views keep a scale of 1.
        currentAnimator.gameObject.transform.localScale = new UnityEngine.Vector3(animationName.Contains("Left") ? -1 : 1, 1, 1);

        if (animationName.Contains("Run"))
        {
            currentAnimation = "Run";
        }
        else if (animationName.Contains("Idle"))
        {
            currentAnimation = "Idle";
        }
        else if (animationName.Contains("Hit"))
        {
            currentAnimation = "Hit1";
        }

        currentAnimator.Play(currentAnimation);
    }

    private void OnTurboAnimationStarted()
    {
        // The hash of the running state is taken before the turbo replaces it, so the coroutine
        // can return to it.
        int oldAnimHash = currentAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
        float turboAnimationLength = 0f;

        if (DisableMovementOnTurbo)
        {
            // The component itself is the lock key, so Remove in the coroutine lifts exactly this
            // request.
            player.MovementDisableRequests.Add(this);
        }

        if (!string.IsNullOrEmpty(TurboAnimationName))
        {
            currentAnimator.Play(TurboAnimationName);
            // Play switches the state at the next animator update; updating now makes the clip
            // info read below the turbo's.
            currentAnimator.Update(0f);
            turboAnimationLength = currentAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length;
        }

        // For example, 0.3 and a 1.0 s clip give movement back at 0.3 s and the old state at 1.0
        // s. Without a turbo name, the length stays 0.
        StartCoroutine(SetMovementEnabledAndPlayAnimAfterDifferentDelays(TurboMovementDisabledTime, turboAnimationLength, oldAnimHash));
    }

    private IEnumerator SetMovementEnabledAndPlayAnimAfterDifferentDelays(float movementEnabledDelay, float playAnimDelay, int oldAnimHash)
    {
        yield return new UnityEngine.WaitForSeconds(movementEnabledDelay);

        if (DisableMovementOnTurbo)
        {
            player.MovementDisableRequests.Remove(this);
        }

        yield return new UnityEngine.WaitForSeconds(playAnimDelay - movementEnabledDelay);

        // The saved state is played on whichever animator is current when the wait ends, unless an
        // animation played since has replaced the turbo.
        if (currentAnimator.GetCurrentAnimatorStateInfo(0).IsName(TurboAnimationName))
            currentAnimator.Play(oldAnimHash);
    }
}
