/*
 * Shows and hides a popup and announces each change through three events that start with empty
 * handlers, so raising them needs no null check.
 */
using UnityEngine;
using InControl;

public class FriendsPopup : MonoBehaviour
{
    public event System.Action<FriendsPopup> OnOpen = (a) => { };
    public event System.Action<FriendsPopup> OnContinue = (a) => { };
    public event System.Action<FriendsPopup> OnClose = (a) => { };


    void Awake()
    {
        
    }
    void Start()
    {
        
    }

    public void Open()
    {
        gameObject.SetActive(true);
        OnOpen(this);
    }
    public void Close()
    {
        gameObject.SetActive(false);
        OnClose(this);
    }
    public void Continue()
    {
        // Closes first, so OnClose handlers run before OnContinue.
        Close();
        OnContinue(this);
    }

    // Update is called once per frame
    void Update()
    {
        // Command is checked first, so pressing both in one frame continues rather than just
        // closing.
        if (InputManager.ActiveDevice.CommandWasPressed)
        {
            Continue();
        } else if (InputManager.ActiveDevice.Action2.WasPressed)
        {
            Close();
        }
    }
}
