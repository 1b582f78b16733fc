using System.Linq;
using UnityEngine;
using Xunit;

public class ObstacleTests
{
	static BallManager balls => Object.FindObjectOfType<BallManager>();

	// The level's match just after kickoff, its puck stopped at the place given.
	static Ball Match(string level, float x = 0, float y = 0, float wait = 0)
	{
		Game.Boot(level);
		var started = false;
		ScoreManager seen = null;
		while (!started)
		{
			var manager = Object.FindObjectOfType<ScoreManager>();
			if (manager != seen) (seen = manager).OnStartGame += () => started = true;
			Engine.Frame();
		}
		Engine.Run(0.1f + wait);
		AudioSource.TakeStarted();
		var ball = balls.Balls.Single();
		ball.ResetAtPosition(new Vector3(x, y), false);
		return ball;
	}

	static T At<T>(float x, float y) where T : Component
		=> Object.FindObjectsOfType<T>().OrderBy(c => ((Vector2)c.transform.position - new Vector2(x, y)).magnitude).First();

	static float Angle(Vector2 v) => Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;

	// Junk heaps rise (solid, in the depth order) and sink (behind everything) in turn, with their sounds and orbs.
	[Fact]
	public void JunkRisesAndSinks()
	{
		Match("Junk3Crosshair", 0, 2);
		var heap = At<JunkObstacle>(-3.5f, -2.5f).GetComponent<Collider2D>();
		var pile = At<JunkObstacleSimple>(3.5f, -2.5f);
		bool heapOn = false, heapOff = false, pileOn = false;
		for (var i = 0; i < 300; i++)
		{
			Engine.Frame();
			heapOn |= heap.enabled;
			heapOff |= !heap.enabled;
			Assert.True(heap.enabled == heap.transform.position.z < 10);
			pileOn |= pile.GetComponent<Collider2D>().enabled && pile.GetComponent<SpriteRenderer>().sprite.name == "JunkPileOn";
		}
		Assert.True(heapOn && heapOff && pileOn);
		var sounds = AudioSource.TakeStarted();
		Assert.Contains("JunkOn", sounds);
		Assert.Contains("JunkOff", sounds);
		Assert.NotEmpty(Object.FindObjectsOfType<SpecialOrb>());
		Assert.Equal(20, GameObject.Find("Floor").transform.position.z);
	}

	// A steam jet turns a puck in its blast along the jet and speeds it up; the wind zone changes a player's
	// acceleration while inside.
	[Fact]
	public void SteamJetBlastsThePuck()
	{
		var ball = Match("Fire2IntoTheWind", -4.5f, 2.5f);
		var jet = At<SteamJet>(-3, 4);
		Engine.Run(0.1f);
		jet.FireJet();
		ball.SetDirectionVector(new Vector2(1, 0));
		Engine.Run(0.4f);
		Assert.Equal(3, ball.ExtraSpeed, 1);
		Assert.InRange(Angle(ball.Rigidbody.velocity), -90 - 16, -90 + 16);
		Assert.Contains("Steam", AudioSource.TakeStarted());

		var player = Object.FindObjectsOfType<Player>().First(p => p.transform.position.x > 3);
		Assert.Equal((12f, 1f), (player.Acceleration, player.Deceleration));
	}

	// A portal pair sends the puck on from the other portal after the delay: the same way (None), along the
	// destination's up (MiniGolf, B turned 90°: left), or mirrored (RelativeReflection: 90° + (0° − 30°) = 60°).
	[Theory]
	[InlineData(2.5f, 30)]
	[InlineData(0, 180)]
	[InlineData(-2.5f, 60)]
	public void TeleporterAngleModes(float y, float expected)
	{
		var ball = Match("Space3Hexaport", -5, y - 0.58f);
		ball.SetDirectionRadians(30 * Mathf.Deg2Rad);
		Engine.Run(0.35f);
		Assert.False(ball.CanMakeGoal);
		var sent = balls.Balls.Single(b => b != ball && b.gameObject.activeSelf);
		Assert.Equal(new Vector2(4, y), sent.Rigidbody.position);
		Engine.Run(0.45f);
		Assert.False(ball.gameObject.activeSelf);
		Assert.Equal(expected, Mathf.Repeat(Angle(sent.Rigidbody.velocity), 360), 1);
		Assert.Contains("Teleport", AudioSource.TakeStarted());
		Assert.Contains(Object.FindObjectsOfType<SpecialOrb>(), o => ((Vector2)o.transform.position - new Vector2(4, y)).magnitude < 1.5f);
	}

