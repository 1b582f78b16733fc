/*
 * Throws crystal fires from a pooled prefab. While firesDelay counts down in FixedUpdate, the
 * moment it reaches zero the player's current input direction goes to the server through
 * CmdThrowFires, which hands it to DoThrowFires. Update registers the pool with the network
 * manager once, on the server after connecting. A goal kills every tracked fire, empties the list
 * and zeroes the freeze timers of all players and balls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public partial class SMCrystalFire : NetworkBehaviour {
	public GameObject CrystalFirePrefab;
	private ObjectPool crystalFirePool;
	[RangeAttribute(0, 0.5f)]
	public float FiresDelay = 0.085f;
	/// <summary>
	/// Countdown in seconds; a positive value means a throw is pending, and it fires once when the
	/// value drops to zero or below.
	/// </summary>
	private float firesDelay;
	[RangeAttribute(1, 24)]
	public int FiresToSpawn = 4;
	[RangeAttribute(0, 360)]
	public int FireAngleOffset = 45;
	public float FireZ = 0.0001f;
	[RangeAttribute(0, 30)]
	public float FireSpeed = 15f;
	[RangeAttribute(0, 10)]
	public float FireLife = 3;
	private List<DieOnCollision> fires = new List<DieOnCollision>(100);
	public string ActivatedSound;
	[SplitRange(0, 1, 10)]
	public float SoundDelay;
	private Player player;
	private bool poolManaged;

	private void Awake() {
		// Built in Awake so the pool already exists when Update hands it to the network manager.
		crystalFirePool = CrystalFirePrefab.GetObjectPool(initialSize: 16);
	}

	void Start() {
		player = GetComponent<Player>();

		ScoreManager.GetScoreManager(scoreManager => {
			scoreManager.OnGoal += ResetOnGoal;
		});
		
		player.OnTurboActivated += ActivateSpecial;
		player.OnTurboDeactivated += DeactivateSpecial;
	}

	private void ResetOnGoal(int goalId) {
		foreach (var fire in fires) {
			if (fire) fire.Die();
		}

		fires.Clear();
		foreach (var player in Player.AllInCurrentScene) {
			player.NetworkFreezeTimer = 0;
		}
		foreach (var ball in Manager<BallManager>.Inst.Balls) {
			ball.NetworkFreezeTimer = 0;
		}
	}

	private void FixedUpdate() {
		if (firesDelay > 0) {
			firesDelay -= Time.deltaTime;

			if (firesDelay <= 0) {
				// The direction is read when the countdown expires, not when it was started.
				CmdThrowFires(player.InputDevice.Direction.to2());
			}
		}
	}

	private void Update() {
		// The poolManaged flag keeps this registration to a single call.
		if (!poolManaged && BELTETRANetworkManager.Inst.Connected && NetworkInfo.LocalInfo.isServer) {
			BELTETRANetworkManager.Inst.ManagePoolSpawns(crystalFirePool, player.Id);
			poolManaged = true;
		}
	}

	[Command]
	private void CmdThrowFires(Vector2 direction) {
		DoThrowFires(direction);
	}
	
	void playTurboSound() {
		Manager<AudioManager>.Inst.Play(ActivatedSound);
	}

	public void DeactivateSpecial() {
		
	}
	
	private IEnumerator TemporarilySetToLayer(float duration, GameObject obj, int layer) {
		var oldLayer = obj.layer;

		obj.layer = layer;

		yield return new WaitForSeconds(duration);

		if (obj) obj.layer = oldLayer;
	}
}
