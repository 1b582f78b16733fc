/*
 * Builds a versus scene entirely in code. Build takes the goal count from the level name, then
 * makes the camera, music, walls, each goal's trigger, spawn points, AI zones, score keeper place
 * and cut-in, and the ball manager. Convention and training levels may end the build there; other
 * levels also get StandardMode, its score manager and results helper, specials and obstacles. The
 * ball, score keeper and results prefabs are made on first use and held in static fields across
 * scene loads, while PlayerPrefab makes a new prefab on each call.
 */
using System;
using System.Linq;
using AI;
using Mirror;
using Spine.Unity;
using UnityEngine;
using static Make;

// A versus level: one plain arena for every level name, with no obstacles. The digit in the name is the number of
// goals (2 to 4): goal 1 left, 2 right, 3 top, 4 bottom; each goal has two slots (A, B) with their spawn points.
public static class Arena
{
	/// <summary>
	/// Half the field's size: the walls stand just outside x = ±8 and y = ±4.5, and each goal sits
	/// at the middle of one of those edges.
	/// </summary>
	public const float Width = 8, Height = 4.5f;
	public const int AILayer = 28;
	// The walls' layer: one that the AI's obstacle casts see, and not the Default layer (the players') that the specials'
	// temporary layer passes through.
	public const int WallLayer = 8;

	// The sound ids that the arena's inspector values name.
	public static readonly string[] Sounds = {
		"PuckBounce", "Hit", "HitMedium", "HitFull", "Swing", "Charging", "FullCharge", "Run", "SpecialCharged", "Turbo",
		"Goal", "Eliminated", "MatchOver", "CupWin", "CupLose", "MatchStart",
	};

