/*
 * Networked player object over Mirror. The server gives it a random bright color, and each client
 * parents it under BELTETRANetworkManager and adds it to that manager's NetworkPlayers list on
 * start, removing it on destroy. Once Info points at an object carrying NetworkInfo, each frame
 * moves it by the controller's input and syncs the player's pack. The local owner sends a command
 * when its pack differs from the shared NetPlayerPacks entry, while other clients copy that entry
 * into their local PlayerPack. NetPlayerPack carries the three synced fields, and
 * SyncListNetPlayerPack serializes them for the list.
 */
using Mirror;
using UnityEngine;

public class NetworkPlayer : NetworkBehaviour {
    [SyncVar]
    public Color Color = Color.white;

    [SyncVar]
    public int ControllerId = -1;
    public int NetworkControllerId { get => ControllerId; set => ControllerId = value; }

    [SyncVar]
    public NetworkIdentity Info;
    public NetworkIdentity NetworkInfo { get => Info; set => Info = value; }

    [SyncVar]
    public Vector2 LatestDir;

    [SyncVar]
    public bool LatestMenu;

    [SyncVar]
    public bool LatestAction;

    [SyncVar]
    public bool LatestAction2;

    private TextMesh text;

    /// <summary>
    /// Cached in Awake; this is this object's own identity, distinct from Info.
    /// </summary>
    public NetworkIdentity NetworkIdentity { get; private set; }

    public override void OnStartServer() {
        // Hue is random, with saturation 0.75 and full value; because Color is a SyncVar, the
        // server's choice reaches clients.
        Color = Color.HSVToRGB(Random.value, 0.75f, 1);
    }

    public override void OnStartClient() {
        transform.parent = BELTETRANetworkManager.Inst.transform;

        text = GetComponentInChildren<TextMesh>();

        BELTETRANetworkManager.Inst.NetworkPlayers.Add(this);
    }

    public override void OnNetworkDestroy() {
        BELTETRANetworkManager.Inst.NetworkPlayers.Remove(this);
    }

    private void Awake() {
        NetworkIdentity = GetComponent<NetworkIdentity>();
    }

    private void Update() {
        // Without Info there is no NetworkInfo to read packs from, so the frame is skipped; a
        // destroyed object also tests false here.
        if(!Info) return;

        NetworkInfo info = Info.GetComponent<NetworkInfo>();
        if(text) {
            text.color = Color;
        }

        // ControllerId keys PlayerManager directly but NetPlayerPacks at ControllerId - 1, so
        // controller 1 maps to pack index 0.
        var inputDevice = Manager<PlayerManager>.Inst[ControllerId].InputDevice;

        var player = Manager<PlayerManager>.Inst[ControllerId];

        // Normalizing makes the speed a fixed 10 units per second whatever the stick magnitude.
        transform.Translate(inputDevice.Direction.Vector.normalized * 10 * Time.deltaTime);

        // Ownership is taken from the NetworkInfo object's identity, not this object's: the local
        // side pushes changes up, and every other side pulls the synced state down.
        if(info.isLocalPlayer) {
            var netPlayerPack = NetPlayerPack.From(player);
            // Sending only on a difference keeps unchanged frames from issuing commands.
            if(info.NetPlayerPacks != null && !netPlayerPack.Equals(info.NetPlayerPacks[ControllerId - 1])) {
                CmdUpdatePlayerPack(ControllerId, netPlayerPack.Character, netPlayerPack.Status, netPlayerPack.GoalSlot);
            }
        } else {
            var netPack = info.NetPlayerPacks[ControllerId - 1];
            netPack.To(player);
        }
    }

    [Command]
    private void CmdUpdateInput(Vector2 dir, bool action, bool action2, bool menu) {
        LatestDir = dir;
        LatestAction = action;
        LatestAction2 = action2;
        LatestMenu = menu;
    }

    [Command]
    private void CmdUpdatePlayerPack(int controllerId, string character, PlayerStatus status,
        GoalSlot goalSlot) {
        // Requests for any controller other than this object's own are dropped, and the index is
        // bounds-checked; for example, controllerId 3 needs at least 3 packs.
        if(controllerId != ControllerId) return;
        var index = controllerId - 1;
        var packs = Info.GetComponent<NetworkInfo>().NetPlayerPacks;
        if(packs == null || index < 0 || index >= packs.Count) return;
        // NetPlayerPack is a struct, so the element is replaced whole; the SyncList sees the
        // assignment and replicates it.
        packs[index] = new NetPlayerPack {
            Character = character,
            Status = status,
            GoalSlot = goalSlot
        };
    }
}

// Use this to SyncVar PlayerPacks
public class SyncListNetPlayerPack : SyncList<NetPlayerPack> {
    /// <summary>
    /// Both directions use GeneratedNetworkCode's NetPlayerPack writer and reader, so the field
    /// order matches.
    /// </summary>
    public override void SerializeItem(NetworkWriter writer, NetPlayerPack item) {
        GeneratedNetworkCode._WriteNetPlayerPack_None(writer, item);
    }

    public override NetPlayerPack DeserializeItem(NetworkReader reader) {
        return GeneratedNetworkCode._ReadNetPlayerPack_None(reader);
    }
}

public struct NetPlayerPack {
    public string Character;
    public PlayerStatus Status;
    public GoalSlot GoalSlot;
    /// <summary>
    /// From and To copy the same three fields in opposite directions.
    /// </summary>
    public static NetPlayerPack From(PlayerPack pack) {
        return new NetPlayerPack {
            Character = pack.Character,
            Status = pack.Status,
            GoalSlot = pack.GoalSlot
        };
    }
    public void To(PlayerPack pack) {
        pack.Character = Character;
        pack.Status = Status;
        pack.GoalSlot = GoalSlot;
    }
    /// <summary>
    /// Used for change detection in Update; string.Equals makes two null names compare equal.
    /// </summary>
    public bool Equals(NetPlayerPack other) {
        return string.Equals(Character, other.Character) && Status == other.Status && GoalSlot == other.GoalSlot;
    }
    public override bool Equals(object obj) {
        if(ReferenceEquals(null, obj)) return false;
        return obj is NetPlayerPack && Equals((NetPlayerPack) obj);
    }
    public override int GetHashCode() {
        unchecked {
            // Fields are combined by multiplying by 397 and XORing, and unchecked lets the product
            // wrap on overflow.
            var hashCode = Character.GetHashCode();
            hashCode = (hashCode * 397) ^ (int) Status;
            hashCode = (hashCode * 397) ^ (int) GoalSlot;
            return hashCode;
        }
    }
}
