/*
 * Drives the cup menu in two stages. CupCursor browses the options, and each move replays the
 * carousel animations and page circles. Action1 opens the difficulty panel and disables CupCursor
 * so that only DifficultyCursor reads input; Action2 on DifficultyCursor closes the panel again.
 * Action1 on DifficultyCursor fills the player packs and loads the cup's first level, while Update
 * keeps CupManager.CurrentCup and player 1's medals in step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CupLevelSelect : MonoBehaviour {
	public Animator MenuAnimator;
	public Animator[] PlayerPanels;

	public Cursor CupCursor;
	public CupLevelOption[] CupLevelOptions;
	private CupLevelOption currentLevelOption;

	public Animator DifficultyPanel;
	public Cursor DifficultyCursor;

	public GhostPulser LeftArrow;
	public GhostPulser RightArrow;


	[Range(0f, 2f)]
	public float OptionAnimationTime = 0.3f;
	[Range(0f, 2f)]
	public float DifficultyAnimationTime = 0.4f;

	private static readonly string[] ANIM_NAMES = new string[] { "LeftHidden", "1", "2", "3", "RightHidden" };

	public GameObject[] CirclesFull;
	public GameObject[] CirclesFaded;

	private GameObject[] medal1s;
	private GameObject[] medal2s;
	private GameObject[] medal3s;

	private void Awake() {
		medal1s = new GameObject[CupLevelOptions.Length];
		medal2s = new GameObject[CupLevelOptions.Length];
		medal3s = new GameObject[CupLevelOptions.Length];
		// Each option needs children named Medal1, Medal2 and Medal3, because Find returns null
		// when a child is absent.
		for(int i = 0; i < CupLevelOptions.Length; i++) {
			medal1s[i] = CupLevelOptions[i].transform.Find("Medal1").gameObject;
			medal2s[i] = CupLevelOptions[i].transform.Find("Medal2").gameObject;
			medal3s[i] = CupLevelOptions[i].transform.Find("Medal3").gameObject;
		}

		// don't ask - this script executes before any Awake that changes the position of the panel
		DifficultyPanel.gameObject.SetActive(true);
	}

	private void Start() {
		// Starts on the option whose prefix matches the cup already stored in CupManager, so
		// returning to this menu keeps the last cup; CupManager's default matches none and starts
		// on the first.
		CupCursor.CurrentTarget = (CupLevelOptions.Find(opt => opt.CupPrefix == Manager<CupManager>.Inst.CurrentCup) ?? CupLevelOptions[0]).GetComponent<CursorTarget>();
		currentLevelOption = CupCursor.CurrentTarget.GetComponent<CupLevelOption>();
		setCurrentSelectionAnimations(currentLevelOption, false);

		CupCursor.OnCursorMove += (cursor, prevTarget, currTarget) => {
			currentLevelOption = currTarget.GetComponent<CupLevelOption>();
			setCurrentSelectionAnimations(currentLevelOption);
		};

		CupCursor.OnCursorInput += (cursor, input) => {
			if(input == CursorInput.Left) {
				LeftArrow.ForcePulse = true;
			} else if(input == CursorInput.Right) {
				RightArrow.ForcePulse = true;
			}

			if(input == CursorInput.Action1) {
				DifficultyPanel.Play("Open");
				// Disabling CupCursor stops its Update, and its OnDisable sends OnCursorExit to
				// the option it rests on.
				CupCursor.enabled = false;

				//start default
				var difficultyOption = DifficultyCursor.CurrentTarget.GetComponent<SetCupDifficultyOnCursorOnInput1>();
				if(difficultyOption) {
					Manager<CupManager>.Inst.Difficulty = difficultyOption.Difficulty;
					Manager<CupManager>.Inst.DoDifficultyChanged();
				}

			} else if(input == CursorInput.Action2) {
				// go back to previous menu
				for(int i = 0; i < PlayerPanels.Length; i++) {
					// Joined players' panels play "Unready" and all other panels play "Unhide" as
					// the menu animates back to character select.
					PlayerPanels[i].Play(Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Joined ? "Unready" : "Unhide");
				}
				MenuAnimator.Play("LevelsToCharacters");
				Manager<AudioManager>.Inst.Play("MenuBack");
			}
		};

		DifficultyCursor.OnCursorInput += (cursor, input) => {
			if(input == CursorInput.Up) {
				Manager<CupManager>.Inst.ChangeDifficulty(-1);
			} else if(input == CursorInput.Down) {
				Manager<CupManager>.Inst.ChangeDifficulty(1);
			}

			if(input == CursorInput.Action1) {
				// Pack i gets goal slot i * 2, for example 0, 2, 4 and 6 for four packs; every
				// pack after the first becomes an AI with a random character and the AI input
				// device of the same index.
				for(int i = 0; i < Manager<PlayerManager>.Inst.PlayerPacks.Length; i++) {
					var p = Manager<PlayerManager>.Inst.PlayerPacks[i];
					p.GoalSlot = (GoalSlot)(i * 2);
					if(i != 0) {
						p.Character = ArrayExtensions.Random(CharacterManager.CHARACTER_NAMES);
						p.Status = PlayerStatus.AI;
						p.InputDevice = Manager<AIManager>.Inst.AIInputDevices[i];
					}
				}
				Manager<CupManager>.Inst.CurrentLevel = 0;
				Manager<LevelManager>.Inst.Load(Manager<CupManager>.Inst.CurrentCupLevelName);

				AnalyticsHelper.Event("start_cup",
					"character", Manager<PlayerManager>.Inst[1].Character,
					"cup", currentLevelOption.CupPrefix,
					"mode", Manager<OptionsManager>.Inst.Options.GameMode.ToString(),
					"points", Manager<OptionsManager>.Inst.Options.GamePoints,
					"pucks", Manager<OptionsManager>.Inst.Options.Pucks
				);

			} else if(input == CursorInput.Action2) {
				// close difficulty selection
				DifficultyPanel.CrossFade("Close", DifficultyAnimationTime);
				CupCursor.enabled = true;
			}
		};
	}

	/// <summary>
	/// Positions every option in the carousel relative to the selected one and lights only that
	/// option's page circle; passing useTransition as false snaps the animators, as Start does.
	/// </summary>
	private void setCurrentSelectionAnimations(CupLevelOption option, bool useTransition = true) {
		int currentIndex = Array.IndexOf(CupLevelOptions, option);

		for(int i = 0; i < CupLevelOptions.Length; i++) {
			// The offset i − currentIndex is shifted by 2 and wrapped into the five names; with
			// currentIndex 1, options 0 to 4 get "1", "2", "3", "RightHidden" and "LeftHidden", so
			// the selected option always plays "2".
			int animNameIndex = (-currentIndex + i + 2 + ANIM_NAMES.Length) % ANIM_NAMES.Length;

			if(useTransition) {
				CupLevelOptions[i].GetComponent<Animator>().CrossFade(ANIM_NAMES[animNameIndex], OptionAnimationTime);
			} else {
				CupLevelOptions[i].GetComponent<Animator>().Play(ANIM_NAMES[animNameIndex]);
			}
		}

		for(int i = 0; i < CupLevelOptions.Length; i++) {
			// CirclesFull and CirclesFaded are indexed like CupLevelOptions and need at least as
			// many entries; an option missing from the array gives IndexOf −1, which leaves every
			// circle faded.
			CirclesFull[i].SetActive(i == currentIndex);
			CirclesFaded[i].SetActive(i != currentIndex);
		}
	}

	private void Update() {
		var character = Manager<CharacterManager>.Inst[(Manager<PlayerManager>.Inst.PlayerPacks.Length > 0) ? Manager<PlayerManager>.Inst[1].Character : ""];
		// Written every frame, so CupManager.CurrentCup follows the carousel and Start can return
		// to this cup later.
		Manager<CupManager>.Inst.CurrentCup = currentLevelOption.CupPrefix;

		if(character != null) {
			for(int i = 0; i < CupLevelOptions.Length; i++) {
				var lvlOption = CupLevelOptions[i];
				var highscoreRecord = character.Highscores.Find(lvlOption.CupPrefix, (item, n) => item.Name == n);

				// The score is clamped to 0–3 medals; for example, a record score of 2 shows
				// Medal1 and Medal2 and hides Medal3, and a missing record shows none.
				int score = Mathf.Clamp(highscoreRecord != null ? highscoreRecord.Score : 0, 0, 3);
				medal1s[i].SetActive(score >= 1);
				medal2s[i].SetActive(score >= 2);
				medal3s[i].SetActive(score >= 3);
			}
		}

	}
}
