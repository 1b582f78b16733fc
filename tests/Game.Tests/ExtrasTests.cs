using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ExtrasTests
{
	static PauseManager pause => Object.FindObjectOfType<PauseManager>();
	static string scene => SceneManager.GetActiveScene().name;
	static string Text(string path) => GameObject.Find(path).GetComponent<TextMesh>().text;

	// A level started from the start, past its load on the running host and the pause's load delay.
	static void Level(string level)
	{
		Game.Boot(level);
		Engine.Run(2);
	}

	// G10: Command pauses (time stopped, the pausing player shown, the pause sound once), Action2 resumes; Quit goes to the
	// levels screen.
	[Fact]
	public void PauseResumesAndQuitsToTheLevels()
	{
		Level("Japan2SnakeEyes");
		AudioSource.TakeStarted();
		Game.Press(KeyCode.LeftShift);
		Assert.Equal(1, pause.PausingControllerId);
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(1, AudioSource.TakeStarted().Count(s => s == "Pause"));
		Assert.Equal("P1", Text("Main Camera/UI/PauseScreen/PlayerText"));
		Game.Press(KeyCode.LeftControl);
		Assert.False(pause.Paused);
		Assert.Equal(1, Time.timeScale);
		Assert.False(pause.PauseScreen.activeSelf);

		Game.Press(KeyCode.LeftShift);
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.Space, 2);
		Assert.Equal("MainMenu", scene);
		Assert.Equal("OnLevels", Object.FindObjectOfType<Menu>().GetComponent<Animator>().currentStateName);

		// Back goes to the characters, where player 1 came back joined; Back twice more unjoins it, and its cursor goes
		// back to where it started, on its first target.
		var cursor = GameObject.Find("Menu").transform.Find("Characters/Cursor1").GetComponent<Cursor>();
		Game.Press(KeyCode.LeftControl, 1.5f);
		Game.Press(KeyCode.LeftControl, 1);
		Game.Press(KeyCode.LeftControl, 1);
		Assert.Equal(PlayerStatus.Unjoined, Manager<PlayerManager>.Inst[1].Status);
		Assert.Equal(cursor.CurrentTarget.transform.position, cursor.transform.position);
	}

	// G10: player 1's cursor goes up to the options bar, Left wraps to the pucks; the next match plays those options.
	[Fact]
	public void OptionsBarSetsTheNextMatch()
	{
		Game.Boot();
		Engine.Run(1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.Space, 2);
		foreach (var key in new[] { KeyCode.W, KeyCode.A, KeyCode.W, KeyCode.A, KeyCode.W, KeyCode.A, KeyCode.W }) Game.Press(key);
		Assert.Equal("ELIMINATION", Text("Menu/Characters/Options/ModeOption/Text"));
		Assert.Equal("3 POINTS", Text("Menu/Characters/Options/PointsOption/Text"));
		Assert.Equal("2 PUCKS", Text("Menu/Characters/Options/PucksOption/Text"));
		Game.Press(KeyCode.LeftControl);
		Assert.Equal("Target", GameObject.Find("Menu/Characters/Cursor1").GetComponent<Cursor>().CurrentTarget.name);

		Manager<LevelManager>.Inst.Load("Japan2SnakeEyes");
		Engine.Run(1);
		var match = Object.FindObjectOfType<StandardMode>();
		Assert.Equal((GameMode.Elimination, 3, 2), (match.Mode, match.PointsRequired, match.Pucks));
	}

	// G12 (with --attract): 30 s without keyboard input put four AI players in a strikes match; a key brings the menu back.
	[Fact]
	public void AttractModePlaysUntilAKeyIsPressed()
	{
		Extras.Attract = true;
		Game.Boot();
		Extras.Attract = false;
		Engine.Run(29);
		Assert.Equal("MainMenu", scene);
		Engine.Run(2);
		Assert.Contains(scene, Object.FindObjectOfType<AttractMode>().Levels);
		Assert.All(Manager<PlayerManager>.Inst.PlayerPacks, pack => Assert.True(pack.Status == PlayerStatus.AI && pack.InputDevice is AIInputDevice));
		Assert.Equal(GameMode.Elimination, Object.FindObjectOfType<StandardMode>().Mode);
		Assert.True(Object.FindObjectOfType<AttractMode>().AttractOnlyCamera.gameObject.activeSelf);

		Game.Press(KeyCode.Space, 1);
		Assert.Equal("MainMenu", scene);
		Assert.All(Manager<PlayerManager>.Inst.PlayerPacks, pack => Assert.Equal(PlayerStatus.Unjoined, pack.Status));
	}

	// G12: the convention level waits frozen until a device's Action1 makes it player 1 and kicks off, then judges
	// the score; Command reloads it.
	[Fact]
	public void ConventionModeJudgesTheScore()
	{
		Level(Extras.Convention);
		Assert.Equal(0, Time.timeScale);
		var splash = GameObject.Find("Main Camera/UI/Splash");
		Game.Press(KeyCode.RightAlt);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal("Keyboard Arrows", Manager<PlayerManager>.Inst[1].InputDevice.Name);
		Assert.False(splash.activeSelf);

		var training = Object.FindObjectOfType<TrainingOffenseMode>();
		(training.TimeLimit, training.Score) = (0.1f, 20);
		Engine.Run(2.5f);
		Assert.Matches("SUCCESS.*" + training.Score + ">20$", Text("Main Camera/UI/WinText"));
		Assert.True(GameObject.Find("Main Camera/UI/Restart").activeSelf);
		Game.Press(KeyCode.Slash, 2);
		Assert.Equal(Extras.Convention, scene);
		Assert.Equal(0, Time.timeScale);
	}

	// G12: Action1 and Action2 held with Menu on the main screen open the secret menu, Down twice and Menu load its third
	// scene, where player 1 stands at goal 1 and moves with its keys.
	[Fact]
	public void SceneLauncherLoadsTheChosenScene()
	{
		Game.Boot();
		Engine.Run(1.5f);
		Game.Press(KeyCode.Space, 1);
		Input.SetKey(KeyCode.Space, true);
		Input.SetKey(KeyCode.LeftControl, true);
		Engine.Frame();
		// Action1 on the main screen also picks versus, which joins player 1 a second later.
		Game.Press(KeyCode.LeftShift, 1.5f);
		Input.SetKey(KeyCode.Space, false);
		Input.SetKey(KeyCode.LeftControl, false);
		var drawn = GUI.Draw();
		Assert.Equal("Secret Level Select Menu", drawn[2]);
		Assert.Equal(Object.FindObjectOfType<SceneLauncher>().Scenes, drawn.Skip(3));
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.LeftShift, 2);
		Assert.Equal("Japan3Elbow", scene);
		Assert.Empty(GUI.Draw());
		Assert.True(Manager<PlayerManager>.Inst.StartAnywhereMode);
		Assert.All(Manager<PlayerManager>.Inst.PlayerPacks, pack => Assert.Equal(PlayerStatus.Joined, pack.Status));
		var p1 = Player.AllInCurrentScene.Single(p => p.Id == 1).transform;
		Assert.Equal(GameObject.Find("Spawn1A").transform.position.x, p1.position.x, 0.1f);
		Input.SetKey(KeyCode.D, true);
		Engine.Run(0.5f);
		Assert.True(p1.position.x > GameObject.Find("Spawn1A").transform.position.x + 1);
	}

	// Up and Down step through Resume and Quit and wrap at both ends; Action1 on Resume resumes.
	[Fact]
	public void PauseOptionsWrap()
	{
		Level("Japan2SnakeEyes");
		Game.Press(KeyCode.LeftShift);
		bool OnQuit() => pause.PauseOptions[1].transform.Find("Background").GetComponent<SpriteRenderer>().color != pause.PauseOptionOffColor;
		Assert.False(OnQuit());
		Game.Press(KeyCode.W);
		Assert.True(OnQuit());
		Game.Press(KeyCode.W);
		Assert.False(OnQuit());
		Game.Press(KeyCode.S);
		Assert.True(OnQuit());
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.Space);
		Assert.False(pause.Paused);
		Assert.Equal("Japan2SnakeEyes", scene);
	}

	// Points and pucks wrap within 1-9, the mode between strikes and points (never training).
	[Fact]
	public void OptionsWrap()
	{
		var options = new Options { GamePoints = 9, Pucks = 1, GameMode = GameMode.Elimination };
		options.ChangePoints(1);
		options.ChangePucks(-1);
		options.ChangeMode(-1);
		Assert.Equal((1, 9, GameMode.Regulation), (options.GamePoints, options.Pucks, options.GameMode));
		options.ChangePoints(-1);
		options.ChangePucks(1);
		options.ChangeMode(1);
		Assert.Equal((9, 1, GameMode.Elimination), (options.GamePoints, options.Pucks, options.GameMode));
	}
}
