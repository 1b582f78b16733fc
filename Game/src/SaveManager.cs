/*
 * Keeps integer highscores in step between in-memory HighscoreRecord objects and PlayerPrefs. It
 * covers both the overall counters here and each character's records from CharacterManager. Start
 * fills in the overall keys and then loads. Save only stages changed values in PlayerPrefs; Flush
 * writes them to disk, and ForceClear deletes every pref and writes that.
 */
using UnityEngine;

[System.Serializable]
public class HighscoreRecord {
    public string Name;
    public int Score;
    /// <summary>
    /// This is a property, so Unity serialization does not store it. It must be set in code, as
    /// SaveManager.Start and CharacterManager do.
    /// </summary>
    public string SaveKey { get; set; }
}

public class SaveManager : Manager<SaveManager> {

    [InspectorButton("Load"), SerializeField]
    bool doLoad;
    [InspectorButton("Save"), SerializeField]
    bool doSave;
    [InspectorButton("Flush"), SerializeField]
    bool doFlush;

    [InspectorButton("ForceClear"), Space(20), SerializeField]
    bool doClear;

    public HighscoreRecord[] GeneralScores = new HighscoreRecord[] {
        new HighscoreRecord {
            Name = "MultiplayerMatches",
            SaveKey = "Overall - MultiplayerMatches"
        },
        new HighscoreRecord {
            Name = "Multiplayer4PlayerMatches",
            SaveKey = "Overall - Multiplayer4PlayerMatches"
        },
        new HighscoreRecord {
            Name = "TrainingMatches",
            SaveKey = "Overall - TrainingMatches"
        }
    };

    // Use this for initialization
    void Start() {
        // Keys are "Overall - <record>"; the scene's records come without them.
        foreach (var record in GeneralScores)
            record.SaveKey = "Overall - " + record.Name;
        Load();
    }

    /// <summary>
    /// A key not yet stored reads as 0, so on first run every record starts at zero.
    /// </summary>
    public void Load() {
        foreach (var record in GeneralScores) {
            record.Score = PlayerPrefs.GetInt(record.SaveKey);
        }
        foreach (var pack in CharacterManager.Inst.CharacterPacks) {
            foreach (var record in pack.Highscores) {
                record.Score = PlayerPrefs.GetInt(record.SaveKey);
            }
        }
    }

    /// <summary>
    /// Nothing reaches disk here; Flush has to follow for the values to persist.
    /// </summary>
    public void Save() {
        foreach (var record in GeneralScores) {
            UpdateIfDifferent(record.SaveKey, record.Score);
        }
        foreach (var pack in CharacterManager.Inst.CharacterPacks) {
            foreach (var record in pack.Highscores) {
                UpdateIfDifferent(record.SaveKey, record.Score);
            }
        }
    }

    public void Flush() {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Removes every PlayerPrefs key, not only the ones this class writes. In-memory scores keep
    /// their values until the next Load.
    /// </summary>
    public void ForceClear() {
        PlayerPrefs.DeleteAll();

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Compares with the stored value, where a missing key reads as the type's default. A score of
    /// 0 for a key never saved is therefore not written, and the key stays absent.
    /// </summary>
    static void UpdateIfDifferent(string key, int value) {
        if (PlayerPrefs.GetInt(key) != value) {
            PlayerPrefs.SetInt(key, value);
        }
    }
    static void UpdateIfDifferent(string key, float value) {
        if (PlayerPrefs.GetFloat(key) != value) {
            PlayerPrefs.SetFloat(key, value);
        }
    }
    static void UpdateIfDifferent(string key, string value) {
        if (PlayerPrefs.GetString(key) != value) {
            PlayerPrefs.SetString(key, value);
        }
    }
}
