/*
 * Runs a timed solo precision drill in which goals add a point and the difficulty lies in a peg
 * gap managed by PegCoordinator rather than in ball speed. Start finds the coordinator, and
 * OnStartGame calls StartCoordinating before Update begins calling RandomizePegGap. As time runs
 * down, the gap size steps from 6 to 2, and the gap is moved at jittered intervals. Balls spawn on
 * a timer that goals advance, and the end of the round follows the same single save and game-over
 * path as the other drills.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class TrainingPrecisionMode : MonoBehaviour {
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
	public float TimePerBall = 5f;

	[Range(0, 20f)]
	public float PegGapInterval = 4f;

	private MusicAtTimeRemaining musicAtTimeRemaining;

	private bool started;
	private bool gameOver;

	private float timeSinceLastBall = 0f;

	private PegCoordinator pegCoordinator;

	/// <summary>
	/// Starts at 0, so the gap is randomized on the first started frame.
	/// </summary>
	private float pegGapTime = 0;

	private void Start() {
		animator = GetComponentInChildren<Animator>(true);

		// OnStartGame and every Update call use this reference, so a scene without a
		// PegCoordinator will fail.
		pegCoordinator = FindObjectOfType<PegCoordinator>();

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

		// Coordination begins only once the round starts, while the gap size is set every frame.
		pegCoordinator.StartCoordinating();
	}

	Ball SpawnNewBall() {
		return Manager<BallManager>.Inst.GetNewBall();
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
			var highscore = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character].Highscores.Find(s => s.Name == "Precision");
			highscore.Score = Mathf.Max(highscore.Score, Score);

			Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character].Highscores.Find(s => s.Name == "TrainingMatches").Score++;
			Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "TrainingMatches").Score++;
			Manager<SaveManager>.Inst.Save();

			animator.PlayFromBeginning("GameOver");
			FindObjectsOfType<PegAutoReset>().ForEach(p => p.enabled = false);
		}

		// Make things harder as time runs out
		var timeFactor = TimeLimit / originalTimeLimit;

		// The gap size is set even before the start. With a 60 s limit, the smallest gap of 2
		// applies in the last 6 s (factor below 0.1).
		if (timeFactor >= 0.8f) {
			pegCoordinator.PegGapSize = 6;
		}
		else if (timeFactor >= 0.6f) {
			pegCoordinator.PegGapSize = 5;
		}
		else if (timeFactor >= 0.4f) {
			pegCoordinator.PegGapSize = 4;
		}
		else if (timeFactor >= 0.1f) {
			pegCoordinator.PegGapSize = 3;
		}
		else {
			pegCoordinator.PegGapSize = 2;
		}

		if (Manager<BallManager>.Inst.BallsInitialized) {
			if (!started && Manager<BallManager>.Inst.Balls.Count < 1) {
				// Before the start, one ball is kept on the field; balls get no direction or speed
				// change here.
				SpawnNewBall();
			}

			if (started) {
				timeSinceLastBall += Time.deltaTime;

				if (timeSinceLastBall >= TimePerBall && Manager<BallManager>.Inst.Balls.Count < MaxBalls) {
					SpawnNewBall();
					// Subtracting keeps leftover time and goal credit, as in the offense drill,
					// with at most one spawn per frame.
					timeSinceLastBall -= TimePerBall;
				}
			}
		}

		if (started) {
			pegGapTime -= Time.deltaTime;

			if (pegGapTime <= 0f) {
				pegCoordinator.RandomizePegGap();
				// Lerp scales the interval by 0.8–1.25, so with PegGapInterval 4 the next change
				// comes 3.2–5 s later. Adding instead of assigning carries any overshoot from this
				// frame.
				pegGapTime += PegGapInterval * Mathf.Lerp(0.8f, 1.25f, Random.value);
			}
		}

		if (musicAtTimeRemaining) {
			FindObjectOfType<MusicAtTimeRemaining>().TimeRemaining = TimeLimit;
		}

		ScoreText.text = "Score: " + Score;
		TimeText.text = TimeLimit.ToString("0.0");

		resultsHelper.Time = ScoreManager.Inst.GameSeconds;
		resultsHelper.Score = Score;
	}

	void OnGoalReported(int goalOwner, Ball ball) {
		Score += 1;
		ball.DisableMakingGoals();

		// A goal fills the spawn timer, so a new ball follows on the next started frame if fewer
		// than MaxBalls exist.
		timeSinceLastBall += TimePerBall;
	}
}
