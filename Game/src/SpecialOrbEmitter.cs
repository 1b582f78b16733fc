using Mirror;
using UnityEngine;

/// <summary>
/// Emits pooled orbs on every client from a shared seed sent by the server.
/// </summary>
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
        // Only the seed travels over the network; each client re-creates the same random spread
        // from it.
        int r = Random.Range(0, 10000000);
        if (base.isServer)
        {
            RpcSpawnSpecialOrb(r);
        }
    }

    [ClientRpc]
    public void RpcSpawnSpecialOrb(int r)
    {
        DoSpawnSpecialOrb(r);
    }

    private void DoSpawnSpecialOrb(int r)
    {
        using (new WithRandomSeed(r))
        {
            int num = 0;
            switch (EmitMode)
            {
                case Mode.CONSISTENT:
                    // Keeps the fractional remainder between calls. Example: an EmitAmount of 1.5
                    // emits 1, then 2, then 1, and so on.
                    emitAmount += EmitAmount;
                    num = Mathf.FloorToInt(emitAmount);
                    emitAmount -= num;
                    break;
                case Mode.RANDOM:
                    // Example: EmitAmount 2.3 emits 2, plus one more with a 30% chance.
                    num = Mathf.FloorToInt(EmitAmount) + ((Random.value < EmitAmount % 1f) ? 1 : 0);
                    break;
            }
            for (int i = 0; i < num; i++)
            {
                GameObject gameObject = specialOrbPool.Obtain();
                gameObject.transform.rotation = base.transform.rotation;
                SpecialOrb component = gameObject.GetComponent<SpecialOrb>();
                // Angles are in degrees: a random point in the EmitFromAngleRadius arc from
                // EmitFromAngle, turned by this object's rotation, then converted to radians.
                float f = (Random.value * EmitFromAngleRadius + EmitFromAngle + base.transform.rotation.eulerAngles.z) * ((float)System.Math.PI / 180f);
                Vector2 vector = new Vector2(Mathf.Cos(f), Mathf.Sin(f));
                component.SetSpeedAndDirection(OrbSpeedInitial, vector);
                Vector3 vector2 = vector * EmitFromRadius;
                gameObject.transform.position = base.transform.position + base.transform.TransformDirection(EmitFromOffset) + vector2;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
    }
}
