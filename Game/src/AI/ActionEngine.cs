using System.Collections.Generic;
using UnityEngine;

namespace AI
{
	/// <summary>
	/// Picks what a player's AI does. Among the states whose precondition holds and whose cooldown
	/// has passed, the one with the highest priority wins (the first listed on a tie). Its act is
	/// worked out once and kept for the state's duration, unless a state of higher priority becomes
	/// possible first.
	/// </summary>
	public class ActionEngine : MonoBehaviour
	{
		public List<State> States = new List<State>();

		private State current;
		private Act currentAct;
		private float currentStartTime;
		/// <summary>
		/// Cooldowns count from the time a state was last picked.
		/// </summary>
		private readonly Dictionary<State, float> lastPickTimes = new Dictionary<State, float>();

		public Act GetAct(WorldData world, Config config, int playerId)
		{
			bool keepCurrent = current != null && Time.time - currentStartTime < current.Duration;
			State best = null;
			foreach (var state in States)
			{
				if (best != null && state.Priority <= best.Priority) continue;
				if (keepCurrent && state.Priority <= current.Priority) continue;
				if (lastPickTimes.TryGetValue(state, out float lastPick) && Time.time - lastPick < state.Cooldown) continue;
				if (state.Precondition(world, config, playerId)) best = state;
			}

			if (best == null)
			{
				if (keepCurrent) return currentAct;
				best = State.DEFAULT;
			}

			current = best;
			currentStartTime = Time.time;
			lastPickTimes[best] = Time.time;
			currentAct = best.GetAct(world, config, playerId);
			return currentAct;
		}
	}
}
