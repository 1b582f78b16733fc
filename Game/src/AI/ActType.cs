namespace AI
{
	/// <summary>
	/// MoveTo and SwingTo carry a world point, MoveDir, SwingDir and CurveDir a direction.
	/// </summary>
	public enum ActType
	{
		None,
		MoveTo,
		MoveDir,
		SwingTo,
		SwingDir,
		CurveDir,
	}
}
