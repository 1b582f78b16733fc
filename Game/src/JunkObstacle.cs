/*
 * Cycles an obstacle between an off phase and an on phase, with both timers synced over the
 * network. While it is off, OffTime counts up to OffDuration. At that point the on phase begins:
 * an orb may spawn, and the on animation and sound play. While it is on, the collider is enabled
 * and the Z offset is switched, and OnTime counts down to zero before the off animation and sound
 * play.
 */
using Mirror;
using UnityEngine;

public class JunkObstacle : NetworkBehaviour {
    [SyncVar]
    public float OffTime;
    public float NetworkOffTime { get => OffTime; set => OffTime = value; }
    public AnimationClip OffAnimation;
    [SplitRange(0f, 5f, 30f)]
    public float OffDuration = 2f;
    public float OffZOffset = 1000f;
    public string OffSound;
    [SyncVar]
    public float OnTime;
    public float NetworkOnTime { get => OnTime; set => OnTime = value; }
    public AnimationClip OnAnimation;
    [SplitRange(0f, 5f, 30f)]
    public float OnDuration = 2f;
    public float OnZOffset = 0f;
    public string OnSound;
    Collider2D collider;
    Animator animator;
    SpecialOrbEmitter emitter;
    ZManaged zManaged;

    void Start() {
        collider = GetComponent<Collider2D>();
        emitter = GetComponent<SpecialOrbEmitter>();
        zManaged = GetComponent<ZManaged>();
        if (collider) {
            collider.enabled = false;
        }
        // A zero OnZOffset means the ZManaged's own starting offset is used as the on value.
        if (zManaged && OnZOffset == 0f) {
            OnZOffset = zManaged.YOffset;
        }
        animator = GetComponent<Animator>();
        animator.PlayFromBeginning(OffAnimation.name);
    }

    void Update() {
        if (OnTime <= 0) {
            NetworkOffTime = OffTime + Time.deltaTime;
            if (OffTime >= OffDuration) {
                // Subtracting keeps the overshoot. With a duration of 2 and an OffTime of 2.03,
                // the next off phase starts at 0.03.
                NetworkOffTime = OffTime - OffDuration;
                // OnTime is zero or below here, so any negative leftover shortens the coming on
                // phase.
                NetworkOnTime = OnTime + OnDuration;
                if (emitter) {
                    emitter.SpawnSpecialOrb();
                }
                animator.PlayFromBeginning(OnAnimation.name);
                Manager<AudioManager>.Inst.Play(OnSound);
            }
            if (collider) {
                collider.enabled = false;
            }
            if (zManaged) {
                zManaged.YOffset = OffZOffset;
            }
        }
        // This is checked separately rather than as an else, so a phase that turns on this frame
        // enables its collider in the same frame.
        if (OnTime > 0) {
            if (collider) {
                collider.enabled = true;
            }
            if (zManaged) {
                zManaged.YOffset = OnZOffset;
            }
            NetworkOnTime = OnTime - Time.deltaTime;
            if (OnTime <= 0) {
                animator.PlayFromBeginning(OffAnimation.name);
                Manager<AudioManager>.Inst.Play(OffSound);
            }
        }
    }
}
