// Stand-in for UnityEngine 2D bodies, colliders and joints: what Physics2D.Simulate moves and tests.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		internal static readonly List<Rigidbody2D> live = new List<Rigidbody2D>();
		public Vector2 velocity;
		public float mass = 1, drag;
		Vector2 force;
		internal Vector2 at;

		void OnEnable() => live.Add(this);
		void OnDisable() => live.Remove(this);

		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}

		public void AddForce(Vector2 f) => force += f;

		/// <summary>
		/// Unlike Unity, which also applies gravity to a body, this step changes velocity only by
		/// AddForce forces and drag.
		/// </summary>
		internal Vector2 Integrate(float dt)
		{
			velocity = (velocity + force / mass * dt) / (1 + drag * dt);
			force = Vector2.zero;
			return velocity;
		}
	}

	public abstract class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> live = new List<Collider2D>();
		public Vector2 offset;
		public bool isTrigger;

		void OnEnable() => live.Add(this);
		void OnDisable() => live.Remove(this);

		internal abstract Shape2D Shape();
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		// The world axis-aligned box that holds the transformed box.
		internal override Shape2D Shape()
		{
			// For a turned box Unity tests the rotated box itself, not this larger enclosing one.
			Vector2 c = transform.TransformPoint(offset);
			Vector2 x = (Vector2)transform.TransformPoint(offset + new Vector2(size.x / 2, 0)) - c, y = (Vector2)transform.TransformPoint(offset + new Vector2(0, size.y / 2)) - c;
			return new Shape2D { c = c, h = new Vector2(System.Math.Abs(x.x) + System.Math.Abs(y.x), System.Math.Abs(x.y) + System.Math.Abs(y.y)) };
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override Shape2D Shape()
		{
			Vector2 c = transform.TransformPoint(offset);
			Vector2 x = transform.TransformPoint(offset + new Vector2(radius, 0)), y = transform.TransformPoint(offset + new Vector2(0, radius));
			return new Shape2D { c = c, r = System.Math.Max((x - c).magnitude, (y - c).magnitude) };
		}
	}

	// Held as data: the soul flames' springs only look springy.
	public class SpringJoint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
		public Vector2 anchor;
		public float distance = 1, frequency = 1;
	}
}
