/*
 * Drives a goal's score HUD in edit mode and play mode. Awake looks up the child sprites, texts
 * and fills by fixed paths. Every LateUpdate then copies state from the tracked players and from
 * the player and character managers onto those visuals, lays out the row of point pips and applies
 * the flips. The per-panel arrays are indexed in parallel with PlayersToTrack. Start must run
 * before LateUpdate, because LateUpdate dereferences the cached managers.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ScoreKeeper : MonoBehaviour
{
    /// <summary>
    /// Serialized so the inspector can edit one entry per panel. TurboPulserObjects[i] pairs with
    /// PlayersToTrack[i], and both of its arrays are toggled together.
    /// </summary>
    [Serializable]
    public class TurboPulserObjectsContainer
    {
        public GameObject[] TurboObjects = null; // the turbo object (board and player particle FX) for the ith player specifically
        public GhostPulser[] TurboPulsers = null; // the turbo pulser (PNG outline) for the ith player specifically
    }
    // how many total possible points should we support? Used to calculate how much space BG should display
    [Range(1, 9)] // not really 9, needs to at least display that
    public int MaxScore = 3;

    /// <summary>
    /// Length of every per-panel array and the number of PlayerN children Awake looks up.
    /// LateUpdate indexes those arrays by the PlayersToTrack index, so that list must hold at most
    /// this many entries.
    /// </summary>
    private const int MAX_PLAYERS_TO_TRACK = 3;
    public List<Player> PlayersToTrack = new List<Player>(MAX_PLAYERS_TO_TRACK);

    // these are all sprite/color swap things
    private Transform[] playerPanels = new Transform[MAX_PLAYERS_TO_TRACK];
    private SpriteRenderer[] portraits = new SpriteRenderer[MAX_PLAYERS_TO_TRACK];
    private SpriteRenderer[] portraitBackgrounds = new SpriteRenderer[MAX_PLAYERS_TO_TRACK];
    private SpriteRenderer[] shadows = new SpriteRenderer[MAX_PLAYERS_TO_TRACK];
    private SpriteRenderer[] eliminationXs = new SpriteRenderer[MAX_PLAYERS_TO_TRACK];
    private RadialFill[] energyFills = new RadialFill[MAX_PLAYERS_TO_TRACK];
    private TextMesh[] playerTexts = new TextMesh[MAX_PLAYERS_TO_TRACK];
    private StrokedText[] playerTextStrokes = new StrokedText[MAX_PLAYERS_TO_TRACK];
    private TextMesh[] nameTexts = new TextMesh[MAX_PLAYERS_TO_TRACK];
    private StrokedText[] nameTextStrokes = new StrokedText[MAX_PLAYERS_TO_TRACK];
    /// <summary>
    /// Indexed by player Id minus one. LateUpdate picks the CPU list when the player's status is
    /// AI.
    /// </summary>
    private static readonly string[] PLAYER_TEXTS = new[] { "P1", "P2", "P3", "P4" };
    private static readonly string[] AI_TEXTS = new[] { "CPU1", "CPU2", "CPU3", "CPU4" };

    [Range(1, 4)]
    public int GoalId;
    [Range(1, 4)]
    public int[] Ids = new int[MAX_PLAYERS_TO_TRACK]; // used for changes to sprite/color.
    [Range(0, 9)]
    public int Score; // actual current score
    [Range(0, 1)]
    public float[] Fills = new float[MAX_PLAYERS_TO_TRACK]; // will enable/disable fancy UI stuff based on if this goal/player combo has a special ready
    public TurboPulserObjectsContainer[] TurboPulserObjects = new TurboPulserObjectsContainer[MAX_PLAYERS_TO_TRACK]; // ""

    public GameMode GameMode;
    public float EliminationTime = 0;

    public Color Color;
    public bool HorizontalFlip = false;
    public bool VerticalFlip = false;

    private Transform pointHandle;
    private SpriteRenderer pointBackground;
    private SpriteRenderer pointEnd;
    public Sprite PointOriginal = null;
    public Sprite PointXOver = null;
    public Sprite PointGrayed = null;
    [Range(0, 1)]
    public float PointOffset = 0.25f;
    [Range(0.01f, 2)]
    public float PointSpacing = 0.55f;
    /// <summary>
    /// Ten pips, found as Points/Point1 to Points/Point10. Only the first MaxScore pips are shown.
    /// </summary>
    private SpriteRenderer[] points = new SpriteRenderer[10];

    private PlayerManager playerManager = null;
    private CharacterManager characterManager = null;

    void Awake()
    {
        // Recreates any per-panel array that is empty so the lookups below can index 0 to 2.
        // Non-empty arrays are reused and overwritten.
        playerPanels = playerPanels.Length == 0 ? new Transform[MAX_PLAYERS_TO_TRACK] : playerPanels;
        portraits = portraits.Length == 0 ? new SpriteRenderer[MAX_PLAYERS_TO_TRACK] : portraits;
        portraitBackgrounds = portraitBackgrounds.Length == 0 ? new SpriteRenderer[MAX_PLAYERS_TO_TRACK] : portraitBackgrounds;
        shadows = shadows.Length == 0 ? new SpriteRenderer[MAX_PLAYERS_TO_TRACK] : shadows;
        eliminationXs = eliminationXs.Length == 0 ? new SpriteRenderer[MAX_PLAYERS_TO_TRACK] : eliminationXs;
        energyFills = energyFills.Length == 0 ? new RadialFill[MAX_PLAYERS_TO_TRACK] : energyFills;
        playerTexts = playerTexts.Length == 0 ? new TextMesh[MAX_PLAYERS_TO_TRACK] : playerTexts;
        playerTextStrokes = playerTextStrokes.Length == 0 ? new StrokedText[MAX_PLAYERS_TO_TRACK] : playerTextStrokes;
        nameTexts = nameTexts.Length == 0 ? new TextMesh[MAX_PLAYERS_TO_TRACK] : nameTexts;
        nameTextStrokes = nameTextStrokes.Length == 0 ? new StrokedText[MAX_PLAYERS_TO_TRACK] : nameTextStrokes;

        // The child paths are fixed. If Background, End or any PointN is missing, Find returns
        // null and the GetComponent call on it throws.
        pointHandle = transform.Find("Points");
        pointBackground = transform.Find("Points/Background").GetComponent<SpriteRenderer>();
        pointEnd = transform.Find("Points/Background/End").GetComponent<SpriteRenderer>();
        for (int i = 0; i < points.Length; ++i)
            points[i] = transform.Find("Points/Point" + (i + 1)).GetComponent<SpriteRenderer>();

        for (int i = 0; i < MAX_PLAYERS_TO_TRACK; ++i)
        {
            // Each of Player1 to Player3 must have Portrait, PortraitBackground, Shadow,
            // EliminationX, EnergyFill, PlayerText and NameText children.
            var panel = playerPanels[i] = transform.Find("Player" + (i + 1));

            portraits[i] = panel.Find("Portrait").GetComponent<SpriteRenderer>();
            portraitBackgrounds[i] = panel.Find("PortraitBackground").GetComponent<SpriteRenderer>();
            shadows[i] = panel.Find("Shadow").GetComponent<SpriteRenderer>();
            eliminationXs[i] = panel.Find("EliminationX").GetComponent<SpriteRenderer>();
            energyFills[i] = panel.Find("EnergyFill").GetComponent<RadialFill>();
            playerTexts[i] = panel.Find("PlayerText").GetComponent<TextMesh>();
            playerTextStrokes[i] = panel.Find("PlayerText").GetComponent<StrokedText>();
            nameTexts[i] = panel.Find("NameText").GetComponent<TextMesh>();
            nameTextStrokes[i] = panel.Find("NameText").GetComponent<StrokedText>();
        }
    }

    private void Start()
    {
        // Cached once here. LateUpdate indexes both managers, so it relies on Start having already
        // run.
        playerManager = Manager<PlayerManager>.Inst;
        characterManager = Manager<CharacterManager>.Inst;
    }

    private void LateUpdate()
    {
        // lord forbid this happens at the beginning of Update....but this is a safeguard I need, as weird as it is
        if (portraits.Length == 0 || !portraits[0])
            Awake();

        // This first pass refreshes Ids and Fills from the live players so the later passes read
        // current values.
        for (int i = 0; i < PlayersToTrack.Count; ++i)
        {
            var player = PlayersToTrack[i];

            if (player)
            {
                Ids[i] = player.Id;
                // The ratio is clamped to 0..1: SpecialEnergy 30 with EnergyCapacity 40 gives
                // 0.75, and 50 with 40 gives 1. A capacity of zero or less shows as full instead
                // of dividing.
                Fills[i] = player.EnergyCapacity > 0 ? Mathf.Clamp01((float)player.SpecialEnergy / player.EnergyCapacity) : 1;
                // The portrait changes only when the manager has a character name for this Id;
                // otherwise the previous sprite stays.
                if (!string.IsNullOrEmpty(playerManager[player.Id].Character))
                    portraits[i].sprite = characterManager[playerManager[player.Id].Character].HUDPortrait;
            }
            else
            {
                Ids[i] = 1;
            }
        }
        // The HUD tint comes from the first panel's Id, which is 1 when that slot is null.
        var defaultId = Ids[0];
        Color = playerManager[defaultId].Color; // just use the first

        if (Application.isPlaying)
        {
            // Only in play mode: the first N panels are activated, where N is the number of
            // non-null entries. In edit mode the panels keep their current active state.
            int numPlayers = PlayersToTrack.Count(player => player != null);
            for (int i = 0; i < playerPanels.Length; ++i)
                playerPanels[i].gameObject.SetActive(i < numPlayers);
        }

        // The pip background and its end cap use the HUD tint at 0.62 alpha.
        pointBackground.color = Color.withAlpha(0.62f);
        pointEnd.color = Color.withAlpha(0.62f);

        for (int i = 0; i < PlayersToTrack.Count; ++i)
        {
            var player = PlayersToTrack[i];
            portraitBackgrounds[i].color = playerManager[Ids[i]].Color;
            shadows[i].color = playerManager[Ids[i]].Color;
            // The X shows for a null slot or for a player whose GameObject is inactive.
            eliminationXs[i].gameObject.SetActive(!player || !player.gameObject.activeSelf);
            energyFills[i].Fill = Fills[i];
            // Ids[i] - 1 indexes the four-entry label arrays, so an Id outside 1..4 throws.
            playerTexts[i].text = (playerManager[Ids[i]].Status == PlayerStatus.AI ? AI_TEXTS : PLAYER_TEXTS)[Ids[i] - 1];
            // The stroke is the player color blended halfway toward black.
            playerTextStrokes[i].StrokeColor = Color.Lerp(playerManager[Ids[i]].Color, Color.black, 0.5f);
            nameTexts[i].text = playerManager[Ids[i]].Character;
            nameTextStrokes[i].StrokeColor = Color.Lerp(playerManager[Ids[i]].Color, Color.black, 0.5f);
        }
        for (int i = 0; i < PlayersToTrack.Count; ++i)
        {
            var player = PlayersToTrack[i];
            if (player)
            {
                // Turbo effects switch on once SpecialEnergy reaches EnergyRequiredForSpecial. For
                // null slots the effects are left as they were.
                bool enableTurboFX = player.SpecialEnergy >= player.EnergyRequiredForSpecial;
                var turboPulserObjects = TurboPulserObjects[i];
                for (int j = 0; j < turboPulserObjects.TurboObjects.Length; ++j)
                {
                    turboPulserObjects.TurboObjects[j].SetActive(enableTurboFX);
                }
                for (int j = 0; j < turboPulserObjects.TurboPulsers.Length; ++j)
                {
                    turboPulserObjects.TurboPulsers[j].enabled = enableTurboFX;
                }
            }
        }

        // Centres the background over the pip row and stretches it to the row's width. For
        // example, PointSpacing 0.55 and MaxScore 3 give width 1.65 at x 0.825. The End child is
        // scaled by 1/1.65 to cancel its parent's stretch.
        pointBackground.transform.localPosition = pointBackground.transform.localPosition.withX(PointSpacing * MaxScore / 2);
        pointBackground.transform.localScale = pointBackground.transform.localScale.withX(PointSpacing * MaxScore);
        pointEnd.transform.localScale = pointEnd.transform.localScale.withX(1 / (PointSpacing * MaxScore));
        for (int i = 0; i < points.Length; ++i)
            points[i].transform.localPosition = points[i].transform.localPosition.withX(PointOffset + PointSpacing * i);
        for (int i = 0; i < points.Length; ++i)
            points[i].gameObject.SetActive(i < MaxScore);


        switch (GameMode)
        {
            case GameMode.Elimination:
                for (int i = 0; i < points.Length; ++i)
                {
                    // The first MaxScore - Score pips keep the original sprite and the rest are
                    // crossed out. For example, MaxScore 3 with Score 1 shows two original pips
                    // and one crossed.
                    points[i].sprite = i < MaxScore - Score ? PointOriginal : PointXOver;
                }
                break;
            case GameMode.Regulation:
                for (int i = 0; i < points.Length; ++i)
                {
                    // The first Score pips keep the original sprite and the rest are greyed. For
                    // example, Score 2 of 3 shows two original and one grey. Other modes leave the
                    // sprites unchanged.
                    points[i].sprite = i < Score ? PointOriginal : PointGrayed;
                }
                break;
        }


        // Mirrors the whole HUD on X, and resets the Y and Z scales to 1 every frame.
        transform.localScale = new Vector3(HorizontalFlip ? -1 : 1, 1, 1);

        for (int i = 0; i < MAX_PLAYERS_TO_TRACK; ++i)
        {
            // Under the mirrored parent, the fills turn 180 degrees about Y and the texts get a
            // negative X scale and a right anchor. The two negations cancel, so text still reads
            // left to right.
            energyFills[i].transform.localRotation = Quaternion.Euler(0, HorizontalFlip ? 180 : 0, 0);
            playerTexts[i].transform.localScale = playerTexts[i].transform.localScale.withX(Mathf.Abs(playerTexts[i].transform.localScale.x) * (HorizontalFlip ? -1 : 1));
            playerTexts[i].anchor = HorizontalFlip ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
            nameTexts[i].transform.localScale = nameTexts[i].transform.localScale.withX(Mathf.Abs(nameTexts[i].transform.localScale.x) * (HorizontalFlip ? -1 : 1));
            nameTexts[i].anchor = HorizontalFlip ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
        }
        for (int i = 0; i < MAX_PLAYERS_TO_TRACK; ++i)
        {
            var panel = playerPanels[i];
            // Sets Y to the magnitude of its current value, negated when VerticalFlip is set, so
            // repeated frames give the same result instead of flipping back and forth.
            panel.localPosition = panel.localPosition.withY((VerticalFlip ? -1 : 1) * Mathf.Abs(panel.localPosition.y));
        }
    }
}
