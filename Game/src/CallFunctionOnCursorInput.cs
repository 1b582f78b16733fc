/*
 * Relays one chosen cursor input to another object by calling the method named Function on Target
 * through SendMessage. Direction inputs fire only on an exact match with CursorInput, while
 * Action1–4 and Menu also fire whenever AcceptAnyActionInput is set.
 */
using UnityEngine;

public class CallFunctionOnCursorInput : MonoBehaviour {



	public CursorInput CursorInput = CursorInput.Action1;
	public bool AcceptAnyActionInput;

	public GameObject Target;
	public string Function;

	/// <summary>
	/// Only sends the message; with DontRequireReceiver, a Target that has no matching method is
	/// skipped without an error.
	/// </summary>
	public void SetTargetActive() {
		Target.SendMessage(Function, SendMessageOptions.DontRequireReceiver);
	}

	private void OnCursorInputUp() {
		if(CursorInput == CursorInput.Up) {
			SetTargetActive();
		}
	}

	private void OnCursorInputDown() {
		if(CursorInput == CursorInput.Down) {
			SetTargetActive();
		}
	}

	private void OnCursorInputLeft() {
		if(CursorInput == CursorInput.Left) {
			SetTargetActive();
		}
	}

	private void OnCursorInputRight() {
		if(CursorInput == CursorInput.Right) {
			SetTargetActive();
		}
	}

	private void OnCursorInputAction1() {
		// AcceptAnyActionInput widens this and the other action handlers, so a component set to Up
		// still reacts to any action button.
		if(CursorInput == CursorInput.Action1 || AcceptAnyActionInput) {
			SetTargetActive();
		}
	}

	private void OnCursorInputAction2() {
		if(CursorInput == CursorInput.Action2 || AcceptAnyActionInput) {
			SetTargetActive();
		}
	}

	private void OnCursorInputAction3() {
		if(CursorInput == CursorInput.Action3 || AcceptAnyActionInput) {
			SetTargetActive();
		}
	}

	private void OnCursorInputAction4() {
		if(CursorInput == CursorInput.Action4 || AcceptAnyActionInput) {
			SetTargetActive();
		}
	}

	private void OnCursorInputMenu() {
		if(CursorInput == CursorInput.Menu || AcceptAnyActionInput) {
			SetTargetActive();
		}
	}
}
