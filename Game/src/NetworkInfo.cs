/*
 * Keeps a static registry of the NetworkInfo objects alive in the scene and gives each player
 * connection a server-side route for adding and removing networked players. Clients reach the
 * server through the Cmd methods, and the server reaches clients through the Rpc methods, which
 * are used to mirror object activation and scene loads. On the server, Update re-spawns queued
 * objects once per frame until each one's count runs out, using either plain spawning or spawning
 * with a player's authority.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class NetworkInfo : NetworkBehaviour
{
    /// <summary>
    /// Entries are added in Awake and removed in OnDestroy.
    /// </summary>
    public static List<NetworkInfo> AllInCurrentScene = new List<NetworkInfo>(100);
    public static NetworkInfo LocalInfo {
        // Returns the first registered info owned by the local player, or null if none is
        // registered yet.
        get { return AllInCurrentScene.Find(info => info.isLocalPlayer); }
    }

    public GameObject NetworkPlayerPrefab;

    ListDict<GameObject,int> repeatedSpawns = new ListDict<GameObject,int>(10);
    ListDict2<GameObject,int,int> repeatedSpawnsWithAuthority = new ListDict2<GameObject,int,int>(10);
    
    [SyncVar]
    public SyncListNetPlayerPack NetPlayerPacks = new SyncListNetPlayerPack();

    public override void OnStartServer()
    {
        // Fills the synced list with four default packs as soon as the server starts.
        for (int i=0;i<4;i++)
        {
            NetPlayerPacks.Add(default(NetPlayerPack));
        }
    }

    void Awake()
    {
        AllInCurrentScene.Add(this);
        // Moves this object under the same parent as the network manager's transform.
        transform.parent = BELTETRANetworkManager.Inst.transform.parent;
    }

    void OnDestroy()
    {
        AllInCurrentScene.Remove(this);
    }

    void Update()
    {
        if (isServer)
        {
            for (int i=0;i<repeatedSpawns.Count;i++)
            {
                // Each frame spawns the object again and counts down; 20 queued spawns take 20
                // frames. At zero the entry is removed and i is stepped back so the loop revisits
                // that index.
                if (repeatedSpawns.Values[i] > 0)
                {
                    NetworkServer.Spawn(repeatedSpawns.Keys[i]);
                    repeatedSpawns.Values[i]--;
                    if (repeatedSpawns.Values[i] <= 0)
                    {
                        repeatedSpawns.RemoveAt(i);
                        i--;
                    }
                }
            }
            
            for (int i=0;i<repeatedSpawnsWithAuthority.Count;i++)
            {
                if (repeatedSpawnsWithAuthority.Values2[i] > 0)
                {
                    // The authority owner is looked up again each frame from the stored player id.
                    NetworkServer.SpawnWithClientAuthority(repeatedSpawnsWithAuthority.Keys[i],BELTETRANetworkManager.Inst.GetNetworkPlayer(repeatedSpawnsWithAuthority.Values1[i]).NetworkInfo.gameObject);
                    repeatedSpawnsWithAuthority.Values2[i]--;
                    if (repeatedSpawnsWithAuthority.Values2[i] <= 0)
                    {
                        repeatedSpawnsWithAuthority.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    }
    
    [Command]
    public void CmdAddPlayer(int controllerId)
    {
        // no double management
        if (BELTETRANetworkManager.Inst.AlreadyAddedControllerIds.Contains(controllerId))
            return;
        BELTETRANetworkManager.Inst.AlreadyAddedControllerIds.Add(controllerId);

        // The new player records its controller id and this connection's identity, which is what
        // CmdRemovePlayer later checks before allowing removal.
        NetworkPlayer player = Instantiate(NetworkPlayerPrefab).GetComponent<NetworkPlayer>();

        player.NetworkControllerId = controllerId;
        player.NetworkInfo = netIdentity;
        
        NetworkServer.SpawnWithClientAuthority(player.gameObject, connectionToClient);
    }

    [Command]
    public void CmdRemovePlayer(GameObject localPlayer)
    {
        if (localPlayer == null)
            return;
        NetworkPlayer player = localPlayer.GetComponent<NetworkPlayer>();
        // only players that were added through this connection's info
        if (player == null || player.NetworkInfo != netIdentity)
            return;
        // Frees the controller id so CmdAddPlayer accepts it again.
        BELTETRANetworkManager.Inst.AlreadyAddedControllerIds.Remove(player.ControllerId);
        NetworkServer.UnSpawn(localPlayer);
    }
    
    public void SpawnRepeatedly(GameObject obj)
    {
        // One spawn happens right away and 20 more follow from Update, so there are 21 spawn calls
        // in all.
        NetworkServer.Spawn(obj);
        repeatedSpawns.Add(obj, 20);
    }
    public void SpawnRepeatedlyWithAuthority(GameObject obj, int playerId)
    {
        NetworkServer.SpawnWithClientAuthority(obj,BELTETRANetworkManager.Inst.GetNetworkPlayer(playerId).NetworkInfo.gameObject);
        repeatedSpawnsWithAuthority.Add(obj, playerId, 20);
    }
    
    public void SetActiveSynced(GameObject target, bool active)
    {
        // A server broadcasts to every client and also applies the change itself. A client changes
        // only its own copy. On a host the Rpc also runs locally, which sets the same state again.
        if(isServer)
            RpcSetActiveSynced(target,active);
        DoSetActiveSynced(target,active);
    }

    [ClientRpc]
    public void RpcSetActiveSynced(GameObject target, bool active)
    {
        DoSetActiveSynced(target,active);
    }

    private void DoSetActiveSynced(GameObject target, bool active)
    {
        // Unity's bool check skips null or destroyed targets.
        if(target)
            target.SetActive(active);
    }

    public void LoadLevel(string sceneName)
    {
        // Calls made on a client do nothing, so only the server can start a scene change.
        if (isServer)
        {
            DoLoadLevel(sceneName);
            RpcLoadLevel(sceneName);
        }
    }
    
    [ClientRpc]
    public void RpcLoadLevel(string sceneName)
    {
        // The host has loaded already.
        if (!isServer)
            DoLoadLevel(sceneName);
    }

    private void DoLoadLevel(string sceneName)
    {
        Manager<LevelManager>.Inst.DoLoad(sceneName);
    }
}
