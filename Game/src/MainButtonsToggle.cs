/*
 * Stores every button's transform position once in Awake, in Buttons order.
 */
using UnityEngine;

public class MainButtonsToggle : MonoBehaviour
{
    public GameObject[] Buttons;

    Vector3[] originalPositions;

    private void Awake()
    {
        originalPositions = Buttons.Map(b => b.transform.position);
    }

    void Start()
    {
    }
}
