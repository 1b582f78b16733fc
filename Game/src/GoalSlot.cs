/// <summary>
/// A player's place at a goal: two slots per goal (see EnumExtensions.getGoalId), goals 1 to 4.
/// </summary>
public enum GoalSlot
{
	None = -1,
	Goal1A,
	Goal1B,
	Goal2A,
	Goal2B,
	Goal3A,
	Goal3B,
	Goal4A,
	Goal4B
}
