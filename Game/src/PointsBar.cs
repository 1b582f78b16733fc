/*
 * Highlights the chosen point count from the options and lets cursor left and right change it,
 * wrapping within 1–9 and writing the result back. It also runs in the editor, where Update calls
 * Start each time to fetch the manager.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PointsBar : MonoBehaviour
{
	public const int MAX_POINTS = 9;

	public GameMode GameMode;
	[Range(1, MAX_POINTS)]
	public int CurrentPoints = 3;
	public TextMesh GameModeText;
	public GameObject[] PointNumberHighlights;

	OptionsManager optionsManager;

	void Start()
	{
		optionsManager = Manager<OptionsManager>.Inst;

		GameMode = optionsManager.Options.GameMode;
		CurrentPoints = optionsManager.Options.GamePoints;
		// Highlight i stands for i + 1 points.
		for (int i = 0; i < PointNumberHighlights.Length; i++) PointNumberHighlights[i].SetActive(i == CurrentPoints - 1);
	}

	void Update()
	{
		if (!Application.isPlaying) Start();

		GameMode = optionsManager.Options.GameMode;
		CurrentPoints = optionsManager.Options.GamePoints;
		for (int i = 0; i < PointNumberHighlights.Length; i++) PointNumberHighlights[i].SetActive(i == CurrentPoints - 1);
	}

	void OnCursorInputLeft()
	{
		// Wraps 1 down to 9: ((1 - 2 + 9) % 9) + 1 = 9. The right step wraps 9 up to 1: (9 + 9) %
		// 9 + 1 = 1.
		CurrentPoints = ((CurrentPoints - 1 - 1 + MAX_POINTS) % MAX_POINTS) + 1;
		optionsManager.Options.GamePoints = CurrentPoints;
	}

	void OnCursorInputRight()
	{
		CurrentPoints = ((CurrentPoints - 1 + 1 + MAX_POINTS) % MAX_POINTS) + 1;
		optionsManager.Options.GamePoints = CurrentPoints;
	}
}
