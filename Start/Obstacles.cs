using System.Linq;
using Mirror;
using Spine.Unity;
using UnityEngine;
using static Make;

// The arenas' obstacles and effects: each level name carries its own (README).
public static class Obstacles
{
	// The sound ids that the obstacles' inspector values name.
	public static readonly string[] Sounds = { "JunkOn", "JunkOff", "Steam", "Teleport", "CrystalChime" };

	static GameObject icon;

	public static void Build(string level)
	{
		Prefabs();
		// The first level, the level select's default, stays plain.
		switch (level)
		{
			case "Japan3Elbow": Box(Obj("PushAway", null, 0, -3), 2 * Arena.Width, 3, true).gameObject.AddComponent<PushAwayAfterTime>(); break;
			case "Japan4BumperCore": Bumper(-3.5f, 2.5f); Bumper(3.5f, -2.5f); Spinner(-3.5f, 0); Spinner(3.5f, 0); break;
			case "Space2Stacked": Escalators(); break;
			case "Space3Hexaport":
				Teleporters(Teleporter.Mode.None, 2.5f);
				Teleporters(Teleporter.Mode.MiniGolf, 0);
				Teleporters(Teleporter.Mode.RelativeReflection, -2.5f);
				break;
			case "Fire2IntoTheWind":
				Jet(-3, Arena.Height - 0.3f, -90);
				Jet(3, -Arena.Height + 0.3f, 90);
				Box(Obj("Wind", null, 5), 4, 2 * Arena.Height, true).gameObject.AddComponent<AccelerationModifier>();
				break;
			case "Junk3Crosshair": Junk(); break;
			case "Crystal2GateHouse": Pegs(-1); Pegs(1); break;
			case "Crystal4ShimmeringGarden": Garden(); break;
		}
	}

	// The prefabs' parts that the effects need in every level: the players' off-camera icons, the ball's stretching puck.
	static void Prefabs()
	{
		foreach (var pack in Object.FindObjectOfType<CharacterManager>().CharacterPacks)
			if (!pack.PlayerPrefab.GetComponent<OffCameraTracker>())
			{
				if (!icon) Sprite(icon = new GameObject("TrackingIcon").MakePrefab());
				pack.PlayerPrefab.AddComponent<OffCameraTracker>().TrackingIconPrefab = icon;
			}
		var ball = Arena.BallPrefab();
		if (ball.GetComponentInChildren<StretchTowardsVelocity>()) return;
		var stretch = Obj("Stretch", ball);
		stretch.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		stretch.AddComponent<MeshFilter>();
		var s = stretch.AddComponent<StretchTowardsVelocity>();
		s.RigidbodyToUse = ball.GetComponent<Rigidbody2D>();
		s.VelocityToStretchiness = new AnimationCurve(new Keyframe(0, 0), new Keyframe(10, 1));
		s.ImpactStretchinessMultiplier = new AnimationCurve(new Keyframe(0, 2), new Keyframe(0.3f, 1));
	}

	static BoxCollider2D Box(GameObject go, float w, float h, bool trigger = false)
	{
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		box.isTrigger = trigger;
		return box;
	}

	static SpecialOrbEmitter Emitter(GameObject go)
	{
		var emitter = go.AddComponent<SpecialOrbEmitter>();
		emitter.SpecialOrbPrefab = Specials.OrbPrefab();
		emitter.EmitFromRadius = 0.8f;
		return emitter;
	}

	// A spinner catches the puck that hits it and spits it out a second later.
	static void Spinner(float x, float y)
	{
		var spinner = Obj("Spinner", null, x, y);
		spinner.AddComponent<CircleCollider2D>().radius = 0.5f;
		spinner.AddComponent<Spinner>();
		spinner.AddComponent<EventOnCollision>();
		Sprite(spinner);
	}

