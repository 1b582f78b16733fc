using System.Linq;
using UnityEngine;
using static Make;

// The cup screen of the menu's levels screen: a carousel of the cups (CupManager's data) with player 1's medals,
// and the difficulty panel whose Action1 starts the cup's first level against three AI players.
public static class Cup
{
	public static void Build(GameObject screen, Animator menu, Animator[] panels)
	{
		// The cup manager's inspector values: each cup's blank art and its victory music.
		var cups = Object.FindObjectOfType<CupManager>();
		foreach (var cup in cups.CupDatas)
		{
			cup.LevelThumbnails = cup.Levels.Select(Art).ToArray();
			cup.ResultsBackground = Art(cup.Name + " Results");
			cup.VictoryMusic = new AudioClip(cup.Name + "Victory", 60);
		}

		var go = Obj("CupSelect", screen);
		var select = go.AddComponent<CupLevelSelect>();
		select.MenuAnimator = menu;
		select.PlayerPanels = panels;
		var levels = Text(Obj("Levels", go, 0, -1), "");
		var options = cups.CupDatas.Select((cup, i) => Option(go, cup, i, levels, cups.CupDifficulties)).ToArray();
		for (var i = 0; i < options.Length; i++)
		{
			options[i].Right = options[(i + 1) % options.Length];
			options[(i + 1) % options.Length].Left = options[i];
		}
		select.CupLevelOptions = options.Select(o => o.GetComponent<CupLevelOption>()).ToArray();
		select.CupCursor = Child<Cursor>(go, "CupCursor");
		select.CupCursor.PlayerId = 1;
		select.CupCursor.CurrentTarget = options[0];
		select.CupCursor.IgnoreInputWhenLoading = true;
		Sprite(select.CupCursor.gameObject);
		select.LeftArrow = Arrow(go, "LeftArrow", -4);
		select.RightArrow = Arrow(go, "RightArrow", 4);
		var circles = Obj("Circles", go, 0, -2);
		select.CirclesFull = options.Select((o, i) => Sprite(Obj("Full" + (i + 1), circles, i - 2)).gameObject).ToArray();
		select.CirclesFaded = options.Select((o, i) => Sprite(Obj("Faded" + (i + 1), circles, i - 2)).gameObject).ToArray();

		// The panel's clips key its options (and their cursor) on while open, as MenuScreens does for the menu. Its cursor
		// comes after the cup cursor and before the panel's animator, so the press that opens or closes the panel
		// reaches one cursor only.
		var panel = Obj("Difficulty", go, 0, -3);
		var list = Obj("Options", panel);
		list.SetActive(false);
		var chosen = Text(Obj("Chosen", list, 0, -1.2f), "");
		var targets = cups.CupDifficulties.Select((name, d) => Difficulty(list, name, d, $"{name.ToUpper()}: CPU LEVEL {cups.CupDifficultyAIDeviceLevels[d]}", chosen)).ToArray();
		for (var d = 0; d < targets.Length; d++)
		{
			targets[d].Down = targets[(d + 1) % targets.Length];
			targets[(d + 1) % targets.Length].Up = targets[d];
		}
		select.DifficultyCursor = Child<Cursor>(list, "DifficultyCursor");
		select.DifficultyCursor.PlayerId = 1;
		select.DifficultyCursor.CurrentTarget = targets[0];
		select.DifficultyCursor.IgnoreInputWhenLoading = true;
		Sprite(select.DifficultyCursor.gameObject);
		select.DifficultyPanel = Animate(panel, Clip("Closed", 1),
			Clip("Open", 0.4f, Event(0, nameof(MenuScreens.Show), list.name)), Clip("Close", 0.4f, Event(0, nameof(MenuScreens.Show))));
		panel.AddComponent<MenuScreens>().Screens = new[] { list };
	}

	// A cup in the carousel: its animator's states are the carousel places, Medal1-3 show player 1's highscore.
	static CursorTarget Option(GameObject parent, CupData cup, int i, TextMesh levels, string[] difficulties)
	{
		var go = Obj(cup.Name, parent, (i - 2) * 3, 1);
		go.AddComponent<CupLevelOption>().CupPrefix = cup.Name;
		Animate(go, new[] { "LeftHidden", "1", "2", "3", "RightHidden" }.Select(state => Clip(state, 0.3f)).ToArray());
		Text(Obj("Name", go), cup.Name.ToUpper() + " CUP");
		for (var l = 0; l < cup.Levels.Length; l++) Sprite(Obj("Thumbnail" + (l + 1), go, l - 1, -0.6f), cup.Levels[l]);
		for (var m = 1; m <= 3; m++) Text(Obj("Text", Sprite(Obj("Medal" + m, go, m - 2, 0.6f)).gameObject), difficulties[m - 1].ToUpper() + " MEDAL");
		var say = go.AddComponent<SetTextOnCursorEnter>();
		say.TargetText = levels;
		say.TextToSet = string.Join(", ", cup.Levels);
		var move = go.AddComponent<PlaySoundOnCursorMove>();
		move.OnLeftSound = move.OnRightSound = "MenuMove";
		go.AddComponent<PlaySoundOnCursorInput>().OnAction1Sound = "MenuSelect";
		return go.AddComponent<CursorTarget>();
	}

	static GhostPulser Arrow(GameObject parent, string name, float x)
	{
		var pulser = Sprite(Obj(name, parent, x, 1)).gameObject.AddComponent<GhostPulser>();
		pulser.Interval = 0;
		return pulser;
	}

	static CursorTarget Difficulty(GameObject parent, string name, int d, string about, TextMesh chosen)
	{
		var go = Obj(name, parent, 0, 0.6f - 0.6f * d);
		Text(Obj("Text", go), name.ToUpper());
		go.AddComponent<SetCupDifficultyOnCursorOnInput1>().Difficulty = d;
		var say = go.AddComponent<SetTextOnCursorEnter>();
		say.TargetText = chosen;
		say.TextToSet = about;
		var move = go.AddComponent<PlaySoundOnCursorMove>();
		move.OnUpSound = move.OnDownSound = "MenuMove";
		go.AddComponent<PlaySoundOnCursorInput>().OnAction1Sound = "MenuSelect";
		return go.AddComponent<CursorTarget>();
	}
}
