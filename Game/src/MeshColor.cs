/*
 * Writes Color into the mesh's shared material every frame; RGBColor replaces r, g and b but keeps
 * the current alpha.
 */
using UnityEngine;
using InControl;

public class MeshColor : MonoBehaviour
{
    public Color Color = Color.white;

    public Color RGBColor { set { Color.r = value.r; Color.g = value.g; Color.b = value.b; } }

    MeshRenderer meshRenderer;

    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void Update()
    {
        // This sets sharedMaterial, so every renderer using that material changes colour too.
        meshRenderer.sharedMaterial.SetColor("_Color", Color);
    }
}
