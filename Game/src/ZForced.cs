/*
 * Pins the object's Z to a fixed value after each frame's updates, in local or world space.
 */
using UnityEngine;

public class ZForced : MonoBehaviour
{
    public bool Local;

    public float Z = 0;

    private void LateUpdate()
    {
        if (Local)
        {
            transform.localPosition = transform.localPosition.withZ(Z);
        }
        else
        {
            transform.position = transform.position.withZ(Z);
        }
    }
}
