/*
 * Enables TargetMonoBehaviour while at least one cursor is on this item and disables it once the
 * list of cursors is empty again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleMonoBehaviourOnCursorChange : MonoBehaviour
{
	public MonoBehaviour TargetMonoBehaviour;

	private readonly List<Cursor> cursorsIn = new List<Cursor>(4);

	void Awake()
	{
		// The target starts disabled, so it stays off until the first cursor enters.
		TargetMonoBehaviour.enabled = false;
	}

	void OnCursorEnter(Cursor cursor)
	{
		cursorsIn.Add(cursor);
		TargetMonoBehaviour.enabled = cursorsIn.Count > 0;
	}

	void OnCursorExit(Cursor cursor)
	{
		cursorsIn.RemoveAll(cursor);
		TargetMonoBehaviour.enabled = cursorsIn.Count > 0;
	}
}
