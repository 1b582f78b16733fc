/*
 * Swaps TargetSpriteRenderer to SpriteToSet whenever a cursor enters; nothing puts the old sprite
 * back on exit.
 */
using UnityEngine;

public class SetSpriteOnCursorEnter : MonoBehaviour
{
	public SpriteRenderer TargetSpriteRenderer;
	public Sprite SpriteToSet;

	void OnCursorEnter(Cursor cursor)
	{
		TargetSpriteRenderer.sprite = SpriteToSet;
	}
}
