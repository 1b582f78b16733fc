/*
 * Holds the cup roster, the selected cup, level and difficulty, and records cup wins. Update
 * compares Difficulty with last frame's value and raises OnDifficultyChanged, so a direct write to
 * the field still notifies listeners. The handler added in Start copies the matching AI level to
 * every AIManager difficulty slot.
 */
using System;
using UnityEngine;

public class CupManager : Manager<CupManager>
{
    public int CurrentLevel;
    public int Difficulty;
    private int prevDifficulty;

    public CupData[] CupDatas =
    {
        new CupData {Name = "Shrine", Levels = new[] {"Japan2SnakeEyes", "Japan3Elbow", "Japan4BumperCore"}},
        new CupData {Name = "Orion", Levels = new[] {"Space2Stacked", "Space3Hexaport", "Space4CrossDuel"}},
        new CupData {Name = "Inferno", Levels = new[] {"Fire2IntoTheWind", "Fire3Tango", "Fire4Blockade"}},
        new CupData {Name = "Junker", Levels = new[] {"Junk3Crosshair", "Junk3FluxStreet", "Junk4Xavier"}},
        new CupData {Name = "Crystal", Levels = new[] {"Crystal2GateHouse", "Crystal3Tower", "Crystal4ShimmeringGarden"}}
    };

    public string CurrentCup = "Japan";
    public string[] CupDifficulties = {"Easy", "Normal", "Hard"};
    public int[] CupDifficultyAIDeviceLevels = {1, 4, 8};

    public event Action<int> OnDifficultyChanged = a => { };

    public void DoDifficultyChanged()
    {
        OnDifficultyChanged.Invoke(Difficulty);
    }

    public void ChangeDifficulty(int direction)
    {
        // Adding the length keeps the dividend non-negative when the step is negative. From 0 with
        // direction -1 and 3 entries, (0+3-1)%3 gives 2, which wraps Easy to Hard.
        Difficulty = (Difficulty + CupDifficulties.Length + direction) % CupDifficulties.Length;
    }
    public void SetDifficulty(string difficulty)
    {
        // Array.IndexOf gives -1 for a name that is not in CupDifficulties.
        Difficulty = Array.IndexOf(CupDifficulties, difficulty);
    }

    /// <summary>
    /// Selects the entry whose Name equals CurrentCup.
    /// </summary>
    public CupData CurrentCupData => CupDatas.Find(CurrentCup, (data, n) => data.Name == n);

    public string CurrentCupLevelName
    {
        get
        {
            // A level index past the end gives null.
            if (CurrentLevel >= CurrentCupData.Levels.Length)
                return null;
            return CurrentCupData.Levels[CurrentLevel];
        }
    }

    public void SetCupHighscore()
    {
        // Stores difficulty index plus one, so 0 still means no cup cleared and Hard scores 3; an easier win keeps a better score.
        var record = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character].Highscores
            .Find(CurrentCup, (highscore, n) => highscore.Name == n);
        // Mathf.Max means a win on a lower difficulty never lowers a stored score.
        record.Score = Mathf.Max(record.Score, Difficulty + 1);
        Manager<SaveManager>.Inst.Save();
    }

    private void Start()
    {
        // The handler reads the Difficulty field, not its argument. Normal (index 1) sets every AI
        // slot to 4.
        OnDifficultyChanged += difficulty =>
        {
            for (var i = 0; i < Manager<AIManager>.Inst.DifficultyLevels.Length; i++)
                Manager<AIManager>.Inst.DifficultyLevels[i] = CupDifficultyAIDeviceLevels[Difficulty];
        };
    }

    private void Update()
    {
        // A change is seen one frame after the write, and prevDifficulty is updated on every
        // frame.
        if (Difficulty != prevDifficulty)
            DoDifficultyChanged();

        prevDifficulty = Difficulty;
    }
}
