/*
 * Runs a networked effect tied to one ball. While the effect is active, a racket redirecting the
 * ball draws a streak along the ball's path and drives the game timescale from a curve for a
 * freeze that gets shorter with each hit. Update finds the ball by its synced net id and
 * subscribes to its collide, redirect and reset events. FixedUpdate reacts when the synced active
 * flag flips, and LateUpdate keeps the spirit on the ball. Firing from a client is sent as a
 * command. On the server it is relayed by RPC and also run locally, and it starts a coroutine that
 * writes into the shared timescale request table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class SoulStrikeSpirit : NetworkBehaviour {
	public GameObject StreakPrefab;
	public LayerMask RaycastMask;
	[Range(0, 100)]
	public float RaycastDistance = 50;
	public float StreakZ = -5;
	[Range(0, 3)]
	public float StreakFadeInTime = 0.6f;
	/// <summary>
	/// This is a reused buffer for the circle cast, so at most 100 hits are seen.
	/// </summary>
	private readonly RaycastHit2D[] hits = new RaycastHit2D[100];

	[SyncVar]
	public uint TargetNetId;
	public uint NetworkTargetNetId { get => TargetNetId; set => TargetNetId = value; }
	public Ball Target;
	private Smooth.SmoothSyncMirror smoothSyncToUse;
	/// <summary>
	/// Holds the spirit's pose from before LateUpdate moves it onto the ball. It is sent along when
	/// the effect is disabled.
	/// </summary>
	private Vector3 prevPos;
	private float prevRot;

	[SyncVar]
	public bool SoulStrikeActive;
	/// <summary>
	/// Holds the active flag as it was at the end of the previous FixedUpdate, so on and off
	/// transitions can be detected.
	/// </summary>
	private bool prevSoulStrikeActive;
	private SpriteRenderer spiritAdditive;
	private float spiritAdditiveOriginalAlpha;
	private SpriteRenderer spiritAlphaHigh;
	private float spiritAlphaHighOriginalAlpha;
	private SpriteRenderer spiritAlphaLow;
	private float spiritAlphaLowOriginalAlpha;
	private SpriteRenderer streak;
	private float streakOriginalAlpha;
	[SyncVar]
	public Vector2 CurrentStreakStart;
	/// <summary>
	/// Real time of the last firing. The streak's fade-in is measured from this point.
	/// </summary>
	private float streakStartRealtime;
	[Range(0, 2)]
	public float FreezeEffectMax = 1f;
	[Range(0, 2)]
	public float FreezeEffectMin = 0.25f;
	[Range(0, 2)]
	public float FreezeEffectReductionStep = 0.25f;
	/// <summary>
	/// Freeze length for the next firing. Each racket hit while active lowers it by the reduction
	/// step, but not below the minimum, and it goes back to the maximum while the effect is off.
	/// With the defaults, hits give 0.75, 0.5, 0.25, then 0.25 again.
	/// </summary>
	[SyncVar, Range(0, 2)]
	public float CurrentFreezeEffectSeconds = 1f;
	public AnimationCurve FreezeTimescale;
	private float lastSoulStrikeFireTime;
	/// <summary>
	/// Set when the effect fires, and cleared in FixedUpdate once this object's timescale request
	/// reads at least 0.01.
	/// </summary>
	private bool waitingForReset;
	public string OnActivateSound;

	private Animator animator;
	private Player actingPlayer;

	private void Awake() {
		animator = GetComponent<Animator>();
		spiritAdditive = transform.Find("SpiritAdditive").GetComponent<SpriteRenderer>();
		spiritAdditiveOriginalAlpha = spiritAdditive.color.a;
		spiritAlphaHigh = transform.Find("SpiritAlphaHigh").GetComponent<SpriteRenderer>();
		spiritAlphaHighOriginalAlpha = spiritAlphaHigh.color.a;
		spiritAlphaLow = transform.Find("SpiritAlphaLow").GetComponent<SpriteRenderer>();
		spiritAlphaLowOriginalAlpha = spiritAlphaLow.color.a;

		streak = Instantiate(StreakPrefab, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
		streakOriginalAlpha = streak.color.a;
	}

	private Vector2 getBallDir() {
		if (!Target) return Vector2.zero;
		// When the rigidbody reports zero velocity, the last velocity received by smooth sync is
		// used instead.
		return Target.Rigidbody.velocity == Vector2.zero && smoothSyncToUse ? smoothSyncToUse.latestReceivedVelocity.to2() : Target.Rigidbody.velocity;
	}

	private void FixedUpdate() {
		var ballDir = getBallDir().normalized;
		// Holding the maximum while inactive means each new chain of hits starts from
		// FreezeEffectMax.
		if (!SoulStrikeActive) CurrentFreezeEffectSeconds = FreezeEffectMax;

		// reset timescale from soulstrike after the soulstriking player has hit the ball successfully
		if (waitingForReset && Manager<TimeManager>.Inst.TimescaleRequests.GetValue1OrDefault(this) >= 0.01f) {
			waitingForReset = false;
			foreach (Player player in Player.AllInCurrentScene) {
				if (player == actingPlayer) continue;
				// Resets the racket of every other player unless that player swung after the
				// firing or is still charging.
				if (player.ChargeRacket.LastSwingTime <= lastSoulStrikeFireTime && !player.ChargeRacket.Charging)
					player.ChargeRacket.Reset();
			}
		}

		// Collider and animation changes run only on the frame the flag flips, not on every frame
		// it is set.
		if (!prevSoulStrikeActive && SoulStrikeActive) {
			Target.Collider.EnableSoulStrike();
			Target.ExtraCollider.EnableSoulStrike();
			Target.ExtraCollider.enabled = true;
		} else if (prevSoulStrikeActive && !SoulStrikeActive) {
			Target.Collider.DisableSoulStrike();
			Target.ExtraCollider.DisableSoulStrike();
			Target.ExtraCollider.enabled = false;
		}

		if (!prevSoulStrikeActive && SoulStrikeActive) {
			animator.PlayFromBeginning("SpiritIntro");
		} else if (prevSoulStrikeActive && !SoulStrikeActive) {
			animator.PlayFromBeginning("SpiritOutro");
		}

		if (SoulStrikeActive) {
			// Casts a ball-sized circle along the ball's direction from the point where the effect
			// fired. The streak ends at the first hit that is not soul-strikable, or at
			// RaycastDistance if there is none.
			var from = CurrentStreakStart;
			var to = from + ballDir * RaycastDistance;
			var radius = Target.transform.localScale.x * Target.Collider.radius;
			var numHits = Physics2D.CircleCastNonAlloc(from, radius, ballDir, hits, RaycastDistance, RaycastMask);
			for (var i = 0; i < numHits; i++) {
				var hit = hits[i];
				if (!SMSoulStrikable.AllCollidersInCurrentScene.Contains(hit.collider)) {
					to = hit.point;
					break;
				}
			}

			var dir = to - from;
			streak.transform.position = to.to3(StreakZ);
			// The streak sits at the end point, turned 90 degrees from the direction angle, and
			// its Y size is set to the distance.
			streak.transform.rotation = Quaternion.Euler(0, 0, dir.angleDeg() - 90);
			streak.size = streak.size.withY(dir.magnitude);
			streak.gameObject.SetActive(true);
		} else {
			streak.gameObject.SetActive(false);
		}

		if (SoulStrikeActive) {
			Target.TrailParticlesOffFrames = 1;
		}

		prevSoulStrikeActive = SoulStrikeActive;
	}

	private void Update() {
		if (!Target) {
			// Resolved lazily because the ball may spawn after this object; the handlers below are
			// attached only on the first lookup that finds it.
			Target = Ball.AllInCurrentScene.Find(TargetNetId, (ball, id) => ball.netId == id);
			if (!Target) return;
			Target.SoulStrikeSpirit = this;
			smoothSyncToUse = Target.GetComponent<Smooth.SmoothSyncMirror>();
			// Any collision or reset ends the effect. A racket redirect while active shortens the
			// freeze and fires again, and any other redirect ends the effect.
			Target.OnBallCollide += (ball, collision) => DisableSoulStrike();
			Target.OnBallSetDirection += (ball, direction, racket) => {
				if (racket && SoulStrikeActive) {
					CurrentFreezeEffectSeconds = Mathf.Max(FreezeEffectMin, CurrentFreezeEffectSeconds - FreezeEffectReductionStep);
					FireSoulStrikeEffect(racket.Player);
				} else {
					DisableSoulStrike();
				}
			};
			Target.OnBallReset += ball => DisableSoulStrike();
		}
		
		// Alpha rises with the square root of elapsed real time over StreakFadeInTime, so a
		// quarter of the way in gives half the original alpha. Using real time keeps the fade
		// moving during a freeze.
		streak.color = streak.color.withAlpha(Mathf.Sqrt(Mathf.Clamp01((Time.realtimeSinceStartup - streakStartRealtime)/StreakFadeInTime)) * streakOriginalAlpha);
	}

	private void LateUpdate() {
		var ballDir = getBallDir().normalized;

		// The pose is saved before following the ball.
		prevPos = transform.position;
		prevRot = transform.rotation.eulerAngles.z;

		if (SoulStrikeActive) {
			transform.position = Target.transform.position.withZ(transform.position.z);
			transform.rotation = Quaternion.Euler(0, 0, ballDir.angleDeg());
		}
	}

	private void DisableSoulStrike() {
		// The guard sends the command once, however many of the events fire.
		if (!SoulStrikeActive) return;
		SoulStrikeActive = false;
		Target.BallCommands.CmdDisableSoulStrikeOnSpirit(prevPos, prevRot);
	}

	public void FireSoulStrikeEffect(Player playerDoingSoulStrike) {
		// clientside player invokes the function
		if (!isServer) {
			playerDoingSoulStrike.PlayerCommands.CmdFireSoulStrikeEffect(gameObject);
		} else {
			// serverside player has to propogate the function to clients
			playerDoingSoulStrike.PlayerCommands.RpcFireSoulStrikeEffect(gameObject);
			DoFireSoulStrikeEffect(playerDoingSoulStrike);
		}
	}

	public void DoFireSoulStrikeEffect(Player playerDoingSoulStrike) {
		Manager<AudioManager>.Inst.Play(OnActivateSound);

		CurrentStreakStart = Target.transform.position;
		streakStartRealtime = Time.realtimeSinceStartup;
		actingPlayer = playerDoingSoulStrike;
		foreach (var player in Player.AllInCurrentScene)
			player.TimeUnscaled = player != actingPlayer;

		lastSoulStrikeFireTime = Time.timeSinceLevelLoad;
		waitingForReset = true;
		// Stopping earlier coroutines makes a new firing restart the freeze instead of running a
		// second one alongside it.
		StopAllCoroutines();
		StartCoroutine(OnHitSoulStrikeEffect(CurrentFreezeEffectSeconds));
	}

	IEnumerator OnHitSoulStrikeEffect(float realSecondsToFreeze) {
		SoulStrikeActive = true;
		var prevRealtime = Time.realtimeSinceStartup;
		var realTimePassed = 0f;
		while (realTimePassed < realSecondsToFreeze) {
			var frameDeltaTime = Time.realtimeSinceStartup - prevRealtime;
			prevRealtime = Time.realtimeSinceStartup;
			// this is done so if multiple freeze timescales are activated, the timescale of the last one active takes priority
			if (Manager<TimeManager>.Inst.TimescaleRequests.Keys.LastOrDefault() == this) 
				realTimePassed += frameDeltaTime;

			// Progress from 0 to 1 picks the timescale from the curve, clamped to the range 0 to
			// 5. Fixed steps scale with it from the 1/60 base, so a timescale of 0.5 gives a step
			// of 1/120.
			var timeframe01 = realTimePassed/realSecondsToFreeze;
			var timescale = Mathf.Clamp(FreezeTimescale.Evaluate(timeframe01), 0f, 5f);
			Manager<TimeManager>.Inst.TimescaleRequests[this] = timescale;
			Time.fixedDeltaTime = 1 / 60f * timescale;
			yield return new WaitForEndOfFrame();
		}

		// When the freeze ends, the request is dropped and the fixed step goes back to 1/60.
		Manager<TimeManager>.Inst.TimescaleRequests.Remove(this);
		Time.fixedDeltaTime = 1 / 60f;
	}
}
