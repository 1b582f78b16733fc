/*
 * Colours a TextMesh on this object, or on a child if this object has none, with CursorInColor
 * while at least one cursor is on the target and CursorOutColor otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorTextOnCursorChange : MonoBehaviour {

	public Color CursorInColor = Color.white;
	public Color CursorOutColor = Color.white.withAlpha(0.5f);

	private List<Cursor> cursorsIn = new List<Cursor>(4);

	private TextMesh text;

	void Awake() {
		text = GetComponent<TextMesh>();
		if(!text) {
			text = GetComponentInChildren<TextMesh>();
		}

		text.color = CursorOutColor;
	}

	private void OnCursorEnter(Cursor cursor) {
		// Skipping repeats keeps one entry per cursor, so a single exit clears it even if
		// OnCursorEnter arrived twice.
		if(!cursorsIn.Contains(cursor)) {
			cursorsIn.Add(cursor);
		}
		text.color = cursorsIn.Count > 0 ? CursorInColor : CursorOutColor;
	}

	private void OnCursorExit(Cursor cursor) {
		cursorsIn.Remove(cursor);
		text.color = cursorsIn.Count > 0 ? CursorInColor : CursorOutColor;
	}
}
