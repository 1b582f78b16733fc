/*
 * Hidden level-select menu. Holding Action1 and Action2 while pressing Menu opens it, and from
 * then on only that device drives it. Up and down step through Scenes and wrap at the ends. Left
 * and right jump between columns of MaxVerticalLines entries. Menu clears timescale requests,
 * prepares the PlayerManager and loads the chosen scene, while Action2 just closes the menu. OnGUI
 * draws the entries in columns from the same SelectionIndex, and the title hue cycles every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;
using InControl;

public class SceneLauncher : MonoBehaviour
{
    public string[] Scenes;

    [Range(1, 100)]
    public int LineHeight = 15;
    [Range(1, 1000)]
    public int ColumnWidth = 200;
    [Range(1, 100)]
    public int MaxVerticalLines = 10;

    public int SelectionIndex = 0;

    public HSBColor TitleColor = new HSBColor(0.0f, 0.8f, 1f, 1f);

    [Range(0, 5)]
    public float HueRotationSpeed = 1.2f;

    /// <summary>
    /// Device that opened the menu; while GUIEnabled is set, input is read from it alone.
    /// </summary>
    public InputDevice Inputter;
    public bool GUIEnabled = false;
    public GUIStyle UnselectedStyle;
    public GUIStyle SelectedStyle;

    void Start()
    {

    }

    void Update()
    {
        InputDevice inputDevice = InputManager.ActiveDevice;
        // The else-if chain means the frame that opens the menu does no navigation, and at most
        // one action runs per frame.
        if (!GUIEnabled && inputDevice.Action1.IsPressed && inputDevice.Action2.IsPressed && inputDevice.MenuWasPressed)
        {
            GUIEnabled = true;
            Inputter = inputDevice;
        }
        else if (GUIEnabled)
        {
            if (Inputter.Direction.Up.WasPressed || Inputter.Direction.Down.WasPressed)
            {
                int dir = Inputter.Direction.Up.WasPressed ? -1 : 1;
                // Adding Length before the modulo keeps the result non-negative: with five scenes,
                // up from 0 gives (0-1+5)%5 = 4.
                SelectionIndex = ((SelectionIndex + dir) + Scenes.Length) % Scenes.Length;
            }
            else if (Inputter.Direction.Left.WasPressed || Inputter.Direction.Right.WasPressed)
            {
                int dir = Inputter.Direction.Left.WasPressed ? -1 : 1;
                // Column and row of the selection: with 10 lines, index 13 is in column 1, row 3.
                int verticalLineIndex = SelectionIndex / MaxVerticalLines;
                int horizontalLineIndex = SelectionIndex % MaxVerticalLines;

                // Only filled columns count: 20 scenes with 10 lines give 2, 21 give 3.
                int verticals = (Scenes.Length + MaxVerticalLines - 1) / MaxVerticalLines;

                // With a single column, left and right stay in column 0.
                int destinationLine = verticals > 1 ? (((verticalLineIndex + dir) + verticals) % verticals) : 0;

                // The clamp handles a short last column: with 15 scenes, right from index 7 would
                // give 17 and becomes 14.
                SelectionIndex = Mathf.Min((destinationLine * MaxVerticalLines) + horizontalLineIndex, Scenes.Length - 1);
            }
            else if (Inputter.MenuWasPressed)
            {
                GUIEnabled = false;
                // Menu closes the menu in every case, but only an index inside Scenes loads a
                // scene.
                if (SelectionIndex >= 0 && SelectionIndex < Scenes.Length)
                {
                    Manager<TimeManager>.Inst.TimescaleRequests.Clear();
                    FindObjectOfType<PlayerManager>().SetupDefaultPlayerPacks();
                    FindObjectOfType<PlayerManager>().StartAnywhereMode = true;
                    SceneManager.LoadScene(Scenes[SelectionIndex]);
                }
            }
            else if (Inputter.Action2.WasPressed)
            {
                GUIEnabled = false;
            }
        }

        // The hue advances whether the menu is shown or not and wraps into 0..1.
        TitleColor.h = (TitleColor.h + HueRotationSpeed * Time.deltaTime) % 1f;
    }

    public void OnGUI()
    {
        if (GUIEnabled)
        {
            // Here 20 scenes with 10 lines give 3 columns, one more than Update counts, so the box
            // is a column wider than the filled ones.
            int verticals = Scenes.Length / MaxVerticalLines + 1;
            int lines = Scenes.Length < MaxVerticalLines ? Scenes.Length : MaxVerticalLines;

            //Drawing the background.
            for (int i = 0; i < 3; i++)
            {
                // This is the skin's own box style, so the title colour, font size and bold set
                // below stay on it for later boxes and frames.
                GUIStyle style = GUI.skin.box;
                string content = "";

                if (i == 2)
                {
                    //Title
                    style.normal.textColor = TitleColor.ToColor();
                    style.fontSize = 70;
                    style.fontStyle = FontStyle.Bold;
                    content = "Secret Level Select Menu";
                }

                // All three boxes share this rect, at least 200 wide, with 90 pixels above the
                // first entry line; only the last one carries the title.
                GUI.Box(new Rect(10, 10, Mathf.Max(20 + ColumnWidth * verticals, 200), 90 + LineHeight * lines), content, style);
            }

            for (int i = 0; i < Scenes.Length; i++)
            {
                int verticalLineIndex = i / MaxVerticalLines;
                int horizontalLineIndex = i % MaxVerticalLines;

                //Drawing options
                GUI.Label(new Rect(20 + ColumnWidth * verticalLineIndex, 90 + LineHeight * horizontalLineIndex, ColumnWidth, LineHeight), Scenes[i], i == SelectionIndex ? SelectedStyle : UnselectedStyle);
            }
        }
    }
}
