/*
 * Creates four AI input devices, attaches them to InControl and starts their action coroutines.
 * Each physics step it then syncs their enabled state, randomness and controlled player, and feeds
 * the players, the balls and AIHelper's zone lists into WorldData. Whether the AI runs is decided
 * by build index each time a scene loads.
 */
using AI;
using InControl;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class AIManager : Manager<AIManager>
{
	public bool AIEnabled;
	public int[] ScenesToDisableAI = new int[1];
	public AIInputDevice[] AIInputDevices;
	[Range(1, 9)]
	public int[] DifficultyLevels = new int[] { 5, 5, 5, 5 };

	public WorldData WorldData = new WorldData();
	public Config Config = new Config();

	private void Awake()
	{
		AIInputDevices = new AIInputDevice[] {
			new AIInputDevice("AI Device 1") { SortOrder = -20004, NavTickInterval = 8, NavTick = 0 },
			new AIInputDevice("AI Device 2") { SortOrder = -20003, NavTickInterval = 8, NavTick = 2 },
			new AIInputDevice("AI Device 3") { SortOrder = -20002, NavTickInterval = 8, NavTick = 4 },
			new AIInputDevice("AI Device 4") { SortOrder = -20001, NavTickInterval = 8, NavTick = 6 },
		};
	}

	private void Start()
	{
		foreach(var aiDevice in AIInputDevices) {
			InputManager.AttachDevice(aiDevice);
		}

		foreach (var aiDevice in AIInputDevices) {
			StartCoroutine(aiDevice.CalculateActions());
		}

		// The handler ignores the scene it is passed and reads the active scene's build index. The
		// direct call below covers the scene that is already loaded, because this event is not
		// raised for it.
		SceneManager.sceneLoaded += new UnityAction<Scene, LoadSceneMode>((scene, mode) => HandleLevelLoaded(SceneManager.GetActiveScene().buildIndex));
		HandleLevelLoaded(SceneManager.GetActiveScene().buildIndex);
	}

	private void HandleLevelLoaded(int level)
	{
		AIEnabled = !ScenesToDisableAI.Contains(level);
	}

	private void FixedUpdate()
	{
		foreach (var aiDevice in AIInputDevices) {
			aiDevice.Enabled = AIEnabled;
		}
		for (int i = 0; i < AIInputDevices.Length; ++i) {
			var aiDevice = AIInputDevices[i];
			// DifficultyLevels is read by device index, so it needs an entry for every device.
			// Level 5 gives 0.6, level 9 gives 0.2 and level 1 gives 1.0.
			aiDevice.RandomnessChance = 1.1f - (0.1f * DifficultyLevels[i]);
		}

		if (AIEnabled && Player.AllInCurrentScene != null) {
			foreach (var aiDevice in AIInputDevices) {
				aiDevice.CurrentPlayer = null;
				// If several players share the device, the last match wins; with no match,
				// CurrentPlayer stays null.
				foreach (var player in Player.AllInCurrentScene) {
					if (player.InputDevice == aiDevice) {
						aiDevice.CurrentPlayer = player;
					}
				}
			}
		}

		// Update WorldData
		if (AIEnabled) {
			WorldData.Players = Player.AllInCurrentScene;
			WorldData.Balls = Manager<BallManager>.Inst.Balls;
			WorldData.GoalDefenseZones = Manager<AIHelper>.Inst.GoalDefensePositions;
			WorldData.PuckDefenseZones = Manager<AIHelper>.Inst.PuckDefenseZones;
			WorldData.AttackZones = Manager<AIHelper>.Inst.AttackTargets;
		}
	}
}
