/*
 * Runs the character select screen, where each player's cursor picks a character and the screen
 * moves on to level select once enough players have locked in. Each player has a status in
 * PlayerManager, indexed by 1-based player id. It moves from Unjoined to Selecting when a device
 * joins, then to Joined when Action1 lands on an unlocked character, and Action2 steps it back one
 * stage. The local arrays are indexed by player id minus one and hold four slots; a null entry in
 * playerInputDevices means that slot has no device. After each status change,
 * ReportSelectedCharactersChanged re-checks CanStart to show or hide the ready indicators.
 */
using InControl;
using UnityEngine;

public class CharacterSelect : MonoBehaviour
{
    public Cursor[] PlayerCursors;
    /// <summary>
    /// Border sprite of each cursor, found by child name in Awake and recoloured every frame from
    /// the player's colour in PlayerManager.
    /// </summary>
    private SpriteRenderer[] PlayerCursorColors;

    /// <summary>
    /// How many players the PlayersJoined count must reach before CanStart allows leaving for level
    /// select; the attribute limits it to one through four in the inspector.
    /// </summary>
    [RangeAttribute(1, 4)]
    public int MinPlayersToStart = 1;

    private CursorTarget[] originalCursorTargets = new CursorTarget[4];
    /// <summary>
    /// Where UnjoinPlayer puts a cursor back; set in Awake and overwritten by JoinPlayer with the
    /// cursor's position at the moment it joins.
    /// </summary>
    private Vector3[] originalCursorPositions = new Vector3[4];
    /// <summary>
    /// Device each player slot reacts to; a non-null entry also stops that device from joining a
    /// second slot or from triggering the back-to-menu action in Update.
    /// </summary>
    private InputDevice[] playerInputDevices = new InputDevice[4];
    private bool[] playersSelected = new bool[4];
    /// <summary>
    /// Backing field of IgnoreInput; while true, Update skips joining, leaving and starting but
    /// still recolours cursors and animates panels.
    /// </summary>
    public bool _IgnoreInput = false;
    public bool IgnoreInput
    {
        get => _IgnoreInput;
        set => _IgnoreInput = value;
    }
    /// <summary>
    /// One panel per player, indexed like the cursors, whose animator Update drives through the
    /// Join, Unjoin, Ready and Hide states.
    /// </summary>
    public Animator[] PlayerPanels;
    public GhostPulser[] ReadyGhostPulsers;
    public GameObject[] ReadyObjects;
    public Animator MenuAnimator;

    private void Awake()
    {
        PlayerCursorColors = new SpriteRenderer[PlayerCursors.Length];
        for (int i = 0; i < PlayerCursorColors.Length; ++i)
        {
            PlayerCursorColors[i] = PlayerCursors[i].transform.Find("Border").GetComponent<SpriteRenderer>();
        }

        for (int i = 0; i < PlayerCursors.Length; ++i)
        {
            PlayerCursors[i].gameObject.SetActive(false);
            // Action1 locks in a character: the option is the parent of the cursor's target, so
            // targets without a parent and options marked Locked are ignored.
            PlayerCursors[i].OnCursorInput += (cursor, input) =>
            {
                if (input == CursorInput.Action1)
                {
                    CharacterOption characterOption = cursor.CurrentTarget.transform.parent ? cursor.CurrentTarget.transform.parent.GetComponent<CharacterOption>() : null;
                    if (characterOption && !characterOption.Locked)
                    {
                        // Joined hides the cursor, and from then on Action2 in Update is what
                        // steps the player back to Selecting.
                        Manager<PlayerManager>.Inst[cursor.PlayerId].Status = PlayerStatus.Joined;
                        cursor.gameObject.SetActive(false);
                        characterOption.SetBackgroundColor(cursor.PlayerId - 1, cursor.PlayerId);
                        ReportSelectedCharactersChanged();
                    }
                }
            };
            // Hovering stores the option's character on the player, so the stored character is
            // whichever option the cursor last rested on, even before it is confirmed.
            PlayerCursors[i].OnCursorMove += (cursor, oldTarget, newTarget) =>
            {
                CharacterOption characterOption = cursor.CurrentTarget.transform.parent ? cursor.CurrentTarget.transform.parent.GetComponent<CharacterOption>() : null;
                if (characterOption)
                {
                    Manager<PlayerManager>.Inst[cursor.PlayerId].Character = characterOption.CharacterName;
                }
            };
        }
        for (int i = 0; i < PlayerCursors.Length; ++i)
        {
            // Saved before joined players are restored below, so these stay the scene's starting
            // targets and positions that UnjoinPlayer returns to.
            originalCursorTargets[i] = PlayerCursors[i].CurrentTarget;
            originalCursorPositions[i] = PlayerCursors[i].transform.position;
        }

        // Restores players who are already Joined in PlayerManager when this screen loads: each
        // cursor is put on its chosen character and that option is coloured, while the cursor
        // stays hidden.
        CharacterOption[] characterOptions = GetComponentsInChildren<CharacterOption>();
        for (int i = 0; i < Manager<PlayerManager>.Inst.PlayerPacks.Length; ++i)
        {
            if (Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Joined)
            {
                // Re-registering the device stops a restored player from being taken as a new
                // joiner and lets its Action1 and Action2 work in Update.
                playerInputDevices[i] = Manager<PlayerManager>.Inst[i + 1].InputDevice;
                for (int j = 0; j < characterOptions.Length; ++j)
                {
                    CharacterOption characterOption = characterOptions[j];
                    if (characterOption.CharacterName == Manager<PlayerManager>.Inst[i + 1].Character)
                    {
                        characterOption.SetBackgroundColor(i, i + 1);
                        CursorTarget cursorTarget = characterOption.GetComponentInChildren<CursorTarget>();
                        PlayerCursors[i].CurrentTarget = cursorTarget;
                        PlayerCursors[i].transform.position = cursorTarget.transform.position;
                    }
                }

                PlayerCursors[i].gameObject.SetActive(false);
            }
        }
    }

