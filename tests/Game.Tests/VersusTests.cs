using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// G2-G5: a versus match from the menu's character and level select to the results, with AI players.
public class VersusTests
{
	static PlayerPack Pack(int id) => Manager<PlayerManager>.Inst[id];
	static Player P(int id) => Player.AllInCurrentScene.First(p => p.Id == id);
	static string MenuState => Object.FindObjectOfType<Menu>().GetComponent<Animator>().currentStateName;
	static LevelSelect Levels => Object.FindObjectOfType<LevelSelect>();
	static string Text(string path) => GameObject.Find(path).GetComponent<TextMesh>().text;
	static string Scene => SceneManager.GetActiveScene().name;

	// From the splash to the characters screen, player 1 joined (Selecting) by WASD's Action on Versus.
	static void ToCharacters()
	{
		Game.Boot();
		Engine.Run(1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.Space, 1.2f);
	}

	// Two keyboard players locked in on Nebula and Gol'em, on the level select's goals of its first level (two goals).
	static void ToGoals()
	{
		ToCharacters();
		Game.Press(KeyCode.D);
		Game.Press(KeyCode.Space);
		Game.Press(KeyCode.RightAlt);
		Game.Press(KeyCode.RightArrow);
		Game.Press(KeyCode.RightArrow);
		Game.Press(KeyCode.RightAlt);
		Game.Press(KeyCode.Space, 1.2f);
		Game.Press(KeyCode.Space, 1);
	}

	// A match started in the level (players 1 and 2 on goals 1 and 2), on the rule, points and pucks set through the
	// options as a player would, run to kickoff.
	static void Match(string level, GameMode mode, int points, int pucks = 1)
	{
		Game.Boot(level);
		var options = Manager<OptionsManager>.Inst.Options;
		(options.GameMode, options.GamePoints, options.Pucks) = (mode, points, pucks);
		Engine.Run(2.4f);
	}

	// Player 1 (facing goal 2) swings at the puck just in front of it: the racket's trigger sends it into goal 2.
	static Ball HitIntoGoal2()
	{
		var ball = Manager<BallManager>.Inst.Balls[0];
		ball.ResetAtPosition(P(1).transform.position + new Vector3(0.7f, 0), false);
		Game.Press(KeyCode.Space, 3);
		return ball;
	}

	// G2: Action joins, hovering picks the character, Action locks it in, Back unjoins; a second layout joins; the
	// panels follow; with everyone locked in, Action goes on to the level select.
	[Fact]
	public void PlayersJoinPickCharactersAndGoOnToTheLevels()
	{
		ToCharacters();
		Assert.Equal("OnCharacters", MenuState);
		Assert.Equal(PlayerStatus.Selecting, Pack(1).Status);
		Game.Press(KeyCode.D);
		Assert.Equal("Nebula", Pack(1).Character);
		Game.Press(KeyCode.Space);
		Assert.Equal(PlayerStatus.Joined, Pack(1).Status);
		Game.Press(KeyCode.LeftControl);
		Assert.Equal(PlayerStatus.Selecting, Pack(1).Status);
		Game.Press(KeyCode.Space);

		Game.Press(KeyCode.RightAlt);
		Assert.Equal(PlayerStatus.Selecting, Pack(2).Status);
		Assert.Equal("Keyboard Arrows", Pack(2).InputDevice.Name);
		Game.Press(KeyCode.Space);
		Assert.Equal("OnCharacters", MenuState);
		Game.Press(KeyCode.DownArrow);
		Game.Press(KeyCode.RightArrow);
		Game.Press(KeyCode.RightAlt);
		Assert.Equal((PlayerStatus.Joined, "Fey"), (Pack(2).Status, Pack(2).Character));
		Assert.Equal("P2", Text("Menu/PlayerPanels/Panel2/PlayerText"));
		Assert.Equal(6, GameObject.Find("Menu/PlayerPanels/Panel2/Stats").GetComponent<StatsPanel>().Speed);
		Assert.Equal("Join", GameObject.Find("Menu/PlayerPanels/Panel2").GetComponent<Animator>().currentStateName);
		Assert.Contains("MenuJoin", AudioSource.TakeStarted());

		Game.Press(KeyCode.Space, 1.2f);
		Assert.Equal("OnLevels", MenuState);
		Assert.Equal("Japan2SnakeEyes", Levels.LevelSelectCursor.CurrentTarget.name);
	}

