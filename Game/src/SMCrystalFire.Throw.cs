using UnityEngine;

public partial class SMCrystalFire {
	[RangeAttribute(0, 10)]
	public float PlayerFreezeTime = 4;
	[RangeAttribute(0, 6)]
	public float BallFreezeTime = 6;
	/// <summary>
	/// Fires spend their first moments on this layer, so they leave the thrower without hitting
	/// it.
	/// </summary>
	public LayerMask FireTemporaryLayer;

	/// <summary>
	/// Arms the throw: FixedUpdate throws once FiresDelay has passed.
	/// </summary>
	public void ActivateSpecial() {
		if (!enabled) return;

		Manager<EventManager>.Inst.Delay(playTurboSound, SoundDelay);

		firesDelay = FiresDelay;
	}

	/// <summary>
	/// Throws a fan of FiresToSpawn fires, FireAngleOffset degrees apart, centred on the direction
	/// (or on the way the player last moved when there is none). A fire freezes the player or puck
	/// it hits.
	/// </summary>
	private void DoThrowFires(Vector2 direction) {
		if (direction == Vector2.zero) direction = player.LatestDirection;
		int temporaryLayer = FireTemporaryLayer.value.indexOfFirstTrueBit();

		for (int i = 0; i < FiresToSpawn; i++) {
			float angle = direction.angleDeg() + (i - (FiresToSpawn - 1) / 2f) * FireAngleOffset;
			var fireObject = crystalFirePool.Obtain(transform.position.withZ(FireZ));
			fireObject.GetComponent<Rigidbody2D>().velocity = angle.toVectorDeg() * FireSpeed;

			var fire = fireObject.GetComponent<DieOnCollision>();
			fire.Life = FireLife;
			fire.OnCollide = freeze;
			fires.Add(fire);

			if (temporaryLayer >= 0) {
				StartCoroutine(TemporarilySetToLayer(0.25f, fireObject.GetComponentInChildren<Collider2D>().gameObject, temporaryLayer));
			}
		}
	}

	private void freeze(Collision2D collision) {
		if (!isServer) return;

		var hitPlayer = collision.gameObject.GetComponent<Player>();
		if (hitPlayer) hitPlayer.NetworkFreezeTimer = PlayerFreezeTime;

		var ball = collision.gameObject.GetComponent<Ball>();
		if (ball) ball.NetworkFreezeTimer = BallFreezeTime;
	}
}
