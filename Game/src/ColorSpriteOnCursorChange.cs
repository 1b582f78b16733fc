/*
 * Tints Sprite with CursorInColor while the list of entered cursors holds any entry, and with
 * CursorOutColor otherwise; Awake sets the out colour first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorSpriteOnCursorChange : MonoBehaviour {

	public Color CursorInColor = Color.white;
	/// <summary>
	/// The default is a mid grey, halfway between white and black.
	/// </summary>
	public Color CursorOutColor = Color.Lerp(Color.white, Color.black, 0.5f);

	private readonly List<Cursor> cursorsIn = new List<Cursor>(4);

	public SpriteRenderer Sprite;

	void Awake() {
		Sprite.color = CursorOutColor;
	}

	private void OnCursorEnter(Cursor cursor) {
		cursorsIn.Add(cursor);
		Sprite.color = cursorsIn.Count > 0 ? CursorInColor : CursorOutColor;
	}

	private void OnCursorExit(Cursor cursor) {
		cursorsIn.RemoveAll(cursor);
		Sprite.color = cursorsIn.Count > 0 ? CursorInColor : CursorOutColor;
	}
}
