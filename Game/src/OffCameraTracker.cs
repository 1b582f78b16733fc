/*
 * Tracks this object relative to a camera and shows an icon when it leaves the viewport. The icon
 * sits on the visible edge, inset by TrackingIconBorder, along the line from the camera centre
 * toward the object. Start spawns the icon under the camera and gives it the HUD portrait of this
 * player's character via PlayerManager and CharacterManager. Edge maths assume an orthographic
 * camera whose view is centred on its position.
 */
using UnityEngine;

public class OffCameraTracker : MonoBehaviour {
    /// <summary>
    /// These codes are the indices of the edge loop in Update and the values reported by
    /// OffCameraDirection.
    /// </summary>
    private const int TOP = 0;
    private const int BOTTOM = 1;
    private const int LEFT = 2;
    private const int RIGHT = 3;

    public int OffCameraDirection => offCameraDirection;
    public Camera TargetCamera;
    public GameObject TrackingIconPrefab;
    public Sprite TrackingIconPortrait;
    [Range(0f, 3f)]
    public float TrackingIconBorder = 0.5f;
    public float TrackingIconZ = -9;

    private GameObject trackingIcon;
    private int offCameraDirection = -1;

    // Use this for initialization
    void Start () {
        if (TargetCamera == null)
            TargetCamera = Camera.main;

        trackingIcon = Instantiate(TrackingIconPrefab);
        trackingIcon.transform.parent = TargetCamera.transform;
        trackingIcon.transform.position = Vector3.zero;
        trackingIcon.GetComponent<SpriteRenderer>().sprite = TrackingIconPortrait;

        var playerManager = Manager<PlayerManager>.Inst;
        var characterManager = Manager<CharacterManager>.Inst;
        var player = GetComponent<Player>();
        // The player's Id selects its PlayerPack, whose Character then selects the portrait.
        trackingIcon.GetComponent<SpriteRenderer>().sprite = characterManager[playerManager[player.Id].Character].HUDPortrait;
    }

    // Update is called once per frame
    void Update ()
    {
        // Position of this object in viewport coords
        Vector3 viewportPos = TargetCamera.WorldToViewportPoint(transform.position);

        // If we are off camera ...
        if(viewportPos.x > 1 || viewportPos.x < 0 || viewportPos.y > 1 || viewportPos.y < 0) {
            trackingIcon.SetActive(true);

            // Camera boundaries
            float cameraRatio = (float) Screen.width / (float) Screen.height;
            // orthographicSize is the half-height, and the half-width is that times the aspect;
            // for size 5 on a 16:9 screen with border 0.5, right is about 8.39 and top 4.5.
            float howFarForLeft = -TargetCamera.orthographicSize * cameraRatio + TrackingIconBorder;
            float howFarForRight = TargetCamera.orthographicSize * cameraRatio - TrackingIconBorder;
            float howFarForTop = TargetCamera.orthographicSize - TrackingIconBorder;
            float howFarForBottom = -TargetCamera.orthographicSize + TrackingIconBorder;

            // Direction from the camera to this object
            Vector2 direction = transform.position - TargetCamera.transform.position;

            float minDistance = float.MaxValue;
            offCameraDirection = -1;
            // Check which edge it's nearest to using direction
            for (int i = 0; i < 4; i++) {
                float distance = 0f;
                switch(i) {
                    case TOP:
                        distance = howFarForTop / direction.y;
                        break;
                    case BOTTOM:
                        distance = howFarForBottom / direction.y;
                        break;
                    case LEFT:
                        distance = howFarForLeft / direction.x;
                        break;
                    case RIGHT:
                        distance = howFarForRight / direction.x;
                        break;
                }
                if(distance >= 0 && distance < minDistance) {
                    minDistance = distance;
                    offCameraDirection = i;
                }
            }
            Vector2 cameraPos = TargetCamera.transform.position;
            // World position is written every frame, so parenting only keeps the icon in the
            // camera's hierarchy.
            trackingIcon.transform.position = new Vector3(cameraPos.x + minDistance * direction.x, cameraPos.y + minDistance * direction.y, TrackingIconZ);
        }
        else {
            // offCameraDirection keeps its last value while the object is on screen.
            trackingIcon.SetActive(false);
        }
    }
}