	// A bumper pushes the puck out from its centre, harder near it; its radius is half its scale.
	static void Bumper(float x, float y)
	{
		var bumper = Obj("Bumper", null, x, y);
		bumper.transform.localScale = new Vector3(2.4f, 2.4f, 1);
		var circle = bumper.AddComponent<CircleCollider2D>();
		circle.radius = 0.5f;
		circle.isTrigger = true;
		bumper.AddComponent<PushBallOnTrigger>().MaxExtraSpeed = 2;
		Sprite(bumper);
	}

	// A pair of portals on the left and right of the middle, each the other's destination; MiniGolf sends the puck
	// out along the destination's up.
	static void Teleporters(Teleporter.Mode mode, float y)
	{
		var pair = new[] { Obj("Portal" + mode + "A", null, -4, y), Obj("Portal" + mode + "B", null, 4, y) };
		pair[1].transform.rotation = Quaternion.Euler(0, 0, 90);
		for (var i = 0; i < 2; i++)
		{
			pair[i].AddComponent<CircleCollider2D>().isTrigger = true;
			var portal = pair[i].AddComponent<Teleporter>();
			portal.AngleMode = mode;
			portal.Destination = pair[1 - i].transform;
			portal.TeleportSound = "Teleport";
			Emitter(pair[i]);
			Sprite(pair[i], "Portal");
		}
	}

	// A steam jet on a wall: its jet (a trigger along its right, passing its hits on) fires every two seconds, turns the
	// puck and speeds it.
	static void Jet(float x, float y, float angle)
	{
		var jet = Obj("SteamJet", null, x, y);
		jet.transform.rotation = Quaternion.Euler(0, 0, angle);
		var steam = jet.AddComponent<SteamJet>();
		steam.JetTime = 0.5f;
		steam.JetDirectionRandomness = 30;
		steam.SteamSound = "Steam";
		var blast = Box(Obj("Jet", jet), 3, 1.2f, true);
		blast.offset = new Vector2(1.5f, 0);
		blast.gameObject.AddComponent<PassCollisionEvents>().EventReceiver = jet;
		Obj("Steam", jet).AddComponent<ParticleSystem>();
		Emitter(jet);
		Sprite(jet);
	}

	// Two junk heaps below the middle that rise (solid, emitting an orb) and sink in turn; depth by height.
	static void Junk()
	{
		Obj("ZManager").AddComponent<ZManager>().ZMax = 10;
		Obj("Floor").AddComponent<ZForced>().Z = 20;
		var animated = Obj("JunkHeap", null, -3.5f, -2.5f);
		Box(animated, 1.2f, 1.2f);
		Sprite(animated);
		var heap = animated.AddComponent<JunkObstacle>();
		Animate(animated, heap.OffAnimation = Clip("JunkSunk", 1), heap.OnAnimation = Clip("JunkRise", 0.5f));
		var simple = Obj("JunkPile", null, 3.5f, -2.5f);
		Box(simple, 1.2f, 1.2f);
		Sprite(simple);
		var pile = simple.AddComponent<JunkObstacleSimple>();
		pile.OffSprite = Art("JunkPileOff");
		pile.OnSprite = Art("JunkPileOn");
		pile.OffDuration = 3;
		foreach (var go in new[] { animated, simple })
		{
			go.AddComponent<ZManaged>();
			Emitter(go);
		}
		heap.OnSound = pile.OnSound = "JunkOn";
		heap.OffSound = pile.OffSound = "JunkOff";
	}

	// A gate of three breakable pegs (two damaging hits each) in front of a goal; broken pegs teleport back after six
	// seconds, damaged ones when a goal resets.
	static void Pegs(int side)
	{
		var gate = Obj("PegGate", null, side * (Arena.Width - 3.5f));
		gate.AddComponent<ResetChildPegsAfterGoal>();
		for (var i = -1; i <= 1; i++)
		{
			var loader = Obj("PegLoader", gate, 0, i * 1.5f);
			var anim = Obj("Teleport", loader).AddComponent<SkeletonAnimation>();
			anim.skeletonDataAsset = new SkeletonDataAsset { name = "PegTeleport" };
			anim.skeletonDataAsset.skeletonData.Animations.Add(new Spine.Animation("Teleport", 0.5f));
			var peg = Obj("Peg", loader);
			peg.AddComponent<CircleCollider2D>().radius = 0.3f;
			Sprite(peg);
			peg.AddComponent<AnimationUtilities>().Sprites = new[] { Art("PegCracked"), Art("Peg") };
			var breakable = peg.AddComponent<Breakable>();
			breakable.InitialHealth = 2;
			Emitter(peg);
			loader.AddComponent<PegLoader>().peg = breakable;
			loader.AddComponent<PegAutoReset>();
		}
	}

