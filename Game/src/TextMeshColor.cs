/*
 * Copies the public Color onto the attached TextMesh every frame, so changes show immediately.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextMeshColor : MonoBehaviour {
    TextMesh text;
    public Color Color = Color.white;
    void Start(){
        // RequireComponent ensures this lookup finds a TextMesh.
        text = GetComponent<TextMesh>();
    }

    void Update(){
        text.color = Color;
    }
}
