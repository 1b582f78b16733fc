/// <summary>
/// A button whose icon ControllerManager picks by controller type.
/// </summary>
public enum ControllerButton
{
	Accept,
	Back,
	Extra,
	Start,
	SpecialActive
}
