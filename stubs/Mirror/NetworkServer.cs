// Stand-in for Mirror: the server and client sides of a host in one process; spawning gives netIds and runs the start callbacks.
// Another process joins over a small UDP handshake (connect, accept, ready, disconnect) on this machine; nothing is replicated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace Mirror
{
	public static class NetworkServer
	{
		static uint nextNetId = 1;

		static UdpClient socket;
		static int lastConnectionId;
		static readonly Dictionary<IPEndPoint, NetworkConnectionToClient> remotes = new Dictionary<IPEndPoint, NetworkConnectionToClient>();

		public static bool active { get; private set; }
		internal static NetworkConnectionToClient localConnection;
		// Where other processes reach this host (port 0: any free port); null while not listening.
		public static IPEndPoint listenEndPoint { get; private set; }

		internal static void Listen(ushort port)
		{
			active = true;
			localConnection = new NetworkConnectionToClient(0);
			try {
				socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
				listenEndPoint = (IPEndPoint)socket.Client.LocalEndPoint;
				Debug.Log("Server listening on " + listenEndPoint);
			} catch (SocketException e) {
				Debug.LogError("Server cannot listen on port " + port + ": " + e.Message);
			}
		}

		// Called by the network manager each frame: connects, readies and disconnects clients of other processes.
		internal static void Update()
		{
			foreach (var (kind, from, _) in Udp.Receive(socket)) {
				remotes.TryGetValue(from, out NetworkConnectionToClient conn);
				if (kind == Udp.Connect) {
					if (conn == null) {
						remotes[from] = conn = new NetworkConnectionToClient(++lastConnectionId);
						Debug.Log("Server: connection " + conn.connectionId + " from " + from);
						NetworkManager.singleton.OnServerConnect(conn);
					}
					Udp.Send(socket, from, Udp.Accept, conn.connectionId);
				} else if (kind == Udp.Ready && conn != null) {
					NetworkManager.singleton.OnServerReady(conn);
				} else if (kind == Udp.Disconnect && conn != null) {
					remotes.Remove(from);
					Debug.Log("Server: connection " + conn.connectionId + " left");
					NetworkManager.singleton.OnServerDisconnect(conn);
				}
			}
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
			foreach (var remote in remotes.Keys)
				Udp.Send(socket, remote, Udp.Disconnect);
			Close();
		}

		static void Close()
		{
			socket?.Dispose();
			socket = null;
			listenEndPoint = null;
			remotes.Clear();
			active = false;
			localConnection = null;
		}

		// For Engine.Reset: nothing hosted, connected, spawned or registered.
		internal static void Reset()
		{
			Close();
			NetworkClient.Close();
			NetworkClient.active = ClientScene.ready = false;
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
		static UdpClient socket;
		static IPEndPoint server;
		static NetworkConnection connection;

		public static bool active { get; internal set; }

		// Asks the host at address:port to accept this client; OnClientConnect follows its answer.
		internal static void Connect(string address, ushort port)
		{
			try {
				server = new IPEndPoint(Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork), port);
				socket = new UdpClient(AddressFamily.InterNetwork);
				Udp.Send(socket, server, Udp.Connect);
			} catch (Exception e) when (e is SocketException || e is InvalidOperationException || e is ArgumentException) {
				Debug.LogError("Client cannot reach " + address + ":" + port + ": " + e.Message);
			}
		}

		internal static void Update()
		{
			foreach (var (kind, from, id) in Udp.Receive(socket)) {
				if (!from.Equals(server))
					continue;
				if (kind == Udp.Accept && connection == null) {
					connection = new NetworkConnection(id);
					Debug.Log("Client: connected to " + server + " as connection " + id);
					NetworkManager.singleton.OnClientConnect(connection);
				} else if (kind == Udp.Disconnect && connection != null) {
					var conn = connection;
					connection = null;
					Debug.Log("Client: disconnected from " + server);
					NetworkManager.singleton.OnClientDisconnect(conn);
				}
			}
		}

		// The ready message of a client of another process goes to its host.
		internal static void Ready(NetworkConnection conn)
		{
			if (conn == connection && conn != null)
				Udp.Send(socket, server, Udp.Ready);
		}

		// Returns the connection to another process's host that it ends, if any.
		internal static NetworkConnection Close()
		{
			var conn = connection;
			if (connection != null)
				Udp.Send(socket, server, Udp.Disconnect);
			socket?.Dispose();
			socket = null;
			connection = null;
			return conn;
		}
	}

	// The handshake's datagrams: one kind byte, then for Accept the connection id.
	static class Udp
	{
		internal const byte Connect = 1, Accept = 2, Ready = 3, Disconnect = 4;

		internal static void Send(UdpClient socket, IPEndPoint to, byte kind, int id = 0)
		{
			var data = new byte[5];
			data[0] = kind;
			BitConverter.TryWriteBytes(data.AsSpan(1), id);
			try {
				socket?.Send(data, data.Length, to);
			} catch (SocketException) {
			}
		}

		internal static List<(byte, IPEndPoint, int)> Receive(UdpClient socket)
		{
			var received = new List<(byte, IPEndPoint, int)>();
			try {
				while (socket != null && socket.Available > 0) {
					IPEndPoint from = null;
					var data = socket.Receive(ref from);
					if (data.Length == 5)
						received.Add((data[0], from, BitConverter.ToInt32(data, 1)));
				}
			} catch (SocketException) {
				// Nothing listens where a datagram went: the client keeps waiting until its own timeout.
			}
			return received;
		}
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
			else
				NetworkClient.Ready(conn);
		}
	}
}
