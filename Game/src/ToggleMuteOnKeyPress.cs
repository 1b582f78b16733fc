/*
 * Optionally mutes all audio at start, and MuteKey toggles the global listener volume.
 */
using UnityEngine;

// Requirements:
// * Toggle mute when using keypress
public class ToggleMuteOnKeyPress : MonoBehaviour
{
    public KeyCode MuteKey = KeyCode.M;
    public bool StartMuted = false;

    void Start()
    {
        if (StartMuted)
            AudioListener.volume = 0;
    }

    void Update()
    {
        if (Input.GetKeyDown(MuteKey))
        {
            // Any volume above 0, such as 0.5, drops to 0, and unmuting always restores full
            // volume 1.
            AudioListener.volume = AudioListener.volume > 0 ? 0 : 1;
        }
    }
}
