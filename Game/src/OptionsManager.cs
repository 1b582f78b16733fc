/*
 * Holds the match settings in a serializable Options object, whose Change methods step points,
 * pucks and mode with wrap-around. OptionsManager owns one Options instance and derives
 * IsMultiplayer from it. When the player manager is in start-anywhere mode, Awake sets the game
 * mode from the mode object found in the scene; Start hides the cursor.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class Options
{
    /// <summary>
    /// These bounds feed both the Range attributes and the wrap arithmetic below.
    /// </summary>
    public const int MIN_GAME_POINTS = 1;
    public const int MAX_GAME_POINTS = 9;
    public const int MIN_PUCKS = 1;
    public const int MAX_PUCKS = 9;

    public const int GAME_MODE_COUNT = 2;

    public GameMode GameMode;
    [Range(MIN_GAME_POINTS, MAX_GAME_POINTS)]
    public int GamePoints = 3;
    [Range(MIN_PUCKS, MAX_PUCKS)]
    public int Pucks = 1;
    public bool CupMode;
    public bool PuckEnglish;

    public void ChangePoints(int direction)
    {
        // Maps to 0-based, wraps and maps back: 9 with +1 gives 1, 1 with -1 gives 9.
        GamePoints = ((GamePoints - MIN_GAME_POINTS) + MAX_GAME_POINTS + direction) % ((MAX_GAME_POINTS - MIN_GAME_POINTS) + 1) + MIN_GAME_POINTS;
    }
    public void ChangePucks(int direction)
    {
        // Same wrap as ChangePoints over 1..9, e.g. 1 with -1 gives (0+9-1)%9+1 = 9.
        Pucks = ((Pucks - MIN_PUCKS) + MAX_PUCKS + direction) % ((MAX_PUCKS - MIN_PUCKS) + 1) + MIN_PUCKS;
    }
    public void ChangeMode(int direction)
    {
        // Assumes GameMode values are 0..GAME_MODE_COUNT-1.
        this.GameMode = (GameMode)((((int)this.GameMode + GAME_MODE_COUNT) + direction) % GAME_MODE_COUNT);
    }
}

public class OptionsManager : Manager<OptionsManager>
{
    public Options Options;

    /// <summary>
    /// Training and cup play both count as not multiplayer.
    /// </summary>
    public bool IsMultiplayer => Options.GameMode != GameMode.Training && !Options.CupMode;

    private void Awake()
    {
        // When starting in an arbitrary scene, the mode is inferred from the mode object found in
        // it.
        if (Manager<PlayerManager>.Inst.StartAnywhereMode)
        {
            // StandardMode wins over training modes; with none found, GameMode keeps its
            // serialized value.
            if (FindObjectOfType<StandardMode>())
                Options.GameMode = FindObjectOfType<StandardMode>().Mode;
            else if (FindObjectOfType<TrainingOffenseMode>() || FindObjectOfType<TrainingDefenseMode>() || FindObjectOfType<TrainingPrecisionMode>())
                Options.GameMode = GameMode.Training;
        }
    }

    private void Start()
    {
        UnityEngine.Cursor.visible = false;
    }

    private void Update()
    {
    }
}
