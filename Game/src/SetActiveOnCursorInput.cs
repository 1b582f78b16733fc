/*
 * Sets Target active or inactive, as chosen by SetActive, when a cursor sends the input chosen in
 * CursorInput. SetTargetActive is public, so other callers can use it too.
 */
using UnityEngine;

public class SetActiveOnCursorInput : MonoBehaviour
{
	public CursorInput CursorInput = CursorInput.Action1;
    /// <summary>
    /// When set, Action1 to Action4 and Menu all trigger the change whatever CursorInput holds.
    /// Directions still need an exact match.
    /// </summary>
    public bool AcceptAnyActionInput;
	public GameObject Target;
	/// <summary>
	/// The same value is applied on every trigger, so pressing again has no further effect.
	/// </summary>
	public bool SetActive;

	public void SetTargetActive()
	{
		Target.SetActive(SetActive);
	}

	void OnCursorInputUp()
	{
		if(CursorInput == CursorInput.Up)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputDown()
	{
		if(CursorInput == CursorInput.Down)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputLeft()
	{
		if(CursorInput == CursorInput.Left)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputRight()
	{
		if(CursorInput == CursorInput.Right)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputAction1()
	{
		if(CursorInput == CursorInput.Action1 || AcceptAnyActionInput)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputAction2()
	{
		if(CursorInput == CursorInput.Action2 || AcceptAnyActionInput)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputAction3()
	{
		if(CursorInput == CursorInput.Action3 || AcceptAnyActionInput)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputAction4()
	{
		if(CursorInput == CursorInput.Action4 || AcceptAnyActionInput)
		{
			SetTargetActive();
		}
	}

	void OnCursorInputMenu()
	{
		if(CursorInput == CursorInput.Menu || AcceptAnyActionInput)
		{
			SetTargetActive();
		}
	}
}
