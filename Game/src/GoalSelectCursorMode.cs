/// <summary>
/// The state of a goal-select cursor: free, locked in, or picking an AI's character.
/// </summary>
public enum GoalSelectCursorMode
{
	Unlocked,
	LockedIn,
	SelectingAICharacter
}