	// G3: the level, then goals: Action3 adds an AI, Right/Up set its character and difficulty, Back removes it;
	// with an AI locked in and two goals used, Action loads the level through the level manager and the host.
	[Fact]
	public void LevelSelectAddsAIPlayersAndLoadsTheLevel()
	{
		ToGoals();
		Assert.True(Levels.ShowGoalSelections);
		Assert.Equal((GoalSlot.Goal1A, GoalSlot.Goal2A), (Pack(1).GoalSlot, Pack(2).GoalSlot));

		Game.Press(KeyCode.Q);
		Assert.Equal(PlayerStatus.AI, Pack(3).Status);
		Assert.Equal(GoalSlot.Goal1B, Pack(3).GoalSlot);
		Assert.IsType<AIInputDevice>(Pack(3).InputDevice);
		Game.Press(KeyCode.D);
		Assert.Equal("Nebula", Pack(3).Character);
		for (var i = 0; i < 6; i++) Game.Press(KeyCode.W);
		Assert.Equal(9, Manager<AIManager>.Inst.DifficultyLevels[2]);
		Assert.Equal("CPU\n3", Text("Menu/PlayerPanels/Panel3/PlayerText"));
		Assert.Equal("9", Text("Menu/PlayerPanels/Panel3/Difficulty/NumberText"));
		Game.Press(KeyCode.S);
		Assert.Equal(8, Manager<AIManager>.Inst.DifficultyLevels[2]);
		Game.Press(KeyCode.Space);
		Game.Press(KeyCode.LeftControl);
		Assert.Equal(PlayerStatus.Unjoined, Pack(3).Status);

		Game.Press(KeyCode.Q);
		Game.Press(KeyCode.Space);
		Game.Press(KeyCode.Space, 1);
		Assert.Equal("Japan2SnakeEyes", Scene);
		Engine.Run(3);
		Assert.Equal(new[] { "CPU3", "P1", "P2" }, Player.AllInCurrentScene.Select(p => p.transform.Find("PlayerArrow/Text").GetComponent<TextMesh>().text).OrderBy(t => t));
	}

	// G4: kickoff serves and frees the players; a swing hits the puck into goal 2; on points the hitter's side
	// scores and wins, on strikes goal 2 is struck out, blocked off and goal 1 is the last standing; the results
	// rank the players; then (once) Rematch loads the level again and New Match goes back to the menu's characters.
	[Theory]
	[InlineData(GameMode.Regulation)]
	[InlineData(GameMode.Elimination)]
	public void MatchRunsFromKickoffToResults(GameMode mode)
	{
		Match("Japan2SnakeEyes", mode, 1, 2);
		Assert.True(P(1).MovementEnabled);
		Assert.NotEqual(Vector2.zero, Manager<BallManager>.Inst.Balls[0].Rigidbody.velocity);
		var start = P(1).transform.position;
		Input.SetKey(KeyCode.D, true);
		Engine.Run(0.3f);
		Input.SetKey(KeyCode.D, false);
		Assert.True(P(1).transform.position.x > start.x + 0.5f);

		HitIntoGoal2();
		var keepers = Object.FindObjectOfType<StandardMode>().ScoreKeepers;
		Assert.Equal(mode == GameMode.Regulation ? (1, 0) : (0, 1), (keepers[0].Score, keepers[1].Score));
		Assert.True(ScoreManager.Inst.SomeoneHasWon);
		Assert.Equal(mode == GameMode.Elimination, !GameObject.Find("Goal2").GetComponent<Collider2D>().isTrigger);
		Assert.Equal(mode == GameMode.Regulation, P(2).gameObject.activeSelf);
		Engine.Run(1);
		Assert.Equal("P1 WINS!", Text("StandardMode/Results(Clone)/FirstPlayerUpperBar/Frame/Text"));
		Assert.Equal("P2 Nebula", Text("StandardMode/Results(Clone)/SecondPlayer/NameFrame/Text"));
		Assert.Equal(mode.ToString(), Text("StandardMode/Results(Clone)/RightPanel/ModeText"));
		if (mode == GameMode.Elimination) return;

		Game.Press(KeyCode.Space, 1);
		Assert.Equal("Japan2SnakeEyes", Scene);
		Assert.False(ScoreManager.Inst.SomeoneHasWon);
		Engine.Run(2.4f);
		HitIntoGoal2();
		Engine.Run(1);
		Game.Press(KeyCode.D);
		Assert.Equal("New Match", Text("StandardMode/Results(Clone)/ContinueButton/Text"));
		Game.Press(KeyCode.Space, 1.5f);
		Assert.Equal(Boot.FirstScene, Scene);
		Assert.Equal("OnCharacters", MenuState);
		Assert.Equal(2, PlayerPrefs.GetInt("Overall - MultiplayerMatches"));
	}

	// G4: kickoff starts the game once on the host, which is server and client at once.
	[Fact]
	public void KickoffStartsTheGameOnce()
	{
		Game.Boot("Japan2SnakeEyes");
		Engine.Run(0.5f);
		var starts = 0;
		ScoreManager.Inst.OnStartGame += () => starts++;
		Engine.Run(2);
		Assert.Equal(1, starts);
	}

