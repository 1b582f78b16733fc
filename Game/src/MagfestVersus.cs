/*
 * Runs a timed training session behind a splash screen, with time frozen by a zero timescale
 * request. The first Action1 press from the active device binds that device to player 1, lifts the
 * freeze and hides the splash. When someone wins, it compares the training score to SuccessScore,
 * shows the result and offers a restart. The restart reloads the current scene when the command
 * button is pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Requirements:
// * Special logic for Magfest training mode pls
public class MagfestVersus : MonoBehaviour
{
    public string Success = "<color=#52FF44FF>*SUCCESS*</color> ";
    public string Failure = "<color=#FF4444FF>FAILURE...</color> ";
    [Range(0, 50)]
    public int SuccessScore = 20;

    // Layout
    public TextMesh WinText;
    public GameObject RestartButton;
    public GameObject SplashScreen;
    bool started = false;
    bool prevHasWon = false;

    void Awake()
    {
        Manager<TimeManager>.Inst.TimescaleRequests.Add(this, 0, 0);
        RestartButton.SetActive(false);
        SplashScreen.SetActive(true);
    }

    void Update()
    {
        // Comparing with the previous frame's state sets the text once, on the frame the win first
        // appears.
        if (!prevHasWon && ScoreManager.Inst.SomeoneHasWon)
        {
            var score = FindObjectOfType<TrainingOffenseMode>().Score;
            if (score >= SuccessScore)
            {
                // A score of 23 against a target of 20 shows the success prefix followed by
                // "23>20". A score equal to the target also counts as success.
                WinText.text = Success + score + ">" + SuccessScore;
            }
            else
            {
                WinText.text = Failure + score + "<" + SuccessScore;
            }
            RestartButton.SetActive(true);
        }
        prevHasWon = ScoreManager.Inst.SomeoneHasWon;

        // The started flag makes only the first press bind the device and release the freeze.
        if (!started && InControl.InputManager.ActiveDevice.Action1.WasPressed)
        {
            Manager<PlayerManager>.Inst[1].InputDevice = InControl.InputManager.ActiveDevice;
            Manager<TimeManager>.Inst.TimescaleRequests.Remove(this);
            SplashScreen.SetActive(false);
            started = true;
        }
        if (ScoreManager.Inst.SomeoneHasWon && InControl.InputManager.ActiveDevice.CommandWasPressed)
        {
            Manager<LevelManager>.Inst.Load(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
