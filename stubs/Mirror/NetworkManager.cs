// Stand-in for Mirror: the network manager of a host (server and client in one process) and its callbacks;
// a client of another process connects to networkAddress:networkPort.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Mirror
{
	public abstract class Transport : MonoBehaviour
	{
	}

	public class NetworkManager : MonoBehaviour
	{
		internal static NetworkManager singleton;

		public GameObject playerPrefab;
		public Transport transport;
		public string networkAddress = "localhost";
		// The port the host listens on (0: any free port) and the port a client connects to.
		public ushort networkPort;

		public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

		public virtual void Awake()
		{
			singleton = this;
		}

		public virtual void Start()
		{
		}

		public virtual void LateUpdate()
		{
			NetworkServer.Update();
			NetworkClient.Update();
		}

		// The host's client connects to its own server at once.
		public virtual void StartHost()
		{
			NetworkServer.Listen(networkPort);
			NetworkClient.active = true;
			OnStartClient();
			OnClientConnect(NetworkServer.localConnection);
		}

		public void StartClient()
		{
			NetworkClient.active = true;
			OnStartClient();
			NetworkClient.Connect(networkAddress, networkPort);
		}

		public void StopHost()
		{
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (NetworkServer.active)
				NetworkServer.Shutdown();
		}

		public void StopClient()
		{
			if (!NetworkClient.active)
				return;
			OnStopClient();
			var conn = NetworkClient.Close();
			NetworkClient.active = false;
			ClientScene.ready = false;
			// A client of another process hears of its own disconnect too.
			if (conn != null)
				OnClientDisconnect(conn);
		}

		// Every client is not ready until it has loaded the scene and said so again.
		public void ServerChangeScene(string newSceneName)
		{
			if (NetworkServer.localConnection != null)
				NetworkServer.localConnection.isReady = false;
			ClientScene.ready = false;
			UnityAction<Scene, LoadSceneMode> loaded = null;
			loaded = (scene, mode) => {
				SceneManager.sceneLoaded -= loaded;
				OnClientSceneChanged(NetworkServer.localConnection);
			};
			SceneManager.sceneLoaded += loaded;
			SceneManager.LoadScene(newSceneName);
		}

		public virtual void OnStartClient()
		{
		}

		public virtual void OnStopClient()
		{
		}

		public virtual void OnServerConnect(NetworkConnection conn)
		{
		}

		public virtual void OnServerDisconnect(NetworkConnection conn)
		{
		}

		// Readies the client and has the server add its player object (playerPrefab); another process's server
		// keeps a client's player to itself, as nothing is replicated.
		public virtual void OnClientConnect(NetworkConnection conn)
		{
			if (!ClientScene.ready)
				ClientScene.Ready(conn);
			if (!NetworkServer.active)
				return;
			if (playerPrefab == null) {
				Debug.LogError("The PlayerPrefab is empty on the NetworkManager.");
				return;
			}
			NetworkServer.AddPlayerForConnection((NetworkConnectionToClient)conn, Instantiate(playerPrefab));
		}

		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
			StopClient();
		}

		public virtual void OnServerReady(NetworkConnection conn)
		{
			conn.isReady = true;
		}

		public virtual void OnClientSceneChanged(NetworkConnection conn)
		{
			if (!ClientScene.ready)
				ClientScene.Ready(conn);
		}
	}
}
