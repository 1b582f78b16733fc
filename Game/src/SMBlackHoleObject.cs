/*
 * Counts how long the object has existed, maps that age through a curve to a hit-force factor, and
 * replaces the rigidbody's velocity only with sufficiently strong hits.
 */
using UnityEngine;

public class SMBlackHoleObject : MonoBehaviour
{
    public float HitForceModifier
    {
        get
        {
            return HitForceModifierOverTime.Evaluate(SecondsAlive);
        }
    }
    public AnimationCurve HitForceModifierOverTime;
    public float SecondsAlive;
    [Range(1f, 5f)]
    public float HitFilterMultiplier = 2;
    Rigidbody2D rb;
    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        SecondsAlive += Time.deltaTime;
    }
    public void HitTowardsVector(Vector2 vector)
    {
        // With multiplier 2 and current speed 3, only vectors of magnitude 6 or more replace the
        // velocity; weaker hits are ignored.
        if (vector.magnitude >= HitFilterMultiplier * rb.velocity.magnitude)
        {
            rb.velocity = vector;
        }
    }
}
