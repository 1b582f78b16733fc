// Stand-in for Mirror: the server and client sides of a host in one process; spawning gives netIds and runs the start callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
	public static class NetworkServer
	{
		static uint nextNetId = 1;

		public static bool active { get; private set; }
		internal static NetworkConnectionToClient localConnection;

		internal static void Listen()
		{
			active = true;
			localConnection = new NetworkConnectionToClient(0);
		}

		// Every spawned object goes back through its unspawn handler, or is destroyed.
		internal static void Shutdown()
		{
			foreach (var identity in NetworkIdentity.spawned.Values.ToArray()) {
				identity.Unspawn();
				if (identity.assetId != Guid.Empty && ClientScene.UnspawnHandlers.TryGetValue(identity.assetId, out UnSpawnDelegate unspawn))
					unspawn(identity.gameObject);
				else
					UnityEngine.Object.Destroy(identity.gameObject);
			}
			active = false;
			localConnection = null;
		}

		// For Engine.Reset: nothing hosted, spawned or registered.
		internal static void Reset()
		{
			active = NetworkClient.active = ClientScene.ready = false;
			localConnection = null;
			NetworkIdentity.spawned.Clear();
			ClientScene.UnspawnHandlers.Clear();
		}

		public static void Spawn(GameObject obj)
		{
			Spawn(obj, null, false);
		}

		public static void SpawnWithClientAuthority(GameObject obj, GameObject player)
		{
			Spawn(obj, player.GetComponent<NetworkIdentity>().connectionToClient, false);
		}

		public static void SpawnWithClientAuthority(GameObject obj, NetworkConnectionToClient conn)
		{
			Spawn(obj, conn, false);
		}

		internal static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
		{
			Spawn(player, conn, true);
		}

		// Spawning an object that is already spawned only updates its owner.
		static void Spawn(GameObject obj, NetworkConnectionToClient owner, bool isPlayer)
		{
			var identity = obj.GetComponent<NetworkIdentity>();
			if (!active || identity == null) {
				Debug.LogError("Spawn " + obj.name + ": " + (active ? "no NetworkIdentity" : "the server is not active"));
				return;
			}
			if (!identity.Spawn(nextNetId, owner, isPlayer))
				return;
			nextNetId++;
			var behaviours = obj.GetComponents<NetworkBehaviour>();
			foreach (var behaviour in behaviours)
				behaviour.OnStartServer();
			foreach (var behaviour in behaviours)
				behaviour.OnStartClient();
		}

		public static void UnSpawn(GameObject obj)
		{
			var identity = obj.GetComponent<NetworkIdentity>();
			if (identity != null)
				identity.Unspawn();
		}
	}

	public static class NetworkClient
	{
		public static bool active { get; internal set; }
	}

	public delegate GameObject SpawnDelegate(Vector3 position, Guid assetId);
	public delegate void UnSpawnDelegate(GameObject spawned);

	public static class ClientScene
	{
		// The host's client shares the server's objects and nothing is replicated, so a spawn handler is never
		// called; the unspawn handlers take spawned objects back (to their pools) when the server stops.
		internal static readonly Dictionary<Guid, UnSpawnDelegate> UnspawnHandlers = new Dictionary<Guid, UnSpawnDelegate>();

		public static bool ready { get; internal set; }

		public static void RegisterSpawnHandler(Guid assetId, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
		{
			UnspawnHandlers[assetId] = unspawnHandler;
		}

		public static void UnregisterSpawnHandler(Guid assetId)
		{
			UnspawnHandlers.Remove(assetId);
		}

		// The ready message reaches the host's own server at once.
		public static void Ready(NetworkConnection conn)
		{
			if (ready)
				return;
			ready = true;
			if (NetworkServer.active)
				NetworkManager.singleton.OnServerReady(conn);
		}
	}
}
