/*
 * Tracks the match clock and the win state and relays match events to subscribers through C#
 * events. The server starts the game and reports goals, and RPCs replay both on clients; each
 * client turns a goal RPC back into its Ball before raising OnGoalReported. FixedUpdate advances
 * GameSeconds until SomeoneHasWon. On the step that flag turns true, it disables every component
 * of the listed types. Code can ask for the instance before it exists through GetScoreManager,
 * whose queued callbacks run in Awake.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScoreManager : NetworkBehaviour {
    /// <summary>
    /// Each event starts with an empty handler, so raising it with no subscribers does not throw.
    /// </summary>
    public event Action OnInitialize = () => { };
    public event Action OnStartGame = () => { };
    public event Action<int, Ball> OnGoalReported = (a, b) => { };
    public event Action<int> OnGoal = (a) => { };
    public event Action ResetGoal = () => { };
    public event Action AfterGoal = () => { };
    public event Action OnHighlightActivePuck = () => { };

    public int GoalThatWasMade;

    [SyncVar]
    public bool SomeoneHasWon;
    public bool NetworkSomeoneHasWon { get => SomeoneHasWon; set => SomeoneHasWon = value; }
    bool prevSomeoneHasWon;

    [SyncVar]
    public float GameSeconds;

    public static ScoreManager Inst { get; set; }
    public static List<Action<ScoreManager>> OnNewScoreManagerCallbacks = new List<Action<ScoreManager>>(10);
    /// <summary>
    /// Queues the callback if no instance exists yet; Awake runs the queue and clears it once one
    /// does.
    /// </summary>
    public static void GetScoreManager(Action<ScoreManager> callback) {
        if (!Inst) {
            OnNewScoreManagerCallbacks.Add(callback);
        } else {
            callback(Inst);
        }
    }

    private ResultsUIHelper resultsUI;

    void Awake() {
        Inst = this;
        OnNewScoreManagerCallbacks.ForEach(c => c(this));
        OnNewScoreManagerCallbacks.Clear();
        resultsUI = GetComponentInParent<ResultsUIHelper>();
    }

    // Use this for initialization
    void Start() {
        GetComponent<Animator>().PlayFromBeginning("Start");

        OnInitialize();
    }

    /// <summary>
    /// Does nothing on clients. The server applies the start and then tells clients through
    /// RpcStartGame, which the host skips.
    /// </summary>
    void StartGame() {
        if (isServer) {
            DoStartGame();
            RpcStartGame();
        }
    }

    /// <summary>
    /// Disabled once when the match is won; with PauseManager in the list, pausing stops on the
    /// results screen.
    /// </summary>
    public static readonly Type[] COMPONENTS_TO_DISABLE_ON_RESULTS = new Type[] {
        typeof(Player),
        typeof(JunkObstacle),
        typeof(JunkObstacleSimple),
        typeof(SteamJet),
        typeof(Teleporter),
        typeof(PauseManager),
    };

    [ClientRpc]
    public void RpcStartGame() {
        // The host has applied the start already.
        if (!isServer)
            DoStartGame();
    }

    void DoStartGame() {
        Player.AllInCurrentScene.ForEach(player => {
            player.MovementDisableRequests.Clear();
        });
        GameSeconds = 0;
        OnStartGame();
    }

    void FireResetGoalEvent() {
        ResetGoal();
    }
    void FireAfterGoalEvent() {
        AfterGoal();
    }

    void HighlightActivePuck() {
        OnHighlightActivePuck();
    }

    public string StartSound;
    bool playedStart = false;

    void Update() {

    }

    /// <summary>
    /// Time.deltaTime inside FixedUpdate is the fixed step, so GameSeconds grows by one physics
    /// step per call.
    /// </summary>
    void FixedUpdate() {
        if (!playedStart) {
            playedStart = true;
            AudioManager.Inst.Play(StartSound);
        }

        if (!SomeoneHasWon) {
            GameSeconds = GameSeconds + Time.deltaTime;
        }

        // Compares against the previous step's value so the disable pass runs once per win, not on
        // every step.
        if (!prevSomeoneHasWon && SomeoneHasWon) {
            foreach (Type type in COMPONENTS_TO_DISABLE_ON_RESULTS) {
                FindObjectsOfType(type).ForEach(component => {
                    var behaviour = ((MonoBehaviour)component);
                    behaviour.enabled = false;
                });
            }
        }
        prevSomeoneHasWon = SomeoneHasWon;
    }

    public void ReportGoal(int goalOwner, Ball ball) {
        // Sends the ball's GameObject, which Mirror can carry in an RPC, and must be called on the
        // server, where ClientRpcs are sent from. Unlike the start RPC, this one is also handled
        // on the host.
        RpcReportGoal(goalOwner, ball.gameObject);
    }

    [ClientRpc]
    public void RpcReportGoal(int goalOwner, GameObject ball) {
        DoReportGoal(goalOwner, ball.GetComponent<Ball>());
    }

    void DoReportGoal(int goalOwner, Ball ball) {
        OnGoalReported(goalOwner, ball);
    }

    public void FireOnGoal(int goalOwner) {
        OnGoal(goalOwner);
    }

    void SetResultsActive() {
        resultsUI.SetActive();
    }
}
