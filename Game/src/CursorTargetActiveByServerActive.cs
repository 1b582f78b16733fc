/*
 * Sets the sibling CursorTarget's Disabled flag to true on every frame.
 */
using DraraNor;
using DraraNor.Mirror;
using UnityEngine;

public class CursorTargetActiveByServerActive : MonoBehaviour {

	private CursorTarget target;

	private void Awake() {
		target = GetComponent<CursorTarget>();
	}

	private void Update() {
		target.Disabled = true;
	}

}
