/*
 * Spawns pooled proximity flashes scaled by impact speed. Awake reads the prefab's base radius and
 * duration once. Spawn maps the speed to 0..1 between MinSpeed and MaxSpeed and scales from those
 * base values, so reused pool instances never compound earlier scaling.
 */
using UnityEngine;

public class OnCollideWithBallProximityFlash : MonoBehaviour
{
    [Range(0f, 50f)]
    public float MinSpeed = 10f;
    [Range(0f, 50f)]
    public float MaxSpeed = 35f;
    [Range(0f, 3f)]
    public float MinSpeedMultiplier = 1f;
    [Range(0f, 3f)]
    public float MaxSpeedMultiplier = 2.5f;
    [Range(0f, 3f)]
    public float MinDurationMultiplier = 1f;
    [Range(0f, 3f)]
    public float MaxDurationMultiplier = 2f;
    public GameObject FlashPrefab;
    private ObjectPool flashPool;

    private float originalInitialRadius;
    private float originalDuration;

    private void Awake()
    {
        flashPool = FlashPrefab.GetObjectPool(10, false);

        ProximityFlash flash = FlashPrefab.GetComponent<ProximityFlash>();
        originalInitialRadius = flash.InitialRadius;
        originalDuration = flash.Duration;
    }

    public ProximityFlash Spawn(Vector2 pos, float speedOfImpact)
    {
        ProximityFlash flash = flashPool.Obtain<ProximityFlash>(pos);

        // Example: with speeds 10..35, an impact of 22.5 gives speedT 0.5. The radius lerps 1 to
        // 2.5 at 0.5^1.5 ≈ 0.354, a factor of about 1.53. The duration lerps 1 to 2 at 0.25, a
        // factor of 1.25.
        float speedT = Mathf.Clamp01(Mathf.InverseLerp(MinSpeed, MaxSpeed, speedOfImpact));
        flash.InitialRadius = originalInitialRadius * Mathf.Lerp(MinSpeedMultiplier, MaxSpeedMultiplier, Mathf.Pow(speedT, 1.5f));
        flash.Duration = originalDuration * Mathf.Lerp(MinDurationMultiplier, MaxDurationMultiplier, Mathf.Pow(speedT, 2f));

        return flash;
    }
}
