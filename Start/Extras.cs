using System.Linq;
using UnityEngine;
using static Make;

// The extras: the debug keys and the attract object that the first scene's managers hold, the menu's mode text and
// secret scene launcher, the levels' pause menu and the convention level (training offense against a score to reach).
public static class Extras
{
	public const string Convention = "ConventionVersus";

	// The arcade's attract mode (--attract): off by default, as it would take over any menu or match left idle 30 s.
	public static bool Attract;

	public static readonly string[] Sounds = { "Pause", "PuckControlOn", "PuckControlOff", "PointsUp", "PointsDown" };

	static string[] Levels => Object.FindObjectOfType<CupManager>().CupDatas.SelectMany(cup => cup.Levels).ToArray();

	// On the managers' root: the debug keys (M, F5, 9/8, 6, F9) and, when the game starts in the menu with attract
	// mode on, the attract object, whose camera shows only while four AI players play.
	public static void Managers(GameObject root, bool inMenu)
	{
		var keys = Obj("DebugKeys", root);
		keys.AddComponent<ToggleMuteOnKeyPress>();
		var puck = keys.AddComponent<TogglePuckControlTestOnKeyPress>();
		(puck.OnSound, puck.OffSound) = ("PuckControlOn", "PuckControlOff");
		var points = keys.AddComponent<ChangePointsOnKeyPress>();
		(points.RaiseSound, points.LowerSound) = ("PointsUp", "PointsDown");
		keys.AddComponent<SpawnNewBallShortcut>();
		keys.AddComponent<ToggleWinDS4BT>();
		if (!inMenu || !Attract) return;
		var attract = Child<AttractMode>(root);
		attract.Levels = Levels;
		attract.AttractOnlyCamera = Obj("AttractCamera", attract.gameObject).AddComponent<Camera>();
		Text(Obj("Text", attract.AttractOnlyCamera.gameObject, 0, -4), "PRESS ANY BUTTON");
	}

	// In the menu: the options bar's ways, the mode the level select plays, and the launcher that Action1 and Action2
	// held with Menu open.
	public static void Menu(GameObject root)
	{
		// The options bar keeps a cursor that it takes: each way leads back to the bar, whose handlers change the options.
		var bar = root.transform.Find("Characters/Options/Bar").GetComponent<CursorTarget>();
		bar.Up = bar.Down = bar.Left = bar.Right = bar;
		Text(Obj("ModeText", root.transform.Find("Levels/Multiplayer").gameObject, 0, 4), "").gameObject.AddComponent<ModeText>();
		var launcher = Child<SceneLauncher>(root);
		launcher.Scenes = new[] { Boot.FirstScene }.Concat(Levels).Concat(Training.Levels).Append(Convention).ToArray();
		launcher.UnselectedStyle = new GUIStyle();
		launcher.SelectedStyle = new GUIStyle();
	}

	// In a level: the pause screen with the pausing player's text and the Resume and Quit options.
	public static void Pause(GameObject ui)
	{
		var go = Obj("PauseManager");
		go.AddComponent<AudioSource>().mute = true;
		var pause = go.AddComponent<PauseManager>();
		(pause.PauseSound, pause.OptionMoveSound, pause.OptionSelectSound) = ("Pause", "MenuMove", "MenuSelect");
		pause.PauseScreen = Obj("PauseScreen", ui);
		foreach (var (name, text) in new[] { ("PauseText", "PAUSED"), ("PlayerText", "") })
			Text(Obj(name, pause.PauseScreen, 0, text == "" ? 0.5f : 1.5f), text).gameObject.AddComponent<StrokedText>().enabled = false;
		pause.PauseOptions = new[] { "Resume", "Quit" }.Select((name, i) => {
			var option = Obj(name, pause.PauseScreen, 0, -0.5f - i);
			Text(Obj("Text", option), name.ToUpperInvariant());
			Sprite(Obj("Background", option));
			return option;
		}).ToArray();
	}

	// For the convention level, in place of the versus match: training offense, frozen behind a splash until a
	// device's Action1 makes it player 1; false for other levels.
	public static bool ConventionMode(string level, GameObject ui)
	{
		if (level != Convention) return false;
		Training.Mode(Training.Levels[0], ui);
		var versus = Obj("MagfestVersus").AddComponent<MagfestVersus>();
		versus.WinText = Text(Obj("WinText", ui, 0, 1), "");
		versus.RestartButton = Text(Obj("Restart", ui, 0, -1), "START: AGAIN").gameObject;
		versus.SplashScreen = Text(Obj("Splash", ui), "PRESS ACTION TO PLAY").gameObject;
		return true;
	}
}
