/*
 * Scales this object every frame, in edit mode too, so its size follows the orthographic camera's
 * size relative to a reference screen height.
 */
using UnityEngine;

// Requirements:
// * Scale object to  always be consistent to camera
[ExecuteInEditMode]
public class AutoScalingUI : MonoBehaviour
{
    [Range(1, 2160)]
    public float ScreenHeight = 1080;
    [Range(1, 500)]
    public float PixelsToUnits = 100;
    public Camera CameraTarget;

    void Update()
    {
        var halfHeightInUnits = ScreenHeight / 2 / PixelsToUnits;

        // With ScreenHeight 1080 and PixelsToUnits 100 the half-height is 5.4 units, so an
        // orthographicSize of 5.4 gives scale 1 and 10.8 gives scale 2.
        var scale = CameraTarget.orthographicSize / halfHeightInUnits;
        transform.localScale = new Vector3(
            scale, scale, 1
        );
    }
}
