using UnityEngine;

/// <summary>
/// Marks an object that BELTETRACamera keeps in view once it is in its CameraTargets.
/// </summary>
public class CameraTarget : MonoBehaviour
{
}
