/*
 * Draws a text asset as a padded IMGUI label with a background texture at a fixed position, only
 * while neither NobleServer nor NobleClient is active. Start copies the text once, so textFile
 * must be assigned before play.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraraNor.Mirror
{
    public class GUILabelFromText : MonoBehaviour
    {
        public TextAsset textFile;
        public Texture2D textBackground;
        public Vector2 position = new Vector2(0, 0);

        private string text;

        // Use this for initialization
        void Start()
        {
            text = textFile.text;
        }

        void OnGUI()
        {
            if (!NobleServer.active && !NobleClient.active)
            {
                GUIStyle guiStyle = new GUIStyle("label");
                guiStyle.normal.background = textBackground;
                guiStyle.padding = new RectOffset(10, 10, 10, 10);
                Rect size = GUILayoutUtility.GetRect(new GUIContent(text), guiStyle);
                GUI.Label(new Rect(position.x, position.y, size.width, size.height), text, guiStyle);
            }
        }
    }
}
