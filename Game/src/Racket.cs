/*
 * A trigger collider on a player's racket that, while enabled, reacts to balls, black-hole objects
 * and other players it touches. Awake leaves the collider off, and it only reacts between Enable
 * and Disable. Disable also clears the ignore lists, so each ball or player is handled at most
 * once per enabled period. A ball touch on the player with authority is forwarded through
 * PlayerCommands. HandleBallHit then applies the hit's effects: sounds, a hit effect, speed and
 * damage settings, the latest hitter, a timescale request and camera shake.
 */
using System.Collections.Generic;
using UnityEngine;

public class Racket : MonoBehaviour
{
    public Player Player { get; private set; }

    public GameObject HitEffectPrefab;

    [Range(0f, 10f)]
    public float BaseSpeedOnHit = 1f;
    [Range(0f, 10f)]
    public float AddedSpeedOnHit = 1f;
    [Range(0f, 50f)]
    public float PlayerKnockbackOnHit = 17f;
    [Range(0f, 100f)]
    public float BlackHoleForceOnHit = 14f;

    [Range(0f, 2f)]
    public float SecondsPausedOnHit;
    [Range(0f, 2f)]
    public float SecondsPausedModifier;
    [Range(0f, 1f)]
    public float ShakeTimeModifier;
    [Range(0f, 1f)]
    public float ShakeStrengthModifier;

    [Range(0f, 1f)]
    public float ShakeOnHitTime = .075f;
    [Range(0f, 1f)]
    public float ShakeOnHitStrength = .1f;

    [Range(0f, 3f)]
    public float BallInfluenceMultiplier = 1f;
    [Range(0f, 5f)]
    public int BallDamage = 1;
    [Range(0f, 3f)]
    public float BallDamagerRadiusMultiplier = 1f;

    public float ExtraSpeedDecayImmunity = .5f;

    public string HitSound;

    public AnimationCurve FreezeTimescale;

    private PlayerCommands playerCommands;
    private PlayerManager playerManager;
    private PauseManager pauseManager;
    private Shaker cameraShaker;

    private Collider2D collider;

    /// <summary>
    /// Balls and players already handled since the last Disable, so an object that stays
    /// overlapping or re-enters during the same enabled period gets no second reaction.
    /// </summary>
    private List<Ball> ballsToIgnore = new List<Ball>();
    private List<Player> playersToIgnore = new List<Player>();

    private void Awake()
    {
        Player = GetComponentInParent<Player>();
        playerCommands = GetComponentInParent<PlayerCommands>();

        collider = GetComponent<Collider2D>();

        cameraShaker = Camera.main.GetComponent<Shaker>();

        collider.enabled = false;
    }

    private void Start()
    {
        playerManager = Manager<PlayerManager>.Inst;
    }
    
    public void Enable()
    {
        collider.enabled = true;
    }

    public void Disable()
    {
        collider.enabled = false;
        ballsToIgnore.Clear();
        playersToIgnore.Clear();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();
        // Only the side with authority over this racket's Player reports ball hits, and a ball is
        // remembered only when it is actually reported.
        if (Player.hasAuthority && ball && !ballsToIgnore.Contains(ball))
        {
            ballsToIgnore.Add(ball);

            // The racket's local up direction: z rotation plus 90 degrees, in radians, so a z of 0
            // gives π/2 and the direction (cos, sin) = (0, 1).
            float angle = (transform.rotation.eulerAngles.z + 90f) * Mathf.Deg2Rad;

            playerCommands.BallHit(BELTETRANetworkManager.Inst.GetNetworkPlayer(Player.Id).NetworkIdentity, ball, angle);
            playerCommands.SetBallInfluencingInput(ball);
        }

        // Black-hole objects are never added to an ignore list, so they are pushed on every
        // trigger entry.
        SMBlackHoleObject smBlackHoleObj = other.GetComponent<SMBlackHoleObject>();
        if (smBlackHoleObj)
        {
            float angle = (transform.rotation.eulerAngles.z + 90f) * Mathf.Deg2Rad;

            float force = BlackHoleForceOnHit * smBlackHoleObj.HitForceModifier;
            smBlackHoleObj.HitTowardsVector(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * force);
        }

        Player player = other.GetComponent<Player>();
        if (player && !playersToIgnore.Contains(player))
        {
            playersToIgnore.Add(player);

            float angle = (transform.rotation.eulerAngles.z + 90f) * Mathf.Deg2Rad;
            Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);

            // The direction is already unit length, so the knockback's magnitude is exactly
            // PlayerKnockbackOnHit.
            player.SetForceWithMass(dir.normalized * PlayerKnockbackOnHit);
        }
    }

    public void HandleBallHit(Ball ball)
    {
        Manager<AudioManager>.Inst.Play(HitSound, .6f);
        // The third argument is 1 plus 35% of the ball's multiplier above 1: a multiplier of 2
        // gives 1.35, and 1 gives 1.0.
        Manager<AudioManager>.Inst.Play(HitSound, .4f, 1f + (ball.OnHitSecondsPausedMultiplier - 1f) * .35f);

        Instantiate(HitEffectPrefab, ball.transform.position.plusZ(-1f), ball.transform.rotation);

        ball.InfluenceRotMultiplier = BallInfluenceMultiplier;

        // Extra speed is first raised to at least BaseSpeedOnHit, then AddedSpeedOnHit is added;
        // with both at 1, an extra speed of 0.2 becomes 2 and one of 3 becomes 4.
        ball.ExtraSpeed = Mathf.Max(ball.ExtraSpeed, BaseSpeedOnHit) + AddedSpeedOnHit;
        ball.ExtraSpeedDecayImmunityTimer = ExtraSpeedDecayImmunity;

        ball.DamageToBreakables = BallDamage;
        ball.DamagerRadiusMultiplier = BallDamagerRadiusMultiplier;

        // The owner is looked up through the parent's Player component and its Id, and that
        // player's goal slot is recorded on the ball as its latest hitter.
        GoalSlot latestHitter = playerManager[transform.parent.GetComponent<Player>().Id].GoalSlot;
        ball.SetLatestHitter(latestHitter);

        // Requests a timescale of 0 for the paused seconds scaled by the ball; for example (0.1 +
        // 0.05) × 2 gives 0.3 seconds.
        Manager<TimeManager>.Inst.TimescaleRequests.Add(this, 0f,
                (SecondsPausedOnHit + SecondsPausedModifier) * ball.OnHitSecondsPausedMultiplier);

        cameraShaker.Strength = ShakeOnHitStrength + ShakeStrengthModifier;
        // Seconds become frames at 60 per second: 0.075 with a zero modifier and multiplier 1
        // gives floor(4.5) = 4 frames.
        cameraShaker.ShakeForFrames(Mathf.FloorToInt((ShakeOnHitTime + ShakeTimeModifier)
            * ball.OnHitSecondsPausedMultiplier * 60f));
    }

    /// <summary>
    /// Editor gizmos: a white sphere at the pivot and a small blue one 0.3 units along local up,
    /// the same direction used for hits.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, .25f);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position + transform.TransformDirection(0f, .3f, 0f), .1f);
    }
}
