/*
 * One AI decision: a kind plus one vector whose meaning depends on it.
 */
using UnityEngine;

namespace AI
{
	public struct Act
	{
		public ActType Type;
		public Vector2 VectorData;
	}
}
