using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

public class TrainingTests
{
	static CharacterPack heero => Manager<CharacterManager>.Inst["Heero"];
	static int Best(string name) => heero.Highscores.Find(s => s.Name == name).Score;
	static string Shown(string mode, string part) => GameObject.Find("Menu/Levels/Training/TrainingLevelSelect/" + mode + "/" + part).GetComponent<TextMesh>().text;

	// Player 1 (Heero) goes from the start screen through the characters to the training screen.
	static void OpenTrainingScreen(bool keepSaves = false)
	{
		Game.Boot(keepSaves: keepSaves);
		Engine.Run(1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.S, 1);
		Game.Press(KeyCode.Space, 1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.Space, 1.5f);
		Assert.True(GameObject.Find("Menu/Levels/Training/TrainingLevelSelect").activeInHierarchy);
	}

	// Picks the mode in the given row, which then runs for the given seconds instead of its minute; returns the
	// owners of the goals that its score manager reports.
	static List<int> Play(int row, float seconds)
	{
		SceneManager.sceneLoaded += (scene, _) => {
			var mode = GameObject.Find(scene.name + "Mode")?.GetComponents<MonoBehaviour>().First();
			mode?.GetType().GetField("TimeLimit").SetValue(mode, seconds);
		};
		for (var i = 0; i < row; i++) Game.Press(KeyCode.S);
		Game.Press(KeyCode.Space, 1.5f);
		Assert.Equal(Training.Levels[row], SceneManager.GetActiveScene().name);
		var goals = new List<int>();
		ScoreManager.Inst.OnGoalReported += (owner, ball) => goals.Add(owner);
		return goals;
	}

	// Sends a puck from the given place along the x axis, into the goal that it faces.
	static void Shoot(float x, float direction)
	{
		var ball = Manager<BallManager>.Inst.Balls.First(b => b.CanMakeGoal);
		ball.GetComponent<Rigidbody2D>().position = ball.transform.position = new Vector3(x, 0, 0);
		ball.SetDirectionRadians(direction > 0 ? 0 : Mathf.PI);
		Engine.Run(0.5f);
	}

	static void AssertResults(int score)
	{
		var results = UnityEngine.Object.FindObjectOfType<ResultsUIHelper>().ResultsParent.Find("Results(Clone)/RightPanel/ScoreText");
		Assert.Equal(score.ToString(), results.GetComponent<TextMesh>().text);
		var finish = (Dictionary<string, object>)Analytics.Sent.Last(e => e.Key == "finish_training").Value;
		Assert.Equal(score, finish["score"]);
		Assert.Equal(1, Best("TrainingMatches"));
	}

	// G8 Offense: every goal scores 1 until the clock runs out; the score becomes Heero's best and the results show it.
	[Fact]
	public void OffenseCountsEveryGoal()
	{
		OpenTrainingScreen();
		var goals = Play(0, 8);
		Assert.Equal("TrainingOffense", ((Dictionary<string, object>)Analytics.Sent.Last(e => e.Key == "start_cup").Value)["training"]);
		Engine.Run(2.5f);
		Shoot(5, 1);
		Engine.Run(9);
		var mode = UnityEngine.Object.FindObjectOfType<TrainingOffenseMode>();
		Assert.Contains(2, goals);
		Assert.Equal(goals.Count, mode.Score);
		Assert.Equal(mode.Score, Best("Offense"));
		AssertResults(mode.Score);
	}

	// G8 Defense: pucks fly at player 1's goal; a goal there costs 3, any other earns 1.
	[Fact]
	public void DefensePaysForOwnGoals()
	{
		OpenTrainingScreen();
		var goals = Play(1, 8);
		Engine.Run(2.5f);
		Shoot(5, 1);
		Engine.Run(9);
		var mode = UnityEngine.Object.FindObjectOfType<TrainingDefenseMode>();
		Assert.Contains(1, goals);
		Assert.Contains(2, goals);
		Assert.Equal(goals.Sum(owner => owner == 1 ? -3 : 1), mode.Score);
		Assert.True(mode.Score < 0);
		Assert.Equal(0, Best("Defense"));
		AssertResults(mode.Score);
	}

