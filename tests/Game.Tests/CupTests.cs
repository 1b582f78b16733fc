using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CupTests
{
	const string Cup = "Menu/Levels/Cup/CupSelect/", Results = "StandardMode/Results(Clone)/";
	static CupManager cups => Manager<CupManager>.Inst;
	static string Scene => SceneManager.GetActiveScene().name;
	static string Text(string path) => GameObject.Find(path).GetComponent<TextMesh>().text;
	static bool Shown(string path) => GameObject.Find(path) != null;

	// Player 1 (Heero) goes from the start screen through the cup entry and the characters to the cup screen.
	static void OpenCupScreen(bool keepSaves = false)
	{
		Game.Boot(keepSaves: keepSaves);
		Engine.Run(1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.Space, 1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.Space, 1.5f);
		// Shorter matches: one strike puts a goal out.
		Manager<OptionsManager>.Inst.Options.GamePoints = 1;
	}

	// After kickoff, sends the puck from just in front of the goal into it: goal 1 left, goal 2 right.
	static void Strike(int goal)
	{
		for (var t = 0; t < 100 && !Manager<BallManager>.Inst.Balls.Any(b => b.CanMakeGoal); t++) Engine.Run(0.1f);
		var ball = Manager<BallManager>.Inst.Balls.First(b => b.CanMakeGoal);
		ball.GetComponent<Rigidbody2D>().position = ball.transform.position = new Vector3(goal == 1 ? -7 : 7, 0, 0);
		ball.SetDirectionRadians(goal == 1 ? Mathf.PI : 0);
		Engine.Run(4);
	}

	static void Continue()
	{
		Game.Press(KeyCode.D);
		Game.Press(KeyCode.Space, 1.5f);
	}

	// G9: Shrine on Easy: three AI players at level 1; a win continues to the next level, a loss restarts the cup.
	[Fact]
	public void CupGoesOnAfterAWinAndRestartsAfterALoss()
	{
		OpenCupScreen();
		// First opened with CupManager's default cup, which names none: the carousel starts on the first.
		Assert.Equal("2", GameObject.Find(Cup + "Shrine").GetComponent<Animator>().currentStateName);
		Assert.Equal("Japan2SnakeEyes, Japan3Elbow, Japan4BumperCore", Text(Cup + "Levels"));
		Assert.False(Shown(Cup + "Difficulty/Options"));
		Game.Press(KeyCode.Space);
		Assert.Equal("EASY: CPU LEVEL 1", Text(Cup + "Difficulty/Options/Chosen"));
		Game.Press(KeyCode.Space, 1.5f);

		Assert.Equal("Japan2SnakeEyes", Scene);
		var packs = Manager<PlayerManager>.Inst.PlayerPacks;
		Assert.All(packs.Skip(1), p => Assert.Equal(PlayerStatus.AI, p.Status));
		Assert.All(packs.Skip(1), p => Assert.Contains(p.Character, CharacterManager.CHARACTER_NAMES));
		Assert.Equal(new[] { 1, 1, 1, 1 }, Manager<AIManager>.Inst.DifficultyLevels);
		Strike(2);
		Assert.Equal("Shrine Cup", Text(Results + "RightPanel/ModeText"));
		Assert.Equal("YOU WIN!!", Text(Results + "FirstPlayerUpperBar/Frame/Text"));
		Assert.Equal("Continue", Text(Results + "ContinueButton/Text"));
		Continue();

		Assert.Equal(("Japan3Elbow", 1), (Scene, cups.CurrentLevel));
		Strike(1);
		Assert.True(ScoreManager.Inst.SomeoneHasWon);
		Assert.Equal("Restart", Text(Results + "ContinueButton/Text"));
		Assert.Equal("ResultsIntroCupLose", GameObject.Find(Results.TrimEnd('/')).GetComponent<Animator>().currentStateName);
		Continue();
		Assert.Equal(("Japan2SnakeEyes", 0), (Scene, cups.CurrentLevel));
	}

	// Winning the last level records the difficulty as the cup's medals, saved; an easier win later keeps them.
	// The panel opens on Easy; Up wraps to Hard, Down from Hard back to Easy, and each sets every AI's level.
	[Fact]
	public void LastWinRaisesTheMedalsOnly()
	{
		OpenCupScreen();
		foreach (var (keys, level) in new[] { (new[] { KeyCode.W }, 8), (new[] { KeyCode.W, KeyCode.S }, 1) })
		{
			Game.Press(KeyCode.Space);
			foreach (var key in keys) Game.Press(key);
			Assert.Equal(Enumerable.Repeat(level, 4), Manager<AIManager>.Inst.DifficultyLevels);
			Game.Press(KeyCode.Space, 1.5f);
			cups.CurrentLevel = 2;
			Strike(2);
			Assert.Equal("Continue", Text(Results + "ContinueButton/Text"));
			Assert.True(Shown(Results + "CupProgress/Thumbnail3/Check"));
			Continue();
			Assert.Equal(("MainMenu", "OnLevels"), (Scene, GameObject.Find("Menu").GetComponent<Animator>().currentStateName));
			Assert.Equal(3, Enumerable.Range(1, 3).Count(m => Shown(Cup + "Shrine/Medal" + m)));
			Assert.False(Shown(Cup + "Orion/Medal1"));
		}
		Assert.Contains("Heero-Shrine\t3", File.ReadAllLines(PlayerPrefs.FilePath).Select(l => l.Substring(2)));

		OpenCupScreen(keepSaves: true);
		Assert.True(Shown(Cup + "Shrine/Medal3"));
		// The cup screen alone shows, whichever rule the options hold.
		Manager<OptionsManager>.Inst.Options.GameMode = GameMode.Regulation;
		Engine.Frame();
		Assert.False(Shown("Menu/Levels/Multiplayer"));
	}
}
