using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DraraNor.Stun;
using DraraNor.Turn;

namespace DraraNor {
	// Bridges the game's local socket to remote peers: one local socket per peer stands in for it.
	public class Peer : IDisposable {
		// The game's own socket, where the bridges deliver what the peers send.
		public IPEndPoint gameEndPoint;
		// The first one talks to the relay.
		public readonly List<Stun.Controller> stunControllers = new List<Stun.Controller>();

		readonly Dictionary<IPEndPoint, Socket> bridges = new Dictionary<IPEndPoint, Socket>();

		// A controller for the relay at config.stunServerEndPoint, with its TURN extension.
		public Stun.Controller AddRelayController(ControllerConfig config) {
			var controller = new Stun.Controller(config);
			var turn = new TurnExtension();
			turn.handleChannelData = true;
			controller.AddExtension(turn);
			stunControllers.Add(controller);
			return controller;
		}

		protected void CreateBridge(Stun.Controller stunController, IPEndPoint peerEndPoint, bool isRelay) {
			var socket = new Socket(gameEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
			socket.Bind(new IPEndPoint(gameEndPoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback, 0));
			lock (bridges) {
				if (bridges.ContainsKey(peerEndPoint)) {
					socket.Close();
					return;
				}
				bridges[peerEndPoint] = socket;
			}
			stunController.config.multiplexedDataHandler = (data, source) => ToGame(stunController, data, source);
			TurnExtension turn = isRelay ? stunController.GetExtension<TurnExtension>() : null;
			if (turn != null)
				turn.ChannelBind(peerEndPoint);
			ToPeer(socket, stunController, turn, peerEndPoint);
		}

		void ToGame(Stun.Controller stunController, AttributeData data, IPEndPoint source) {
			Socket socket;
			lock (bridges)
				bridges.TryGetValue(source, out socket);
			if (socket != null)
				data.SendTo(socket, gameEndPoint, stunController.bufferPool);
			else
				Logger.Log("Dropped data from unknown peer " + source, Logger.Level.Warn);
		}

		// Forwards what the game sends to the bridge's socket, until the socket is closed.
		async void ToPeer(Socket socket, Stun.Controller stunController, TurnExtension turn, IPEndPoint peerEndPoint) {
			var buffer = new byte[65507];
			EndPoint any = socket.LocalEndPoint;
			while (true) {
				int count;
				try {
					count = (await socket.ReceiveFromAsync(new ArraySegment<byte>(buffer), SocketFlags.None, any)).ReceivedBytes;
				} catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) {
					continue;
				} catch (Exception) {
					return;
				}
				if (turn != null) {
					turn.SendData(buffer, 0, count, peerEndPoint);
				} else {
					var copy = new byte[count];
					Array.Copy(buffer, copy, count);
					stunController.SocketSend(copy, 0, count, peerEndPoint);
				}
			}
		}

		public void Dispose() {
			lock (bridges) {
				foreach (var socket in bridges.Values)
					socket.Close();
				bridges.Clear();
			}
			foreach (var controller in stunControllers)
				controller.Dispose();
			stunControllers.Clear();
		}
	}
}
