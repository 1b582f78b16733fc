/*
 * Fades sprites around nearby targets using one shared material. Per-frame global inputs are
 * written once a frame: up to four target circles and an optional wipe square. Each sprite then
 * applies its own texture, colour and alpha settings through a property block.
 */
using UnityEngine;

public class ProximityFader : MonoBehaviour
{
    const string mainTex = "_MainTex";
    public static readonly string[] ProximityPropNames = { "_Circle1", "_Circle2", "_Circle3", "_Circle4" };
    public static Material Material;
    public static bool UpdatedThisFrame;

    [Range(0, 10)] public float Sharpness = 1;
    [Range(0, 1)] public float MaxAlpha = 1;
    [Range(0, 1)] public float MinAlpha;

    SpriteRenderer spriteRenderer;
    MaterialPropertyBlock props;
    ProximityWipe wipe;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (props == null) props = new MaterialPropertyBlock();

        // The first fader copies its sprite's material. Every later fader is switched to that same
        // copy, so global properties reach all of them.
        if (!Material) Material = new Material(spriteRenderer.sharedMaterial);
        spriteRenderer.sharedMaterial = Material;

        wipe = GetComponent<ProximityWipe>();
    }

    void Update()
    {
        // Only the first fader to update in a frame writes the shared properties; LateUpdate
        // clears the flag for the next frame.
        if (!UpdatedThisFrame)
        {
            //Clear props
            foreach (var pName in ProximityPropNames) Material.SetVector(pName, Vector4.zero);

            //Target/Player props
            var ind = 0;
            foreach (var target in ProximityTarget.AllInCurrentScene)
                if (target && target.isActiveAndEnabled)
                {
                    Material.SetVector(ProximityPropNames[ind],
                        new Vector4(target.transform.position.x, target.transform.position.y, target.Radius));
                    ind++;
                    if (ind >= 4) break;
                }

            //Wipe props
            if (wipe)
                Material.SetVector("_Square", wipe.ToVector4());

            //Done!
            UpdatedThisFrame = true;
        }

        //Local props
        props.SetTexture(mainTex, spriteRenderer.sprite.texture);
        props.SetColor("_Color", spriteRenderer.color);
        props.SetFloat("_Sharpness", Sharpness);
        props.SetFloat("_MinAlpha", MinAlpha);
        props.SetFloat("_MaxAlpha", MaxAlpha);
        spriteRenderer.SetPropertyBlock(props);
    }

    void LateUpdate()
    {
        UpdatedThisFrame = false;
    }
}
