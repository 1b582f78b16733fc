/*
 * Runs a timed solo offense drill that follows the defense drill's flow: subscribe in Start, start
 * counting in OnStartGame, end the countdown, then save high scores once. Here every goal adds a
 * point and also pushes the spawn timer forward by a full TimePerBall, so scoring brings the next
 * ball sooner. Difficulty tiers raise only the extra speed of new balls, and each spawned ball
 * starts moving in a random direction.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class TrainingOffenseMode : MonoBehaviour {
	private Animator animator;
	private ResultsUIHelper resultsHelper;

	public int Score = 0;

	public TextMesh ScoreText;

	private float originalTimeLimit;

	[Range(0, 180f)]
	public float TimeLimit = 60f;

	public TextMesh TimeText;

	[Range(1, 10)]
	public int MaxBalls = 4;

	[Range(0, 20f)]
	public float TimePerBall = 3f;

	private MusicAtTimeRemaining musicAtTimeRemaining;

	private bool started;
	private bool gameOver;

	[Range(0, 20f)]
	public float TimeSinceLastBall = 0f;

	private void Start() {
		animator = GetComponentInChildren<Animator>(true);

		ScoreManager.GetScoreManager(score => {
			score.OnStartGame += OnStartGame;
			score.OnGoalReported += OnGoalReported;
		});

		originalTimeLimit = TimeLimit;

		musicAtTimeRemaining = FindObjectOfType<MusicAtTimeRemaining>();

		resultsHelper = GetComponent<ResultsUIHelper>();
		resultsHelper.CurrentPlayerIds[0] = 1;
		resultsHelper.CurrentPlayerIds[1] = 0;
		resultsHelper.CurrentPlayerIds[2] = 0;
		resultsHelper.CurrentPlayerIds[3] = 0;
		resultsHelper.ShowScore = true;
	}

	void OnStartGame() {
		started = true;
		gameOver = false;

		ScoreManager.Inst.NetworkSomeoneHasWon = false;

		// Balls already on the field, such as the idle pre-start ball, begin moving when the round
		// starts.
		Manager<BallManager>.Inst.Balls.ForEach(ball => ball.StartMovingInRandomDirection());
	}

	Ball SpawnNewBall() {
		var ball = Manager<BallManager>.Inst.GetNewBall();
		// Adds the current tier's bonus to the ball's base speed.
		ball.NetworkCurrentBaseSpeed = ball.CurrentBaseSpeed + extraBallSpeed;
		return ball;
	}

	void Update() {
		if (started) {
			TimeLimit -= Time.deltaTime;

			if (TimeLimit <= 0f) {
				started = false;
				ScoreManager.Inst.NetworkSomeoneHasWon = true;

				Manager<BallManager>.Inst.Balls.ForEach(b => b.DisableMakingGoals());

				AnalyticsHelper.Event(
					"finish_training",
					"character", Manager<PlayerManager>.Inst[1].Character,
					"training", SceneManager.GetActiveScene().name,
					"score", Score);
			}
		}

		if (!gameOver && ScoreManager.Inst.SomeoneHasWon) {
			gameOver = true;

			// Update highscores
			var highscore = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character].Highscores.Find(s => s.Name == "Offense");
			highscore.Score = Mathf.Max(highscore.Score, Score);

			Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character].Highscores.Find(s => s.Name == "TrainingMatches").Score++;
			Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "TrainingMatches").Score++;
			Manager<SaveManager>.Inst.Save();

			animator.PlayFromBeginning("GameOver");
			FindObjectsOfType<PegAutoReset>().ForEach(p => p.enabled = false);
		}

		// Make things harder as time runs out
		var timeFactor = TimeLimit / originalTimeLimit;

		// With a 60 s limit and 20 s left, the factor is about 0.33, so new balls get +8 speed.
		if (timeFactor >= 0.8f) {
			extraBallSpeed = 1f;
		}
		else if (timeFactor >= 0.6f) {
			extraBallSpeed = 3f;
		}
		else if (timeFactor >= 0.4f) {
			extraBallSpeed = 5f;
		}
		else {
			extraBallSpeed = 8f;
		}

		if (Manager<BallManager>.Inst.BallsInitialized) {
			if (!started && Manager<BallManager>.Inst.Balls.Count < 1) {
				// Before the start, one idle ball is kept on the field.
				SpawnNewBall();
			}

			if (started) {
				TimeSinceLastBall += Time.deltaTime;

				// At most one ball spawns per frame, and only while fewer than MaxBalls exist.
				if (TimeSinceLastBall >= TimePerBall && Manager<BallManager>.Inst.Balls.Count < MaxBalls) {
					SpawnNewBall().StartMovingInRandomDirection();
					// Subtracting instead of resetting keeps leftover time and goal credit. With
					// TimePerBall 3 and a timer at 7, one ball spawns now and 4 s remain, so
					// another spawns next frame if room allows.
					TimeSinceLastBall -= TimePerBall;
				}
			}
		}

		if (musicAtTimeRemaining) {
			FindObjectOfType<MusicAtTimeRemaining>().TimeRemaining = TimeLimit;
		}

		ScoreText.text = "Score: " + Score;
		// The timer shows only the number, with one decimal place.
		TimeText.text = TimeLimit.ToString("0.0");

		resultsHelper.Time = ScoreManager.Inst.GameSeconds;
		resultsHelper.Score = Score;
	}

	private float extraBallSpeed = 0f;

	void OnGoalReported(int goalOwner, Ball ball) {
		Score += 1;
		ball.DisableMakingGoals();

		// This makes the timer reach TimePerBall at once, so a replacement ball spawns on the next
		// started frame, limited by MaxBalls.
		TimeSinceLastBall += TimePerBall;
	}
}
