/*
 * Runs a timed solo defense drill in which goals change Score, a countdown ends the round, and
 * balls are aimed near BallTarget with speed and count rising as time runs down. Start subscribes
 * to ScoreManager's start and goal events and records the starting time limit. OnStartGame sets
 * started, which Update needs before it counts down or spawns timed balls. When time runs out
 * Update raises the network win flag, and once ScoreManager reports a winner a single
 * gameOver-guarded pass saves high scores and plays the game-over animation.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class TrainingDefenseMode : MonoBehaviour {
	private Animator animator;
	private ResultsUIHelper resultsHelper;

	public int Score = 0;

	public TextMesh ScoreText;

	private float originalTimeLimit;

	[Range(0, 180f)]
	public float TimeLimit = 60f;

	public TextMesh TimeText;

	[Range(1, 10)]
	public int MaxBalls = 2;

	[Range(0, 20f)]
	public float TimePerBall = 0.25f;

	[Range(0, 1f)]
	public float BallTargetRandomness = 0.1f;

	[Range(0, 20f)]
	public float BallLife = 6f;

	private readonly ListDict<Ball, float> ballLives = new ListDict<Ball, float>(10);

	private MusicAtTimeRemaining musicAtTimeRemaining;

	private bool started;
	private bool gameOver;

	private float timeSinceLastBall = 0f;

	public Transform BallTarget;

	private void Start() {
		animator = GetComponentInChildren<Animator>(true);

		ScoreManager.GetScoreManager(score => {
			score.OnStartGame += OnStartGame;
			score.OnGoalReported += OnGoalReported;
		});

		originalTimeLimit = TimeLimit;

		musicAtTimeRemaining = FindObjectOfType<MusicAtTimeRemaining>();

		resultsHelper = GetComponent<ResultsUIHelper>();
		// The results screen gets player id 1 in its first slot and 0 in the other three; id 1 is
		// also the player whose character the high scores and analytics use.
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

		Manager<BallManager>.Inst.Balls.ForEach((ball) => {
			BallMoveRandomlyTowardsTarget(ball, BallTarget, BallTargetRandomness);
		});
	}

	public static void BallMoveRandomlyTowardsTarget(Ball ball, Transform target, float randomness) {
		// Aims at BallTarget from the ball's flattened 2D position, then turns by a random angle.
		var angleToTarget = (target.position - ball.transform.position).to2().angle();
		// Random.value in [0,1) minus 0.5 gives [-0.5,0.5); times randomness·2π, so randomness 0.1
		// gives an offset of about ±0.314 rad (±18°).
		var randomOffset = (Random.value - 0.5f) * randomness * 2 * Mathf.PI;

		ball.SetDirectionRadians(angleToTarget + randomOffset);
	}

	Ball SpawnNewBall() {
		var ball = Manager<BallManager>.Inst.GetNewBall();
		// extraBallSpeed comes from Update's difficulty tier, so a new ball takes the tier in
		// force when it spawns.
		ball.NetworkCurrentBaseSpeed = ball.CurrentBaseSpeed + extraBallSpeed;

		ballLives[ball] = BallLife;

		return ball;
	}

	private void ballChangeDirection(Ball ball) {
		BallMoveRandomlyTowardsTarget(ball, BallTarget, BallTargetRandomness);
	}

	void Update() {
		if (started) {
			TimeLimit -= Time.deltaTime;

			if (TimeLimit <= 0f) {
				// Clearing started stops the countdown and timed spawning; TimeLimit can end
				// slightly below zero by the last frame's delta.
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
			// SomeoneHasWon stays true, so gameOver limits the save and animation to once per
			// round.
			gameOver = true;

			// Update highscores
			var highscore = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character].Highscores.Find(s => s.Name == "Defense");
			highscore.Score = Mathf.Max(highscore.Score, Score);

			Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character].Highscores.Find(s => s.Name == "TrainingMatches").Score++;
			Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "TrainingMatches").Score++;
			Manager<SaveManager>.Inst.Save();

			animator.PlayFromBeginning("GameOver");
			FindObjectsOfType<PegAutoReset>().ForEach(p => p.enabled = false);
		}

		// Make things harder as time runs out
		var timeFactor = TimeLimit / originalTimeLimit;

		if (timeFactor >= 0.8f) {
			extraBallSpeed = 2f;
			MaxBalls = 3;
		}
		else if (timeFactor >= 0.6f) {
			extraBallSpeed = 3f;
			MaxBalls = 4;
		}
		else if (timeFactor >= 0.4f) {
			extraBallSpeed = 4f;
			MaxBalls = 5;
		}
		else {
			extraBallSpeed = 7f;
			MaxBalls = 5;
		}

		if (Manager<BallManager>.Inst.BallsInitialized) {
			// Before the round starts, one ball is kept on the field without being aimed.
			if (!started && Manager<BallManager>.Inst.Balls.Count < 1) {
				SpawnNewBall();
			}

			if (started) {
				timeSinceLastBall += Time.deltaTime;

				// The timer resets to 0 after a spawn, so with the default 0.25 s a ball appears
				// at most every 0.25 s until MaxBalls are on the field.
				if (timeSinceLastBall >= TimePerBall && Manager<BallManager>.Inst.Balls.Count < MaxBalls) {
					BallMoveRandomlyTowardsTarget(SpawnNewBall(), BallTarget, BallTargetRandomness);
					timeSinceLastBall = 0f;
				}
			}
		}

		if (musicAtTimeRemaining) {
			FindObjectOfType<MusicAtTimeRemaining>().TimeRemaining = TimeLimit;
		}

		ScoreText.text = "Score: " + Score;
		TimeText.text = "Time Left: " + TimeLimit.ToString("0.0");

		// Results get the score manager's game time, not the countdown.
		resultsHelper.Time = ScoreManager.Inst.GameSeconds;
		resultsHelper.Score = Score;
	}

	private float extraBallSpeed = 0f;

	void OnGoalReported(int goalOwner, Ball ball) {
		// A goal with owner 1 costs 3 points and any other goal earns 1. For example, 5 goals
		// elsewhere and 1 with owner 1 gives 2.
		Score += goalOwner == 1 ? -3 : 1;
		ball.DisableMakingGoals();
	}
}
