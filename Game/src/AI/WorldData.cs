using System;
using System.Collections.Generic;

namespace AI
{
	/// <summary>
	/// What every AI sees; AIManager refreshes it each physics step while AI is enabled.
	/// </summary>
	[Serializable]
	public class WorldData
	{
		public List<Player> Players;
		public List<Ball> Balls;
		public List<AIZone> GoalDefenseZones;
		public List<AIZone> PuckDefenseZones;
		public List<AIZone> AttackZones;
	}
}
