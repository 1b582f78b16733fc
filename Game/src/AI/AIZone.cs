/*
 * Marks a rectangle of the playfield, taken from its BoxCollider2D, that AI states pick target
 * points from and cast against. Awake moves the object to the AI layer, caches the collider and
 * fills a sample array that OnDrawGizmos draws in play mode. GetRandomPoint uses the cached
 * collider, so at runtime it works only after Awake has run.
 */
using UnityEngine;

namespace AI
{
	[RequireComponent(typeof(BoxCollider2D))]
	public class AIZone : MonoBehaviour
	{
		/// <summary>
		/// 0 makes the zone serve every goal; 1 to 4 restricts it to that goal id through
		/// IsForGoal.
		/// </summary>
		[Range(0, 4)]
		public int GoalSpecific = 0;
		public ZoneType Type;
		private BoxCollider2D collider;

		public BoxCollider2D Collider => collider;

		private Vector2[] samples;

		void Awake()
		{
			gameObject.layer = LayerMask.NameToLayer("AI");
			collider = GetComponent<BoxCollider2D>();
			// Kept solid so the casts in State, whose contact filters leave trigger colliders out,
			// still report this zone.
			collider.isTrigger = false;
			// Count is floor(|scale x| × |scale y| × 50), so a 2 × 1.5 scale gives 150 points.
			samples = new Vector2[Mathf.FloorToInt(Mathf.Abs(transform.localScale.x) * Mathf.Abs(transform.localScale.y) * 50.0f)];
			for (int i = 0; i < samples.Length; i++)
			{
				samples[i] = GetRandomPoint();
			}
		}



		public bool IsForGoal(int goalId)
		{
			return GoalSpecific == 0 || GoalSpecific == goalId;
		}

		public Vector2 GetRandomPoint()
		{
			Vector3 cornerTL = transform.TransformPoint(collider.offset.x - collider.size.x / 2, collider.offset.y + collider.size.y / 2, 0);
			Vector3 cornerTR = transform.TransformPoint(collider.offset.x + collider.size.x / 2, collider.offset.y + collider.size.y / 2, 0);
			Vector3 cornerBL = transform.TransformPoint(collider.offset.x - collider.size.x / 2, collider.offset.y - collider.size.y / 2, 0);

			// r runs along the top edge and u down the left edge. Adding a random fraction of each
			// gives a uniform point in the box, even when it is rotated or scaled. For example, a
			// 2 × 1 box at the origin yields x in [-1, 1] and y in [-0.5, 0.5].
			Vector3 r = cornerTR - cornerTL;
			Vector3 u = cornerBL - cornerTL;
			return cornerTL + r * UnityEngine.Random.value + u * UnityEngine.Random.value;
		}

		private void OnDrawGizmos()
		{
			// Awake does not run in edit mode, so the collider is fetched here.
			collider = GetComponent<BoxCollider2D>();
			Gizmos.color = Color.white;
			switch (Type)
			{
				case ZoneType.AttackTarget:
					Gizmos.color = Color.red;
					break;
				case ZoneType.DefensePosition:
					Gizmos.color = Color.cyan;
					break;
				case ZoneType.PuckDefenseZone:
					Gizmos.color = Color.green;
					break;
			}

			if (Application.isPlaying)
			{
				foreach (var sample in samples)
				{
					Gizmos.DrawWireSphere(sample, .05f);
				}
			}
			else
			{
				// In edit mode fresh random points are drawn on each repaint, using the same count
				// formula as Awake.
				int numSamples = Mathf.FloorToInt(Mathf.Abs(transform.localScale.x) * Mathf.Abs(transform.localScale.y) * 50.0f);
				for (int i = 0; i < numSamples; i++)
				{
					Gizmos.DrawWireSphere(GetRandomPoint(), .05f);
				}
			}

			Gizmos.color = Color.white;
			if (GoalSpecific > 0)
			{
				// The centre marker takes the color of the PlayerManager entry indexed by
				// GoalSpecific.
				Gizmos.color = Manager<PlayerManager>.Inst[GoalSpecific].Color;
			}
			Gizmos.DrawSphere(transform.position.to2() + collider.offset, .2f);
		}
	}
}
