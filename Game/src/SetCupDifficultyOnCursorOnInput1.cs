/*
 * Stores this item's Difficulty in the cup manager when Action1 is pressed on it.
 */
using UnityEngine;

public class SetCupDifficultyOnCursorOnInput1 : MonoBehaviour
{
	public int Difficulty;

	void OnCursorInputAction1(Cursor cursor)
	{
		Manager<CupManager>.Inst.Difficulty = Difficulty;
	}
}
