/*
 * Plays the CharacterSelectSound clip when a cursor sends the input chosen in CursorInput. Every
 * handler checks only its own input, so only the matching one plays the sound.
 */
using UnityEngine;

public class PlayCharacterSelectOnInput : MonoBehaviour
{
	public string CharacterSelectSound;
	public CursorInput CursorInput = CursorInput.Action1;

	/// <summary>
	/// The cursor argument is not used, so the same sound plays whichever player pressed.
	/// </summary>
	void OnCursorInputUp(Cursor cursor)
	{
		if(CursorInput == CursorInput.Up)
		{
			playSound();
		}
	}

	void OnCursorInputDown(Cursor cursor)
	{
		if(CursorInput == CursorInput.Down)
		{
			playSound();
		}
	}

	void OnCursorInputLeft(Cursor cursor)
	{
		if(CursorInput == CursorInput.Left)
		{
			playSound();
		}
	}

	void OnCursorInputRight(Cursor cursor)
	{
		if(CursorInput == CursorInput.Right)
		{
			playSound();
		}
	}

	void OnCursorInputAction1(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action1)
		{
			playSound();
		}
	}

	void OnCursorInputAction2(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action2)
		{
			playSound();
		}
	}

	void OnCursorInputAction3(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action3)
		{
			playSound();
		}
	}

	void OnCursorInputAction4(Cursor cursor)
	{
		if(CursorInput == CursorInput.Action4)
		{
			playSound();
		}
	}

	void OnCursorInputMenu(Cursor cursor)
	{
		if(CursorInput == CursorInput.Menu)
		{
			playSound();
		}
	}

	private void playSound()
	{
		// Unlike the one-argument Play calls on other items, this call also passes the sound name
		// as its final argument, with the four arguments between left null.
		Manager<AudioManager>.Inst.Play(CharacterSelectSound, null, null, null, null, CharacterSelectSound);
	}
}
