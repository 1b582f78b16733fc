/*
 * A bar with three options (mode, points, pucks) that can hold one Cursor at a time. TrySetCursor
 * takes a free cursor, remembers the cursor's previous target and points the cursor here.
 * ReturnCursor gives the cursor back to that previous target. While the bar holds it, left and
 * right move between options, and up and down call the selected option's change callback with +1
 * or -1. Update redraws the labels from the options every frame and returns the cursor if it has
 * become inactive.
 */
using UnityEngine;

public class OptionsBar : MonoBehaviour
{
	public const int OPTIONS = 3;
	/// <summary>
	/// The third entry is empty, so mode value 2 shows a blank label.
	/// </summary>
	public static readonly string[] MODE_TEXTS = new[] { GameMode.Elimination.ToString().ToUpper(), GameMode.Regulation.ToString().ToUpper(), "" };
	public static readonly string[] POINTS_TEXTS = new[] { "1 POINT", "2 POINTS", "3 POINTS", "4 POINTS", "5 POINTS", "6 POINTS", "7 POINTS", "8 POINTS", "9 POINTS" };
	public static readonly string[] PUCKS_TEXTS = new[] { "1 PUCK", "2 PUCKS", "3 PUCKS", "4 PUCKS", "5 PUCKS", "6 PUCKS", "7 PUCKS", "8 PUCKS", "9 PUCKS" };

	OptionsManager optionsManager;
	/// <summary>
	/// Indexed by currentOption, in the same order as highlights: 0 mode, 1 points, 2 pucks.
	/// </summary>
	System.Action<int>[] optionChangeCallbacks;
	int currentOption;
	TextMesh modeText, pointsText, pucksText;
	GameObject[] highlights;
	CursorTarget cursorTarget;
	Cursor currentCursor;
	CursorTarget prevTarget;

	void Start()
	{
		optionsManager = Manager<OptionsManager>.Inst;
		optionChangeCallbacks = new[] { (System.Action<int>)optionsManager.Options.ChangeMode, (System.Action<int>)optionsManager.Options.ChangePoints, (System.Action<int>)optionsManager.Options.ChangePucks };
		Transform parent = transform.parent;
		modeText = parent.Find("ModeOption/Text").GetComponent<TextMesh>();
		pointsText = parent.Find("PointsOption/Text").GetComponent<TextMesh>();
		pucksText = parent.Find("PucksOption/Text").GetComponent<TextMesh>();
		highlights = new[] {
			parent.Find("ModeOption/Highlight").gameObject,
			parent.Find("PointsOption/Highlight").gameObject,
			parent.Find("PucksOption/Highlight").gameObject,
		};
		cursorTarget = GetComponent<CursorTarget>();
	}

	void Update()
	{
		// Gives a disabled cursor back, so the bar is not left holding it.
		if (currentCursor && !currentCursor.isActiveAndEnabled) ReturnCursor();
		for (int i = 0; i < highlights.Length; i++) highlights[i].SetActive(currentCursor != null && i == currentOption);
		modeText.text = MODE_TEXTS[(int)optionsManager.Options.GameMode];
		// Maps GamePoints 1–9 to index 0–8. The same applies to Pucks below.
		pointsText.text = POINTS_TEXTS[optionsManager.Options.GamePoints - 1];
		pucksText.text = PUCKS_TEXTS[optionsManager.Options.Pucks - 1];
	}

	/// <summary>
	/// A second cursor is refused with false while one is held, and its target is left unchanged.
	/// </summary>
	public bool TrySetCursor(Cursor cursor, CursorTarget oldTarget)
	{
		if (currentCursor == null)
		{
			currentCursor = cursor;
			prevTarget = oldTarget;
			cursor.CurrentTarget = cursorTarget;
			return true;
		}
		else return false;
	}

	public void ReturnCursor()
	{
		if (currentCursor != null)
		{
			currentCursor.CurrentTarget = prevTarget;
			currentCursor = null;
		}
	}

	void OnCursorInputLeft()
	{
		// Adding OPTIONS before the modulo keeps the result non-negative: from 0, (0 - 1 + 3) % 3
		// = 2 wraps to the last option.
		currentOption = (currentOption - 1 + OPTIONS) % OPTIONS;
	}

	void OnCursorInputRight()
	{
		currentOption = (currentOption + 1) % OPTIONS;
	}

	void OnCursorInputUp()
	{
		optionChangeCallbacks[currentOption](1);
	}

	void OnCursorInputDown()
	{
		optionChangeCallbacks[currentOption](-1);
	}
}