	// Bumper and spinner: the bumper pushes the puck out from its centre, faster; the spinner below catches it (its
	// collision raised as an event), holds it a second, then spits it out 1.5 away with 20 extra speed. The elbow
	// zone turns a puck that stays 2 s in it upward.
	[Fact]
	public void BumperSpinnerAndPushZone()
	{
		var ball = Match("Japan4BumperCore", -3.5f, 1.9f);
		var spinner = At<Spinner>(-3.5f, 0);
		var hits = 0;
		spinner.GetComponent<EventOnCollision>().OnCollisionEnter += c => hits++;
		ball.SetDirectionVector(new Vector2(1, 0));
		Engine.Run(0.1f);
		Assert.True(ball.Rigidbody.velocity.y < 0 && ball.ExtraSpeed > 1);
		Engine.Run(0.3f);
		Assert.Equal(1, hits);
		Assert.Same(ball.gameObject, spinner.OccupiedWith);
		while (spinner.OccupiedWith) Engine.Frame();
		Assert.InRange(((Vector2)ball.transform.position - new Vector2(-3.5f, 0)).magnitude, 1.4f, 2);
		Assert.True(ball.ExtraSpeed >= 20);

		ball = Match("Japan3Elbow", -6, -3.5f);
		ball.SetDirectionVector(new Vector2(1, 0));
		Engine.Run(1.8f);
		Assert.Equal(0, ball.Rigidbody.velocity.y, 2);
		Engine.Run(0.4f);
		Assert.Equal(90, Angle(ball.Rigidbody.velocity), 1);
	}

	// A full-charge racket shot at the peg gate's middle peg: the puck's damager grows to break what it hits next.
	static void Shot(Ball ball)
	{
		ball.ResetAtPosition(new Vector3(-2.5f, 0), false);
		ball.NetworkDamagerRadiusMultiplier = 2.66f;
		ball.SetDirectionVector(new Vector2(-1, 0));
		Engine.Run(0.6f);
	}

	// Pegs take two shots to break (cracked after one); a goal's reset brings back a cracked peg, a broken one
	// teleports back on its own after six seconds and the reload delays.
	[Fact]
	public void BreakablePegs()
	{
		var ball = Match("Crystal2GateHouse", -2.5f, 0, 3);
		var peg = At<PegLoader>(-4.5f, 0).peg;
		Assert.Equal(2, peg.CurrentHealth);
		Shot(ball);
		Assert.Equal(1, peg.CurrentHealth);
		Assert.Equal("PegCracked", peg.GetComponent<SpriteRenderer>().sprite.name);

		ball.ResetAtPosition(new Vector3(-7, 0), false);
		ball.SetDirectionVector(new Vector2(-1, 0));
		Engine.Run(2.5f + 0.5f + 2.5f + 0.2f);
		Assert.Equal(2, peg.CurrentHealth);
		Assert.True(peg.gameObject.activeSelf);

		Shot(ball);
		Shot(ball);
		Assert.Equal(0, peg.CurrentHealth);
		Assert.False(peg.gameObject.activeSelf);
		Assert.NotEmpty(Object.FindObjectsOfType<SpecialOrb>());
		Engine.Run(6 + 0.5f + 2.5f + 0.2f);
		Assert.Equal(2, peg.CurrentHealth);
		Assert.True(peg.gameObject.activeSelf);
	}

