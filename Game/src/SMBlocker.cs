using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class SMBlocker : NetworkBehaviour {
	public GameObject BlockPrefab;
	[RangeAttribute(1, 3)]
	public int BlockHealth = 2;
	[RangeAttribute(1, 10)]
	public int BlocksToSpawn = 5;
	public LayerMask BlockLayer;
	public LayerMask BlockTemporaryLayer;
	public Vector2 BlockCenterOffset = new Vector3(0, 1);
	public float BlockCenterZ = 0.0001f;
	public Vector3 BlockConstantOffset = new Vector3(0, -0.36f, 0);
	[RangeAttribute(0, 1)]
	public float BlockGap = 0.5f;
	public GameObject BlockIndicatorPrefab;
	public string[] BlockIndicatorAnimations = new string[] {"RockIndicator"};
	public string[] BlockSpawnAnimations = new string[] {"Rock1", "Rock2", "Rock3", "Rock4"};
	public Sprite[] BlockRockSprites = new Sprite[4];
	public Sprite[] BlockRockSpritesDamaged = new Sprite[4];
	private List<Breakable> blocks = new List<Breakable>(100);
	private GameObject blockContainer;
	private List<Vector2?> blockPositions = new List<Vector2?>();
	private List<GameObject> blockIndicators = new List<GameObject>();
	private List<Animator> blockIndicatorAnimators = new List<Animator>();
	[RangeAttribute(0, 1)]
	public float AngleLerpFactor = 0.5f;
	public string ActivatedSound;
	[SplitRange(0, 1, 10)]
	public float SoundDelay;
	public bool Aiming;
	private bool prevAiming;
	private float desiredAngle;
	private float currentAngle;
	public float BlockCirclecastRadius = 0.5f;
	public float BlockCirclecastLength = 0.5f;
	public int BlockCirclecastSteps = 4;
	[RangeAttribute(0, 2)]
	public float BlockMinDistance = 0.25f;
	public LayerMask BlockCirclecastLayers = 1;
	public bool BreakThingsWhileAiming;
	private Player player;
	private AnimationsSpine anim;
	private Shaker cameraShaker;
	public GameObject GolemAuraPrefab;
	public Vector3 GolemAuraOffset;
	private ParticleSystem[] auraParticles;

	void Start() {
		player = GetComponent<Player>();
		anim = GetComponent<AnimationsSpine>();
		cameraShaker = Camera.main.GetComponent<Shaker>();
		
		ScoreManager.GetScoreManager(scoreManager => {
			scoreManager.OnGoal += goalId => {
				foreach (var block in blocks) {
					if (block) block.Die();
				}

				blocks.Clear();
			};
		});

		blockContainer = new GameObject("BlockerContainer-" + gameObject.name);
		blockContainer.transform.position = new Vector3(0, 0, BlockCenterZ);

		for (int i = 0; i < BlocksToSpawn; i++) {
			blockPositions.Add(null);

			GameObject newBlockIndicator = Instantiate(BlockIndicatorPrefab, Vector3.zero, Quaternion.identity);

			blockIndicators.Add(newBlockIndicator);
			blockIndicatorAnimators.Add(newBlockIndicator.GetComponent<Animator>());
		}

		GameObject aura = Instantiate(GolemAuraPrefab);
		aura.transform.parent = transform;
		aura.transform.localPosition = GolemAuraOffset;

		auraParticles = aura.GetComponentsInChildren<ParticleSystem>();
		auraParticles.ForEach(ps => ps.enableEmission(false));
		
		anim.OnEvent += (trackEntry, e) => {
			switch (e.Data.Name) {
				case "RockBurn":
					Debug.Log("Gol'em | name: " + e.Data.Name + " | time: " + trackEntry.AnimationTime);
					Aiming = false;
				
					if (isServer) {
						for (int i = 0; i < BlocksToSpawn; i++) {
							if (blockPositions[i].HasValue) {
								var newBlock = Instantiate(BlockPrefab, (Vector2) blockPositions[i], Quaternion.identity);
								NetworkServer.Spawn(newBlock);
								RpcInitNewBlock(newBlock, Mathf.FloorToInt(UnityEngine.Random.value * BlockRockSprites.Length));
							}
						}
					}
					break;
				case "GolemTurboAura":
					Debug.Log("Gol'em | name: " + e.Data.Name + " | time: " + trackEntry.AnimationTime
						+ " | int (frames): " + e.Int);
					auraParticles.ForEach(ps => ps.enableEmission(true));
					Manager<EventManager>.Inst.DelayByFrames(() => {
						auraParticles.ForEach(ps => ps.enableEmission(false));
					}, e.Int);
					break;
				case "ScreenShake":
					Debug.Log("Gol'em | name: " + e.Data.Name + " | time: " + trackEntry.AnimationTime
						+ " | int (frames): " + e.Int + " | float (strength): " + e.Float);
					if (e.Float > 0) cameraShaker.Strength = e.Float;
					cameraShaker.ShakeForFrames(e.Int);
					break;
			}
		};

		player.OnTurboActivated += ActivateSpecial;
		player.OnTurboDeactivated += DeactivateSpecial;
		player.OnFrozen += DeactivateSpecial;
	}

	[ClientRpc]
	private void RpcInitNewBlock(GameObject newBlock, int rockIndex) {
		newBlock.transform.parent = blockContainer.transform;

		var breakable = newBlock.GetComponent<Breakable>();
		breakable.DestroyWhenBroken = true;
		breakable.NetworkInitialHealth = BlockHealth;
		breakable.NetworkCurrentHealth = BlockHealth;
		blocks.Add(breakable);

		var specialOrbEmitter = newBlock.GetComponent<SpecialOrbEmitter>();

		if (specialOrbEmitter) {
			specialOrbEmitter.EmitAmount = 0;
		}

		int newLayer = BlockLayer.value.indexOfFirstTrueBit();

		if (newLayer >= 0) {
			newBlock.layer = newLayer;
		}
		
		var collider2d = newBlock.GetComponentInChildren<Collider2D>();

		StartCoroutine(TemporarilySetToLayer(0.5f, collider2d.gameObject, BlockTemporaryLayer.value.indexOfFirstTrueBit()));

		var animationUtilities = newBlock.GetComponent<AnimationUtilities>();
		var sprite = newBlock.GetComponent<SpriteRenderer>();
		sprite.sprite = BlockRockSprites[rockIndex];
		StartCoroutine(TemporarilyHide(0.11f, sprite));
		animationUtilities.Sprites[1] = BlockRockSprites[rockIndex];
		animationUtilities.Sprites[0] = BlockRockSpritesDamaged[rockIndex];
        
		newBlock.transform.Find("SpawnAnim").GetComponent<Animator>().PlayFromBeginning(BlockSpawnAnimations[rockIndex]);
	}

	public void FixedUpdate() {
		desiredAngle = player.LatestDirection.angle() * Mathf.Deg2Rad;

		currentAngle = Mathf.LerpAngle(currentAngle, desiredAngle, AngleLerpFactor);

		var direction = new Vector3(Mathf.Cos(currentAngle * Mathf.Rad2Deg), Mathf.Sin(currentAngle * Mathf.Rad2Deg));
		var orthogonalDirection = direction.to2().orthogonal().to3();
		var startPosition = BlockCenterOffset
			.Rotate(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90)
			.to3()
			+ BlockConstantOffset + transform.position
			- orthogonalDirection * (BlocksToSpawn / 2f) * BlockGap
			+ BlockMinDistance * direction;

		for (int i = 0; i < BlocksToSpawn; i++) {
			blockPositions[i] = null;

			float dist = (BlockCirclecastLength -  BlockMinDistance) / BlockCirclecastSteps;
			
			for (int j = BlockCirclecastSteps - 1; j >= 0; j--) {
				var position = startPosition + j * dist * direction + i * BlockGap * orthogonalDirection;
				var hit = Physics2D.CircleCast(position, BlockCirclecastRadius, direction, 0, BlockCirclecastLayers);
				
				if (hit.collider == null) {
					blockPositions[i] = (Vector2) (position + new Vector3(0, -BlockCirclecastRadius));
					break;
				}

				if (BreakThingsWhileAiming && Aiming) {
					var breakable = hit.transform.GetComponent<Breakable>();
					if (!breakable && hit.transform.parent) breakable = hit.transform.parent.GetComponent<Breakable>();
					if (breakable) breakable.Decay(breakable.CurrentHealth);
				}
			}
		}

		for (int i = 0; i < blockPositions.Count; i++) {
			if (blockPositions[i].HasValue) {
				blockIndicators[i].transform.position = blockPositions[i].Value.to3(blockIndicators[i].transform.position.z);
			}
		}

		for (int i = 0; i < blockPositions.Count; i++) {
			if (Aiming && blockPositions[i].HasValue) {
				blockIndicators[i].SetActive(true);

				if (prevAiming) {
					continue;
				}

				blockIndicatorAnimators[i].PlayFromBeginning(BlockIndicatorAnimations.Random());
				continue;
			}

			blockIndicators[i].SetActive(false);
		}

		prevAiming = Aiming;
	}
	
	void playTurboSound() {
		Manager<AudioManager>.Inst.Play(ActivatedSound);
	}

	public void ActivateSpecial() {
		if (!enabled) return;

		Manager<EventManager>.Inst.Delay(playTurboSound, SoundDelay);

		Aiming = true;
	}

	public void DeactivateSpecial() {
		Aiming = false;
		
		foreach (var blockIndicator in blockIndicators) {
			blockIndicator.SetActive(false);
		}
	}

	private IEnumerator TemporarilySetToLayer(float duration, GameObject obj, int layer) {
		var oldLayer = obj.layer;

		obj.layer = layer;

		yield return new WaitForSeconds(duration);

		if (obj) obj.layer = oldLayer;
	}

	private IEnumerator TemporarilyHide(float duration, SpriteRenderer sprite) {
		sprite.color = sprite.color.withAlpha(0);

		yield return new WaitForSeconds(duration);

		sprite.color = sprite.color.withAlpha(1f);
	}

	#if UNITY_EDITOR
	private void OnDrawGizmosSelected() {
		var direction = new Vector3(Mathf.Cos(currentAngle * Mathf.Rad2Deg), Mathf.Sin(currentAngle * Mathf.Rad2Deg));
		var orthogonalDirection = direction.to2().orthogonal().to3();
		var startPosition = BlockCenterOffset
			.Rotate(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90)
			.to3()
			+ BlockConstantOffset + transform.position
			- orthogonalDirection * (BlocksToSpawn / 2f) * BlockGap
			+ BlockMinDistance * direction;

		for (int i = 0; i < BlocksToSpawn; i++) {
			float dist = (BlockCirclecastLength -  BlockMinDistance) / BlockCirclecastSteps;

			for (int j = BlockCirclecastSteps - 1; j >= 0; j--) {
				var position = startPosition + j * dist * direction + i * BlockGap * orthogonalDirection;

				Gizmos.color = Physics2D.CircleCast(position, BlockCirclecastRadius, direction, 0, BlockCirclecastLayers).collider == null ? Color.white : Color.red;
				Gizmos.DrawWireSphere(position, BlockCirclecastRadius);
			}
		}
	}
	#endif
}
