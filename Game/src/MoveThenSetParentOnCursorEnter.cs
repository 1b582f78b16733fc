/*
 * When a cursor enters, it is put under Parent and then tweened onto this object, with the same
 * per-player x spacing as the other cursor movers.
 */
using System;
using UnityEngine;

public class MoveThenSetParentOnCursorEnter : MonoBehaviour
{
	[Range(0.01f, 3f)]
	public float MoveDuration = 0.2f;

	[Range(0f, 5f)]
    public float GapBetweenCursors = 0.5f;
    public Transform Parent;

    void Start()
    {
    }

	void OnCursorEnter(Cursor cursor)
	{
		cursor.transform.parent = Parent;
        float extraX = (cursor.PlayerId > 0 ? cursor.PlayerId - 1 : 0) * GapBetweenCursors;
        // MoveBy takes a relative offset, so the target minus the current position is passed. Both
        // are world positions, and setting the parent keeps the world position, so reparenting
        // first does not change the offset.
        Tween.MoveBy(cursor.gameObject, transform.position.plusX(extraX) - cursor.transform.position, MoveDuration, Interpolate.EaseType.EaseOutExpo, null, false);
	}
}
