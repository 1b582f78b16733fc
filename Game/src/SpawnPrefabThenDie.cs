/*
 * On Awake, replaces this object with a prefab instance that copies its position plus offset,
 * rotation, parent, local scale and name, then destroys itself unless DontDie is set.
 */
using UnityEngine;

public class SpawnPrefabThenDie : MonoBehaviour
{
    public GameObject Prefab;
    public Vector3 Offset;
    public bool SpawnActive = true;
    public bool DontDie;

    private void Awake()
    {
        // The offset is added in world space and is not rotated with the object.
        GameObject spawned = Instantiate(Prefab, transform.position + Offset, transform.rotation, transform.parent);
        spawned.transform.localScale = transform.localScale;
        spawned.name = name;
        spawned.SetActive(SpawnActive);
        if (!DontDie)
            Destroy(gameObject);
    }
}
