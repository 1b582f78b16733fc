/*
 * Builds and fills a results screen from game state held in manager singletons. Awake instantiates
 * the results prefab, resolves its child objects by fixed paths into small holder classes and
 * hides it. Apply writes text, colors, sprites, lit pucks and Spine idle animations into those
 * holders, then shows or hides panels depending on which consecutive places belong to the same
 * team and whether cup mode is on. SetActive runs Apply, shows the screen and restarts its intro
 * animation. Update reruns Apply whenever an entry of CurrentPlayerIds differs from the copy kept
 * from earlier frames, so the standings can be changed while running.
 */
using UnityEngine;
using UnityEngine.Events;
using Spine.Unity;

public class ResultsUIHelper : MonoBehaviour
{
    [Header("Config")]
    public Sprite[] PuckOnSpritesPerMode;
    public Sprite[] PuckOffSpritesPerMode;
    /// <summary>
    /// Alpha applied to the first-place player's color on the lower bar.
    /// </summary>
    [Range(0, 1)] public float GeneralAlpha;

    [Header("Init")]
    public GameObject ResultsObj;
    public Vector3 ResultsPos;
    public Transform ResultsParent;
    public Color CupThumbnailCompleteColor = Color.white;
    public Color CupThumbnailIncompleteColor = Color.black;
    public Color RematchButtonColor = Color.white;
    public Color CupExitButtonColor = Color.red;

    [Header("State")]
    public string AnimToPlay = "ResultsIntro";
    /// <summary>
    /// Finishing order: entry 0 is first place, and each entry is a one-based player id, where an
    /// id of zero or less marks an empty place. Awake overwrites any inspector value with 1 to 4.
    /// </summary>
    public int[] CurrentPlayerIds = new int[4];
    /// <summary>
    /// Points per place, not per player id; each value is the number of lit pucks for the player or
    /// team at that place.
    /// </summary>
    public int[] CurrentPlayerPoints = new int[4];
    /// <summary>
    /// Elapsed time in seconds, shown as hours:minutes:seconds.
    /// </summary>
    public float Time;
    public bool ShowScore;
    public int Score;
    /// <summary>
    /// When not empty, replaces the mode name on the second mode line.
    /// </summary>
    public string ForceMode2Text;
    private GameObject results;
    private Animator resultsAnimator;
    /// <summary>
    /// Starts as all zeros, so after Awake sets the ids to 1 to 4 the first Update sees a
    /// difference and calls Apply.
    /// </summary>
    private readonly int[] prevPlayerIds = new int[4];
    /// <summary>
    /// Players for each place, refilled by Apply; an entry is null when its id is outside the
    /// joined range.
    /// </summary>
    private readonly PlayerPack[] currentPlayers = new PlayerPack[4];

    // UI ELEMENTS
    private TextMesh ModeText;
    private TextMesh Mode2Text;
    private TextMesh TimeText;
    private TextMesh ScoreLabel;
    private TextMesh ScoreText;

    private SpriteRenderer FirstPlayerPortrait;
    private FillText FirstPlayerUpperText;
    private PuckPanel FirstPlayerPucks;
    private SpriteRenderer FirstPlayerLowerBar;
    private TextMesh FirstPlayerNameText;
    private PendantPair FirstPlayerPendantPair;

    private SpriteRenderer FirstTeam1Portrait;
    private SpriteRenderer FirstTeam2Portrait;
    private FillText FirstTeamUpperText;
    private FillText FirstTeam1NameText;
    private PendantPair FirstTeam1PendantPair;
    private PuckPanel FirstTeamPucks;
    private SpriteRenderer FirstTeamLowerBar;
    private FillText FirstTeam2NameText;
    private PendantPair FirstTeam2PendantPair;

    private SinglePlayerPanel SecondPlayer;
    private SinglePlayerPanel ThirdPlayer;
    private SinglePlayerPanel FourthPlayer;

    private TeamPlayerPanel SecondTeam;
    private TeamPlayerPanel ThirdTeam;

    private CupDefeatedPanel CupDefeated;
    private CupProgressPanel CupProgress;

    private SkeletonAnimation CupLoseCharacterAnim;

    private Button RematchButton;
    private Button ContinueButton;

