/// <summary>
/// What the camera frames: its camera targets, the one target to focus, or its largest view.
/// </summary>
public enum ZoomMode
{
	CameraTarget,
	FocusTarget,
	MaxLimit
}
