/*
 * A turbo special that runs a black-hole object and, while it runs, pulls every active
 * SMBlackHoleVulnerable object toward it. The server instantiates and spawns the black hole once,
 * with authority for network player 1's connection, and syncs its netId so clients can resolve it.
 * Activation only clears the timer. The server's "BlackHole" animation event sets the synced
 * DurationRemaining. Every peer watches that value for edges to start or stop the black-hole
 * animation and looping sound and to show or hide the object.
 */
using Mirror;
using UnityEngine;

public class SMBlackHole : NetworkBehaviour
{
    public GameObject BlackHolePrefab;
    private GameObject blackHole;
    private Animator blackHoleAnim;

    [SyncVar]
    private uint blackHoleNetId;
    private bool spawned;

    public AnimationCurve GravityAttraction;

    [Range(0f, 15f)]
    public float DurationMax = 10f;
    [SyncVar]
    [Range(0f, 15f)]
    public float DurationRemaining;
    private float prevDurationRemaining;

    public string ActivatedSound;
    [SplitRange(0f, 1f, 10f)]
    public float SoundDelay;

    private AnimationsSpine anim;

    public GameObject EnergyStrandsPrefab;
    public Vector3 EnergyStrandsOffset;
    private ParticleSystem[] strandParticles;

    public GameObject LightningPrefab;
    public Vector3 LightningOffset;
    private ParticleSystem[] lightningParticles;

    private void Awake()
    {
        Player player = GetComponent<Player>();

        anim = GetComponent<AnimationsSpine>();

        GameObject energyStrands = Instantiate(EnergyStrandsPrefab);
        energyStrands.transform.parent = transform;
        energyStrands.transform.localPosition = EnergyStrandsOffset;
        strandParticles = energyStrands.GetComponentsInChildren<ParticleSystem>();
        strandParticles.ForEach(ps => ps.enableEmission(false));

        GameObject lightning = Instantiate(LightningPrefab);
        lightning.transform.parent = transform;
        lightning.transform.localPosition = LightningOffset;
        lightningParticles = lightning.GetComponentsInChildren<ParticleSystem>();
        lightningParticles.ForEach(ps => ps.enableEmission(false));

        // Spine animation events: the integer payload gives a frame count and the float gives
        // shake strength.
        anim.OnEvent += (trackEntry, e) =>
        {
            switch (e.Data.Name)
            {
                case "BlackHole":
                    Debug.Log($"Android | name: {e.Data.Name} | time: {trackEntry.AnimationTime}");
                    // Only the server writes the synced duration and moves the hole to the
                    // player's position.
                    if (isServer)
                    {
                        DurationRemaining = DurationMax;
                        blackHole.transform.position = transform.position;
                    }
                    break;
                case "EnergyStrands":
                    Debug.Log($"Android | name: {e.Data.Name} | time: {trackEntry.AnimationTime} | int (frames): {e.Int}");
                    SMUtils.FireParticlesForFrames(strandParticles, e.Int);
                    break;
                case "LightningBall":
                    Debug.Log($"Android | name: {e.Data.Name} | time: {trackEntry.AnimationTime} | int (frames): {e.Int}");
                    SMUtils.FireParticlesForFrames(lightningParticles, e.Int);
                    break;
                case "ScreenShake":
                    Debug.Log($"Android | name: {e.Data.Name} | time: {trackEntry.AnimationTime} | int (frames): {e.Int} | float (strength): {e.Float}");
                    SMUtils.ShakeForFrames(e.Int, e.Float);
                    break;
            }
        };

        player.OnTurboActivated += ActivateSpecial;
        player.OnTurboDeactivated += DeactivateSpecial;
    }

