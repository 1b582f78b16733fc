/*
 * Adds or subtracts one point on a key press and plays the matching sound.
 */
using UnityEngine;

public class ChangePointsOnKeyPress : MonoBehaviour
{
    OptionsManager optionsManager;

    public KeyCode RaisePointsKey = KeyCode.Alpha9;
    public KeyCode LowerPointsKey = KeyCode.Alpha8;
    public string RaiseSound;
    public string LowerSound;

    void Start()
    {
        optionsManager = Manager<OptionsManager>.Inst;
    }

    void Update()
    {
        // Because this is else-if, pressing both keys in the same frame only raises.
        if (Input.GetKeyDown(RaisePointsKey))
        {
            optionsManager.Options.ChangePoints(1);
            Manager<AudioManager>.Inst.Play(RaiseSound);
        }

        else if (Input.GetKeyDown(LowerPointsKey))
        {
            optionsManager.Options.ChangePoints(-1);
            Manager<AudioManager>.Inst.Play(LowerSound);
        }
    }
}
