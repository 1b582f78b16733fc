/*
 * Chooses what follows the results screen on Action1: the next cup level, level select after
 * training or a finished cup, or character select with all four players unjoined.
 */
using UnityEngine;

public class ContinueGameOnCursorAction : MonoBehaviour {

	private void OnCursorInputAction1() {
		if(Manager<OptionsManager>.Inst.Options.CupMode) {
			// The cup advances one level when the first entry of the results' CurrentPlayerIds is
			// player 1; any other id restarts it at level 0.
			if(GetComponentInParent<ResultsUIHelper>().CurrentPlayerIds[0] == 1) {
				Manager<CupManager>.Inst.CurrentLevel++;
			} else {
				Manager<CupManager>.Inst.CurrentLevel = 0;
			}
			string nextLevel = Manager<CupManager>.Inst.CurrentCupLevelName;
			// A null level name ends the cup, so the highscore is saved and the main menu opens on
			// the Levels screen.
			if(nextLevel != null) {
				Manager<LevelManager>.Inst.Load(nextLevel);
			} else {
				Manager<CupManager>.Inst.SetCupHighscore();
				Menu.ScreenOnLoad = Menu.Screen.Levels;
				Manager<LevelManager>.Inst.Load("MainMenu");
			}

		} else if(Manager<OptionsManager>.Inst.Options.GameMode == GameMode.Training) {
			Menu.ScreenOnLoad = Menu.Screen.Levels;
			Manager<LevelManager>.Inst.Load("MainMenu");
		} else {
			// unjoin all
			for(int i = 0; i < 4; i++) {
				Manager<PlayerManager>.Inst[i+1].Status = PlayerStatus.Unjoined;
				Manager<PlayerManager>.Inst[i+1].Character = null;
			}
			Menu.ScreenOnLoad = Menu.Screen.Characters;
			Manager<LevelManager>.Inst.Load("MainMenu");
		}
	}


}
