using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DraraNor.Ice;

namespace DraraNor.Mirror
{
	// The host's side of the relay: a relayed address for the clients, and a bridge from each client that ICE connects to
	// the Mirror host's port.
	public static class NobleServer
	{
		static Ice.Controller ice;
		static Server server;

		public static bool active => ice != null;

		// Allocates the relayed address for the game at gameEndPoint; onPrepared gets it, in Update.
		internal static void Listen(Ice.Controller controller, IPEndPoint gameEndPoint, Action<string, ushort> onPrepared)
		{
			var bridges = new Server { gameEndPoint = gameEndPoint };
			ice = controller;
			server = bridges;
			controller.StartAsHost((address, port) => {
				lock (controller.candidateStunControllersLock)
					foreach (var stun in controller.candidateStunControllers)
						Bridge(controller, bridges, stun);
				onPrepared(address, port);
			});
		}

		// A client's first datagram on the socket of its selected pair opens its bridge, through the relay if the pair's
		// local candidate is the relayed one.
		static void Bridge(Ice.Controller controller, Server bridges, Stun.Controller stun)
		{
			var bridged = new HashSet<IPEndPoint>();
			Stun.Controller.DataHandler toGame = null, handler = null;
			handler = (data, source) => {
				if (!bridged.Contains(source)) {
					CandidatePair pair = null;
					controller.sessions.ForEach(session => {
						lock (session.candidatePairs)
							pair = pair ?? session.candidatePairs.FirstOrDefault(p => p.isNominated && p.remoteCandidate.transportEndPoint.Equals(source));
					});
					if (pair == null) {
						Logger.Log("Dropped data from unknown peer " + source, Logger.Level.Warn);
						return;
					}
					bridges.AddPeer(source, pair.localCandidate.baseCandidate.candidateType == CandidateType.RELAYED, stun);
					toGame = stun.config.multiplexedDataHandler;
					stun.config.multiplexedDataHandler = handler;
					bridged.Add(source);
				}
				toGame(data, source);
			};
			stun.config.multiplexedDataHandler = handler;
		}

		internal static void Update()
		{
			ice?.Update();
		}

		// Closes the bridges and frees the relayed address.
		internal static void Shutdown()
		{
			server?.Dispose();
			ice?.Dispose();
			server = null;
			ice = null;
		}
	}
}
