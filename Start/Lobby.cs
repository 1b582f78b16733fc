using System;
using System.Net;
using DraraNor;
using DraraNor.Mirror;
using Mirror;
using UnityEngine;
using static Make;

// The relay lobby: the example lobby manager, its player and the help text. The relay comes from the settings TURN_HOST,
// TURN_PORT, TURN_USER and TURN_PASSWORD (without TURN_HOST: the region's server).
public static class Lobby
{
	public const string Name = "Lobby";

	// "host", or the host's relayed address (ADDRESS:PORT) to join; null: the lobby waits.
	public static string Join;

	public const string Help = "Relay lobby: start with --lobby host to host, or --lobby ADDRESS:PORT to join the address that the host logs.\nArrow keys move your player; Escape stops.";

	public static void Build()
	{
		var player = new GameObject("Player").MakePrefab();
		player.AddComponent<NetworkIdentity>();
		player.AddComponent<MirrorExamplePlayer>();
		var lobby = Obj("Lobby");
		var manager = lobby.AddComponent<ExampleMirrorNobleNetworkLobbyManager>();
		manager.playerPrefab = player;
		manager.relayServerAddress = Environment.GetEnvironmentVariable("TURN_HOST");
		manager.settings = new DraraNorSettings { gameID = Environment.GetEnvironmentVariable("TURN_USER") + ":" + Environment.GetEnvironmentVariable("TURN_PASSWORD") };
		if (ushort.TryParse(Environment.GetEnvironmentVariable("TURN_PORT"), out var port)) manager.settings.relayServerPort = port;
		lobby.AddComponent<Starter>();
		Obj("Help").AddComponent<GUILabelFromText>().textFile = new TextAsset(Help);
	}

	// Starts the lobby as Join says; Escape stops it.
	class Starter : MonoBehaviour
	{
		void Start()
		{
			var manager = GetComponent<ExampleMirrorNobleNetworkLobbyManager>();
			if (Join == "host") manager.StartHost();
			else if (Join != null)
			{
				var host = IPEndPoint.Parse(Join);
				manager.networkAddress = host.Address.ToString();
				manager.networkPort = (ushort)host.Port;
				manager.StartClient();
			}
		}

		void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape)) return;
			var manager = GetComponent<ExampleMirrorNobleNetworkLobbyManager>();
			if (NobleServer.active) manager.StopHost();
			else manager.StopClient();
		}
	}
}
