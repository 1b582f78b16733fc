/*
 * Eases a displayed fill toward Fill and writes it as a cutoff to the material.
 */
using UnityEngine;

public class RadialFill : MonoBehaviour
{
    [Range(0, 1)] public float Fill = 1;
    [Range(0, 0.5f)] public float FillSpeed = 0.15f;
    public Color Color = Color.white;

    float currentFill;
    Renderer renderer;

    void Start()
    {
        renderer = GetComponent<Renderer>();
    }

    void FixedUpdate()
    {
        // Moves 15% of the remaining gap each fixed step by default.
        currentFill = Mathf.Lerp(currentFill, Fill, FillSpeed);
    }

    void Update()
    {
        // Writes to the shared material, so every renderer using it shows the same fill and
        // colour.
        renderer.sharedMaterial.SetFloat("_Cutoff", 1 - currentFill);
        renderer.sharedMaterial.SetColor("_Color", Color);
    }
}
