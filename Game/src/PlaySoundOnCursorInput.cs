/*
 * Plays a named sound when a cursor enters or leaves this item or presses Action1 to Action4. Each
 * of these events has its own sound field.
 */
using UnityEngine;

public class PlaySoundOnCursorInput : MonoBehaviour
{
	public string OnEnterSound;
	public string OnExitSound;
	public string OnAction1Sound;
	public string OnAction2Sound;
	public string OnAction3Sound;
	public string OnAction4Sound;

	/// <summary>
	/// The cursor is ignored, so every player hears the same sound.
	/// </summary>
	void OnCursorEnter(Cursor cursor)
	{
		Manager<AudioManager>.Inst.Play(OnEnterSound);
	}

	void OnCursorExit(Cursor cursor)
	{
		Manager<AudioManager>.Inst.Play(OnExitSound);
	}

	void OnCursorInputAction1()
	{
		Manager<AudioManager>.Inst.Play(OnAction1Sound);
	}

	void OnCursorInputAction2()
	{
		Manager<AudioManager>.Inst.Play(OnAction2Sound);
	}

	void OnCursorInputAction3()
	{
		Manager<AudioManager>.Inst.Play(OnAction3Sound);
	}

	void OnCursorInputAction4()
	{
		Manager<AudioManager>.Inst.Play(OnAction4Sound);
	}
}