    void Start()
    {
        ReportSelectedCharactersChanged();
    }

    void Update()
    {
        // Player ids start at 1, hence i - 1 into the cursor arrays.
        for (int i = 1; i <= Manager<PlayerManager>.Inst.PlayerPacks.Length; ++i)
        {
            PlayerCursorColors[i - 1].color = Manager<PlayerManager>.Inst[i].Color;
        }

        // ActiveDevice is the device used most recently; networked devices take no part in local
        // joining or menu handling here.
        InputDevice lastInputDevice = InputManager.ActiveDevice;
        if (!_IgnoreInput && !lastInputDevice.isNetworked())
        {
            if (Manager<OptionsManager>.Inst.IsMultiplayer)
            {
                // Only in multiplayer can a device with no slot join, and it takes the
                // lowest-numbered Unjoined slot; e.g. with slots 1 and 2 taken, a new device
                // becomes player 3.
                if (lastInputDevice.Action1.WasPressed)
                {
                    bool isAlreadyInUse = false;
                    for (int i = 0; i < playerInputDevices.Length; ++i)
                    {
                        if (playerInputDevices[i] == lastInputDevice)
                        {
                            isAlreadyInUse = true;
                        }
                    }

                    if (!isAlreadyInUse)
                    {
                        for (int i = 0; i < PlayerCursors.Length; ++i)
                        {
                            if (Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Unjoined)
                            {
                                JoinPlayer(i + 1, lastInputDevice);
                                Manager<AudioManager>.Inst.Play("MenuJoin");
                                break;
                            }
                        }
                        ReportSelectedCharactersChanged();
                    }
                }

                // Action2 from a device that owns no slot backs out of the whole screen, clearing
                // every player first.
                if (lastInputDevice.Action2.WasPressed)
                {
                    bool isAlreadyInUse = false;
                    for (int i = 0; i < playerInputDevices.Length; ++i)
                    {
                        if (playerInputDevices[i] == lastInputDevice)
                        {
                            isAlreadyInUse = true;
                        }
                    }

                    if (!isAlreadyInUse)
                    {
                        UnjoinEveryone();
                        MenuAnimator.Play("CharactersToMain");
                    }
                }
            }

            for (int i = 0; i < playerInputDevices.Length; ++i)
            {
                InputDevice playerInputDevice = playerInputDevices[i];
                if (playerInputDevice != null)
                {
                    // Action2 steps back one stage. An options bar gets its cursor returned, and a
                    // Joined player goes back to Selecting with its cursor shown and colour
                    // cleared. A Selecting player leaves its slot in multiplayer, or sends
                    // everyone to the main menu in single player; e.g. a Joined player pressing
                    // twice in multiplayer ends up Unjoined.
                    if (playerInputDevice.Action2.WasPressed)
                    {
                        OptionsBar optionsBar = PlayerCursors[i].CurrentTarget.GetComponent<OptionsBar>();
                        if (optionsBar)
                        {
                            optionsBar.ReturnCursor();
                        }
                        else
                        {
                            if (Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Joined)
                            {
                                Manager<PlayerManager>.Inst[i + 1].Status = PlayerStatus.Selecting;
                                PlayerCursors[i].gameObject.SetActive(true);
                                PlayerCursors[i].CurrentTarget.transform.parent.GetComponent<CharacterOption>().ResetBackgroundColor(i);
                                Manager<AudioManager>.Inst.Play("MenuUnjoin");
                            }
                            else if (Manager<OptionsManager>.Inst.IsMultiplayer)
                            {
                                UnjoinPlayer(i + 1);
                            }
                            else
                            {
                                UnjoinEveryone();
                                MenuAnimator.Play("CharactersToMain");
                            }
                        }
                        ReportSelectedCharactersChanged();
                    }
                    // Any Joined player can start once CanStart holds; level options are shown
                    // only in multiplayer, and the level cursor is put on the first option before
                    // the menu animates to levels.
                    if (playerInputDevice.Action1.WasPressed)
                    {
                        if (Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Joined)
                        {
                            if (CanStart())
                            {
                                LevelSelect ls = FindObjectOfType<LevelSelect>();
                                if (ls)
                                {
                                    ls.ShowLevelOptions = Manager<OptionsManager>.Inst.IsMultiplayer;
                                    ls.ShowTestLevelOptions = false;
                                    ls.LevelSelectCursor.CurrentTarget = ls.LevelOptions[0].GetComponent<CursorTarget>();
                                }
                                MenuAnimator.Play("CharactersToLevels");
                                // Panels of players who are not Joined hide instead of showing
                                // Ready.
                                for (int j = 0; j < PlayerPanels.Length; ++j)
                                {
                                    PlayerPanels[j].Play(Manager<PlayerManager>.Inst[j + 1].Status == PlayerStatus.Joined ? "Ready" : "Hide");
                                }
                            }
                        }
                    }
                }
            }
        }

        // Runs every frame: Join is replayed while a player is not Unjoined unless the panel is in
        // Unready, and Unjoin is replayed while Unjoined unless it is in Unhide, so those two
        // states are not cut off.
        for (int i = 0; i < PlayerPanels.Length; ++i)
        {
            Animator panel = PlayerPanels[i];
            if (panel.isActiveAndEnabled)
            {
                bool isJoined = Manager<PlayerManager>.Inst[i + 1].Status != PlayerStatus.Unjoined;
                if (isJoined && !panel.GetCurrentAnimatorStateInfo(0).IsName("Unready"))
                {
                    panel.Play("Join");
                }
                if (!isJoined && !panel.GetCurrentAnimatorStateInfo(0).IsName("Unhide"))
                {
                    panel.Play("Unjoin");
                }
            }
        }
    }

