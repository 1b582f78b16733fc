using System;
using System.Linq;
using UnityEngine;
using static Make;

// Training: the menu's training screen (a mode per row with its rank, highscore, medals and the rank thresholds)
// and the three training levels, each the arena with its mode in place of the versus match.
public static class Training
{
	public static readonly string[] Levels = { "TrainingOffense", "TrainingDefense", "TrainingPrecision" };
	static readonly string[] modes = { "Offense", "Defense", "Precision" };

	// The training screen under the menu's levels screen: player 1's cursor picks a mode, Action2 goes back.
	public static void Screen(GameObject screen, Animator animator, Animator[] panels)
	{
		var select = Obj("TrainingLevelSelect", screen).AddComponent<TrainingLevelSelect>();
		select.MenuAnimator = animator;
		select.PlayerPanels = panels;
		select.RankColors = new[] { Color.white, new Color(0.8f, 0.5f, 0.2f), new Color(0.75f, 0.75f, 0.75f), new Color(1, 0.85f, 0) };
		select.TrainingLevelOptions = modes.Select((mode, i) => Option(select.gameObject, mode, Levels[i], 2 - 2 * i)).ToArray();
		var targets = select.TrainingLevelOptions.Select(o => o.GetComponent<CursorTarget>()).ToArray();
		for (var i = 1; i < targets.Length; i++)
		{
			targets[i].Up = targets[i - 1];
			targets[i - 1].Down = targets[i];
		}
		select.TrainingCursor = Child<Cursor>(select.gameObject, "TrainingCursor");
		select.TrainingCursor.PlayerId = 1;
		select.TrainingCursor.CurrentTarget = targets[0];
		select.TrainingCursor.IgnoreInputWhenLoading = true;
		Sprite(select.TrainingCursor.gameObject);
	}

	static TrainingLevelOption Option(GameObject parent, string mode, string level, float y)
	{
		var go = Obj(mode, parent, -2, y);
		Text(Obj("Name", go, -3), mode.ToUpperInvariant());
		Text(Obj("Rank", go), "").gameObject.AddComponent<StrokedText>().enabled = false;
		Text(Obj("Highscore", go, 2), "");
		for (var r = 1; r <= 3; r++)
		{
			var medal = Obj("Medal" + r, go, 3 + r);
			Sprite(medal);
			medal.SetActive(false);
			// The score that rank r asks for, under its medal's place.
			var need = Text(Obj("Needs" + r, go, 3 + r, -0.6f), "").gameObject.AddComponent<SetHighscoreText>();
			need.HighscoreName = mode;
			need.Rank = r - 1;
		}
		go.AddComponent<CursorTarget>();
		go.AddComponent<ColorTextOnCursorChange>();
		var sound = go.AddComponent<PlaySoundOnCursorInput>();
		sound.OnAction1Sound = "MenuSelect";
		sound.OnAction2Sound = "MenuBack";
		var move = go.AddComponent<PlaySoundOnCursorMove>();
		move.OnUpSound = move.OnDownSound = "MenuMove";
		go.AddComponent<LoadTrainingOnCursorAction>().TrainingName = level;
		var option = go.AddComponent<TrainingLevelOption>();
		option.HighscorePrefix = mode;
		return option;
	}

	// For a training level, called by Arena.Build where the versus match would go: the mode with its clock and
	// score texts, the score manager and the results; false for other levels.
	public static bool Mode(string level, GameObject ui)
	{
		var index = Array.IndexOf(Levels, level);
		if (index < 0) return false;
		var go = Obj(level + "Mode");
		var clock = Text(Obj("TimeText", ui, 0, 4.8f), "");
		var score = Text(Obj("ScoreText", ui, 0, 4.2f), "");
		switch (index)
		{
			case 0:
				var offense = go.AddComponent<TrainingOffenseMode>();
				(offense.TimeText, offense.ScoreText) = (clock, score);
				break;
			case 1:
				var defense = go.AddComponent<TrainingDefenseMode>();
				(defense.TimeText, defense.ScoreText) = (clock, score);
				// Pucks fly at player 1's goal.
				defense.BallTarget = Obj("BallTarget", null, -Arena.Width).transform;
				break;
			default:
				var precision = go.AddComponent<TrainingPrecisionMode>();
				(precision.TimeText, precision.ScoreText) = (clock, score);
				Pegs();
				break;
		}
		Arena.ScoreManager(go);
		var helper = go.AddComponent<ResultsUIHelper>();
		helper.PuckOnSpritesPerMode = new[] { Art("ResultsPuckX"), Art("ResultsPuckOn"), Art("ResultsPuckOn") };
		helper.PuckOffSpritesPerMode = new[] { Art("ResultsPuckOn"), Art("ResultsPuckOff"), Art("ResultsPuckOff") };
		helper.GeneralAlpha = 0.8f;
		helper.ResultsObj = Arena.ResultsPrefab();
		helper.ResultsParent = go.transform;
		helper.ForceMode2Text = modes[index];
		return true;
	}

	// Precision: a column of pegs before goal 2, with a gap that the coordinator moves along it.
	static void Pegs()
	{
		var row = Obj("Pegs", null, Arena.Width - 3);
		row.AddComponent<PegCoordinator>().Pegs = Enumerable.Range(0, 12).Select(i => {
			var peg = Obj("Peg" + (i + 1), row, 0, Arena.Height - 0.375f - 0.75f * i);
			peg.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.75f);
			Sprite(peg, "Peg");
			return peg;
		}).ToArray();
	}
}
