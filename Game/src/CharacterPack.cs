/*
 * Serializable per-character data holding its prefab, portraits, animation data, layout offsets,
 * stats and highscore records.
 */
using System;
using Spine.Unity;
using UnityEngine;

[Serializable]
public class CharacterPack
{
    public string Name = "N/A";

    public GameObject PlayerPrefab;
    public Sprite CharacterPanelPortait;
    public Sprite CharacterOptionPortait;
    public Sprite ResultsPortrait;
    public Sprite HUDPortrait;
    public Sprite GoalPortrait;
    public Sprite PendantSprite;
    public SkeletonDataAsset FrontAnimationData;

    public string FrontIdleAnimation;
    public Vector2[] CutInOffsets = new Vector2[4];
    public Vector2 SingleResultsOffset;
    public Vector2 TeamResultsOffset;
    public Vector2 LossResultsOffset;
    /// <summary>
    /// The Range attributes limit the inspector to 0–7; code assignments are not clamped.
    /// </summary>
    [Range(0, 7)] public int Speed;
    [Range(0, 7)] public int Strength;

    public string TurboName;

    /// <summary>
    /// Each pack gets ten records by default. The first five share the cup names that CupManager
    /// uses to find a record by CurrentCup.
    /// </summary>
    public HighscoreRecord[] Highscores = {
        new HighscoreRecord { Name = "Shrine" },
        new HighscoreRecord { Name = "Orion" },
        new HighscoreRecord { Name = "Inferno" },
        new HighscoreRecord { Name = "Junker" },
        new HighscoreRecord { Name = "Crystal" },
        new HighscoreRecord { Name = "Offense" },
        new HighscoreRecord { Name = "Defense" },
        new HighscoreRecord { Name = "Precision" },
        new HighscoreRecord { Name = "MultiplayerMatches" },
        new HighscoreRecord { Name = "TrainingMatches" },
    };
}
