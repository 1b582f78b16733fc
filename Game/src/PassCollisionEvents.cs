using UnityEngine;

/// <summary>
/// Relays this object's 2D physics messages to EventReceiver. EventReceiver must be assigned, or
/// every relay throws.
/// </summary>
public class PassCollisionEvents : MonoBehaviour
{
    public GameObject EventReceiver;

    public void Start()
    {
    }

    public void OnTriggerEnter2D(Collider2D other) // triggered when something enters the component's collider
    {
        // Uses the receiver's own handler names, so its physics methods run as if it had been hit
        // itself. SendMessage reaches every component on that object.
        EventReceiver.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
    }

    public void OnTriggerExit2D(Collider2D other) // triggered when something exits the component's collider
    {
        EventReceiver.SendMessage("OnTriggerExit2D", other, SendMessageOptions.DontRequireReceiver);
    }

    public void OnTriggerStay2D(Collider2D other) // triggered when something is stationary inside the the component's collider
    {
        EventReceiver.SendMessage("OnTriggerStay2D", other, SendMessageOptions.DontRequireReceiver);
    }

    public void OnCollisionEnter2D(Collision2D collision) // triggered when another collider collides with the component's collider
    {
        EventReceiver.SendMessage("OnCollisionEnter2D", collision, SendMessageOptions.DontRequireReceiver);
    }

    public void OnCollisionExit2D(Collision2D collision) // triggered when another collider stops colliding with the component's collider
    {
        EventReceiver.SendMessage("OnCollisionExit2D", collision, SendMessageOptions.DontRequireReceiver);
    }

    public void OnCollisionStay2D(Collision2D collision) // triggered when another collider is stationary inside the component's collider
    {
        EventReceiver.SendMessage("OnCollisionStay2D", collision, SendMessageOptions.DontRequireReceiver);
    }
}
