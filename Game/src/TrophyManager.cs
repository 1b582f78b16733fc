/*
 * Decides when trophies unlock by polling a list of conditions every frame. Start registers one
 * condition per trophy, each a closure that reads saved general scores, per-character highscores
 * or highscore ranks. Update calls the condition of each trophy that has not fired yet and passes
 * newly met ones to Unlock once. Unlock writes the trophy's number and name to the log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TrophyManager : Manager<TrophyManager>
{
    /// <summary>
    /// Trophies paired with their conditions; Update reads Keys and Values by the same index.
    /// </summary>
    private readonly ListDict<Trophy, Func<bool>> unlockConditions = new ListDict<Trophy, Func<bool>>();

    /// <summary>
    /// Kept in memory on this instance only, so a new instance starts with every trophy locked
    /// again.
    /// </summary>
    private readonly HashSet<Trophy> alreadyUnlockedTrophies = new HashSet<Trophy>();

    private IEnumerator Start()
    {
        unlockConditions[Trophy.PlayAnyMultiplayer] = () => Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "MultiplayerMatches").Score >= 1;
        unlockConditions[Trophy.PlayAnyTraining] = () => Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "TrainingMatches").Score >= 1;
        unlockConditions[Trophy.Play50Multiplayer] = () => Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "MultiplayerMatches").Score >= 50;
        // Met when any character's Defense highscore ranks at least 3 in HighscoreManager; the
        // Offense and Precision conditions below work the same way.
        unlockConditions[Trophy.GetGoldDefenseTraining] = () => Manager<CharacterManager>.Inst.CharacterPacks.Find(pack => Manager<HighscoreManager>.Inst.GetRank("Defense", pack.Highscores.Find(s => s.Name == "Defense").Score) >= 3) != null;
        unlockConditions[Trophy.GetGoldOffenseTraining] = () => Manager<CharacterManager>.Inst.CharacterPacks.Find(pack => Manager<HighscoreManager>.Inst.GetRank("Offense", pack.Highscores.Find(s => s.Name == "Offense").Score) >= 3) != null;
        unlockConditions[Trophy.GetGoldPrecisionTraining] = () => Manager<CharacterManager>.Inst.CharacterPacks.Find(pack => Manager<HighscoreManager>.Inst.GetRank("Precision", pack.Highscores.Find(s => s.Name == "Precision").Score) >= 3) != null;
        unlockConditions[Trophy.PlayAllCharactersMultiplayer] = () => Manager<CharacterManager>.Inst.CharacterPacks.All(pack => pack.Highscores.Find(s => s.Name == "MultiplayerMatches").Score >= 1);
        unlockConditions[Trophy.Play25Multiplayer4Player] = () => Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "Multiplayer4PlayerMatches").Score >= 25;
        // Met when one of the first five highscore entries is at least 3 for every character; e.g.
        // if all characters have entry 2 at 3 or more, it unlocks even if their other entries are
        // lower.
        unlockConditions[Trophy.BeatOneCupAllDifficultiesAllCharacters] = () =>
        {
            for (int i = 0; i < 5; ++i)
            {
                var allCharactersBeatThisCup = true;
                foreach (var characterPack in Manager<CharacterManager>.Inst.CharacterPacks)
                {
                    allCharactersBeatThisCup &= characterPack.Highscores[i].Score >= 3;
                }
                if (allCharactersBeatThisCup)
                {
                    return true;
                }
            }

            return false;
        };
        // The converse: a single character whose first five entries are all 3 or more.
        unlockConditions[Trophy.BeatAllCupsAllDifficultiesOneCharacter] = () => Manager<CharacterManager>.Inst.CharacterPacks.Any(pack =>
        {
            bool beatAllCups = true;
            for (int i = 0; i < 5; ++i)
            {
                beatAllCups &= pack.Highscores[i].Score >= 3;
            }

            return beatAllCups;
        });

        unlockConditions[Trophy.Play200Multiplayer] = () => Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "MultiplayerMatches").Score >= 200;
        unlockConditions[Trophy.Play500Multiplayer] = () => Manager<SaveManager>.Inst.GeneralScores.Find(s => s.Name == "MultiplayerMatches").Score >= 500;

        // All conditions are registered before this first yield, which runs before the first
        // Update.
        yield return null;
    }

    public void Unlock(Trophy trophy)
    {
        Debug.Log($"Unlocked Trophy #{(int)trophy}: {trophy}");
    }

    private void Update()
    {
        for (int i = 0; i < unlockConditions.Keys.Count; ++i)
        {
            var trophy = unlockConditions.Keys[i];
            var condition = unlockConditions.Values[i];
            // The unlocked set is checked first, so an unlocked trophy's condition is no longer
            // evaluated.
            if (!alreadyUnlockedTrophies.Contains(trophy) && condition())
            {
                Unlock(trophy);
                alreadyUnlockedTrophies.Add(trophy);
            }
        }
    }
}