    /// <summary>
    /// Puts a player into Selecting with the given device, stored both locally and on the player,
    /// and shows its cursor.
    /// </summary>
    public void JoinPlayer(int playerId, InputDevice inputDevice)
    {
        Manager<PlayerManager>.Inst[playerId].Status = PlayerStatus.Selecting;
        playerInputDevices[playerId - 1] = inputDevice;
        Manager<PlayerManager>.Inst[playerId].InputDevice = inputDevice;
        PlayerCursors[playerId - 1].gameObject.SetActive(true);
        // Remembers where the cursor stood when joining, which is where UnjoinPlayer returns it.
        originalCursorPositions[playerId - 1] = PlayerCursors[playerId - 1].transform.position;
    }

    public void UnjoinPlayer(int playerId)
    {
        Manager<PlayerManager>.Inst[playerId].Status = PlayerStatus.Unjoined;
        // PlayerManager gets InputDevice.Null while the local slot gets null, and null is what the
        // free-slot checks in Update look for.
        Manager<PlayerManager>.Inst[playerId].InputDevice = InputDevice.Null;
        playerInputDevices[playerId - 1] = null;
        PlayerCursors[playerId - 1].gameObject.SetActive(false);
        PlayerCursors[playerId - 1].CurrentTarget = originalCursorTargets[playerId - 1];
        PlayerCursors[playerId - 1].transform.position = originalCursorPositions[playerId - 1];
        ReportSelectedCharactersChanged();
    }

    /// <summary>
    /// Drops players who hold a device but are not Joined; Joined players keep their slots.
    /// </summary>
    public void UnjoinAllStragglers()
    {
        for (int i = 0; i < playerInputDevices.Length; ++i)
        {
            if (playerInputDevices[i] != null && Manager<PlayerManager>.Inst[i + 1].Status != PlayerStatus.Joined)
            {
                UnjoinPlayer(i + 1);
            }
        }
    }

    /// <summary>
    /// Clears every slot that has a device, then resets background colours on all character
    /// options, including colours set for players restored in Awake.
    /// </summary>
    public void UnjoinEveryone()
    {
        for (int i = 0; i < playerInputDevices.Length; ++i)
        {
            if (playerInputDevices[i] != null)
            {
                UnjoinPlayer(i + 1);
            }
        }
        foreach (CharacterOption characterOption in GetComponentsInChildren<CharacterOption>())
        {
            characterOption.ResetBackgroundColors();
        }
    }

    /// <summary>
    /// True only when the PlayersJoined count reaches MinPlayersToStart and no pack is still
    /// Selecting; e.g. with MinPlayersToStart 1, one Joined player plus another still Selecting
    /// gives false until the second locks in or leaves.
    /// </summary>
    public bool CanStart()
    {
        int selectedCharacters = Manager<PlayerManager>.Inst.PlayersJoined;

        bool noneSelecting = true;
        foreach (PlayerPack pack in Manager<PlayerManager>.Inst.PlayerPacks)
        {
            noneSelecting &= pack.Status != PlayerStatus.Selecting;
        }

        return selectedCharacters >= MinPlayersToStart && noneSelecting;
    }

    /// <summary>
    /// Shows the ready objects and enables the pulsers exactly when CanStart is true; callers run
    /// this after each status change.
    /// </summary>
    public void ReportSelectedCharactersChanged()
    {
        bool canStart = CanStart();
        for (int i = 0; i < ReadyObjects.Length; ++i)
        {
            ReadyObjects[i].SetActive(canStart);
        }
        for (int i = 0; i < ReadyGhostPulsers.Length; ++i)
        {
            ReadyGhostPulsers[i].enabled = canStart;
        }
    }
}
