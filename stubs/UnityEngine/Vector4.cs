// Stand-in for UnityEngine: Vector4.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w = 0) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Vector4 zero => new Vector4(0, 0, 0, 0);

		public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);

	}
}
