/*
 * Starts a Mirror host one frame after Start and makes clients take pooled prefabs from object
 * pools instead of instantiating them. Every LateUpdate it brings the shared NetworkPlayers list
 * in line with local player packs by sending add and remove commands. It also sends each remote
 * player's input through one of four virtual input devices. On the server it spawns the objects of
 * each pool registered through ManagePoolSpawns, using alreadySpawnedObjectsMap so no object is
 * spawned twice.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using InControl;
using Mirror;
using Mirror.Authenticators;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

public class BELTETRANetworkManager : NetworkManager
{
	static BELTETRANetworkManager        inst;
	/// <summary>
	/// Lazily found singleton; Unity's bool check on the cached instance makes a destroyed manager
	/// trigger a fresh search.
	/// </summary>
	public static BELTETRANetworkManager Inst => inst ? inst : inst = FindObjectOfType<BELTETRANetworkManager>();

	public List<NetworkPlayer>  NetworkPlayers           = new List<NetworkPlayer>(4);
	/// <summary>
	/// Pool to controller id that gets client authority over its objects; 0 means the objects are
	/// spawned without client authority.
	/// </summary>
	readonly               ListDict<ObjectPool, int>              poolsToManageSpawns = new ListDict<ObjectPool, int>(30);
	/// <summary>
	/// Per pool, the objects LateUpdate has already passed to NetworkServer, so each is spawned
	/// once.
	/// </summary>
	readonly               Dictionary<ObjectPool, List<GameObject>>     alreadySpawnedObjectsMap = new Dictionary<ObjectPool, List<GameObject>>();
	public readonly        List<int>            AlreadyAddedControllerIds    = new List<int>(4);
	readonly               List<NetworkPlayer>  networkPlayersToDelete       = new List<NetworkPlayer>(4);
	static                 bool                 IsHost       => NetworkServer.active && NetworkClient.active;
	static                 bool                 IsServerOnly => NetworkServer.active && !NetworkClient.active;
	static                 bool                 IsClientOnly => !NetworkServer.active && NetworkClient.active;
	public                 bool                 AllPlayersReady =>
		NetworkServer.active && NetworkPlayers.All(p => p.NetworkInfo.connectionToClient.isReady);
	public Type TransportType => transport.GetType();

	public const bool DISABLED = true;

	public IPEndPoint        HostEndPoint      => NetworkServer.listenEndPoint;
	public NetworkConnection ClientConnection;
	public bool              Connected;

	public NetworkInputDevice[] NetworkInputs;
	public GameObject[] PooledNetworkObjects;

	public KeyCode HUDToggleKey;

	/// <summary>
	/// Any server-only or client-only session is stopped first; if already hosting, nothing
	/// happens.
	/// </summary>
	public override void StartHost()
	{
		if (IsServerOnly)
			StopServer();
		if (IsClientOnly)
			StopClient();

		if (!IsHost)
			base.StartHost();
	}

	//When starting a client, from the host, first stop the host so that the scene is reset
	public void StartClient()
	{
		if (IsHost)
			StopHost();
		if (IsServerOnly)
			StopServer();
		if (IsClientOnly)
			StopClient();

		base.StartClient();
	}


	public override void OnStartClient()
	{
		base.OnStartClient();

		//Because we're pooling our objects, we don't want to allow Mirror to instantiate any of these objects
		//on its own. Thus we re-register the spawn handlers to use our object pool

		foreach (GameObject obj in PooledNetworkObjects) {
			Guid guid = obj.GetComponent<NetworkIdentity>().assetId;
			// Handlers take an object from the prefab's pool at the spawn position and release it
			// on unspawn, instead of Instantiate and Destroy.
			GameObject objToSpawn = obj;

			//we have to unregister first because the prefab comes registered already, which gives a warning about overwriting it with the spawn handler
			ClientScene.UnregisterSpawnHandler(guid);
			ClientScene.RegisterSpawnHandler(guid,
				(pos, id) => objToSpawn.GetObjectPool().Obtain(pos), objToDestroy => objToDestroy.Release()
			);
		}
	}

	public override void OnClientConnect(NetworkConnection conn)
	{
		ClientConnection = conn;
		base.OnClientConnect(conn);
	}

	public override void OnClientDisconnect(NetworkConnection conn)
	{
		ClientConnection = null;
		base.OnClientDisconnect(conn);
	}

	public override void OnStopClient()
	{
		ClientConnection = null;
		AlreadyAddedControllerIds.Clear();
		base.OnStopClient();
	}

	public override void OnServerReady(NetworkConnection conn)
	{
		base.OnServerReady(conn);
	}

	public override void OnClientSceneChanged(NetworkConnection conn)
	{
	}

	/// <summary>
	/// True only on the server once the player with controller id 1 exists and its connection is
	/// ready.
	/// </summary>
	public bool CanSpawn
		=> NetworkInfo.LocalInfo && NetworkInfo.LocalInfo.isServer
		&& GetNetworkPlayer(1) && GetNetworkPlayer(1).NetworkInfo.connectionToClient.isReady;

	/// <summary>
	/// A pool that is already registered is ignored, so OnObtain is never subscribed twice for the
	/// same pool.
	/// </summary>
	public void ManagePoolSpawns(ObjectPool objectPool, int controllerIdToAssignAuthority = 0)
	{
		if (!poolsToManageSpawns.ContainsKey(objectPool)) {
			poolsToManageSpawns.Add(objectPool, controllerIdToAssignAuthority);
			// Every object obtained from this pool afterwards is spawned on the network at once.
			objectPool.OnObtain += obj => NetworkServer.Spawn(obj);
		}
	}

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		// Sort orders run from -10004 to -10001, so the four devices sort in order and ahead of
		// devices with higher sort orders.
		NetworkInputs = new NetworkInputDevice[4] {
			new NetworkInputDevice("Network Device 1") { SortOrder = -10000 - 4 },
			new NetworkInputDevice("Network Device 2") { SortOrder = -10000 - 3 },
			new NetworkInputDevice("Network Device 3") { SortOrder = -10000 - 2 },
			new NetworkInputDevice("Network Device 4") { SortOrder = -10000 - 1 },
		};

		foreach (NetworkInputDevice inputDevice in NetworkInputs)
			InputManager.AttachDevice(inputDevice);

		// Hosting waits one frame after Start.
		Manager<EventManager>.Inst.DelayByFrames(StartHost, delay: 1);
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		Connected = NetworkInfo.LocalInfo != null;

		// Nothing is reconciled until a local NetworkInfo exists and the client scene is ready.
		if (!Connected || !NetworkInfo.LocalInfo || !ClientScene.ready)
			return;

		//Add local players
		for (int controllerId = 1; controllerId <= Manager<PlayerManager>.Inst.PlayerPacks.Length; controllerId++) {
			PlayerPack playerPack = Manager<PlayerManager>.Inst[controllerId];
			if (playerPack.Status != PlayerStatus.Inactive) {
				bool networkPlayerAlreadyExists = false;

				foreach (NetworkPlayer networkPlayer in NetworkPlayers)
					networkPlayerAlreadyExists |= networkPlayer.ControllerId == controllerId;

				// Called in every LateUpdate until a matching NetworkPlayer appears in the list.
				if (!networkPlayerAlreadyExists)
					NetworkInfo.LocalInfo.CmdAddPlayer(controllerId);
			}
		}

		// Local players whose pack went inactive are collected first and then removed by command;
		// the buffer is cleared for reuse in the next frame.
		foreach (NetworkPlayer networkPlayer in NetworkPlayers) {
			PlayerPack playerPack = Manager<PlayerManager>.Inst[networkPlayer.ControllerId];
			if (networkPlayer.NetworkInfo.isLocalPlayer && playerPack.Status == PlayerStatus.Inactive)
				networkPlayersToDelete.Add(networkPlayer);
		}

		foreach (NetworkPlayer networkPlayer in networkPlayersToDelete)
			NetworkInfo.LocalInfo.CmdRemovePlayer(networkPlayer.gameObject);

		networkPlayersToDelete.Clear();


		// Destroyed players compare equal to null and are dropped; i-- keeps the next element from
		// being skipped.
		for (int i = 0; i < NetworkPlayers.Count; i++)
			if (NetworkPlayers[i] == null) {
				NetworkPlayers.RemoveAt(i);
				i--;
			}

		//Reset valid network input devices
		foreach (NetworkInputDevice networkInputDevice in NetworkInputs)
			networkInputDevice.NetworkPlayer = null;

		//Assign input of those received from other players
		foreach (NetworkPlayer networkPlayer in NetworkPlayers)
			if (!networkPlayer.NetworkInfo.isLocalPlayer) {
				// Controller id N maps to index N-1, so controller 3 uses "Network Device 3" at
				// index 2; ids outside 1 to 4 would go out of range.
				NetworkInputs[networkPlayer.ControllerId - 1].NetworkPlayer = networkPlayer;
				Manager<PlayerManager>.Inst[networkPlayer.ControllerId].InputDevice = NetworkInputs[networkPlayer.ControllerId - 1];
			}

		//Clean up removed pool objects
		for (int i = 0; i < poolsToManageSpawns.Count; i++)
			if (poolsToManageSpawns.Keys[i] == null) {
				alreadySpawnedObjectsMap.Remove(poolsToManageSpawns.Keys[i]);
				poolsToManageSpawns.RemoveAt(i);
				i--;
			}

		//Manage server spawns for pools
		if (NetworkInfo.LocalInfo.isServer)
			for (int i = 0; i < poolsToManageSpawns.Count; i++) {
				ObjectPool pool = poolsToManageSpawns.Keys[i];
				if (!alreadySpawnedObjectsMap.ContainsKey(pool))
					alreadySpawnedObjectsMap[pool] = new List<GameObject>();

				List<GameObject> alreadySpawnedObjects = alreadySpawnedObjectsMap[pool];
				int controllerIdToAssignAuthority = poolsToManageSpawns.Values[i];

				// Comparing counts is a quick check for unspawned objects; for example, a pool
				// with 10 objects and 8 already spawned goes on to spawn the missing 2.
				if (pool.AllObjects != null && alreadySpawnedObjects.Count != pool.AllObjects.Count) {
					// With an authority target, spawning waits for later frames until that player
					// exists and its connection is ready.
					if (controllerIdToAssignAuthority == 0 || (GetNetworkPlayer(controllerIdToAssignAuthority) && GetNetworkPlayer(controllerIdToAssignAuthority).NetworkInfo.connectionToClient.isReady)) {
						foreach (GameObject obj in pool.AllObjects) {
							if (!alreadySpawnedObjects.Contains(obj)) {
								if (controllerIdToAssignAuthority > 0)
									NetworkServer.SpawnWithClientAuthority(obj, GetNetworkPlayer(controllerIdToAssignAuthority).NetworkInfo.connectionToClient);
								else
									NetworkServer.Spawn(obj);
								// Copies the object's current active state to clients so pooled
								// objects that are inactive stay hidden.
								NetworkInfo.LocalInfo.SetActiveSynced(obj, obj.activeSelf);

								alreadySpawnedObjects.Add(obj);
							}
						}
					}
				}
			}
	}

	/// <summary>
	/// Linear search of NetworkPlayers; returns null when no player has the given controller id.
	/// </summary>
	public NetworkPlayer GetNetworkPlayer(int controllerId)
	{
		foreach (NetworkPlayer player in NetworkPlayers)
			if (player.ControllerId == controllerId)
				return player;
		return null;
	}
}
