/// <summary>
/// An input a Cursor passes to its target, also sent as the message "OnCursorInput" + name.
/// </summary>
public enum CursorInput
{
	Up,
	Down,
	Left,
	Right,
	Action1,
	Action2,
	Action3,
	Action4,
	Menu
}
