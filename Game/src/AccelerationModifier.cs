/*
 * Swaps in this trigger's acceleration and deceleration for any player that enters it. It saves
 * the player's earlier values on entry and puts them back on exit.
 */
using UnityEngine;

public class AccelerationModifier : MonoBehaviour {
	[Range(0, 100)]
	public float NewAcceleration = 12;
	[Range(0, 100)]
	public float NewDeceleration = 1;
	/// <summary>
	/// Each player has one slot, indexed by Id - 1. The value -1 means nothing has been saved for
	/// that player yet.
	/// </summary>
	private float[] oldAccelerations = { -1, -1, -1, -1 };
	private float[] oldDecelerations = { -1, -1, -1, -1 };

	private void Start() {
	}

	private void OnTriggerEnter2D(Collider2D other) {
		var player = other.gameObject.GetComponent<Player>();
		if (player) {
			oldAccelerations[player.Id - 1] = player.Acceleration;
			oldDecelerations[player.Id - 1] = player.Deceleration;
			player.Acceleration = NewAcceleration;
			player.Deceleration = NewDeceleration;
		}
	}

	private void OnTriggerExit2D(Collider2D other) {
		var player = other.gameObject.GetComponent<Player>();
		if (player) {
			var oldAcceleration = oldAccelerations[player.Id - 1];
			var oldDeceleration = oldDecelerations[player.Id - 1];
			// If no entry was recorded for this player, its values are left as they are.
			if (oldAcceleration >= 0 && oldDeceleration >= 0) {
				player.Acceleration = oldAcceleration;
				player.Deceleration = oldDeceleration;
			}
		}
	}
}
