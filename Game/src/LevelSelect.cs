/*
 * Runs the level and goal selection menu. A level cursor picks an unlocked level. That slides the
 * level lists away, brings in the goal selections and hands input to the goal cursors. There
 * players choose goals, add AI players and tune their character and difficulty, and a valid setup
 * loads the level. Start resets goal slots and non-joined statuses, then subscribes the input
 * handlers, which change the Show flags, cursor modes and player state. Update turns those flags
 * into staggered slide tweens each frame and refreshes layout, goal markers, AI buttons and ready
 * indicators from the targeted level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelSelect : MonoBehaviour
{
    public Animator MenuAnimator;
    /// <summary>
    /// Indexed by player number minus one; the handlers play the "Join", "Hide", "Unready" and
    /// "Unhide" states on them.
    /// </summary>
    public Animator[] PlayerPanels;
    public Cursor LevelSelectCursor;
    /// <summary>
    /// Cursor i is paired with player i + 1 throughout, for example in CanStart and
    /// GetCursorCurrentlyOccupyingSlot.
    /// </summary>
    public GoalSelectCursor[] GoalSelectCursors;
    /// <summary>
    /// Cursor components of GoalSelectCursors, filled in Start in the same order.
    /// </summary>
    Cursor[] GoalSelectCursorObjects;
    /// <summary>
    /// Every GoalSlotCursorTarget in the scene, collected once in Start; each gets ForceUpdate set
    /// whenever goal cursors are assigned or leave the AI-editing mode.
    /// </summary>
    GoalSlotCursorTarget[] goalSlots;
    public SpriteRenderer[] GoalSelectBackgrounds;
    /// <summary>
    /// Index i belongs to goal i + 1, matching the argument passed to AvailableAISlotOnGoal in
    /// Update.
    /// </summary>
    public SpriteRenderer[] AddAIButtonSprites;
    public GhostPulser[] AddAIButtonPulsers;

    public GameObject[] LevelOptions;
    /// <summary>
    /// Per-item tween clocks: 0 means fully shown and TweenDuration means fully hidden, because
    /// Update maps clock / TweenDuration to the curve's progress.
    /// </summary>
    float[] levelOptionOriginalYs;
    float[] levelOptionTweenTimes;
    public GameObject[] TestLevelOptions;
    float[] testLevelOptionOriginalYs;
    float[] testLevelOptionTweenTimes;
    public GameObject[] GoalSelections;
    /// <summary>
    /// Original X positions are kept so Update can re-center the goal selections from the same base
    /// every frame instead of drifting.
    /// </summary>
    float[] goalSelectionOriginalXs;
    float[] goalSelectionOriginalYs;
    float[] goalSelectionTweenTimes;
    public bool ShowLevelOptions = true;
    /// <summary>
    /// Starts equal to ShowLevelOptions's default, so the first Update sees no change and adds no
    /// stagger.
    /// </summary>
    bool previousShowLevelOptions = true;
    public bool ShowTestLevelOptions;
    bool previousShowTestLevelOptions;
    public bool ShowGoalSelections = false;
    bool previousShowGoalSelections;
    /// <summary>
    /// The lower bound keeps TweenDuration nonzero, since it divides every clock to get progress.
    /// </summary>
    [Range(0.01f, 1)]
    public float TweenDuration = 0.4f;
    /// <summary>
    /// Upper bound of the random head start each item gets when a Show flag flips, which staggers
    /// the slides.
    /// </summary>
    [Range(0, 1)]
    public float TweenDelay = 0.2f;
    /// <summary>
    /// Evaluated at progress 0 (shown) to 1 (hidden); the result is added to each item's original
    /// Y.
    /// </summary>
    public AnimationCurve OffscreenYCurve;
    /// <summary>
    /// Spacing used to center the active goal selections when a level has fewer goals than there
    /// are selections.
    /// </summary>
    public float GoalSelectionGap = 2.411f;

    public LevelOptionData[] LevelOptionDatas;
    /// <summary>
    /// Placed at the targeted level's GoalMarkerOffsets; any beyond the offset count are
    /// deactivated.
    /// </summary>
    public GameObject[] GoalMarkers;
    public GhostPulser[] ReadyGhostPulsers;
    /// <summary>
    /// Shown, together with ReadyGhostPulsers, while a level list is visible or CanStart passes.
    /// </summary>
    public GameObject[] ReadyObjects;

    void Start()
    {
        // Found once; the set is not refreshed if targets are created later.
        goalSlots = FindObjectsOfType<GoalSlotCursorTarget>();

        // Player i gets slot (i - 1) * SLOTS_PER_GOAL, so each player starts on a different goal:
        // CanStart maps slot / SLOTS_PER_GOAL to a goal index, giving player 1 goal 0 and player 2
        // goal 1.
        for (int i = 1; i <= Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
        {
            Manager<PlayerManager>.Inst[i].GoalSlot = (GoalSlot)((i - 1) * EnumExtensions.SLOTS_PER_GOAL);
        }

        // Any status other than Joined, including AI from a previous visit, returns to Unjoined so
        // only human players carry over.
        for (int i = 1; i <= Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
        {
            if (Manager<PlayerManager>.Inst[i].Status != PlayerStatus.Joined)
            {
                Manager<PlayerManager>.Inst[i].Status = PlayerStatus.Unjoined;
            }
        }

        // The handler reads GoalSelectCursorObjects, which is assigned further down in Start; that
        // works because the handler only runs on later input.
        LevelSelectCursor.OnCursorInput += (cursor, input) =>
        {
            if (input == CursorInput.Action1)
            {
                // Matched by the GameObject reference the level cursor currently targets.
                var selectedLevelData = LevelOptionDatas.Find(data => data.LevelOption == LevelSelectCursor.CurrentTarget.gameObject);
                if (!selectedLevelData.Locked)
                {
                    // Only acts while a level list is visible; an unlocked level picked during
                    // goal selection is ignored with no sound.
                    if (ShowLevelOptions || ShowTestLevelOptions)
                    {
                        ShowLevelOptions = false;
                        ShowTestLevelOptions = false;
                        ShowGoalSelections = true;
                        // Freezes the level cursor so its CurrentTarget, later used to load the
                        // level and lay out goals, stays fixed.
                        LevelSelectCursor.IgnoreAllInput = true;

                        // Each unlocked level needs at least one offset, because this count is the
                        // modulo divisor below.
                        var offsetCount = selectedLevelData.GoalMarkerOffsets.Length;
                        for (int i = 0; i < GoalSelectCursors.Length; i++)
                        {
                            GoalSelectCursorObjects[i].gameObject.SetActive(true);
                            GoalSelectCursorObjects[i].IgnoreAllInput = false;
                            // Goals are 1-based and wrap over the level's goal count: with 3
                            // offsets and 4 cursors, the cursors get goals 1, 2, 3, 1.
                            var goal = i % offsetCount + 1;
                            GoalSelectCursors[i].SetGoalSlot(goal);
                            GoalSelectCursors[i].Mode = GoalSelectCursorMode.LockedIn;
                        }

                        foreach (var slot in goalSlots)
                        {
                            slot.ForceUpdate = true;
                        }

                        Manager<AudioManager>.Inst.Play("MenuSelect");
                    }
                }
                else
                {
                    Manager<AudioManager>.Inst.Play("MenuBack");
                }
            }
            else if (input == CursorInput.Action2)
            {
                if (ShowLevelOptions || ShowTestLevelOptions)
                {
                    // Returns to character selection: the level cursor is hidden and each panel
                    // plays "Unready" for joined players or "Unhide" for the rest.
                    MenuAnimator.PlayFromBeginning("LevelsToCharacters");
                    LevelSelectCursor.gameObject.SetActive(false);

                    for (int i = 0; i < PlayerPanels.Length; i++)
                    {
                        PlayerPanels[i].Play(Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Joined ? "Unready" : "Unhide");
                    }

                    Manager<AudioManager>.Inst.Play("MenuBack");
                }
            }
        };

        // Goal cursors ignore all input until a level is chosen; the level cursor handler enables
        // them.
        GoalSelectCursorObjects = new Cursor[GoalSelectCursors.Length];
        for (int i = 0; i < GoalSelectCursors.Length; i++)
        {
            GoalSelectCursorObjects[i] = GoalSelectCursors[i].GetComponent<Cursor>();
            GoalSelectCursorObjects[i].IgnoreAllInput = true;
        }

        for (int i = 0; i < GoalSelectCursors.Length; i++)
        {
            // A copy per iteration is needed because a for loop shares one variable across
            // iterations, so each lambda would otherwise see the final value.
            int capturedIndex = i;
            GoalSelectCursorObjects[i].OnCursorInput += (cursor, input) =>
            {
                if (input == CursorInput.Action1)
                {
                    switch (GoalSelectCursors[capturedIndex].Mode)
                    {
                        case GoalSelectCursorMode.LockedIn:
                            {
                                // Looks up who holds the slot of this cursor's player; if that
                                // holder is an AI, this cursor switches to editing that AI instead
                                // of trying to start.
                                var occupying = GetCursorCurrentlyOccupyingSlot(Manager<PlayerManager>.Inst[GoalSelectCursors[capturedIndex].PlayerId].GoalSlot);
                                if (occupying != null && Manager<PlayerManager>.Inst[occupying.PlayerId].Status == PlayerStatus.AI)
                                {
                                    GoalSelectCursors[capturedIndex].AIPlayerBeingSelected = occupying.PlayerId;
                                    GoalSelectCursors[capturedIndex].Mode = GoalSelectCursorMode.SelectingAICharacter;
                                    // Movement is switched off, but movement and action events
                                    // still arrive, so the Left/Right/Up/Down branches can change
                                    // the AI's character and difficulty in place.
                                    cursor.IgnoreMovement = true;
                                    cursor.IgnoreMovementEvents = false;
                                    cursor.IgnoreActionEvents = false;
                                    Manager<AudioManager>.Inst.Play("MenuSelect");
                                }
                                else if (CanStart())
                                {
                                    // Reached only when CanStart passes, meaning every
                                    // non-Unjoined player is locked in, has a goal slot and at
                                    // least two goals are used.
                                    Manager<AudioManager>.Inst.Play("MenuSelect");
                                    // The level to load is the one the frozen level cursor
                                    // targets; the break stops after the first match.
                                    foreach (var data in LevelOptionDatas)
                                    {
                                        if (data.LevelOption == LevelSelectCursor.CurrentTarget.gameObject)
                                        {
                                            Manager<LevelManager>.Inst.Load(data.LevelName);

                                            // Analytics.
                                            AnalyticsHelper.Event("start_multiplayer",

                                                // Player is playing.
                                                    Manager<PlayerManager>.Inst[1].IsPlaying ? Manager<PlayerManager>.Inst[1].GoalSlot.ToString() : null,
                                                    $"{Manager<PlayerManager>.Inst[1].Character + (Manager<PlayerManager>.Inst[1].Status == PlayerStatus.AI ? " CPU" : "")}",
                                                    Manager<PlayerManager>.Inst[2].IsPlaying ? Manager<PlayerManager>.Inst[2].GoalSlot.ToString() : null,
                                                    $"{Manager<PlayerManager>.Inst[2].Character + (Manager<PlayerManager>.Inst[2].Status == PlayerStatus.AI ? " CPU" : "")}",
                                                    Manager<PlayerManager>.Inst[3].IsPlaying ? Manager<PlayerManager>.Inst[3].GoalSlot.ToString() : null,
                                                    $"{Manager<PlayerManager>.Inst[3].Character + (Manager<PlayerManager>.Inst[3].Status == PlayerStatus.AI ? " CPU" : "")}",
                                                    Manager<PlayerManager>.Inst[4].IsPlaying ? Manager<PlayerManager>.Inst[4].GoalSlot.ToString() : null,
                                                    $"{Manager<PlayerManager>.Inst[4].Character + (Manager<PlayerManager>.Inst[4].Status == PlayerStatus.AI ? " CPU" : "")}",

                                            // Level.
                                                    "level", $"{data.LevelName}",

                                            // Game mode.
                                                    "mode", $"{Manager<OptionsManager>.Inst.Options.GameMode.ToString()}",

                                            // First score.
                                                    "points", Manager<OptionsManager>.Inst.Options.GamePoints,

                                            // Pucks.
                                                    "pucks", Manager<OptionsManager>.Inst.Options.Pucks
                                            );
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // CanStart failed, so nothing loads and only the back sound
                                    // plays.
                                    Manager<AudioManager>.Inst.Play("MenuBack");
                                }
                            }
                            break;
                        // Confirms the AI edit: the cursor returns to LockedIn and gets movement
                        // back, and the slot targets refresh.
                        case GoalSelectCursorMode.SelectingAICharacter:
                            GoalSelectCursors[capturedIndex].Mode = GoalSelectCursorMode.LockedIn;
                            cursor.IgnoreAllInput = false;
                            foreach (var slot in goalSlots)
                            {
                                slot.ForceUpdate = true;
                            }
                            Manager<AudioManager>.Inst.Play("MenuSelect");
                            break;
                    }
                }
                else if (input == CursorInput.Action2)
                {
                    switch (GoalSelectCursors[capturedIndex].Mode)
                    {
                        case GoalSelectCursorMode.LockedIn:
                            // aiAdded acts as a stack: back first removes AI players in reverse
                            // order of adding, and only leaves goal selection once none remain.
                            if (aiAdded.Count > 0)
                            {
                                var lastAdded = aiAdded.Count - 1;
                                var toRemove = aiAdded[lastAdded];
                                aiAdded.RemoveAt(lastAdded);
                                // aiAdded holds 1-based player numbers, hence the minus one for
                                // the cursor and panel arrays.
                                var removedCursor = GoalSelectCursors[toRemove - 1];
                                Manager<PlayerManager>.Inst[toRemove].Status = PlayerStatus.Unjoined;
                                removedCursor.Mode = GoalSelectCursorMode.LockedIn;
                                PlayerPanels[toRemove - 1].Play("Hide");
                                Manager<AudioManager>.Inst.Play("MenuBack");
                            }
                            else
                            {
                                // Restores whichever list contains the level cursor's target, so
                                // backing out returns to the same list the level was picked from.
                                ShowGoalSelections = false;
                                if (LevelOptions.Contains(LevelSelectCursor.CurrentTarget.gameObject))
                                {
                                    ShowLevelOptions = true;
                                }
                                else if (TestLevelOptions.Contains(LevelSelectCursor.CurrentTarget.gameObject))
                                {
                                    ShowTestLevelOptions = true;
                                }
                                LevelSelectCursor.IgnoreAllInput = false;
                                for (int i = 0; i < GoalSelectCursors.Length; i++)
                                {
                                    GoalSelectCursorObjects[i].IgnoreAllInput = true;
                                    GoalSelectCursorObjects[i].gameObject.SetActive(false);
                                }

                                // Same reset as in Start, so re-entering goal selection begins
                                // from the default goal per player.
                                for (int i = 1; i <= Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
                                {
                                    Manager<PlayerManager>.Inst[i].GoalSlot = (GoalSlot)((i - 1) * EnumExtensions.SLOTS_PER_GOAL);
                                }

                                for (int i = 1; i <= Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
                                {
                                    if (Manager<PlayerManager>.Inst[i].Status != PlayerStatus.Joined)
                                    {
                                        Manager<PlayerManager>.Inst[i].Status = PlayerStatus.Unjoined;
                                    }
                                }

                                // Only Unjoined panels are hidden; joined players' panels are left
                                // as they are.
                                for (int i = 0; i < PlayerPanels.Length; i++)
                                {
                                    if (Manager<PlayerManager>.Inst[i + 1].Status == PlayerStatus.Unjoined)
                                    {
                                        PlayerPanels[i].Play("Hide");
                                    }
                                }

                                Manager<AudioManager>.Inst.Play("MenuBack");
                            }
                            break;
                        // Cancels the AI edit the same way as confirming; character and difficulty
                        // changes already made stay applied, and only the sound differs.
                        case GoalSelectCursorMode.SelectingAICharacter:
                            GoalSelectCursors[capturedIndex].Mode = GoalSelectCursorMode.LockedIn;
                            cursor.IgnoreAllInput = false;
                            foreach (var slot in goalSlots)
                            {
                                slot.ForceUpdate = true;
                            }
                            Manager<AudioManager>.Inst.Play("MenuBack");
                            break;
                    }
                }
                else if (input == CursorInput.Action3)
                {
                    // The Unity truthiness test below treats a missing GoalSlotCursorTarget
                    // component as no slot, which plays the back sound.
                    var currentTarget = GoalSelectCursorObjects[capturedIndex].CurrentTarget.GetComponent<GoalSlotCursorTarget>();
                    // AvailableAISlotOnGoal returns the goal itself unless four players and AI are
                    // already joined.
                    int? availableSlot = currentTarget ? AvailableAISlotOnGoal(currentTarget.Goal) : default(int?);
                    if (availableSlot != null)
                    {
                        // Takes the first Unjoined pack; its index i selects the AI input device,
                        // cursor and panel, and i + 1 is the player number.
                        for (int i = 0; i < Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
                        {
                            var playerPack = Manager<PlayerManager>.Inst.PlayerPacks[i];
                            if (playerPack.Status == PlayerStatus.Unjoined)
                            {
                                playerPack.Status = PlayerStatus.AI;
                                playerPack.InputDevice = Manager<AIManager>.Inst.AIInputDevices[i];
                                GoalSelectCursors[i].SetGoalSlot(availableSlot.Value);
                                GoalSelectCursors[i].Mode = GoalSelectCursorMode.LockedIn;
                                // New AI players always start with the first character name.
                                Manager<PlayerManager>.Inst[i + 1].Character = CharacterManager.CHARACTER_NAMES[0];
                                PlayerPanels[i].Play("Join");
                                // This cursor jumps to the same goal and enters editing for the
                                // new AI, so the player can set its character and difficulty
                                // immediately.
                                GoalSelectCursors[capturedIndex].SetGoalSlot(availableSlot.Value);
                                GoalSelectCursors[capturedIndex].Mode = GoalSelectCursorMode.SelectingAICharacter;
                                GoalSelectCursors[capturedIndex].AIPlayerBeingSelected = i + 1;
                                cursor.IgnoreMovement = true;
                                cursor.IgnoreMovementEvents = false;
                                cursor.IgnoreActionEvents = false;
                                aiAdded.Add(i + 1);
                                break;
                            }
                        }

                        // Plays MenuSelect whenever a slot was available, even if no Unjoined pack
                        // was found to turn into an AI.
                        Manager<AudioManager>.Inst.Play("MenuSelect");
                    }
                    else
                    {
                        Manager<AudioManager>.Inst.Play("MenuBack");
                    }
                }
                else if (input == CursorInput.Right)
                {
                    switch (GoalSelectCursors[capturedIndex].Mode)
                    {
                        case GoalSelectCursorMode.SelectingAICharacter:
                            // AIPlayerBeingSelected is a 1-based player number; +1 or -1 steps
                            // through characters for that player.
                            Manager<PlayerManager>.Inst.CycleCharacter(GoalSelectCursors[capturedIndex].AIPlayerBeingSelected, 1);
                            Manager<AudioManager>.Inst.Play("MenuSelect");
                            break;
                    }
                }
                else if (input == CursorInput.Left)
                {
                    switch (GoalSelectCursors[capturedIndex].Mode)
                    {
                        case GoalSelectCursorMode.SelectingAICharacter:
                            Manager<PlayerManager>.Inst.CycleCharacter(GoalSelectCursors[capturedIndex].AIPlayerBeingSelected, -1);
                            Manager<AudioManager>.Inst.Play("MenuSelect");
                            break;
                    }
                }
                else if (input == CursorInput.Up)
                {
                    switch (GoalSelectCursors[capturedIndex].Mode)
                    {
                        case GoalSelectCursorMode.SelectingAICharacter:
                            var index = GoalSelectCursors[capturedIndex].AIPlayerBeingSelected - 1;
                            // Difficulty is clamped to 1..9: at 9, Up gives min(9, 10) = 9; at 1,
                            // Down gives max(1, 0) = 1.
                            Manager<AIManager>.Inst.DifficultyLevels[index] = Mathf.Min(9, Manager<AIManager>.Inst.DifficultyLevels[index] + 1);
                            Manager<AudioManager>.Inst.Play("MenuSelect");
                            break;
                    }
                }
                else if (input == CursorInput.Down)
                {
                    switch (GoalSelectCursors[capturedIndex].Mode)
                    {
                        case GoalSelectCursorMode.SelectingAICharacter:
                            var index = GoalSelectCursors[capturedIndex].AIPlayerBeingSelected - 1;
                            Manager<AIManager>.Inst.DifficultyLevels[index] = Mathf.Max(1, Manager<AIManager>.Inst.DifficultyLevels[index] - 1);
                            Manager<AudioManager>.Inst.Play("MenuSelect");
                            break;
                    }
                }
            };
        }

        // Captured in Start, before any Update has moved the items, so these are the authored
        // positions.
        levelOptionOriginalYs = new float[LevelOptions.Length];
        for (int i = 0; i < LevelOptions.Length; i++)
        {
            levelOptionOriginalYs[i] = LevelOptions[i].transform.localPosition.y;
        }
        testLevelOptionOriginalYs = new float[TestLevelOptions.Length];
        for (int i = 0; i < TestLevelOptions.Length; i++)
        {
            testLevelOptionOriginalYs[i] = TestLevelOptions[i].transform.localPosition.y;
        }
        goalSelectionOriginalXs = new float[GoalSelections.Length];
        for (int i = 0; i < GoalSelections.Length; i++)
        {
            goalSelectionOriginalXs[i] = GoalSelections[i].transform.localPosition.x;
        }
        goalSelectionOriginalYs = new float[GoalSelections.Length];
        for (int i = 0; i < GoalSelections.Length; i++)
        {
            goalSelectionOriginalYs[i] = GoalSelections[i].transform.localPosition.y;
        }

        // Clocks start at their end values, so items appear already shown or hidden on the first
        // frame with no slide.
        levelOptionTweenTimes = new float[LevelOptions.Length];
        for (int i = 0; i < LevelOptions.Length; i++)
        {
            levelOptionTweenTimes[i] = ShowLevelOptions ? 0 : TweenDuration;
        }
        testLevelOptionTweenTimes = new float[TestLevelOptions.Length];
        for (int i = 0; i < TestLevelOptions.Length; i++)
        {
            testLevelOptionTweenTimes[i] = ShowTestLevelOptions ? 0 : TweenDuration;
        }
        goalSelectionTweenTimes = new float[GoalSelections.Length];
        for (int i = 0; i < GoalSelections.Length; i++)
        {
            goalSelectionTweenTimes[i] = ShowGoalSelections ? 0 : TweenDuration;
        }
    }


    /// <summary>
    /// Scans cursors in index order and returns the first LockedIn one whose paired player (i + 1)
    /// holds the slot, which may be the caller's own cursor; returns null if none matches.
    /// </summary>
    GoalSelectCursor GetCursorCurrentlyOccupyingSlot(GoalSlot slot)
    {
        for (int i = 0; i < GoalSelectCursors.Length; i++)
        {
            if (GoalSelectCursors[i].Mode == GoalSelectCursorMode.LockedIn && Manager<PlayerManager>.Inst[i + 1].GoalSlot == slot)
            {
                return GoalSelectCursors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Ignores the goal for its null check, so every AI button is lit or dimmed together depending
    /// only on PlayersAndAIJoined.
    /// </summary>
    int? AvailableAISlotOnGoal(int goal)
    {
        if (Manager<PlayerManager>.Inst.PlayersAndAIJoined >= 4)
        {
            return default(int?);
        }
        return goal;
    }

    /// <summary>
    /// True only if every non-Unjoined player's cursor is LockedIn (nobody editing an AI), every
    /// non-Unjoined pack has a slot other than None, and those players cover at least two goals.
    /// </summary>
    bool CanStart()
    {
        var primarySelected = true;
        for (int i = 0; i < GoalSelectCursors.Length; i++)
        {
            if (Manager<PlayerManager>.Inst[i + 1].Status != PlayerStatus.Unjoined)
            {
                primarySelected &= GoalSelectCursors[i].Mode == GoalSelectCursorMode.LockedIn;
            }
        }
        var primariesCorrect = true;
        foreach(var playerPack in Manager<PlayerManager>.Inst.PlayerPacks)
        {
            primariesCorrect &= playerPack.GoalSlot != GoalSlot.None || playerPack.Status == PlayerStatus.Unjoined;
        }

        var goalBitField = 0;
        for (int i = 0; i < Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
        {
            var playerPack = Manager<PlayerManager>.Inst.PlayerPacks[i];
            if (playerPack.Status != PlayerStatus.Unjoined)
            {
                // Casting happens before division, so the shifted value is the goal index: slots 0
                // and SLOTS_PER_GOAL set bits 0 and 1 (field 3, two goals), while two players in
                // goal 0 leave field 1, a single goal.
                goalBitField |= 1 << (int)playerPack.GoalSlot / EnumExtensions.SLOTS_PER_GOAL;
            }
        }
        var goalCount = goalBitField.countTrueBits();
        // The number of goals is taken from the set bits counted by countTrueBits; one goal alone
        // cannot start.
        var atLeastTwoGoalsCorrect = goalCount > 1;

        return primarySelected && primariesCorrect && atLeastTwoGoalsCorrect;
    }

    /// <summary>
    /// Runs every frame: applies flag changes as stagger, advances every clock toward its end, then
    /// refreshes layout, markers, buttons and ready state from the targeted level.
    /// </summary>
    private void Update()
    {
        if (ShowLevelOptions != previousShowLevelOptions)
        {
            for (int i = 0; i < LevelOptions.Length; i++)
            {
                // Showing pushes a clock above TweenDuration and hiding pushes it below 0, so the
                // item waits before moving. For example, with TweenDelay 0.2 and a random value of
                // 0.5, a hidden item at 0.4 goes to 0.5 and holds for 0.1 seconds.
                levelOptionTweenTimes[i] += (ShowLevelOptions ? 1 : -1) * (UnityEngine.Random.value * TweenDelay);
            }
        }
        previousShowLevelOptions = ShowLevelOptions;
        if (ShowTestLevelOptions != previousShowTestLevelOptions)
        {
            for (int i = 0; i < TestLevelOptions.Length; i++)
            {
                testLevelOptionTweenTimes[i] += (ShowTestLevelOptions ? 1 : -1) * (UnityEngine.Random.value * TweenDelay);
            }
        }
        previousShowTestLevelOptions = ShowTestLevelOptions;
        if (ShowGoalSelections != previousShowGoalSelections)
        {
            for (int i = 0; i < GoalSelections.Length; i++)
            {
                goalSelectionTweenTimes[i] += (ShowGoalSelections ? 1 : -1) * (UnityEngine.Random.value * TweenDelay);
            }
        }
        previousShowGoalSelections = ShowGoalSelections;
        for (int i = 0; i < LevelOptions.Length; i++)
        {
            if (ShowLevelOptions)
            {
                // Clocks step by deltaTime and can overshoot past 0 or TweenDuration by one frame;
                // the Clamp01 below absorbs that.
                if (levelOptionTweenTimes[i] > 0)
                {
                    levelOptionTweenTimes[i] -= Time.deltaTime;
                }
            }
            else
            {
                if (levelOptionTweenTimes[i] < TweenDuration)
                {
                    levelOptionTweenTimes[i] += Time.deltaTime;
                }
            }
            // Also clamps the stagger overshoot, so an item held before its slide stays at its end
            // position.
            var progress = Mathf.Clamp01(levelOptionTweenTimes[i] / TweenDuration);
            LevelOptions[i].transform.localPosition = LevelOptions[i].transform.localPosition.withY(levelOptionOriginalYs[i] + OffscreenYCurve.Evaluate(progress));
        }
        for (int i = 0; i < TestLevelOptions.Length; i++)
        {
            if (ShowTestLevelOptions)
            {
                if (testLevelOptionTweenTimes[i] > 0)
                {
                    testLevelOptionTweenTimes[i] -= Time.deltaTime;
                }
            }
            else
            {
                if (testLevelOptionTweenTimes[i] < TweenDuration)
                {
                    testLevelOptionTweenTimes[i] += Time.deltaTime;
                }
            }
            var progress = Mathf.Clamp01(testLevelOptionTweenTimes[i] / TweenDuration);
            TestLevelOptions[i].transform.localPosition = TestLevelOptions[i].transform.localPosition.withY(testLevelOptionOriginalYs[i] + OffscreenYCurve.Evaluate(progress));
        }
        for (int i = 0; i < GoalSelections.Length; i++)
        {
            if (ShowGoalSelections)
            {
                if (goalSelectionTweenTimes[i] > 0)
                {
                    goalSelectionTweenTimes[i] -= Time.deltaTime;
                }
            }
            else
            {
                if (goalSelectionTweenTimes[i] < TweenDuration)
                {
                    goalSelectionTweenTimes[i] += Time.deltaTime;
                }
            }
            var progress = Mathf.Clamp01(goalSelectionTweenTimes[i] / TweenDuration);
            GoalSelections[i].transform.localPosition = GoalSelections[i].transform.localPosition.withY(goalSelectionOriginalYs[i] + OffscreenYCurve.Evaluate(progress));
        }

        // Goal cursors accept actions only when goal selections are requested and every clock is
        // below 40% of TweenDuration; with TweenDuration 0.4 each must be under 0.16 seconds,
        // which blocks presses during the slide-in.
        var goalSelectionsAreOnscreen = true;
        foreach (var t in goalSelectionTweenTimes)
        {
            goalSelectionsAreOnscreen &= t / TweenDuration < 0.4f;
        }
        for (int i = 0; i < GoalSelectCursorObjects.Length; i++)
        {
            GoalSelectCursorObjects[i].IgnoreActionEvents = !(ShowGoalSelections && goalSelectionsAreOnscreen);
        }





        // Only the first N goal selections are active, where N is the targeted level's goal count.
        for (int i = 0; i < LevelOptionDatas.Length; i++)
        {
            var data = LevelOptionDatas[i];
            if (data.LevelOption == LevelSelectCursor.CurrentTarget.gameObject)
            {
                for (int j = 0; j < GoalSelections.Length; j++)
                {
                    GoalSelections[j].SetActive(j < data.GoalMarkerOffsets.Length);
                }
                break;
            }
        }
        for (int i = 0; i < LevelOptionDatas.Length; i++)
        {
            var data = LevelOptionDatas[i];
            if (data.LevelOption == LevelSelectCursor.CurrentTarget.gameObject)
            {
                var renderedGoalSelections = data.GoalMarkerOffsets.Length;
                // Shifts all selections by half the width of the unused ones: with 4 selections, 2
                // goals and gap 2.411, each moves 2.411 from its original X.
                var offset = (GoalSelections.Length - renderedGoalSelections) * GoalSelectionGap / 2;
                for (int j = 0; j < GoalSelections.Length; j++)
                {
                    GoalSelections[j].transform.localPosition = GoalSelections[j].transform.localPosition.withX(goalSelectionOriginalXs[j] + offset);
                }
                break;
            }
        }

        for (int i = 0; i < GoalSelectBackgrounds.Length; i++)
        {
            // Background i takes the color of slot index i + 1.
            GoalSelectBackgrounds[i].color = Manager<PlayerManager>.Inst.SlotColors[i + 1];
        }

        for (int i = 0; i < AddAIButtonSprites.Length; i++)
        {
            // Dimmed to half alpha and the pulser stopped when no AI can be added.
            var aiAvailable = AvailableAISlotOnGoal(i + 1) != null;
            AddAIButtonSprites[i].color = aiAvailable ? Color.white : Color.white.withAlpha(0.5f);
        }
        for (int i = 0; i < AddAIButtonPulsers.Length; i++)
        {
            var aiAvailable = AvailableAISlotOnGoal(i + 1) != null;
            AddAIButtonPulsers[i].enabled = aiAvailable;
        }

        // Each marker j takes the level's j-th offset; the others are hidden.
        for (int i = 0; i < LevelOptionDatas.Length; i++)
        {
            var data = LevelOptionDatas[i];
            if (data.LevelOption == LevelSelectCursor.CurrentTarget.gameObject)
            {
                for (int j = 0; j < GoalMarkers.Length; j++)
                {
                    if (j < data.GoalMarkerOffsets.Length)
                    {
                        GoalMarkers[j].transform.localPosition = data.GoalMarkerOffsets[j].to3(-0.01f);
                        GoalMarkers[j].SetActive(true);
                    }
                    else
                    {
                        GoalMarkers[j].SetActive(false);
                    }
                }
                break;
            }
        }
        // The ready indicators stay on while a level list is showing and, during goal selection,
        // reflect CanStart.
        var canStart = ShowLevelOptions || ShowTestLevelOptions || CanStart();
        for (int i = 0; i < ReadyObjects.Length; i++)
        {
            ReadyObjects[i].SetActive(canStart);
        }
        for (int i = 0; i < ReadyGhostPulsers.Length; i++)
        {
            ReadyGhostPulsers[i].enabled = canStart;
        }
    }
    /// <summary>
    /// 1-based player numbers of AI players added during this goal selection, in order of adding;
    /// back pops the last one.
    /// </summary>
    List<int> aiAdded = new List<int>();

    /// <summary>
    /// Serializable so each level's entry can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class LevelOptionData
    {
        /// <summary>
        /// Compared by reference with the level cursor's current target to find the entry for the
        /// highlighted level.
        /// </summary>
        public GameObject LevelOption;
        public bool Locked;
        public string LevelName;
        /// <summary>
        /// Its length is the level's goal count: it wraps goal cursor assignment, decides which
        /// goal selections are active and how they are centered, and places the goal markers.
        /// </summary>
        public Vector2[] GoalMarkerOffsets;
    }
}
