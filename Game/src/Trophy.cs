/// <summary>
/// The trophies, one value each, numbered from 0 in the order listed, so inserting one renumbers
/// every value after it.
/// </summary>
public enum Trophy
{
	PlayAnyMultiplayer,
	PlayAnyTraining,
	Play50Multiplayer,
	GetGoldDefenseTraining,
	GetGoldOffenseTraining,
	GetGoldPrecisionTraining,
	PlayAllCharactersMultiplayer,
	Play25Multiplayer4Player,
	BeatOneCupAllDifficultiesAllCharacters,
	BeatAllCupsAllDifficultiesOneCharacter,
	Play200Multiplayer,
	Play500Multiplayer
}
