/// <summary>
/// Facing of a character; animation names are built from the state and these names, e.g. "RunLeft".
/// </summary>
public enum Direction
{
	None,
	Up,
	Down,
	Left,
	Right
}
