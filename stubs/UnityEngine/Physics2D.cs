// Stand-in for UnityEngine 2D physics: bodies integrate velocity, box/circle contacts raise the 2D messages, casts honour layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct ContactFilter2D
	{
		public LayerMask layerMask;
		public bool useLayerMask;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		internal float distance;
		public Transform transform => collider ? collider.transform : null;
	}

	public struct ContactPoint2D
	{
		public Vector2 point, normal, relativeVelocity;
	}

	public class Collision2D
	{
		internal Collider2D collider;
		internal Rigidbody2D rigidbody;
		internal ContactPoint2D[] contacts;
		public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider.gameObject;

		public int GetContacts(ContactPoint2D[] into)
		{
			var n = Math.Min(into.Length, contacts.Length);
			Array.Copy(contacts, into, n);
			return n;
		}
	}

	// A box core (centre c, half extents h) grown by radius r: a circle has h = 0, a box r = 0.
	internal struct Shape2D
	{
		public Vector2 c, h;
		public float r;

		public Vector2 Closest(Vector2 p)
		{
			var q = new Vector2(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y));
			var d = p - q;
			return d.magnitude <= r ? p : q + d.normalized * r;
		}
	}

	public static class Physics2D
	{
		const float Skin = 0.01f, MaxMove = 0.1f;
		static readonly bool[,] ignored = new bool[32, 32];
		static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>();
		static Dictionary<(Collider2D, Collider2D), Contact> touching = new Dictionary<(Collider2D, Collider2D), Contact>();

		class Contact
		{
			public bool trigger;
			public Rigidbody2D ba, bb;
			public Vector2 point, normal, relative;
		}

		// The start sets the project's layer collision matrix with this.
		public static void IgnoreLayerCollision(int a, int b, bool ignore = true) => ignored[a, b] = ignored[b, a] = ignore;

		public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
		{
			if (a.GetInstanceID() > b.GetInstanceID()) (a, b) = (b, a);
			if (ignore) ignoredPairs.Add((a, b));
			else ignoredPairs.Remove((a, b));
		}

		public static bool Simulate(float step)
		{
			ignoredPairs.RemoveWhere(p => !p.Item1 || !p.Item2);
			var cols = Collider2D.live.ToArray();
			var shapes = new Shape2D[cols.Length];
			var owner = new Rigidbody2D[cols.Length];
			var moves = new bool[cols.Length];
			for (var i = 0; i < cols.Length; i++)
			{
				shapes[i] = cols[i].Shape();
				owner[i] = cols[i].GetComponentInParent<Rigidbody2D>();
				if (moves[i] = owner[i]) shapes[i].c -= owner[i].position;
			}
			var fastest = 0f;
			foreach (var b in Rigidbody2D.live)
			{
				b.at = b.position;
				fastest = Math.Max(fastest, b.Integrate(step).magnitude * step);
			}
			var steps = Math.Clamp((int)Math.Ceiling(fastest / MaxMove), 1, 16);
			var now = new Dictionary<(Collider2D, Collider2D), Contact>();
			for (var s = 0; s < steps; s++)
			{
				foreach (var b in Rigidbody2D.live) b.at += b.velocity * (step / steps);
				for (var i = 0; i < cols.Length; i++)
					for (var j = 0; j < cols.Length && moves[i]; j++)
					{
						if (j == i || moves[j] && j < i) continue;
						Collider2D a = cols[i], b = cols[j];
						Rigidbody2D ra = owner[i], rb = owner[j];
						if (ra == rb || ignored[a.gameObject.layer, b.gameObject.layer]) continue;
						Shape2D sa = shapes[i], sb = shapes[j];
						sa.c += ra.at;
						if (moves[j]) sb.c += rb.at;
						if (a.GetInstanceID() > b.GetInstanceID()) { (a, b, ra, rb, sa, sb) = (b, a, rb, ra, sb, sa); }
						if (!ignoredPairs.Contains((a, b)) && Touch(sa, sb, out var n, out var pen, out var point))
							Resolve(a, b, ra, rb, n, pen, point, now);
					}
			}
			foreach (var b in Rigidbody2D.live) b.position = b.at;

			foreach (var pair in now)
				Send(pair.Key.Item1, pair.Key.Item2, pair.Value, touching.ContainsKey(pair.Key) ? "Stay" : "Enter");
			foreach (var pair in touching)
				if (!now.ContainsKey(pair.Key)) Send(pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit");
			touching = now;
			return true;
		}

		static void Resolve(Collider2D a, Collider2D b, Rigidbody2D ra, Rigidbody2D rb, Vector2 n, float pen, Vector2 point, Dictionary<(Collider2D, Collider2D), Contact> now)
		{
			var trigger = a.isTrigger || b.isTrigger;
			Vector2 va = ra ? ra.velocity : Vector2.zero, vb = rb ? rb.velocity : Vector2.zero;
			if (!now.ContainsKey((a, b)))
				now[(a, b)] = new Contact { trigger = trigger, ba = ra, bb = rb, point = point, normal = n, relative = va - vb };
			if (trigger) return;
			float ia = ra ? 1 / ra.mass : 0, ib = rb ? 1 / rb.mass : 0;
			if (pen > 0)
			{
				if (ra) ra.at += n * (pen * ia / (ia + ib));
				if (rb) rb.at -= n * (pen * ib / (ia + ib));
			}
			var vn = Vector2.Dot(va - vb, n);
			if (vn >= 0) return;
			// The factor 2 makes every solid contact send a body back with its full normal speed,
			// and no friction or spin is applied. In Unity, the default 2D physics material has
			// friction 0.4 and bounciness 0, and contacts can make bodies rotate.
			var j = -2 * vn / (ia + ib);
			if (ra) ra.velocity += n * (j * ia);
			if (rb) rb.velocity -= n * (j * ib);
		}

		// Normal points from b to a; pen > 0 is overlap, down to -Skin counts as touching.
		static bool Touch(Shape2D a, Shape2D b, out Vector2 n, out float pen, out Vector2 point)
		{
			var d = a.c - b.c;
			var hs = a.h + b.h;
			float gx = Math.Abs(d.x) - hs.x, gy = Math.Abs(d.y) - hs.y, sx = d.x < 0 ? -1 : 1, sy = d.y < 0 ? -1 : 1;
			if (gx > 0 || gy > 0)
			{
				var g = new Vector2(Math.Max(gx, 0) * sx, Math.Max(gy, 0) * sy);
				n = g.normalized;
				pen = a.r + b.r - g.magnitude;
			}
			else if (gx > gy) { n = new Vector2(sx, 0); pen = a.r + b.r - gx; }
			else { n = new Vector2(0, sy); pen = a.r + b.r - gy; }
			point = new Vector2(Face(a.c.x, a.h.x, b.c.x, b.h.x, gx, sx), Face(a.c.y, a.h.y, b.c.y, b.h.y, gy, sy)) + n * b.r;
			return pen > -Skin;
		}

		static float Face(float ac, float ah, float bc, float bh, float gap, float sign) =>
			gap > 0 ? bc + sign * bh : (Math.Max(ac - ah, bc - bh) + Math.Min(ac + ah, bc + bh)) / 2;

		static void Send(Collider2D a, Collider2D b, Contact c, string phase)
		{
			if (c.trigger)
			{
				Deliver(a, c.ba, "OnTrigger" + phase + "2D", b);
				Deliver(b, c.bb, "OnTrigger" + phase + "2D", a);
				return;
			}
			var exit = phase == "Exit";
			Deliver(a, c.ba, "OnCollision" + phase + "2D", new Collision2D { collider = b, rigidbody = c.bb,
				contacts = exit ? new ContactPoint2D[0] : new[] { new ContactPoint2D { point = c.point, normal = c.normal, relativeVelocity = c.relative } } });
			Deliver(b, c.bb, "OnCollision" + phase + "2D", new Collision2D { collider = a, rigidbody = c.ba,
				contacts = exit ? new ContactPoint2D[0] : new[] { new ContactPoint2D { point = c.point, normal = -c.normal, relativeVelocity = -c.relative } } });
		}

		static void Deliver(Collider2D self, Rigidbody2D body, string message, object arg)
		{
			if (!self || !self.gameObject.activeInHierarchy) return;
			self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (body && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
			Cast(origin, Vector2.zero, 0, direction, distance, filter.useLayerMask ? filter.layerMask.value : -1, false, results);

		public static int CircleCast(Vector2 origin, float radius, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
			Cast(origin, Vector2.zero, radius, direction, distance, filter.useLayerMask ? filter.layerMask.value : -1, false, results);

		/// <summary>
		/// The angle is ignored and the box is always cast axis-aligned, while Unity rotates the
		/// box by angle degrees.
		/// </summary>
		public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
			Cast(origin, size / 2, 0, direction, distance, filter.useLayerMask ? filter.layerMask.value : -1, false, results);

		public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = -5) =>
			Cast(origin, Vector2.zero, radius, direction, distance, layerMask, true, results);

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
		{
			var hit = new RaycastHit2D[1];
			Cast(origin, Vector2.zero, radius, direction, distance, layerMask, true, hit);
			return hit[0];
		}

		// Filters (ContactFilter2D) leave triggers out; the layer-mask forms hit them, as Unity's defaults do.
		static int Cast(Vector2 origin, Vector2 half, float radius, Vector2 direction, float distance, int mask, bool triggers, RaycastHit2D[] results)
		{
			var d = direction.normalized;
			var hits = new List<RaycastHit2D>();
			foreach (var c in Collider2D.live)
			{
				if ((mask & 1 << c.gameObject.layer) == 0 || c.isTrigger && !triggers) continue;
				var s = c.Shape();
				var t = Ray(origin - s.c, d, s.h + half, s.r + radius, distance);
				if (t >= 0) hits.Add(new RaycastHit2D { collider = c, point = s.Closest(origin + d * t), distance = t });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			var n = Math.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, n);
			return n;
		}

		// First t in [0, max] where o + d t enters the box of half extents h grown by r around the origin; -1 if none.
		static float Ray(Vector2 o, Vector2 d, Vector2 h, float r, float max)
		{
			var t = Slab(o, d, new Vector2(h.x + r, h.y), max);
			if (r <= 0) return t;
			t = Min(t, Slab(o, d, new Vector2(h.x, h.y + r), max));
			for (var i = 0; i < 4; i++) t = Min(t, Circle(o - new Vector2(i < 2 ? h.x : -h.x, i % 2 == 0 ? h.y : -h.y), d, r, max));
			return t;
		}

		static float Min(float a, float b) => a < 0 ? b : b < 0 ? a : Math.Min(a, b);

		static float Slab(Vector2 o, Vector2 d, Vector2 h, float max)
		{
			float t0 = 0, t1 = max;
			return Axis(o.x, d.x, h.x, ref t0, ref t1) && Axis(o.y, d.y, h.y, ref t0, ref t1) && t0 <= t1 ? t0 : -1;
		}

		static bool Axis(float o, float d, float h, ref float t0, ref float t1)
		{
			if (Math.Abs(d) < 1e-9f) return Math.Abs(o) <= h;
			float a = (-h - o) / d, b = (h - o) / d;
			t0 = Math.Max(t0, Math.Min(a, b));
			t1 = Math.Min(t1, Math.Max(a, b));
			return true;
		}

		static float Circle(Vector2 o, Vector2 d, float r, float max)
		{
			var c = o.sqrMagnitude - r * r;
			if (c <= 0) return 0;
			var b = Vector2.Dot(o, d);
			var disc = b * b - c;
			if (b >= 0 || disc < 0) return -1;
			var t = -b - (float)Math.Sqrt(disc);
			return t <= max ? t : -1;
		}
	}
}
