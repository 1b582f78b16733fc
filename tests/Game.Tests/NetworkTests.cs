using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Mirror;
using UnityEngine;
using Xunit;

public class NetworkTests
{
	static BELTETRANetworkManager net => BELTETRANetworkManager.Inst;
	static PlayerManager players => Manager<PlayerManager>.Inst;

	// G14: each joined, selecting or AI pack gets its NetworkPlayer, whose NetworkInfo mirrors the packs; an unjoined
	// pack's player goes; after the host stops and starts again, the players come back.
	[Fact]
	public void TheHostKeepsANetworkPlayerForEachActivePack()
	{
		Game.Boot();
		Engine.Run(0.1f);
		Assert.True(NetworkServer.active && NetworkClient.active);
		Assert.Empty(net.NetworkPlayers);

		Game.Press(KeyCode.Space, 1.2f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.Space, 1.5f);
		Game.Press(KeyCode.RightAlt);
		players[3].Status = PlayerStatus.AI;
		Engine.Run(0.1f);
		Assert.Equal(new[] { 1, 2, 3 }, net.NetworkPlayers.Select(p => p.ControllerId).OrderBy(id => id));
		Assert.Equal(Enumerable.Range(1, 4).Select(id => players[id].Status), NetworkInfo.LocalInfo.NetPlayerPacks.Select(p => p.Status));

		Game.Press(KeyCode.Period);
		Assert.Equal(PlayerStatus.Unjoined, players[2].Status);
		Assert.Equal(new[] { 1, 3 }, net.NetworkPlayers.Select(p => p.ControllerId).OrderBy(id => id));
		Assert.Equal(PlayerStatus.Unjoined, NetworkInfo.LocalInfo.NetPlayerPacks[1].Status);

		net.StopHost();
		Assert.Empty(net.NetworkPlayers);
		net.StartHost();
		Engine.Run(0.1f);
		Assert.Equal(new[] { 1, 3 }, net.NetworkPlayers.Select(p => p.ControllerId).OrderBy(id => id));
	}

	// G14: in a level, the host spawns each pooled ball once, owned by player 1's connection; stopping the host takes
	// them back to their pool through the spawn handlers that PooledNetworkObjects registers.
	[Fact]
	public void TheHostSpawnsEachPooledBallOnce()
	{
		Game.Boot("Versus2");
		Engine.Run(3);
		var balls = NetworkIdentity.spawned.Values.Select(identity => identity.GetComponent<Ball>()).Where(ball => ball != null).ToArray();
		Assert.Equal(9, balls.Length);
		Assert.All(balls, ball => Assert.True(ball.GetComponent<NetworkIdentity>().hasAuthority));
		var ids = NetworkIdentity.spawned.Keys.OrderBy(id => id).ToArray();
		Engine.Run(1);
		Assert.Equal(ids, NetworkIdentity.spawned.Keys.OrderBy(id => id));

		// Player 1's commands give it a ball that no connection owns.
		var identity = balls[0].GetComponent<NetworkIdentity>();
		identity.RemoveClientAuthority(identity.clientAuthorityOwner);
		Player.AllInCurrentScene.First(p => p.Id == 1).PlayerCommands.CmdAssignAuthority(balls[0].gameObject, net.GetNetworkPlayer(1).NetworkIdentity);
		Assert.True(identity.hasAuthority);

		net.StopHost();
		Assert.Empty(NetworkIdentity.spawned);
		Assert.All(balls, ball => Assert.False(ball == null || ball.gameObject.activeSelf));
	}