    private void Awake()
    {
        // Default order: player 1 first through player 4 last, all four places filled.
        CurrentPlayerIds = new int[] { 1, 2, 3, 4 };

        results = Instantiate(ResultsObj, ResultsParent);
        results.transform.localPosition = ResultsPos;
        results.transform.localScale = Vector3.one;

        resultsAnimator = results.GetComponent<Animator>();

        // Every path below must exist in the prefab: a missing child makes Find return null and
        // the chained GetComponent call throw.
        Transform trans = results.transform;
        ModeText = trans.Find("RightPanel/ModeText").GetComponent<TextMesh>();
        Mode2Text = trans.Find("RightPanel/Mode2Text").GetComponent<TextMesh>();
        TimeText = trans.Find("RightPanel/TimeText").GetComponent<TextMesh>();
        ScoreLabel = trans.Find("RightPanel/ScoreLabel").GetComponent<TextMesh>();
        ScoreText = trans.Find("RightPanel/ScoreText").GetComponent<TextMesh>();

        FirstPlayerPortrait = trans.Find("FirstPlayerPortrait/Sprite").GetComponent<SpriteRenderer>();
        FirstPlayerUpperText = new FillText(trans, "FirstPlayerUpperBar/Frame");
        FirstPlayerPucks = new PuckPanel(trans, "FirstPlayerUpperBar/PuckPanel");
        FirstPlayerLowerBar = trans.Find("FirstPlayerLowerBar/Bar").GetComponent<SpriteRenderer>();
        FirstPlayerNameText = trans.Find("FirstPlayerLowerBar/NameText").GetComponent<TextMesh>();
        FirstPlayerPendantPair = new PendantPair(trans, "FirstPlayerLowerBar");

        FirstTeam1Portrait = trans.Find("FirstTeam1Portrait/Sprite").GetComponent<SpriteRenderer>();
        FirstTeam2Portrait = trans.Find("FirstTeam2Portrait/Sprite").GetComponent<SpriteRenderer>();
        FirstTeamUpperText = new FillText(trans, "FirstTeamUpperBar/Frame");
        FirstTeam1NameText = new FillText(trans, "FirstTeamUpperBar/NameFrame");
        // FillText and PendantPair read different children of the same NameFrame object, so
        // sharing the path is intended.
        FirstTeam1PendantPair = new PendantPair(trans, "FirstTeamUpperBar/NameFrame");
        FirstTeamPucks = new PuckPanel(trans, "FirstTeamUpperBar/PuckPanel");
        FirstTeamLowerBar = trans.Find("FirstTeamLowerBar/Bar").GetComponent<SpriteRenderer>();
        FirstTeam2NameText = new FillText(trans, "FirstTeamLowerBar/NameFrame");
        FirstTeam2PendantPair = new PendantPair(trans, "FirstTeamLowerBar/NameFrame");

        SecondPlayer = new SinglePlayerPanel(trans, "SecondPlayer");
        ThirdPlayer = new SinglePlayerPanel(trans, "ThirdPlayer");
        FourthPlayer = new SinglePlayerPanel(trans, "FourthPlayer");

        SecondTeam = new TeamPlayerPanel(trans, "SecondTeam");
        ThirdTeam = new TeamPlayerPanel(trans, "ThirdTeam");

        CupDefeated = new CupDefeatedPanel(trans, "CupDefeated");
        CupProgress = new CupProgressPanel(trans, "CupProgress");

        CupLoseCharacterAnim = trans.Find("FirstPlayerCharacterAnim/Anim").GetComponent<SkeletonAnimation>();

        RematchButton = new Button(trans, "RematchButton");
        ContinueButton = new Button(trans, "ContinueButton");

        // The screen stays hidden until SetActive, but Update can still run Apply while it is
        // hidden.
        results.SetActive(false);
    }
    /// <summary>
    /// Assigns the skeleton data and idle animation name, and resets the animation only when one of
    /// them changed, so reapplying the same character keeps the running animation going. The offset
    /// is applied every time.
    /// </summary>
    void ApplySkeletonAnimation(SkeletonAnimation anim, SkeletonDataAsset data, string idleAnimation, Vector2 offset)
    {
        bool different = anim.skeletonDataAsset != data || anim.AnimationName != idleAnimation;

        anim.skeletonDataAsset = data;
        anim.AnimationName = idleAnimation;

        if (different)
        {
            anim.Reset();
        }

        anim.transform.localPosition = offset;
    }
    /// <summary>
    /// Drives the panel's five pucks: the first num use the on sprite, the rest the off sprite, and
    /// only the first max are shown. Example: num 2, max 3 gives pucks 0 and 1 on, puck 2 off,
    /// pucks 3 and 4 hidden. A max of five or more shows all five.
    /// </summary>
    void ApplyPucks(Sprite onSprite, Sprite offSprite, int num, int max, PuckPanel puckPanel)
    {
        for (int i = 0; i < puckPanel.Pucks.Length; i++)
        {
            puckPanel.Pucks[i].sprite = i < num ? onSprite : offSprite;
            puckPanel.Pucks[i].gameObject.SetActive(i < max);
        }
    }
    /// <summary>
    /// Adding one to the player's position in PlayerPacks gives its id, and the id's position in
    /// CurrentPlayerIds gives its place, which selects the points. Example: a player at position 2
    /// has id 3; with ids {3, 1, 0, 0} its place is 0, so CurrentPlayerPoints[0] is used. A null
    /// player or an id not found leaves the panel untouched.
    /// </summary>
    void ApplySinglePlayerPanel(PlayerPack p, int place, SinglePlayerPanel panel)
    {
        int modeInd = (int)Manager<OptionsManager>.Inst.Options.GameMode;

        CharacterPack c = p != null ? Manager<CharacterManager>.Inst[p.Character] : null;
        int index = CurrentPlayerIds.IndexOf(Manager<PlayerManager>.Inst.PlayerPacks.IndexOf(p) + 1);

        if (c != null && index >= 0)
        {
            ApplyPucks(PuckOnSpritesPerMode[modeInd], PuckOffSpritesPerMode[modeInd], CurrentPlayerPoints[index], Manager<OptionsManager>.Inst.Options.GamePoints, panel.PuckPanel);
            panel.NamePanel.Text.text = GetPlayerPrefix(p) + c.Name;
            panel.NamePanel.Fill.color = p.Color;
            panel.Pendant.Character.sprite = c.PendantSprite;
            // place indexes PLACE_TEXTS, so 1 shows the second-place label, 2 the third and 3 the
            // fourth.
            panel.PlaceText.text = PLACE_TEXTS[place];
            ApplySkeletonAnimation(panel.CharacterAnim, c.FrontAnimationData, c.FrontIdleAnimation, c.LossResultsOffset);
        }
    }
    /// <summary>
    /// Fills a two-member panel; both players must be present and both ids found, otherwise the
    /// panel keeps its previous contents. Pucks come from the first member's place only.
    /// </summary>
    void ApplyTeamPlayerPanel(PlayerPack p1, PlayerPack p2, int place, TeamPlayerPanel panel)
    {
        int modeInd = (int)Manager<OptionsManager>.Inst.Options.GameMode;

        CharacterPack c1 = p1 != null ? Manager<CharacterManager>.Inst[p1.Character] : null;
        CharacterPack c2 = p2 != null ? Manager<CharacterManager>.Inst[p2.Character] : null;
        int index1 = CurrentPlayerIds.IndexOf(Manager<PlayerManager>.Inst.PlayerPacks.IndexOf(p1) + 1);
        int index2 = CurrentPlayerIds.IndexOf(Manager<PlayerManager>.Inst.PlayerPacks.IndexOf(p2) + 1);

        if (c1 != null && c2 != null && index1 >= 0 && index2 >= 0)
        {
            ApplyPucks(PuckOnSpritesPerMode[modeInd], PuckOffSpritesPerMode[modeInd], CurrentPlayerPoints[index1], Manager<OptionsManager>.Inst.Options.GamePoints, panel.PuckPanel);
            panel.NamePanel1.Text.text = GetPlayerPrefix(p1) + c1.Name;
            panel.NamePanel1.Fill.color = p1.Color;
            panel.Pendant1.Character.sprite = c1.PendantSprite;
            panel.NamePanel2.Text.text = GetPlayerPrefix(p2) + c2.Name;
            panel.NamePanel2.Fill.color = p2.Color;
            panel.Pendant2.Character.sprite = c2.PendantSprite;
            panel.PlaceText.text = PLACE_TEXTS[place];
            ApplySkeletonAnimation(panel.CharacterAnim1, c1.FrontAnimationData, c1.FrontIdleAnimation, c1.LossResultsOffset);
            ApplySkeletonAnimation(panel.CharacterAnim2, c2.FrontAnimationData, c2.FrontIdleAnimation, c2.LossResultsOffset);
        }
    }
    /// <summary>
    /// Picks the CPU labels for AI players and the P labels otherwise, indexed by the player's
    /// position in PlayerPacks, and adds a trailing space. Example: an AI at position 1 gives "CPU2
    /// ". The PlayerPacks position must fall within the four labels.
    /// </summary>
    string GetPlayerPrefix(PlayerPack p)
    {
        string[] prefixes = p.Status == PlayerStatus.AI ? CPU_TEXTS : PLAYER_TEXTS;
        string prefix = prefixes[Manager<PlayerManager>.Inst.PlayerPacks.IndexOf(p)];

        return prefix + " ";
    }

