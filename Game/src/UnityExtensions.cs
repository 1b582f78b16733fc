using UnityEngine;

/// <summary>
/// Small helpers on Unity's value types and components. Angles are in radians for angle() and in
/// degrees everywhere else.
/// </summary>
public static class UnityExtensions
{
	public static Vector3 withX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
	public static Vector3 withY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
	public static Vector3 withZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
	public static Vector2 withY(this Vector2 v, float y) => new Vector2(v.x, y);
	public static Vector3 plusX(this Vector3 v, float x) => new Vector3(v.x + x, v.y, v.z);
	public static Vector3 plusY(this Vector3 v, float y) => new Vector3(v.x, v.y + y, v.z);
	public static Vector3 plusZ(this Vector3 v, float z) => new Vector3(v.x, v.y, v.z + z);
	public static Vector3 scaledWith(this Vector3 v, Vector3 scale) => new Vector3(v.x * scale.x, v.y * scale.y, v.z * scale.z);
	public static Vector2 to2(this Vector3 v) => new Vector2(v.x, v.y);
	public static Vector3 to3(this Vector2 v, float z = 0) => new Vector3(v.x, v.y, z);
	public static Color withAlpha(this Color c, float a) => new Color(c.r, c.g, c.b, a);

	public static float angle(this Vector2 v) => Mathf.Atan2(v.y, v.x);
	public static float angleDeg(this Vector2 v) => v.angle() * Mathf.Rad2Deg;

	/// <summary>
	/// Turned anticlockwise by the angle in degrees.
	/// </summary>
	public static Vector2 Rotate(this Vector2 v, float degrees)
	{
		float rad = degrees * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
		return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
	}

	/// <summary>
	/// Turned a quarter anticlockwise.
	/// </summary>
	public static Vector2 orthogonal(this Vector2 v) => new Vector2(-v.y, v.x);

	/// <summary>
	/// Unit vector at the angle in degrees.
	/// </summary>
	public static Vector2 toVectorDeg(this float degrees) => new Vector2(Mathf.Cos(degrees * Mathf.Deg2Rad), Mathf.Sin(degrees * Mathf.Deg2Rad));

	public static Vector2 toVector(this Direction direction)
	{
		switch (direction)
		{
			case Direction.Up: return new Vector2(0, 1);
			case Direction.Down: return new Vector2(0, -1);
			case Direction.Left: return new Vector2(-1, 0);
			case Direction.Right: return new Vector2(1, 0);
			default: return Vector2.zero;
		}
	}

	/// <summary>
	/// The facing nearest to the angle in degrees (0 is right, 90 up).
	/// </summary>
	public static Direction toAnimationDirection(this float degrees)
	{
		float a = ((degrees % 360) + 540) % 360 - 180;
		if (a > 45 && a < 135) return Direction.Up;
		if (a < -45 && a > -135) return Direction.Down;
		return a >= 135 || a <= -135 ? Direction.Left : Direction.Right;
	}

	/// <summary>
	/// 1 / f, with f kept at least min, so a zero time scale gives a large finite factor.
	/// </summary>
	public static float inverse(this float f, float min = 1e-6f) => 1 / Mathf.Max(f, min);

	public static int sign(this int i) => i > 0 ? 1 : i < 0 ? -1 : 0;

	public static int countTrueBits(this int bits)
	{
		int count = 0;
		for (uint b = (uint)bits; b != 0; b &= b - 1) count++;
		return count;
	}

	/// <summary>
	/// Index of the lowest set bit, e.g. a layer mask's layer; -1 for 0.
	/// </summary>
	public static int indexOfFirstTrueBit(this int bits)
	{
		for (int i = 0; i < 32; i++)
			if ((bits & 1 << i) != 0) return i;
		return -1;
	}

	public static void PlayFromBeginning(this Animator animator, string stateName, int layer = -1) => animator.Play(stateName, layer, 0);
	public static void PlayAtEnd(this Animator animator, string stateName, int layer = -1) => animator.Play(stateName, layer, 1);

	/// <summary>
	/// Moves the current state to the normalized time.
	/// </summary>
	public static void setNormalizedTime(this Animator animator, float normalizedTime, int layer = -1) =>
		animator.Play(animator.GetCurrentAnimatorStateInfo(Mathf.Max(layer, 0)).fullPathHash, layer, normalizedTime);

	public static void enableEmission(this ParticleSystem particles, bool enable)
	{
		var emission = particles.emission;
		emission.enabled = enable;
	}

	public static void setColor(this ParticleSystem particles, Color color)
	{
		var main = particles.main;
		main.startColor = color;
	}

	public static void setSpeed(this ParticleSystem particles, float speed)
	{
		var main = particles.main;
		main.startSpeed = speed;
	}

	public static T GetComponentInSelfOrChildren<T>(this GameObject obj) where T : Component
	{
		var component = obj.GetComponent<T>();
		return component ? component : obj.GetComponentInChildren<T>(true);
	}

	/// <summary>
	/// Lets the collider pass through every soul-strikable collider of the scene.
	/// </summary>
	public static void EnableSoulStrike(this Collider2D collider) => SetSoulStrike(collider, true);

	public static void DisableSoulStrike(this Collider2D collider) => SetSoulStrike(collider, false);

	static void SetSoulStrike(Collider2D collider, bool passThrough)
	{
		foreach (var strikable in SMSoulStrikable.AllCollidersInCurrentScene)
			Physics2D.IgnoreCollision(collider, strikable, passThrough);
	}
}
