/*
 * Keeps a list of the cursors currently on this selectable target. Each enter and exit is
 * re-raised as an event that carries the cursor and this target, so other code can react without
 * polling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CursorTarget : MonoBehaviour
{
	/// <summary>
	/// Both events start with an empty delegate, so the raise calls below need no null check even
	/// when nothing has subscribed.
	/// </summary>
	public event Action<Cursor, CursorTarget> OnCursorEnterEvent = delegate {};
	public event Action<Cursor, CursorTarget> OnCursorExitEvent = delegate {};
	public List<Cursor> CurrentCursors = new List<Cursor>();

	public CursorTarget Up, Down, Left, Right;
	public bool Disabled;
	public bool PassThroughWhenDisabled;


	void OnCursorEnter(Cursor cursor)
	{
		CurrentCursors.AddOnce(cursor);
		OnCursorEnterEvent(cursor, this);
	}

	void OnCursorExit(Cursor cursor)
	{
		CurrentCursors.RemoveAll(cursor);
		OnCursorExitEvent(cursor, this);
	}
}