	// G8 Precision: a gap moves along the row of pegs and narrows as the clock runs down; goals score 1.
	[Fact]
	public void PrecisionGapMovesAndNarrows()
	{
		OpenTrainingScreen();
		var goals = Play(2, 10);
		var pegs = UnityEngine.Object.FindObjectOfType<PegCoordinator>().Pegs;
		int[] Gap() => Enumerable.Range(0, pegs.Length).Where(i => !pegs[i].activeSelf).ToArray();
		Engine.Run(4.5f);
		var early = Gap();
		Assert.Equal(6, early.Length);
		Assert.Equal(early.Length - 1, early.Last() - early.First());
		Engine.Run(5);
		var late = Gap();
		Assert.True(late.Length < early.Length);
		Assert.NotEqual(early, late);
		Shoot(6.5f, 1);
		Engine.Run(4);
		var mode = UnityEngine.Object.FindObjectOfType<TrainingPrecisionMode>();
		Assert.Equal(new[] { 2 }, goals);
		Assert.Equal(1, mode.Score);
		AssertResults(1);
	}

	// G11: the best score is written on the way back to the menu; the next run's training screen shows it, with its
	// rank; ForceClear wipes it.
	[Fact]
	public void ProgressIsSavedAcrossRuns()
	{
		OpenTrainingScreen();
		Play(0, 4);
		Engine.Run(9);
		var score = UnityEngine.Object.FindObjectOfType<TrainingOffenseMode>().Score;
		Assert.True(score > 0);
		Game.Press(KeyCode.D);
		Game.Press(KeyCode.Space, 2);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal(score.ToString(), Shown("Offense", "Highscore"));
		Assert.Contains("Heero-Offense\t" + score, File.ReadAllLines(PlayerPrefs.FilePath).Select(l => l.Substring(2)));

		OpenTrainingScreen(keepSaves: true);
		Assert.Equal(score, Best("Offense"));
		Assert.Equal(score.ToString(), Shown("Offense", "Highscore"));
		Assert.Equal(new[] { "Beginner", "Amateur", "Master", "Legend" }[Manager<HighscoreManager>.Inst.GetRank("Offense", score)], Shown("Offense", "Rank"));
		Assert.Equal(1, Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "TrainingMatches").Score);

		Manager<SaveManager>.Inst.ForceClear();
		OpenTrainingScreen(keepSaves: true);
		Assert.Equal("0", Shown("Offense", "Highscore"));

