using System;

namespace AI
{
	/// <summary>
	/// Bit flags, so one zone can serve several roles.
	/// </summary>
	[Flags]
	public enum ZoneType
	{
		None = 0,
		AttackTarget = 1,
		DefensePosition = 2,
		PuckDefenseZone = 4,
	}
}
