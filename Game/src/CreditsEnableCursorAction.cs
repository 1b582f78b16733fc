/*
 * On Action3, stores the cursor's current target in CreditsTarget, moves the cursor onto the
 * credits and activates them.
 */
using UnityEngine;

public class CreditsEnableCursorAction : MonoBehaviour {

	public CreditsDisableCursorAction CreditsTarget;

	private void OnCursorInputAction3(Cursor cursor) {
		CreditsTarget.PreviousTarget = cursor.CurrentTarget;
		cursor.CurrentTarget = CreditsTarget.GetComponent<CursorTarget>();
		CreditsTarget.gameObject.SetActive(true);
	}
}
