/*
 * When turbo activates while this component is enabled, every Breakable found in the scene is
 * killed; deactivation does nothing.
 */
using UnityEngine;

public class SMDefenseBreaker : MonoBehaviour {
	void Start() {
		var player = GetComponent<Player>();

		player.OnTurboActivated += ActivateSpecial;
		player.OnTurboDeactivated += DeactivateSpecial;
	}

	public void ActivateSpecial() {
		if (!enabled) return;

		foreach (var breakable in FindObjectsOfType<Breakable>()) {
			breakable.Die();
		}
	}

	public void DeactivateSpecial() {

	}
}