		// The start writes the saves when its loop ends, as Unity does on quitting: here on a short offense's results.
		File.Delete(PlayerPrefs.FilePath);
		Engine.Reset();
		SceneManager.sceneLoaded += (scene, _) => { if (UnityEngine.Object.FindObjectOfType<TrainingOffenseMode>() is { } mode) mode.TimeLimit = 1; };
		Program.Main(new[] { "--scene", "TrainingOffense", "--seconds", "6", "--screen-every", "0" });
		Assert.Contains("Overall - TrainingMatches\t1", File.ReadAllLines(PlayerPrefs.FilePath).Select(l => l.Substring(2)));
	}

	// The rank counts the thresholds (5, 10, 20) that the best score reaches; each rank above the first adds a medal.
	[Fact]
	public void RankAndMedalsFollowTheBestScore()
	{
		OpenTrainingScreen();
		Assert.Equal(new[] { "5", "10", "20" }, Enumerable.Range(1, 3).Select(r => Shown("Precision", "Needs" + r)));
		var record = heero.Highscores.Find(s => s.Name == "Precision");
		foreach (var (score, rank, medals) in new[] { (-4, "Beginner", 0), (4, "Beginner", 0), (5, "Amateur", 1), (19, "Master", 2), (20, "Legend", 3), (999, "Legend", 3) })
		{
			record.Score = score;
			Engine.Frame();
			Assert.Equal(rank, Shown("Precision", "Rank"));
			Assert.Equal(score.ToString(), Shown("Precision", "Highscore"));
			Assert.Equal(medals, Enumerable.Range(1, 3).Count(m => GameObject.Find("Menu/Levels/Training/TrainingLevelSelect/Precision/Medal" + m) != null));
			Assert.Equal("Beginner", Shown("Offense", "Rank"));
		}
	}

	// A run that doesn't beat the best leaves it, but still counts as a training match.
	[Fact]
	public void ALowerScoreKeepsTheBest()
	{
		OpenTrainingScreen();
		Play(0, 3);
		heero.Highscores.Find(s => s.Name == "Offense").Score = 1000;
		Engine.Run(8);
		Assert.InRange(UnityEngine.Object.FindObjectOfType<TrainingOffenseMode>().Score, 0, 999);
		Assert.Equal(1000, Best("Offense"));
		Assert.Equal(1, Best("TrainingMatches"));
	}

	// Each trophy unlocks once its condition holds, not a step before, and is logged once.
	[Fact]
	public void TrophiesUnlockOnTheirConditions()
	{
		var log = new StringWriter();
		var console = Console.Out;
		Console.SetOut(log);
		try
		{
			Game.Boot();
			Engine.Run(0.1f);
			var general = Manager<SaveManager>.Inst.GeneralScores;
			var packs = Manager<CharacterManager>.Inst.CharacterPacks;
			void Set(Action set, Trophy? unlocks)
			{
				set();
				Engine.Run(0.1f);
				var unlocked = log.ToString().Split('\n').Where(l => l.Contains("Unlocked Trophy")).ToList();
				log.GetStringBuilder().Clear();
				Assert.Equal(unlocks == null ? new string[0] : new[] { $"Unlocked Trophy #{(int)unlocks}: {unlocks}" }, unlocked.Select(l => l.Substring(l.IndexOf("Unlocked")).Trim()));
			}
			Action Score(HighscoreRecord record, int score) => () => record.Score = score;
			HighscoreRecord Record(CharacterPack pack, string name) => pack.Highscores.Find(s => s.Name == name);
			var multiplayer = general.Find(s => s.Name == "MultiplayerMatches");

			Set(() => { }, null);
			Set(Score(general.Find(s => s.Name == "TrainingMatches"), 1), Trophy.PlayAnyTraining);
			Set(Score(multiplayer, 1), Trophy.PlayAnyMultiplayer);
			Set(Score(multiplayer, 49), null);
			Set(Score(multiplayer, 50), Trophy.Play50Multiplayer);
			Set(Score(multiplayer, 199), null);
			Set(Score(multiplayer, 200), Trophy.Play200Multiplayer);
			Set(Score(multiplayer, 499), null);
			Set(Score(multiplayer, 500), Trophy.Play500Multiplayer);
			Set(Score(general.Find(s => s.Name == "Multiplayer4PlayerMatches"), 24), null);
			Set(Score(general.Find(s => s.Name == "Multiplayer4PlayerMatches"), 25), Trophy.Play25Multiplayer4Player);
			foreach (var (mode, trophy) in new[] { ("Defense", Trophy.GetGoldDefenseTraining), ("Offense", Trophy.GetGoldOffenseTraining), ("Precision", Trophy.GetGoldPrecisionTraining) })
			{
				Set(Score(Record(packs[3], mode), 19), null);
				Set(Score(Record(packs[3], mode), 20), trophy);
			}
			Set(() => packs.Skip(1).ToList().ForEach(p => Record(p, "MultiplayerMatches").Score = 1), null);
			Set(Score(Record(packs[0], "MultiplayerMatches"), 1), Trophy.PlayAllCharactersMultiplayer);
			// Cups are the first five records; 3 means beaten on every difficulty.
			Set(() => packs.Skip(1).ToList().ForEach(p => p.Highscores[2].Score = 3), null);
			Set(() => packs[0].Highscores[2].Score = 2, null);
			Set(() => packs[0].Highscores[2].Score = 3, Trophy.BeatOneCupAllDifficultiesAllCharacters);
			Set(() => { for (var i = 0; i < 4; i++) packs[5].Highscores[i].Score = 3; }, null);
			Set(() => packs[5].Highscores[4].Score = 3, Trophy.BeatAllCupsAllDifficultiesOneCharacter);
			Set(() => multiplayer.Score = 1000, null);
		}
		finally
		{
			Console.SetOut(console);
		}
	}
}
