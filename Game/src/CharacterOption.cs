/*
 * Drives one character-select tile each frame. It shows the character's portrait and name when the
 * character manager returns a pack, and otherwise a locked sprite. It adds an overlay and a
 * different confirm sound while soft-locked. It then tints four background quadrants from the
 * player slots that have picked this tile. Outside code records picks through SetBackgroundColor
 * and the two reset methods into a four-slot array that Update reads back. Awake looks up children
 * by fixed names, so the prefab must contain them.
 */
using UnityEngine;

// Requirements:
// * Replace character option's background depending on player cursors.
public class CharacterOption : MonoBehaviour
{
    public string CharacterName;

    PlayerManager playerManager;
    CharacterManager characterManager;
    CharacterPack characterPack;
    SpriteRenderer
        portrait,
        overlay,
        backgroundTL,
        backgroundTR,
        backgroundBL,
        backgroundBR;
    SpriteRenderer[] backgrounds;
    TextMesh nameText;
    PlaySoundOnCursorInput soundOnCursor;
    string unlockedSound;

    /// <summary>
    /// True when the last Update found no pack for CharacterName, or while outside code holds
    /// SoftLocked.
    /// </summary>
    public bool Locked => locked || SoftLocked;
    public bool SoftLocked = false;
    public Sprite LockedOverlay;
    public string LockedSound;

    bool locked;
    public Sprite LockedSprite;

    void Awake()
    {
        portrait = transform.Find("Portrait").GetComponent<SpriteRenderer>();
        overlay = transform.Find("Overlay").GetComponent<SpriteRenderer>();
        backgroundTL = transform.Find("BackgroundTL").GetComponent<SpriteRenderer>();
        backgroundTR = transform.Find("BackgroundTR").GetComponent<SpriteRenderer>();
        backgroundBL = transform.Find("BackgroundBL").GetComponent<SpriteRenderer>();
        backgroundBR = transform.Find("BackgroundBR").GetComponent<SpriteRenderer>();
        backgrounds = new SpriteRenderer[] { backgroundTL, backgroundTR, backgroundBL, backgroundBR };
        nameText = GetComponentInChildren<TextMesh>();
        soundOnCursor = GetComponentInChildren<PlaySoundOnCursorInput>();
        // Captures the prefab's confirm sound once, so Update can restore it when soft lock ends.
        unlockedSound = soundOnCursor.OnAction1Sound;
    }

    void Start()
    {
        playerManager = Manager<PlayerManager>.Inst;
        characterManager = Manager<CharacterManager>.Inst;
    }

    /// <summary>
    /// Indexed by slot 0 to 3, and each entry holds a player index. A value of 0 or less marks an
    /// empty slot, and an idIndex outside 0 to 3 throws.
    /// </summary>
    int[] playerIDsSelected = new int[4];
    public void SetBackgroundColor(int idIndex, int playerIndex)
    {
        playerIDsSelected[idIndex] = playerIndex;
    }

    public void ResetBackgroundColor(int idIndex)
    {
        playerIDsSelected[idIndex] = 0;
    }

    public void ResetBackgroundColors()
    {
        for (int i = 0; i < playerIDsSelected.Length; i++)
        {
            playerIDsSelected[i] = 0;
        }
    }

    void Update()
    {
        var cp = characterManager[CharacterName];
        // A null pack marks the character as unavailable, which sets the hard lock; otherwise the
        // lock is cleared again every frame.
        if (cp != null)
        {
            nameText.text = cp.Name;
            portrait.sprite = cp.CharacterOptionPortait;
            locked = false;
        }
        else
        {
            portrait.sprite = LockedSprite;
            locked = true;
        }
        overlay.sprite = SoftLocked ? LockedOverlay : null;
        // Swaps in the locked sound only while soft-locked; otherwise the original sound is used.
        soundOnCursor.OnAction1Sound = SoftLocked ? LockedSound : unlockedSound;

        // Every quadrant is reset to white each frame so that a removed pick clears on the next
        // Update.
        foreach (var bg in backgrounds)
        {
            bg.color = Color.white;
        }
        var numPlayers = 0;
        foreach (var playerIndex in playerIDsSelected)
        {
            if (playerIndex <= 0)
                continue;

            numPlayers++;
            var color = playerManager[playerIndex].Color;
            // Colors stack in slot order rather than by player index. The first picker fills all
            // four quadrants, the second takes the right pair (TR, BR), the third takes BR and the
            // fourth takes BL. With four picks this gives TL to the first, TR to the second, BR to
            // the third and BL to the fourth.
            switch (numPlayers)
            {
                case 1:
                    backgrounds[0].color = color;
                    backgrounds[1].color = color;
                    backgrounds[3].color = color;
                    backgrounds[2].color = color;
                    break;
                case 2:
                    backgrounds[1].color = color;
                    backgrounds[3].color = color;
                    break;
                case 3:
                    backgrounds[3].color = color;
                    break;
                case 4:
                    backgrounds[2].color = color;
                    break;
            }
        }
    }
}
