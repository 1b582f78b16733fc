/*
 * Turns one player's attack button into racket swings: a tap swings at once, a hold past
 * TimeUntilCharge becomes a charge whose tier (regular, medium or full) rises with hold time, and
 * a large enough aim change can chain another swing. FixedUpdate reads aim and button each physics
 * step, calls Swing or ChargeSwing, and while charging copies the current tier onto the Racket and
 * sets speed, shake, effect and loop sounds. Both swing paths go through DoNewSwing, which
 * restarts the SwingAnimation coroutine. Start must run first, since everything else uses the
 * player, shaker and effect it fetches.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(Player))]
public class PlayerChargeRacketComponent : MonoBehaviour
{
    /// <summary>
    /// Raised with this component at the end of a hit swing, after its cooldown wait; the empty
    /// default lets it be invoked without a null check.
    /// </summary>
    public System.Action<PlayerChargeRacketComponent> OnSwingDone = a => { };
    [Range(0, 1)]
    public float TimeUntilCharge = 0.1f;
    [Range(0, 1)]
    public float HitTime = 0.1f;
    [Range(0, 1)]
    public float AnimationTime = 0.3f;
    [Range(0, 1)]
    public float SwingCooldown = 0.5f;

    #region Charge variables
    // Regular
    [Range(0, 20)]
    public float RegularBaseSpeed = 5f;
    /// <summary>
    /// Regular values are written to the Racket by Reset and while a charge is still below
    /// MediumChargeTime.
    /// </summary>
    [Range(0, 20)]
    public float RegularAddedSpeed = 0f;
    [Range(0, 1)]
    public float RegularPauseModifier;
    [Range(0, 100)]
    public float RegularBlackHoleHitForce = 12;
    [Range(0, 1)]
    public float RegularShakeTimeModifier;
    [Range(0, 1)]
    public float RegularShakeStrengthModifier;
    [Range(0, 3)]
    public float RegularBallDamagerRadiusMultiplier;
    [Range(0, 10)]
    public float RegularBallInfluenceMultiplier = 1f;
    public float RegularExtraSpeedDecayImmunity = 0.5f;
    [Range(0, 5)]
    public int RegularBallDamage = 1;
    public string RegularHitSound;
    // Medium
    [Range(0, 3)]
    public float MediumChargeTime = 0.5f;
    /// <summary>
    /// Medium values apply from MediumChargeTime (default 0.5 s) up to FullChargeTime; reaching
    /// MediumChargeTime also makes ChargeSwing pass true to DoNewSwing.
    /// </summary>
    [Range(0, 20)]
    public float MediumBaseSpeed = 7f;
    [Range(0, 20)]
    public float MediumAddedSpeed = 2.5f;
    [Range(0, 1)]
    public float MediumPauseModifier = 0.1f;
    [Range(0, 100)]
    public float MediumBlackHoleHitForce = 26;
    [Range(0, 1)]
    public float MediumShakeTimeModifier = 0.1f;
    [Range(0, 1)]
    public float MediumShakeStrengthModifier = 0.1f;
    [Range(0, 3)]
    public float MediumBallDamagerRadiusMultiplier;
    [Range(0, 10)]
    public float MediumBallInfluenceMultiplier = 2.5f;
    public float MediumExtraSpeedDecayImmunity = 0.5f;
    [Range(0, 5)]
    public int MediumBallDamage = 2;
    public string MediumHitSound;
    // Full
    [Range(0, 3)]
    public float FullChargeTime = 1f;
    /// <summary>
    /// Full values apply once chargeTime reaches FullChargeTime; the stretch between the medium and
    /// full times is mapped to t from 0 to 1 in FixedUpdate.
    /// </summary>
    [Range(0, 20)]
    public float FullBaseSpeed = 10f;
    [Range(0, 20)]
    public float FullAddedSpeed = 5f;
    [Range(0, 1)]
    public float FullPauseModifier = 0.15f;
    [Range(0, 100)]
    public float FullBlackHoleHitForce = 58;
    [Range(0, 1)]
    public float FullShakeTimeModifier = 0.125f;
    [Range(0, 1)]
    public float FullShakeStrengthModifier = 0.25f;
    [Range(0, 3)]
    public float FullBallDamagerRadiusMultiplier = 2.66f;
    [Range(0, 10)]
    public float FullBallInfluenceMultiplier = 4f;
    public float FullExtraSpeedDecayImmunity = 2f;
    [Range(0, 5)]
    public int FullBallDamage = 1;
    public Color FullChargeColor;
    public AnimationCurve FullChargeColorLoop;
    public string FullHitSound;
    /// <summary>
    /// Instance keys for the two looping charge sounds, built in Start from the player's instance
    /// ID so one player's loops can be stopped without touching another's.
    /// </summary>
    private string chargingSoundName;
    private string chargeFullSoundName;
    public string SwingSound;
    public string ChargingSound;
    public string FullChargeSound;
    // Calculations stuff.
    [Range(0, 0.25f)]
    public float MinChargeShakeAmount = 0.025f;
    /// <summary>
    /// Shaker strength grows from MinChargeShakeAmount to MaxChargeShakeAmount across the medium
    /// tier; with the defaults, t = 0.5 gives 0.025 + 0.045 × 0.5 = 0.0475.
    /// </summary>
    [Range(0, 0.25f)]
    public float MaxChargeShakeAmount = 0.07f;
    /// <summary>
    /// Multiplier on the original speed, evaluated at the charge t and clamped to 0..1; the default
    /// straight line from 1 to 0 halves speed at t = 0.5 and stops the player at full charge.
    /// </summary>
    public AnimationCurve SpeedFalloffWhileCharging = new AnimationCurve(new Keyframe(0, 1, 1, -1), new Keyframe(1, 0, -1, 1));
    #endregion

    #region Chaining variables.

    /// <summary>
    /// Minimum aim change in degrees for a chain swing; the charging value is used when the last
    /// swing was a charge swing, and at 0 every aim passes.
    /// </summary>
    [Range(0, 180)]
    public float ChainSwingDifferenceRegular = 40;
    [Range(0, 180)]
    public float ChainSwingDifferenceCharging = 0;
    /// <summary>
    /// Scale of the push along the new aim when a chain swing happens with the stick held.
    /// </summary>
    [Range(0, 30)]
    public float ChainSwingMoveForce = 5;

    #endregion

    private Player player;
    public GameObject ChargeEffectPrefab;
    public Vector3 ChargeEffectOffset;
    /// <summary>
    /// Animator of the effect spawned in Start; the swing code switches its states by name.
    /// </summary>
    private Animator chargeEffect;

    public Racket Racket;

    /// <summary>
    /// Set by DoNewSwing and cleared when the swing's animation time ends; a charge keeps it true
    /// until ChargeSwing.
    /// </summary>
    public bool Swinging { get; private set; }
    public bool ChargeSwinging { get; private set; }

    public bool Charging { get; set; }
    public bool CanSwing;
    public bool CanChainSwing;
    /// <summary>
    /// Lets DoNewSwing stop the running SwingAnimation before starting another, so two coroutines
    /// never enable, disable and reset the Racket out of step.
    /// </summary>
    private Coroutine swingRoutine;

    /// <summary>
    /// Aim in degrees with 0 straight up, kept from the last non-zero stick input;
    /// PreviousSwingRotation holds the aim at the last swing start for the chain test.
    /// </summary>
    public float CurrentSwingRotation;
    public float PreviousSwingRotation;
    /// <summary>
    /// Level time of the last button release, written in Update.
    /// </summary>
    public float LastSwingTime;

    /// <summary>
    /// Player speed read in Start before any charge slows it, so Reset and ChargeSwing can restore
    /// it.
    /// </summary>
    private float originalSpeed;
    private float chargeTime;

    private Shaker shaker;

    private void Start()
    {
        player = GetComponent<Player>();
        chargingSoundName = "charging" + player.GetInstanceID();
        chargeFullSoundName = "chargeFull" + player.GetInstanceID();
        shaker = GetComponentInChildren<Shaker>();
        CanSwing = true;

        // Spawn in the effect gameObject.
        var charge = GameObject.Instantiate(ChargeEffectPrefab);
        // Parented at ChargeEffectOffset with identity local rotation, so the effect moves and
        // turns with the player.
        charge.transform.parent = transform;
        charge.transform.localPosition = ChargeEffectOffset;
        charge.transform.localRotation = Quaternion.identity;
        chargeEffect = charge.GetComponent<Animator>();

        originalSpeed = player.Speed;

        // Runs last because it uses shaker and chargeEffect; it also puts regular values on the
        // Racket before the first swing.
        Reset();
    }

    /// <summary>
    /// Returns everything to idle: this component's movement requests cleared, shake off, speed and
    /// animation restored, regular values on the Racket, flags cleared and effect blanked. Start
    /// and SwingAnimation call it.
    /// </summary>
    public void Reset()
    {
        player.MovementDisableRequests.RemoveAll(this); // Resume all movement.

        shaker.Shaking = false;
        player.Speed = originalSpeed; // Reset the player's speed.
        player.AnimationChargeFreeze(false); // Unfreeze the player's animation.

        Racket.BaseSpeedOnHit = RegularBaseSpeed;
        Racket.AddedSpeedOnHit = RegularAddedSpeed;
        Racket.SecondsPausedModifier = RegularPauseModifier;
        Racket.BlackHoleForceOnHit = RegularBlackHoleHitForce;
        Racket.ShakeStrengthModifier = RegularShakeStrengthModifier;
        Racket.BallInfluenceMultiplier = RegularBallInfluenceMultiplier;
        Racket.ExtraSpeedDecayImmunity = RegularExtraSpeedDecayImmunity;
        Racket.BallDamage = RegularBallDamage;
        Racket.BallDamagerRadiusMultiplier = RegularBallDamagerRadiusMultiplier;
        Racket.ShakeTimeModifier = RegularShakeTimeModifier;
        Racket.HitSound = RegularHitSound;

        Swinging = false; // We're not swinging any more.
        Charging = false; // We're not charging any more.
        CanSwing = true; // We can swing at will as usual.
        CanChainSwing = false; // We can't chain swings - At all.

        chargeEffect.Play("Blank");
    }

    private void FixedUpdate()
    {
        // Without an input device nothing runs, charge timing included.
        if (player.InputDevice.isNull()) return;

        var dir = player.InputDevice.Direction.Vector;

        // A zero stick keeps the last aim, so letting go of the stick does not snap the racket.
        if (dir.magnitude > 0)
        {
            // Atan2 angle shifted so up is 0 and wrapped into 0..360: up (0,1) gives (90 - 90 +
            // 360) % 360 = 0, right (1,0) gives 270, left gives 90.
            CurrentSwingRotation = ((Mathf.Atan2(dir.y, dir.x) * 180 / Mathf.PI) - 90 + 360) % 360;

            Racket.transform.localRotation = Quaternion.Euler(0, 0, CurrentSwingRotation);
        }

        // A fresh press, or a held button while no swing runs, asks for a swing; Swing's own
        // checks decide whether one starts.
        if (player.InputDevice.Action1.WasPressed || (player.InputDevice.Action1.IsPressed && !Swinging)) Swing();
        if (Charging)
        {
            // The second test also ends the charge when the button is up while Swinging, so a
            // release not seen as WasReleased still fires the charge swing.
            if (player.InputDevice.Action1.WasReleased || (!player.InputDevice.Action1.IsPressed && Swinging)) ChargeSwing();
        }

        // Check if we're in a charge animation.
        if (Charging)
        {
            // Inside FixedUpdate, Unity's deltaTime returns the fixed step, so chargeTime counts
            // seconds held.
            chargeTime += Time.deltaTime;

            // With defaults 0.5 and 1, chargeTime 0.25 gives t = -0.5 (regular), 0.75 gives 0.5
            // (medium) and 1.0 or more gives t >= 1 (full).
            float t = (chargeTime - MediumChargeTime) / (FullChargeTime - MediumChargeTime);

            // Below the medium threshold the Racket keeps regular values and no charge effect or
            // loop plays.
            if (t < 0)
            {
                Racket.BaseSpeedOnHit = RegularBaseSpeed;
                Racket.AddedSpeedOnHit = RegularAddedSpeed;
                Racket.SecondsPausedModifier = RegularPauseModifier;
                Racket.BlackHoleForceOnHit = RegularBlackHoleHitForce;
                Racket.ShakeStrengthModifier = RegularShakeStrengthModifier;
                Racket.BallInfluenceMultiplier = RegularBallInfluenceMultiplier;
                Racket.ExtraSpeedDecayImmunity = RegularExtraSpeedDecayImmunity;
                Racket.BallDamage = RegularBallDamage;
                Racket.BallDamagerRadiusMultiplier = RegularBallDamagerRadiusMultiplier;
                Racket.ShakeTimeModifier = RegularShakeTimeModifier;
                Racket.HitSound = RegularHitSound;

                player.Speed = originalSpeed * Mathf.Clamp01(SpeedFalloffWhileCharging.Evaluate(t));
                chargeEffect.Play("Blank");
                Manager<AudioManager>.Inst.StopInstance(chargingSoundName);
                Manager<AudioManager>.Inst.StopInstance(chargeFullSoundName);
            }
            else if (t < 1)
            {
                float chargeCurrentShakeAmount = MinChargeShakeAmount + Mathf.Lerp(0, MaxChargeShakeAmount - MinChargeShakeAmount, t);

                // Shake starts only at the medium tier; Reset and ChargeSwing turn it off.
                shaker.Shaking = true;
                shaker.Strength = chargeCurrentShakeAmount;

                Racket.BaseSpeedOnHit = MediumBaseSpeed;
                Racket.AddedSpeedOnHit = MediumAddedSpeed;
                Racket.SecondsPausedModifier = MediumPauseModifier;
                Racket.BlackHoleForceOnHit = MediumBlackHoleHitForce;
                Racket.ShakeStrengthModifier = MediumShakeStrengthModifier;
                Racket.BallInfluenceMultiplier = MediumBallInfluenceMultiplier;
                Racket.ExtraSpeedDecayImmunity = MediumExtraSpeedDecayImmunity;
                Racket.BallDamage = MediumBallDamage;
                Racket.BallDamagerRadiusMultiplier = MediumBallDamagerRadiusMultiplier;
                Racket.ShakeTimeModifier = MediumShakeTimeModifier;
                Racket.HitSound = MediumHitSound;

                player.Speed = originalSpeed * Mathf.Clamp01(SpeedFalloffWhileCharging.Evaluate(t));
                chargeEffect.Play("ChargeUp");
                // Only one loop plays at a time: the charging loop here, the full loop in the next
                // tier.
                Manager<AudioManager>.Inst.PlayLoop(ChargingSound, chargingSoundName);
                Manager<AudioManager>.Inst.StopInstance(chargeFullSoundName);
                // Reaching medium allows a chain after the charge swing, since ChargeSwing calls
                // DoNewSwing without a chain value and so keeps this flag.
                CanChainSwing = true;
            }
            else
            {
                player.Speed = originalSpeed * Mathf.Clamp01(SpeedFalloffWhileCharging.Evaluate(t));

                Racket.BaseSpeedOnHit = FullBaseSpeed;
                Racket.AddedSpeedOnHit = FullAddedSpeed;
                Racket.SecondsPausedModifier = FullPauseModifier;
                Racket.BlackHoleForceOnHit = FullBlackHoleHitForce;
                Racket.ShakeStrengthModifier = FullShakeStrengthModifier;
                Racket.BallInfluenceMultiplier = FullBallInfluenceMultiplier;
                Racket.ExtraSpeedDecayImmunity = FullExtraSpeedDecayImmunity;
                Racket.BallDamage = FullBallDamage;
                Racket.BallDamagerRadiusMultiplier = FullBallDamagerRadiusMultiplier;
                Racket.ShakeTimeModifier = FullShakeTimeModifier;
                Racket.HitSound = FullHitSound;

                chargeEffect.Play("FullCharge");
                Manager<AudioManager>.Inst.PlayLoop(FullChargeSound, chargeFullSoundName);
                Manager<AudioManager>.Inst.StopInstance(chargingSoundName);
            }
        }
        else
        {
            // Outside a charge both loops are stopped every step.
            Manager<AudioManager>.Inst.StopInstance(chargingSoundName);
            Manager<AudioManager>.Inst.StopInstance(chargeFullSoundName);
        }
    }

    private void Update()
    {
        // Read in Update, once per frame, so the release is taken in the frame it happens.
        if (player.InputDevice.Action1.WasReleased)
        {
            LastSwingTime = Time.timeSinceLevelLoad;
        }
    }

    public void Swing()
    {
        if (player.FreezeTimer <= 0)
        {
            // A chain needs CanChainSwing, a player that is not a mirror sentry and an aim change
            // of at least this many degrees; DeltaAngle takes the short way, so 350 to 10 counts
            // as 20 and fails the default 40, while 0 to 50 passes.
            var chainDifference = ChargeSwinging ? ChainSwingDifferenceCharging : ChainSwingDifferenceRegular;

            // A normal swing needs free movement, CanSwing and no swing or charge under way; it
            // enables chaining for this swing.
            if (player.MovementEnabled && CanSwing && !Swinging && !Charging)
            {
                DoNewSwing(false, true);
            }
            else if (CanChainSwing && !player.IsMirrorSentry && Mathf.Abs(Mathf.DeltaAngle(PreviousSwingRotation, CurrentSwingRotation)) >= chainDifference)
            {
                // The push needs a held stick; the forced Hit animation and DoNewSwing run either
                // way, and passing false ends chaining until something sets it again.
                if (player.InputDevice.Direction.Vector != Vector2.zero)
                {
                    player.AddForce((CurrentSwingRotation + 90).toVectorDeg() * ChainSwingMoveForce);
                }
                // Adding 90 undoes the aim offset so the angle is back in Atan2 terms before
                // conversion.
                player.NetworkCurrentAnimationDirection = (CurrentSwingRotation + 90).toAnimationDirection();
                player.PlayAnimationForced(player.CurrentAnimationDirection, "Hit");
                DoNewSwing(false, false);
            }
        }
    }

    /// <summary>
    /// Ends a charge and releases it as a swing: state returns to normal and, if the player can
    /// act, DoNewSwing starts the hit with the charge flag.
    /// </summary>
    public void ChargeSwing()
    {
        // Equate extra if it's medium charge or above or fully charged.
        bool extra = chargeTime >= MediumChargeTime;

        // extra is read before chargeTime is cleared; a release at 0.4 s with the default 0.5 s
        // medium time gives a plain swing, with whatever tier FixedUpdate last put on the Racket.
        chargeEffect.Play("Blank");
        Charging = false;
        chargeTime = 0;
        Swinging = false;
        CanSwing = true;
        shaker.Shaking = false;
        player.Speed = originalSpeed;
        player.AnimationChargeFreeze(false);

        if (player.MovementEnabled && player.FreezeTimer <= 0)
        {
            DoNewSwing(extra);
        }
    }

    /// <summary>
    /// Common start for every swing: records the aim for the chain test, blocks new swings, stores
    /// the charge flag, turns the Racket off and restarts the coroutine; a null canChainSwing
    /// leaves CanChainSwing as it is.
    /// </summary>
    private void DoNewSwing(bool isCharging = false, bool? canChainSwing = null)
    {
        PreviousSwingRotation = CurrentSwingRotation;
        CanSwing = false;
        Swinging = true;
        if (canChainSwing != null) CanChainSwing = canChainSwing.Value;
        ChargeSwinging = isCharging;

        Racket.Disable();

        if (swingRoutine != null)
            StopCoroutine(swingRoutine);

        // Timings are passed as values, so inspector changes do not affect a swing already
        // running.
        swingRoutine = StartCoroutine(SwingAnimation(ChargeSwinging, TimeUntilCharge, HitTime, AnimationTime, SwingCooldown));
    }

    /// <summary>
    /// For a tap swing it waits up to timeUntilCharge while the button stays held; if still held it
    /// switches to charging and ends, leaving the hit to ChargeSwing. Otherwise, and for every
    /// charge swing, it enables the Racket for hitTime, ends the swing at animationTime, and after
    /// swingCooldown clears chaining and raises OnSwingDone. With defaults: racket on for 0.1 s,
    /// swing ends at 0.3 s, done at 0.5 s after the hit starts.
    /// </summary>
    private IEnumerator SwingAnimation(bool isChargeSwinging, float timeUntilCharge, float hitTime, float animationTime, float swingCooldown)
    {
        chargeEffect.Play("Blank");

        if (!isChargeSwinging)
            player.PlayAnimation(player.CurrentAnimationDirection, "Hit");

        // Movement is held during the swing; the charge branch drops the request so the player can
        // move, slowed, while charging.
        player.MovementDisableRequests.Add(this);

        // Release ends the wait early, so a quick tap goes straight to the hit; the loop counts
        // one fixed step per WaitForFixedUpdate.
        if (!isChargeSwinging)
            for (float t = 0; t <= timeUntilCharge && player.InputDevice.Action1.IsPressed; t += Time.fixedDeltaTime)
            {
                yield return new WaitForFixedUpdate();
            }

        if (!isChargeSwinging && player.InputDevice.Action1.IsPressed)
        {
            Charging = true;
            Swinging = true;
            player.AnimationChargeFreeze(true); // Freeze the player's animation.
            player.MovementDisableRequests.RemoveAll(this);
        }
        else
        {
            Racket.Enable();
            player.AnimationChargeFreeze(false);
            player.PlayAnimation(player.CurrentAnimationDirection, "Hit");
            Manager<AudioManager>.Inst.Play(SwingSound);

            yield return new WaitForSeconds(hitTime);

            Racket.Disable();

            yield return new WaitForSeconds(animationTime - hitTime);

            Swinging = false;
            player.PlayAnimation(player.CurrentAnimationDirection, "Idle");
            player.MovementDisableRequests.Remove(this);

            // Reset runs only when no charge is under way, so a charge's state and slowed speed
            // are left alone.
            if (!Charging)
            {
                Reset();
            }

            yield return new WaitForSeconds(swingCooldown - animationTime);

            CanSwing = true;
            CanChainSwing = false;

            OnSwingDone(this);
        }
    }

    /// <summary>
    /// Stops both charge loops when the component is disabled; the test on the manager instance
    /// skips the calls when there is none.
    /// </summary>
    private void OnDisable()
    {
        if (Manager<AudioManager>.Inst)
        {
            Manager<AudioManager>.Inst.StopInstance(chargingSoundName);
            Manager<AudioManager>.Inst.StopInstance(chargeFullSoundName);
        }
    }
}
