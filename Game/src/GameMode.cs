/// <summary>
/// The kinds of match a game can be set up to play.
/// </summary>
public enum GameMode
{
	Elimination,
	Regulation,
	Training
}