    public void SetActive()
    {
        // Apply runs before activation so the first visible frame already shows the current
        // standings.
        Apply();

        results.SetActive(true);
        resultsAnimator.PlayFromBeginning(AnimToPlay);
    }
    /// <summary>
    /// Refreshes every element from the current options, players and cup state; called by SetActive
    /// and by Update when the ids change. Panels are filled first and made visible or hidden only
    /// at the end.
    /// </summary>
    public void Apply()
    {
        int modeInd = (int)Manager<OptionsManager>.Inst.Options.GameMode;
        bool isCupMode = Manager<OptionsManager>.Inst.Options.CupMode;
        // True when player 1 finished first; only used to pick the continue button label in cup
        // mode.
        bool final = CurrentPlayerIds[0] == 1;

        bool isTraining = Manager<OptionsManager>.Inst.Options.GameMode == GameMode.Training;

        // The lambda turns each id into its player, or null when the id is outside 1 to
        // PlayersAndAIJoined; currentPlayers receives the results in place order.
        CurrentPlayerIds.Map((id) => id > 0 && id <= Manager<PlayerManager>.Inst.PlayersAndAIJoined ? Manager<PlayerManager>.Inst[id] : null, currentPlayers);

        // Cup mode shows the cup name followed by " Cup"; otherwise the name of the game mode enum
        // value.
        ModeText.text = isCupMode ? Manager<CupManager>.Inst.CurrentCupData.Name + " Cup" : Manager<OptionsManager>.Inst.Options.GameMode.ToString();
        Mode2Text.text = !string.IsNullOrEmpty(ForceMode2Text) ? ForceMode2Text : Manager<OptionsManager>.Inst.Options.GameMode.ToString();
        // The second mode line appears only in cup mode or training.
        Mode2Text.gameObject.SetActive(isCupMode | isTraining);

        // Example: Time 3725.6 gives 1 hour, 125.6 / 60 = 2 minutes and 3725.6 % 60 = 5 seconds,
        // shown as "01:02:05". Hours above 99 print with more digits.
        int initialHours = (int)(Time / 3600);
        int initialMinutes = (int)(Time % 3600 / 60);
        int initialSeconds = (int)(Time % 60);

        TimeText.text = initialHours.ToString("00") + ":" + initialMinutes.ToString("00") + ":" + initialSeconds.ToString("00");
        ScoreLabel.gameObject.SetActive(ShowScore);
        ScoreText.gameObject.SetActive(ShowScore);
        // The score text is written even when ShowScore hides it.
        ScoreText.text = Score.ToString();

        // First
        int ind0 = 0;
        // The single-winner panel is filled from place 0; if that place has no player the panel
        // keeps its earlier values.
        PlayerPack p0 = currentPlayers[ind0];
        CharacterPack c0 = p0 != null ? Manager<CharacterManager>.Inst[p0.Character] : null;

        if (c0 != null)
        {
            FirstPlayerPortrait.sprite = c0.ResultsPortrait;
            FirstPlayerPortrait.transform.localPosition = c0.SingleResultsOffset;
            FirstPlayerUpperText.Fill.color = p0.Color;
            // Cup mode always shows the same win text; other modes name the winner by prefix.
            FirstPlayerUpperText.Text.text = (isCupMode ? "YOU WIN!!" : GetPlayerPrefix(p0) + "WINS!");
            ApplyPucks(PuckOnSpritesPerMode[modeInd], PuckOffSpritesPerMode[modeInd], CurrentPlayerPoints[ind0], Manager<OptionsManager>.Inst.Options.GamePoints, FirstPlayerPucks);
            FirstPlayerLowerBar.color = p0.Color.withAlpha(GeneralAlpha);
            FirstPlayerNameText.text = GetPlayerPrefix(p0) + c0.Name;
            FirstPlayerPendantPair.Character.sprite = c0.PendantSprite;
        }

        // First team
        int ind1 = 0;
        // Places 0 and 1 are the candidate winning pair; the team panel is filled whenever both
        // exist but is shown only when they share a team outside cup mode.
        PlayerPack p1 = currentPlayers[ind1];
        CharacterPack c1 = p1 != null ? Manager<CharacterManager>.Inst[p1.Character] : null;

        int ind2 = 1;
        PlayerPack p2 = currentPlayers[ind2];
        CharacterPack c2 = p2 != null ? Manager<CharacterManager>.Inst[p2.Character] : null;

        if (c1 != null && c2 != null)
        {
            FirstTeam1Portrait.sprite = c1.ResultsPortrait;
            FirstTeam1Portrait.transform.localPosition = c1.TeamResultsOffset;
            FirstTeam2Portrait.sprite = c2.ResultsPortrait;
            // The second portrait uses the negated offset, placing it on the opposite side from
            // the first.
            FirstTeam2Portrait.transform.localPosition = -c2.TeamResultsOffset;
            FirstTeamUpperText.Fill.color = p1.Color;
            // Goal slots are grouped two per team: slot values 0 and 1 give the first team text, 2
            // and 3 the second, and so on.
            FirstTeamUpperText.Text.text = TEAM_TEXTS[(int)p1.GoalSlot / 2];

            FirstTeam1NameText.Fill.color = p1.Color;
            FirstTeam1NameText.Text.text = GetPlayerPrefix(p1) + c1.Name;
            FirstTeam1PendantPair.Character.sprite = c1.PendantSprite;
            ApplyPucks(PuckOnSpritesPerMode[modeInd], PuckOffSpritesPerMode[modeInd], CurrentPlayerPoints[ind1], Manager<OptionsManager>.Inst.Options.GamePoints, FirstTeamPucks);
            FirstTeam2NameText.Fill.color = p2.Color;
            FirstTeam2NameText.Text.text = GetPlayerPrefix(p2) + c2.Name;
            FirstTeam2PendantPair.Character.sprite = c2.PendantSprite;
        }

        // A place counts as active when its id is positive; the range check used for
        // currentPlayers is not applied here.
        bool p1Active = CurrentPlayerIds[0] > 0;
        bool p2Active = CurrentPlayerIds[1] > 0;
        bool p3Active = CurrentPlayerIds[2] > 0;
        bool p4Active = CurrentPlayerIds[3] > 0;
        // Each group flag is true when two adjacent places are active and their players share
        // GoalSlot / 2. Because & binds tighter than &&, the GoalSlot lookups only run when both
        // places are active.
        bool groupT1 = p1Active & p2Active && (int)Manager<PlayerManager>.Inst[CurrentPlayerIds[0]].GoalSlot / 2 == (int)Manager<PlayerManager>.Inst[CurrentPlayerIds[1]].GoalSlot / 2;
        bool groupT2 = p2Active & p3Active && (int)Manager<PlayerManager>.Inst[CurrentPlayerIds[1]].GoalSlot / 2 == (int)Manager<PlayerManager>.Inst[CurrentPlayerIds[2]].GoalSlot / 2;
        bool groupT3 = p3Active & p4Active && (int)Manager<PlayerManager>.Inst[CurrentPlayerIds[2]].GoalSlot / 2 == (int)Manager<PlayerManager>.Inst[CurrentPlayerIds[3]].GoalSlot / 2;

        // Two pairs (places 1-2 and 3-4) are rewritten as groupT1 with groupT2, so the second pair
        // is shown in the SecondTeam panel ranked second and the ThirdTeam panel stays hidden.
        // From here on groupT2 also means this layout.
        if (groupT1 & groupT3)
        {
            groupT2 = true;
            groupT3 = false;
        }

        // Winning pair with two singles: places 3 and 4 become the second and third ranks, since
        // the pair counts as one rank.
        if (groupT1 && !groupT2 && !groupT3)
        {
            // Third place
            ApplySinglePlayerPanel(currentPlayers[2], 1, SecondPlayer);

            // Fourth place
            ApplySinglePlayerPanel(currentPlayers[3], 2, ThirdPlayer);
        }
        else if (!groupT1 && groupT2 && !groupT3)
        {
            // Fourth place
            ApplySinglePlayerPanel(currentPlayers[3], 2, FourthPlayer);
        }
        else
        {
            // Second place
            ApplySinglePlayerPanel(currentPlayers[1], 1, SecondPlayer);

            // Third place
            ApplySinglePlayerPanel(currentPlayers[2], 2, ThirdPlayer);

            // Fourth place
            ApplySinglePlayerPanel(currentPlayers[3], 3, FourthPlayer);
        }

        // Second place
        if (groupT1 & groupT2)
        {
            // Two pairs: the second pair is ranked second.
            ApplyTeamPlayerPanel(currentPlayers[2], currentPlayers[3], 1, SecondTeam);
        }
        else
        {
            // Otherwise both team panels are filled, places 2-3 as second and places 3-4 as third;
            // only the one whose group flag is set is shown.
            ApplyTeamPlayerPanel(currentPlayers[1], currentPlayers[2], 1, SecondTeam);

            ApplyTeamPlayerPanel(currentPlayers[2], currentPlayers[3], 2, ThirdTeam);
        }

        if (isCupMode)
        {
            // All five defeated slots are hidden first, then the losers are shown in slots chosen
            // by player count: slot 2 for two players, slots 1 and 3 for three, slots 0, 2 and 4
            // for four, spread evenly around slot 2.
            CupDefeated.CharacterAnims.ForEach((anim) => anim.gameObject.SetActive(false));

            // 2-Player game
            if (p1Active && p2Active && !p3Active && !p4Active)
            {
                CharacterPack character = Manager<CharacterManager>.Inst[currentPlayers[1].Character];
                CupDefeated.CharacterAnims[2].gameObject.SetActive(true);
                ApplySkeletonAnimation(CupDefeated.CharacterAnims[2], character.FrontAnimationData, character.FrontIdleAnimation, character.LossResultsOffset);
            }
            // 3-Player game
            if (p1Active && p2Active && p3Active && !p4Active)
            {
                CharacterPack character = Manager<CharacterManager>.Inst[currentPlayers[1].Character];
                CupDefeated.CharacterAnims[1].gameObject.SetActive(true);
                ApplySkeletonAnimation(CupDefeated.CharacterAnims[1], character.FrontAnimationData, character.FrontIdleAnimation, character.LossResultsOffset);
                CharacterPack character2 = Manager<CharacterManager>.Inst[currentPlayers[2].Character];
                CupDefeated.CharacterAnims[3].gameObject.SetActive(true);
                ApplySkeletonAnimation(CupDefeated.CharacterAnims[3], character2.FrontAnimationData, character2.FrontIdleAnimation, character2.LossResultsOffset);
            }
            // 4-Player game
            if (p1Active && p2Active && p3Active && p4Active)
            {
                CharacterPack character = Manager<CharacterManager>.Inst[currentPlayers[1].Character];
                CupDefeated.CharacterAnims[0].gameObject.SetActive(true);
                ApplySkeletonAnimation(CupDefeated.CharacterAnims[0], character.FrontAnimationData, character.FrontIdleAnimation, character.LossResultsOffset);
                CharacterPack character2 = Manager<CharacterManager>.Inst[currentPlayers[2].Character];
                CupDefeated.CharacterAnims[2].gameObject.SetActive(true);
                ApplySkeletonAnimation(CupDefeated.CharacterAnims[2], character2.FrontAnimationData, character2.FrontIdleAnimation, character2.LossResultsOffset);
                CharacterPack character3 = Manager<CharacterManager>.Inst[currentPlayers[3].Character];
                CupDefeated.CharacterAnims[4].gameObject.SetActive(true);
                ApplySkeletonAnimation(CupDefeated.CharacterAnims[4], character3.FrontAnimationData, character3.FrontIdleAnimation, character3.LossResultsOffset);
            }
        }

        if (isCupMode)
        {
            // Thumbnails up to and including the current level count as complete. Example:
            // CurrentLevel 1 marks thumbnails 0 and 1 complete with checks and leaves thumbnail 2
            // incomplete. The cup's level thumbnails need at least as many entries as the panel
            // has.
            CupData cupData = Manager<CupManager>.Inst.CurrentCupData;
            int currentLevel = Manager<CupManager>.Inst.CurrentLevel;

            for (int i = 0; i < CupProgress.Thumbnails.Length; i++)
            {
                LevelThumbnail thumb = CupProgress.Thumbnails[i];
                thumb.Background.sprite = cupData.LevelThumbnails[i];

                bool complete = i <= currentLevel;
                thumb.Frame.color = complete ? CupThumbnailCompleteColor : CupThumbnailIncompleteColor;
                thumb.Bridge.color = complete ? CupThumbnailCompleteColor : CupThumbnailIncompleteColor;
                thumb.Check.gameObject.SetActive(complete);
            }

            // The completion text is shown when there is no current cup level name.
            CupProgress.CompleteText.gameObject.SetActive(Manager<CupManager>.Inst.CurrentCupLevelName == null);
        }

        // The first-place character animation always shows player id 1's character, in every mode.
        CharacterPack loseCharacter = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[1].Character];
        ApplySkeletonAnimation(CupLoseCharacterAnim, loseCharacter.FrontAnimationData, loseCharacter.FrontIdleAnimation, loseCharacter.LossResultsOffset);

