/*
 * Invokes the OnInput UnityEvent when the cursor input message that matches the chosen CursorInput
 * reaches this target; every other input is ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class FireEventOnCursorInput : MonoBehaviour {
	public CursorInput CursorInput = CursorInput.Action1;

	/// <summary>
	/// Listeners are set in the inspector; unlike CallFunctionOnCursorInput, there is no option
	/// here to accept any action button.
	/// </summary>
	public UnityEvent OnInput;

	private void OnCursorInputUp() {
		if(CursorInput == CursorInput.Up) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputDown() {
		if(CursorInput == CursorInput.Down) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputLeft() {
		if(CursorInput == CursorInput.Left) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputRight() {
		if(CursorInput == CursorInput.Right) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputAction1() {
		// Action buttons need an exact match, so an Action2 press never fires a component set to
		// Action1.
		if(CursorInput == CursorInput.Action1) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputAction2() {
		if(CursorInput == CursorInput.Action2) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputAction3() {
		if(CursorInput == CursorInput.Action3) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputAction4() {
		if(CursorInput == CursorInput.Action4) {
			OnInput.Invoke();
		}
	}

	private void OnCursorInputMenu() {
		if(CursorInput == CursorInput.Menu) {
			OnInput.Invoke();
		}
	}

}
