// Stand-in for Mirror: the network manager of a host (server and client in one process) and its callbacks.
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
		}

		// The host's client connects to its own server at once.
		public virtual void StartHost()
		{
			NetworkServer.Listen();
			NetworkClient.active = true;
			OnStartClient();
			OnClientConnect(NetworkServer.localConnection);
		}

		public void StartClient()
		{
			NetworkClient.active = true;
			OnStartClient();
			// Joining another process at networkAddress is the networking issue's UDP handshake: until it is written
			// no connection arrives, so neither OnClientConnect nor OnClientDisconnect is raised for a client start.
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
			NetworkClient.active = false;
			ClientScene.ready = false;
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

		// Readies the client and has the server add its player object (playerPrefab).
		public virtual void OnClientConnect(NetworkConnection conn)
		{
			if (!ClientScene.ready)
				ClientScene.Ready(conn);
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
