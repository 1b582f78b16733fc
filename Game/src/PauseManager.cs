/*
 * Runs the shared pause menu. On the server, Update watches every player's device for the command
 * button. Once someone pauses, only that player's device can move between options, select one or
 * resume. Pause and unpause are applied on the server and then replayed on clients through RPCs.
 * The selected option travels by its own RPC and the pausing id by a SyncVar, and every peer
 * redraws the pause screen each frame from those two values. Pausing freezes time through
 * TimeManager and swaps scene audio for this object's own AudioSource.
 */
using System.Linq;

using UnityEngine;

using InControl;

using Mirror;

public class PauseManager : NetworkBehaviour {
    /// <summary>
    /// Found on first access and cached; stays null if no PauseManager exists in the scene.
    /// </summary>
    static PauseManager inst;
    public static PauseManager Inst {
        get {
            if (!inst) {
                inst = FindObjectOfType<PauseManager>();
            }
            return inst;
        }
    }

    /// <summary>
    /// Indexed by PausingControllerId - 1 because controller ids start at 1, so id 2 shows the
    /// second entry.
    /// </summary>
    private static readonly string[] PAUSE_PLAYER_TEXTS = new[] {
        "P1",
        "P2",
        "P3",
        "P4",
    };


    /// <summary>
    /// -1 means not paused; SetPaused stores a 1-based player slot, matching PlayerManager's
    /// indexer.
    /// </summary>
    [SyncVar, Range(-1, 4)]
    public int PausingControllerId = -1;
    public bool Paused {
        get {
            return PausingControllerId >= 0;
        }
    }

    public GameObject PauseScreen;
    StrokedText pauseStrokedText;
    TextMesh pausePlayerText;
    StrokedText pausePlayerStrokedText;

    public GameObject[] PauseOptions;
    SpriteRenderer[] pauseOptionBackgrounds;
    Color[] pauseOptionOriginalColors;

    public Color PauseOptionOffColor = new Color(0.75f, 0.75f, 0.75f, 0.5f);

    int currentPauseOption;
    /// <summary>
    /// Last rounded vertical input, so holding the stick moves the selection once rather than every
    /// frame.
    /// </summary>
    int previousVertical;

    void Awake() {
        sceneAudios = FindObjectsOfType<AudioSource>();
        pauseAudio = GetComponent<AudioSource>();

        // Without its own clip, the pause track borrows the clip of a scene AudioSource whose name
        // contains "Music". It starts playing here and is afterwards only muted, unmuted, paused
        // or unpaused.
        if (pauseAudio.clip == null) {
            AudioSource foundAudioSource = sceneAudios.Find(a => a.name.Contains("Music"));
            // For now literally just re-use the music track ;)
            pauseAudio.clip = foundAudioSource.GetComponent<AudioSource>().clip;
        }
        pauseAudio.Play();
    }

    [Range(0, 2)]
    public float PauseDisableOnLoadTime = 0.5f;
    float pauseDisableTime;
    void Start() {
        PauseScreen.SetActive(false);

        pauseStrokedText = PauseScreen.transform.Find("PauseText").GetComponent<StrokedText>();

        pausePlayerText = PauseScreen.transform.Find("PlayerText").GetComponent<TextMesh>();
        pausePlayerStrokedText = PauseScreen.transform.Find("PlayerText").GetComponent<StrokedText>();

        pauseOptionBackgrounds = new SpriteRenderer[PauseOptions.Length];
        pauseOptionOriginalColors = new Color[PauseOptions.Length];

        for (int i = 0; i < PauseOptions.Length; i++) {
            PauseOptions[i].gameObject.SetActive(false);

            pauseOptionBackgrounds[i] = PauseOptions[i].transform.Find("Background").GetComponent<SpriteRenderer>();
            pauseOptionOriginalColors[i] = pauseOptionBackgrounds[i].color;
        }

        // Update ignores all pause input until this countdown, started from
        // PauseDisableOnLoadTime, reaches zero.
        pauseDisableTime = PauseDisableOnLoadTime;
    }

