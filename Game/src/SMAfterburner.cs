/*
 * A turbo special that, while the synced AfterburnerActive flag is true, gives the player boosted
 * speed, a forced animation and stronger racket knockback. It also blocks normal swings and keeps
 * an enlarged racket collider enabled. Player turbo events only set or clear the flag. FixedUpdate
 * compares the flag with prevAfterburnerActive to apply boosts on the rising edge and restore the
 * values captured in Start on the falling edge. While the timer runs, the racket is re-enabled
 * every RacketInterval seconds so the same balls or players can be hit again.
 */
using Mirror;
using UnityEngine;

public class SMAfterburner : NetworkBehaviour
{
    [Range(0f, 20f)]
    public float Duration = 5f;
    public string TurboAnimation = "Special";
    [Range(0f, 20f)]
    public float NewSpeed = 14f;
    [Range(0f, 50f)]
    public float NewPlayerKnockback = 25f;
    [Range(0f, 2f)]
    public float RacketInterval = .33f;
    public Vector2 RacketSize = new Vector2(1.86f, 1.78f);

    private Player player;
    private PlayerChargeRacketComponent chargeRacket;
    private Racket racket;
    private BoxCollider2D racketCollider;

    /// <summary>
    /// Countdowns that are set on the rising edge and zeroed on the falling edge.
    /// </summary>
    private float duration;
    private float originalSpeed;
    private float originalKnockback;
    private float racketInterval;
    private Vector2 originalRacketSize;

    [SyncVar]
    public bool AfterburnerActive;
    private bool prevAfterburnerActive;

    public GameObject AfterburnerEffect;
    private GameObject effect;

    public string ActivatedSound;
    [SplitRange(0f, 1f, 10f)]
    public float SoundDelay;

    private void Start()
    {
        player = GetComponent<Player>();
        chargeRacket = GetComponent<PlayerChargeRacketComponent>();
        racket = GetComponentInChildren<Racket>();
        racketCollider = racket.GetComponent<BoxCollider2D>();

        originalSpeed = player.Speed;
        originalKnockback = racket.PlayerKnockbackOnHit;
        originalRacketSize = racketCollider.size;

        effect = Instantiate(AfterburnerEffect);
        effect.transform.parent = transform;
        effect.transform.localPosition = new Vector3(0f, 0f, .001f);
        effect.transform.localRotation = Quaternion.identity;
        effect.SetActive(false);

        player.OnTurboActivated += ActivateSpecial;
        player.OnTurboDeactivated += DeactivateSpecial;
    }

    private void playTurboSound()
    {
        Manager<AudioManager>.Inst.PlayLoop(ActivatedSound, "afterburner" + GetInstanceID());
    }

    public void ActivateSpecial()
    {
        if (!enabled)
            return;
        AfterburnerActive = true;
        // Clearing the previous state makes the next FixedUpdate see a rising edge, restarting the
        // duration even if the afterburner was already on.
        prevAfterburnerActive = false;
    }

    public void DeactivateSpecial()
    {
        AfterburnerActive = false;
    }

    private void FixedUpdate()
    {
        if (!prevAfterburnerActive && AfterburnerActive)
        {
            duration = Duration;
            racketInterval = RacketInterval;

            player.Speed = NewSpeed;
            player.ForceAnimation = TurboAnimation;
            racket.PlayerKnockbackOnHit = NewPlayerKnockback;
            chargeRacket.CanSwing = false;
            chargeRacket.CanChainSwing = false;

            effect.SetActive(true);

            racketCollider.size = RacketSize;
            racket.Enable();

            // The loop is keyed by instance id so the falling edge can stop this player's sound.
            Manager<EventManager>.Inst.Delay(playTurboSound, SoundDelay);
        }
        else if (!AfterburnerActive && prevAfterburnerActive)
        {
            duration = 0f;
            racketInterval = 0f;

            player.Speed = originalSpeed;
            player.ForceAnimation = "";
            racket.PlayerKnockbackOnHit = originalKnockback;
            chargeRacket.CanSwing = true;
            chargeRacket.CanChainSwing = false;

            effect.SetActive(false);
            Manager<AudioManager>.Inst.StopInstance("afterburner" + GetInstanceID());

            racketCollider.size = originalRacketSize;
            racket.Disable();
        }

        prevAfterburnerActive = AfterburnerActive;

        // When the timer runs out it only clears the flag; the restore happens on the next
        // FixedUpdate as a falling edge.
        if (duration > 0f)
        {
            duration -= Time.deltaTime;
            if (duration <= 0f)
            {
                DeactivateSpecial();
                return;
            }

            racketInterval -= Time.deltaTime;
            if (racketInterval <= 0f)
            {
                // Adding the interval instead of resetting keeps overshoot: with 0.33 and a
                // remainder of -0.02, the next cycle starts at 0.31.
                racketInterval += RacketInterval;
                // Disable clears the racket's ignore lists before it is re-enabled.
                racket.Disable();
                racket.Enable();
            }
        }
    }
}