        // Cup mode shows Exit with the cup exit color, training shows Retry, other modes Rematch;
        // the color applies while the cursor is over the button.
        RematchButton.Text.text = isCupMode ? "Exit" : isTraining ? "Retry" : "Rematch";
        RematchButton.SpriteColor.CursorInColor = isCupMode ? CupExitButtonColor : RematchButtonColor;

        // Training is checked first, so it shows Continue even in cup mode; other non-cup modes
        // show New Match, and cup mode shows Continue when player 1 won and Restart otherwise.
        ContinueButton.Text.text = isTraining ? "Continue" : !isCupMode ? "New Match" :
            final ? "Continue" : "Restart";

        // The single-winner panel shows whenever place 1 is active and not paired with place 2,
        // including in cup mode.
        FirstPlayerPortrait.gameObject.SetActive(p1Active && !groupT1);
        FirstPlayerUpperText.gameObject.SetActive(p1Active && !groupT1);
        FirstPlayerPucks.gameObject.SetActive(p1Active && !groupT1);
        FirstPlayerLowerBar.gameObject.SetActive(p1Active && !groupT1);
        FirstPlayerNameText.gameObject.SetActive(p1Active && !groupT1);
        FirstPlayerPendantPair.gameObject.SetActive(p1Active && !groupT1);

