/*
 * Moves one networked player body from its input device, and runs freezing with button mashing to
 * escape, a special-energy meter, turbo activation shared over Mirror, animation events and a
 * coroutine that walks the player back to its start. FixedUpdate is the main loop, in a fixed
 * order: read input, count down the freeze, update glow and the turbo button, detect freeze edges,
 * then move, then animate. Other components act on the player through the public force, energy,
 * reset and animation methods, and through the movement-disable list. Turbo runs through
 * ActivateTurbo and DeactivateTurbo, which send a command or RPC and run the local effect, with a
 * counter so the effect is applied once per activation. The shared static list and the camera
 * targets are filled in Awake and Start and emptied in OnDestroy.
 */
using InControl;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class Player : NetworkBehaviour
{
    private const bool INFINITE_TURBO = false;

    /// <summary>
    /// Gets a list containing all of the existing <see cref="Player"/> components in the scene.
    /// </summary>
    public static List<Player> AllInCurrentScene = new List<Player>(4);

    /// <summary>
    /// The first four labels are for humans and the last four for AI, so Start picks index Id - 1,
    /// plus 4 for an AI player. Example: Id 2 as AI gives 2 - 1 + 4 = 5, which is "CPU2".
    /// </summary>
    private static readonly string[] PLAYER_TEXTS = { "P1", "P2", "P3", "P4",
                                                      "CPU1", "CPU2", "CPU3", "CPU4" };

    [Range(0, 5)]
    public float CameraBoundsRadius = 1.5f;
    /// <summary>
    /// The same Id is used 1-based as the PlayerManager index and 0-based (Id - 1) for the label
    /// table and the ColorHoleManager hole slot.
    /// </summary>
    [SyncVar, Range(1, 4)]
    public int Id = 1;
    [SyncVar]
    public bool TimeUnscaled;
    /// <summary>
    /// Movement is allowed only while this list is empty. Each entry is one block, so an object
    /// added twice has to be removed twice before movement returns.
    /// </summary>
    public List<UnityEngine.Object> MovementDisableRequests = new List<UnityEngine.Object>(10);
    [Range(0, 100)]
    public float Speed = 6;
    [Range(0, 100)]
    public float Acceleration = 60;
    [Range(0, 100)]
    public float Deceleration = 60;
    [Range(0, 500)]
    public float MaxVelocity = 200;
    public bool MovementEnabled { get { return MovementDisableRequests.Count == 0; } }

    // Components
    private BoxCollider2D collider;
    private Rigidbody2D rigidbody;
    public BoxCollider2D Collider { get { return collider; } }

    // Movement
    public InputDevice InputDevice = InputDevice.Null;
    public Vector2 LatestDirection = Vector2.up;
    private Vector2 currentVelocity;
    private bool velocityCheckToggle;

    // Animation
    [SyncVar]
    public Direction InitialFacing;
    [SyncVar]
    public Direction CurrentAnimationDirection;
    public Direction NetworkCurrentAnimationDirection { get => CurrentAnimationDirection; set => CurrentAnimationDirection = value; }
    /// <summary>
    /// Starting at None makes the first comparison with CurrentAnimationDirection differ, which
    /// zeroes the run-sound timer on the first step.
    /// </summary>
    private Direction prevAnimationDirection = Direction.None;
    [Range(0, 1)]
    public float GlowAmount;
    public AnimationCurve GlowCurve;
    private float glowTime;

    public string ForceAnimation;

    // Resetting
    private Vector2 startPosition;
    private bool isReturningToStart;

    // Run particles
    public GameObject RunParticlesPrefab;
    public Vector3 RunParticlesOffset;
    private ParticleSystem runParticles;

    public AnimationCurve RunSoundCurve;
    public string RunSound;
    private float runTime;

    // Racket
    public PlayerChargeRacketComponent ChargeRacket
    {
        get
        {
            return chargeRacket;
        }
    }
    private PlayerChargeRacketComponent chargeRacket;
    private Shaker shaker;

    // Player arrow
    public Color GlowColor = Color.white;

    private TextMesh arrowText;
    private StrokedText arrowTextStroke;
    private SpriteRenderer arrowBackground;
    private SpriteRenderer arrowColor;

    private SpriteRenderer turboRing;
    private SpriteRenderer turboArrowTL;
    private SpriteRenderer turboArrowTR;
    private SpriteRenderer turboArrowBL;
    private SpriteRenderer turboArrowBR;

    // Special Attack
    [SyncVar, Range(0, 20)]
    public int SpecialEnergy;
    public int NetworkSpecialEnergy { get => SpecialEnergy; set => SpecialEnergy = value; }
    [Range(0, 20)]
    public int EnergyCapacity = 5;
    [Range(0, 20)]
    public int EnergyRequiredForSpecial = 5;
    public string SpecialEnergyChargedSound;

    public bool IsMirrorSentry;
    
    // Turbo
    public GameObject TurboAvailableObject;
    public string TurboSound;
    [Range(0, 2)]
    public float TurboDelay;
    [Range(0, 2)]
    public float CutInDelay;
    /// <summary>
    /// Counts the physics steps left on which FixedUpdate raises OnTurboDeactivated again;
    /// DoDeactivateTurbo sets it.
    /// </summary>
    private int framesToDeactivateTurbo;

    public PlayerCommands PlayerCommands { get; private set; }

    // Freezing
    [SyncVar, Range(0, 10)]
    public float FreezeTimer;
    public float NetworkFreezeTimer { get => FreezeTimer; set => FreezeTimer = value; }
    /// <summary>
    /// Last step's freeze value, compared with the new one to detect the moment the player becomes
    /// frozen or thaws.
    /// </summary>
    private float prevFreezeTimer;
    [Range(1, 5)]
    public float FreezeDecayMultiplierWhenMashing = 2.5f;
    public float MaxMashTime = 0.1f;
    [Range(0, 3)]
    public float MashTimeToDoubleDecay = 1.4f;
    [Range(0, 1)]
    public float MashingShakerStrength = 0.4f;
    /// <summary>
    /// Set to MaxMashTime on every action-button press and counted down each step, so mashing
    /// counts as ongoing while presses come within that window.
    /// </summary>
    public float MashTimer;
    /// <summary>
    /// Grows while MashTimer is above zero and resets to zero once the window runs out; at
    /// MashTimeToDoubleDecay the thaw rate doubles.
    /// </summary>
    private float timeMashing;
    private Animator frozenObject;

    // Delay before returning to start
    private WaitForSeconds initialWait = new WaitForSeconds(0.3f);

    // Wait for the next fixed update
    private WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    /// <summary>
    /// Each event starts with a no-op handler, so it can be invoked with no null check even when
    /// nobody has subscribed.
    /// </summary>
    public event Action<Direction, string> OnPlayAnimation = (a, b) => { };
    public event Action<Direction, string> OnPlayAnimationForced = (a, b) => { };

    public event Action<bool> OnAnimationFreeze = a => { };
    public event Action<bool> OnAnimationChargeFreeze = a => { };

    public event Action OnTurboAnimationStarted = () => { };
    public event Action OnTurboActivated = () => { };
    public event Action OnTurboDeactivated = () => { };
    public event Action OnTurboButtonPressed = () => { };
    public event Action OnFrozen = () => { };

    // Turbo network sync ID
    /// <summary>
    /// A network id counter that must match between peers: DoActivateTurbo only runs when the
    /// incoming id equals this counter and then increments it, so the local call and the echoed RPC
    /// for the same activation run the effect once. Example: counter 3, local call runs with 3 and
    /// moves to 4; the RPC carrying 3 is then ignored.
    /// </summary>
    int idActivateTurbo = 0;

    private void Awake()
    {
        // Registered here and removed in OnDestroy, so the static list holds only live players.
        AllInCurrentScene.Add(this);
        PlayerCommands = GetComponent<PlayerCommands>();

        // AddRange appends, so these six states join any the ActionEngine already holds.
        GetComponent<AI.ActionEngine>().States.AddRange(new[] { AI.State.STAND_STILL, 
                                                        AI.State.MOVE_TO_DEFEND_GOAL, 
                                                        AI.State.MOVE_TO_NEAREST_PUCK, 
                                                        AI.State.HIT_TO_ATTACK_ZONE, 
                                                        AI.State.INTERCEPT_PUCK_TOWARDS_GOAL,
                                                        AI.State.CURVE_TO_GOAL_ZONE });

        collider = GetComponent<BoxCollider2D>();
        rigidbody = GetComponent<Rigidbody2D>();
        chargeRacket = GetComponentInChildren<PlayerChargeRacketComponent>();
        shaker = GetComponentInChildren<Shaker>();
    }

    private void Start()
    {
        // The camera manager may be absent, so the target is added only when an instance exists;
        // OnDestroy makes the same check when removing it.
        if (Manager<BELTETRACamera>.Inst)
        {
            Manager<BELTETRACamera>.Inst.CameraTargets.Add(GetComponent<CameraTarget>());
        }
   
        if (!IsMirrorSentry)
        {
            // A player that is not a sentry starts with itself as a disable request, so it cannot
            // move until some other code removes that entry.
            MovementDisableRequests.Add(this);
        }

        // Arrow colour
        arrowText = transform.Find("PlayerArrow/Text").GetComponent<TextMesh>();
        arrowTextStroke = transform.Find("PlayerArrow/Text").GetComponent<StrokedText>();
        arrowBackground = transform.Find("PlayerArrow/Background").GetComponent<SpriteRenderer>();
        arrowColor = transform.Find("PlayerArrow/Arrow").GetComponent<SpriteRenderer>();
        turboRing = TurboAvailableObject.transform.Find("SpecialActive_ColorRing").GetComponent<SpriteRenderer>();
        turboArrowTL = TurboAvailableObject.transform.Find("SpecialActive_ArrowTL").GetComponent<SpriteRenderer>();
        turboArrowTR = TurboAvailableObject.transform.Find("SpecialActive_ArrowTR").GetComponent<SpriteRenderer>();
        turboArrowBL = TurboAvailableObject.transform.Find("SpecialActive_ArrowBL").GetComponent<SpriteRenderer>();
        turboArrowBR = TurboAvailableObject.transform.Find("SpecialActive_ArrowBR").GetComponent<SpriteRenderer>();

        frozenObject = transform.Find("Frozen").gameObject.GetComponent<Animator>();

        // Get the initial position that will be used for resetting
        startPosition = transform.position;

        // Instantiate run particles
        GameObject runParticlesGameObject = Instantiate(RunParticlesPrefab);
        // The particles are parented to the player so they follow it at RunParticlesOffset, and
        // their emission is off until the player runs.
        runParticlesGameObject.transform.parent = transform;
        runParticlesGameObject.transform.localPosition = RunParticlesOffset;
        runParticles = runParticlesGameObject.GetComponent<ParticleSystem>();
        runParticles.enableEmission(false);

        // Set the character's initial facing          
        CurrentAnimationDirection = InitialFacing;
        PlayAnimation(CurrentAnimationDirection, "Idle");
        // Turns the racket to match the initial facing: Up 0°, Left 90°, Down 180°, Right 270°.
        // Any other value keeps 0.
        int rotation = 0;
        switch (InitialFacing)
        {
            case Direction.Up:
                rotation = 0;
                break;
            case Direction.Down:
                rotation = 180;
                break;
            case Direction.Left:
                rotation = 90;
                break;
            case Direction.Right:
                rotation = 270;
                break;
        }
        GetComponentInChildren<Racket>().transform.localRotation = Quaternion.Euler(0, 0, rotation);

        // Update UI
        arrowText.text = PLAYER_TEXTS[Id - 1 + (Manager<PlayerManager>.Inst[Id].Status == PlayerStatus.AI ? 4 : 0)];
        arrowText.color = Manager<PlayerManager>.Inst[Id].Color;
        arrowColor.color = Manager<PlayerManager>.Inst[Id].Color;
        turboRing.color = Manager<PlayerManager>.Inst[Id].Color;
        turboArrowTL.color = Manager<PlayerManager>.Inst[Id].Color;
        turboArrowTR.color = Manager<PlayerManager>.Inst[Id].Color;
        turboArrowBL.color = Manager<PlayerManager>.Inst[Id].Color;
        turboArrowBR.color = Manager<PlayerManager>.Inst[Id].Color;

        // Each ButtonSprite below the player gets this player's Id as its controller index.
        GetComponentsInChildren<ButtonSprite>().ForEach((buttonSprite) => {
            buttonSprite.ControllerIndex = Id;
        });
    }

    private void FixedUpdate()
    {
        // The device is read again each step, so a device reassigned in PlayerManager takes effect
        // at once.
        InputDevice = Manager<PlayerManager>.Inst[Id].InputDevice;

        // Calculate direction
        Vector2 inputDirection = InputDevice.Direction.Vector.normalized;
        if (inputDirection != Vector2.zero)
        {
            // Only non-zero input is stored, so LatestDirection keeps the last direction held
            // after the stick is released.
            LatestDirection = inputDirection;
        }

        // Disable turbo
        if (framesToDeactivateTurbo > 0)
        {
            // Runs on each of the steps set by DoDeactivateTurbo, raising the event again on every
            // one of them.
            OnTurboDeactivated();
            --framesToDeactivateTurbo;
        }

        #region Freezing logic
        // Check for mashing
        if (InputDevice.Action1.WasPressed
            || InputDevice.Action2.WasPressed
            || InputDevice.Action3.WasPressed
            || InputDevice.Action4.WasPressed)
        {
            // Any of the four action buttons counts as a mash. The shake plays only while frozen,
            // and lasts as many physics steps as fit in the mash window.
            MashTimer = MaxMashTime;
            if (FreezeTimer > 0)
            {
                shaker.Strength = MashingShakerStrength;
                shaker.ShakeForFrames(Mathf.FloorToInt(MaxMashTime / Time.fixedDeltaTime));
            }
        }

        MashTimer = Mathf.Max(MashTimer - Time.deltaTime, 0);

        // Mashing time increment
        if (MashTimer > 0)
        {
            timeMashing += Time.deltaTime;
        }
        else
        {
            timeMashing = 0;
        }

        // Decrement freeze timer, absorbing mashes depending on timers
        float decayMultiplier = MashTimer > 0 ? FreezeDecayMultiplierWhenMashing : 1;
        // With the defaults the thaw runs at 1x with no mashing, at 2.5x while mashing, and at 5x
        // once mashing has lasted 1.4 s. Example: a 2 s freeze mashed from the start drops 2.5 per
        // second for 0.8 s and has 0 left.
        decayMultiplier *= timeMashing >= MashTimeToDoubleDecay ? 2 : 1;

        // Clamped at zero, so FreezeTimer > 0 is the only test for frozen.
        FreezeTimer = Mathf.Max(FreezeTimer - Time.deltaTime * decayMultiplier, 0);

        // Disable movement if frozen
        if (FreezeTimer > 0)
        {
            // Only the wanted direction is cleared. The movement code below still eases the
            // velocity down to zero at the Deceleration rate.
            inputDirection = Vector2.zero;
        }

        // Play the "frozen" animation if frozen
        frozenObject.gameObject.SetActive(FreezeTimer > 0);
        if (frozenObject.gameObject.activeInHierarchy)
        {
            // Maps the freeze left onto the animation: 4 s left gives 0 and 3 s gives 0.25. Near
            // zero it comes close to 1.
            frozenObject.setNormalizedTime((4 - FreezeTimer) / 4);
        }
        AnimationFreeze(FreezeTimer > 0);
        #endregion

        #region Energy/Meter logic
        // Deactivate this first
        TurboAvailableObject.SetActive(false);

        GlowColor = Manager<PlayerManager>.Inst[Id].Color;

        if (SpecialEnergy >= EnergyRequiredForSpecial)
        {
            // While the meter is full, the glow clock moves at a random 0.5x to 1.5x rate each
            // step before GlowCurve is sampled, so the pulse is uneven. Below the threshold both
            // the clock and the glow reset.
            glowTime += Time.deltaTime * Mathf.Lerp(0.5f, 1.5f, UnityEngine.Random.value);
            GlowAmount = GlowCurve.Evaluate(glowTime);
        }
        else
        {
            glowTime = 0;
            GlowAmount = 0;
        }

        // The arrow stroke and background blend from black (no glow) to white (full glow).
        arrowTextStroke.StrokeColor = Color.Lerp(Color.black, Color.white, GlowAmount);
        arrowBackground.color = Color.Lerp(Color.black, Color.white, GlowAmount);

        // Charge up your special
        if (!isReturningToStart
            && !IsMirrorSentry
            && MovementEnabled
            && FreezeTimer <= 0
            && chargeRacket.CanSwing
            && InputDevice.Action2.WasPressed)
        {
            // Charge up/activate
            SMGrapplingHook grapplingHook = GetComponent<SMGrapplingHook>();
            // A player with no SMGrapplingHook can always activate; with one, its
            // CanActivateSpecial flag decides.
            bool smCanActivate = grapplingHook == null || grapplingHook.CanActivateSpecial;
            if (SpecialEnergy >= EnergyRequiredForSpecial && smCanActivate)
            {
                ActivateTurbo();
            }

            // Raised on every qualifying press, whether or not the turbo was activated.
            OnTurboButtonPressed();
        }
        #endregion

        // Calculate frozen event
        if (prevFreezeTimer <= 0 && FreezeTimer > 0)
        {
            // Raised only on the step where the timer first rises above zero, not on every frozen
            // step.
            OnFrozen();
        }

        // Reset charge if it was previously frozen
        if (prevFreezeTimer > 0 && FreezeTimer <= 0)
        {
            // On the step the freeze ends, the racket charge is reset.
            chargeRacket.Reset();
        }

        prevFreezeTimer = FreezeTimer;

        #region Movement logic
        Vector2 wantedVelocity = inputDirection * Speed;
        if (!MovementEnabled)
        {
            wantedVelocity = Vector2.zero;
        }

        Vector2 velocityDifference = wantedVelocity - currentVelocity;
        // The step is the rate times the frame time. Example: Speed 6, Acceleration 60 and a 0.02
        // s step give 1.2 per step, so going from rest to full speed takes five steps.
        float acceleration = wantedVelocity == Vector2.zero ? Deceleration : Acceleration;
        acceleration *= Time.deltaTime;
        if (TimeUnscaled)
        {
            acceleration *= Time.timeScale.inverse(0.01f);
        }

        // When the gap is smaller than one step, the velocity snaps to the target so it does not
        // overshoot.
        if (velocityDifference.magnitude < acceleration)
        {
            currentVelocity = wantedVelocity;
        }
        else
        {
            currentVelocity += velocityDifference.normalized * acceleration;
        }

        if (isReturningToStart)
        {
            // While returning to start, the coroutine sets the body velocity, so that value is
            // taken here and the steps below keep it rather than overwriting it.
            currentVelocity = rigidbody.velocity;
        }

        // Limits the speed to MaxVelocity but keeps the direction. A zero vector stays zero.
        currentVelocity = currentVelocity.normalized * Mathf.Min(currentVelocity.magnitude, MaxVelocity);
        if (velocityCheckToggle)
        {
            // On every other step, the body's own direction is kept (for example after a collision
            // turned it) and only its speed is set from currentVelocity. On the other steps the
            // full vector is written.
            rigidbody.velocity = rigidbody.velocity.normalized * currentVelocity.magnitude;
        }
        else
        {
            rigidbody.velocity = currentVelocity;
        }

        if (TimeUnscaled)
        {
            rigidbody.velocity *= Time.timeScale.inverse(0.01f);
        }

        velocityCheckToggle = !velocityCheckToggle;
        #endregion

        #region Animation
        // Facing, animation and run particles update only while the player is free to move. The
        // return coroutine animates the player itself.
        if (!isReturningToStart
            && FreezeTimer <= 0
            && MovementEnabled)
        {
            // Animate
            AnimateCharacter(inputDirection);

            // Run particles
            runParticles.enableEmission(inputDirection != Vector2.zero && !IsMirrorSentry);
        }

        // Reset run timer if the player has stopped
        if (inputDirection == Vector2.zero)
        {
            // Run timing starts over when the player stops, so the run sound's timing begins fresh
            // on the next run.
            runTime = 0;
        }

        // Reset run timer if the direction has switched
        if (prevAnimationDirection != CurrentAnimationDirection)
        {
            // Changing direction also restarts the run-sound curve.
            runTime = 0;
        }

        // Run sounds
        if (inputDirection != Vector2.zero && currentVelocity != Vector2.zero)
        {
            float prevRunSound = RunSoundCurve.Evaluate(runTime);
            runTime += Time.deltaTime;
            float currentRunSound = RunSoundCurve.Evaluate(runTime);

            // A footstep plays each time the curve crosses 0.5 going up, so the number of steps
            // per cycle depends on the curve's shape.
            if (prevRunSound < 0.5f && currentRunSound >= 0.5f)
            {
                Manager<AudioManager>.Inst.Play(RunSound);
            }
        }
        prevAnimationDirection = CurrentAnimationDirection;
        #endregion
    }

    #region Ults/Specials
    public void ActivateTurbo()
    {
        // The counter is read before DoActivateTurbo increments it, so the same id goes over the
        // network and into the local call.
        int id = idActivateTurbo;
        // Only call command if run on client
        if (!isServer)
        {
            // A client asks the server, which then sends the RPC to every client. The host sends
            // the RPC directly. Either way, the local DoActivateTurbo below uses up the id, so the
            // echoed call with the same id is ignored.
            CmdActivateTurbo(id);
        }
        else
        {
            // Only call ClientRPC if run on server
            RpcActivateTurbo(id);
        }
        DoActivateTurbo(id);
    }

    [Command]
    public void CmdActivateTurbo(int id)
    {
        // Runs on the server and passes the client's id on to every client.
        RpcActivateTurbo(id);
    }

    [ClientRpc]
    public void RpcActivateTurbo(int id)
    {
        DoActivateTurbo(id);
    }

    void DoActivateTurbo(int id)
    {
        // A call whose id does not match the counter is ignored. That covers the echo of an
        // activation already applied here.
        if (idActivateTurbo != id) return;

        ++idActivateTurbo;
        OnTurboAnimationStarted();
        // The turbo effect and the cut-in are scheduled separately, after TurboDelay and
        // CutInDelay. DoDeactivateTurbo passes these same methods to ClearAction.
        Manager<EventManager>.Inst.Delay(DoTurboActivated, TurboDelay);
        Manager<EventManager>.Inst.Delay(DoCutInActivated, CutInDelay);

        // There is no clamp here. With the default required energy and capacity both at 5, a full
        // meter drops to 0.
        SpecialEnergy = SpecialEnergy - EnergyRequiredForSpecial;

        Manager<AudioManager>.Inst.Play(TurboSound);
    }

    void DoTurboActivated()
    {
        OnTurboActivated();
    }

    void DoCutInActivated()
    {
        // Finds the cut-in whose GoalId matches the goal slot of this player's PlayerManager
        // entry, and fires it with this Id.
        CutIn.AllInCurrentScene.Find(Manager<PlayerManager>.Inst[Id].GoalSlot.getGoalId(), 
                                     (cutIn, goalId) => cutIn.GoalId == goalId).FireCutIn(Id);
    }

    void DoCutInStopped()
    {
        CutIn.AllInCurrentScene.Find(Manager<PlayerManager>.Inst[Id].GoalSlot.getGoalId(), 
                                     (cutIn, goalId) => cutIn.GoalId == goalId).StopCutIn();
    }

    /// <summary>
    /// On a client, only the command is sent. The local effect arrives later through the server's
    /// RPC, unlike activation, which also runs at once.
    /// </summary>
    public void DeactivateTurbo()
    {
        // Only call command if run on client
        if (!isServer)
        {
            CmdDeactivateTurbo();
            return;
        }

        // Only call ClientRPC if run on server
        RpcDeactivateTurbo();
        DoDeactivateTurbo();
    }

    [Command]
    public void CmdDeactivateTurbo()
    {
        RpcDeactivateTurbo();
    }

    [ClientRpc]
    public void RpcDeactivateTurbo()
    {
        DoDeactivateTurbo();
    }

    void DoDeactivateTurbo()
    {
        OnTurboDeactivated();
        DoCutInStopped();

        // Clears the two callbacks that DoActivateTurbo scheduled.
        Manager<EventManager>.Inst.ClearAction(DoTurboActivated);
        Manager<EventManager>.Inst.ClearAction(DoCutInActivated);

        // Besides the call above, OnTurboDeactivated is raised again on each of the next five
        // physics steps.
        framesToDeactivateTurbo = 5;
    }

    #endregion

    #region Communication with other components

    /// <summary>
    /// Adds special energy to the player's special meter.
    /// </summary>
    /// <param name="energyToAdd">The amount of energy to add.</param>
    public void AddSpecialEnergy(int energyToAdd)
    {
        // True only when this addition crosses the threshold from below. Example: energy 3, add 2,
        // threshold 5 gives true; at 5 already, adding more gives false.
        bool justCharged = SpecialEnergy < EnergyRequiredForSpecial && SpecialEnergy + energyToAdd >= EnergyRequiredForSpecial;

        // Kept between 0 and EnergyCapacity, so a negative amount cannot push the meter below
        // zero.
        SpecialEnergy = Mathf.Clamp(SpecialEnergy + energyToAdd, 0, EnergyCapacity);

        // Play a sound if we have built meter to charge for special
        if (justCharged)
        {
            Manager<AudioManager>.Inst.Play(SpecialEnergyChargedSound);
        }
    }

    public void SetForce(Vector2 force)
    {
        // Both the tracked velocity and the body are set, so the next FixedUpdate eases from the
        // new velocity toward the input instead of undoing it.
        currentVelocity = force;
        rigidbody.velocity = force;
    }

    public void SetForceWithMass(Vector2 force)
    {
        // Dividing by mass makes the change mass-scaled. Example: a force of (10, 0) on mass 2
        // sets the velocity to (5, 0).
        currentVelocity = force / rigidbody.mass;
        rigidbody.velocity = force / rigidbody.mass;
    }

    public void AddForce(Vector2 force)
    {
        currentVelocity += force;
        rigidbody.velocity += force;
    }

    public void AddForceWithMass(Vector2 force)
    {
        currentVelocity += force / rigidbody.mass;
        rigidbody.velocity += force / rigidbody.mass;
    }

    /// <summary>
    /// Returns the character to its starting position.
    /// </summary>
    public void ResetPosition()
    {
        if (!IsMirrorSentry)
        {
            // Any return already in progress is stopped first, so a second reset starts the walk
            // again from the current position. Sentries never return.
            StopAllCoroutines();
            StartCoroutine(ReturnToStart());
        }
    }

    #endregion

    #region Animation

    /// <summary>
    /// Plays an animation.
    /// </summary>
    public void PlayAnimation(Direction animationDir, string animationState)
    {
        OnPlayAnimation(animationDir, animationState);
    }

    public void PlayAnimationForced(Direction animationDir, string animationState)
    {
        OnPlayAnimationForced(animationDir, animationState);
    }

    public void AnimationFreeze(bool freeze)
    {
        OnAnimationFreeze(freeze);
    }

    public void AnimationChargeFreeze(bool freeze)
    {
        OnAnimationChargeFreeze(freeze);
    }

    private void AnimateCharacter(Vector2 direction)
    {
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // Atan2 gives the angle in degrees, with 0 meaning right and 90 meaning up. A zero
        // direction counts as not moving and keeps the current facing.
        AnimateCharacter(direction, angle, direction != Vector2.zero);
    }

    private void AnimateCharacter(Vector2 direction, float angle, bool moving)
    {
        if (direction != Vector2.zero)
        {
            CurrentAnimationDirection = angle.toAnimationDirection();
        }

        // Priority order: a forced animation name first, then "Hit" while swinging, then "Run" or
        // "Idle".
        if (!string.IsNullOrEmpty(ForceAnimation))
        {
            PlayAnimation(CurrentAnimationDirection, ForceAnimation);
        }
        else if (chargeRacket.Swinging)
        {
            PlayAnimation(CurrentAnimationDirection, "Hit");
        }
        else if (moving)
        {
            PlayAnimation(CurrentAnimationDirection, "Run");
        }
        else
        {
            PlayAnimation(CurrentAnimationDirection, "Idle");
        }
    }

    #endregion

    private IEnumerator ReturnToStart()
    {
        // While this is set, FixedUpdate skips the special, input animation and run particles, and
        // takes the body velocity as its own.
        isReturningToStart = true;

        chargeRacket.Reset();

        // Wait a bit before moving back
        yield return initialWait;

        float t = 0;
        // The nav tick starts at Id * 2 and goes round modulo 8, so the players path-find on
        // different steps. Example: Id 3 starts at 6 and first path-finds on the third step (6, 7,
        // 0).
        int navTick = Id * 2;
        while (t < 2.9f)
        {
            // Only calculate every 8th frame, per player
            if (navTick == 0)
            {
                rigidbody.velocity = Speed * Navigation.GetDir(gameObject,
                                                               rigidbody.position,
                                                               startPosition,
                                                               collider.size * 0.95f,
                                                               0.25f,
                                                               0.5f);
            }
            // Between path-finding steps, the body keeps its last velocity, which FixedUpdate
            // passes through.
            AnimateCharacter(rigidbody.velocity);

            yield return waitForFixedUpdate;
            t += Time.deltaTime;
            navTick = (navTick + 1) % 8;

            // Stop when we get to where we want to go
            if ((startPosition - rigidbody.position).magnitude <= 0.2f)
            {
                // Within 0.2 units of the start it stops early; otherwise the walk lasts up to 2.9
                // s.
                break;
            }
        }
        rigidbody.velocity = Vector2.zero;

        // Move the character the rest of the way over a few frames
        Vector2 currentPos = rigidbody.position;
        Vector2 difference = startPosition - currentPos;
        AnimateCharacter(difference);
        // Nine steps of interpolation put the body at i/9 of the way, so on the ninth step it sits
        // exactly on startPosition.
        for (int i = 1; i <= 9; ++i)
        {
            rigidbody.position = Vector2.Lerp(currentPos, startPosition, i / 9f);
            yield return waitForFixedUpdate;
        }

        // Set idle animation and initial facing again
        CurrentAnimationDirection = InitialFacing;
        PlayAnimation(CurrentAnimationDirection, "Idle");

        // Allow for a bit more time to push the last bits of the lag away
        while (t < 3.2f)
        {
            // The interpolation steps do not add to t, so this hold runs until t reaches 3.2. An
            // early arrival, with a small t, makes the hold longer.
            t += Time.deltaTime;
            yield return waitForFixedUpdate;
        }

        isReturningToStart = false;
    }

    private void OnDestroy()
    {
        // Keeps the static list and the camera targets from pointing at a destroyed player.
        AllInCurrentScene.Remove(this);

        if (Manager<BELTETRACamera>.Inst)
        {
            Manager<BELTETRACamera>.Inst.CameraTargets.Remove(GetComponent<CameraTarget>());
        }
    }

    private void OnDisable()
    {
        // Discard any set holes
        if (Manager<ColorHoleManager>.Inst)
        {
            // Clears the slot indexed 0-based by Id - 1, but only when a ColorHoleManager exists.
            Manager<ColorHoleManager>.Inst.Holes[Id - 1] = null;
        }
    }
}
