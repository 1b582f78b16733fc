/*
 * Puts any entering cursor under Parent, keeping its world position as Unity's parent setter does.
 */
using UnityEngine;

public class SetCursorParentOnEnter : MonoBehaviour
{
	public Transform Parent;

	void OnCursorEnter(Cursor cursor)
	{
		cursor.transform.parent = Parent;
	}
}
