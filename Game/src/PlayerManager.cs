/*
 * Keeps one PlayerPack per player slot, holding that slot's color, input device, character and
 * join status, and recolors every slot each frame from its goal slot. Slots are addressed by
 * 1-based player id through the indexer. In start-anywhere mode, Awake joins slots with default
 * characters. One second later, Update hands devices not yet in use to slots that have none,
 * best-ranked devices first. Each Update ends by copying every pack into prevPlayerPacks.
 */
using System.Collections.Generic;

using UnityEngine;

using InControl;

[System.Serializable]
public class PlayerPack {
	public Color Color = Color.black;
	public InputDevice InputDevice = InputDevice.Null;
	public string Character;
	public PlayerStatus Status;
	public GoalSlot GoalSlot;

	public bool IsPlaying {
		get {
			return Status == PlayerStatus.Joined || Status == PlayerStatus.AI;
		}
	}

	/// <summary>
	/// Copies field by field into an existing pack and returns it, so the target object keeps its
	/// identity while sharing the same device reference.
	/// </summary>
	public PlayerPack CopyTo(PlayerPack other) {
		other.Color = Color;
		other.InputDevice = InputDevice;
		other.Character = Character;
		other.Status = Status;
		other.GoalSlot = GoalSlot;
		return other;
	}
}

public class PlayerManager : Manager<PlayerManager> {

	public Color[] SlotColors;
	public PlayerPack[] PlayerPacks;
	PlayerPack[] prevPlayerPacks;

	/// <summary>
	/// Player id 1 maps to PlayerPacks[0]; id 0 or an id above Length is out of range.
	/// </summary>
	public PlayerPack this[int playerId] {
		get {
			return PlayerPacks[playerId - 1];
		}
	}
	public int PlayersJoined {
		get {
			return PlayerPacks.Count(pack => pack.Status == PlayerStatus.Joined);
		}
	}
	public int PlayersAndAIJoined {
		get {
			return PlayerPacks.Count(pack => pack.IsPlaying);
		}
	}

	void Awake() {
		prevPlayerPacks = PlayerPacks.Map(item => new PlayerPack());

		if (StartAnywhereMode) {
			timeToSetInputs = 1;
			SetupDefaultPlayerPacks();
		}
	}

	void Start() {

	}

	public void SetupDefaultPlayerPacks() {
		// Training joins only slot 0, and other modes join every slot. Characters cycle by slot,
		// so with 3 names slot 3 gets names[0]. Slots that are already joined keep their
		// character.
		for (int count = OptionsManager.Inst.Options.GameMode == GameMode.Training ? 1 : PlayerPacks.Length, j = 0; j < count; j++) {
			if (PlayerPacks[j].Status != PlayerStatus.Joined) {
				PlayerPacks[j].Character = CharacterManager.CHARACTER_NAMES[j % CharacterManager.CHARACTER_NAMES.Length];
				PlayerPacks[j].Status = PlayerStatus.Joined;
			}
		}
	}

	public void CycleCharacter(int playerId, int amount = 1) {
		string[] names = CharacterManager.CHARACTER_NAMES;
		PlayerPack pack = this[playerId];
		int foundIndex = names.IndexOf(pack.Character);
		// Adding names.Length keeps a step of -1 from index 0 non-negative: with 4 names, (4 + 0 -
		// 1) % 4 = 3.
		pack.Character = names[(names.Length + foundIndex + amount) % names.Length];
	}

	public bool StartAnywhereMode;

	float timeToSetInputs;
	void Update() {
		// Set player colors based on goals
		for (int i = 0; i < PlayerPacks.Length; i++) {
			var pack = PlayerPacks[i];
			// Slots without a goal take SlotColors[0]; the others take the entry at their goal id.
			pack.Color = SlotColors[pack.GoalSlot == GoalSlot.None ? 0 : pack.GoalSlot.getGoalId()];
		}

		// Second for starting anywhere
		if (timeToSetInputs > 0) {
			timeToSetInputs -= Time.deltaTime;
			if (timeToSetInputs <= 0) {
				List<InputDevice> devices = new List<InputDevice>(InputManager.Devices);
				// Filter away
				foreach (var pack in PlayerPacks) {
					devices.Remove(pack.InputDevice);
				}
				// Sort by best Playstation
				devices.Sort((device1, device2) => {
					int score1 = 0,
						score2 = 0;
					// Prioritise known controllers
					Dictionary<string, int> name2Score = new Dictionary<string, int>() {
						{ "Playstation 4", 10 },
						{ "Unknown", -10000 },

						{ "AI Device", -1000 },
						{ "Network Device", -100 },
						{ "Keyboard", -10 },

						{ "Keyboard TFGH", -7 }, // We want this
						{ "Keyboard IJKL", -6 },
						{ "Keyboard WASD", -5 },
					};
					foreach (var nameKeyValuePair in name2Score) {
						if (device1.Name.Contains(nameKeyValuePair.Key)) {
							score1 = nameKeyValuePair.Value;
						}
						if (device2.Name.Contains(nameKeyValuePair.Key)) {
							score2 = nameKeyValuePair.Value;
						}
					}
					return score2 - score1;
				});
				// Set into pack
				for (int i = 0; i < PlayerPacks.Length && devices.Count > 0; i++) {
					var pack = PlayerPacks[i];
					if (pack.InputDevice == InputDevice.Null) {
						pack.InputDevice = devices[0];
						devices.RemoveAt(0);
					}
				}
				StartAnywhereMode = false;
			}
		}

		// Copy references to prev
		for (int i = 0; i < PlayerPacks.Length; i++) {
			PlayerPacks[i].CopyTo(prevPlayerPacks[i]);
		}
	}
}
