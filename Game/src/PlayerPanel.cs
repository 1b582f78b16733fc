/*
 * Each frame fills one character-select panel for PlayerId, using PlayerManager and
 * CharacterManager. It sets the colour, the label and the portrait. A human player gets the stats
 * panel; an AI gets the difficulty panel, a greyed colour and a CPU label instead.
 */
using UnityEngine;

public class PlayerPanel : MonoBehaviour
{
	public const int PLAYERS = 4;
	public static readonly string[] PLAYER_TEXTS = new[] { "P1", "P2", "P3", "P4" };
	public static readonly string[] AI_TEXTS = new[] { "CPU\n1", "CPU\n2", "CPU\n3", "CPU\n4" };

	[Range(1, PLAYERS)]
	public int PlayerId;
	SpriteRenderer Portrait, Background1, Background2;
	TextMesh PlayerText;
	StatsPanel StatsPanel;
	DifficultyPanel DifficultyPanel;
	ButtonSprite BackButton;

	CharacterManager characterManager;
	PlayerManager playerManager;

	void Start()
	{
		Portrait = transform.Find("Panel/LargePortrait").GetComponent<SpriteRenderer>();
		Background1 = transform.Find("Panel/BackgroundColored1").GetComponent<SpriteRenderer>();
		Background2 = transform.Find("Panel/BackgroundColored2").GetComponent<SpriteRenderer>();
		PlayerText = transform.Find("PlayerText").GetComponent<TextMesh>();
		StatsPanel = GetComponentInChildren<StatsPanel>();
		DifficultyPanel = GetComponentInChildren<DifficultyPanel>();
		BackButton = transform.Find("Panel/OButton").GetComponent<ButtonSprite>();

		characterManager = Manager<CharacterManager>.Inst;
		playerManager = Manager<PlayerManager>.Inst;
	}

	void Update()
	{
		PlayerPack player = playerManager[PlayerId];
		CharacterPack character = characterManager[player.Character];
		bool isAI = player.Status == PlayerStatus.AI;
		StatsPanel.gameObject.SetActive(!isAI);
		DifficultyPanel.gameObject.SetActive(isAI);
		// AI colours are moved 75% of the way toward grey.
		Color color = isAI ? Color.Lerp(player.Color, Color.gray, 0.75f) : player.Color;
		Background1.color = color;
		Background2.color = color;
		// PlayerId 1–4 maps to text index 0–3.
		PlayerText.text = (isAI ? AI_TEXTS : PLAYER_TEXTS)[PlayerId - 1];
		// With no character, the portrait is blank, both stats are 0 and the turbo shows "N/A".
		Portrait.sprite = character != null ? character.CharacterPanelPortait : null;
		StatsPanel.Speed = character != null ? character.Speed : 0;
		StatsPanel.Strength = character != null ? character.Strength : 0;
		StatsPanel.TurboText = character != null ? character.TurboName : "N/A";
		// Difficulty levels are indexed by player slot, PlayerId - 1.
		DifficultyPanel.Level = AIManager.Inst.DifficultyLevels[PlayerId - 1];
		BackButton.ControllerIndex = PlayerId;
	}
}
