/*
 * On ToggleKey, flips the PuckEnglish option and plays a sound that signals the new state.
 */
using UnityEngine;

// Requirements:
// * Toggle between puck/non-puck control scheme
public class TogglePuckControlTestOnKeyPress : MonoBehaviour
{
    public KeyCode ToggleKey = KeyCode.F5;

    OptionsManager optionsManager;

    public string OnSound;
    public string OffSound;

    void Start()
    {
        optionsManager = Manager<OptionsManager>.Inst;
    }

    void Update()
    {
        if (Input.GetKeyDown(ToggleKey))
        {
            optionsManager.Options.PuckEnglish = !optionsManager.Options.PuckEnglish;
            // The sound is chosen after the flip, so OnSound plays when the option becomes
            // enabled.
            Manager<AudioManager>.Inst.Play(optionsManager.Options.PuckEnglish ? OnSound : OffSound);
        }
    }
}
