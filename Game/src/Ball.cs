using System.Collections.Generic;
using System.Linq;
using InControl;
using Mirror;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Ball : NetworkBehaviour
{
	public static List<Ball> AllInCurrentScene = new List<Ball>(10);
	
	[SyncVar]
	[Range(0, 20)]
	public float MinBaseSpeed = 4f;
	[SyncVar]
	[Range(0, 20)]
	public float MaxBaseSpeed = 14f;
	[SyncVar]
	public bool CanMakeGoal;
	public bool NetworkCanMakeGoal { get => CanMakeGoal; set => CanMakeGoal = value; }
	[HideInInspector]
	public List<Ball> BallsSwappedSpeedWith = new List<Ball>(5);
	private Vector2 previousVelocity;
	[SyncVar]
	[Range(0, 20)]
	public float CurrentBaseSpeed = 0;
	public float NetworkCurrentBaseSpeed { get => CurrentBaseSpeed; set => CurrentBaseSpeed = value; }
	[SyncVar]
	[Range(0, 30)]
	public float ExtraSpeed = 0;
	public float NetworkExtraSpeed { get => ExtraSpeed; set => ExtraSpeed = value; }
	[SyncVar]
	[Range(0, 30)]
	public float ExtraSpeed2 = 0f;
	public float NetworkExtraSpeed2 { get => ExtraSpeed2; set => ExtraSpeed2 = value; }
	[SyncVar]
	[Range(0, 5)]
	public float OnHitSecondsPausedMultiplier = 1;
	public float NetworkOnHitSecondsPausedMultiplier { get => OnHitSecondsPausedMultiplier; set => OnHitSecondsPausedMultiplier = value; }
	[SyncVar]
	[Range(0, 1)]
	public float ExtraSpeedDecayOnCollision = 0.5f;
	[SyncVar]
	public float ExtraSpeedDecayImmunityTimer = 0f;
	public float NetworkExtraSpeedDecayImmunityTimer { get => ExtraSpeedDecayImmunityTimer; set => ExtraSpeedDecayImmunityTimer = value; }

	[SyncVar]
	public GoalSlot LatestHitter = GoalSlot.None;
	public GoalSlot NetworkLatestHitter { get => LatestHitter; set => LatestHitter = value; }
	[SyncVar]
	public GoalSlot SecondToLastHitter = GoalSlot.None;
	public GoalSlot NetworkSecondToLastHitter { get => SecondToLastHitter; set => SecondToLastHitter = value; }
	public Color DefaultBallColor = Color.gray;

	private MeshRenderer puckSprite;
	private MeshRenderer ballColor;
	private MeshColor ballColorColor;
	private MeshRenderer highlight;
	
	[SyncVar]
	public bool DisablePuck = false;
	public bool NetworkDisablePuck { get => DisablePuck; set => DisablePuck = value; }
	
	[Range(0f, 3f)]
	public float InFrontOfSpawnOffset = 1.4f;

	private ParticleSystem trailParticles;
	public Color DefaultTrailColor = Color.white;
	[SyncVar]
	public Color CurrentTrailColor = Color.white;
	public Color NetworkCurrentTrailColor { get => CurrentTrailColor; set => CurrentTrailColor = value; }
	[SyncVar]
	[Range(0f, 1f)]
	public float TrailWhiteness = 0.25f;
	[SyncVar]
	[Range(0f, 1f)]
	public float TrailAlpha = 0.25f;
	public int TrailParticlesOffFrames;

	[SyncVar]
	public Vector2 InfluencingTarget;
	public Vector2 NetworkInfluencingTarget { get => InfluencingTarget; set => InfluencingTarget = value; }
	public InputDevice InfluencingInput = InputDevice.Null;
	[Range(0, 180)]
	public float InfluenceRotPerDistance = 10f;
	public float InfluenceRotMultiplier = 1f;
	private ParticleSystem englishParticles;
	private float englishParticlesOriginalSpeed;
	private float englishParticlesArc = 60f;

	[SyncVar]
	[Range(0, 5)]
	public int DamageToBreakables = 1;
	public int NetworkDamageToBreakables { get => DamageToBreakables; set => DamageToBreakables = value; }
	[SyncVar]
	[Range(0, 3)]
	public float DamagerRadiusMultiplier = 0f;
	public float NetworkDamagerRadiusMultiplier { get => DamagerRadiusMultiplier; set => DamagerRadiusMultiplier = value; }
	private CircleCollider2D damager;
	private float damagerOriginalRadius;
	
	private StretchTowardsVelocity[] stretchers;
	private Smooth.SmoothSyncMirror smoothSync;
	
	[SyncVar]
	public float FreezeTimer;
	public float NetworkFreezeTimer { get => FreezeTimer; set => FreezeTimer = value; }
	private Animator frozenObject;

	public string BounceSound;
	
	public GameObject SoulStrikePrefab;
	public SoulStrikeSpirit SoulStrikeSpirit;
	private readonly ContactPoint2D[] ballCollisionContacts = new ContactPoint2D[4];
	
	public delegate void BallHitDelegate(GameObject ballObj, GameObject playerObj, Vector2 ballPos, float dirRads);
	[SyncEvent]
	public event BallHitDelegate EventOnBallHit = (a, b, c, d) => { };
	public void CallEventOnBallHit(GameObject ballObj, GameObject playerObj, Vector2 ballPos, float dirRads) => EventOnBallHit(ballObj, playerObj, ballPos, dirRads);

	public event System.Action<Ball> OnBallReset = a => { };
	public event System.Action<Ball, Collision2D> OnBallCollide = (a, b) => { };
	public event System.Action<Ball, Collider2D> OnBallTrigger = (a, b) => { };
	public event System.Action<Ball, Vector2, Racket> OnBallSetDirection = (a, b, c) => { };
	public event System.Action<Ball, Teleporter> OnBallTeleported = (a, b) => { };

	public Rigidbody2D Rigidbody { get; private set; }
	public CircleCollider2D Collider { get; private set; }
	public CircleCollider2D ExtraCollider { get; private set; }
	public Animation Animation { get; private set; }
	public BallCommands BallCommands { get; private set; }

	private void Awake()
	{
		AllInCurrentScene.Add(this);
		
		smoothSync = GetComponent<Smooth.SmoothSyncMirror>();
		BallCommands = GetComponent<BallCommands>();
		
		EventOnBallHit += DoHit;
		
		Rigidbody = GetComponent<Rigidbody2D>();
		
		Collider = GetComponents<CircleCollider2D>().Find(c => !c.isTrigger);
		ExtraCollider = GetComponents<CircleCollider2D>().Find(c => c.isTrigger);
		ExtraCollider.enabled = false;
		
		Animation = GetComponent<Animation>();
		puckSprite = transform.Find("Puck").GetComponent<MeshRenderer>();
		ballColor = transform.Find("Color").GetComponent<MeshRenderer>();
		ballColorColor = ballColor.GetComponent<MeshColor>();
		highlight = transform.Find("Highlights").GetComponent<MeshRenderer>();
		trailParticles = transform.Find("TrailParticles").GetComponent<ParticleSystem>();
		trailParticles.transform.parent = null;
		trailParticles.enableEmission(false);
		
		englishParticles = transform.Find("EnglishParticles").GetComponent<ParticleSystem>();
		englishParticlesOriginalSpeed = englishParticles.main.startSpeed.constant;
		
		frozenObject = transform.Find("Frozen").gameObject.GetComponent<Animator>();
		
		damager = transform.Find("Damager").GetComponent<CircleCollider2D>();
		damagerOriginalRadius = damager.radius;
		
		stretchers = GetComponentsInChildren<StretchTowardsVelocity>();
	}

	private void Start()
	{
		// add camera targets
		if(Manager<BELTETRACamera>.Inst)
			Manager<BELTETRACamera>.Inst.CameraTargets.Add(GetComponent<CameraTarget>());

		OnBallReset += ball => ball.Collider.DisableSoulStrike();
		Collider.DisableSoulStrike();
	}

	private void Update()
	{
#if !UNITY_EDITOR && !UNITY_STANDALONE
		return;
#endif

		if (!SoulStrikeSpirit && NetworkServer.active && BELTETRANetworkManager.Inst.Connected && netId != 0)
		{
			var go = Instantiate(SoulStrikePrefab, Vector3.zero.withY(1000), Quaternion.identity);
			SoulStrikeSpirit = go.GetComponent<SoulStrikeSpirit>();
			SoulStrikeSpirit.NetworkTargetNetId = netId;
			NetworkServer.Spawn(go);
		}
	}

	private void FixedUpdate()
	{
		var ogIsFrozen = FreezeTimer > 0;
		NetworkFreezeTimer = Mathf.Max(FreezeTimer - Time.deltaTime, 0);

		if (FreezeTimer > 0)
		{
			Rigidbody.velocity = Vector2.zero;
		}
		else if (ogIsFrozen)
		{
			Rigidbody.velocity = previousVelocity;
		}
		
		frozenObject.gameObject.SetActive(FreezeTimer > 0);
		frozenObject.setNormalizedTime((6 - FreezeTimer) / 6, 0);
		
		NetworkCurrentBaseSpeed = Mathf.Clamp(CurrentBaseSpeed, MinBaseSpeed, MaxBaseSpeed);
		Rigidbody.velocity = Rigidbody.velocity.normalized * (CurrentBaseSpeed + ExtraSpeed + ExtraSpeed2);

		if (Manager<OptionsManager>.Inst.Options.PuckEnglish && InfluencingInput != InputDevice.Null)
		{
			if (InfluencingInput.Action1.IsPressed && InfluencingInput.Direction.Vector != Vector2.zero)
				NetworkInfluencingTarget = InfluencingInput.Direction.Vector;

			if (InfluencingTarget != Vector2.zero)
			{
				float distance = Rigidbody.velocity.magnitude * Time.deltaTime;
				float maxDegreesDelta = InfluenceRotPerDistance * InfluenceRotMultiplier * distance;

				float startAngle = Mathf.Atan2(Rigidbody.velocity.y, Rigidbody.velocity.x) * Mathf.Rad2Deg;
				float targetAngle = Mathf.Atan2(InfluencingTarget.y, InfluencingTarget.x) * Mathf.Rad2Deg;

				float newAngle = Mathf.MoveTowardsAngle(startAngle, targetAngle, maxDegreesDelta);
				SetDirectionRadians(newAngle * Mathf.Deg2Rad);
			}
		}

		if (CanMakeGoal)
		{
			ballColorColor.RGBColor = DefaultBallColor;
			
			for (int i = 0; i < Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
			{
				if (Manager<PlayerManager>.Inst.PlayerPacks[i].GoalSlot == LatestHitter)
				{
					ballColorColor.RGBColor = Manager<PlayerManager>.Inst.PlayerPacks[i].Color;
				}
			}
		}
		
		Collider.enabled = !DisablePuck;
		puckSprite.enabled = !DisablePuck;
		ballColor.enabled = !DisablePuck;
		highlight.enabled = !DisablePuck;
		
		trailParticles.enableEmission(TrailParticlesOffFrames <= 0 && CanMakeGoal);
		
		var trailColorStart = Color.Lerp(CurrentTrailColor, Color.white, TrailWhiteness);
		trailParticles.setColor(trailColorStart.withAlpha(TrailAlpha));
		
		if (TrailParticlesOffFrames > 0)
			TrailParticlesOffFrames--;

		NetworkCurrentTrailColor = DefaultTrailColor;
		foreach (var pp in Manager<PlayerManager>.Inst.PlayerPacks)
		{
			if (InfluencingInput != InputDevice.Null && pp.InputDevice == InfluencingInput)
			{
				NetworkCurrentTrailColor = pp.Color;
				break;
			}
		}
		
		englishParticles.gameObject.SetActive(CanMakeGoal);
		englishParticles.enableEmission(InfluencingTarget != Vector2.zero);
		englishParticles.setColor(trailParticles.main.startColor.color.withAlpha(1));

		if (InfluencingTarget != Vector2.zero)
		{
			float targetAngle = Mathf.Atan2(InfluencingTarget.y, InfluencingTarget.x) * Mathf.Rad2Deg + 180 - englishParticlesArc / 2;
			englishParticles.transform.localRotation = Quaternion.Euler(englishParticles.transform.localRotation.eulerAngles.withZ(targetAngle));
		}
		
		englishParticles.setSpeed(englishParticlesOriginalSpeed * InfluenceRotMultiplier);
		
		if (Rigidbody.velocity != Vector2.zero)
			previousVelocity = Rigidbody.velocity;

		NetworkExtraSpeedDecayImmunityTimer = System.Math.Max(ExtraSpeedDecayImmunityTimer - Time.deltaTime, 0);
		
		damager.radius = damagerOriginalRadius * DamagerRadiusMultiplier;
		
		BallsSwappedSpeedWith.Clear();
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		collision.GetContacts(ballCollisionContacts);
		var otherBall = collision.gameObject.GetComponent<Ball>();
		if (otherBall)
		{
			if (!BallsSwappedSpeedWith.Contains(otherBall) && !otherBall.BallsSwappedSpeedWith.Contains(this))
			{
				var otherSpeed = otherBall.CurrentBaseSpeed;
				otherBall.NetworkCurrentBaseSpeed = CurrentBaseSpeed;
				NetworkCurrentBaseSpeed = otherSpeed;
				
				otherSpeed = otherBall.ExtraSpeed;
				otherBall.NetworkExtraSpeed = ExtraSpeed;
				NetworkExtraSpeed = otherSpeed;
				
				otherSpeed = otherBall.ExtraSpeed2;
				otherBall.NetworkExtraSpeed2 = ExtraSpeed2;
				NetworkExtraSpeed2 = otherSpeed;
				
				BallsSwappedSpeedWith.Add(otherBall);
				otherBall.BallsSwappedSpeedWith.Add(this);
			}
		}
		else
		{
			if (ExtraSpeedDecayImmunityTimer <= 0)
				NetworkExtraSpeed = ExtraSpeed * (1 - ExtraSpeedDecayOnCollision);

			SetInfluencingInput(null);
		}

		damager.gameObject.SetActive(true);
		Manager<EventManager>.Inst.DelayByFrames(() => {
			damager.gameObject.SetActive(false);
			NetworkDamageToBreakables = 1;
			NetworkDamagerRadiusMultiplier = 0;
		}, 1);
		
		OnCollideWithBallSound onCollideWithBallSound = collision.gameObject.GetComponent<OnCollideWithBallSound>();
		if (!onCollideWithBallSound || !onCollideWithBallSound.ReplaceOriginal)
			Manager<AudioManager>.Inst.Play(BounceSound);
		if (onCollideWithBallSound)
		{
			Manager<AudioManager>.Inst.Play(onCollideWithBallSound.Sound);
		}

		OnCollideWithBallProximityFlash onCollideWithBallProximityFlash =
			collision.gameObject.GetComponent<OnCollideWithBallProximityFlash>();
		if (onCollideWithBallProximityFlash)
		{
			onCollideWithBallProximityFlash.Spawn(ballCollisionContacts[0].point, ballCollisionContacts[0].relativeVelocity.magnitude);
		}
		
		ImpactStretchers(ballCollisionContacts[0].normal);
		
		OnBallCollide(this, collision);
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		OnBallTrigger(this, other);
	}

	public void ImpactStretchers(Vector2 normal)
	{
		foreach (var s in stretchers)
		{
			s.Impact(normal);
		}
	}

	public void ResetAtPosition(Vector3 position, bool triggerEvent = true)
	{
		if (isServer)
		{
			RpcResetAtPosition(position, triggerEvent);
		}
		
		DoResetAtPosition(position, triggerEvent);
	}

	[ClientRpc]
	public void RpcResetAtPosition(Vector3 position, bool triggerEvent)
	{
		// server already did this
		if (NetworkInfo.LocalInfo.isServer)
			return;
		
		DoResetAtPosition(position, triggerEvent);
	}

	private void DoResetAtPosition(Vector3 position, bool triggerEvent)
	{
		NetworkCanMakeGoal = true;
		NetworkCurrentBaseSpeed = MinBaseSpeed;
		NetworkExtraSpeed = 0;
		NetworkExtraSpeed2 = 0;
		NetworkOnHitSecondsPausedMultiplier = 1;
		Stop();
		transform.position = position;
		Rigidbody.position = position;
		smoothSync.latestReceivedVelocity = Vector3.zero;
		gameObject.SetActive(true);
		Animation.clip = Animation.GetClip("PhaseIn");
		Animation.Play();
		trailParticles.enableEmission(false);
		trailParticles.Clear();
		TrailParticlesOffFrames = 2;
		
		if (triggerEvent) OnBallReset(this);
	}

	public void ResetInFrontOfSpawnPoint(SpawnPoint spawnPoint)
	{
		var dir = spawnPoint.initialFacing.toVector() * InFrontOfSpawnOffset;
		var position = spawnPoint.transform.position.withZ(transform.position.z) + dir.to3();
		ResetAtPosition(position);
	}

	public void Stop()
	{
		Rigidbody.velocity = Vector2.zero;
		SetInfluencingInput(null);
		NetworkLatestHitter = GoalSlot.None;
		NetworkSecondToLastHitter = GoalSlot.None;
	}

	public void DisableMakingGoals()
	{
		if (!isServer)
		{
			CmdDisableMakingGoals();
		}
		else
		{
			RpcDisableMakingGoals();
		}
	}

	[Command]
	public void CmdDisableMakingGoals()
	{
		RpcDisableMakingGoals();
	}

	[ClientRpc]
	public void RpcDisableMakingGoals()
	{
		DoDisableMakingGoals();
	}

	private void DoDisableMakingGoals()
	{
		NetworkCanMakeGoal = false;
		Animation.clip = Animation.GetClip("PhaseOut");
		Animation.Play();
		Manager<EventManager>.Inst.Delay(StopAndDisable, 0.4f);
	}

	private void StopAndDisable()
	{
		Stop();
		gameObject.SetActive(false);
	}

	public void StartMovingInRandomDirection()
	{
		SetDirectionRadians(Random.value * Mathf.PI * 2);
	}

	public void SetDirectionRadians(float rad, Racket racket = null)
	{
		SetDirectionVector(new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)), racket);
	}

	public void SetDirectionVector(Vector2 direction, Racket racket = null)
	{
		Rigidbody.velocity = direction.normalized * (CurrentBaseSpeed + ExtraSpeed + ExtraSpeed2);
		
		OnBallSetDirection(this, direction, racket);
		
		NetworkFreezeTimer = 0;
	}

	public void SetLatestHitter(GoalSlot playerGoalSlot)
	{
		if (playerGoalSlot != LatestHitter)
		{
			NetworkSecondToLastHitter = LatestHitter;
			NetworkLatestHitter = playerGoalSlot;
		}
	}

	public void FireOnBallHit(GameObject playerObj, Vector2 ballPos, float dirRads)
	{
		CallEventOnBallHit(gameObject, playerObj, ballPos, dirRads);
	}

	public void DoHit(GameObject ballObj, GameObject playerObj, Vector2 ballPos, float dirRads)
	{
		SetDirectionRadians(dirRads, playerObj.GetComponentInChildren<Racket>());
	}

	public void SetInfluencingInput(Player player)
	{
		if (isServer)
		{
			RpcSetInfluencingInput(player != null ? player.gameObject : null);
		}
		DoSetInfluencingInput(player != null ? player.InputDevice : InputDevice.Null);
	}

	[ClientRpc]
	public void RpcSetInfluencingInput(GameObject playerObj)
	{
		DoSetInfluencingInput(playerObj != null ? playerObj.GetComponent<Player>().InputDevice : InputDevice.Null);
	}

	private void DoSetInfluencingInput(InputDevice influencingInput)
	{
		InfluencingInput = influencingInput;
		NetworkInfluencingTarget = Vector2.zero;
	}

	public void FireBallTeleported(Teleporter teleporter)
	{
		OnBallTeleported(this, teleporter);
	}

	private void OnObtain()
	{
		Stop();
		NetworkCurrentBaseSpeed = MinBaseSpeed;
		NetworkExtraSpeed = 0;
		NetworkExtraSpeed2 = 0;
		NetworkOnHitSecondsPausedMultiplier = 1;
		NetworkDisablePuck = false;
		NetworkFreezeTimer = 0;
		NetworkCanMakeGoal = true;
		trailParticles.gameObject.SetActive(true);
		TrailParticlesOffFrames = 2;
		Collider.DisableSoulStrike();
	}

	private void OnRelease()
	{
		trailParticles.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		AllInCurrentScene.Remove(this);
	}
}