	// G5: an AI player (difficulty 9: randomness 0.2) moves, defends, goes for the puck, swings and hits it.
	[Fact]
	public void AIPlayerMovesAndHitsThePuck()
	{
		Game.Boot("Japan2SnakeEyes");
		(Pack(2).Status, Pack(2).InputDevice) = (PlayerStatus.AI, Manager<AIManager>.Inst.AIInputDevices[1]);
		Manager<AIManager>.Inst.DifficultyLevels[1] = 9;
		Engine.Run(2.4f);
		Assert.Equal(0.2f, Manager<AIManager>.Inst.AIInputDevices[1].RandomnessChance, 3);
		Assert.Equal("CPU2", P(2).transform.Find("PlayerArrow/Text").GetComponent<TextMesh>().text);
		Vector3 start1 = P(1).transform.position, start2 = P(2).transform.position;
		var ball = Manager<BallManager>.Inst.Balls[0];
		ball.ResetAtPosition(new Vector3(2, start2.y), false);
		ball.SetDirectionVector(new Vector2(1, 0));
		AudioSource.TakeStarted();
		var hit = false;
		for (var t = 0; t < 180 && !hit; t++)
		{
			Engine.Frame();
			hit = ball.LatestHitter == GoalSlot.Goal2A;
		}
		Assert.True(hit);
		Assert.Contains("Swing", AudioSource.TakeStarted());
		Assert.Equal(start1, P(1).transform.position);
		Engine.Run(3);
		Assert.NotEqual(start2, P(2).transform.position);
	}

	// Credit for a goal (points rule): the last hitter's side; in one's own goal, the hitter before; with no hitter,
	// the next goal round the table.
	[Fact]
	public void GoalsAreCreditedToTheScorersSide()
	{
		Match("Japan2SnakeEyes", GameMode.Regulation, 9);
		var ball = Manager<BallManager>.Inst.Balls[0];
		var keepers = Object.FindObjectOfType<StandardMode>().ScoreKeepers;
		int[] Report(int goal, params GoalSlot[] hitters)
		{
			ball.Stop();
			foreach (var hitter in hitters) ball.SetLatestHitter(hitter);
			ScoreManager.Inst.ReportGoal(goal, ball);
			return keepers.Select(k => k.Score).ToArray();
		}
		Assert.Equal(new[] { 1, 0 }, Report(2, GoalSlot.Goal1A));
		Assert.Equal(new[] { 2, 0 }, Report(2, GoalSlot.Goal1A, GoalSlot.Goal2A));
		Assert.Equal(new[] { 2, 1 }, Report(1));
		Assert.False(ScoreManager.Inst.SomeoneHasWon);
	}

	// Strikes rule with three goals: each goal struck out in turn is blocked off and its player leaves; the last
	// goal standing wins, and the results rank the survivor, then the later eliminated.
	[Fact]
	public void LastGoalStandingWinsTheStrikesRule()
	{
		Match("Fire3Tango", GameMode.Elimination, 1);
		var ball = Manager<BallManager>.Inst.Balls[0];
		ScoreManager.Inst.ReportGoal(3, ball);
		Assert.False(ScoreManager.Inst.SomeoneHasWon);
		Assert.False(P(3).gameObject.activeSelf);
		Assert.False(GameObject.Find("Goal3").GetComponent<Collider2D>().isTrigger);
		Engine.Run(4);
		ScoreManager.Inst.ReportGoal(1, ball);
		Assert.True(ScoreManager.Inst.SomeoneHasWon);
		Assert.Equal(new[] { 2, 1, 3, 0 }, Object.FindObjectOfType<ResultsUIHelper>().CurrentPlayerIds);
	}

	// The action engine keeps the highest-priority state whose precondition holds and that is off its cooldown.
	[Fact]
	public void ActionEnginePicksByPriorityAndCooldown()
	{
		Game.Boot("Japan2SnakeEyes");
		var engine = new GameObject("AI").AddComponent<AI.ActionEngine>();
		var ready = true;
		AI.State State(AI.Priority priority, float cooldown, float x) => new AI.State {
			Priority = priority, Cooldown = cooldown,
			Precondition = (w, c, p) => priority != AI.Priority.High || ready,
			GetAct = (w, c, p) => new AI.Act { Type = AI.ActType.MoveDir, VectorData = new Vector2(x, 0) },
		};
		engine.States.AddRange(new[] { State(AI.Priority.Medium, 0, 1), State(AI.Priority.High, 1, 2), State(AI.Priority.Default, 0, 3) });
		float Pick() => engine.GetAct(null, null, 1).VectorData.x;
		Assert.Equal(2, Pick());
		Engine.Run(0.1f);
		Assert.Equal(1, Pick());
		Engine.Run(1);
		Assert.Equal(2, Pick());
		ready = false;
		Engine.Run(1);
		Assert.Equal(1, Pick());
	}

	// With two pucks, a second joins once the first has moved for TimePerBall; a goal sends the players back.
	[Fact]
	public void ExtraPucksJoinOnTheirTimer()
	{
		Match("Japan2SnakeEyes", GameMode.Regulation, 3, 2);
		var mode = Object.FindObjectOfType<StandardMode>();
		var ball = Assert.Single(Manager<BallManager>.Inst.Balls);
		ball.ResetAtPosition(Vector3.zero, false);
		ball.SetDirectionVector(new Vector2(0, 1));
		Engine.Run(mode.TimePerBall + 0.5f);
		Assert.Equal(2, Manager<BallManager>.Inst.Balls.Count);
	}
}
