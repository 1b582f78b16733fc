// Stand-in for UnityEngine: Matrix4x4 (TRS, product, point transforms).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		// Row-major: m[row * 4 + column]; each operation builds a new array, so copies never share a change.
		float[] m;

		/// <summary>
		/// A default matrix, whose array is null, reads as the identity here, while a default
		/// Matrix4x4 in Unity is all zeros.
		/// </summary>
		float this[int r, int c] { get => m == null ? (r == c ? 1 : 0) : m[r * 4 + c]; set { m ??= Identity(); m[r * 4 + c] = value; } }

		static float[] Identity() => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			var r = new Matrix4x4 { m = Identity() };
			Vector3 cx = q * new Vector3(s.x, 0, 0), cy = q * new Vector3(0, s.y, 0), cz = q * new Vector3(0, 0, s.z);
			for (var i = 0; i < 3; i++) { r[i, 0] = cx[i]; r[i, 1] = cy[i]; r[i, 2] = cz[i]; r[i, 3] = pos[i]; }
			return r;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var r = new Matrix4x4 { m = new float[16] };
			for (var i = 0; i < 4; i++)
				for (var j = 0; j < 4; j++)
				{
					float s = 0;
					for (var k = 0; k < 4; k++) s += a[i, k] * b[k, j];
					r[i, j] = s;
				}
			return r;
		}

		public Vector3 MultiplyVector(Vector3 v) => new Vector3(
			this[0, 0] * v.x + this[0, 1] * v.y + this[0, 2] * v.z,
			this[1, 0] * v.x + this[1, 1] * v.y + this[1, 2] * v.z,
			this[2, 0] * v.x + this[2, 1] * v.y + this[2, 2] * v.z);
	}
}
