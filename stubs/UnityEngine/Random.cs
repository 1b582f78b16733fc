// Stand-in for UnityEngine: Random, a seedable xorshift128 generator.
namespace UnityEngine
{
	public static class Random
	{
		static uint x, y, z, w;

		/// <summary>
		/// Seed 0 makes every run repeat the same sequence, while Unity seeds its generator
		/// randomly at startup.
		/// </summary>
		static Random() => InitState(0);

		public struct State { internal uint x, y, z, w; }

		public static State state
		{
			get => new State { x = x, y = y, z = z, w = w };
			set { x = value.x; y = value.y; z = value.z; w = value.w; }
		}

		public static void InitState(int seed)
		{
			x = (uint)seed;
			y = x * 1812433253u + 1;
			z = y * 1812433253u + 1;
			w = z * 1812433253u + 1;
		}

		static uint Next()
		{
			var t = x ^ (x << 11);
			x = y; y = z; z = w;
			return w = w ^ (w >> 19) ^ t ^ (t >> 8);
		}

		public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));

		public static Vector2 insideUnitCircle
		{
			get
			{
				var angle = value * 2 * Mathf.PI;
				var r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
			}
		}
	}
}
