/*
 * Builds the main menu scene in code: a camera with an auto-scaling UI, then a Menu root whose
 * animator clips switch screens by sending Show, Next and Activate events to MenuScreens on the
 * same object. The Start, Main, Characters and Levels screens are filled with objects, and cursor
 * targets are linked into navigation graphs (a column, a 4-wide grid, 3-high columns, a row).
 * Menu, CharacterSelect, LevelSelect, Cup.Build and Training.Screen share the root animator and
 * the four player panel animators. Build order matters: Extras.Menu and the OnLevels clip find
 * objects by path, so those objects must exist first and keep their names.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Make;

// The MainMenu scene: the Menu and its screens (start, main, characters, levels), the cursors and their targets,
// the player panels, the options bar, the friends popup and the credits.
public static class MainMenu
{
	/// <summary>
	/// Cup.Build and LevelSelect both dereference FindObjectOfType&lt;CupManager&gt;(), so the
	/// scene needs a CupManager before this runs.
	/// </summary>
	public static void Build()
	{
		var camera = Obj("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		var view = camera.AddComponent<Camera>();
		view.orthographicSize = 5.4f;
		// The UI child's AutoScalingUI is given this camera to scale against.
		Child<AutoScalingUI>(camera, "UI").CameraTarget = view;

		var root = Obj("Menu");
		// Each transition clip calls Show(null) at 0 s, which turns every screen off, and Next at
		// 0.5 s, which plays the matching On state. For example, StartToMain hides all screens,
		// then plays OnMain, which shows Main. OnLevels turns the level cursor on 0.05 s after
		// showing Levels. Its path must match the names given in LevelSelect below.
		var animator = Animate(root,
			Clip("Start", 1, Show(0, "Start")),
			Clip("OnStart", 1, Show(0, "Start")),
			Clip("StartToMain", 0.5f, Show(0, null), Next(0.5f, "OnMain")),
			Clip("OnMain", 1, Show(0, "Main")),
			Clip("MainToCharacters", 0.5f, Show(0, null), Next(0.5f, "OnCharacters")),
			Clip("OnCharacters", 1, Show(0, "Characters")),
			Clip("CharactersToMain", 0.5f, Show(0, null), Next(0.5f, "OnMain")),
			Clip("CharactersToLevels", 0.5f, Show(0, null), Next(0.5f, "OnLevels")),
			Clip("OnLevels", 1, Show(0, "Levels"), Event(0.05f, nameof(MenuScreens.Activate), "Levels/Multiplayer/LevelSelect/LevelCursor")),
			Clip("LevelsToCharacters", 0.5f, Show(0, null), Next(0.5f, "OnCharacters")));
		// MenuScreens sits on the animator's object because Next calls GetComponent<Animator>()
		// there.
		var screens = root.AddComponent<MenuScreens>();
		var menu = root.AddComponent<Menu>();
		// Screen order is fixed: the next line reads indexes 0 to 3. Each name must equal the
		// string the clips pass to Show.
		screens.Screens = new[] { "Start", "Main", "Characters", "Levels" }.Select(name => Obj(name, root)).ToArray();
		GameObject start = screens.Screens[0], main = screens.Screens[1], characters = screens.Screens[2], levels = screens.Screens[3];
		// Only Start is left active, matching the Start clip's Show.
		foreach (var screen in screens.Screens.Skip(1)) screen.SetActive(false);

		var splash = Obj("Splash", root);
		splash.SetActive(false);
		Sprite(splash);
		// The splash clip's length is read from menu.SplashDuration while building.
		menu.SplashAnimator = Animate(splash, Clip("Splash", menu.SplashDuration));
		var music = Child<AudioSource>(root, "Music");
		music.clip = new AudioClip("MenuMusic", 120);
		music.loop = true;
		menu.MenuMusic = music;

		// Start screen: any action button on "press start" goes to the main screen.
		var logo = Obj("Logo", start, 0, 2);
		Sprite(logo);
		var press = Obj("PressStart", start, 0, -2);
		Text(Obj("Text", press), "PRESS START");
		var pressTarget = press.AddComponent<CursorTarget>();
		press.AddComponent<PlaySoundOnCursorInput>().OnAction1Sound = "MenuSelect";
		// AcceptAnyActionInput lets any action button, not just Action1, play StartToMain.
		PlayOnAction(press, animator, "StartToMain").AcceptAnyActionInput = true;
		menu.StartCursor = Child<Cursor>(start, "StartCursor");
		menu.StartCursor.CurrentTarget = pressTarget;
		menu.EnableAfterSplash = new[] { logo, press };

		// Credits: Action3 on a main entry opens them, Action2 or Action3 closes them.
		var credits = Obj("Credits", root);
		credits.SetActive(false);
		Text(Obj("Text", credits), "CREDITS");
		credits.AddComponent<CursorTarget>();
		credits.AddComponent<PlaySoundOnCursorInput>().OnAction2Sound = "MenuBack";
		// This one CreditsDisableCursorAction is handed to every main entry, so each entry's
		// Action3 reaches the same credits object.
		var closeCredits = credits.AddComponent<CreditsDisableCursorAction>();

		// The popup is built before the entries because the Friends entry's listener needs
		// menu.FriendsPopup.
		menu.FriendsPopup = Friends(root);

		// Main screen: a column of entries; the description says what the entry under the cursor does.
		var description = Text(Obj("Description", main, 0, -3), "");
		var buttons = Obj("Buttons", main);
		// Entry y is 1.5 - i, so the five entries sit at 1.5, 0.5, -0.5, -1.5 and -2.5, just above
		// the description at -3.
		var entries = new[] {
			("Versus", "VERSUS", "Up to four players, on points or strikes"),
			("Training", "TRAINING", "Practice offense, defense and precision"),
			("Cup", "CUP", "Three levels in a row against the CPU"),
			("Friends", "FRIENDS", "Join a friend's game"),
			("Exit", "EXIT", "Leave the game"),
		}.Select((e, i) => Entry(buttons, e.Item1, 1.5f - i, e.Item2, e.Item3, description, closeCredits)).ToArray();
		// The links do not wrap: the first entry has no Up and the last has no Down.
		for (var i = 1; i < entries.Length; i++)
		{
			entries[i].Up = entries[i - 1];
			entries[i - 1].Down = entries[i];
		}
		buttons.AddComponent<MainButtonsToggle>().Buttons = entries.Select(e => e.gameObject).ToArray();
		// Modes are assigned by array index: Versus gets Regulation, Training gets Training, and
		// Cup gets Elimination with the cup flag set. Reordering the entries means changing these
		// indexes too.
		ModeEntry(entries[0], GameMode.Regulation, false, animator);
		ModeEntry(entries[1], GameMode.Training, false, animator);
		ModeEntry(entries[2], GameMode.Elimination, true, animator);
		// The Friends entry opens the popup instead of going to the characters screen.
		entries[3].gameObject.AddComponent<FireEventOnCursorInput>().OnInput.AddListener(menu.FriendsPopup.Open);
		entries[4].gameObject.AddComponent<ExitOnCursorAction>();
		var hint = Obj("CreditsButton", main, 6, -4.5f);
		Text(Obj("Text", hint), "CREDITS");
		hint.AddComponent<CreditsButton>().HideOffset = new Vector3(0, -1, 0);
		Sprite(Obj("Button", hint)).gameObject.AddComponent<ButtonSprite>().Button = ControllerButton.Extra;
		menu.MainCursor = Child<Cursor>(main, "MainCursor");
		Sprite(menu.MainCursor.gameObject);
		menu.MainCursor.CurrentTarget = entries[0];
		// The main cursor is listed here so it stops taking input while the popup is open.
		menu.FriendsPopupOpenDisableBehaviors = new MonoBehaviour[] { menu.MainCursor };

		// The options bar tops the characters screen: a player's cursor goes up to it (CharacterSelect brings it back).
		var options = Obj("Options", characters, 0, 4);
		// Extras.Menu later finds this object as "Characters/Options/Bar" and points all four of
		// its links back at it. The names and parents must stay as they are.
		var bar = Obj("Bar", options).AddComponent<CursorTarget>().gameObject.AddComponent<OptionsBar>();
		foreach (var option in new[] { "ModeOption", "PointsOption", "PucksOption" })
		{
			var o = Obj(option, options);
			Text(Obj("Text", o), "");
			Sprite(Obj("Highlight", o));
		}
		var panels = Obj("PlayerPanels", root);
		// Panel x is -7.5 + 3 * id, so ids 1 to 4 sit at -4.5, -1.5, 1.5 and 4.5.
		menu.PlayerPanels = Enumerable.Range(1, 4).Select(id => Panel(panels, id)).ToArray();
		// Characters needs both the panels and the bar, so it runs after them.
		Characters(characters, animator, menu.PlayerPanels, bar);

		// Levels screen: one screen per mode, which Menu switches; the training and cup level selects are the later issues'.
		menu.MultiplayerScreen = Obj("Multiplayer", levels);
		menu.TrainingModeScreen = Obj("Training", levels);
		Training.Screen(menu.TrainingModeScreen, animator, menu.PlayerPanels);
		menu.CupModeScreen = Obj("Cup", levels);
		Cup.Build(menu.CupModeScreen, animator, menu.PlayerPanels);
		// LevelSelect fills Multiplayer, whose level cursor the OnLevels clip activates by path.
		LevelSelect(menu.MultiplayerScreen, animator, menu.PlayerPanels);
		// Extras.Menu runs last because it looks up the options bar and Levels/Multiplayer by
		// path.
		Extras.Menu(root);
	}

	// The friends popup: the host's end point, the list (join by address, then the friends) and the address field.
	static FriendsPopup Friends(GameObject root)
	{
		var go = Obj("FriendsPopup", root);
		// The popup stays inactive until FriendsPopup.Open runs.
		go.SetActive(false);
		var popup = go.AddComponent<FriendsPopup>();
		Text(Obj("Text", go, 0, 3.5f), "FRIENDS");
		Text(Obj("IPText", go, 0, 3), "").gameObject.AddComponent<IPText>();
		var list = Obj("List", go).AddComponent<FriendsList>();
		// This single item, placed under Items, is handed to the list as FriendItemPrefab.
		var item = Obj("FriendItem", Obj("Items", list.gameObject), 0, 2);
		foreach (var text in new[] { "Name", "Status", "Invite", "CustomMessage" }) Text(Obj(text, item), "");
		Sprite(Obj("Highlight", item));
		item.AddComponent<FriendItem>();
		list.FriendItemPrefab = item;

		var join = Obj("JoinByAddress", go, 0, -3);
		// The join panel is hidden until the list raises OnJoinByID.
		join.SetActive(false);
		Text(Obj("Text", join), "ADDRESS:PORT");
		var field = Obj("Address", join, 0, -0.5f).AddComponent<InputField>();
		field.gameObject.AddComponent<FocusOnEnable>();
		// onEndEdit passes the field's text to list.JoinIP when editing ends.
		field.onEndEdit.AddListener(list.JoinIP);
		var connecting = Text(Obj("Connecting", join, 0, -1), "CONNECTING...").gameObject;
		list.ErrorText = Obj("Error", join, 0, -1.5f).AddComponent<Text>();
		// Clearing the field and error text and hiding the connecting line first means a previous
		// attempt's state is not shown again.
		list.OnJoinByID.AddListener(() => {
			field.text = list.ErrorText.text = "";
			connecting.SetActive(false);
			join.SetActive(true);
		});
		list.OnConnecting.AddListener(() => connecting.SetActive(true));
		list.OnError.AddListener(() => connecting.SetActive(false));
		// Leaving join-by-address hides the panel and also closes the whole popup.
		list.OffJoinByID.AddListener(() => {
			join.SetActive(false);
			popup.Close();
		});
		return popup;
	}

	/// <summary>
	/// Passing null makes every screen inactive, because no screen's name equals null.
	/// </summary>
	static AnimationEvent Show(float time, string screen) => Event(time, nameof(MenuScreens.Show), screen);

	static AnimationEvent Next(float time, string state) => Event(time, nameof(MenuScreens.Next), state);

	/// <summary>
	/// Used for both the start press and the mode entries. The returned component lets the caller
	/// set extra flags.
	/// </summary>
	static PlayAnimationOnCursorInput PlayOnAction(GameObject go, Animator animator, string state)
	{
		var play = go.AddComponent<PlayAnimationOnCursorInput>();
		play.TargetAnimator = animator;
		play.AnimationToPlay = state;
		return play;
	}

	/// <summary>
	/// Action1 and Action3 both play the select sound. CreditsEnableCursorAction holds the shared
	/// credits closer, and SetTextOnCursorEnter writes the entry's description text when the cursor
	/// arrives.
	/// </summary>
	static CursorTarget Entry(GameObject parent, string name, float y, string text, string about, TextMesh description, CreditsDisableCursorAction credits)
	{
		var go = Obj(name, parent, 0, y);
		Text(Obj("Text", go), text);
		var target = go.AddComponent<CursorTarget>();
		go.AddComponent<ColorTextOnCursorChange>();
		go.AddComponent<MoveCursorOnEnter>();
		var move = go.AddComponent<PlaySoundOnCursorMove>();
		move.OnUpSound = move.OnDownSound = "MenuMove";
		var sound = go.AddComponent<PlaySoundOnCursorInput>();
		sound.OnAction1Sound = sound.OnAction3Sound = "MenuSelect";
		var say = go.AddComponent<SetTextOnCursorEnter>();
		say.TargetText = description;
		say.TextToSet = about;
		go.AddComponent<CreditsEnableCursorAction>().CreditsTarget = credits;
		return target;
	}

	// A mode entry sets the options, goes to the characters screen and joins player 1 with the device that chose it.
	static void ModeEntry(CursorTarget target, GameMode mode, bool cup, Animator animator)
	{
		// All three components sit on the same entry, so one press sets the mode, plays
		// MainToCharacters and joins player 1.
		var set = target.gameObject.AddComponent<SetGameModeOnCursorOnInput1>();
		set.ModeToSet = mode;
		set.CupModeToSet = cup;
		PlayOnAction(target.gameObject, animator, "MainToCharacters");
		target.gameObject.AddComponent<JoinPlayer1OnCursorAction>();
	}

	static Animator Panel(GameObject parent, int id)
	{
		var go = Obj("Panel" + id, parent, -7.5f + 3 * id, -4);
		// The panel's animator has a single Unjoin clip.
		var animator = Animate(go, Clip("Unjoin", 0.3f));
		go.AddComponent<PlayerPanel>().PlayerId = id;
		var panel = Obj("Panel", go);
		foreach (var art in new[] { "LargePortrait", "BackgroundColored1", "BackgroundColored2" }) Sprite(Obj(art, panel));
		Sprite(Obj("OButton", panel)).gameObject.AddComponent<ButtonSprite>().Button = ControllerButton.Back;
		Text(Obj("PlayerText", go), "");
		var stats = Obj("Stats", go);
		stats.AddComponent<StatsPanel>().Alpha = 1;
		foreach (var stat in new[] { "Speed", "Strength" })
		{
			var bar = Obj(stat, stats);
			// Each stat bar gets StatsPanel.STAT_BLOCKS sprites, all using the "Block" art.
			for (var i = 1; i <= StatsPanel.STAT_BLOCKS; i++) Sprite(Obj("Block" + i, bar), "Block");
		}
		Text(Obj("Text", Obj("Turbo", stats)), "");
		var difficulty = Obj("Difficulty", go);
		difficulty.AddComponent<DifficultyPanel>();
		Text(Obj("NumberText", difficulty), "").gameObject.AddComponent<Shaker>();
		return animator;
	}

	// Characters screen: a 4 x 2 grid of character options and one cursor per player, which CharacterSelect joins.
	static void Characters(GameObject screen, Animator animator, Animator[] panels, OptionsBar bar)
	{
		// Option i sits in column i % 4 and row i / 4, at x = -4.5 + 3 * column and y = 2 - 3 *
		// row. For example, i = 5 lands at (-1.5, -1). The top row's Down links index i + 4, so
		// the code relies on the names filling both rows.
		var names = CharacterManager.CHARACTER_NAMES;
		var targets = new CursorTarget[names.Length];
		for (var i = 0; i < names.Length; i++)
		{
			var option = Obj(names[i], screen, -4.5f + 3 * (i % 4), 2 - 3 * (i / 4));
			option.AddComponent<CharacterOption>().CharacterName = names[i];
			foreach (var art in new[] { "Portrait", "Overlay", "BackgroundTL", "BackgroundTR", "BackgroundBL", "BackgroundBR" }) Sprite(Obj(art, option));
			Text(Obj("Name", option, 0, -1), "");
			var target = Obj("Target", option);
			targets[i] = target.AddComponent<CursorTarget>();
			target.AddComponent<MoveCursorOnEnter>();
			var sound = target.AddComponent<PlaySoundOnCursorInput>();
			sound.OnAction1Sound = "MenuSelect";
			sound.OnAction2Sound = "MenuBack";
			var move = target.AddComponent<PlaySoundOnCursorMove>();
			move.OnUpSound = move.OnDownSound = move.OnLeftSound = move.OnRightSound = "MenuMove";
		}
		for (var i = 0; i < names.Length; i++)
		{
			if (i % 4 > 0) targets[i].Left = targets[i - 1];
			if (i % 4 < 3) targets[i].Right = targets[i + 1];
			if (i >= 4) targets[i].Up = targets[i - 4];
			if (i < 4) targets[i].Down = targets[i + 4];
			// Only the top row continues past here: its Up input goes to the options bar rather
			// than to another target.
			if (i >= 4) continue;
			var up = targets[i].gameObject.AddComponent<GoToOptionsBarOnInput>();
			up.OptionsBar = bar;
			up.CursorInput = CursorInput.Up;
		}
		var select = screen.AddComponent<CharacterSelect>();
		select.MenuAnimator = animator;
		select.PlayerPanels = panels;
		var ready = Obj("Ready", screen, 0, -2.5f);
		Text(ready, "READY");
		select.ReadyObjects = new[] { ready };
		// All four cursors start on the first character. CharacterSelect decides which of them
		// join.
		select.PlayerCursors = Enumerable.Range(1, 4).Select(id => {
			var cursor = Child<Cursor>(screen, "Cursor" + id);
			cursor.PlayerId = id;
			cursor.CurrentTarget = targets[0];
			// Placed on its first target, as in the scene.
			cursor.transform.position = targets[0].transform.position;
			Sprite(Obj("Border", cursor.gameObject));
			Text(Obj("Text", cursor.gameObject), "P" + id);
			return cursor;
		}).ToArray();
	}

	// The versus level select: the cup's levels in a grid (the digit in a name is its goal count), then the goals'
	// columns with a cursor per player, which Action3 on a column gives an AI player.
	static void LevelSelect(GameObject screen, Animator animator, Animator[] panels)
	{
		var select = Obj("LevelSelect", screen).AddComponent<LevelSelect>();
		select.MenuAnimator = animator;
		select.PlayerPanels = panels;
		// The curve runs from 0 at time 0 to -12 at time 1.
		select.OffscreenYCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, -12));
		var cups = Object.FindObjectOfType<CupManager>().CupDatas;
		// Options are flattened cup by cup, so with three levels per cup, index i = 3 * x + y. The
		// links treat each run of three as a column: Up and Down stay within i % 3, and Left and
		// Right step by 3. For example, i = 4 gets Up 3, Down 5, Left 1, and Right 7 if it exists.
		var options = cups.SelectMany((cup, x) => cup.Levels.Select((level, y) => LevelOption(select.gameObject, level, x, y))).ToArray();
		for (var i = 0; i < options.Length; i++)
		{
			if (i % 3 > 0) options[i].Up = options[i - 1];
			if (i % 3 < 2) options[i].Down = options[i + 1];
			if (i >= 3) options[i].Left = options[i - 3];
			if (i + 3 < options.Length) options[i].Right = options[i + 3];
		}
		select.LevelOptions = options.Select(o => o.gameObject).ToArray();
		select.TestLevelOptions = new GameObject[0];
		select.LevelOptionDatas = options.Select(o => new LevelSelect.LevelOptionData {
			LevelOption = o.gameObject,
			LevelName = o.name,
			GoalMarkerOffsets = Enumerable.Range(0, Arena.Goals(o.name)).Select(g => new Vector2(g - 1.5f, 0)).ToArray(),
		}).ToArray();
		select.LevelSelectCursor = Child<Cursor>(select.gameObject, "LevelCursor");
		select.LevelSelectCursor.CurrentTarget = options[0];
		select.LevelSelectCursor.IgnoreInputWhenLoading = true;
		// The cursor starts off. The OnLevels clip's Activate event turns it on through the path
		// "Levels/Multiplayer/LevelSelect/LevelCursor".
		select.LevelSelectCursor.gameObject.SetActive(false);
		Sprite(select.LevelSelectCursor.gameObject);
		var marker = Obj("Preview", select.gameObject, 0, -1);
		select.GoalMarkers = Enumerable.Range(1, 4).Select(g => Sprite(Obj("GoalMarker" + g, marker), "GoalMarker").gameObject).ToArray();

		var goals = Obj("Goals", select.gameObject, 0, -2.5f);
		var columns = Enumerable.Range(1, 4).Select(g => {
			// Column x is (g - 2.5) * GoalSelectionGap, giving -1.5, -0.5, 0.5 and 1.5 gaps. The
			// gap is read from LevelSelect's field as it stands at build time.
			var column = Obj("Goal" + g, goals, (g - 2.5f) * select.GoalSelectionGap);
			var slot = column.AddComponent<GoalSlotCursorTarget>();
			slot.Goal = g;
			slot.Gap = 0.8f;
			slot.GapShrink = 0.1f;
			Text(Obj("Text", column, 0, 0.8f), "GOAL " + g);
			Sprite(Obj("Background", column));
			var add = Sprite(Obj("AddAI", column, 0, -0.8f));
			add.gameObject.AddComponent<GhostPulser>();
			var move = column.AddComponent<PlaySoundOnCursorMove>();
			move.OnLeftSound = move.OnRightSound = "MenuMove";
			return column.AddComponent<CursorTarget>();
		}).ToArray();
		// The goal columns link left and right without wrapping.
		for (var g = 1; g < 4; g++)
		{
			columns[g].Left = columns[g - 1];
			columns[g - 1].Right = columns[g];
		}
		select.GoalSelections = columns.Select(c => c.gameObject).ToArray();
		// These lookups depend on the child names "Background" and "AddAI" given in the column
		// builder above.
		select.GoalSelectBackgrounds = columns.Select(c => c.transform.Find("Background").GetComponent<SpriteRenderer>()).ToArray();
		select.AddAIButtonSprites = columns.Select(c => c.transform.Find("AddAI").GetComponent<SpriteRenderer>()).ToArray();
		select.AddAIButtonPulsers = select.AddAIButtonSprites.Select(s => s.GetComponent<GhostPulser>()).ToArray();
		select.GoalSelectCursors = Enumerable.Range(1, 4).Select(id => {
			var cursor = Child<Cursor>(goals, "GoalCursor" + id);
			cursor.PlayerId = id;
			// Every goal cursor starts on the first column, and GoalSelectCursor gets the same
			// player id.
			cursor.CurrentTarget = columns[0];
			var goalCursor = cursor.gameObject.AddComponent<GoalSelectCursor>();
			goalCursor.PlayerId = id;
			// A curve with one key returns that key's value at every time, so alpha stays 1 and
			// the arrow offset stays 0.5.
			goalCursor.AlphaWhenSelecting = new AnimationCurve(new Keyframe(0, 1));
			goalCursor.ArrowOffset = new AnimationCurve(new Keyframe(0, 0.5f));
			goalCursor.PlayerColor = Color.white;
			goalCursor.AIColor = Color.gray;
			Text(Obj("Text", cursor.gameObject), "").gameObject.AddComponent<MeshRenderer>();
			foreach (var art in new[] { "Portrait", "Border", "Fill", "LeftArrow", "RightArrow", "UpArrow", "DownArrow" }) Sprite(Obj(art, cursor.gameObject));
			return goalCursor;
		}).ToArray();
		var ready = Obj("Ready", select.gameObject, 0, -4);
		Text(ready, "READY");
		select.ReadyObjects = new[] { ready };
		select.ReadyGhostPulsers = new GhostPulser[0];
	}

	static CursorTarget LevelOption(GameObject parent, string level, int x, int y)
	{
		// Each cup is a column 3 units apart starting at x = -6, and each level steps down 1.2
		// from y = 2.5.
		var go = Obj(level, parent, -6 + 3 * x, 2.5f - 1.2f * y);
		Text(Obj("Name", go), level);
		// SetSpriteIfLevelLocked receives the level's preview sprite and a blank overlay sprite.
		var locked = go.AddComponent<SetSpriteIfLevelLocked>();
		locked.Preview = Sprite(Obj("Preview", go), level);
		locked.PreviewOverlay = Sprite(Obj("PreviewOverlay", go));
		Sprite(Obj("Overlay", go));
		var sound = go.AddComponent<PlaySoundOnCursorInput>();
		sound.OnAction2Sound = "MenuBack";
		var move = go.AddComponent<PlaySoundOnCursorMove>();
		move.OnUpSound = move.OnDownSound = move.OnLeftSound = move.OnRightSound = "MenuMove";
		return go.AddComponent<CursorTarget>();
	}
}

// Unity's menu clips also key which screen is shown, and a transition state moves on to the next state when it
// ends; the stand-in's clips hold events only, so the clips send these instead: Show with the screen their keys
// make active (none while a transition runs), Next with the state that follows.
public class MenuScreens : MonoBehaviour
{
	public GameObject[] Screens;

	/// <summary>
	/// A name that matches no screen, null included, leaves every screen inactive.
	/// </summary>
	public void Show(string screen)
	{
		foreach (var s in Screens) s.SetActive(s.name == screen);
	}

	/// <summary>
	/// Plays the state on this object's Animator, which is why MenuScreens must share its object
	/// with the animator.
	/// </summary>
	public void Next(string state) => GetComponent<Animator>().Play(state);

	// A state's key that turns an object on (the level cursor, which the level select turns off on Back).
	public void Activate(string path) => transform.Find(path).gameObject.SetActive(true);
}
