/*
 * Turns a crystal to face its velocity and switches a separately instantiated particle system that
 * follows it through MatchTransform.
 */
using Smooth;
using UnityEngine;

public class CrystalFire : MonoBehaviour
{
    public GameObject ParticlesPrefab;
    public Vector3 ParticlesOffset;

    public bool ParticlesOn;
    bool prevParticlesOn;

    Rigidbody2D rb;
    SmoothSyncMirror ss;

    ParticleSystem particles;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        ss = GetComponent<SmoothSyncMirror>();

        particles = Instantiate(ParticlesPrefab).GetComponent<ParticleSystem>();
        particles.enableEmission(false);
        var match = particles.GetComponent<MatchTransform>();
        match.Target = transform;
        match.LocalPosition = ParticlesOffset;
    }

    void enableParticleEmission()
    {
        particles.enableEmission(true);
    }


    void Update()
    {
        //Visual tilt
        Vector2 velocity =
            rb.velocity == Vector2.zero && ss ? ss.latestReceivedVelocity.to2() : rb.velocity;
        transform.localRotation = Quaternion.Euler(0, 0, velocity.angleDeg());

        //Particles
        if (ParticlesOn && !prevParticlesOn)
            Manager<EventManager>.Inst.DelayByFrames(enableParticleEmission, 2);
        else if (!ParticlesOn) particles.enableEmission(false);
        prevParticlesOn = ParticlesOn;
    }

    void OnEnable()
    {
        ParticlesOn = true;
    }

    void OnDisable()
    {
        ParticlesOn = false;
        // Update doesn't run on a disabled component, so it is called here to stop emission
        // immediately.
        Update();
    }
}
