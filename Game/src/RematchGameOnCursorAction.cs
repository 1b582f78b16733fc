/*
 * Action1 starts a rematch. In cup mode it goes back to the main menu opened on the level list;
 * otherwise it reloads the current scene. Outside cup mode it then logs analytics: a training
 * retry with the score, or a multiplayer rematch that describes all four player slots and the
 * match options.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RematchGameOnCursorAction : MonoBehaviour
{
	void OnCursorInputAction1()
	{
		if(Manager<OptionsManager>.Inst.Options.CupMode)
		{
			// This is a static field, so the value outlives this scene's objects through the load
			// that follows.
			Menu.ScreenOnLoad = Menu.Screen.Levels;
			Manager<LevelManager>.Inst.Load("MainMenu");
		}
		else
		{
			Manager<LevelManager>.Inst.Load(SceneManager.GetActiveScene().buildIndex);
		}

		// Analytics
		if(!Manager<OptionsManager>.Inst.Options.CupMode)
		{
			if(Manager<OptionsManager>.Inst.Options.GameMode == GameMode.Training)
			{
				// A ResultsUIHelper must be present in the scene. Otherwise FindObjectOfType
				// returns null and reading Score throws.
				AnalyticsHelper.Event("retry_training",
					"character", Manager<PlayerManager>.Inst[1].Character,
					"training", SceneManager.GetActiveScene().name,
					"score", FindObjectOfType<ResultsUIHelper>().Score
				);
			}
			else
			{
				// For each player slot from 1 to 4 there are two arguments: the goal slot, or null
				// when that player is not playing, then the character with " CPU" added for AI
				// players. For example, an AI player's entry reads as its character followed by "
				// CPU".
				AnalyticsHelper.Event("rematch_multiplayer",
					Manager<PlayerManager>.Inst[1].IsPlaying? 
				        Manager<PlayerManager>.Inst[1].GoalSlot.ToString()
			        : null,
					Manager<PlayerManager>.Inst[1].Character + (Manager<PlayerManager>.Inst[1].Status == PlayerStatus.AI ? " CPU" : ""),

			        Manager<PlayerManager>.Inst[2].IsPlaying?
						Manager<PlayerManager>.Inst[2].GoalSlot.ToString()
					: null,
					Manager<PlayerManager>.Inst[2].Character + (Manager<PlayerManager>.Inst[2].Status == PlayerStatus.AI ? " CPU" : ""),

					Manager<PlayerManager>.Inst[3].IsPlaying?
						Manager<PlayerManager>.Inst[3].GoalSlot.ToString()
					: null,
					Manager<PlayerManager>.Inst[3].Character + (Manager<PlayerManager>.Inst[3].Status == PlayerStatus.AI ? " CPU" : ""),

					Manager<PlayerManager>.Inst[4].IsPlaying?
						Manager<PlayerManager>.Inst[4].GoalSlot.ToString()
					: null,
					Manager<PlayerManager>.Inst[4].Character + (Manager<PlayerManager>.Inst[4].Status == PlayerStatus.AI ? " CPU" : ""),

					"level", SceneManager.GetActiveScene().name,
					"mode", Manager<OptionsManager>.Inst.Options.GameMode.ToString(),
					"points", Manager<OptionsManager>.Inst.Options.GamePoints,
					"pucks", Manager<OptionsManager>.Inst.Options.Pucks
				);
			}
		}
	}
}
