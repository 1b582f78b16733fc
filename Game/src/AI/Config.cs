using System;

namespace AI
{
	[Serializable]
	public class Config
	{
		/// <summary>
		/// A puck nearer than this is chased; a farther one leaves the AI to defend its goal.
		/// </summary>
		public float PuckOffenseDistance = 4f;
		/// <summary>
		/// A puck nearer than this is in reach of a swing.
		/// </summary>
		public float MinSwingDistance = 1.5f;
		/// <summary>
		/// Full width in degrees of the random error added to every swing's aim.
		/// </summary>
		public float SwingAngleVariance = 20f;
	}
}
