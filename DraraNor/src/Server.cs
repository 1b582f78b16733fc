/*
 * Lets a server-side peer get a TURN relay address and register remote peers. Each method with an
 * optional STUN controller falls back to the first entry of stunControllers.
 * RequestHostRelayAddress keeps the caller's callback in a field and sends an allocate request
 * through that controller's TurnExtension. OnAllocateComplete then reads the relayed address from
 * the response and hands it to that callback. AddPeer turns a peer address into an endpoint for
 * CreateBridge.
 */
using System;
using DraraNor.Stun;
using DraraNor.Turn;
using System.Net.Sockets;
using System.Net;

namespace DraraNor {
	public class Server : Peer {
		//TURN
		Action<string, ushort> onRelayAddressReceived;

		public virtual void RequestHostRelayAddress(Action<string, ushort> onRelayAddressReceived, Action<Message> onError, Stun.Controller stunController = null) {
			if (stunController == null)
				stunController = stunControllers[0];
			// Only one callback is kept, so a second request made before the first response
			// arrives replaces it, and both responses reach the newer callback.
			this.onRelayAddressReceived = onRelayAddressReceived;
			TurnExtension extension = stunController.GetExtension<TurnExtension>();
			extension.SendAllocateRequest(OnAllocateComplete, onError);
		}

		//called when disconnecting from the server to free up used relay resources
		public virtual void DisconnectFromRelay() {
			TurnExtension extension = stunControllers[0].GetExtension<TurnExtension>();
			extension.RevokeAllocation();
		}

		void OnAllocateComplete(Message message) {
			AttributeXORMappedAddress attribute = message.GetAttribute<AttributeXORMappedAddress>(Turn.AttributeType.XORRelayedAddress);
			onRelayAddressReceived(attribute.IPAddress.ToString(), attribute.port);
		}

		public void AddPeer(string peerIP, ushort peerPort, bool isRelay, Stun.Controller stunController = null) {
			if (stunController == null)
				stunController = stunControllers[0];
			// IPAddress.Parse throws FormatException on text that is not an IP address, so a bad
			// peerIP fails here before any bridge is made.
			IPEndPoint peerEndPoint = new IPEndPoint(IPAddress.Parse(peerIP), (int)peerPort);
			AddPeer(peerEndPoint, isRelay, stunController);
		}

		public void AddPeer(IPEndPoint peerEndPoint, bool isRelay, Stun.Controller stunController = null) {
			if (stunController == null)
				stunController = stunControllers[0];
			CreateBridge(stunController, peerEndPoint, isRelay);
		}
	}
}
