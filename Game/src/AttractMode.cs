/*
 * Counts seconds without input from any non-AI device. Past IdleSecondsRequired it hands every
 * player slot to the AI devices, switches to a two-point elimination match and loads a random
 * entry of Levels every LevelChangeInterval. Any button, menu press or stick movement resets the
 * timer, and if the demo was running it clears all player slots and returns to the main menu.
 */
using UnityEngine;

public class AttractMode : MonoBehaviour
{
	public bool EnableInDebug;
	[SplitRange(1f, 60f, 10000f)]
	public float IdleSecondsRequired = 30f;
	[SplitRange(1f, 200f, 10000f)]
	public float LevelChangeInterval = 120f;
	public Camera AttractOnlyCamera;

	private float idleSeconds;

	public string[] Levels;
	private float levelChangeSeconds;
	private int currentLevelIndex;

	private PlayerManager playerManager;
	private OptionsManager optionsManager;
	private AIManager aiManager;

	private void Start()
	{
		playerManager = Manager<PlayerManager>.Inst;
		optionsManager = Manager<OptionsManager>.Inst;
		aiManager = Manager<AIManager>.Inst;
	}

	private void Update()
	{
		// This is taken before this frame's time is added, so it is still false on the frame the
		// threshold is first crossed, and that is what triggers the setup below.
		var isInAttractMode = idleSeconds >= IdleSecondsRequired;

		for (int i = 0; i < InControl.InputManager.Devices.Count; ++i) {
			var device = InControl.InputManager.Devices[i];
			if (device is InControl.AIInputDevice) {
				continue;
			}

			if (device.AnyButton.IsPressed
				|| device.MenuWasPressed
				|| device.Direction.Vector != Vector2.zero) {
				idleSeconds = 0;

				if (isInAttractMode) {
					for (int j = 0; j < playerManager.PlayerPacks.Length; ++j) {
						playerManager.PlayerPacks[j].Status = PlayerStatus.Unjoined;
						playerManager.PlayerPacks[j].Character = null;
					}
					Menu.ScreenOnLoad = Menu.Screen.Main;
					Manager<LevelManager>.Inst.Load("MainMenu");
				}
			}
		}

		idleSeconds += Time.deltaTime;
		if (idleSeconds < IdleSecondsRequired) {
			AttractOnlyCamera.gameObject.SetActive(false);
			return;
		}

		if (!isInAttractMode) {
			playerManager.SetupDefaultPlayerPacks();
			// Slots are 1-based and slot i uses AI device i - 1, so there can be at most four
			// packs. Goal slots go 0, 2, 4, 6.
			for (int i = 1; i <= playerManager.PlayerPacks.Length; ++i) {
				playerManager[i].Status = PlayerStatus.AI;
				playerManager[i].InputDevice = aiManager.AIInputDevices[i - 1];
				playerManager[i].GoalSlot = (GoalSlot)((i - 1) * 2);
			}
			optionsManager.Options.GameMode = GameMode.Elimination;
			optionsManager.Options.GamePoints = 2;

			// Starting at the full interval makes the check below load a level on this same frame.
			levelChangeSeconds = LevelChangeInterval;
		}

		AttractOnlyCamera.gameObject.SetActive(true);

		levelChangeSeconds += Time.deltaTime;
		if (levelChangeSeconds >= LevelChangeInterval) {
			// Random.value can return 1, which would give an index equal to Levels.Length, so the
			// index is kept to the last level.
			currentLevelIndex = Mathf.Min(Mathf.FloorToInt(Random.value * Levels.Length), Levels.Length - 1);
			Manager<LevelManager>.Inst.Load(Levels[currentLevelIndex]);
			levelChangeSeconds = 0;
		}
	}
}
