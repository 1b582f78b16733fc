/*
 * Quits the application when a cursor on this target presses Action1.
 */
using UnityEngine;

public class ExitOnCursorAction : MonoBehaviour {
	private void OnCursorInputAction1() {
		Application.Quit();
	}
}