    void Update() {
        if (pauseDisableTime > 0) {
            pauseDisableTime -= Time.deltaTime;
        }

        // Only the server reads input and decides; clients follow through the RPCs and the
        // SyncVar.
        if (isServer && pauseDisableTime <= 0) {
            if (Paused) {
                var inputDevice = PlayerManager.Inst[PausingControllerId].InputDevice;
                if (inputDevice.Action2.WasPressed || inputDevice.CommandWasPressed) {
                    SetUnpaused();
                } else if (inputDevice.Action1.WasPressed) {
                    DoPauseAction(currentPauseOption);
                } else {
                    // A step happens only when the rounded axis changes to a non-zero value.
                    // Length is added before the modulo so the index wraps, e.g. -1 from 0 with 2
                    // options gives (0 - 1 + 2) % 2 = 1.
                    int vertical = Mathf.RoundToInt(inputDevice.Direction.Y);
                    if (vertical != 0 && vertical != previousVertical) {
                        RpcSetPauseOption((currentPauseOption + vertical + PauseOptions.Length) % PauseOptions.Length);
                    }
                    previousVertical = vertical;
                }
            } else {
                // Every pressing player calls SetPaused, so if several press in the same frame the
                // highest slot becomes the pauser. Slot index i is passed as id i + 1.
                for (int i = 0; i < PlayerManager.Inst.PlayerPacks.Length; i++) {
                    if (PlayerManager.Inst.PlayerPacks[i].InputDevice.CommandWasPressed) {
                        SetPaused(i + 1);
                    }
                }
            }
        }

        // Runs on every peer. The selected option keeps its original background color and the
        // others take PauseOptionOffColor.
        PauseScreen.SetActive(Paused);
        for (int i = 0; i < PauseOptions.Length; i++) {
            PauseOptions[i].gameObject.SetActive(Paused);
            pauseOptionBackgrounds[i].color = i == currentPauseOption ? pauseOptionOriginalColors[i] : PauseOptionOffColor;
        }

        if (Paused) {
            pausePlayerText.text = PAUSE_PLAYER_TEXTS[PausingControllerId - 1];

            pauseStrokedText.StrokeColor = PlayerManager.Inst[PausingControllerId].Color;
            pausePlayerStrokedText.StrokeColor = PlayerManager.Inst[PausingControllerId].Color;
        }
    }

    public string PauseSound;
    public string OptionMoveSound;
    public string OptionSelectSound;

    /// <summary>
    /// Sets the index on every client, the host included, which is how the server's own copy
    /// changes too.
    /// </summary>
    [ClientRpc]
    void RpcSetPauseOption(int option) {
        AudioManager.Inst.Play(OptionMoveSound);
        currentPauseOption = option;
    }

    /// <summary>
    /// The server sends the RPC and then applies the change itself; RpcSetPaused skips the host so
    /// the change is not applied twice.
    /// </summary>
    void SetPaused(int controllerId) {
        if (isServer) {
            RpcSetPaused(controllerId);
        }

        DoSetPaused(controllerId);
    }

    [ClientRpc]
    public void RpcSetPaused(int controllerId) {
        // The host has paused already.
        if (!isServer)
            DoSetPaused(controllerId);
    }

    AudioSource[] sceneAudios;
    AudioSource pauseAudio;

    void DoSetPaused(int controllerId) {
        PausingControllerId = controllerId;

        AudioManager.Inst.Play(PauseSound);

        // Registered with this object as key so DoSetUnpaused can remove the same request.
        TimeManager.Inst.TimescaleRequests.Add(this, 0, 0);
        AudioManager.Inst.InstantPause();

        // In training mode scene audio is paused and the pause track is unpaused afterwards, in
        // case the loop paused it as well. In other modes sources are only muted and keep playing.
        if (OptionsManager.Inst.Options.GameMode == GameMode.Training) {
            sceneAudios.ForEach(a => a.Pause());
            pauseAudio.UnPause();
        } else {
            sceneAudios.ForEach(a => a.mute = true);
        }

        // Set after the loop, which may have muted the pause track along with the scene.
        pauseAudio.mute = false;
    }

    void SetUnpaused() {
        if (isServer) {
            RpcSetUnpaused();
        }

        DoSetUnpaused();
    }

    [ClientRpc]
    public void RpcSetUnpaused() {
        // The host has unpaused already.
        if (!isServer)
            DoSetUnpaused();
    }

    void DoSetUnpaused() {
        PausingControllerId = -1;
        // The next pause opens on option 0.
        currentPauseOption = 0;

        TimeManager.Inst.TimescaleRequests.Remove(this);
        AudioManager.Inst.InstantUnpause();

        if (OptionsManager.Inst.Options.GameMode == GameMode.Training) {
            sceneAudios.ForEach(a => a.UnPause());
            pauseAudio.UnPause();
        } else {
            sceneAudios.ForEach(a => a.mute = false);
        }

        // The pause track keeps playing, muted, until the next pause.
        pauseAudio.mute = true;
    }

    /// <summary>
    /// Called only from the server's Update. Indices other than 0 and 1 only play the select sound.
    /// </summary>
    void DoPauseAction(int actionIndex) {
        AudioManager.Inst.Play(OptionSelectSound);

        switch (actionIndex) {
            case 0: // Resume
                SetUnpaused();
                break;
            case 1: // Quit
                Menu.ScreenOnLoad = Menu.Screen.Levels;
                LevelManager.Inst.Load("MainMenu");
                // Blocks pause input for three seconds while the menu scene loads.
                pauseDisableTime = 3;
                // The event name is chosen in order: cup mode takes precedence over training, and
                // anything else counts as multiplayer. The level name and the elapsed GameSeconds
                // are sent with it.
                AnalyticsHelper.Event(
                	OptionsManager.Inst.Options.CupMode ? "quit_cup" :
                	OptionsManager.Inst.Options.GameMode == GameMode.Training ? "quit_training" :
                	"quit_multiplayer",
                	"level", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                	"time", ScoreManager.Inst.GameSeconds
                );
                break;
        }
    }
}
