/*
 * Moves a ball that enters the trigger to Destination by spawning a pooled replacement there, on
 * the server only, and copying over its speed values and hitters. The exit velocity follows
 * AngleMode, is held back for TeleporterDelay, and is then applied with its magnitude capped at
 * 20. Objects in temporarilyIgnore are skipped until their timer runs out or they leave the
 * trigger. A destination that is itself a teleporter is told to ignore the new ball, so the ball
 * is not sent straight back.
 */
using Mirror;
using System.Linq;
using UnityEngine;

public class Teleporter : NetworkBehaviour
{
	public enum Mode
	{
		None,
		MiniGolf,
		RelativeReflection
	}

	public Mode AngleMode;
	[Range(0f, 2f)]
	public float TeleporterDelay = 0.4f;
	public Transform Destination;
	public string TeleportSound;

	private const float TEMPORARILY_IGNORE_TIME = 1f;
	/// <summary>
	/// Maps each ignored object to the seconds left before it can teleport again.
	/// </summary>
	private readonly ListDict<GameObject, float> temporarilyIgnore = new ListDict<GameObject, float>();

	private EventManager eventManager;

	private void Start()
	{
		eventManager = Manager<EventManager>.Inst;
	}

	private void FixedUpdate()
	{
		for (int i = 0; i < temporarilyIgnore.Count; ++i) {
			temporarilyIgnore.Values[i] -= Time.deltaTime;
			if (temporarilyIgnore.Values[i] <= 0) {
				temporarilyIgnore.RemoveAt(i);
				// Steps back because RemoveAt shifts the next entry into index i.
				--i;
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (temporarilyIgnore.Keys.Contains(other.gameObject)) {
			return;
		}

		Manager<AudioManager>.Inst.Play(TeleportSound);

		var ball = other.GetComponent<Ball>();
		if (ball) {
			var velocity = ball.GetComponent<Rigidbody2D>().velocity;
			ball.DisableMakingGoals();
			ball.NetworkDisablePuck = true;

			// The sound and the disabling of the old ball happen on every instance; only the
			// server spawns the replacement.
			if (!NetworkInfo.LocalInfo.isServer) {
				return;
			}

			var newBall = Manager<BallManager>.Inst.GetNewBallFromPool();
			var newBallRB = newBall.GetComponent<Rigidbody2D>();
			newBall.ResetAtPosition(Destination.position, true);
			var teleporter = Destination.GetComponent<Teleporter>();
			if (teleporter) {
				teleporter.TemporarilyIgnore(newBall.gameObject);
			}
			switch (AngleMode) {
				case Mode.None:
					newBallRB.velocity = velocity;
					break;
				case Mode.MiniGolf:
					// The ball exits along the destination's local up axis at the incoming speed.
					var destDirection = Destination.transform.TransformDirection(0, 1, 0);
					newBallRB.velocity = destDirection * velocity.magnitude;
					break;
				case Mode.RelativeReflection:
					var curPortalDirection = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
					var incomingBallDirection = Mathf.Atan2(velocity.y, velocity.x);

					var destPortalDirection = Destination.rotation.eulerAngles.z * Mathf.Deg2Rad;
					// Mirrors the incoming angle about the entry portal's angle and turns it to
					// the exit portal. Entry at 0, incoming at 30 and exit at 90 degrees give 90 +
					// (0 - 30) = 60 degrees.
					var newBallDirection = destPortalDirection + (curPortalDirection - incomingBallDirection);
					var reflectedVelocity = new Vector2(Mathf.Cos(newBallDirection), Mathf.Sin(newBallDirection));

					newBallRB.velocity = reflectedVelocity * velocity.magnitude;
					break;
			}

			// The chosen velocity is saved, and the ball is held still with its puck disabled
			// until the delayed call restores it. That call caps the magnitude at 20, so a speed
			// of 30 comes out as 20.
			var newVelocity = newBallRB.velocity;
			newBallRB.velocity = Vector2.zero;
			newBall.SetInfluencingInput(null);
			newBall.Stop();
			newBall.NetworkDisablePuck = true;
			eventManager.Delay(() =>
			{
				newBallRB.velocity = newVelocity.normalized * Mathf.Min(newVelocity.magnitude, 20f);
				newBall.NetworkDisablePuck = false;
				var spawner = Destination.GetComponent<SpecialOrbEmitter>();
				if (spawner) {
					spawner.SpawnSpecialOrb();
				}
				newBall.FireBallTeleported(this);
			}, TeleporterDelay);
			// These copies run at once, not after the delay.
			newBall.NetworkCurrentBaseSpeed = ball.CurrentBaseSpeed;
			newBall.NetworkExtraSpeed = ball.ExtraSpeed;
			newBall.NetworkExtraSpeed2 = ball.ExtraSpeed2;
			newBall.NetworkOnHitSecondsPausedMultiplier = ball.OnHitSecondsPausedMultiplier;
			newBall.NetworkLatestHitter = ball.LatestHitter;
			newBall.NetworkSecondToLastHitter = ball.SecondToLastHitter;
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		// Leaving the trigger ends the ignore before its timer runs out.
		temporarilyIgnore.Remove(other.gameObject);
	}

	private void TemporarilyIgnore(GameObject obj)
	{
		// On the server the local call below and the RPC can both run; assigning by key makes the
		// repeat harmless.
		if (isServer) {
			RpcTemporarilyIgnore(obj);
		}

		DoTemporarilyIgnore(obj);
	}

	[ClientRpc]
	public void RpcTemporarilyIgnore(GameObject obj)
	{
		DoTemporarilyIgnore(obj);
	}

	private void DoTemporarilyIgnore(GameObject obj)
	{
		temporarilyIgnore[obj] = TEMPORARILY_IGNORE_TIME;
	}

	private void OnDrawGizmos()
	{
		if (Destination) {
			Gizmos.color = new Color(1, 1, 0, 0.5f);
			Gizmos.DrawWireSphere(Destination.position, 0.25f);

			switch (AngleMode) {
				case Mode.None:
					break;
				case Mode.MiniGolf:
					// Shows the MiniGolf exit direction, which is the destination's local up.
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(0, 0.5f, 0));
					Gizmos.DrawWireSphere(Destination.position + Destination.transform.TransformDirection(0, 0.5f, 0), 0.1f);
					break;
				case Mode.RelativeReflection:
					Gizmos.color = new Color(0.2f, 0.8f, 1, 0.5f);
					// Draws two fans of five lines in different colours, one toward the
					// destination's local +y and one toward -y.
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(-0.5f, +0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(-0.25f, +0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(0, +0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(+0.25f, +0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(+0.5f, +0.4f, 0));

					Gizmos.color = new Color(1, 0.55f, 0.18f, 0.5f);
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(-0.5f, -0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(-0.25f, -0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(0, -0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(+0.25f, -0.4f, 0));
					Gizmos.DrawLine(Destination.position, Destination.position + Destination.transform.TransformDirection(+0.5f, -0.4f, 0));
					break;
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		if (Destination) {
			Gizmos.color = Color.white;
			Gizmos.DrawLine(transform.position, Destination.position);
			Gizmos.DrawWireSphere(transform.position, 0.25f);
			var lerp = Vector3.Lerp(transform.position, Destination.position, 0.5f);
			var dir = (Destination.position - transform.position).normalized;
			var rad = Mathf.Atan2(dir.y, dir.x);
			// Two lines of length 1, turned 2.8 radians to either side of the travel direction,
			// form an arrowhead at the midpoint that points toward Destination.
			Gizmos.DrawLine(lerp, lerp + new Vector3(Mathf.Cos(rad + 2.8f), Mathf.Sin(rad + 2.8f)));
			Gizmos.DrawLine(lerp, lerp + new Vector3(Mathf.Cos(rad - 2.8f), Mathf.Sin(rad - 2.8f)));
		}
	}
}
