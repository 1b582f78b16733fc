/*
 * Each frame labels the game mode from MODE_STRINGS, indexed by the GameMode value, and adds "M-"
 * when there is more than one puck; for example, value 1 with 3 pucks shows "M-POINTS".
 */
using UnityEngine;

public class ModeText : MonoBehaviour
{
	public static readonly string[] MODE_STRINGS = new[] { "STRIKES", "POINTS", "TRAINING" };

	OptionsManager optionsManager;
	TextMesh text;

	void Start()
	{
		optionsManager = Manager<OptionsManager>.Inst;
		text = GetComponent<TextMesh>();
	}

	void Update()
	{
		text.text = (optionsManager.Options.Pucks > 1 ? "M-" : "") + MODE_STRINGS[(int)optionsManager.Options.GameMode];
	}
}
