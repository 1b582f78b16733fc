/*
 * Sends a cursor to the options bar when it presses one chosen input on this item. Each
 * OnCursorInput handler fires for its own input. Only the handler that matches CursorInput acts,
 * passing the cursor and this object's CursorTarget to OptionsBar.TrySetCursor.
 */
using UnityEngine;

public class GoToOptionsBarOnInput : MonoBehaviour
{
	public OptionsBar OptionsBar;
	/// <summary>
	/// Only one input can be chosen; the default is Action1.
	/// </summary>
	public CursorInput CursorInput = CursorInput.Action1;

	void OnCursorInputUp(Cursor cursor)
	{
		if(CursorInput == CursorInput.Up)
		{
			// The CursorTarget is fetched on every press. If this object has none, GetComponent
			// returns null and null is what gets passed.
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputDown(Cursor cursor)
	{
		if(CursorInput == CursorInput.Down)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputLeft(Cursor cursor)
	{
		if(CursorInput == CursorInput.Left)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputRight(Cursor cursor)
	{
		if(CursorInput == CursorInput.Right)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputAction1(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action1)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputAction2(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action2)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputAction3(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action3)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputAction4(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action4)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}

	void OnCursorInputMenu(Cursor cursor)
	{
		if(CursorInput == CursorInput.Menu)
		{
			OptionsBar.TrySetCursor(cursor, GetComponent<CursorTarget>());
		}
	}
}
