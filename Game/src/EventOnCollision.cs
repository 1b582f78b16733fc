using System;
using UnityEngine;

public class EventOnCollision : MonoBehaviour
{
    /// <summary>
    /// Each event starts with an empty delegate, so raising it needs no null check even with no
    /// subscribers.
    /// </summary>
    public event Action<Collider2D> OnTriggerEnter = delegate { };
    public event Action<Collider2D> OnTriggerExit = delegate { };
    public event Action<Collider2D> OnTriggerStay = delegate { };
    public event Action<Collision2D> OnCollisionEnter = delegate { };
    public event Action<Collision2D> OnCollisionExit = delegate { };
    public event Action<Collision2D> OnCollisionStay = delegate { };

    /// <summary>
    /// Unity sends these 2D physics messages, and each one is passed on to the matching C# event.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other) // triggered when something enters the component's collider
    {
        OnTriggerEnter(other);
    }

    void OnTriggerExit2D(Collider2D other) // triggered when something exits the component's collider
    {
        OnTriggerExit(other);
    }

    void OnTriggerStay2D(Collider2D other) // triggered when something is stationary inside the the component's collider
    {
        OnTriggerStay(other);
    }

    void OnCollisionEnter2D(Collision2D collision) // triggered when another collider collides with the component's collider
    {
        OnCollisionEnter(collision);
    }

    void OnCollisionExit2D(Collision2D collision) // triggered when another collider stops colliding with the component's collider
    {
        OnCollisionExit(collision);
    }

    void OnCollisionStay2D(Collision2D collision) // triggered when another collider is stationary inside the component's collider
    {
        OnCollisionStay(collision);
    }
}
