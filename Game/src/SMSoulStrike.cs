using Mirror;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

/// <summary>
/// This is used by Soul Strike Racket special.
/// </summary>
public class SMSoulStrike : NetworkBehaviour
{
    [SyncVar]
    public bool SoulStrikeOnHit;

    [Range(0, 100)]
    public float SoulStrikeBallSpeed = 30;

    /** Balls that are currently soul strike balls. */
    private List<Ball> soulStrikedBalls = new List<Ball>(10);

    private bool isBeingDeactivated;

    /// <summary>
    /// If the soul striking effect should be running on balls that are
    /// hit by the player beyond the first hit.
    /// </summary>
    public bool SoulStrikeOnBall;

    private Racket racketOnPlayer;
    private AnimationsSpine anim;

    /// <summary>
    /// This prefab is the particle effect that emits from Shiranui via
    /// custom animation events that gather soul energy.
    /// </summary>
    public GameObject SoulEnergyPrefab;
    public Vector3 SoulEnergyOffset;
    private ParticleSystem[] energyParticles;

    /// <summary>
    /// Below this line are spheres that follow behind the player to show the
    /// energy. They don't need custom events for firing, there's always some
    /// on the screen.
    /// </summary>
    [Range(1, 10)]
    public int SoulFlames = 4;
    public GameObject SoulFlamePrefab;
    private GameObject[] soulFlames;

    /// <summary>
    /// Sound played when the special is activated.
    /// </summary>
    public string ActivatedSound;

    [SplitRange(0, 1, 10)]
    public float SoundDelay;

    private void Awake()
    {
        Player player = GetComponent<Player>();
        anim = GetComponent<AnimationsSpine>();
        racketOnPlayer = GetComponentInChildren<Racket>();

        // Nice method to register the lambda here -- but it never gets removed!
        Manager<BallManager>.Inst.RegisterOnBallInstantiated(b =>
        {
            b.EventOnBallHit += (ballObj, playerObj, ballPos, dirRads) =>
            {
                // This is our ball
                Ball ball = ballObj.GetComponent<Ball>();

                // We hit it on our own racket?
                Racket racket = playerObj.GetComponentInChildren<Racket>();

                // Only hits with this player's own racket while the special is primed count, so
                // another player's racket hitting the ball never triggers or ends the special.
                if (this.SoulStrikeOnHit && racket == racketOnPlayer)
                {
                    ball.SoulStrikeSpirit.FireSoulStrikeEffect(racket.Player);

                    // The ball is tracked here so FixedUpdate keeps overriding its speed and input
                    // after the special has ended.
                    soulStrikedBalls.Add(ball);

                    // One strike per activation: the special ends on the first qualifying hit.
                    DeactivateSpecial();
                }
            };
        });

        GameObject energy = Instantiate(SoulEnergyPrefab);
        energy.transform.parent = this.transform;
        energy.transform.localPosition = SoulEnergyOffset;
        energyParticles = energy.GetComponentsInChildren<ParticleSystem>();
        // Emission starts off; animation events switch it on for a set number of frames.
        ArrayExtensions.ForEach(energyParticles, ps => ps.enableEmission(false));

        soulFlames = new GameObject[SoulFlames];
        for (int i = 0; i < soulFlames.Length; i++)
        {
            soulFlames[i] = Instantiate(SoulFlamePrefab);
            soulFlames[i].transform.position = this.transform.position;
            SpringJoint2D joint = soulFlames[i].GetComponentInChildren<SpringJoint2D>();
            joint.connectedBody = this.GetComponent<Rigidbody2D>();
            // Random scaling of distance, frequency and anchor keeps the flames from moving in
            // lockstep.
            joint.distance = joint.distance * UnityEngine.Mathf.Lerp(.75f, 1.1f, UnityEngine.Random.value);
            joint.frequency = joint.frequency * UnityEngine.Mathf.Lerp(.85f, 1.15f, UnityEngine.Random.value);
            joint.anchor = joint.anchor + new Vector2(UnityEngine.Mathf.Lerp(-.5f, .1f, UnityEngine.Random.value), UnityEngine.Mathf.Lerp(-.5f, .1f, UnityEngine.Random.value));
        }

        anim.OnEvent += (trackEntry, e) =>
        {
            switch (e.Data.Name)
            {
                case "SoulEnergy":
                    Debug.Log("Jalvovio | name: " + e.Data.Name + " | time: " + trackEntry.AnimationTime + " | int (frames): " + e.Int);
                    SMUtils.FireParticlesForFrames(energyParticles, e.Int);
                    break;
            }
        };

        // Handle special animation ending
        anim.OnEnd += (trackEntry) =>
        {
            // This flag stops a Special animation that finishes after deactivation from priming
            // the special again.
            if (!isBeingDeactivated)
            {
                if (trackEntry.Animation.Name == "Special")
                {
                    Debug.Log("Jalvovio | animation ended: " + trackEntry.Animation.Name + " | time: " + trackEntry.AnimationTime);
                    // The special is primed only once the Special animation has fully ended, not
                    // when turbo starts.
                    SoulStrikeOnHit = true;

                    // Reset soul flames
                    foreach (var flame in soulFlames)
                    {
                        // Flames jump to the player so they do not spring in from where they were
                        // last left.
                        flame.transform.position = this.transform.position;
                    }
                }
            }
        };

        player.OnTurboActivated += ActivateSpecial;
        player.OnTurboDeactivated += DeactivateSpecial;
    }

    private void FixedUpdate()
    {
        foreach (GameObject flame in soulFlames)
        {
            // Flame visibility follows the synced flag every step, so it also shows on clients.
            flame.SetActive(SoulStrikeOnHit);
        }

        // Update balls based on strike state (here will outlive Soul Strike special)
        for (int i = 0; i < soulStrikedBalls.Count; i++)
        {
            Ball ball = soulStrikedBalls[i];

            // A ball stays in the list only while its own strike is active, so the boost outlives
            // this special but not the ball's effect.
            if (ball.SoulStrikeSpirit.SoulStrikeActive)
            {
                // Math.Max keeps any larger extra speed the ball already has; with the default 30,
                // a ball at 12 goes to 30 and one at 40 stays at 40.
                ball.ExtraSpeed = Math.Max(SoulStrikeBallSpeed, ball.ExtraSpeed);
                // Cleared every physics step so no player input can steer the strike ball.
                ball.SetInfluencingInput(null);
            }
            else
            {
                // Removing at i and stepping back keeps the next ball from being skipped.
                soulStrikedBalls.RemoveAt(i);
                i--;
            }
        }
    }

    private void playTurboSound()
    {
        Manager<AudioManager>.Inst.Play(ActivatedSound);
    }

    public void ActivateSpecial()
    {
        // A disabled component ignores turbo activation, but deactivation still runs.
        if (!enabled)
        {
            return;
        }

        Manager<EventManager>.Inst.Delay(() => playTurboSound(), SoundDelay);

        // Clearing the flag lets the next Special animation end prime the strike.
        isBeingDeactivated = false;
    }

    public void DeactivateSpecial()
    {
        SoulStrikeOnHit = false;

        isBeingDeactivated = true;

        foreach (var flame in soulFlames)
        {
            flame.SetActive(false);
        }
    }
}
