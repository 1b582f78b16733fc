/*
 * Plays each character's special through real matches: a level is booted, characters are assigned
 * to the packs, the game runs to kickoff, then energy is topped up and Action2 pressed. The
 * helpers look up players, the puck, cut-ins and playing sounds afresh on each read, so they
 * always reflect the current scene. The puck starts held by a 60 s freeze timer, which tests zero
 * when they need it to move.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// G6: the special meter and each character's special move, in a match started in a level through the start.
public class SpecialTests
{
	/// <summary>
	/// Finds by Id, not by list position, so the order of players in the scene does not matter.
	/// </summary>
	static Player P(int id) => Player.AllInCurrentScene.First(p => p.Id == id);
	static Ball Puck => Manager<BallManager>.Inst.Balls[0];
	/// <summary>
	/// An active special shows one cut-in; zero means no special is running.
	/// </summary>
	static int CutIns => CutIn.AllInCurrentScene.Count(c => c.gameObject.activeSelf);
	/// <summary>
	/// Counts instances still playing the clip, unlike AudioSource.TakeStarted, which lists starts.
	/// </summary>
	static int Playing(string sound) => Object.FindObjectsOfType<AudioInstance>().Count(i => i.CurrentAudioClip?.name == sound && i.audio.isPlaying);

	// A match in the level with these characters for players 1 (WASD, Action2 LeftControl) and 2 (IJKL), run to
	// kickoff; a puck that must not score meanwhile is held still by its own freeze timer.
	static void Match(string level, bool holdPuck, params string[] characters)
	{
		Game.Boot(level);
		// Pack i gets characters[i], so the first name is player 1's character.
		for (var i = 0; i < characters.Length; i++) Manager<PlayerManager>.Inst.PlayerPacks[i].Character = characters[i];
		Engine.Run(2.4f);
		// 60 s outlasts any test here, so the puck cannot drift into a goal unless a test clears
		// the timer.
		if (holdPuck) Puck.NetworkFreezeTimer = 60;
	}

	static void Special(KeyCode action2 = KeyCode.LeftControl, int player = 1, float thenRun = 0.2f)
	{
		// Five fills the meter: the meter test shows 4 + 3 ending at 5.
		P(player).AddSpecialEnergy(5);
		Game.Press(action2, thenRun);
	}

	static void Place(Component c, float x, float y)
	{
		c.transform.position = new Vector3(x, y);
		// Zeroing velocity stops the moved body from carrying earlier motion into the new place.
		c.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
	}

	// The puck enters goal 2's trigger.
	static void Score()
	{
		// 0.3 inside the right edge lands in goal 2's trigger; 0.1 s lets the goal register.
		Place(Puck, Arena.Width - 0.3f, 0);
		Engine.Run(0.1f);
	}

	[Fact]
	public void AfterburnerMakesThePlayerFasterWithHarderHitsAndABiggerRacketForItsDuration()
	{
		Match("Plain2", true, "Heero", "Nebula");
		var p = P(1);
		var racket = p.GetComponentInChildren<Racket>();
		var hitbox = racket.GetComponent<BoxCollider2D>();
		float speed = p.Speed, knockback = racket.PlayerKnockbackOnHit;
		Special();
		// Activation spends the whole meter.
		Assert.Equal(0, p.SpecialEnergy);
		Assert.Equal(1, CutIns);
		Assert.Contains("Turbo", AudioSource.TakeStarted());
		Assert.Equal(1, Playing("Afterburner"));
		Assert.Equal(14, p.Speed);
		Assert.Equal(25, racket.PlayerKnockbackOnHit);
		Assert.Equal(new Vector2(1.86f, 1.78f), hitbox.size);
		Assert.False(p.ChargeRacket.CanSwing);

		// Six seconds outlast the afterburner, so speed, knockback, hitbox and swinging return to
		// their earlier values.
		Engine.Run(6);
		Assert.Equal(0, CutIns);
		Assert.Equal(speed, p.Speed);
		Assert.Equal(knockback, racket.PlayerKnockbackOnHit);
		Assert.Equal(new Vector2(1.4f, 1), hitbox.size);
		Assert.True(p.ChargeRacket.CanSwing);
		Assert.Equal(0, Playing("Afterburner"));
	}

	// Thrown with no direction held, the fan centres on up: fires at 22.5, 67.5, 112.5 and 157.5 degrees.
	[Fact]
	public void CrystalFireFreezesThePlayersAndPucksItHitsUntilMashedOrAGoal()
	{
		Match("Plain2", true, "Nebula", "Heero");
		Place(P(1), -6, -2);
		Place(P(2), -1.4f, -0.1f);
		Puck.NetworkFreezeTimer = 0;
		Place(Puck, -4.3f, 2.2f);
		var log = new System.IO.StringWriter();
		var console = System.Console.Out;
		// Console output is captured only during the throw and restored before any assert, so a
		// failure still prints normally.
		System.Console.SetOut(log);
		Special(thenRun: 2);
		System.Console.SetOut(console);
		// The pool sends its fires OnObtain and OnRelease, which need no receiver.
		Assert.DoesNotContain("has no receiver", log.ToString());
		// The thrower is never frozen by its own fire.
		Assert.Equal(0, P(1).FreezeTimer);
		Assert.InRange(P(2).FreezeTimer, 2.5f, 4);
		Assert.InRange(Puck.FreezeTimer, 4.5f, 6);
		Assert.True(P(2).transform.Find("Frozen").gameObject.activeSelf);

		var frozen = P(2).FreezeTimer;
		// Ten presses take about half a second plus ten frames, yet the timer drops 1.2 to 2 s, so
		// mashing shortens the freeze beyond the time that passes.
		for (var i = 0; i < 10; i++) Game.Press(KeyCode.U, 0.05f);
		Assert.InRange(frozen - P(2).FreezeTimer, 1.2f, 2);

		// The goal clears both freezes at once.
		Score();
		Assert.Equal(0, P(2).FreezeTimer);
		Assert.Equal(0, Puck.FreezeTimer);
	}

	[Fact]
	public void BlackHolePullsThePuckTowardsItForItsDuration()
	{
		Match("Plain2", true, "Android", "Heero");
		Special(thenRun: 2);
		// Found among the network-spawned objects by its name prefix.
		var spawned = Mirror.NetworkIdentity.spawned.Values.First(n => n.name.StartsWith("BlackHole"));
		Assert.True(spawned.gameObject.activeSelf);
		Assert.True(((Vector2)(P(1).transform.position - spawned.transform.position)).magnitude < 0.01f);
		Puck.NetworkFreezeTimer = 0;
		// Four units to the right of the hole, so a pull shows as negative x velocity.
		Place(Puck, spawned.transform.position.x + 4, spawned.transform.position.y);
		Engine.Run(0.1f);
		Assert.True(Puck.Rigidbody.velocity.x < 0, "the puck at rest moves to the hole");
		Assert.Equal(1, Playing("BlackHole"));

		// Five more seconds outlast its duration: the hole deactivates and its sound stops.
		Engine.Run(5);
		Assert.False(spawned.gameObject.activeSelf);
		Assert.Equal(0, P(1).GetComponent<SMBlackHole>().DurationRemaining);
		Assert.Equal(0, Playing("BlackHole"));
	}

	// A Spine character set with no turbo animation keeps its skeleton through the turbo.
	[Fact]
	public void ATurboWithNoAnimationKeepsTheSkeleton()
	{
		Match("Plain2", true, "Android", "Heero");
		P(1).GetComponent<AnimationsSpine>().TurboAnimationName = "";
		var skeleton = P(1).GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
		Special(thenRun: 3);
		// The skeleton data stays the side animation set after the turbo ends.
		Assert.Equal(P(1).GetComponent<AnimationsSpine>().SideAnimation, skeleton.skeletonDataAsset);
	}

	[Fact]
	public void BlockerRaisesAimedRocksThatPucksBreakAndAGoalClears()
	{
		Match("Plain2", true, "Gol'em", "Heero");
		Special(thenRun: 0.1f);
		// The special first aims; the rocks only appear after the 1.5 s run.
		Assert.True(P(1).GetComponent<SMBlocker>().Aiming);
		Engine.Run(1.5f);
		var blocks = Object.FindObjectsOfType<Breakable>();
		Assert.Equal(5, blocks.Length);
		Assert.All(blocks, b => Assert.True(b.CurrentHealth == 2 && b.transform.position.y > P(1).transform.position.y + 1));

		var block = blocks[0];
		Puck.NetworkFreezeTimer = 0;
		Place(Puck, block.transform.position.x, block.transform.position.y - 2);
		Puck.Rigidbody.velocity = new Vector2(0, 5);
		// With multiplier 1, the hit takes exactly one of the rock's two health.
		Puck.DamagerRadiusMultiplier = 1;
		Engine.Run(0.6f);
		Assert.Equal(1, block.CurrentHealth);

		Score();
		// The extra frame lets the goal's reset remove every rock.
		Engine.Run(0.1f);
		Assert.Empty(Object.FindObjectsOfType<Breakable>());
	}

	[Fact]
	public void DefenseBreakerBreaksEveryBreakableAndDefenseRestoreBringsTheOriginalsBack()
	{
		Match("Crystal2GateHouse", true, "TeeVee", "Gort");
		// The further 4 s lets the level's six pegs load before they are counted.
		Engine.Run(4);
		var pegs = Object.FindObjectsOfType<Breakable>();
		Assert.Equal(6, pegs.Length);
		Special();
		Assert.All(pegs, b => Assert.False(b.gameObject.activeSelf));
		// FindObjectsOfType skips inactive objects, so broken pegs no longer count.
		Assert.Empty(Object.FindObjectsOfType<Breakable>());

		// Player 2's Action2 is RightControl.
		Special(KeyCode.RightControl, 2);
		// The same peg objects return at full health, not new copies.
		Assert.All(pegs, b => Assert.True(b.gameObject.activeSelf && b.CurrentHealth == 2));
	}

	[Fact]
	public void SoulStrikeCarriesThePuckAtSpeedThroughFrozenTime()
	{
		Match("Plain2", true, "Fey", "Heero");
		var strike = P(1).GetComponent<SMSoulStrike>();
		Special(thenRun: 0.5f);
		// Arming waits: still unarmed at 0.5 s, armed by 2.5 s.
		Assert.False(strike.SoulStrikeOnHit);
		Engine.Run(2);
		Assert.True(strike.SoulStrikeOnHit);

		Puck.NetworkFreezeTimer = 0;
		// Placed 0.8 above player 1 so its Space swing meets the puck.
		Place(Puck, P(1).transform.position.x, P(1).transform.position.y + 0.8f);
		AudioSource.TakeStarted();
		Game.Press(KeyCode.Space, 0.5f);
		Assert.Equal(1, AudioSource.TakeStarted().Count(s => s == "SoulStrikeHit"));
		var spirit = Puck.SoulStrikeSpirit;
		Assert.True(spirit.SoulStrikeActive);
		Assert.False(strike.SoulStrikeOnHit);
		Assert.True(Time.timeScale < 0.1f);
		Assert.True(Puck.ExtraSpeed >= 30);
		Assert.True(P(2).TimeUnscaled && !P(1).TimeUnscaled);

		Engine.Run(2);
		Assert.False(spirit.SoulStrikeActive);
		Assert.Equal(1, Time.timeScale);
	}

	// Orbs drift to a charging racket and each gives one energy; Action2 needs full energy and no veto.
	[Fact]
	public void TheMeterFillsFromOrbsAndActivatesOnlyWhenFullAndNotVetoed()
	{
		Match("Plain2", true, "Cupcake", "Heero");
		var p = P(1);
		Input.SetKey(KeyCode.Space, true);
		// Four orbs spawn from the pool 3 to the right, at heights +2, +1, 0 and −1, while Space
		// is held to charge the racket they drift to.
		for (var i = 0; i < 4; i++) Specials.OrbPrefab().GetObjectPool().Obtain(p.transform.position + new Vector3(3, 2 - i));
		Engine.Run(1.5f);
		Input.SetKey(KeyCode.Space, false);
		Engine.Run(1);
		Assert.Equal(4, p.SpecialEnergy);
		Assert.Contains("OrbCollect", AudioSource.TakeStarted());

		// At 4 of 5 energy, Action2 does nothing.
		Game.Press(KeyCode.LeftControl);
		Assert.Equal(4, p.SpecialEnergy);
		Assert.Equal(0, CutIns);

		p.AddSpecialEnergy(3);
		Engine.Run(0.1f);
		Assert.Equal(5, p.SpecialEnergy);
		Assert.Contains("SpecialCharged", AudioSource.TakeStarted());
		// With activation vetoed, a full meter is kept and no cut-in shows.
		p.GetComponent<SMGrapplingHook>().CanActivateSpecial = false;
		Game.Press(KeyCode.LeftControl);
		Assert.Equal(5, p.SpecialEnergy);
		Assert.Equal(0, CutIns);

		p.GetComponent<SMGrapplingHook>().CanActivateSpecial = true;
		Game.Press(KeyCode.LeftControl);
		Assert.Equal(0, p.SpecialEnergy);
		Assert.Equal(1, CutIns);
	}

	// After a goal every player, full or empty, restarts with half the energy required, rounded up.
	[Fact]
	public void AfterAGoalEachPlayerHasHalfTheEnergyRequired()
	{
		Match("Plain2", true, "Heero", "Nebula");
		P(1).AddSpecialEnergy(5);
		Score();
		Engine.Run(4);
		// Half of 5 rounded up is 3, for the full player 1 and the empty player 2 alike.
		Assert.All(Player.AllInCurrentScene, p => Assert.Equal(3, p.SpecialEnergy));
	}
}
