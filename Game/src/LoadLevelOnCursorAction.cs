/*
 * Loads the scene named LevelName through the level manager when Action1 is pressed.
 */
using UnityEngine;

public class LoadLevelOnCursorAction : MonoBehaviour
{
	public string LevelName;

	void OnCursorInputAction1()
	{
		Manager<LevelManager>.Inst.Load(LevelName);
	}
}