	// Speed over time, volley and hit speed-ups, a second puck after 20 s, and the camera's zoom modes by the score
	// manager's clips: on the new puck in the countdown, on the targets once served, on the scoring puck at a goal.
	static void Escalators()
	{
		var go = Obj("IntensityEscalators");
		go.AddComponent<IntensityEscalatorBallSpeed>().ExtraMinBallSpeedOverTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(60, 6));
		go.AddComponent<IntensityEscalatorBallVolley>();
		go.AddComponent<IntensityEscalatorHitBall>();
		go.AddComponent<IntensityEscalatorMultiBall>().TimesToAddNewBall = new float[] { 20 };
		var manager = Object.FindObjectOfType<ScoreManager>().gameObject;
		manager.AddComponent<UIAnimationHelper>();
		foreach (var clip in manager.GetComponent<Animator>().runtimeAnimatorController.animationClips)
			clip.events = clip.events.Concat(
				clip.name == "Start" ? new[] { Event(0, "CameraMaxMode"), Event(1, "CameraFocusNewPuck") } :
				clip.name == "Goal" ? new[] { Event(0.1f, "CameraFocusGoalPuck"), Event(2.5f, "CameraMaxMode") } :
				new AnimationEvent[0]).ToArray();
	}

	// Crystals that chime and flash when the puck hits them, the flashes lighting the garden floor under a sweeping
	// wipe, a wave between the crystals, and the music that turns final with 30 s left.
	static void Garden()
	{
		var floor = Obj("GardenFloor");
		Sprite(floor).sharedMaterial = new Material((Shader)null);
		floor.AddComponent<ProximityWipe>();
		floor.AddComponent<ProximityFader>();
		var flash = new GameObject("Flash").MakePrefab();
		flash.AddComponent<ProximityTarget>();
		flash.AddComponent<ProximityFlash>().FinalRadius = 0;
		var crystals = new[] { new Vector2(-3, 2), new Vector2(3, -2) }.Select(p => {
			var crystal = Obj("Crystal", null, p.x, p.y);
			crystal.AddComponent<CircleCollider2D>().radius = 0.6f;
			Sprite(crystal);
			crystal.AddComponent<OnCollideWithBallSound>().Sound = "CrystalChime";
			crystal.AddComponent<OnCollideWithBallProximityFlash>().FlashPrefab = flash;
			return crystal.transform;
		}).ToArray();

		var wave = Obj("Wave").AddComponent<WaveEffect>();
		wave.WaveHead = Obj("Head", wave.gameObject);
		wave.WaveHeadSprite = Sprite(wave.WaveHead);
		wave.WaveHeadAnimator = Animate(wave.WaveHead, Clip("WaveHead", 1), Clip("WaveDie", 0.5f));
		wave.HeadAnimation = "WaveHead";
		wave.HeadDieAnimation = "WaveDie";
		wave.WaveTrail = Obj("Trail", wave.gameObject, crystals[1].position.x, crystals[1].position.y);
		Sprite(wave.WaveTrail);
		wave.WaveHeadTarget = crystals[0];

		var music = GameObject.Find("Music");
		var final = music.AddComponent<AudioSource>();
		final.clip = new AudioClip("FinalMusic", 60);
		var timer = music.AddComponent<MusicAtTimeRemaining>();
		timer.StartMusic = music.GetComponent<AudioSource>();
		timer.FinalMusic = final;
		timer.TimeRemainingToPlayFinalMusic = 30;
	}
}
