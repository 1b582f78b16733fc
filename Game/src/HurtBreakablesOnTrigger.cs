/*
 * On entering a trigger, finds a Breakable on the collider or one of its parents and decays it by
 * one.
 */
using UnityEngine;

public class HurtBreakablesOnTrigger : MonoBehaviour {
    public void OnTriggerEnter2D(Collider2D collision) {
        Breakable breakable = collision.GetComponent<Breakable>();
        if (!breakable) breakable = collision.GetComponentInParent<Breakable>();
        if (breakable) {
            breakable.Decay(1);
        }
    }
}
