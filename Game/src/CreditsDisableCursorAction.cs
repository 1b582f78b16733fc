/*
 * Closes the credits on Action2 or Action3 by sending every cursor on this target back to
 * PreviousTarget and then deactivating the object.
 */
using UnityEngine;

public class CreditsDisableCursorAction : MonoBehaviour {

	public CursorTarget PreviousTarget;
	private void DisableCredits() {
		GetComponent<CursorTarget>().CurrentCursors.ForEach(t => {
			t.CurrentTarget = PreviousTarget;
		});
		gameObject.SetActive(false);
	}

	private void OnCursorInputAction3() {
		DisableCredits();
	}

	private void OnCursorInputAction2() {
		DisableCredits();
	}
}
