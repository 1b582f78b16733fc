/*
 * On Awake, instantiates the prefab as a child at the given local offset with identity local
 * rotation, active or inactive according to SpawnActive.
 */
using UnityEngine;

public class SpawnChild : MonoBehaviour
{
    public GameObject Prefab;
    public Vector3 Offset;
    public bool SpawnActive = true;

    private void Awake()
    {
        GameObject child = Instantiate(Prefab, transform);
        child.transform.localPosition = Offset;
        child.transform.localRotation = Quaternion.identity;
        child.SetActive(SpawnActive);
    }
}
