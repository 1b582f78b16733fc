namespace AI
{
	/// <summary>
	/// Ordered from lowest to highest; the action engine prefers the highest.
	/// </summary>
	public enum Priority
	{
		Default,
		Medium,
		High,
		Critical,
		OMG,
	}
}
