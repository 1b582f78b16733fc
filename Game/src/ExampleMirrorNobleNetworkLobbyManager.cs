using UnityEngine;
using Mirror;
using DraraNor.Mirror;

/// <summary>
/// Lobby manager that logs each connection event and reports the address clients should join.
/// </summary>
public class ExampleMirrorNobleNetworkLobbyManager : NobleNetworkLobbyManager
{
    //As detailed in the DraraNor integration documentation, we override Mirror's Network Lobby Manager OnClientConnect, OnClientDisconnect,
    //OnServerConnect, and OnServerDisconnect function with our own so that a client can properly connect to a host via our holepunching system
    public override void OnClientConnect(NetworkConnection conn)
    {
        // Each override calls its base first so the lobby's own connection handling still runs,
        // and the log line only follows it.
        base.OnClientConnect(conn);

        Debug.Log("Client connected.");
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);

        Debug.Log("Client disconnected.");
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);

        Debug.Log("Server received a client connection.");
    }
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);

        Debug.Log("Server lost a client.");
    }

    //OnServerPrepared is called once the relay server's holepunching system has been setup for our hosted game, NobleServerInterface.hostPort and
    //NobleServerInterface.hostAddress are the holepunching server end point where clients can connect.
    public override void OnServerPrepared(string hostAddress, ushort hostPort)
    {
        //If we are using the Unity Transport, the client will connect to our game using the server prepared address and port
        Debug.Log("Hosting at: " +  hostAddress + ":" + hostPort);
    }
}
