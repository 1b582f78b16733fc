/*
 * Shows or hides its own GameObject depending on training mode and cup mode. It hooks the
 * EventManager's OnUpdate instead of using Update, because Unity does not call Update on an
 * inactive object, and then it could never switch itself back on.
 */
using UnityEngine;

public class ToggleOnMode : MonoBehaviour
{
	public bool EnableInTrainingMode, DisableInTrainingMode, EnableInCupMode, DisableInCupMode;

	void Awake()
	{
		Manager<EventManager>.Inst.OnUpdate += UpdateWhenDisabled;
	}

	void OnDestroy()
	{
		// The manager is checked first, since it may already be destroyed during teardown.
		if (Manager<EventManager>.Inst) Manager<EventManager>.Inst.OnUpdate -= UpdateWhenDisabled;
	}

	void UpdateWhenDisabled()
	{
		if (EnableInTrainingMode || EnableInCupMode)
		{
			bool on = (EnableInTrainingMode && OptionsManager.Inst.Options.GameMode == GameMode.Training) || (EnableInCupMode && OptionsManager.Inst.Options.CupMode);
			gameObject.SetActive(on);
		}
		// This runs after the enable check, so when both kinds of flag are set the disable result
		// wins.
		if (DisableInTrainingMode || DisableInCupMode)
		{
			bool on = (DisableInTrainingMode && OptionsManager.Inst.Options.GameMode == GameMode.Training) || (DisableInCupMode && OptionsManager.Inst.Options.CupMode);
			gameObject.SetActive(!on);
		}
	}
}
