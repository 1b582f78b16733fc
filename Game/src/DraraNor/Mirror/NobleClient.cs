using System;
using System.Net;
using System.Net.Sockets;
using DraraNor.Ice;
using DraraNor.Turn;

namespace DraraNor.Mirror
{
	// The client's side: ICE to the host's relayed address, then a local socket that stands in for the host to Mirror's
	// client.
	public static class NobleClient
	{
		static Ice.Controller ice;
		static Socket bridge;
		static CandidatePair pair;
		static EndPoint game;
		static readonly byte[] buffer = new byte[65507];

		public static bool active => ice != null;

		// onBridged gets the local end point for Mirror's client once ICE has selected a pair, in Update.
		internal static void Connect(Ice.Controller controller, IPEndPoint hostEndPoint, Action<IPEndPoint> onBridged)
		{
			ice = controller;
			controller.StartAsClient(hostEndPoint, (selected, pairs) => {
				if (ice != controller)
					return;
				pair = selected;
				bridge = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				bridge.Bind(new IPEndPoint(IPAddress.Loopback, 0));
				var socket = bridge;
				var stun = selected.localCandidate.stunController;
				stun.config.multiplexedDataHandler = (data, source) => {
					if (game != null && source.Equals(selected.remoteCandidate.transportEndPoint))
						data.SendTo(socket, game, stun.bufferPool);
				};
				onBridged((IPEndPoint)bridge.LocalEndPoint);
			});
		}

		// Each frame, what the game sent to the bridge goes to the host, through the relay if the pair's local candidate is relayed.
		internal static void Update()
		{
			ice?.Update();
			Pump();
		}

		static void Pump()
		{
			while (bridge != null && bridge.Available > 0) {
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int count;
				try {
					count = bridge.ReceiveFrom(buffer, ref from);
				} catch (SocketException) {
					return;
				}
				game = from;
				var data = buffer.AsSpan(0, count).ToArray();
				var stun = pair.localCandidate.stunController;
				if (pair.localCandidate.baseCandidate.candidateType == CandidateType.RELAYED)
					stun.GetExtension<TurnExtension>().SendData(data, 0, count, pair.remoteCandidate.transportEndPoint);
				else
					stun.SocketSend(data, 0, count, pair.remoteCandidate.transportEndPoint);
			}
		}

		// Sends what the game still sent, then frees the relayed address.
		internal static void Close()
		{
			Pump();
			bridge?.Close();
			ice?.Dispose();
			bridge = null;
			ice = null;
			pair = null;
			game = null;
		}
	}
}
