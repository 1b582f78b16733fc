/*
 * Looks up character packs by name. On startup it gives every highscore record a save key built
 * from its character and record names.
 */
using UnityEngine;

public class CharacterManager : Manager<CharacterManager>
{
    public CharacterPack[] CharacterPacks;

    public static readonly string[] CHARACTER_NAMES =
    {
        "Heero",
        "Nebula",
        "Gol'em",
        "Android",
        "TeeVee",
        "Fey",
        "Cupcake",
        "Gort",
    };

    public CharacterPack this[string characterName]
    {
        get
        {
            // Linear search; an unmatched name returns null, and a warning is logged only for a
            // non-empty name.
            foreach (var cp in CharacterPacks)
                if (cp.Name == characterName)
                    return cp;

            if (!string.IsNullOrEmpty(characterName))
                Debug.LogWarning("Character " + characterName + " does not have a character pack!");

            return null;
        }
    }

    private void Awake()
    {
        // A pack named "Heero" with a "Shrine" record gets the key "Heero-Shrine", which keeps the
        // same record name distinct across characters.
        foreach (var c in CharacterPacks)
        foreach (var h in c.Highscores)
            h.SaveKey = c.Name + "-" + h.Name;
    }

    private void Update()
    {
    }
}
