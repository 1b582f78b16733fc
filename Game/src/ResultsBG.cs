/*
 * Picks the results background every frame. Outside cup mode it shows NonCup. In cup mode it shows
 * the current cup's background, unless a separate lose sprite is enabled and the first results
 * slot is not player 1. In that case it shows CupLose with its own color and scale.
 */
using UnityEngine;

// Requirements:
// * Player's winning state determines the background shown.
public class ResultsBG : MonoBehaviour
{
    public Sprite NonCup;
    public bool DifferentCupLoseSprite = false;
    public Sprite CupLose;
    public Color CupLoseColor = Color.black;
    public Vector3 CupLoseScale;

    SpriteRenderer spriteRenderer;
    ResultsUIHelper resultsUIHelper;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        resultsUIHelper = FindObjectOfType<ResultsUIHelper>();
    }

    void Update()
    {
        if (Manager<OptionsManager>.Inst.Options.CupMode)
        {
            // Disabling DifferentCupLoseSprite makes the cup background show whoever is in the
            // first slot.
            if (!DifferentCupLoseSprite || resultsUIHelper.CurrentPlayerIds[0] == 1)
            {
                spriteRenderer.sprite = Manager<CupManager>.Inst.CurrentCupData.ResultsBackground;
                spriteRenderer.color = Color.white;
                transform.localScale = Vector3.one;
            } else
            {
                spriteRenderer.sprite = CupLose;
                spriteRenderer.color = CupLoseColor;
                transform.localScale = CupLoseScale;
            }
        } else
        {
            spriteRenderer.sprite = NonCup;
            spriteRenderer.color = Color.white;
            transform.localScale = Vector3.one;
        }
    }
}
