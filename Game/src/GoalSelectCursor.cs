/*
 * Draws one player's marker on a goal-selection screen and, because of ExecuteInEditMode,
 * refreshes it in the editor too. Each Update reads the PlayerManager entry for PlayerId to show
 * or hide the parts, color them for human or AI control, bob the arrows along the ArrowOffset
 * curve and set their depth, while Mode chooses whether the normal parts or the arrows are
 * visible. Awake gathers every goal slot in the scene so SetGoalSlot can snap the attached Cursor
 * onto one; Start finds the child parts by name, so children named Text, Portrait, Border, Fill
 * and the four arrows must exist.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GoalSelectCursor : MonoBehaviour
{
    /// <summary>
    /// Indexed by PlayerId - 1, so the allowed PlayerId range 1..4 maps to indexes 0..3.
    /// </summary>
    private static readonly string[] PLAYER_STRINGS = new string[] { "1", "2", "3", "4" };

    [Range(1, 4)]
    public int PlayerId;

    public AnimationCurve AlphaWhenSelecting;
    public AnimationCurve ArrowOffset;
    private float animationTime;
    public Color PlayerColor;
    public Color AIColor;
    public GoalSelectCursorMode Mode;
    [Range(1, 4)]
    public int AIPlayerBeingSelected;
    public float SelectingZ = -0.5f;

    private Cursor cursor;
    private TextMesh text;
    private Renderer textRenderer;

    private SpriteRenderer portrait;
    private SpriteRenderer border;
    private SpriteRenderer fill;
    private SpriteRenderer leftArrow;
    private SpriteRenderer rightArrow;
    private SpriteRenderer upArrow;
    private SpriteRenderer downArrow;
    
    private GoalSlotCursorTarget[] goalSlots;
    /// <summary>
    /// Parallel to goalSlots: entry i is the CursorTarget on goalSlots[i].
    /// </summary>
    private CursorTarget[] goalSlotTargets;

    private void Awake()
    {
        goalSlots = FindObjectsOfType<GoalSlotCursorTarget>();
        goalSlotTargets = new CursorTarget[goalSlots.Length];
        for (int i = 0; i < goalSlotTargets.Length; i++)
        {
            goalSlotTargets[i] = goalSlots[i].GetComponent<CursorTarget>();
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        cursor = GetComponent<Cursor>();
        text = transform.Find("Text").GetComponent<TextMesh>();
        textRenderer = text.GetComponent<Renderer>();
        portrait = transform.Find("Portrait").GetComponent<SpriteRenderer>();
        border = transform.Find("Border").GetComponent<SpriteRenderer>();
        fill = transform.Find("Fill").GetComponent<SpriteRenderer>();
        leftArrow = transform.Find("LeftArrow").GetComponent<SpriteRenderer>();
        rightArrow = transform.Find("RightArrow").GetComponent<SpriteRenderer>();
        upArrow = transform.Find("UpArrow").GetComponent<SpriteRenderer>();
        downArrow = transform.Find("DownArrow").GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// The first slot whose Goal matches wins; with no match the cursor is left where it was. The
    /// marker is moved under the target's parent at the target's local position so it sits on the
    /// slot.
    /// </summary>
    public void SetGoalSlot(int goal)
    {
        for (int i = 0; i < goalSlots.Length; i++)
        {
            if(goalSlots[i].Goal == goal)
            {
                cursor.CurrentTarget = goalSlotTargets[i];

                transform.parent = cursor.CurrentTarget.transform.parent;
                transform.localPosition = cursor.CurrentTarget.transform.localPosition;
                return;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        CharacterPack charPack = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[PlayerId].Character];
        // A missing character pack keeps the previous portrait sprite.
        if(charPack != null)
        {
            portrait.sprite = charPack.HUDPortrait;
        }

        // A player with status None has every part hidden and the Cursor component disabled,
        // though colors and positions below are still updated.
        bool isPlayerActive = Manager<PlayerManager>.Inst[PlayerId].Status != PlayerStatus.None;
        cursor.enabled = isPlayerActive;
        text.gameObject.SetActive(isPlayerActive);
        portrait.gameObject.SetActive(isPlayerActive);
        border.gameObject.SetActive(isPlayerActive);
        fill.gameObject.SetActive(isPlayerActive);
        leftArrow.gameObject.SetActive(isPlayerActive);
        rightArrow.gameObject.SetActive(isPlayerActive);
        upArrow.gameObject.SetActive(isPlayerActive);
        downArrow.gameObject.SetActive(isPlayerActive);
        

        cursor.PlayerId = PlayerId;
        text.text = PLAYER_STRINGS[PlayerId - 1];

        // The number is shown only for human players and the portrait only for AI, by alpha 1
        // versus 0.
        textRenderer.enabled = Manager<PlayerManager>.Inst[PlayerId].Status != PlayerStatus.AI;
        portrait.color = portrait.color.withAlpha(Manager<PlayerManager>.Inst[PlayerId].Status == PlayerStatus.AI ? 1 : 0);
        border.color = Manager<PlayerManager>.Inst[PlayerId].Status == PlayerStatus.AI ? AIColor : PlayerColor;
        // An AI fill blends the player color halfway to AIColor: red (1, 0, 0, 1) with a blue
        // AIColor (0, 0, 1, 1) gives (0.5, 0, 0.5, 1).
        fill.color = Manager<PlayerManager>.Inst[PlayerId].Status == PlayerStatus.AI ? Color.Lerp(Manager<PlayerManager>.Inst[PlayerId].Color, AIColor, 0.5f) : Manager<PlayerManager>.Inst[PlayerId].Color;

        animationTime += Time.deltaTime;
        // The right arrow mirrors the left; the vertical pair samples the curve 0.7 seconds later,
        // so it moves out of step with the horizontal pair. Whether the motion repeats depends on
        // the curve's wrap mode, since animationTime only grows.
        float horizArrow = ArrowOffset.Evaluate(animationTime);
        leftArrow.transform.localPosition = leftArrow.transform.localPosition.withX(horizArrow);
        rightArrow.transform.localPosition = rightArrow.transform.localPosition.withX(-horizArrow);
        float vertArrow = ArrowOffset.Evaluate(animationTime + 0.7f);
        upArrow.transform.localPosition = upArrow.transform.localPosition.withY(-vertArrow);
        downArrow.transform.localPosition = downArrow.transform.localPosition.withY(vertArrow);

        float normalStateAlpha = 1;
        float selectAIStateAlpha = 0;
        // Modes other than the two listed keep the defaults: normal parts visible, arrows hidden.
        switch (Mode)
        {
            case GoalSelectCursorMode.LockedIn:
                normalStateAlpha = 1;
                selectAIStateAlpha = 0;
                break;
            case GoalSelectCursorMode.SelectingAICharacter:
                normalStateAlpha = 0;
                selectAIStateAlpha = 1;
                break;
        }

        // These overwrite the alpha of the colors chosen above, so Mode alone decides visibility
        // here.
        text.color = text.color.withAlpha(normalStateAlpha);
        border.color = border.color.withAlpha(normalStateAlpha);
        fill.color = fill.color.withAlpha(normalStateAlpha);
        leftArrow.color = leftArrow.color.withAlpha(selectAIStateAlpha);
        rightArrow.color = rightArrow.color.withAlpha(selectAIStateAlpha);
        upArrow.color = upArrow.color.withAlpha(selectAIStateAlpha);
        downArrow.color = downArrow.color.withAlpha(selectAIStateAlpha);

        // Without a goal slot the normal parts are set to half alpha in every mode, so in
        // SelectingAICharacter they rise from 0 to 0.5; a human's portrait stays hidden.
        if (Manager<PlayerManager>.Inst[PlayerId].GoalSlot == GoalSlot.None)
        {
            text.color = text.color.withAlpha(0.5f);
            border.color = border.color.withAlpha(0.5f);
            fill.color = fill.color.withAlpha(0.5f);
            portrait.color = portrait.color.withAlpha(Manager<PlayerManager>.Inst[PlayerId].Status == PlayerStatus.AI ? 0.5f : 0);
        }


        // Z offsets layer the parts: text nearest, then portrait, then the rest. Selecting mode
        // pulls the whole cursor forward by SelectingZ.
        float selectingZOffset = Mode == GoalSelectCursorMode.SelectingAICharacter ? SelectingZ : 0f;
        text.transform.localPosition = text.transform.localPosition.withZ(selectingZOffset - 0.01f);
        portrait.transform.localPosition = portrait.transform.localPosition.withZ(selectingZOffset - 0.005f);
        border.transform.localPosition = border.transform.localPosition.withZ(selectingZOffset);
        fill.transform.localPosition = fill.transform.localPosition.withZ(selectingZOffset);
        leftArrow.transform.localPosition = leftArrow.transform.localPosition.withZ(selectingZOffset);
        rightArrow.transform.localPosition = rightArrow.transform.localPosition.withZ(selectingZOffset);
        upArrow.transform.localPosition = upArrow.transform.localPosition.withZ(selectingZOffset);
        downArrow.transform.localPosition = downArrow.transform.localPosition.withZ(selectingZOffset);
    }
}
