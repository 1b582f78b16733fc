/*
 * Shows a scrolling, cursor-driven friends list on a fixed pool of item views. Its one built-in
 * entry lets the player join a game by host and port. Each Update rebuilds the entries, moves and
 * clamps the cursor with hold-to-repeat, scrolls the window and redraws the views. JoinIP runs a
 * coroutine that swaps the local host for a client, reports progress through the UnityEvents, and
 * returns to hosting on failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;
using Mirror;
using UnityEngine.Events;
using UnityEngine.UI;

public class FriendsList : MonoBehaviour
{
    private const string JOIN_BY_IP_OPTION_ID = "AddByIp";

    public GameObject FriendItemPrefab;
    public float PartyXGap = 2.5f;
    public float FriendsYGap = -0.45f;
    [Range(0, 30)]
    public int FriendItemCount = 9;

    private Transform friendsContainer;
    private Vector3 friendInitialPos;
    /// <summary>
    /// Fixed pool of FriendItemCount views created in Awake; entries outside the window are shown
    /// by rebinding these views, not by creating more.
    /// </summary>
    private FriendItem[] friendItems;

    public int CursorPos;
    private int scrollPos;
    /// <summary>
    /// Starts at -1 so the first Update always differs from the clamped cursor and draws the views.
    /// </summary>
    private int prevCursorPos = -1;

    [Range(0, 2)]
    public float RepeatDelay = 0.25f;
    [Range(0, 0.5f)]
    public float RepeatInterval = 0.1f;

    private Vector2 latestDirection = Vector2.zero;
    private float holdTime;
    private readonly List<FriendInfo> friendInfos = new List<FriendInfo>(20);

    [Range(0, 60)]
    public float TimeoutTime = 30;
    [Range(0, 2)]
    public float OnConnectedWaitTime = 1;
    public Text ErrorText;
    public string ErrorMessage = "";

    public UnityEvent OnJoinByID;
    public UnityEvent OnConnecting;
    public UnityEvent OnConnected;
    public UnityEvent OnError;
    public UnityEvent OffJoinByID;


    private void Awake()
    {

        // The placeholder in the scene supplies the container and the first row's position;
        // Destroy only takes effect at the end of the frame, so the loop below can still clone it.
        friendsContainer = FriendItemPrefab.transform.parent;
        friendInitialPos = FriendItemPrefab.transform.localPosition;
        Destroy(FriendItemPrefab);

        friendItems = new FriendItem[FriendItemCount];
        for(int i = 0; i < friendItems.Length; i++)
        {
            friendItems[i] = Instantiate(FriendItemPrefab).GetComponent<FriendItem>();
            friendItems[i].transform.parent = friendsContainer;
            // Row i sits i * FriendsYGap below the first; with the default -0.45 the fourth row (i
            // = 3) is 1.35 units lower.
            friendItems[i].transform.localPosition = friendInitialPos.plusY(i * FriendsYGap);
        }
    }


    void Start()
    {
    }

    /// <summary>
    /// Vertical input wins: a diagonal of (0.7, 0.7) moves up one row. Left and right jump a page
    /// of FriendItemCount entries; Update clamps the result.
    /// </summary>
    private void MoveCursor(Vector2 direction)
    {
        if (direction.y >= 0.5f)
        {
            CursorPos--;
        }
        else if (direction.y <= -0.5f)
        {
            CursorPos++;
        }
        else if (direction.x <= -0.5f)
        {
            CursorPos -= FriendItemCount;
        }
        else if (direction.x >= 0.5f)
        {
            CursorPos += FriendItemCount;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The join-by-IP entry is always first, so the list is never empty and the clamp below
        // always yields a valid index.
        friendInfos.Clear();
        friendInfos.Add(new FriendInfo
        {
            Id = JOIN_BY_IP_OPTION_ID,
            CustomMessage = "Join Friend By IP Address",
        });
        friendInfos.AddRange(Manager<FriendsManager>.Inst.Friends);

        if (InputManager.ActiveDevice.Direction.WasPressed)
        {
            MoveCursor(InputManager.ActiveDevice.Direction.Vector);
        }
        // Repeat only continues while the direction vector is exactly the same as last frame; any
        // change restarts the hold timer at zero.
        if (InputManager.ActiveDevice.Direction.Vector.magnitude > 0 && InputManager.ActiveDevice.Direction.Vector == latestDirection)
        {
            // phaseBefore and phaseAfter are the phase within the repeat interval before and after
            // this frame; phaseAfter wrapping below phaseBefore means an interval boundary was
            // crossed, so one repeat fires per interval. Example: delay 0.25, interval 0.1, hold
            // 0.34 to 0.36 gives 0.09 then 0.01, so a step fires.
            float phaseBefore = (holdTime - RepeatDelay) % RepeatInterval;
            holdTime += Time.deltaTime;
            float phaseAfter = (holdTime - RepeatDelay) % RepeatInterval;
            if (holdTime > RepeatDelay && phaseBefore > phaseAfter)
            {
                MoveCursor(InputManager.ActiveDevice.Direction.Vector);
            }
        }
        else
        {
            holdTime = 0;
        }
        latestDirection = InputManager.ActiveDevice.Direction.Vector;

        CursorPos = Mathf.Max(0, Mathf.Min(friendInfos.Count - 1, CursorPos));
        // Centers the cursor in the window where possible. With 9 views and 20 entries, cursor 12
        // gives min(11, 8) = 8, cursor 2 gives 0, and cursor 19 gives 11; with fewer entries than
        // views the window stays at 0.
        scrollPos = Mathf.Max(0, Mathf.Min(friendInfos.Count - FriendItemCount, CursorPos - FriendItemCount / 2));
        // Views are redrawn only when the cursor index changes.
        if (prevCursorPos != CursorPos)
        {
            prevCursorPos = CursorPos;
            for(int i = 0; i < FriendItemCount; i++)
            {
                if(i + scrollPos < friendInfos.Count)
                {
                    friendItems[i].gameObject.SetActive(true);
                    friendItems[i].Apply(friendInfos[i + scrollPos], i + scrollPos == CursorPos);
                }
                else
                {
                    friendItems[i].gameObject.SetActive(false);
                }
            }
        }

        if (InputManager.ActiveDevice.Action1.WasPressed)
        {
            FriendInfo selectedFriend = friendInfos[CursorPos];
            string id = selectedFriend.Id;

            switch (id)
            {
                case JOIN_BY_IP_OPTION_ID:
                    OnJoinByID.Invoke();
                    break;
                default:
                    Debug.Log(selectedFriend.Id);
                    break;
            }
        }
    }

    public void JoinIP(string ip)
    {
        // Stops any earlier join attempt so only one coroutine drives the network manager at a
        // time.
        StopAllCoroutines();
        StartCoroutine(joinIPCoroutine(ip));
    }

    private IEnumerator joinIPCoroutine(string ip)
    {
        // Clearing the message lets the check after the connection loop tell success from timeout.
        ErrorMessage = "";

        if (ip.Contains(":"))
        {
            Debug.LogError("JOINING: " + ip);
            BELTETRANetworkManager.Inst.networkAddress = ip.Split(':')[0];
            // Expects "host:port"; a non-numeric or out-of-range port shows an error, and the host
            // keeps running. Input without a colon skips straight to closing the panel.
            if (!ushort.TryParse(ip.Split(':')[1], out ushort port))
            {
                ErrorMessage = "INVALID PORT";
                ErrorText.text = "ERROR: " + ErrorMessage;
                OnError.Invoke();
                yield return new WaitForSeconds(OnConnectedWaitTime);
                OffJoinByID.Invoke();
                yield break;
            }
            BELTETRANetworkManager.Inst.networkPort = port;

            Debug.LogError("  ADDR: " + BELTETRANetworkManager.Inst.networkAddress);
            Debug.LogError("  PORT: " + BELTETRANetworkManager.Inst.networkPort);

            Debug.LogError("  STOPPING HOST...");
            // The host is stopped and fully shut down before a client is started on the same
            // manager.
            BELTETRANetworkManager.Inst.StopHost();
            while(BELTETRANetworkManager.Inst.isNetworkActive)
            {
                yield return null;
            }

            Debug.LogError("  STARTING CLIENT...");
            BELTETRANetworkManager.Inst.StartClient();
            OnConnecting.Invoke();

            float timeout = TimeoutTime;
            bool connected = false;
            // Polls once per frame, waiting at least one frame even when TimeoutTime is 0.
            do
            {
                yield return null;
                if (BELTETRANetworkManager.Inst.ClientConnection != null)
                {
                    Debug.LogError("   SUCCESS");
                    OnConnected.Invoke();
                    connected = true;
                    break;
                }

                timeout -= Time.deltaTime;
            } while (timeout > 0);
            if (!connected)
            {
                ErrorMessage = "TIMEOUT";
            }

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                ErrorText.text = "ERROR: " + ErrorMessage;
                Debug.LogError("   ERROR: " + ErrorText.text);
                OnError.Invoke();

                // On failure the game goes back to hosting so the local session keeps running.
                BELTETRANetworkManager.Inst.StartHost();
            }

            // The result, success or error, stays on screen for OnConnectedWaitTime before the
            // panel closes.
            yield return new WaitForSeconds(OnConnectedWaitTime);
        }
        yield return null;
        OffJoinByID.Invoke();
    }
}
