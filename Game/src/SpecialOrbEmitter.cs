/*
 * Emits bursts of pooled special orbs the same way on every client. The server draws a seed and
 * sends it by ClientRpc. Each client spawns inside a seeded random scope, so the count and angles
 * match wherever the emitter state matches. Orbs start at a rotated offset point plus
 * EmitFromRadius along their direction. Their directions spread over an arc of EmitFromAngleRadius
 * degrees starting at EmitFromAngle plus the emitter's Z rotation.
 */
using Mirror;
using UnityEngine;

public class SpecialOrbEmitter : NetworkBehaviour
{
    public enum Mode
    {
        CONSISTENT,
        RANDOM
    }

    public GameObject SpecialOrbPrefab;
    private ObjectPool specialOrbPool;

    [Range(0f, 30f)]
    public float OrbSpeedInitial = 1f;
    public Vector3 EmitFromOffset;
    [Range(0f, 10f)]
    public float EmitFromRadius;
    [Range(0f, 360f)]
    public float EmitFromAngle;
    [Range(0f, 360f)]
    public float EmitFromAngleRadius = 360f;
    [Range(0f, 10f)]
    public float EmitAmount = 1f;
    public Mode EmitMode;

    private float emitAmount;

    public void Awake()
    {
        specialOrbPool = SpecialOrbPrefab.GetObjectPool(50, false);
    }

    public void SpawnSpecialOrb()
    {
        // The seed is drawn on any instance, but only the server sends it; elsewhere the call has
        // no effect.
        int seed = Random.Range(0, 10000000);
        if (base.isServer)
        {
            RpcSpawnSpecialOrb(seed);
        }
    }

    [ClientRpc]
    public void RpcSpawnSpecialOrb(int seed)
    {
        DoSpawnSpecialOrb(seed);
    }

    private void DoSpawnSpecialOrb(int seed)
    {
        using (new WithRandomSeed(seed))
        {
            int count = 0;
            switch (EmitMode)
            {
                case Mode.CONSISTENT:
                    // Fractions carry between bursts: EmitAmount 1.5 emits 1, then 2, then 1,
                    // holding 0.5 in between.
                    emitAmount += EmitAmount;
                    count = Mathf.FloorToInt(emitAmount);
                    emitAmount -= count;
                    break;
                case Mode.RANDOM:
                    // Always emits the whole part, plus one more with probability equal to the
                    // fraction: 2.3 gives 2, or 3 with chance 0.3.
                    count = Mathf.FloorToInt(EmitAmount) + ((Random.value < EmitAmount % 1f) ? 1 : 0);
                    break;
            }
            for (int i = 0; i < count; i++)
            {
                GameObject orbObject = specialOrbPool.Obtain();
                orbObject.transform.rotation = transform.rotation;
                SpecialOrb orb = orbObject.GetComponent<SpecialOrb>();
                // Example: EmitFromAngle 0, EmitFromAngleRadius 90 and Z rotation 0 give angles in
                // [0, 90) degrees.
                float angle = (Random.value * EmitFromAngleRadius + EmitFromAngle + transform.rotation.eulerAngles.z) * Mathf.Deg2Rad;
                Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                orb.SetSpeedAndDirection(OrbSpeedInitial, direction);
                Vector3 offset = direction * EmitFromRadius;
                // EmitFromOffset is rotated by the emitter's transform; the radial offset already
                // follows the rotated angle.
                orbObject.transform.position = transform.position + transform.TransformDirection(EmitFromOffset) + offset;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
    }
}
