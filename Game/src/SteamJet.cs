/*
 * Fires a timed steam jet that redirects balls and pushes players and other rigidbodies. Every
 * instance counts JetInterval, but only the server sends the random value through RpcFireJet, so
 * every client aims the jet the same way. The collider and particles then stay on while jetTime
 * counts down from JetTime.
 */
using Mirror;
using UnityEngine;

public class SteamJet : NetworkBehaviour
{
	[Range(0f, 10f)]
	public float SpeedAddedToBall = 3f;
	[Range(0f, 100f)]
	public float KnockbackOnJet = 50f;

	[SplitRange(0f, 5f, 30f)]
	public float JetInterval = 2f;
	[SplitRange(0f, 1f, 10f)]
	public float JetTime = 0.1f;
	[Range(0f, 360f)]
	public float JetDirectionRandomness;

	public float JetIntervalTime;
	private float jetTime;
	private float currentJetDirection;

	public string SteamSound;

	private ParticleSystem steamParticles;
	private SpecialOrbEmitter orbEmitter;
	private Collider2D collider;

	private void Start()
	{
		steamParticles = GetComponentInChildren<ParticleSystem>();
		orbEmitter = GetComponentInChildren<SpecialOrbEmitter>();
		collider = GetComponentInChildren<Collider2D>();
		steamParticles.enableEmission(false);
		collider.enabled = false;
	}

	private void FixedUpdate()
	{
		JetIntervalTime += Time.deltaTime;
		if (JetIntervalTime >= JetInterval) {
			FireJet();
			JetIntervalTime = 0;
		}

		if (jetTime > 0) {
			jetTime -= Time.deltaTime;
		}

		// These are set every step from jetTime, so a JetTime of 0 lets the next step switch the
		// jet straight off.
		steamParticles.enableEmission(jetTime > 0);
		collider.enabled = jetTime > 0;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		var ball = other.gameObject.GetComponent<Ball>();
		var player = other.gameObject.GetComponent<Player>();
		var rb = other.gameObject.GetComponent<Rigidbody2D>();

		// This is the jet's world angle: the object's own z rotation plus the random offset chosen
		// in DoFireJet.
		var rad = (transform.rotation.eulerAngles.z + currentJetDirection) * Mathf.Deg2Rad;
		var dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));

		// Balls take priority over players, and players over plain rigidbodies.
		if (ball) {
			ball.SetDirectionRadians(rad);
			ball.NetworkExtraSpeed = ball.ExtraSpeed + SpeedAddedToBall;
			orbEmitter.SpawnSpecialOrb();
		}
		else if (player) {
			player.AddForce(dir * KnockbackOnJet);
		}
		else if (rb) {
			rb.AddForce(dir * KnockbackOnJet);
		}
	}

	public void FireJet()
	{
		var r = Random.value;

		if (isServer) {
			RpcFireJet(r);
		}
	}

	[ClientRpc]
	public void RpcFireJet(float r)
	{
		DoFireJet(r);
	}

	private void DoFireJet(float r)
	{
		Manager<AudioManager>.Inst.Play(SteamSound);
		// r lies in 0..1, so the offset spans half of JetDirectionRandomness either way: r = 0.75
		// with 90 gives +22.5 degrees.
		currentJetDirection = (r - 0.5f) * JetDirectionRandomness;
		collider.transform.localRotation = Quaternion.Euler(0, 0, currentJetDirection);
		collider.enabled = true;
		steamParticles.startRotation = -collider.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
		steamParticles.enableEmission(true);
		jetTime = JetTime;
	}

	private void OnDrawGizmosSelected()
	{
	}
}