	/// <summary>
	/// Indexed by goal number minus one; each normal points from its wall into the field, e.g. goal
	/// 3's (0, -1) puts GoalCenter(3) at (0, 4.5) on the top wall, and facings holds the matching
	/// direction for its players.
	/// </summary>
	static readonly Vector2[] goalNormals = { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, -1), new Vector2(0, 1) };
	static readonly Direction[] facings = { Direction.Right, Direction.Left, Direction.Down, Direction.Up };
	/// <summary>
	/// Cached prefabs: static, so they outlive scene loads, and once set the prefab methods return
	/// the same object instead of building another.
	/// </summary>
	static GameObject ball, scoreKeeper, results;

	public static int Goals(string level)
	{
		// A name without a digit makes FirstOrDefault return the null character, so digit is -48
		// and the level gets 2 goals; only the first digit counts, so "Cup3" gives 3 while
		// "Level5" or "Level12" give 2.
		var digit = level.FirstOrDefault(char.IsDigit) - '0';
		return digit >= 2 && digit <= 4 ? digit : 2;
	}

	// Where goal g (1-based) sits: the middle of its wall; its players face inwards along the normal.
	static Vector2 GoalCenter(int g) => new Vector2(-goalNormals[g - 1].x * Width, -goalNormals[g - 1].y * Height);

	/// <summary>
	/// Order matters: the keeper slots exist before the goals fill them, and when
	/// Extras.ConventionMode or Training.Mode returns true the build stops there, so that scene has
	/// no StandardMode, score manager, specials or obstacles.
	/// </summary>
	public static void Build(string level)
	{
		var goals = Goals(level);
		// Unity's layer settings: the AI zones' layer collides with nothing that moves.
		LayerMask.SetLayerName(AILayer, "AI");
		Physics2D.IgnoreLayerCollision(AILayer, 0);

		var camera = Obj("Main Camera", null, 0, 0);
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		var view = camera.AddComponent<Camera>();
		// Half the view's height: ±5.4 shows the ±4.5 field and most of the walls, which reach
		// ±5.5.
		view.orthographicSize = 5.4f;
		camera.AddComponent<Shaker>();
		camera.AddComponent<BELTETRACamera>();
		var ui = Obj("UI", camera);
		ui.AddComponent<AutoScalingUI>().CameraTarget = view;

		var music = Obj("Music");
		var source = music.AddComponent<AudioSource>();
		source.clip = new AudioClip("LevelMusic", 120);
		source.loop = true;
		source.playOnAwake = true;
		var intensify = music.AddComponent<IntensifyMusic>();
		intensify.Jingle = new AudioClip("IntensifyJingle", 2);
		intensify.IntenseMusic = new AudioClip("IntenseMusic", 120);

		Walls();
		var hud = Obj("HUD", ui);
		// Sized before the goals are built, because Goal both fills slot g - 1 and reads Length as
		// the goal count when it makes the attack zones.
		var keeperPositions = new Transform[goals];
		for (var g = 1; g <= goals; g++) Goal(g, hud, keeperPositions);

		var balls = Obj("BallManager");
		balls.AddComponent<BallManager>().BallPrefab = BallPrefab();
		// Nine ball spawn points on a 3 by 3 grid, 1.5 apart in x and 1.2 in y around the centre;
		// for example i = 5 gives Spawn6 at ((2 - 1) * 1.5, (1 - 1) * 1.2) = (1.5, 0).
		for (var i = 0; i < 9; i++) Obj("Spawn" + (i + 1), balls, (i % 3 - 1) * 1.5f, (i / 3 - 1) * 1.2f);
		Obj("AIHelper").AddComponent<AIHelper>();
		Extras.Pause(ui);
		if (Extras.ConventionMode(level, ui)) return;
		if (Training.Mode(level, ui)) return;

		// StandardMode starts before the score manager, whose Start initializes what StandardMode.Start subscribes.
		var mode = Obj("StandardMode");
		var standard = mode.AddComponent<StandardMode>();
		ScoreManager(mode);
		standard.ScoreKeeperPrefab = ScoreKeeperPrefab();
		standard.ScoreKeeperPositions = keeperPositions;
		standard.GoalTextRegulation = Art("GoalTextRegulation");
		standard.GoalTextElimination = Art("GoalTextElimination");
		// The pucks sit under Pucks, which sits under GoalPucks at (0, 2) under the UI.
		standard.PuckContainer = Obj("Pucks", Obj("GoalPucks", ui, 0, 2));
		standard.PuckOn = Art("PuckOn");
		standard.PuckOff = Art("PuckOff");
		standard.PuckX = Art("PuckX");
		// Puck1 to Puck9, each a sprite starting on the PuckOff art.
		standard.PuckObjects = Enumerable.Range(1, 9).Select(i => Sprite(Obj("Puck" + i, standard.PuckContainer), "PuckOff")).ToArray();
		standard.TwoPlayersLeftDisableObjects = new GameObject[0];
		standard.GoalSound = "Goal";
		standard.EliminatedSound = "Eliminated";
		standard.MatchOverSound = "MatchOver";
		standard.CupWinSound = "CupWin";
		standard.CupLoseSound = "CupLose";
		standard.ResultsMusic = new AudioClip("ResultsMusic", 60);
		standard.LoseMusic = new AudioClip("LoseMusic", 60);
		var helper = mode.AddComponent<ResultsUIHelper>();
		// Three entries each, one per mode index: the first pairs ResultsPuckX with ResultsPuckOn,
		// the other two ResultsPuckOn with ResultsPuckOff.
		helper.PuckOnSpritesPerMode = new[] { Art("ResultsPuckX"), Art("ResultsPuckOn"), Art("ResultsPuckOn") };
		helper.PuckOffSpritesPerMode = new[] { Art("ResultsPuckOn"), Art("ResultsPuckOff"), Art("ResultsPuckOff") };
		helper.GeneralAlpha = 0.8f;
		helper.ResultsObj = ResultsPrefab();
		helper.ResultsParent = mode.transform;
		Specials.Scene();
		Obstacles.Build(level);
	}

	/// <summary>
	/// Four boxes one unit thick, just outside the field and two units longer than the side they
	/// cover, so the corners overlap: the left wall is centred at x = -8.5 and spans y -5.5 to 5.5,
	/// the top one spans x -9 to 9 at y 4.5 to 5.5.
	/// </summary>
	static void Walls()
	{
		var walls = Obj("Walls");
		foreach (var (x, y, w, h) in new[] { (-Width - 0.5f, 0f, 1f, 2 * Height + 2), (Width + 0.5f, 0f, 1f, 2 * Height + 2), (0f, Height + 0.5f, 2 * Width + 2, 1f), (0f, -Height - 0.5f, 2 * Width + 2, 1f) })
		{
			var wall = Obj("Wall", walls, x, y);
			wall.layer = WallLayer;
			wall.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
		}
	}

	// Goal g: its trigger in front of the wall, the slots' spawn points, the AI zones, the score keeper's place and the cut-in.
	static void Goal(int g, GameObject hud, Transform[] keeperPositions)
	{
		// along swaps the normal's components, which gives a direction along the wall for these
		// axis-aligned normals: goal 1's (1, 0) gives (0, 1).
		Vector2 center = GoalCenter(g), normal = goalNormals[g - 1], along = new Vector2(normal.y, normal.x);
		// The mouth is 3 long along the wall and 0.6 deep, so goal 1's trigger is 0.6 by 3.
		var mouth = new Vector2(Mathf.Abs(along.x) * 3 + Mathf.Abs(normal.x) * 0.6f, Mathf.Abs(along.y) * 3 + Mathf.Abs(normal.y) * 0.6f);
		// Set 0.3 in from the wall, so with depth 0.6 its back edge lies on the wall's inner face:
		// goal 1's trigger spans x -8 to -7.4.
		var goal = Obj("Goal" + g, null, center.x + normal.x * 0.3f, center.y + normal.y * 0.3f);
		var trigger = goal.AddComponent<BoxCollider2D>();
		trigger.size = mouth;
		trigger.isTrigger = true;
		goal.AddComponent<Goal>().GoalId = g;
		Sprite(goal, "Goal" + g);

		for (var s = 0; s < 2; s++)
		{
			// Slot A sits 2 in from the wall and 1.2 one way along it, slot B 1.2 the other way:
			// goal 1 gets (-6, 1.2) and (-6, -1.2).
			var p = center + normal * 2 + along * (s == 0 ? 1.2f : -1.2f);
			var spawn = Obj("Spawn" + g + (s == 0 ? "A" : "B"), null, p.x, p.y).AddComponent<SpawnPoint>();
			// Slots are numbered goal by goal, A before B, so goal 2 slot B is 3; slot A of goal n
			// is 2(n - 1), the default Boot gives player n.
			spawn.slot = (GoalSlot)((g - 1) * 2 + s);
			spawn.initialFacing = facings[g - 1];
		}

		// The defense position is 1.5 in front of the goal and one unit deeper than the mouth: for
		// goal 1, 1.6 by 3 centred at (-6.5, 0).
		Zone("Defense" + g, center + normal * 1.5f, mouth + new Vector2(Mathf.Abs(normal.x), Mathf.Abs(normal.y)), ZoneType.DefensePosition, g);
		Zone("PuckDefense" + g, center + normal * 0.8f, mouth + along * 1.5f, ZoneType.PuckDefenseZone, g);
		// Each other goal gets a mouth-sized attack target 0.8 in front of it, tagged with this
		// goal g, so with n goals every goal owns n - 1 targets.
		for (var other = 1; other <= keeperPositions.Length; other++)
			if (other != g) Zone("Attack" + other + "By" + g, GoalCenter(other) + goalNormals[other - 1] * 0.8f, mouth, ZoneType.AttackTarget, g);

		// The score keepers sit in the corners: a name ending in R flips it, one starting with ScoreKeeperT turns it over.
		var corner = new[] { new Vector2(-6, 4.6f), new Vector2(6, 4.6f), new Vector2(-6, -4.6f), new Vector2(6, -4.6f) }[g - 1];
		// Goal 1 takes the top-left corner, 2 top-right, 3 bottom-left and 4 bottom-right,
		// whichever wall the goal is on; StandardMode gets these through ScoreKeeperPositions.
		keeperPositions[g - 1] = Obj(new[] { "ScoreKeeper1", "ScoreKeeper2R", "ScoreKeeper3", "ScoreKeeper4R" }[g - 1], hud, corner.x, corner.y).transform;

		// One cut-in per goal, matched to it by GoalId.
		var cutIn = Obj("CutIn" + g, hud);
		cutIn.AddComponent<CutIn>().GoalId = g;
		Sprite(Obj("Background", cutIn));
		Sprite(Obj("Portrait", Obj("PortraitContainer", cutIn)));
		Obj("StarParticles", cutIn).AddComponent<ParticleSystem>();
		Obj("EdgeParticles", cutIn).AddComponent<ParticleSystem>();
	}

	/// <summary>
	/// An AI zone is a box collider of the given size with an AIZone that records its type and
	/// owning goal.
	/// </summary>
	static void Zone(string name, Vector2 at, Vector2 size, ZoneType type, int goal)
	{
		var zone = Obj(name, null, at.x, at.y);
		zone.AddComponent<BoxCollider2D>().size = size;
		var ai = zone.AddComponent<AIZone>();
		ai.Type = type;
		ai.GoalSpecific = goal;
	}

	// The score manager's clips: "Start" counts down to kickoff, "Goal" shows the goal bar and resets, "GameOver" opens the results.
	public static void ScoreManager(GameObject mode)
	{
		var go = Obj("ScoreManager", mode);
		Animate(go,
			Clip("Idle", 1),
			Clip("Start", 3, Event(2, "StartGame")),
			Clip("Goal", 3.5f, Event(0.6f, "HighlightActivePuck"), Event(2.5f, "FireResetGoalEvent"), Event(3.3f, "FireAfterGoalEvent")),
			Clip("GameOver", 2.5f, Event(2, "SetResultsActive")));
		// ScoreManager and GoalUIHelper go on the animated object itself, where the methods named
		// by the clip events above are looked for.
		go.AddComponent<ScoreManager>().StartSound = "MatchStart";
		go.AddComponent<GoalUIHelper>();
		// The goal bar's art sits under GoalBar in this object's own UI child.
		var bar = Obj("GoalBar", Obj("UI", go));
		foreach (var art in new[] { "PlayerPortrait", "Pendant", "PendantBackground", "GoalText" }) Sprite(Obj(art, bar));
		Text(Obj("PlayerText", bar), "");
	}

	// Unity keeps these as prefab assets: made once, kept across loads.
	public static GameObject BallPrefab()
	{
		if (ball) return ball;
		ball = new GameObject("Ball").MakePrefab();
		// A fixed assetId, the same on every peer, so Mirror can match a spawned ball to this
		// prefab.
		ball.AddComponent<NetworkIdentity>().assetId = new Guid("0b0a11ed-0000-4000-8000-000000000001");
		ball.AddComponent<Rigidbody2D>().mass = 0.1f;
		// A solid circle of radius 0.25 and, below, a trigger twice as wide around it.
		ball.AddComponent<CircleCollider2D>().radius = 0.25f;
		var extra = ball.AddComponent<CircleCollider2D>();
		extra.radius = 0.5f;
		extra.isTrigger = true;
		var phases = ball.AddComponent<Animation>();
		phases.AddClip(Clip("PhaseIn", 0.3f), "PhaseIn");
		phases.AddClip(Clip("PhaseOut", 0.4f), "PhaseOut");
		ball.AddComponent<Smooth.SmoothSyncMirror>();
		ball.AddComponent<BallCommands>();
		ball.AddComponent<CameraTarget>();
		ball.AddComponent<Ball>().BounceSound = "PuckBounce";
		Mesh(Obj("Puck", ball));
		Mesh(Obj("Color", ball)).gameObject.AddComponent<MeshColor>();
		Mesh(Obj("Highlights", ball));
		Obj("TrailParticles", ball).AddComponent<ParticleSystem>();
		Obj("EnglishParticles", ball).AddComponent<ParticleSystem>();
		Animate(Obj("Frozen", ball), Clip("Frozen", 6));
		var damager = Obj("Damager", ball);
		damager.AddComponent<CircleCollider2D>().isTrigger = true;
		// Inactive at first, so its trigger takes no part in physics until the object is turned
		// on.
		damager.SetActive(false);
		Specials.Ball(ball);
		return ball;
	}

	static MeshRenderer Mesh(GameObject go)
	{
		var mesh = go.AddComponent<MeshRenderer>();
		mesh.sharedMaterial = new Material((Shader)null);
		return mesh;
	}

	// A character's player: body, racket (a trigger that hits while a swing is on), arrow, special ring and effects.
	public static GameObject PlayerPrefab(CharacterPack pack)
	{
		// Not cached: every call makes a new prefab, and Boot calls it once per character.
		var player = new GameObject(pack.Name).MakePrefab();
		// The character's index in CHARACTER_NAMES becomes the id's last hex digit, so indexes 0
		// to 9 give ids ending 100 to 109; a name not in the list gives -1, and an index of 10 or
		// more adds a digit, and either string is not a valid Guid, so the constructor throws.
		player.AddComponent<NetworkIdentity>().assetId = new Guid("0b0a11ed-0000-4000-8000-00000000010" + Array.IndexOf(CharacterManager.CHARACTER_NAMES, pack.Name));
		player.AddComponent<Rigidbody2D>();
		player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
		player.AddComponent<ActionEngine>();
		player.AddComponent<PlayerCommands>();
		player.AddComponent<CameraTarget>();
		var p = player.AddComponent<Player>();
		// Pack speed maps to 4 plus half of it, e.g. 5 gives 6.5, and Boot's range 2 to 6 gives 5
		// to 7.
		p.Speed = 4 + pack.Speed * 0.5f;
		// Glow rises from 0 to 1 at the curve's middle and falls back to 0; the run sound curve
		// below reaches full at 0.25.
		p.GlowCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
		p.RunSoundCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1));
		p.RunSound = "Run";
		p.SpecialEnergyChargedSound = "SpecialCharged";
		p.TurboSound = "Turbo";
		p.RunParticlesPrefab = new GameObject("RunParticles").MakePrefab();
		p.RunParticlesPrefab.AddComponent<ParticleSystem>();
		p.TurboAvailableObject = Obj("SpecialActive", player);
		foreach (var art in new[] { "ColorRing", "ArrowTL", "ArrowTR", "ArrowBL", "ArrowBR" }) Sprite(Obj("SpecialActive_" + art, p.TurboAvailableObject));
		var arrow = Obj("PlayerArrow", player, 0, 0.9f);
		Text(Obj("Text", arrow), "").gameObject.AddComponent<StrokedText>().enabled = false;
		Sprite(Obj("Background", arrow));
		Sprite(Obj("Arrow", arrow));
		Animate(Obj("Frozen", player), Clip("Frozen", 4));
		Obj("Body", player).AddComponent<Shaker>();

		var racket = Obj("Racket", player);
		var hitbox = racket.AddComponent<BoxCollider2D>();
		// With offset 0.6 up and height 1, the hitbox spans 0.1 to 1.1 above the player's centre
		// and 1.4 across, overlapping the top of the 0.8 body box.
		hitbox.offset = new Vector2(0, 0.6f);
		hitbox.size = new Vector2(1.4f, 1);
		hitbox.isTrigger = true;
		var r = racket.AddComponent<Racket>();
		r.HitEffectPrefab = new GameObject("HitEffect").MakePrefab();
		r.SecondsPausedOnHit = 0.05f;
		r.FreezeTimescale = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		var charge = player.AddComponent<PlayerChargeRacketComponent>();
		charge.Racket = r;
		charge.RegularHitSound = "Hit";
		charge.MediumHitSound = "HitMedium";
		charge.FullHitSound = "HitFull";
		charge.SwingSound = "Swing";
		charge.ChargingSound = "Charging";
		charge.FullChargeSound = "FullCharge";
		charge.FullChargeColorLoop = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		charge.ChargeEffectPrefab = new GameObject("ChargeEffect").MakePrefab();
		Animate(charge.ChargeEffectPrefab, Clip("Blank", 1), Clip("ChargeUp", 0.5f), Clip("FullCharge", 0.5f));
		Specials.Add(player, pack);
		return player;
	}

	// The board in a corner for one goal: its points and up to three players' panels.
	static GameObject ScoreKeeperPrefab()
	{
		if (scoreKeeper) return scoreKeeper;
		scoreKeeper = new GameObject("ScoreKeeper").MakePrefab();
		var points = Obj("Points", scoreKeeper);
		Sprite(Obj("End", Sprite(Obj("Background", points)).gameObject));
		// Ten point sprites, all on the Point art.
		for (var i = 1; i <= 10; i++) Sprite(Obj("Point" + i, points), "Point");
		for (var i = 1; i <= 3; i++)
		{
			// Three panels stacked 0.6 apart below the points, at y -0.6, -1.2 and -1.8.
			var panel = Obj("Player" + i, scoreKeeper, 0, -0.6f * i);
			foreach (var art in new[] { "Portrait", "PortraitBackground", "Shadow", "EliminationX" }) Sprite(Obj(art, panel));
			Mesh(Obj("EnergyFill", panel)).gameObject.AddComponent<RadialFill>();
			Text(Obj("PlayerText", panel), "").gameObject.AddComponent<StrokedText>().enabled = false;
			Text(Obj("NameText", panel), "").gameObject.AddComponent<StrokedText>().enabled = false;
		}
		var keeper = scoreKeeper.AddComponent<ScoreKeeper>();
		// One id and one turbo pulser container per panel, three each, with the pulser lists
		// empty.
		keeper.Ids = new[] { 1, 1, 1 };
		keeper.PointOriginal = Art("PointOriginal");
		keeper.PointXOver = Art("PointXOver");
		keeper.PointGrayed = Art("PointGrayed");
		keeper.TurboPulserObjects = Enumerable.Range(0, 3).Select(_ => new ScoreKeeper.TurboPulserObjectsContainer { TurboObjects = new GameObject[0], TurboPulsers = new GhostPulser[0] }).ToArray();
		return scoreKeeper;
	}

	// The results screen: winner, places, time and the Rematch / New Match buttons under player 1's cursor.
	public static GameObject ResultsPrefab()
	{
		if (results) return results;
		results = new GameObject("Results").MakePrefab();
		Animate(results, Clip("ResultsIntro", 1.5f), Clip("ResultsIntroCupLose", 1.5f));
		Sprite(Obj("BG", results)).gameObject.AddComponent<ResultsBG>();
		// Path makes any missing level, so these calls also build the hierarchy they name.
		foreach (var text in new[] { "ModeText", "Mode2Text", "TimeText", "ScoreLabel", "ScoreText" }) Text(Path(results, "RightPanel/" + text), "");
		Sprite(Path(results, "FirstPlayerPortrait/Sprite"));
		FillText(results, "FirstPlayerUpperBar/Frame");
		Pucks(results, "FirstPlayerUpperBar/PuckPanel");
		Sprite(Path(results, "FirstPlayerLowerBar/Bar"));
		Text(Path(results, "FirstPlayerLowerBar/NameText"), "");
		Pendant(results, "FirstPlayerLowerBar");
		Sprite(Path(results, "FirstTeam1Portrait/Sprite"));
		Sprite(Path(results, "FirstTeam2Portrait/Sprite"));
		FillText(results, "FirstTeamUpperBar/Frame");
		// FillText and Pendant here name the same NameFrame, which Path finds and reuses rather
		// than making twice.
		FillText(results, "FirstTeamUpperBar/NameFrame");
		Pendant(results, "FirstTeamUpperBar/NameFrame");
		Pucks(results, "FirstTeamUpperBar/PuckPanel");
		Sprite(Path(results, "FirstTeamLowerBar/Bar"));
		FillText(results, "FirstTeamLowerBar/NameFrame");
		Pendant(results, "FirstTeamLowerBar/NameFrame");
		foreach (var place in new[] { "SecondPlayer", "ThirdPlayer", "FourthPlayer" })
		{
			Pucks(results, place + "/PuckPanel");
			FillText(results, place + "/NameFrame");
			Pendant(results, place + "/NameFrame");
			Text(Path(results, place + "/PlaceText"), "");
			Path(results, place + "/CharacterAnim/Anim").AddComponent<SkeletonAnimation>();
		}
		foreach (var place in new[] { "SecondTeam", "ThirdTeam" })
		{
			Pucks(results, place + "/PuckPanel");
			for (var i = 1; i <= 2; i++)
			{
				FillText(results, place + "/NameFrame" + i);
				Pendant(results, place + "/NameFrame" + i);
				Path(results, place + "/CharacterAnim" + i + "/Anim").AddComponent<SkeletonAnimation>();
			}
			Text(Path(results, place + "/PlaceText"), "");
		}
		for (var i = 1; i <= 5; i++) Path(results, "CupDefeated/CharacterAnim" + i + "/Anim").AddComponent<SkeletonAnimation>();
		for (var i = 1; i <= 3; i++)
			foreach (var art in new[] { "Background", "Frame", "Check", "Bridge" }) Sprite(Path(results, "CupProgress/Thumbnail" + i + "/" + art));
		Text(Path(results, "CupProgress/CompleteText"), "CUP COMPLETE");
		Path(results, "FirstPlayerCharacterAnim/Anim").AddComponent<SkeletonAnimation>();

		// Rematch at x = -2 and Continue at x = 2 on the row at y = -4, linked both ways so the
		// cursor moves between them with left and right.
		var rematch = Button(results, "RematchButton", -2);
		rematch.gameObject.AddComponent<RematchGameOnCursorAction>();
		var next = Button(results, "ContinueButton", 2);
		next.gameObject.AddComponent<ContinueGameOnCursorAction>();
		rematch.Right = next;
		next.Left = rematch;
		var cursor = Child<Cursor>(results, "ResultsCursor");
		cursor.PlayerId = 1;
		cursor.CurrentTarget = rematch;
		cursor.IgnoreInputWhenLoading = true;
		return results;
	}

	static CursorTarget Button(GameObject parent, string name, float x)
	{
		var button = Obj(name, parent, x, -4);
		Text(Obj("Text", button), "");
		// The button's sprite uses the art named after the button, and that sprite is the one
		// recoloured as the cursor changes.
		button.AddComponent<ColorSpriteOnCursorChange>().Sprite = Sprite(Obj("Sprite", button), name);
		var sound = button.AddComponent<PlaySoundOnCursorInput>();
		sound.OnAction1Sound = "MenuSelect";
		var move = button.AddComponent<PlaySoundOnCursorMove>();
		move.OnLeftSound = move.OnRightSound = "MenuMove";
		return button.AddComponent<CursorTarget>();
	}

	static void FillText(GameObject root, string path)
	{
		Text(Path(root, path + "/Text"), "");
		Sprite(Path(root, path + "/Fill"));
	}

	static void Pendant(GameObject root, string path)
	{
		Sprite(Path(root, path + "/PendantBackground"));
		Sprite(Path(root, path + "/Pendant"));
	}

	static void Pucks(GameObject root, string path)
	{
		for (var i = 1; i <= 5; i++) Sprite(Path(root, path + "/Puck" + i));
	}

	// The object at a slash-separated path under root, made where missing.
	static GameObject Path(GameObject root, string path)
	{
		var at = root;
		foreach (var name in path.Split('/'))
		{
			// Find looks only at direct children by name, so each step goes one level down; a
			// missing step is made with Obj under the current object and the walk continues from
			// it.
			var child = at.transform.Find(name);
			at = child ? child.gameObject : Obj(name, at);
		}
		return at;
	}
}
