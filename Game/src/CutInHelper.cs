/*
 * Spawns four CutIn instances under CutInParent in Awake and assigns GoalIds 1 to 4. It places
 * each at a corner and mirrors it with a scale whose signs match that corner.
 */
using UnityEngine;

// Requirements:
// * Do the cutin layouts when starting hockey.
public class CutInHelper : MonoBehaviour
{
    public GameObject CutInPrefab;
    public Transform CutInParent;
    public float CutInZ;
    // One position and scale per goal quadrant.
    static readonly Vector2[] CutInPositions = new[] { new Vector2(-7.96f, 5.32f), new Vector2(7.96f, 5.32f), new Vector2(7.96f, -5.32f), new Vector2(-7.96f, -5.32f) };
    /// <summary>
    /// Index 0 is top-left and unflipped, 1 is top-right flipped in X, 2 is bottom-right flipped in
    /// both axes, and 3 is bottom-left flipped in Y.
    /// </summary>
    static readonly Vector2[] CutInScales = new[]  { new Vector2(1f, 1f), new Vector2(-1f, 1f), new Vector2(-1f, -1f), new Vector2(1f, -1f) };
    CutIn[] cutins = new CutIn[4];

    void Awake()
    {
        for (var i = 0; i < cutins.Length; ++i)
        {
            var cutInGo = Instantiate(CutInPrefab, CutInParent);
            var cutInScript = cutInGo.GetComponent<CutIn>();

            cutInScript.transform.localPosition = CutInPositions[i].to3(CutInZ);
            cutInScript.transform.localScale = CutInScales[i].to3(1f);
            // GoalId is written after Instantiate has run the CutIn's Awake but before its Start
            // and Update, which read it.
            cutInScript.GoalId = i + 1;
            cutins[i] = cutInScript;
        }
    }
}