	// G13: the friends popup's only row joins by address: a second start on another port accepts the connection and the
	// popup closes; with nothing on the port the join times out, shows the error and hosts again, on that port.
	[Fact]
	public void JoinByAddressConnectsToAnotherStartOrTimesOut()
	{
		int port = FreePort(), silent = FreePort();
		var output = new StringBuilder();
		using var other = OtherStart(port, output);
		try
		{
			var list = OpenFriends();
			Assert.Equal("Your IP: " + NetworkServer.listenEndPoint, Text("Menu/FriendsPopup/IPText"));
			Assert.Equal(new[] { "Join Friend By IP Address" }, list.GetComponentsInChildren<FriendItem>().Select(item => item.transform.Find("CustomMessage").GetComponent<TextMesh>().text));

			Join(port);
			var clock = Stopwatch.StartNew();
			// The other start keeps to real time: so does this game until the answer comes.
			while (net.ClientConnection == null && clock.Elapsed.TotalSeconds < 10)
			{
				Engine.Frame();
				System.Threading.Thread.Sleep(1);
			}
			Engine.Run(list.OnConnectedWaitTime + 0.1f);
			Assert.NotNull(net.ClientConnection);
			Assert.False(NetworkServer.active);
			Assert.False(list.isActiveAndEnabled);
			Wait(output, "Server: connection 1 from");

			Join(silent);
			Engine.Run(list.TimeoutTime + 0.1f);
			Assert.Equal("ERROR: TIMEOUT", list.ErrorText.text);
			Assert.True(list.ErrorText.isActiveAndEnabled);
			Assert.Equal(silent, NetworkServer.listenEndPoint.Port);
			Assert.Equal("Your IP: " + NetworkServer.listenEndPoint, Text("Menu/FriendsPopup/IPText"));
			Engine.Run(list.OnConnectedWaitTime);
			Assert.False(list.isActiveAndEnabled);
			Wait(output, "Server: connection 1 left");
		}
		finally
		{
			other.Kill();
		}
	}

	// G13: a port that is not a number from 0 to 65535 shows the error and closes the popup; the host keeps running.
	[Fact]
	public void JoinWithABadPortShowsTheError()
	{
		var list = OpenFriends();
		Join(70000);
		Assert.Equal("ERROR: INVALID PORT", list.ErrorText.text);
		Assert.True(list.ErrorText.isActiveAndEnabled && NetworkServer.active);
		Engine.Run(list.OnConnectedWaitTime);
		Assert.False(list.isActiveAndEnabled);
	}

	// Boots to the main menu, joins a device and opens the friends popup.
	static FriendsList OpenFriends()
	{
		Game.Boot();
		Game.Press(KeyCode.Space, 1.2f);
		Game.Press(KeyCode.Space, 1);
		foreach (var i in Enumerable.Range(0, 3)) Game.Press(KeyCode.S);
		Game.Press(KeyCode.Space);
		return UnityEngine.Object.FindObjectOfType<FriendsList>();
	}

	// From the main menu's friends entry: open the popup, choose the join row and type the address.
	static void Join(int port)
	{
		if (!UnityEngine.Object.FindObjectOfType<FriendsList>()) Game.Press(KeyCode.Space);
		Game.Press(KeyCode.Space);
		Assert.True(Program.Type("127.0.0.1:" + port));
	}

	static string Text(string path) => GameObject.Find(path).GetComponent<TextMesh>().text;

	static int FreePort()
	{
		using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
	}

	// The built start in its own process, hosting on the port; its output is collected.
	static Process OtherStart(int port, StringBuilder output)
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
		foreach (var arg in new[] { typeof(Program).Assembly.Location, "--port", port.ToString(), "--seconds", "60", "--screen-every", "0" })
			start.ArgumentList.Add(arg);
		var process = Process.Start(start);
		process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		Wait(output, "Server listening on 127.0.0.1:" + port);
		return process;
	}

	static void Wait(StringBuilder output, string line)
	{
		var clock = Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < 20)
		{
			lock (output) if (output.ToString().Contains(line)) return;
			System.Threading.Thread.Sleep(20);
		}
		lock (output) Assert.Fail("no \"" + line + "\" in the other start's output:\n" + output);
	}
}