    private void Update()
    {
        // Resolved lazily: the server creates the object, while clients look it up by the synced
        // netId and retry each Update until it is registered.
        if (!blackHole)
        {
            if (isServer)
            {
                blackHole = Instantiate(BlackHolePrefab);
            }
            else if (NetworkIdentity.spawned.TryGetValue(blackHoleNetId, out NetworkIdentity identity))
            {
                blackHole = identity.gameObject;
            }
            if (blackHole)
            {
                blackHoleAnim = blackHole.GetComponent<Animator>();
            }
        }

        // The spawn happens once, deferred until the network manager allows spawning.
        if (isServer && !spawned && blackHole && BELTETRANetworkManager.Inst.CanSpawn)
        {
            NetworkServer.SpawnWithClientAuthority(blackHole, BELTETRANetworkManager.Inst.GetNetworkPlayer(1).NetworkInfo.connectionToClient);
            blackHoleNetId = blackHole.GetComponent<NetworkIdentity>().netId;
            spawned = true;
        }
    }

    private void FixedUpdate()
    {
        // Only the server counts down; clients receive the value through the SyncVar.
        if (isServer && DurationRemaining > 0f)
        {
            DurationRemaining -= Time.deltaTime;
            if (DurationRemaining <= 0f)
            {
                DurationRemaining = 0f;
                DeactivateSpecial();
            }
        }

        if (blackHole)
        {
            // Rising edge of the remaining time restarts the animation and sound on every peer; the
            // falling edge stops the sound.
            if (prevDurationRemaining <= 0f && DurationRemaining > 0f)
            {
                blackHoleAnim.PlayFromBeginning("BlackHole");
                Manager<EventManager>.Inst.Delay(playTurboSound, SoundDelay);
            }
            else if (prevDurationRemaining > 0f && DurationRemaining <= 0f)
            {
                Manager<AudioManager>.Inst.StopInstance("blackHole" + GetInstanceID());
            }
            blackHole.SetActive(DurationRemaining > 0f);
        }

        prevDurationRemaining = DurationRemaining;

        if (DurationRemaining > 0f && blackHole)
        {
            // The pull is shared among the balls, with a floor of 1 to avoid dividing by zero;
            // with 3 balls each object gets a third of the curve value.
            int totalBalls = Mathf.Max(1, Manager<BallManager>.Inst.Balls.Count);
            foreach (SMBlackHoleVulnerable obj in SMBlackHoleVulnerable.AllInCurrentScene)
            {
                if (!obj.isActiveAndEnabled)
                    continue;

                Ball ball = obj.GetComponent<Ball>();
                if (ball && ball.DisablePuck)
                    continue;

                NetworkIdentity networkIdentity = obj.GetComponent<NetworkIdentity>();
                // Objects with a NetworkIdentity are moved only by the peer with authority, while
                // objects without one are moved on every peer.
                if (networkIdentity && !networkIdentity.hasAuthority)
                    continue;

                Vector2 bhPosition = new Vector2(blackHole.transform.position.x, blackHole.transform.position.y);
                Vector2 offset = new Vector2(obj.transform.position.x, obj.transform.position.y) - bhPosition;

                // The curve is indexed by distance from the hole's centre.
                float magnitude = GravityAttraction.Evaluate(offset.magnitude);
                magnitude /= totalBalls;

                Vector2 newVel = offset.normalized * magnitude * obj.GravityModifier * Time.deltaTime;

                Rigidbody2D rBody = obj.GetComponent<Rigidbody2D>();
                if (rBody != null)
                {
                    float oldMagnitude = rBody.velocity.magnitude;

                    // The offset points from the hole to the object, so subtracting it pulls the
                    // object inward.
                    rBody.velocity -= newVel;

                    if (obj.ClampSpeed)
                    {
                        // ClampSpeed keeps the previous speed and only bends the direction.
                        rBody.velocity = rBody.velocity.normalized * oldMagnitude;
                    }
                }
                else
                {
                    // Without a rigidbody, the pull is applied directly as a position
                    // displacement.
                    obj.transform.position -= (Vector3)newVel;
                }
            }
        }
    }

    private void playTurboSound()
    {
        Manager<AudioManager>.Inst.PlayLoop(ActivatedSound, "blackHole" + GetInstanceID());
    }

    public void ActivateSpecial()
    {
        if (!enabled)
            return;
        // Clears the timer instead of starting it; the "BlackHole" animation event later sets the
        // full duration.
        DurationRemaining = 0f;
        prevDurationRemaining = 0f;
    }
    public void DeactivateSpecial()
    {
        DurationRemaining = 0f;
    }
}