        // The winning-team panel never shows in cup mode.
        FirstTeam1Portrait.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeam2Portrait.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeamUpperText.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeam1NameText.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeam1PendantPair.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeamPucks.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeamLowerBar.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeam2NameText.gameObject.SetActive(!isCupMode & groupT1);
        FirstTeam2PendantPair.gameObject.SetActive(!isCupMode & groupT1);

        // Place 2 appears alone only when it is not paired with place 3.
        SecondPlayer.gameObject.SetActive(!isCupMode & p2Active && !groupT2);
        // ThirdPlayer shows place 3 when places 1-2 are not paired, or place 4 in the winning-pair
        // layout where places 3 and 4 are both singles.
        ThirdPlayer.gameObject.SetActive(!isCupMode & (p3Active && !groupT1 | p4Active && !groupT2 && !groupT3));
        // Place 4 appears in its own panel only when it is not paired with place 3 and places 1-2
        // are not paired; in the winning-pair layout it moves to ThirdPlayer.
        FourthPlayer.gameObject.SetActive(!isCupMode & p4Active && !groupT1 && !groupT3);

        SecondTeam.gameObject.SetActive(!isCupMode & groupT2);
        ThirdTeam.gameObject.SetActive(!isCupMode & groupT3);

        // In cup mode only the winner, defeated and progress panels are shown; every other
        // standings panel is hidden above.
        CupDefeated.gameObject.SetActive(isCupMode);
        CupProgress.gameObject.SetActive(isCupMode);
    }

    /// <summary>
    /// Copies each id into prevPlayerIds but stops at the first difference, so entries after it are
    /// compared on later frames. Example: ids changing at places 0 and 2 run Apply on two
    /// consecutive frames. CurrentPlayerIds must not be longer than four entries.
    /// </summary>
    void Update()
    {
        bool idsChanged = false;
        for (int i = 0; i < CurrentPlayerIds.Length && !idsChanged; i++)
        {
            idsChanged |= prevPlayerIds[i] != CurrentPlayerIds[i];
            prevPlayerIds[i] = CurrentPlayerIds[i];
        }

        if (idsChanged)
        {
            Apply();
        }
    }

    static readonly string[] MODE_TEXTS = new string[]
    {
        "ELIMINATION",
        "REGULATION",
        "TRAINING",
    };
    /// <summary>
    /// Indexed by GoalSlot / 2 of the first winning player.
    /// </summary>
    static readonly string[] TEAM_TEXTS = new string[]
    {
        "TEAM A WINS",
        "TEAM B WINS",
        "TEAM C WINS",
        "TEAM D WINS",
    };
    /// <summary>
    /// Indexed by the place argument of the panel helpers; entry 0 is empty. The ordinal suffix is
    /// drawn smaller through the size tag of TextMesh rich text.
    /// </summary>
    static readonly string[] PLACE_TEXTS = new string[]
    {
        "",
        "2<size=55>nd</size>",
        "3<size=55>rd</size>",
        "4<size=55>th</size>",
    };
    /// <summary>
    /// PLAYER_TEXTS and CPU_TEXTS are both indexed by position in PlayerPacks, so they cover
    /// positions 0 to 3.
    /// </summary>
    static readonly string[] PLAYER_TEXTS = new string[]
    {
        "P1",
        "P2",
        "P3",
        "P4",
    };
    static readonly string[] CPU_TEXTS = new string[]
    {
        "CPU1",
        "CPU2",
        "CPU3",
        "CPU4",
    };

    /// <summary>
    /// Holds the GameObject found at path under context; each subclass finds its children by
    /// appending names to the same path from the same context.
    /// </summary>
    class Container
    {
        public GameObject gameObject;

        public Container(Transform context, string path)
        {
            gameObject = context.Find(path).gameObject;
        }
    }
    /// <summary>
    /// A text with a colored fill sprite behind it, taken from the Text and Fill children.
    /// </summary>
    class FillText : Container
    {
        public TextMesh Text;
        public SpriteRenderer Fill;

        public FillText(Transform context, string path) : base(context, path)
        {
            Text = context.Find(path + "/Text").GetComponent<TextMesh>();
            Fill = context.Find(path + "/Fill").GetComponent<SpriteRenderer>();
        }
    }
    /// <summary>
    /// The color component sits on the button object itself, while the label is its Text child.
    /// </summary>
    class Button : Container
    {
        public ColorSpriteOnCursorChange SpriteColor;
        public TextMesh Text;

        public Button(Transform context, string path) : base(context, path)
        {
            SpriteColor = gameObject.GetComponent<ColorSpriteOnCursorChange>();
            Text = context.Find(path + "/Text").GetComponent<TextMesh>();
        }
    }
    /// <summary>
    /// Background and character sprites of a pendant, taken from children of the given object.
    /// </summary>
    class PendantPair : Container
    {
        public SpriteRenderer Background;
        public SpriteRenderer Character;

        public PendantPair(Transform context, string path) : base(context, path)
        {
            Background = context.Find(path + "/PendantBackground").GetComponent<SpriteRenderer>();
            Character = context.Find(path + "/Pendant").GetComponent<SpriteRenderer>();
        }
    }
    /// <summary>
    /// Always five pucks, Puck1 to Puck5; ApplyPucks loops over all of them, so a max above five
    /// cannot show more.
    /// </summary>
    class PuckPanel : Container
    {
        public SpriteRenderer[] Pucks;

        public PuckPanel(Transform context, string path) : base(context, path)
        {
            Pucks = new SpriteRenderer[]
            {
                context.Find(path + "/Puck1").GetComponent<SpriteRenderer>(),
                context.Find(path + "/Puck2").GetComponent<SpriteRenderer>(),
                context.Find(path + "/Puck3").GetComponent<SpriteRenderer>(),
                context.Find(path + "/Puck4").GetComponent<SpriteRenderer>(),
                context.Find(path + "/Puck5").GetComponent<SpriteRenderer>(),
            };
        }
    }
    /// <summary>
    /// One cup level entry: level image, frame, check mark and bridge, the last three recolored by
    /// completion.
    /// </summary>
    class LevelThumbnail : Container
    {
        public SpriteRenderer Background;
        public SpriteRenderer Frame;
        public SpriteRenderer Check;
        public SpriteRenderer Bridge;

        public LevelThumbnail(Transform context, string path) : base(context, path)
        {
            Background = context.Find(path + "/Background").GetComponent<SpriteRenderer>();
            Frame = context.Find(path + "/Frame").GetComponent<SpriteRenderer>();
            Check = context.Find(path + "/Check").GetComponent<SpriteRenderer>();
            Bridge = context.Find(path + "/Bridge").GetComponent<SpriteRenderer>();
        }
    }

    /// <summary>
    /// One ranked single player: pucks, name frame, pendant read from the same name frame, place
    /// label and character animation.
    /// </summary>
    class SinglePlayerPanel : Container
    {
        public PuckPanel PuckPanel;
        public FillText NamePanel;
        public PendantPair Pendant;
        public TextMesh PlaceText;
        public SkeletonAnimation CharacterAnim;

        public SinglePlayerPanel(Transform context, string path) : base(context, path)
        {
            PuckPanel = new PuckPanel(context, path + "/PuckPanel");
            NamePanel = new FillText(context, path + "/NameFrame");
            Pendant = new PendantPair(context, path + "/NameFrame");
            PlaceText = context.Find(path + "/PlaceText").GetComponent<TextMesh>();
            CharacterAnim = context.Find(path + "/CharacterAnim/Anim").GetComponent<SkeletonAnimation>();
        }
    }
    /// <summary>
    /// One ranked pair: shared pucks, two name frames with pendants, a place label and two
    /// character animations.
    /// </summary>
    class TeamPlayerPanel : Container
    {
        public PuckPanel PuckPanel;
        public FillText NamePanel1;
        public PendantPair Pendant1;
        public FillText NamePanel2;
        public PendantPair Pendant2;
        public TextMesh PlaceText;
        public SkeletonAnimation CharacterAnim1;
        public SkeletonAnimation CharacterAnim2;

        public TeamPlayerPanel(Transform context, string path) : base(context, path)
        {
            PuckPanel = new PuckPanel(context, path + "/PuckPanel");
            NamePanel1 = new FillText(context, path + "/NameFrame1");
            Pendant1 = new PendantPair(context, path + "/NameFrame1");
            NamePanel2 = new FillText(context, path + "/NameFrame2");
            Pendant2 = new PendantPair(context, path + "/NameFrame2");
            PlaceText = context.Find(path + "/PlaceText").GetComponent<TextMesh>();
            CharacterAnim1 = context.Find(path + "/CharacterAnim1/Anim").GetComponent<SkeletonAnimation>();
            CharacterAnim2 = context.Find(path + "/CharacterAnim2/Anim").GetComponent<SkeletonAnimation>();
        }
    }
    /// <summary>
    /// Five defeated-character slots; Apply addresses them as indexes 0 to 4.
    /// </summary>
    class CupDefeatedPanel : Container
    {
        public SkeletonAnimation[] CharacterAnims;

        public CupDefeatedPanel(Transform context, string path) : base(context, path)
        {
            CharacterAnims = new SkeletonAnimation[]
            {
                context.Find(path + "/CharacterAnim1/Anim").GetComponent<SkeletonAnimation>(),
                context.Find(path + "/CharacterAnim2/Anim").GetComponent<SkeletonAnimation>(),
                context.Find(path + "/CharacterAnim3/Anim").GetComponent<SkeletonAnimation>(),
                context.Find(path + "/CharacterAnim4/Anim").GetComponent<SkeletonAnimation>(),
                context.Find(path + "/CharacterAnim5/Anim").GetComponent<SkeletonAnimation>(),
            };
        }
    }
    /// <summary>
    /// Three level thumbnails in order, plus the text shown once the cup is complete.
    /// </summary>
    class CupProgressPanel : Container
    {
        public LevelThumbnail[] Thumbnails;
        public TextMesh CompleteText;

        public CupProgressPanel(Transform context, string path) : base(context, path)
        {
            Thumbnails = new LevelThumbnail[]
            {
                new LevelThumbnail(context, path + "/Thumbnail1"),
                new LevelThumbnail(context, path + "/Thumbnail2"),
                new LevelThumbnail(context, path + "/Thumbnail3"),
            };
            CompleteText = context.Find(path + "/CompleteText").GetComponent<TextMesh>();
        }
    }
}
