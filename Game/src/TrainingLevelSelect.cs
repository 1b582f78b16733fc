/*
 * TrainingLevelOption tags a training level with its highscore prefix. TrainingLevelSelect caches
 * each option's Rank, Highscore and medal children in Awake. In Start it makes the training
 * cursor's Action2 return to the characters screen. Each frame it shows player 1's character's
 * score, rank name, rank colour and medals for every level.
 */
using UnityEngine;

public class TrainingLevelOption : MonoBehaviour
{
	public string HighscorePrefix;
}

public class TrainingLevelSelect : MonoBehaviour
{
	/// <summary>
	/// Indexed by the rank from GetRank, together with RankColors.
	/// </summary>
	public string[] Ranks = { "Beginner", "Amateur", "Master", "Legend" };
	public Color[] RankColors = new Color[4];
	public Animator[] PlayerPanels;
	public Cursor TrainingCursor;
	public Animator MenuAnimator;
	public TrainingLevelOption[] TrainingLevelOptions;

	TextMesh[] rankTexts;
	StrokedText[] rankStrokedTexts;
	TextMesh[] highscoreTexts;
	GameObject[] medal1s, medal2s, medal3s;

	void Awake()
	{
		// These arrays run parallel to TrainingLevelOptions, by index.
		rankTexts = new TextMesh[TrainingLevelOptions.Length];
		rankStrokedTexts = new StrokedText[TrainingLevelOptions.Length];
		highscoreTexts = new TextMesh[TrainingLevelOptions.Length];
		medal1s = new GameObject[TrainingLevelOptions.Length];
		medal2s = new GameObject[TrainingLevelOptions.Length];
		medal3s = new GameObject[TrainingLevelOptions.Length];
		for (int i = 0; i < TrainingLevelOptions.Length; i++)
		{
			rankTexts[i] = TrainingLevelOptions[i].transform.Find("Rank").GetComponent<TextMesh>();
			rankStrokedTexts[i] = TrainingLevelOptions[i].transform.Find("Rank").GetComponent<StrokedText>();
			highscoreTexts[i] = TrainingLevelOptions[i].transform.Find("Highscore").GetComponent<TextMesh>();
			medal1s[i] = TrainingLevelOptions[i].transform.Find("Medal1").gameObject;
			medal2s[i] = TrainingLevelOptions[i].transform.Find("Medal2").gameObject;
			medal3s[i] = TrainingLevelOptions[i].transform.Find("Medal3").gameObject;
		}
	}

	void Start()
	{
		TrainingCursor.OnCursorInput += (cursor, input) =>
		{
			if (input == CursorInput.Action2)
			{
				// Joined players' panels go from ready back to joined, and the rest are unhidden.
				// This undoes the levels-screen panel states set in Menu.Start.
				for (int i = 0; i < PlayerPanels.Length; i++) PlayerPanels[i].Play(Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Joined ? "Unready" : "Unhide");
				MenuAnimator.Play("LevelsToCharacters");
				Manager<AudioManager>.Inst.Play("MenuBack");
			}
		};
	}

	void Update()
	{
		// With no player packs the lookup uses an empty name; a null result skips the whole
		// update.
		CharacterPack mainPlayerChar = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst.PlayerPacks.Length == 0 ? "" : Manager<PlayerManager>.Inst[1].Character];
		if (mainPlayerChar != null)
		{
			for (int i = 0; i < TrainingLevelOptions.Length; i++)
			{
				TrainingLevelOption option = TrainingLevelOptions[i];
				HighscoreRecord highscore = mainPlayerChar.Highscores.Find(option.HighscorePrefix, (item, name) => item.Name == name);
				// A level with no record counts as a score of 0.
				int score = highscore == null ? 0 : highscore.Score;
				int rank = Manager<HighscoreManager>.Inst.GetRank(option.HighscorePrefix, score);

				rankTexts[i].text = Ranks[rank];
				rankTexts[i].color = RankColors[rank];
				// The stroke is the rank colour moved 25% toward black.
				rankStrokedTexts[i].StrokeColor = Color.Lerp(RankColors[rank], Color.black, 0.25f);
				highscoreTexts[i].text = score.ToString();
				// Rank 0 shows no medals and rank 3 shows all three.
				medal1s[i].SetActive(rank >= 1);
				medal2s[i].SetActive(rank >= 2);
				medal3s[i].SetActive(rank >= 3);
			}
		}
	}
}
