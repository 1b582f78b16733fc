/// <summary>
/// State of a player slot. 0 means the slot has no player; None, Inactive and NotPlaying are other
/// names for it.
/// </summary>
public enum PlayerStatus
{
	Unjoined,
	Selecting,
	Joined,
	AI,
	None = Unjoined,
	Inactive = Unjoined,
	NotPlaying = Unjoined
}
