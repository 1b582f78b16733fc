/*
 * On start, gives this renderer its own copy of its shared material so later edits don't reach
 * other renderers, and destroys that copy with the object.
 */
using UnityEngine;

public class ForceInstancedMaterial : MonoBehaviour
{
	Renderer renderer;
	Material thisMaterial;

	void Start()
	{
		renderer = GetComponent<Renderer>();
		renderer.sharedMaterial = new Material(renderer.sharedMaterial);
		thisMaterial = renderer.sharedMaterial;
	}

	void OnDestroy()
	{
		Destroy(thisMaterial);
	}
}
