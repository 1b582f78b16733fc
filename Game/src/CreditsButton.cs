/*
 * Slides the button each frame toward its resting place or its hidden offset, starting hidden,
 * covering Speed of the remaining distance per frame.
 */
using UnityEngine;

public class CreditsButton : MonoBehaviour
{
    [Range(0, 0.3f)]
    public float Speed = 0.15f;
    public bool ShouldHide;
    public Vector3 HideOffset;
    private Vector3 originalPos;

	void Awake ()
	{
		originalPos = transform.localPosition;
		transform.localPosition = originalPos + HideOffset;
	}

	void Update ()
	{
        Vector3 offset = ShouldHide ? HideOffset : Vector3.zero;
        transform.localPosition = Vector3.Lerp(transform.localPosition, originalPos + offset, Speed);
	}
}
