using UnityEngine;

/// <summary>
/// Follows Target without being its child: keeps to LocalPosition in Target's space, leaving its
/// own rotation and scale alone.
/// </summary>
public class MatchTransform : MonoBehaviour
{
	public Transform Target;
	public Vector3 LocalPosition;

	private void LateUpdate()
	{
		if (Target)
		{
			transform.position = Target.TransformPoint(LocalPosition);
		}
	}
}
