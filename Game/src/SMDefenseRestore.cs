/*
 * Resets the Breakables that existed at Start whenever turbo activates while this component is
 * enabled.
 */
using UnityEngine;

public class SMDefenseRestore : MonoBehaviour {
	private Breakable[] originalBreakables;

	void Start() {
		var player = GetComponent<Player>();

		// Captured only once, so Breakables spawned later are never reset.
		originalBreakables = FindObjectsOfType<Breakable>();
		
		player.OnTurboActivated += ActivateSpecial;
		player.OnTurboDeactivated += DeactivateSpecial;
	}

	public void ActivateSpecial() {
		if (!enabled) return;
		
		for (int i = 0; i < originalBreakables.Length; i++) {
			originalBreakables[i].Reset();
		}
	}

	public void DeactivateSpecial() {

	}
}
