/*
 * Plays a separate named sound for each of the four directions a cursor moves in while on this
 * item, whichever player moved it.
 */
using UnityEngine;

public class PlaySoundOnCursorMove : MonoBehaviour
{
	public string OnUpSound;
	public string OnDownSound;
	public string OnLeftSound;
	public string OnRightSound;

	void OnCursorInputUp()
	{
		Manager<AudioManager>.Inst.Play(OnUpSound);
	}

	void OnCursorInputDown()
	{
		Manager<AudioManager>.Inst.Play(OnDownSound);
	}

	void OnCursorInputLeft()
	{
		Manager<AudioManager>.Inst.Play(OnLeftSound);
	}

	void OnCursorInputRight()
	{
		Manager<AudioManager>.Inst.Play(OnRightSound);
	}
}
