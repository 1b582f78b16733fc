/*
 * Drives a Spine SkeletonAnimation from the player's animation events. It picks one of three
 * skeleton assets by facing direction, mirrors the side view, and maps the state strings to Spine
 * animation names. A charge freeze holds the "Hit1" pose at a set time per direction. The turbo
 * event locks movement, swaps in a turbo animation, and restores the saved asset and name from a
 * coroutine. Each frame it also reapplies custom slot attachments, the time scale, the shader
 * override, the glow colour and this player's colour hole.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Event = Spine.Event;

/// <summary>
/// Class <c>AnimationsSpine</c> uses a SpineAnimation to animate the player sprites
/// </summary>
public class AnimationsSpine : MonoBehaviour
{
    /// <summary>
    /// Both events start with an empty handler, so Invoke needs no null check when nothing has
    /// subscribed.
    /// </summary>
    public event Action<TrackEntry, Event> OnEvent = ((_, _) => { });
    public event Action<TrackEntry> OnEnd = (_) => { };

    /// <summary>
    /// PlayAnimation swaps skeletonDataAsset between these three by direction, and FixedUpdate
    /// compares against them to choose which attachment dictionary to apply.
    /// </summary>
    public SkeletonDataAsset UpAnimation;
    public SkeletonDataAsset DownAnimation;
    public SkeletonDataAsset SideAnimation;
    /// <summary>
    /// When true, the side view is mirrored for Right instead of for Left.
    /// </summary>
    public bool DefaultFlipX;

    // These are optional
    public SkeletonDataAsset TurboAnimationData;
    public string TurboAnimationName;
    [Range(0f, 5f)] public float TurboMovementDisabledTime = 0.7f; // This determines how long the movement should be disabled after starting the Turbo animation
    public bool DisableMovementOnTurbo = true;
    public bool DisableTurboAnimation;

    /// <summary>
    /// Captured when the turbo starts and written back by the turbo coroutine once the turbo clip
    /// has had time to finish.
    /// </summary>
    private SkeletonDataAsset oldAnimationData;
    private string oldAnimationName;
    private Dictionary<Material, Material> shaderOverrideMaterials = new();

    /// <summary>
    /// PlayAnimation compares each request against these and rebuilds the animation only when the
    /// direction or the state differs.
    /// </summary>
    private Direction previousAnimationDir;
    private string previousAnimationState;

    private Player player;
    private PlayerChargeRacketComponent chargeRacket;
    private SkeletonAnimation skeletonAnimation;
    private MeshRenderer renderer;
    private MaterialPropertyBlock props;
    /// <summary>
    /// Used when the player is neither frozen nor charge-frozen. It becomes
    /// Time.timeScale.inverse() when player.TimeUnscaled is set and 1 otherwise.
    /// </summary>
    private float timescale => player.TimeUnscaled ? Time.timeScale.inverse() : 1f;
    /// <summary>
    /// Cleared while a turbo plays so its skeleton keeps its own attachments. The next
    /// PlayAnimation call sets it again.
    /// </summary>
    private bool useCustomAttachments = true;

    public Shader MaterialShaderOverride;
    public MaterialPropertyBlock MaterialPropertiesOverride;
    /// <summary>
    /// Maps slot names to attachment names. The dictionary for the asset currently shown is
    /// reapplied every FixedUpdate.
    /// </summary>
    public Dictionary<string, string> UpAttachments = new(5);
    public Dictionary<string, string> DownAttachments = new(5);
    public Dictionary<string, string> SideAttachments = new(5);

    public bool Frozen;
    /// <summary>
    /// While set, the skeleton's time scale is kept at 0, so the pose chosen in PlayAnimation stays
    /// on screen.
    /// </summary>
    public bool ChargeFrozen;
    private bool canDetectChargeFrozen = true;
    /// <summary>
    /// Seconds into "Hit1" at which the charge-frozen pose is taken for up, down and side facing.
    /// </summary>
    public float ChargeFrozenUpAnimTime;
    public float ChargeFrozenDownAnimTime;
    public float ChargeFrozenSideAnimTime;

    private void Awake()
    {
        player = GetComponent<Player>();
        chargeRacket = player.GetComponent<PlayerChargeRacketComponent>();
        skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        renderer = skeletonAnimation.GetComponent<MeshRenderer>();
        props = new MaterialPropertyBlock();
    }

    private void Start()
    {
        player.OnPlayAnimation += (dir, anim) => PlayAnimation(dir, anim);
        player.OnPlayAnimationForced += PlayAnimationForced;
        player.OnAnimationFreeze += (freeze) => Frozen = freeze;
        player.OnAnimationChargeFreeze += SetChargeFrozen;

        player.OnTurboAnimationStarted += OnTurboAnimationStarted;
        chargeRacket.OnSwingDone += (cr) => canDetectChargeFrozen = true;
    }


    private void FixedUpdate()
    {
        // Attachments are set every physics tick, so they win over any attachment the animation
        // keys on its own.
        if (useCustomAttachments)
        {
            // An asset that matches none of the three, such as the turbo data, falls back to
            // UpAttachments.
            var attachments = UpAttachments;
            if (skeletonAnimation.skeletonDataAsset == UpAnimation)
            {
                attachments = UpAttachments;
            }
            else if (skeletonAnimation.skeletonDataAsset == DownAnimation)
            {
                attachments = DownAttachments;
            }
            else if (skeletonAnimation.skeletonDataAsset == SideAnimation)
            {
                attachments = SideAttachments;
            }

            foreach (var kvp in attachments)
            {
                skeletonAnimation.Skeleton.SetAttachment(kvp.Key, kvp.Value);
            }
        }

        // Checked every tick, so the frozen pose that PlayAnimation sets with time scale 0 is held
        // until both flags clear.
        skeletonAnimation.timeScale = Frozen || ChargeFrozen ? 0 : timescale;

        // Only during the hit state: the charge freeze ends as soon as the racket stops charging,
        // and releasing Action1 clears canDetectChargeFrozen.
        if (previousAnimationState == "Hit")
        {
            if (!chargeRacket.Charging)
            {
                ChargeFrozen = false;
            }

            if (player.InputDevice != null && !player.InputDevice.Action1.IsPressed)
            {
                canDetectChargeFrozen = false;
            }
        }
    }

    /// <summary>
    /// Function <c>Update</c> applies the material shader override and updates the glow and the color holes
    /// </summary>
    private void Update()
    {
        // Override the shader if needed
        if (MaterialShaderOverride)
        {
            // One copy per shared material is cached, so switching assets reuses earlier copies
            // instead of creating a new material each frame.
            if (!shaderOverrideMaterials.ContainsKey(renderer.sharedMaterial))
            {
                shaderOverrideMaterials[renderer.sharedMaterial] = new Material(renderer.sharedMaterial) { shader = MaterialShaderOverride };
            }
            skeletonAnimation.CustomMaterialOverride[renderer.sharedMaterial] = shaderOverrideMaterials[renderer.sharedMaterial];
            renderer.SetPropertyBlock(MaterialPropertiesOverride);
        }
        else
        {
            skeletonAnimation.CustomMaterialOverride.Clear();
        }

        // Update the glow
        var col = player.GlowAmount > 1f ? Color.Lerp(player.GlowColor, Color.white, player.GlowAmount - 1f) : player.GlowColor * player.GlowAmount;
        // The existing block is read first, so setting _Glow keeps any other properties already on
        // the renderer.
        renderer.GetPropertyBlock(props);
        props.SetColor("_Glow", col);
        renderer.SetPropertyBlock(props);

        // Update the color holes
        if (!player.IsMirrorSentry)
        {
            // Holes is indexed from Id - 1, so player Ids start at 1. The slot holds this player's
            // position only while the turbo movement lock is active and is null otherwise.
            Manager<ColorHoleManager>.Inst.Holes[player.Id - 1] = player.MovementDisableRequests.Contains(this) ? transform.position : null;
        }
    }

    private void SetChargeFrozen(bool chargeFrozen)
    {
        ChargeFrozen = chargeFrozen;

        // Re-play the animation if it froze during a hit recovery animation
        if (ChargeFrozen)
        {
            // The "Hit" replay is forced even if Hit was already the previous state, so the pose
            // jumps to the per-direction freeze time.
            canDetectChargeFrozen = false;
            PlayAnimation(previousAnimationDir, "Hit", true);
        }
    }

    // This method forcefully plays the animation without checking for the previous animation state
    private void PlayAnimationForced(Direction animationDir, string animationState)
    {
        // The reset comes first so the played animation starts from its first frame even if the
        // direction and state match the previous request.
        AnimationReset();
        PlayAnimation(animationDir, animationState);
    }

    private void PlayAnimation(Direction animationDir, string animationState, bool forceChargeFrozenUpdate = false)
    {
        // Requests made while Frozen are dropped, and previousAnimationDir and
        // previousAnimationState keep their old values.
        if (Frozen) { return; }

        bool changedAnimation = false;
        // Repeated requests for the same direction and state leave the running animation alone, so
        // a loop is not restarted every time the player sends it.
        if (animationDir != previousAnimationDir || animationState != previousAnimationState)
        {
            var animData = skeletonAnimation.skeletonDataAsset;
            // Direction.None leaves the current asset in place.
            if (animationDir == Direction.Up)
                animData = UpAnimation;
            else if (animationDir == Direction.Down)
                animData = DownAnimation;
            else if (animationDir == Direction.Left || animationDir == Direction.Right)
                animData = SideAnimation;

            // A new asset needs a valid animation name and fresh callbacks, so it is set to Idle
            // and reset before the state is applied.
            if (animData != skeletonAnimation.skeletonDataAsset)
            {
                skeletonAnimation.skeletonDataAsset = animData;
                skeletonAnimation.AnimationName = "Idle";

                AnimationReset();
            }

            // The x scale becomes -1 when DefaultFlipX differs from facing left. For example,
            // DefaultFlipX false with Left gives -1, and DefaultFlipX true with Right gives -1.
            skeletonAnimation.transform.localScale = new Vector3((DefaultFlipX != (animationDir == Direction.Left)) ? -1 : 1, 1, 1);
            // A state other than these four keeps whatever AnimationName is already set. "Hit" is
            // the only one that doesn't loop, and it maps to "Hit1".
            if (animationState == "Run")
            {
                skeletonAnimation.loop = true;
                skeletonAnimation.AnimationName = "Run";
            }
            else if (animationState == "Idle")
            {
                skeletonAnimation.loop = true;
                skeletonAnimation.AnimationName = "Idle";
            }
            else if (animationState == "Hit")
            {
                skeletonAnimation.loop = false;
                skeletonAnimation.AnimationName = "Hit1";
            }
            else if (animationState == "Special")
            {
                skeletonAnimation.loop = true;
                skeletonAnimation.AnimationName = "Special";
            }

            if (animationDir != previousAnimationDir || animationState != previousAnimationState)
            {
                // Marks the change so the charge-freeze branch below rebuilds the pose for the new
                // direction.
                changedAnimation = true;
                AnimationReset();
            }

            previousAnimationDir = animationDir;
            previousAnimationState = animationState;
        }

        // The pose is rebuilt only on a change or a forced update, so repeated identical requests
        // don't step the frozen animation again.
        if ((forceChargeFrozenUpdate || changedAnimation) && ChargeFrozen)
        {
            // Show the animation at a specific frame
            AnimationReset();
            skeletonAnimation.loop = false;
            skeletonAnimation.AnimationName = "Hit1";

            float frozenAnimTime = 0f;
            switch (animationDir)
            {
                case Direction.Up: frozenAnimTime = ChargeFrozenUpAnimTime; break;
                case Direction.Down: frozenAnimTime = ChargeFrozenDownAnimTime; break;
                case Direction.Left:
                case Direction.Right: frozenAnimTime = ChargeFrozenSideAnimTime; break;
            }
            // Advancing once at time scale 1 by the stored time places the pose. For example,
            // ChargeFrozenSideAnimTime 0.25 shows "Hit1" at 0.25 s. Setting the time scale back to
            // 0 then holds it.
            skeletonAnimation.timeScale = 1f;
            skeletonAnimation.Update(frozenAnimTime);

            skeletonAnimation.timeScale = 0f;

            // Force code to think we're in "Hit" state
            previousAnimationState = "Hit";
        }
        // Turns attachments back on after a turbo turned them off, since every request ends here.
        useCustomAttachments = true;
    }

    // This method resets the animation and sets all the necessary callbacks (weirdly, they get reset when the animator hits 'Idle')
    private void AnimationReset()
    {
        // Every change of asset or animation goes through here, so the three handlers are added
        // again after each Reset.
        skeletonAnimation.Reset();
        skeletonAnimation.state.Event += AnimationOnEvent;
        skeletonAnimation.state.End += AnimationOnEnd;
        // Both End and Complete forward to OnEnd, so listeners may hear about one non-looping clip
        // more than once.
        skeletonAnimation.state.Complete += AnimationOnEnd;
    }

    private void AnimationOnEvent(TrackEntry trackEntry, Event e)
    {
        OnEvent.Invoke(trackEntry, e);
    }

    private void AnimationOnEnd(TrackEntry trackEntry)
    {
        OnEnd.Invoke(trackEntry);
    }

    /// <summary>
    /// Function <c>OnTurboAnimationStarted</c> disables movement and plays the animation if it's implemented
    /// </summary>
    private void OnTurboAnimationStarted()
    {
        // With the turbo animation disabled, the event is ignored completely, including the
        // movement lock.
        if (DisableTurboAnimation) { return; }

        if (DisableMovementOnTurbo)
        {
            player.MovementDisableRequests.Add(this);
        }

        // The scale is reset to 1 so the turbo animation plays unmirrored whatever the facing.
        useCustomAttachments = false;
        skeletonAnimation.transform.localScale = new Vector3(1, 1, 1);

        float animTime = 0f;
        // Saved before any swap, so the coroutine can return to the exact asset and animation that
        // were showing.
        oldAnimationData = skeletonAnimation.skeletonDataAsset;
        oldAnimationName = skeletonAnimation.AnimationName;
        if (!string.IsNullOrEmpty(TurboAnimationName))
        {
            // Without separate turbo data, the name is looked up in the current asset's skeleton.
            if (TurboAnimationData != null)
            {
                skeletonAnimation.skeletonDataAsset = TurboAnimationData;
                AnimationReset();
                skeletonAnimation.loop = false;
            }

            // If the name isn't in the skeleton, animTime stays 0 and the current animation keeps
            // playing.
            var anim = skeletonAnimation.state.Data.skeletonData.FindAnimation(TurboAnimationName);
            if (anim != null)
            {
                skeletonAnimation.AnimationName = TurboAnimationName;
                animTime = anim.Duration;
            }
        }

        // For example, a 0.7 s lock and a 1.5 s turbo clip give movement back at 0.7 s and the old
        // animation at 1.5 s.
        StartCoroutine(SetMovementEnabledAndPlayAnimAfterDifferentDelays(TurboMovementDisabledTime, animTime));
    }

    private IEnumerator SetMovementEnabledAndPlayAnimAfterDifferentDelays(float movementEnabledDelay, float playAnimDelay)
    {
        yield return new WaitForSeconds(movementEnabledDelay);

        if (DisableMovementOnTurbo)
        {
            player.MovementDisableRequests.Remove(this);
        }

        // The second wait is measured from the first, so the restore happens playAnimDelay seconds
        // after the turbo began.
        yield return new WaitForSeconds(playAnimDelay - movementEnabledDelay);

        // Looping is forced on, since the saved animation is assumed to be a looping state.
        skeletonAnimation.skeletonDataAsset = oldAnimationData;
        skeletonAnimation.loop = true;
        skeletonAnimation.AnimationName = oldAnimationName;
        AnimationReset();

        // Clearing the previous direction and state makes the next PlayAnimation count as a change
        // and reapply the direction, flip and state.
        previousAnimationDir = Direction.None;
        previousAnimationState = null;
    }
}
