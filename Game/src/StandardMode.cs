/*
 * Runs the rules of a standard match. Once ScoreManager hands over its instance, handlers are
 * subscribed for game start, goals, the reset after a goal and the puck highlight, and score
 * keepers are built for goal slots that have playing players. During a round, Update keeps at
 * least one ball on the field and adds balls over time up to the Pucks limit. When a goal is
 * reported, ReportGoal credits a score under Regulation or Elimination rules, decides whether the
 * match is won, and drives the UI, sounds, music and analytics. It stores the conceding goal in
 * ScoreManager.GoalThatWasMade and stops the round; ResetGoal reads that goal to respawn a ball,
 * then clears it and restarts the round.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;

public class StandardMode : MonoBehaviour {
  #region Inspector

  /// <summary>
  /// Assigned only inside the GetScoreManager callback, so it stays null until that callback runs.
  /// </summary>
  private ScoreManager scoreManager;
  public GameMode Mode;
  /// <summary>
  /// Overwritten from the game options when the score manager initializes, so the inspector value
  /// is only a default.
  /// </summary>
  [Range(1, 5)] public int PointsRequired = 3;
  public int Pucks = 1;
  public GameObject ScoreKeeperPrefab;
  /// <summary>
  /// Index i belongs to goal id i + 1. A name ending in "R" flips the keeper horizontally, and a
  /// name starting with "ScoreKeeperT" flips it vertically.
  /// </summary>
  public Transform[] ScoreKeeperPositions;
  private Goal[] allGoals;
  private GoalUIHelper goalUIHelper;
  private ResultsUIHelper resultsUIHelper;
  public Sprite GoalTextRegulation;
  public Sprite GoalTextElimination;
  public GameObject PuckContainer;
  [Range(0f, 2f)] public float PuckSpacing = 0.6f;
  public Sprite PuckOn;
  public Sprite PuckOff;
  public Sprite PuckX;
  /// <summary>
  /// Indexed by score minus one. Only the first PointsRequired entries are shown in the goal popup.
  /// </summary>
  public SpriteRenderer[] PuckObjects;
  [Range(0f, 3f)] public float PuckHighlightScale = 1.5f;
  /// <summary>
  /// Seconds a respawned ball may sit still before it is launched in a random direction.
  /// </summary>
  [Range(0f, 20f)] public float AutomaticallyMoveBallTime = 5f;
  public GameObject[] TwoPlayersLeftDisableObjects;
  private bool firstPuckInit;
  public bool RoundStarted;
  [Range(0f, 20f)] public float TimePerBall = 10f;
  /// <summary>
  /// Accumulates time while a scoring ball moves; TimePerBall is subtracted on each extra spawn, so
  /// leftover time carries over.
  /// </summary>
  private float timeSinceLastBall;
  private Animator animator;
  public string GoalSound;
  public string EliminatedSound;
  public string MatchOverSound;
  public string CupWinSound;
  public string CupLoseSound;
  [Range(0f, 6f)] public float RegularResultsMusicDelay = 2.5f;
  [Range(0f, 6f)] public float WinResultsMusicDelay = 2.5f;
  [Range(0f, 6f)] public float LoseResultsMusicDelay = 2.5f;
  [Range(0f, 3f)] public float ResultsMusicCrossfade = 0.75f;
  public AudioClip ResultsMusic;
  public AudioClip LoseMusic;
  private AudioSource musicPlayer;
  private IntensifyMusic intensifyMusic;
  /// <summary>
  /// Same indexing as ScoreKeeperPositions; the entry for a goal with no playing players stays
  /// null, so loops over it skip nulls.
  /// </summary>
  public ScoreKeeper[] ScoreKeepers { get; private set; }

  #endregion

  #region Initialization Phase

  private void Awake() {
    animator = GetComponentInChildren<Animator>(true);

    // The music source is the AudioSource on the same object as IntensifyMusic; results music is
    // swapped into it later.
    musicPlayer = FindObjectOfType<IntensifyMusic>().GetComponent<AudioSource>();
    intensifyMusic = FindObjectOfType<IntensifyMusic>();
  }

  private void Start() {
    if (Manager<OptionsManager>.Inst.Options.CupMode) {
      // In cup mode, the current cup's victory music replaces the inspector ResultsMusic.
      ResultsMusic = Manager<CupManager>.Inst.CurrentCupData.VictoryMusic;
    }

    ScoreManager.GetScoreManager(theScoreManager => {
      scoreManager = theScoreManager;
      // Only balls that are standing still get launched, so a ball that is already moving keeps
      // its velocity.
      scoreManager.OnStartGame += () => {
        Manager<BallManager>.Inst.Balls.ForEach(ball => {
          if (ball.Rigidbody.velocity == Vector2.zero) {
            ball.StartMovingInRandomDirection();
          }
        });
      };
      scoreManager.OnGoalReported += ReportGoal;
      scoreManager.ResetGoal += ResetGoal;
      scoreManager.AfterGoal += AfterGoal;
      scoreManager.OnHighlightActivePuck += HighlightActivePuck;
      // Reads the options, then creates one ScoreKeeper for each goal that has at least one
      // playing pack.
      scoreManager.OnInitialize += () => {
        PointsRequired = Manager<OptionsManager>.Inst.Options.GamePoints;
        Mode = Manager<OptionsManager>.Inst.Options.GameMode;
        Pucks = Manager<OptionsManager>.Inst.Options.Pucks;
        allGoals = FindObjectsOfType<Goal>();
        goalUIHelper = GetComponentInChildren<GoalUIHelper>();
        resultsUIHelper = GetComponent<ResultsUIHelper>();

        ScoreKeepers = new ScoreKeeper[ScoreKeeperPositions.Length];

        for (int goalId = 0; goalId < ScoreKeeperPositions.Length; goalId++) {
          int goalNumber = goalId + 1;
          bool thisGoalHasPlayers = false;
          foreach (PlayerPack playerPack in Manager<PlayerManager>.Inst.PlayerPacks) {
            // Example: four positions and packs playing in goal slots 1 and 3 give keepers at
            // indices 0 and 2, while indices 1 and 3 stay null.
            thisGoalHasPlayers |= playerPack.IsPlaying && playerPack.GoalSlot.getGoalId() == goalNumber;
          }

          if (thisGoalHasPlayers) {
            GameObject keeperObject =
              Instantiate(ScoreKeeperPrefab, ScoreKeeperPositions[goalId].position, Quaternion.identity);
            keeperObject.transform.parent = ScoreKeeperPositions[goalId].parent;
            // The keeper takes the placeholder's position and parent before the placeholder is
            // destroyed.
            Destroy(ScoreKeeperPositions[goalId].gameObject);
            ScoreKeeper score = keeperObject.GetComponent<ScoreKeeper>();
            score.GoalId = goalNumber;
            score.MaxScore = PointsRequired;
            score.GameMode = Mode;
            score.Score = 0;
            score.HorizontalFlip = ScoreKeeperPositions[goalId].name.EndsWith("R");
            score.VerticalFlip = ScoreKeeperPositions[goalId].name.StartsWith("ScoreKeeperT");

            ScoreKeepers[goalId] = score;
          }
        }
      };
    });

    // Set before the score manager is ready; Update does no ball work until BallManager reports
    // balls initialized.
    RoundStarted = true;
  }

  #endregion

  #region Update Stuff

  private void Update() {
    if (Manager<BallManager>.Inst.BallsInitialized) {
      // Runs once, on the first frame where balls are initialized and at least one player exists.
      if (!firstPuckInit && Player.AllInCurrentScene.Count > 0) {
        firstPuckInit = true;
        UpdateTwoPlayersLeftObjects();
      }

      if (RoundStarted && Manager<BallManager>.Inst.Balls.Count < 1) {
        Manager<BallManager>.Inst.GetNewBall();
      }

      // Counts only balls that can still score; after ReportGoal disables goal making, the timer
      // below resets instead of advancing.
      bool thereIsABallMoving =
        Manager<BallManager>.Inst.Balls.Count(ball => ball.CanMakeGoal && ball.Rigidbody.velocity != Vector2.zero) > 0;

      if (RoundStarted && thereIsABallMoving) {
        timeSinceLastBall += Time.deltaTime;
        // Example: with TimePerBall 10 and Pucks 3, a frame that brings the timer to 10.02 spawns
        // a ball and leaves 0.02, but only while fewer than three balls exist.
        if (timeSinceLastBall >= TimePerBall && Manager<BallManager>.Inst.Balls.Count < Pucks) {
          Ball ball = Manager<BallManager>.Inst.GetNewBall();
          // The new ball is launched after one second only if nothing has set it moving by then.
          Manager<EventManager>.Inst.Delay(() => {
            if (ball.Rigidbody.velocity == Vector2.zero) {
              ball.StartMovingInRandomDirection();
            }
          }, 1f);
          timeSinceLastBall -= TimePerBall;
        }
      } else {
        timeSinceLastBall = 0;
      }
    }

    // PlayersToTrack is rebuilt every frame from players whose goal slot matches the keeper's
    // goal, skipping mirror sentries. It is sorted by GoalSlot, which fixes the order used when
    // results places are filled.
    if (ScoreKeepers != null) {
      foreach (ScoreKeeper scoreKeeper in ScoreKeepers) {
        if (scoreKeeper == null) {
          continue;
        }

        scoreKeeper.PlayersToTrack.Clear();
        foreach (Player player in Player.AllInCurrentScene) {
          if (player.IsMirrorSentry) {
            continue;
          }

          if (Manager<PlayerManager>.Inst[player.Id].GoalSlot.getGoalId() == scoreKeeper.GoalId) {
            scoreKeeper.PlayersToTrack.Add(player);
          }
        }

        scoreKeeper.PlayersToTrack.Sort((p1, p2) =>
          Manager<PlayerManager>.Inst[p1.Id].GoalSlot.CompareTo(Manager<PlayerManager>.Inst[p2.Id].GoalSlot));
      }
    }
  }

  #endregion

  #region Goals

  /// <summary>
  /// goalOwner is the 1-based id of the goal the ball entered. The round stops, every ball loses
  /// the ability to score, and active players are frozen, reset and have turbo and charge cleared
  /// before any scoring happens.
  /// </summary>
  private void ReportGoal(int goalOwner, Ball ball) {
    scoreManager.GoalThatWasMade = goalOwner;
    RoundStarted = false;

    for (int i = 0; i < Manager<BallManager>.Inst.Balls.Count; i++) {
      Manager<BallManager>.Inst.Balls[i].DisableMakingGoals();
    }

    foreach (Player player in Player.AllInCurrentScene) {
      if (player.gameObject.activeSelf) {
        // This request stays until AfterGoal clears all movement-disable requests.
        player.MovementDisableRequests.Add(this);
        player.ResetPosition();
        player.DeactivateTurbo();
      }
    }

    foreach (Player player in Player.AllInCurrentScene) {
      if (player.gameObject.activeSelf) {
        player.ChargeRacket.Reset();
      }
    }

    bool personWithPuckWasEliminated = false;

    int lastToucher = ball.LatestHitter.getGoalId();
    int secondToLastToucher = ball.SecondToLastHitter.getGoalId();

    // Credit goes to the last hitter unless that is the owner's own goal, in which case it goes to
    // the second-to-last hitter. Example: the ball enters goal 2 after hits by goal 3 and then
    // goal 2, so goal 3 is credited.
    int goalCreditor = (goalOwner != lastToucher) ? lastToucher : secondToLastToucher;

    if (goalCreditor < 0) {
      // When no valid toucher exists (a negative id), the goals after goalOwner are walked
      // cyclically, and the first one with a keeper below PointsRequired is credited.
      for (int offset = 1; offset < ScoreKeepers.Length; offset++) {
        int goal = ((offset + goalOwner - 1) % ScoreKeepers.Length) + 1;
        // This is the array index of goal, not of the goal before it. Example with four keepers
        // and goalOwner 2: offset 1 gives goal 3 and index 2, and offset 3 wraps to goal 1 and
        // index 0. The owner itself is never reached.
        int prevGoal = ((goal - 1) + ScoreKeepers.Length) % ScoreKeepers.Length;
        if (goalOwner != goal && ScoreKeepers[prevGoal] != null && ScoreKeepers[prevGoal].Score < PointsRequired) {
          goalCreditor = goal;
          break;
        }
      }
    }

    switch (Mode) {
      case GameMode.Regulation:
        // Regulation counts goals scored, so the credited goal's keeper gains the point.
        ScoreKeeper goalKeeper = ScoreKeepers[goalCreditor - 1];
        goalKeeper.Score++;

        scoreManager.FireOnGoal(goalOwner);

        if (goalKeeper.Score >= PointsRequired) {
          scoreManager.NetworkSomeoneHasWon = true;
        }

        break;

      case GameMode.Elimination:
        // Elimination counts goals conceded, so the goal that was scored into gains the point.
        ScoreKeeper scoringGoalsKeeper = ScoreKeepers[goalOwner - 1];
        scoringGoalsKeeper.Score++;

        scoreManager.FireOnGoal(goalOwner);

        // At PointsRequired, that goal's tracked players are disabled, the game time is stored as
        // its EliminationTime, and every Goal with that id is blocked off.
        if (scoringGoalsKeeper.Score >= PointsRequired) {
          foreach (Player player in Player.AllInCurrentScene) {
            if (scoringGoalsKeeper.PlayersToTrack.Contains(player.Id,
              (playerToTrack, id) => playerToTrack.Id == id)) {
              player.SendMessage("DeactivateSpecial", SendMessageOptions.DontRequireReceiver);
              player.gameObject.SetActive(false);
              scoringGoalsKeeper.EliminationTime = scoreManager.GameSeconds;
              personWithPuckWasEliminated = true;
            }
          }

          for (int i = 0; i < allGoals.Length; i++) {
            Goal aGoal = allGoals[i];
            if (aGoal.GoalId == goalOwner) {
              aGoal.BlockOff();
            }
          }
        }

        int playersThatCanPlay = 0;
        int playersEliminated = 0;

        int possibleWinnerId = 0;
        for (int i = 0; i < ScoreKeepers.Length; i++) {
          if (ScoreKeepers[i] != null) {
            playersThatCanPlay++;
            if (ScoreKeepers[i].Score >= PointsRequired) {
              playersEliminated++;
            } else {
              possibleWinnerId = i + 1;
            }
          }
        }

        // Example: four keepers with three at PointsRequired gives 3 == 4 - 1, so the remaining
        // keeper wins. Its infinite EliminationTime ranks it first.
        if (playersEliminated == playersThatCanPlay - 1 && possibleWinnerId != 0) {
          goalCreditor = possibleWinnerId;
          ScoreKeepers[goalCreditor - 1].EliminationTime = float.PositiveInfinity;
          scoreManager.NetworkSomeoneHasWon = true;
        }

        // In cup mode, goal 1 being eliminated ends the match. Keepers whose EliminationTime is
        // still 0 get infinity so they rank above goal 1.
        if (Manager<OptionsManager>.Inst.Options.CupMode && goalOwner == 1 && scoringGoalsKeeper.Score >= PointsRequired) {
          scoreManager.NetworkSomeoneHasWon = true;
          foreach (ScoreKeeper scoreKeeper in ScoreKeepers) {
            if (scoreKeeper == null || scoreKeeper.EliminationTime != 0) {
              continue;
            }
            scoreKeeper.EliminationTime = float.PositiveInfinity;
          }
        }

        break;
    }

    int goalThatScored = goalCreditor;
    switch (Mode) {
      case GameMode.Regulation:
        // nothing
        break;

      case GameMode.Elimination:
        // In Elimination, the popup shows the goal that conceded, unless the match is over, in
        // which case it shows the winner.
        goalThatScored = scoreManager.SomeoneHasWon ? goalCreditor : goalOwner;
        break;
    }

    int id = -1;

    // Picks the first pack, counting from 1, that is playing in the goal being shown; id stays -1
    // if none matches.
    for (int i = 1; i <= Manager<PlayerManager>.Inst.PlayerPacks.Length; i++) {
      if (Manager<PlayerManager>.Inst[i].Status != PlayerStatus.NotPlaying &&
          Manager<PlayerManager>.Inst[i].GoalSlot.getGoalId() == goalThatScored) {
        id = i;
        break;
      }
    }

    goalUIHelper.SetCurrentPlayer(id);

    if (scoreManager.SomeoneHasWon) {
      animator.PlayFromBeginning("GameOver");

      // Match statistics are saved only outside cup mode.
      if (!Manager<OptionsManager>.Inst.Options.CupMode) {
        Manager<SaveManager>.Inst.GeneralScores
          .Find(s => s.Name == "MultiplayerMatches").Score += 1;
        if (Manager<PlayerManager>.Inst.PlayersAndAIJoined >= 4) {
          Manager<SaveManager>.Inst.GeneralScores
            .Find(s => s.Name == "Multiplayer4PlayerMatches").Score += 1;
        }
        foreach (PlayerPack pack in Manager<PlayerManager>.Inst.PlayerPacks) {
          if (pack.Status == PlayerStatus.Joined) {
            Manager<CharacterManager>.Inst[pack.Character].Highscores
              .Find(s => s.Name == "MultiplayerMatches").Score += 1;
          }
        }

        Manager<SaveManager>.Inst.Save();
      }

      resultsUIHelper.Time = scoreManager.GameSeconds;
      var keepersRanked = ScoreKeepers.Where(k => k != null)
        .OrderByDescending(k => Mode == GameMode.Regulation ? k.Score : k.EliminationTime).ToList();
      int place = 0;
      // Each tracked player gets one place, in rank order; CurrentPlayerIds[0] == 1 later means
      // player 1 finished first.
      resultsUIHelper.CurrentPlayerIds[0] = 0;
      resultsUIHelper.CurrentPlayerIds[1] = 0;
      resultsUIHelper.CurrentPlayerIds[2] = 0;
      resultsUIHelper.CurrentPlayerIds[3] = 0;
      foreach (ScoreKeeper keeper in keepersRanked) {
        foreach (Player playerT in keeper.PlayersToTrack) {
          resultsUIHelper.CurrentPlayerIds[place] = playerT.Id;
          resultsUIHelper.CurrentPlayerPoints[place] = keeper.Score;
          place++;
        }
      }
    } else {
      animator.PlayFromBeginning("Goal");
      // Builds the puck row for the goal popup from the keeper at GoalRecentlyMade.
      int scoresKeeped = ScoreKeepers[goalUIHelper.GoalRecentlyMade - 1].Score;
      Sprite activeType = Mode == GameMode.Regulation ? PuckOff : PuckOn;
      Sprite otherType = Mode == GameMode.Regulation ? PuckOn : PuckX;
      for (int i = 0; i < PuckObjects.Length; i++) {
        SpriteRenderer puck = PuckObjects[i];
        puck.gameObject.SetActive(i < PointsRequired);
        // Centers the row. Example with PointsRequired 3 and spacing 0.6: x = -0.6, 0 and 0.6.
        puck.transform.localPosition = new Vector3((-(PointsRequired - 1f) / 2f + i) * PuckSpacing, 0, 0);
        // Pucks before score - 1 show the earned sprite; the puck at score - 1 keeps the plain
        // sprite until HighlightActivePuck switches it. Example: a Regulation score of 2 shows On,
        // Off, Off, and puck 1 then turns On.
        puck.sprite = i < scoresKeeped - 1 ? otherType : activeType;
      }

      goalUIHelper.GoalText.sprite = Mode == GameMode.Regulation ? GoalTextRegulation : GoalTextElimination;
    }

    if (Manager<OptionsManager>.Inst.Options.CupMode && scoreManager.SomeoneHasWon) {
      resultsUIHelper.AnimToPlay =
        resultsUIHelper.CurrentPlayerIds[0] == 1 ? "ResultsIntro" : "ResultsIntroCupLose";
    }

    if (Manager<OptionsManager>.Inst.Options.CupMode && scoreManager.SomeoneHasWon) {
      Manager<AudioManager>.Inst.Play(resultsUIHelper.CurrentPlayerIds[0] == 1 ? CupWinSound : CupLoseSound);
    } else if (scoreManager.SomeoneHasWon) {
      Manager<AudioManager>.Inst.Play(MatchOverSound);
    } else if (personWithPuckWasEliminated) {
      Manager<AudioManager>.Inst.Play(EliminatedSound);
    } else {
      Manager<AudioManager>.Inst.Play(GoalSound);
    }

    if (scoreManager.SomeoneHasWon) {
      // Cup mode uses the win or lose delay depending on whether player 1 took first place;
      // otherwise the regular delay is used.
      var resultsMusicDelay = Manager<OptionsManager>.Inst.Options.CupMode ? 
        (resultsUIHelper.CurrentPlayerIds[0] == 1 ? WinResultsMusicDelay : LoseResultsMusicDelay) : 
        RegularResultsMusicDelay;
      StartCoroutine(TransitionToResultsMusic(resultsMusicDelay,
        !Manager<OptionsManager>.Inst.Options.CupMode || resultsUIHelper.CurrentPlayerIds[0] == 1 ? ResultsMusic : LoseMusic));
    }

    bool almostHasWon = false;
    switch (Mode) {
      case GameMode.Elimination:
        int maxPointsLeft = 0;
        foreach (ScoreKeeper keeper in ScoreKeepers) {
          if (keeper == null) {
            continue;
          }

          maxPointsLeft += keeper.MaxScore - keeper.Score;
        }

        // Sums the points each keeper can still take; eliminated keepers add 0. Example: three
        // keepers with max 3 and scores 3, 3 and 1 give 2, which intensifies the music.
        almostHasWon = maxPointsLeft <= 2;
        break;

      case GameMode.Regulation:
        bool oneGoalAwayFromWinning = true;
        foreach (ScoreKeeper keeper in ScoreKeepers) {
          if (keeper == null) {
            continue;
          }

          // True only if every keeper is within one point of MaxScore.
          oneGoalAwayFromWinning &= keeper.MaxScore - keeper.Score <= 1;
        }

        almostHasWon = oneGoalAwayFromWinning;
        break;
    }

    if (!scoreManager.SomeoneHasWon && almostHasWon) {
      intensifyMusic.Intensify(false);
    }

    foreach (SpecialOrb orb in FindObjectsOfType<SpecialOrb>()) {
      orb.Fade();
    }

    // Rechecked because an elimination may have disabled players.
    UpdateTwoPlayersLeftObjects();

    // analytics
    string character = "N/A";
    foreach (PlayerPack pack in Manager<PlayerManager>.Inst.PlayerPacks) {
      // Finds the character of the pack whose slot made the last hit, or keeps "N/A".
      if (pack.GoalSlot == ball.LatestHitter) {
        character = pack.Character;
        break;
      }
    }
    AnalyticsHelper.Event("goal_made", 
      "level", SceneManager.GetActiveScene().name, 
      "mode", Manager<OptionsManager>.Inst.Options.CupMode ? "Cup" : Manager<OptionsManager>.Inst.Options.GameMode.ToString(), 
      "sourcePlayer", ball.LatestHitter.ToString(), 
      "sourceCharacter", character, 
      "targetGoal", "goal" + goalOwner
      );

    if (scoreManager.SomeoneHasWon) {
      // only report these for actually finished matches.
      if (Manager<OptionsManager>.Inst.Options.CupMode) {
        AnalyticsHelper.Event(resultsUIHelper.CurrentPlayerIds[0] == 1 ? "cup_win" : "cup_lose",
          "character", Manager<PlayerManager>.Inst[1].Character,
          "level", SceneManager.GetActiveScene().name);
      } else {
        // Arguments are positional key/value pairs. When player 4 is not playing, the final pair
        // becomes "points" with the game points.
        AnalyticsHelper.Event("finish_multiplayer",
          Manager<PlayerManager>.Inst[1].IsPlaying ? Manager<PlayerManager>.Inst[1].GoalSlot.ToString() : null,
          Manager<PlayerManager>.Inst[1].Character + (Manager<PlayerManager>.Inst[1].Status == PlayerStatus.AI ? " CPU" : ""),
          Manager<PlayerManager>.Inst[2].IsPlaying ? Manager<PlayerManager>.Inst[2].GoalSlot.ToString() : null,
          Manager<PlayerManager>.Inst[2].Character + (Manager<PlayerManager>.Inst[2].Status == PlayerStatus.AI ? " CPU" : ""),
          Manager<PlayerManager>.Inst[3].IsPlaying ? Manager<PlayerManager>.Inst[3].GoalSlot.ToString() : null,
          Manager<PlayerManager>.Inst[3].Character + (Manager<PlayerManager>.Inst[3].Status == PlayerStatus.AI ? " CPU" : ""),
          "ranking", string.Join("/", resultsUIHelper.CurrentPlayerIds.Where(id => id > 0).Select(id => Manager<PlayerManager>.Inst[id].GoalSlot.ToString()).ToArray()),
          "level", SceneManager.GetActiveScene().name,
          "mode", Manager<OptionsManager>.Inst.Options.GameMode.ToString(),
          "pucks", Manager<OptionsManager>.Inst.Options.Pucks,
          "time", ScoreManager.Inst.GameSeconds,
          Manager<PlayerManager>.Inst[4].IsPlaying ? Manager<PlayerManager>.Inst[4].GoalSlot.ToString() : "points",
          Manager<PlayerManager>.Inst[4].IsPlaying ? Manager<PlayerManager>.Inst[4].Character + (Manager<PlayerManager>.Inst[4].Status == PlayerStatus.AI ? " CPU" : "") : (object)Manager<OptionsManager>.Inst.Options.GamePoints
          );
      }
    }
  }

  /// <summary>
  /// Stops the music at once, so the delay is silent, then plays the chosen clip from its start.
  /// </summary>
  private IEnumerator TransitionToResultsMusic(float resultsMusicDelay, AudioClip resultsClip) {
    musicPlayer.Stop();
    yield return new WaitForSeconds(resultsMusicDelay);
    musicPlayer.clip = resultsClip;
    musicPlayer.time = 0;
    musicPlayer.Play();
  }

  private void UpdateTwoPlayersLeftObjects() {
    // Applies whenever two or fewer players are active, and may repeat on later calls. Objects
    // with an Animator play "Close"; others are deactivated.
    if (Player.AllInCurrentScene.Count(player => player.gameObject.activeSelf) <= 2) {
      foreach (GameObject obj in TwoPlayersLeftDisableObjects) {
        Animator animator = obj.GetComponentInSelfOrChildren<Animator>();
        if (animator) {
          animator.Play("Close");
        } else {
          obj.SetActive(false);
        }
      }
    }
  }

  /// <summary>
  /// In Elimination, when the conceding goal has reached MaxScore, another goal receives the new
  /// ball. The loop does not break, so the last live goal in cyclic order from the owner wins.
  /// Example: four keepers with goal 2 eliminated visits indices 1, 2, 3 and 0 and picks goal 1.
  /// </summary>
  private void ResetGoal() {
    if (Manager<BallManager>.Inst.BallsInitialized) {
      int goal = scoreManager.GoalThatWasMade;
      if (Mode == GameMode.Elimination && 
        ScoreKeepers[scoreManager.GoalThatWasMade - 1].Score == ScoreKeepers[scoreManager.GoalThatWasMade - 1].MaxScore) {
        for (int offset = 0; offset < ScoreKeepers.Length; offset++) {
          int newGoal = (scoreManager.GoalThatWasMade - 1 + offset) % ScoreKeepers.Length;
          if (ScoreKeepers[newGoal] != null && ScoreKeepers[newGoal].Score != ScoreKeepers[newGoal].MaxScore) {
            goal = newGoal + 1;
          }
        }
      }

      SpawnPoint[] points = FindObjectsOfType<SpawnPoint>();
      foreach (SpawnPoint point in points) {
        // Only the first spawn point found for that goal gets a ball.
        if (point != null && point.slot.getGoalId() == goal) {
          var ball = Manager<BallManager>.Inst.GetNewBall();
          ball.ResetInFrontOfSpawnPoint(point);

          Manager<EventManager>.Inst.Delay(() => {
            if (ball.Rigidbody.velocity == Vector2.zero) {
              ball.StartMovingInRandomDirection();
            }
          }, AutomaticallyMoveBallTime);
          break;
        }
      }
    }

    // Cleared and the round restarted even when balls are not initialized.
    scoreManager.GoalThatWasMade = 0;
    RoundStarted = true;
  }

  private void AfterGoal() {
    foreach (Player player in Player.AllInCurrentScene) {
      // Clears every request, not just this component's own.
      player.MovementDisableRequests.Clear();
      // Players restart with half the special energy, rounded up. Example: 15 required gives 8.
      player.NetworkSpecialEnergy = Mathf.Max(Mathf.CeilToInt(player.EnergyRequiredForSpecial / 2f), 0);
    }
  }

  /// <summary>
  /// Gives the newest earned puck its final sprite, enlarges it to PuckHighlightScale and tweens it
  /// back to unit scale.
  /// </summary>
  private void HighlightActivePuck() {
    int scores = ScoreKeepers[goalUIHelper.GoalRecentlyMade - 1].Score;

    SpriteRenderer puck = PuckObjects[scores - 1];
    puck.sprite = Mode == GameMode.Regulation ? PuckOn : PuckX;
    puck.transform.localScale = new Vector3(PuckHighlightScale, PuckHighlightScale, 1);
    Tween.ScaleTo(puck.gameObject, Vector3.one,
      0.46666667f, Interpolate.EaseType.EaseInCubic, null);
  }

  #endregion
}
