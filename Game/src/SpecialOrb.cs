/*
 * Drives a pooled collectible orb. It lives for Life seconds, then fades over FadeTime and
 * releases itself to the pool. Touching a non-sentry player grants one special energy and releases
 * it at once. Each physics step applies the acceleration gathered on the previous step, enforces a
 * minimum speed and recomputes the pull toward charging rackets. OnRelease resets life, fading and
 * colour, so a reused orb starts fresh.
 */
using UnityEngine;

public class SpecialOrb : MonoBehaviour
{
    public AnimationCurve ChargeAttraction;
    public Vector2 Acceleration;
    public bool Fading;
    private float fadeTime;
    public string CollectSound;

    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private ParticleSystem particles;

    /// <summary>
    /// Captured once in Start, so rackets created later never attract this orb.
    /// </summary>
    private PlayerChargeRacketComponent[] playerRackets;

    [Range(0.1f, 20f)]
    public float OriginalLife = 5f;

    [Range(0.1f, 20f)]
    public float Life = 5f;

    [Range(0f, 5f)]
    public float MinSpeed = 1f;

    [Range(0.1f, 5f)]
    public float FadeTime = 1f;

    /// <summary>
    /// Looked up on first use and cached.
    /// </summary>
    private Rigidbody2D Rigidbody
    {
        get
        {
            if (rb == null)
            {
                return rb = GetComponent<Rigidbody2D>();
            }
            return rb;
        }
    }

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        particles = GetComponentInChildren<ParticleSystem>();
    }

    private void OnRelease()
    {
        Life = OriginalLife;
        Fading = false;
        spriteRenderer.color = Color.white;
    }

    private void Start()
    {
        playerRackets = FindObjectsOfType<PlayerChargeRacketComponent>();
    }

    public void SetSpeedAndDirection(float? speed, Vector2? direction)
    {
        // A null argument keeps the current value: velocity (3,4) with speed 10 and no direction
        // gives (6,8).
        Vector2 velocity = (speed ?? Rigidbody.velocity.magnitude) * (direction ?? Rigidbody.velocity.normalized);
        Rigidbody.velocity = velocity;
    }

    public void SetDrag(float drag)
    {
        Rigidbody.drag = drag;
    }

    public void Fade()
    {
        fadeTime = 0f;
        Fading = true;
    }

    private void Update()
    {
        if (Fading)
        {
            fadeTime += Time.deltaTime;
            // lifeT runs 0 to 1 over FadeTime, fading the colour from white to clear; at 0.5 alpha
            // is half.
            float lifeT = fadeTime / FadeTime;
            if (lifeT >= 1f)
            {
                gameObject.Release();
                return;
            }
            else
            {
                spriteRenderer.color = Color.Lerp(Color.white, Color.clear, lifeT);
            }
        }
        else if (Life > 0f)
        {
            // Life runs down only while not fading; reaching zero starts the fade and returns
            // before emission updates that frame.
            Life -= Time.deltaTime;
            if (Life <= 0f)
            {
                Fade();
                return;
            }
        }
        // Particles emit only while the orb is not fading.
        particles.enableEmission(!Fading);
    }

    private void FixedUpdate()
    {
        // Acceleration is the sum built at the end of the previous step, so racket pull acts one
        // step late.
        Rigidbody.velocity += Acceleration * Time.deltaTime;
        if (Rigidbody.velocity.magnitude < MinSpeed)
        {
            // A zero velocity normalizes to zero, so a stopped orb stays stopped.
            Rigidbody.velocity = Rigidbody.velocity.normalized * MinSpeed;
        }
        Acceleration = Vector2.zero;
        for (int i = 0; i < playerRackets.Length; i++)
        {
            PlayerChargeRacketComponent racket = playerRackets[i];
            if (racket && racket.gameObject.activeSelf && racket.Charging)
            {
                Vector2 toRacket = new Vector2(racket.transform.position.x, racket.transform.position.y) - new Vector2(transform.position.x, transform.position.y);
                // The curve maps distance to pull strength; pulls from several charging rackets
                // add up.
                float attraction = ChargeAttraction.Evaluate(toRacket.magnitude);
                Acceleration += toRacket.normalized * attraction;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Player player = other.GetComponent<Player>();
        if (player && !player.IsMirrorSentry)
        {
            Manager<AudioManager>.Inst.Play(CollectSound);
            player.AddSpecialEnergy(1);
            gameObject.Release();
        }
    }
}
