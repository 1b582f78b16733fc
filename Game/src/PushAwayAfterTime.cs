/*
 * Redirects balls that linger inside a trigger toward this object's local up. Trigger callbacks
 * mark each ball as still inside. FixedUpdate drops balls not marked since the last step and adds
 * elapsed time to the rest. Any ball that reaches TimeToPush is redirected and its clock restarts,
 * and then every mark is cleared. Removal is by index from both ListDicts, relying on them listing
 * the same balls in the same order.
 */
using UnityEngine;

public class PushAwayAfterTime : MonoBehaviour
{
    private readonly ListDict<Ball, float> timesInside = new ListDict<Ball, float>(0);
    private readonly ListDict<Ball, bool> stillInside = new ListDict<Ball, bool>(0);

    [Range(0f, 15f)]
    public float TimeToPush = 2f;
    [Range(0f, 1f)]
    public float LerpAmount = 0.25f;

    private void OnTriggerEnter2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();
        if (ball == null)
        {
            return;
        }
        // Entering again restarts the ball's clock at zero.
        timesInside[ball] = 0f;
        stillInside[ball] = true;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();
        if (ball == null)
        {
            return;
        }
        stillInside[ball] = true;
    }

    private void FixedUpdate()
    {
        // Removing at i steps the index back, so the entry that shifts into slot i is checked too.
        for (int i = 0; i < stillInside.Count; i++)
        {
            if (!stillInside.Values[i])
            {
                timesInside.RemoveAt(i);
                stillInside.RemoveAt(i);
                i--;
            }
        }
        for (int j = 0; j < timesInside.Count; j++)
        {
            timesInside.Values[j] += Time.deltaTime;
            if (timesInside.Values[j] >= TimeToPush)
            {
                Ball ball = timesInside.Keys[j];
                // A lerp factor of 1 returns the target angle, so the ball's heading is ignored: Z
                // rotation 0 sends it at 90, straight up.
                ball.SetDirectionRadians(Mathf.LerpAngle(ball.Rigidbody.velocity.angle() * Mathf.Rad2Deg, base.transform.rotation.eulerAngles.z + 90f, 1f) * Mathf.Deg2Rad);
                timesInside.Values[j] = 0f;
            }
        }
        // Clearing marks after use means the next step keeps only balls whose trigger callback
        // fired in between.
        for (int k = 0; k < stillInside.Count; k++)
        {
            stillInside.Values[k] = false;
        }
    }

    /// <summary>
    /// Draws the push direction as a one-unit line ending in a small sphere.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan.withAlpha(0.5f);
        Vector3 normalized = base.transform.TransformDirection(0f, 1f, 0f);
        Gizmos.DrawLine(base.transform.position, base.transform.position + normalized * 1f);
        Gizmos.DrawWireSphere(base.transform.position + normalized * 1f, 0.2f);
    }
}
