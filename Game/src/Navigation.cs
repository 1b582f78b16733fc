/*
 * Picks a movement direction toward a target around 2D colliders. Both points are jittered first.
 * A box cast along the straight line then decides whether the direct path is used. If it is
 * blocked, box casts at 23 rotations of that line are scored by how close their hits land to the
 * target, and a hit point with a clear ray to the target takes precedence. HITS is one static
 * buffer reused by every cast, so each cast overwrites the previous results. The result is a unit
 * vector, or zero when the jittered distance is under the minimum or no candidate was found.
 */
using UnityEngine;

public class Navigation
{
    /// <summary>
    /// Each cast reports at most 20 hits.
    /// </summary>
    private static readonly RaycastHit2D[] HITS = new RaycastHit2D[20];
    private static readonly ContactFilter2D ALL_COLLIDERS_CONTACTFILTER = new ContactFilter2D
    {
        layerMask = ALL_COLLIDERS_LAYERMASK,
        useLayerMask = true
    };

    /// <summary>
    /// Rotation counts: the first gives 360/24 = 15 steps around the start, the second 360/12 = 30
    /// steps around each hit point.
    /// </summary>
    private const int CASTS_TIER1 = 24;
    private const int CASTS_TIER2 = 12;

    private const bool DEBUG = false;
    private const int ALL_COLLIDERS_LAYERMASK = 2305;

    public static Vector2 GetDir(Vector2 currentPos, Vector2 targetPos, Vector2 castSize, float minDistanceToTarget)
    {
        // Uses the default jitter of 0.5 and ignores no object.
        return GetDir(null, currentPos, targetPos, castSize, minDistanceToTarget);
    }

    public static Vector2 GetDir(GameObject originObjectToIgnore, Vector2 currentPos, Vector2 targetPos, Vector2 castSize, float minDistanceToTarget, float positionRandomness = 0.5f)
    {
        Vector2 dirNorm = Vector2.zero;

        // Each coordinate shifts by a uniform amount in [-positionRandomness, positionRandomness].
        currentPos.x += Mathf.Lerp(-positionRandomness, positionRandomness, Random.value);
        currentPos.y += Mathf.Lerp(-positionRandomness, positionRandomness, Random.value);
        targetPos.x += Mathf.Lerp(-positionRandomness, positionRandomness, Random.value);
        targetPos.y += Mathf.Lerp(-positionRandomness, positionRandomness, Random.value);

        Vector2 diff = targetPos - currentPos;
        float distance = diff.magnitude;

        // Closer than minDistanceToTarget, no cast is made and zero is returned.
        if (distance >= minDistanceToTarget)
        {
            Vector2 dir = Vector2.zero;
            float dirDistance = float.PositiveInfinity;
            Color lineColor = Color.green;

            int numHits = Physics2D.BoxCast(currentPos, castSize, 0, diff, ALL_COLLIDERS_CONTACTFILTER, HITS, distance);
            // The direct path counts as clear when nothing is hit or the single hit is the ignored
            // object; otherwise the rotated search runs.
            if (numHits == 0 || numHits == 1 && HITS[0].collider.gameObject == originObjectToIgnore)
            {
                dir = diff;
                dirDistance = 0;
                lineColor = Color.white;
            }
            else
            {
                // Starts at 1 because rotation 0 is the direct line already found blocked; x = 6
                // tests a 90 rotation.
                for (int x = 1; x < CASTS_TIER1; x++)
                {
                    Vector2 testDir = diff.Rotate(x * 360f / CASTS_TIER1);
                    numHits = Physics2D.BoxCast(currentPos, castSize, 0, testDir, ALL_COLLIDERS_CONTACTFILTER, HITS, 100f);

                    for (int i = 0; i < numHits; i++)
                    {
                        RaycastHit2D hit = HITS[i];
                        if (hit.collider.gameObject == originObjectToIgnore)
                            continue;
                        // dirDistance holds the best score so far, the distance from a hit point
                        // to the target; lower is better.
                        if ((targetPos - hit.point).magnitude < dirDistance)
                        {
                            dir = testDir;
                            dirDistance = (targetPos - hit.point).magnitude;
                        }

                        Vector2 hitPos = hit.point;
                        Vector2 fromHitToTarget = targetPos - hitPos;
                        float distanceToTarget = fromHitToTarget.magnitude;
                        // This ray starts at currentPos, not at the hit point, and refills HITS.
                        numHits = Physics2D.Raycast(currentPos, fromHitToTarget, ALL_COLLIDERS_CONTACTFILTER, HITS, distanceToTarget);
                        if (numHits == 0)
                        {
                            // Assigned without comparison, so a later direction that also finds a
                            // clear ray replaces this one. Scored candidates can no longer beat
                            // the score of 0.
                            dir = testDir;
                            dirDistance = 0;
                            lineColor = Color.gray;
                            break;
                        }
                        else
                        {
                            // Rays from the hit point at 11 rotations of the hit-to-target line
                            // score testDir by their first result's distance to the target.
                            for (int j = 1; j < CASTS_TIER2; j++)
                            {
                                Vector2 testDirFromHit = fromHitToTarget.Rotate(j * 360f / CASTS_TIER2);
                                numHits = Physics2D.Raycast(hitPos, testDirFromHit, ALL_COLLIDERS_CONTACTFILTER, HITS, 100f);
                                if (numHits > 0)
                                {
                                    hit = HITS[0];
                                    if ((targetPos - hit.point).magnitude < dirDistance)
                                    {
                                        dir = testDir;
                                        dirDistance = (targetPos - hit.point).magnitude;
                                    }
                                }
                            }
                            // Both branches break, so each direction examines only its first hit
                            // that isn't the ignored object.
                            break;
                        }
                    }
                }
            }

            // Normalizing a zero vector gives zero, so no candidate means no movement.
            dirNorm = dir.normalized;
        }

        return dirNorm;
    }
}
