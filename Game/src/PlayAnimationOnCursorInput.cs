/*
 * Plays the AnimationToPlay state on TargetAnimator when a cursor sends the input chosen in
 * CursorInput. PlayAnimation is public, so other callers can trigger the same animation.
 */
using UnityEngine;

public class PlayAnimationOnCursorInput : MonoBehaviour
{
	public CursorInput CursorInput = CursorInput.Action1;
	/// <summary>
	/// When set, Action1 to Action4 and Menu all trigger the animation whatever CursorInput holds.
	/// The four direction handlers still need an exact match.
	/// </summary>
	public bool AcceptAnyActionInput;
	public Animator TargetAnimator;
	public string AnimationToPlay;

	public void PlayAnimation()
	{
		TargetAnimator.Play(AnimationToPlay);
	}

	void OnCursorInputUp()
	{
		if(CursorInput == CursorInput.Up)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputDown()
	{
		if(CursorInput == CursorInput.Down)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputLeft()
	{
		if(CursorInput == CursorInput.Left)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputRight()
	{
		if(CursorInput == CursorInput.Right)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputAction1()
	{
		if(CursorInput == CursorInput.Action1 || AcceptAnyActionInput)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputAction2()
	{
		if(CursorInput == CursorInput.Action2 || AcceptAnyActionInput)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputAction3()
	{
		if(CursorInput == CursorInput.Action3 || AcceptAnyActionInput)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputAction4()
	{
		if(CursorInput == CursorInput.Action4 || AcceptAnyActionInput)
		{
			PlayAnimation();
		}
	}

	void OnCursorInputMenu()
	{
		if(CursorInput == CursorInput.Menu || AcceptAnyActionInput)
		{
			PlayAnimation();
		}
	}
}