	// A crystal hit chimes instead of the bounce, flashes where it was hit (a light for the floor); the puck stretches
	// along its way; the wave's head sits on its target.
	[Fact]
	public void CrystalEffects()
	{
		var ball = Match("Crystal4ShimmeringGarden", -3, 0.5f);
		ball.SetDirectionVector(new Vector2(0, 1));
		Engine.Run(0.3f);
		var sounds = AudioSource.TakeStarted();
		Assert.Contains("CrystalChime", sounds);
		Assert.DoesNotContain("PuckBounce", sounds);
		var flash = Object.FindObjectsOfType<ProximityFlash>().Single();
		Assert.InRange(flash.transform.position.y, 1, 1.6f);
		Assert.True(flash.GetComponent<ProximityTarget>().Radius > 0);

		ball.SetDirectionVector(new Vector2(1, 0));
		Engine.Run(0.5f);
		var quad = ball.GetComponentInChildren<MeshFilter>().mesh.vertices;
		Assert.True(quad[1].x - quad[0].x > 1.05f && quad[0].y - quad[3].y < 0.95f);
		Assert.Equal((Vector2)At<OnCollideWithBallSound>(-3, 2).transform.position, (Vector2)GameObject.Find("Wave/Head").transform.position);
	}

	// The camera zooms on the waiting puck in the countdown (players off camera get their icon), frames its targets
	// once the puck is served; a racket hit speeds the puck up, a second one in a row (a volley) more, a bounce ends
	// the volley; the base speed grows with time and a second puck joins at 20 s, not before.
	[Fact]
	public void EscalatorsAndCamera()
	{
		Game.Boot("Space2Stacked");
		BELTETRACamera camera;
		while ((camera = Object.FindObjectOfType<BELTETRACamera>()).Mode != ZoomMode.FocusTarget) Engine.Frame();
		Engine.Run(0.9f);
		Assert.InRange(camera.GetComponent<Camera>().orthographicSize, 3, 3.5f);
		Assert.Contains(camera.GetComponentsInChildren<SpriteRenderer>(), r => r.name == "TrackingIcon(Clone)");

		var ball = Match("Space2Stacked", -2, 0);
		camera = Object.FindObjectOfType<BELTETRACamera>();
		Assert.Equal(ZoomMode.CameraTarget, camera.Mode);
		Engine.Run(1);
		Assert.InRange(camera.GetComponent<Camera>().orthographicSize, 4, 5);

		// Hit up and down the middle, the puck bounces between the top and bottom walls, clear of the goals.
		var player = Object.FindObjectOfType<Player>().gameObject;
		var speed = ball.CurrentBaseSpeed;
		ball.FireOnBallHit(player, ball.Rigidbody.position, Mathf.PI / 2);
		ball.FireOnBallHit(player, ball.Rigidbody.position, Mathf.PI / 2);
		Assert.Equal(speed + 1, ball.CurrentBaseSpeed, 1);
		Assert.Equal(2, ball.ExtraSpeed2, 3);
		Engine.Run(3);
		Assert.Equal(0, ball.ExtraSpeed2);
		Assert.True(ball.CurrentBaseSpeed > speed + 1);

		Engine.Run(15);
		Assert.Single(balls.Balls);
		Engine.Run(1.2f);
		Assert.Equal(2, balls.Balls.Count);
		var escalator = Object.FindObjectOfType<IntensityEscalatorBallSpeed>();
		var bonus = escalator.ExtraMinBallSpeedOverTime.Evaluate(escalator.TimeSinceGameStart);
		Assert.Equal(balls.Balls[1].MinBaseSpeed + bonus, balls.Balls[1].CurrentBaseSpeed, 2);
	}

	// An AI's clear straight path is taken as it is; a decoration with no delay set animates at once.
	[Fact]
	public void ClearPathAndNoDelay()
	{
		Game.Boot("Japan2SnakeEyes");
		Engine.Run(1);
		Assert.Equal(new Vector2(1, 0), Navigation.GetDir(null, new Vector2(-3, 3), new Vector2(3, 3), new Vector2(0.5f, 0.5f), 0.25f, 0));
		var skeleton = new GameObject("Decoration").AddComponent<Spine.Unity.SkeletonAnimation>();
		skeleton.gameObject.AddComponent<SpineAnimationDelay>();
		Engine.Run(0.5f);
		Assert.Equal(1, skeleton.timeScale);
	}

