/*
 * While a ball stays in the trigger, it is pointed straight away from this object's centre and
 * given extra speed that grows toward the centre.
 */
using UnityEngine;

public class PushBallOnTrigger : MonoBehaviour
{
    [Range(0f, 20f)]
    public float MinExtraSpeed;
    [Range(0f, 20f)]
    public float MaxExtraSpeed = 10f;

    public void OnTriggerStay2D(Collider2D collision)
    {
        Ball ball = collision.GetComponent<Ball>();
        if (ball)
        {
            Vector2 v = ball.transform.position.to2() - base.transform.position.to2();

            float dist = v.magnitude;
            // t is 1 at the centre and 0 at half the X scale: scale 4 and distance 1 give t 0.5.
            // Lerp clamps t, and ExtraSpeed accumulates every step.
            float t = 1f - dist / (base.transform.localScale.x / 2f);
            float extraSpeed = Mathf.Lerp(MinExtraSpeed, MaxExtraSpeed, t);
            ball.ExtraSpeed = ball.ExtraSpeed + extraSpeed;

            ball.SetDirectionVector(v);
        }
    }
}
