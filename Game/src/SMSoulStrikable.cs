using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks an obstacle that a soul-striking puck passes through; its colliders are listed while it
/// lives.
/// </summary>
public class SMSoulStrikable : MonoBehaviour {
	public static List<Collider2D> AllCollidersInCurrentScene = new List<Collider2D>(50);
	private Collider2D[] colliders;

	private void Awake() {
		colliders = GetComponentsInChildren<Collider2D>();
		AllCollidersInCurrentScene.AddRange(colliders);
	}

	private void OnDestroy() {
		foreach (var collider in colliders) {
			AllCollidersInCurrentScene.Remove(collider);
		}
	}
}
