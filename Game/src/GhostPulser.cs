using UnityEngine;

/// <summary>
/// Pulses this sprite (a ghost outline) outward: each pulse grows it from its own scale to
/// PulseScale times that while it fades out. While enabled a pulse starts every Interval seconds
/// (never with an Interval of zero), and at once when ForcePulse is set.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class GhostPulser : MonoBehaviour
{
	[Range(0, 5)]
	public float Interval = 1f;
	[Range(0.01f, 2)]
	public float PulseTime = 0.5f;
	[Range(1, 3)]
	public float PulseScale = 1.3f;
	public bool ForcePulse;

	private SpriteRenderer sprite;
	private Vector3 originalScale;
	private float originalAlpha;
	private float timeSincePulse = float.PositiveInfinity;

	private void Awake()
	{
		sprite = GetComponent<SpriteRenderer>();
		originalScale = transform.localScale;
		originalAlpha = sprite.color.a;
	}

	private void Update()
	{
		if (ForcePulse || (Interval > 0 && timeSincePulse >= Interval))
		{
			ForcePulse = false;
			timeSincePulse = 0;
		}

		float t = Mathf.Clamp01(timeSincePulse / PulseTime);
		transform.localScale = originalScale * Mathf.Lerp(1, PulseScale, t);
		sprite.color = sprite.color.withAlpha(originalAlpha * (1 - t));
		timeSincePulse += Time.deltaTime;
	}

	/// <summary>
	/// A disabled pulser stays hidden.
	/// </summary>
	private void OnDisable()
	{
		timeSincePulse = float.PositiveInfinity;
		transform.localScale = originalScale;
		sprite.color = sprite.color.withAlpha(0);
	}
}
