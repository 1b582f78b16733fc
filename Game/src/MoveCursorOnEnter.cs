/*
 * Tweens a cursor onto this object when it enters or is enabled here. Each player's cursor is
 * offset so that several can sit side by side.
 */
using System;
using UnityEngine;

public class MoveCursorOnEnter : MonoBehaviour
{
	[Range(0.01f, 3f)]
	public float MoveDuration = 0.2f;

	[Range(0f, 5f)]
	public float GapBetweenCursors = 0.5f;
	public float ZBetweenCursors;

	void OnCursorEnter(Cursor cursor)
	{
		// Player 1, and any id of 0 or below, gets no offset. Player 3 with the default gap of 0.5
		// is shifted (3 - 1) × 0.5 = 1.0 along x.
		float extraX = (cursor.PlayerId > 0? cursor.PlayerId - 1 : 0) * GapBetweenCursors;
		float extraZ = (cursor.PlayerId > 0? cursor.PlayerId - 1 : 0) * ZBetweenCursors;
		Tween.MoveTo(cursor.gameObject, transform.position.plusX(extraX).plusZ(extraZ), MoveDuration, Interpolate.EaseType.EaseOutExpo, null, true);
	}

    void OnCursorEnable(Cursor cursor)
    {
        OnCursorEnter(cursor);
    }
}