	static AudioInstance[] Playing(string clip) => Object.FindObjectsOfType<AudioInstance>().Where(i => i.CurrentAudioClip?.name == clip).ToArray();

	// G15: a level's music plays from its load, as Unity's Play On Awake does;
	// sounds play by id from their blank clips (an unknown id plays nothing); a named loop outlasts its clip
	// until stopped by name; instant and full pauses; a time-scaled sound's pitch follows a time-scale request;
	// many of one clip share the maximum volume and get pan zones (two sounds the two middle ones); the music
	// intensifies once with a jingle and turns final at its time remaining, fading across.
	[Fact]
	public void Audio()
	{
		Match("Japan2SnakeEyes");
		Assert.True(GameObject.Find("Music").GetComponent<AudioSource>().isPlaying);
		Match("Crystal4ShimmeringGarden");
		var audio = Object.FindObjectOfType<AudioManager>();
		audio.Play("Goal");
		audio.Play("NoSuchSound");
		audio.PlayLoop("Charging", "charge");
		Engine.Frame();
		Assert.Equal(new[] { "Goal", "Charging" }, AudioSource.TakeStarted());
		Engine.Run(1.5f);
		Assert.True(Playing("Charging").Single().audio.isPlaying);
		audio.StopInstance("charge");
		Engine.Frame();
		Assert.Empty(Playing("Charging"));

		audio.Play("Swing", duration: 10, isTimeScaled: true);
		Engine.Run(0.1f);
		var swing = Playing("Swing").Single();
		audio.InstantPause();
		Assert.False(swing.audio.isPlaying);
		audio.InstantUnpause();
		Assert.True(swing.audio.isPlaying);
		audio.FullPauseRequests.Add(audio);
		Engine.Frame();
		Assert.False(swing.audio.isPlaying);
		audio.FullPauseRequests.Clear();
		Engine.Frame();
		Assert.True(swing.audio.isPlaying);
		Object.FindObjectOfType<TimeManager>().TimescaleRequests.Add(audio, 0.5f, 0);
		Engine.Run(0.1f);
		Assert.Equal(0.5f, swing.audio.pitch, 3);
		Object.FindObjectOfType<TimeManager>().TimescaleRequests.Remove(audio);

		audio.Play("Hit");
		audio.Play("Hit");
		Engine.Run(0.1f);
		Assert.All(Playing("Hit"), i => Assert.Equal(0.2f, Mathf.Abs(i.audio.panStereo), 3));
		Engine.Run(0.5f);
		for (var i = 0; i < 10; i++) audio.Play("Hit", volume: 1, duration: 5);
		Engine.Run(0.1f);
		Assert.Equal(10, Playing("Hit").Length);
		Assert.All(Playing("Hit"), i => Assert.Equal(0.5f, i.audio.volume, 3));
		Assert.All(Playing("Hit"), i => Assert.NotEqual(0, i.audio.panStereo));

		var music = GameObject.Find("Music").GetComponents<AudioSource>();
		Assert.Equal("LevelMusic", music[0].clip.name);
		Object.FindObjectOfType<IntensifyMusic>().Intensify();
		Engine.Run(2.1f);
		Assert.Equal(new[] { "IntensifyJingle", "IntenseMusic" }, AudioSource.TakeStarted().Where(n => n.StartsWith("Intens")));
		Object.FindObjectOfType<IntensifyMusic>().Intensify();
		Engine.Run(0.1f);
		Assert.DoesNotContain("IntensifyJingle", AudioSource.TakeStarted());
		Object.FindObjectOfType<MusicAtTimeRemaining>().TimeRemaining = 31;
		Engine.Run(1.2f);
		Assert.True(music[1].isPlaying);
		Assert.InRange(music[0].volume, 0.1f, 0.9f);
		Engine.Run(1.5f);
		Assert.Equal((0f, 1f), (music[0].volume, music[1].volume));
	}
}
