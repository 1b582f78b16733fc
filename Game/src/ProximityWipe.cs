/*
 * Provides a moving square whose leading and trailing edges sweep across x.
 */
using UnityEngine;

public class ProximityWipe : MonoBehaviour
{
    public float MinX = -30;
    public float MaxX = 30;

    [Range(0, 5)] public float Duration = 4;
    [Range(0, 5)] public float CurrentTime;

    ProximityTarget target;

    void Awake()
    {
        target = GetComponent<ProximityTarget>();
    }

    void Update()
    {
        CurrentTime += Time.deltaTime;
    }

    public Vector4 ToVector4()
    {
        var lerp = CurrentTime / Duration;
        // The leading edge crosses in the first half of Duration and the trailing edge in the
        // second. For example, with Duration 4 and CurrentTime 1, xMax is 0 and xMin is -30,
        // giving width 30.
        float xMax = Mathf.Lerp(MinX, MaxX, Mathf.Clamp01(lerp * 2));
        float xMin = Mathf.Lerp(MinX, MaxX, Mathf.Clamp01(lerp * 2 - 1));

        return new Vector4(xMin, -100, xMax - xMin, 200);
    }
}
