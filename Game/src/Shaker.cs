using UnityEngine;

/// <summary>
/// Shakes this object about where it would otherwise be: each frame the last random offset is
/// taken back and, while shaking, a new one of up to Strength is added, so other movers are kept.
/// </summary>
public class Shaker : MonoBehaviour
{
	[Range(0, 1)]
	public float Strength = 0.1f;
	/// <summary>
	/// Shakes while set, whatever frames are left.
	/// </summary>
	public bool Shaking;
	private int framesToShake;
	private Vector3 offset;

	public void ShakeForFrames(int frames)
	{
		framesToShake = Mathf.Max(framesToShake, frames);
	}

	private void LateUpdate()
	{
		transform.localPosition -= offset;
		offset = Shaking || framesToShake > 0 ? (Vector3)(Random.insideUnitCircle * Strength) : Vector3.zero;
		transform.localPosition += offset;
		if (framesToShake > 0) framesToShake--;
	}
}
