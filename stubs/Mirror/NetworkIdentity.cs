// Stand-in for Mirror: identities, behaviours and connections as a host (server and its own client in one process) sees them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
	public class NetworkConnection
	{
		public readonly int connectionId;
		public bool isReady;

		public NetworkConnection(int connectionId)
		{
			this.connectionId = connectionId;
		}
	}

	public class NetworkConnectionToClient : NetworkConnection
	{
		public NetworkConnectionToClient(int connectionId) : base(connectionId)
		{
		}
	}

	public class NetworkIdentity : MonoBehaviour
	{
		public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

		// Names the prefab for spawn handlers; the scene builder sets it on network prefabs.
		public Guid assetId;
		[NonSerialized] uint id;
		[NonSerialized] bool localPlayer;
		[NonSerialized] NetworkConnectionToClient owner;

		public uint netId => id;
		public bool isLocalPlayer => localPlayer;
		public NetworkConnectionToClient connectionToClient => owner;
		public NetworkConnectionToClient clientAuthorityOwner => owner;
		// The host's own client has authority over what its connection owns.
		public bool hasAuthority => owner != null && owner == NetworkServer.localConnection;

		public void AssignClientAuthority(NetworkConnectionToClient conn)
		{
			owner = conn;
		}

		public void RemoveClientAuthority(NetworkConnectionToClient conn)
		{
			if (owner == conn)
				owner = null;
		}

		internal bool Spawn(uint netId, NetworkConnectionToClient conn, bool isPlayer)
		{
			if (conn != null)
				owner = conn;
			localPlayer |= isPlayer && conn == NetworkServer.localConnection;
			if (id != 0)
				return false;
			id = netId;
			spawned[id] = this;
			return true;
		}

		internal void Unspawn()
		{
			if (id == 0)
				return;
			spawned.Remove(id);
			id = 0;
			foreach (var behaviour in GetComponents<NetworkBehaviour>())
				behaviour.OnNetworkDestroy();
			localPlayer = false;
			owner = null;
		}

		void OnDestroy()
		{
			Unspawn();
		}
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
		// Every object of the host is on the server once hosting has started.
		public bool isServer => NetworkServer.active;
		public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
		public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
		public uint netId => netIdentity != null ? netIdentity.netId : 0;
		public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

		public virtual void OnStartServer()
		{
		}

		public virtual void OnStartClient()
		{
		}

		public virtual void OnNetworkDestroy()
		{
		}
	}
}
