using System;
using Mirror;
using Spine.Unity;
using UnityEngine;
using static Make;

// The special moves: each character's player prefab carries one special-move component, with the prefabs it makes
// and, for the Spine characters, the skeleton data whose "Special" animation holds the events the move waits for.
public static class Specials
{
	// Unity's layer for what must not touch players for a moment: new fires and new rock blocks.
	public const int TemporaryLayer = 29;

	public static readonly string[] Sounds = { "Afterburner", "BlackHole", "RockBlocks", "CrystalFire", "SoulStrike", "SoulStrikeHit", "OrbCollect" };

	static GameObject orb;

	// A level's part: Unity's layer settings (the temporary layer passes through players, AI zones and itself) and
	// the overlay that the Spine characters open a colour hole in during their turbo.
	public static void Scene()
	{
		LayerMask.SetLayerName(TemporaryLayer, "Temporary");
		foreach (var other in new[] { 0, Arena.AILayer, TemporaryLayer }) Physics2D.IgnoreLayerCollision(TemporaryLayer, other);
		if (UnityEngine.Object.FindObjectOfType<ColorHoleManager>()) return;
		var overlay = Obj("ColorHoleManager");
		overlay.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		overlay.AddComponent<ColorHoleManager>();
	}

	// What a puck carries for the specials: the black hole's pull, the soul strike's spirit, the damager that breaks blocks.
	public static void Ball(GameObject ball)
	{
		ball.AddComponent<SMBlackHoleVulnerable>();
		ball.GetComponent<global::Ball>().SoulStrikePrefab = Spirit();
		var damager = ball.transform.Find("Damager").gameObject;
		if (!damager.GetComponent<HurtBreakablesOnTrigger>()) damager.AddComponent<HurtBreakablesOnTrigger>();
	}

	// The special move of the character on its player prefab.
	public static void Add(GameObject player, CharacterPack pack)
	{
		switch (pack.Name)
		{
			case "Heero":
				var burner = player.AddComponent<SMAfterburner>();
				burner.AfterburnerEffect = Effect("AfterburnerEffect");
				burner.ActivatedSound = "Afterburner";
				break;
			case "Nebula":
				var fire = player.AddComponent<SMCrystalFire>();
				fire.CrystalFirePrefab = Fire();
				fire.FireTemporaryLayer = 1 << TemporaryLayer;
				fire.ActivatedSound = "CrystalFire";
				break;
			case "Gol'em":
				Spine(player, pack, new Spine.Animation("Special", 1,
					new Spine.Event(0.1f, "GolemTurboAura") { Int = 30 },
					new Spine.Event(0.5f, "RockBurn"),
					new Spine.Event(0.5f, "ScreenShake") { Int = 8, Float = 0.4f }));
				var blocker = player.AddComponent<SMBlocker>();
				blocker.BlockPrefab = Block();
				blocker.BlockTemporaryLayer = 1 << TemporaryLayer;
				blocker.BlockCenterOffset = new Vector2(0, 2);
				blocker.BlockCirclecastRadius = 0.4f;
				blocker.BlockCirclecastLayers = 1 | 1 << Arena.WallLayer;
				blocker.BlockIndicatorPrefab = new GameObject("RockIndicator").MakePrefab();
				Animate(blocker.BlockIndicatorPrefab, Clip("RockIndicator", 0.5f));
				Sprite(blocker.BlockIndicatorPrefab);
				for (var i = 0; i < 4; i++)
				{
					blocker.BlockRockSprites[i] = Art("Rock" + (i + 1));
					blocker.BlockRockSpritesDamaged[i] = Art("Rock" + (i + 1) + "Damaged");
				}
				blocker.GolemAuraPrefab = Effect("GolemAura");
				blocker.ActivatedSound = "RockBlocks";
				break;
			case "Android":
				Spine(player, pack, new Spine.Animation("Special", 1.2f,
					new Spine.Event(0.1f, "EnergyStrands") { Int = 20 },
					new Spine.Event(0.3f, "LightningBall") { Int = 20 },
					new Spine.Event(0.5f, "BlackHole"),
					new Spine.Event(0.5f, "ScreenShake") { Int = 10, Float = 0.3f }));
				var hole = player.AddComponent<SMBlackHole>();
				hole.BlackHolePrefab = BlackHole();
				hole.GravityAttraction = new AnimationCurve(new Keyframe(0, 40), new Keyframe(6, 15), new Keyframe(12, 0));
				hole.DurationMax = 5;
				hole.EnergyStrandsPrefab = Effect("EnergyStrands");
				hole.LightningPrefab = Effect("Lightning");
				hole.ActivatedSound = "BlackHole";
				break;
			case "TeeVee":
				player.AddComponent<SMDefenseBreaker>();
				break;
			case "Fey":
				Spine(player, pack, new Spine.Animation("Special", 1, new Spine.Event(0.2f, "SoulEnergy") { Int = 20 }));
				var soul = player.AddComponent<SMSoulStrike>();
				soul.SoulEnergyPrefab = Effect("SoulEnergy");
				soul.SoulFlamePrefab = new GameObject("SoulFlame").MakePrefab();
				Sprite(soul.SoulFlamePrefab);
				Obj("Spring", soul.SoulFlamePrefab).AddComponent<SpringJoint2D>();
				soul.ActivatedSound = "SoulStrike";
				break;
			case "Cupcake":
				player.AddComponent<SMGrapplingHook>();
				break;
			case "Gort":
				player.AddComponent<SMDefenseRestore>();
				break;
		}
	}

