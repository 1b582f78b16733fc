/*
 * Toggles an obstacle between an off phase and an on phase every frame, swapping its sprite,
 * collider state and ZManaged Y offset. OffTime counts up while OnTime is zero or less. When
 * OffTime reaches OffDuration, the overflow is kept and OnTime is loaded with OnDuration, an orb
 * burst is requested and the on sound plays. OnTime then counts down, and crossing zero plays the
 * off sound.
 */
using Mirror;
using UnityEngine;

public class JunkObstacleSimple : NetworkBehaviour
{
    [SplitRange(0f, 5f, 30f)]
    public float OffDuration = 2f;
    [SyncVar]
    public float OffTime;
    public Sprite OffSprite;
    public float OffZOffset = 1000f;
    public string OffSound;
    [SplitRange(0f, 5f, 30f)]
    public float OnDuration = 2f;
    [SyncVar]
    public float OnTime;
    public Sprite OnSprite;
    public float OnZOffset;
    public string OnSound;

    private Collider2D collider;
    private SpriteRenderer sprite;
    private SpecialOrbEmitter emitter;
    private ZManaged zManaged;

    private void Start()
    {
        collider = GetComponent<Collider2D>();
        sprite = GetComponent<SpriteRenderer>();
        emitter = GetComponent<SpecialOrbEmitter>();
        zManaged = GetComponent<ZManaged>();

        if (collider) collider.enabled = false;
        // Left at 0, OnZOffset takes the current ZManaged offset, so the on phase restores the
        // starting depth.
        if (zManaged && OnZOffset == 0f)
        {
            OnZOffset = zManaged.YOffset;
        }
    }

    private void Update()
    {
        if (OnTime <= 0f)
        {
            OffTime = OffTime + Time.deltaTime;
            if (OffTime >= OffDuration)
            {
                // Subtracting rather than zeroing keeps leftover time: with OffDuration 2 and
                // OffTime 2.1, the next off phase starts at 0.1.
                OffTime = OffTime - OffDuration;
                OnTime = OnTime + OnDuration;

                if (emitter) emitter.SpawnSpecialOrb();
                Manager<AudioManager>.Inst.Play(OnSound);
            }

            if (collider) collider.enabled = false;
            if (zManaged) zManaged.YOffset = OffZOffset;
            sprite.sprite = OffSprite;
        }

        // Checked after the off branch, so the frame that switches on already shows the on sprite
        // and enables the collider.
        if (OnTime > 0f)
        {
            if (collider) collider.enabled = true;
            if (zManaged) zManaged.YOffset = OnZOffset;
            sprite.sprite = OnSprite;

            OnTime = OnTime - Time.deltaTime;
            if (OnTime <= 0f)
            {
                Manager<AudioManager>.Inst.Play(OffSound);
            }
        }
    }
}
