/*
 * Drives a shader with up to four circular holes. Other code sets or clears entries in Holes. Each
 * frame, alpha eases toward 1 while any hole exists, and each radius eases toward EndRadius or
 * StartRadius. Results go to the renderer through a property block.
 */
using UnityEngine;

public class ColorHoleManager : Manager<ColorHoleManager>
{
    public Color Color = Color.black;
    [Range(0, 1)] public float AlphaMultiplier = 1;
    [Range(0, 10)] public float StartRadius;
    [Range(0, 10)] public float EndRadius = 2.5f;

    [Range(0, 0.25f)] public float AlphaSpeed = 0.04f;
    [Range(0, 0.5f)] public float RadiusSpeed = 0.1f;

    public readonly Vector2?[] Holes = new Vector2?[4];
    readonly Vector2[] prevHoles = new Vector2[4];
    readonly float[] radiuses = new float[4];

    new Renderer renderer;
    MaterialPropertyBlock props;

    void Awake()
    {
        renderer = GetComponent<Renderer>();
        props = new MaterialPropertyBlock();

        for (var i = 0; i < radiuses.Length; i++)
            radiuses[i] = StartRadius;
    }

    void Update()
    {
        // Lerping by a fixed fraction each frame makes the easing rate depend on frame rate. With
        // AlphaSpeed 0.04, alpha covers 4% of the remaining gap each frame.
        AlphaMultiplier = Mathf.Lerp(AlphaMultiplier, Holes.Any(hole => hole != null) ? 1 : 0, AlphaSpeed);

        for (var i = 0; i < radiuses.Length; i++)
            radiuses[i] = Mathf.Lerp(radiuses[i], Holes[i] != null ? EndRadius : StartRadius, RadiusSpeed);

        // A cleared hole keeps its last position in prevHoles, so it shrinks back to StartRadius
        // where it was instead of jumping.
        for (var i = 0; i < Holes.Length; i++)
            if (Holes[i] != null)
                prevHoles[i] = Holes[i].Value;

        props.SetColor("_Color", Color.withAlpha(Color.a * AlphaMultiplier));
        props.SetVector("_Hole1", prevHoles[0].to3(radiuses[0]));
        props.SetVector("_Hole2", prevHoles[1].to3(radiuses[1]));
        props.SetVector("_Hole3", prevHoles[2].to3(radiuses[2]));
        props.SetVector("_Hole4", prevHoles[3].to3(radiuses[3]));
        renderer.SetPropertyBlock(props);
    }
}