	// A Spine character: the skeleton per facing, and the turbo's data with its "Special" animation and events.
	static void Spine(GameObject player, CharacterPack pack, Spine.Animation special)
	{
		var spine = player.AddComponent<AnimationsSpine>();
		SkeletonDataAsset Data(string facing) => Skeleton(pack.Name + " " + facing,
			new Spine.Animation("Idle", 1), new Spine.Animation("Run", 0.6f), new Spine.Animation("Hit1", 0.4f), new Spine.Animation("Special", 1));
		spine.UpAnimation = Data("Up");
		spine.DownAnimation = Data("Down");
		spine.SideAnimation = Data("Side");
		spine.TurboAnimationData = Skeleton(pack.Name + " Turbo", new Spine.Animation("Idle", 1), special);
		spine.TurboAnimationName = "Special";
		var skeleton = Obj("Skeleton", player);
		skeleton.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		skeleton.AddComponent<SkeletonAnimation>().skeletonDataAsset = spine.DownAnimation;
	}

	static SkeletonDataAsset Skeleton(string name, params Spine.Animation[] animations)
	{
		var asset = new SkeletonDataAsset { name = name };
		asset.skeletonData.Animations.AddRange(animations);
		return asset;
	}

	static GameObject Effect(string name)
	{
		var effect = new GameObject(name).MakePrefab();
		effect.AddComponent<ParticleSystem>();
		return effect;
	}

	static GameObject Network(string name, int id)
	{
		var go = new GameObject(name).MakePrefab();
		go.AddComponent<NetworkIdentity>().assetId = new Guid("0b0a11ed-0000-4000-8000-00000000020" + id);
		return go;
	}

	static GameObject Fire()
	{
		var fire = Network("CrystalFire", 1);
		var body = fire.AddComponent<Rigidbody2D>();
		body.mass = 0.01f;
		fire.AddComponent<CircleCollider2D>().radius = 0.2f;
		Sprite(fire);
		fire.AddComponent<DieOnCollision>();
		var particles = Effect("CrystalFireParticles");
		particles.AddComponent<MatchTransform>();
		fire.AddComponent<CrystalFire>().ParticlesPrefab = particles;
		return fire;
	}

	static GameObject Block()
	{
		var block = Network("RockBlock", 2);
		block.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
		Sprite(block);
		block.AddComponent<AnimationUtilities>();
		block.AddComponent<Breakable>();
		block.AddComponent<SpecialOrbEmitter>().SpecialOrbPrefab = OrbPrefab();
		Animate(Obj("SpawnAnim", block), Clip("Rock1", 0.3f), Clip("Rock2", 0.3f), Clip("Rock3", 0.3f), Clip("Rock4", 0.3f));
		return block;
	}

	static GameObject BlackHole()
	{
		var hole = Network("BlackHole", 3);
		Animate(hole, Clip("BlackHole", 5));
		Sprite(hole);
		return hole;
	}

	// The spirit that carries a soul-struck puck, with its streak.
	static GameObject Spirit()
	{
		var spirit = Network("SoulStrikeSpirit", 4);
		Animate(spirit, Clip("SpiritIdle", 1), Clip("SpiritIntro", 0.3f), Clip("SpiritOutro", 0.3f));
		foreach (var art in new[] { "SpiritAdditive", "SpiritAlphaHigh", "SpiritAlphaLow" }) Sprite(Obj(art, spirit));
		var s = spirit.AddComponent<SoulStrikeSpirit>();
		s.StreakPrefab = new GameObject("Streak").MakePrefab();
		Sprite(s.StreakPrefab);
		s.RaycastMask = 1 | 1 << Arena.WallLayer;
		s.FreezeTimescale = new AnimationCurve(new Keyframe(0, 0.05f), new Keyframe(0.8f, 0.05f), new Keyframe(1, 1));
		s.OnActivateSound = "SoulStrikeHit";
		return spirit;
	}

	// The orb that obstacles emit: it drifts to charging rackets and gives one energy to the player it touches.
	public static GameObject OrbPrefab()
	{
		if (orb) return orb;
		orb = new GameObject("SpecialOrb").MakePrefab();
		orb.AddComponent<Rigidbody2D>();
		var trigger = orb.AddComponent<CircleCollider2D>();
		trigger.radius = 0.2f;
		trigger.isTrigger = true;
		Sprite(orb);
		Obj("Particles", orb).AddComponent<ParticleSystem>();
		var o = orb.AddComponent<SpecialOrb>();
		o.ChargeAttraction = new AnimationCurve(new Keyframe(0, 30), new Keyframe(8, 10), new Keyframe(16, 0));
		o.CollectSound = "OrbCollect";
		return orb;
	}
}
