using System.Net;
using System.Net.Sockets;
using Mirror;

namespace DraraNor.Mirror
{
	// Mirror's network manager over DraraNor: the host gets a relayed address for its clients (OnServerPrepared), a client
	// given that address (networkAddress:networkPort) reaches the host through ICE and the relay.
	public class NobleNetworkLobbyManager : NetworkManager
	{
		// gameID holds the relay's credentials as user:password; relayServerPort is the relay's port.
		public DraraNorSettings settings;
		public GeographicRegion region;
		// When set, the relay server's address instead of the region's.
		public string relayServerAddress;

		public override void Awake()
		{
			base.Awake();
			UnityLogger.Init();
		}

		void Update()
		{
			NobleServer.Update();
			NobleClient.Update();
		}

		public override void StartHost()
		{
			base.StartHost();
			NobleServer.Listen(Relay(), NetworkServer.listenEndPoint, OnServerPrepared);
		}

		public new void StartClient()
		{
			NobleClient.Connect(Relay(), new IPEndPoint(IPAddress.Parse(networkAddress), networkPort), bridge => {
				string address = networkAddress;
				ushort port = networkPort;
				networkAddress = bridge.Address.ToString();
				networkPort = (ushort)bridge.Port;
				base.StartClient();
				networkAddress = address;
				networkPort = port;
			});
		}

		public new void StopHost()
		{
			base.StopHost();
			NobleServer.Shutdown();
		}

		public new void StopClient()
		{
			base.StopClient();
			NobleClient.Close();
		}

		public override void OnClientDisconnect(NetworkConnection conn)
		{
			base.OnClientDisconnect(conn);
			NobleClient.Close();
		}

		// Called once the relayed address that clients connect to is ready.
		public virtual void OnServerPrepared(string hostAddress, ushort hostPort)
		{
		}

		// An ICE controller for the relay server, whose host candidate is the local address that reaches it.
		Ice.Controller Relay()
		{
			string address = string.IsNullOrEmpty(relayServerAddress) ? RegionURL.FromRegion(region) : relayServerAddress;
			string[] credentials = settings.gameID.Split(new[] { ':' }, 2);
			var ice = new Ice.Controller(address, settings.relayServerPort, credentials[0], credentials.Length > 1 ? credentials[1] : null, null,
				() => Logger.Log("The host did not answer", Logger.Level.Error), error => Logger.Log(error, Logger.Level.Error));
			using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
				probe.Connect(ice.relayServerEndPoint);
				ice.hostAddresses = new[] { ((IPEndPoint)probe.LocalEndPoint).Address };
			}
			return ice;
		}
	}
}
