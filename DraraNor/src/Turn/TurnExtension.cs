/*
 * Runs a TURN client on top of the STUN controller. An Allocate request creates a relay
 * allocation, and a one-shot timer keeps renewing it with Refresh. CreatePermission and
 * ChannelBind start a timer per peer that resends the binding request every 240 s. Data for a peer
 * goes to the relay as ChannelData once the relay has confirmed that peer's channel, and otherwise
 * as a Send indication. Incoming ChannelData and Data indications are unwrapped and handed to the
 * controller as if they came from the peer. allocationLock guards the allocation state, and the
 * bindings dictionary serves as the lock for all three peer maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DraraNor.Stun;
using Attribute = DraraNor.Stun.Attribute;

// see: https://tools.ietf.org/html/rfc5766

namespace DraraNor.Turn {
	// A TURN client on a STUN controller: one allocation on the relay, its permissions and
	// channels, and the framing of data to and from the peers behind it.
	public class TurnExtension : IStunExtension {
		// Permissions last 300 s and channels 600 s; a ChannelBind also refreshes its permission.
		const int BINDING_REFRESH = 240 * 1000;
		/// <summary>
		/// Channel numbers are assigned upward from here, one per peer, in the order of each peer's
		/// first ChannelBind.
		/// </summary>
		const ushort FIRST_CHANNEL = 0x4000;

		// The controller's server: it moves there when the server answers 300 Try Alternate.
		IPEndPoint relayServerEndPoint { get { return stunController.config.stunServerEndPoint; } }
		/// <summary>
		/// False by default, and until it is set HandleReceive leaves ChannelData to the other
		/// extensions.
		/// </summary>
		public bool handleChannelData;

		readonly object allocationLock = new object();
		/// <summary>
		/// Cleared when a refresh fails or the timers stop. A late Refresh answer then neither
		/// reschedules nor reports a loss.
		/// </summary>
		bool allocated;
		Timer refreshTimer;
		Action<Message> onLost;

		// Peers reached through the relay: the timer that keeps each permission or channel.
		readonly Dictionary<IPEndPoint, Timer> bindings = new Dictionary<IPEndPoint, Timer>();
		/// <summary>
		/// Filled as soon as ChannelBind assigns a number, before the relay answers. An incoming
		/// frame can therefore already be mapped back to its peer.
		/// </summary>
		readonly Dictionary<ushort, IPEndPoint> peerByChannel = new Dictionary<ushort, IPEndPoint>();
		/// <summary>
		/// Holds only channels the relay accepted; SendData uses ChannelData framing for these
		/// alone.
		/// </summary>
		readonly Dictionary<IPEndPoint, ushort> boundChannels = new Dictionary<IPEndPoint, ushort>();

		public override int GetExtensionPriority() {
			return 20;
		}

		public override Stun.MessageMethod CreateMessageMethod(byte[] buffer, int index) {
			ushort method = Stun.MessageMethod.FromType(NetworkUtil.ToUShort(buffer, ref index));
			// Returns null for method numbers that IsValidMethod rejects.
			return MessageMethod.IsValidMethod(method) ? new MessageMethod(method) : null;
		}

		public override Attribute CreateAttribute(byte[] buffer, int bufferIndex) {
			return AttributeType.CreateAttribute(buffer, bufferIndex);
		}

		// ChannelData from the relay: channel number (0x4000-0x7FFF), length, data, padding.
		public override bool HandleReceive(byte[] buffer, int index, int count, IPEndPoint source, IPEndPoint receivedAt) {
			// A top-two-bit value of 01 means a channel number from 0x4000 to 0x7FFF, which no
			// STUN message (top bits 00) can carry. Frames are accepted only from the relay's
			// endpoint.
			if (!handleChannelData || count < 4 || (buffer[index] & 0xC0) != 0x40 || !source.Equals(relayServerEndPoint))
				return false;
			int offset = index;
			ushort channel = NetworkUtil.ToUShort(buffer, ref offset);
			ushort length = NetworkUtil.ToUShort(buffer, ref offset);
			IPEndPoint peer;
			lock (bindings)
				peerByChannel.TryGetValue(channel, out peer);
			// Frames on unknown channels, or shorter than their declared length, are dropped but
			// still reported as handled, so no other extension parses them.
			if (peer == null || 4 + length > count) {
				Logger.Log("Dropped ChannelData on channel " + channel, Logger.Level.Warn);
				return true;
			}
			// offset now points past the 4-byte frame header, and length excludes any padding.
			stunController.ReceiveBytes(buffer, offset, length, peer, receivedAt);
			return true;
		}

		// A Data indication carries what a peer sent to the relayed address.
		public override bool HandleIndication(Message message, IPEndPoint source, IPEndPoint receivedAt) {
			if (message.MessageMethod.value != MessageMethod.DATA || !source.Equals(relayServerEndPoint))
				return false;
			// The peer comes from XOR-PEER-ADDRESS because the packet's own source is the relay.
			var peer = message.GetAttribute<AttributeXORMappedAddress>(AttributeType.XORPeerAddress);
			var data = message.GetAttribute<AttributeData>(AttributeType.Data);
			if (peer != null && data != null) {
				byte[] bytes = data.AsArray();
				stunController.ReceiveBytes(bytes, 0, bytes.Length, peer.IPEndPoint, receivedAt);
			}
			// Reported as handled even when an attribute is missing.
			return true;
		}

		// 420: resend without the attributes the server does not know (RFC 5389, 7.3.3).
		public override bool HandleErrorResponse(Transaction<Message> transaction, Message response, IPEndPoint source, ref bool completed) {
			if (response.GetErrorCode().errorCode != 420)
				return false;
			// UNKNOWN-ATTRIBUTES is a list of 16-bit types, read two bytes at a time in big-endian
			// order; an odd trailing byte is ignored.
			var unknown = response.GetAttribute<AttributeRaw>(Stun.AttributeType.UnknownAttributes);
			var types = new List<ushort>();
			for (int i = 0; unknown != null && i + 1 < unknown.value.Count; i += 2)
				types.Add((ushort)(unknown.value[i] << 8 | unknown.value[i + 1]));
			var attributes = transaction.request.attributes.Where(a => !types.Contains(a.attributeType.value)).ToList();
			// If nothing was removed, a resend would draw the same 420, so the transaction ends
			// with the error instead.
			completed = attributes.Count == transaction.request.attributes.Count;
			if (completed)
				return true;

			// The new header gives the retry a fresh random transaction ID. The callbacks and
			// retransmission limit carry over from the original transaction.
			var header = new MessageHeader(transaction.request.MessageType, 0, null);
			Credentials credentials;
			if (stunController.credentialsForEndPoint.TryGetValue(transaction.RequestDestination, out credentials))
				Message.AddCredentials(credentials, header, attributes);
			stunController.Send(new Message(header, attributes), transaction.onComplete, transaction.onFail, transaction.RequestDestination, transaction.maxRetransmissions);
			return true;
		}

		// Messages for a relayed peer go through the relay.
		public override bool Send(Message message, IPEndPoint overrideTarget) {
			// Messages with no explicit target, or for a peer without a permission or channel, are
			// left to other extensions.
			if (overrideTarget == null || !IsRelayedPeer(overrideTarget))
				return false;
			var view = new BufferView();
			message.Serialize(view);
			var bytes = new byte[view.Length];
			view.CopyToArray(bytes, 0, -1);
			SendData(bytes, 0, bytes.Length, overrideTarget);
			return true;
		}

		public bool IsRelayedPeer(IPEndPoint peer) {
			lock (bindings)
				return bindings.ContainsKey(peer);
		}

		// ChannelData once the peer's channel is bound, else a Send indication.
		public void SendData(byte[] data, int offset, int count, IPEndPoint peer) {
			ushort channel;
			bool bound;
			lock (bindings)
				bound = boundChannels.TryGetValue(peer, out channel);
			if (bound) {
				// The frame is a 2-byte channel, a 2-byte length and then the data, with no
				// padding added. Example: 10 bytes on channel 0x4000 start with 40 00 00 0A.
				var frame = new byte[4 + count];
				NetworkUtil.GetBytes(channel).CopyTo(frame, 0);
				NetworkUtil.GetBytes((ushort)count).CopyTo(frame, 2);
				Array.Copy(data, offset, frame, 4, count);
				stunController.SocketSend(frame, 0, frame.Length, relayServerEndPoint);
				return;
			}
			// Used for peers that only have a permission, and for channels the relay has not yet
			// confirmed.
			var header = new MessageHeader(new MessageType(MessageClass.Indication, MessageMethod.Send), 0, null);
			var indication = new Message(header, new List<Attribute> {
				new AttributeXORMappedAddress(AttributeType.XORPeerAddress, (ushort)peer.Port, peer.Address),
				new AttributeData(AttributeType.Data, new ArraySegment<byte>(data, offset, count))
			});
			stunController.SendMessage(indication, relayServerEndPoint);
		}

		public void SendAllocateRequest(Action<Message> onSuccess, Action<Message> onError, Action<Message> onLost = null, byte[] sessionGuid = null) {
			var attributes = new List<Attribute> { new AttributeProtocol(AttributeType.RequestedTransport, ProtocolType.Udp) };
			if (!String.IsNullOrEmpty(stunController.config.origin))
				attributes.Add(new AttributeString(Stun.AttributeType.Origin, stunController.config.origin));
			if (sessionGuid != null)
				attributes.Add(new AttributeRaw(AttributeType.SessionGUID, sessionGuid));
			SendRequest(MessageMethod.Allocate, attributes, transaction => {
				Message response = transaction.Response;
				// A failed transaction and an error response both reach onError; for a failed
				// transaction, response may be null.
				if (response == null || response.MessageClass != MessageClass.SuccessResponse) {
					if (onError != null)
						onError(response);
					return;
				}
				lock (allocationLock) {
					// State is set under the lock before onSuccess runs, so the refresh timer is
					// already armed when the caller hears of success.
					allocated = true;
					this.onLost = onLost;
					ScheduleRefresh(response);
				}
				onSuccess(response);
			});
		}

		// Refreshes before the granted LIFETIME runs out: a minute early, or halfway for short ones.
		void ScheduleRefresh(Message response) {
			var lifetime = response.GetAttribute<AttributeInt>(AttributeType.Lifetime);
			// A missing LIFETIME counts as 600 s.
			int seconds = lifetime != null ? lifetime.value : 600;
			if (refreshTimer != null)
				refreshTimer.Dispose();
			// Example: 600 s gives max(300000, 540000) ms, which is 540 s, and 100 s gives
			// max(50000, 40000) ms, which is 50 s. The timer fires once, and each successful
			// Refresh schedules the next.
			refreshTimer = new Timer(_ => Refresh(), null, Math.Max(seconds * 500, (seconds - 60) * 1000), Timeout.Infinite);
		}

		void Refresh() {
			SendRequest(MessageMethod.Refresh, new List<Attribute>(), transaction => {
				Message response = transaction.Response;
				Action<Message> lost;
				lock (allocationLock) {
					// A revoked or already lost allocation ignores late answers.
					if (!allocated)
						return;
					if (response != null && response.MessageClass == MessageClass.SuccessResponse) {
						ScheduleRefresh(response);
						return;
					}
					// The flag and callback are taken under the lock, but the callback runs
					// outside it, so it can call back into this class.
					allocated = false;
					lost = onLost;
				}
				Logger.Log("Lost the relay allocation", Logger.Level.Warn);
				if (lost != null)
					lost(response);
			});
		}

		// Frees the allocation: a Refresh with LIFETIME 0.
		public void RevokeAllocation() {
			StopTimers();
			// No callback is passed: the answer is ignored, and StopTimers has already marked the
			// allocation as gone.
			SendRequest(MessageMethod.Refresh, new List<Attribute> { new AttributeInt(AttributeType.Lifetime, 0) }, null);
		}

		// Lets the peer's address send to the relayed address (any port of it).
		public void CreatePermission(IPEndPoint peer) {
			Bind(peer, 0);
		}

		// A permission for the peer plus a channel for shorter framing.
		public void ChannelBind(IPEndPoint peer) {
			ushort channel;
			lock (bindings) {
				// Reuses the peer's existing channel. When none matches, the default key is 0,
				// which cannot clash with a real channel because channels start at 0x4000.
				channel = peerByChannel.FirstOrDefault(p => p.Value.Equals(peer)).Key;
				if (channel == 0) {
					// Example: with 0x4000 and 0x4001 taken, the next peer gets 0x4002. Entries
					// leave only when StopTimers clears them all, so numbers stay unique.
					channel = (ushort)(FIRST_CHANNEL + peerByChannel.Count);
					peerByChannel[channel] = peer;
				}
			}
			Bind(peer, channel);
		}

		void Bind(IPEndPoint peer, ushort channel) {
			lock (bindings) {
				Timer old;
				if (bindings.TryGetValue(peer, out old))
					old.Dispose();
				// Each peer has at most one timer. A later ChannelBind for a peer that only had a
				// permission switches its refreshes to ChannelBind.
				bindings[peer] = new Timer(_ => SendBind(peer, channel), null, BINDING_REFRESH, BINDING_REFRESH);
			}
			// The first request goes out at once; the timer only repeats it.
			SendBind(peer, channel);
		}

		void SendBind(IPEndPoint peer, ushort channel) {
			var attributes = new List<Attribute> { new AttributeXORMappedAddress(AttributeType.XORPeerAddress, (ushort)peer.Port, peer.Address) };
			if (channel != 0)
				attributes.Insert(0, new AttributeChannelNumber(AttributeType.ChannelNumber, channel));
			// Only a successful ChannelBind enters boundChannels and so switches SendData to
			// ChannelData. A refusal is only logged, and the timer keeps retrying.
			SendRequest(channel == 0 ? MessageMethod.CreatePermission : MessageMethod.ChannelBind, attributes, transaction => {
				if (transaction.Response == null || transaction.Response.MessageClass != MessageClass.SuccessResponse)
					Logger.Log("Relay refused " + (channel == 0 ? "a permission" : "a channel") + " for " + peer, Logger.Level.Warn);
				else if (channel != 0)
					lock (bindings)
						boundChannels[peer] = channel;
			});
		}

		void SendRequest(MessageMethod method, List<Attribute> attributes, Action<Transaction<Message>> onDone) {
			// Length 0 is a placeholder, since Serialize computes the real length from the
			// attributes.
			var header = new MessageHeader(new MessageType(MessageClass.Request, method), 0, null);
			Credentials credentials;
			// Without stored credentials for the server, the request goes unsigned.
			if (stunController.credentialsForEndPoint.TryGetValue(relayServerEndPoint, out credentials))
				Message.AddCredentials(credentials, header, attributes);
			// onDone serves as both the success and the failure callback, so each caller checks
			// transaction.Response itself.
			stunController.SendRequest(new Message(header, attributes), onDone, onDone, relayServerEndPoint);
		}

		void StopTimers() {
			lock (allocationLock) {
				allocated = false;
				if (refreshTimer != null)
					refreshTimer.Dispose();
				refreshTimer = null;
			}
			lock (bindings) {
				foreach (var timer in bindings.Values)
					timer.Dispose();
				bindings.Clear();
				boundChannels.Clear();
				// With the map empty, channel numbers restart at 0x4000.
				peerByChannel.Clear();
			}
		}

		public override void Dispose() {
			StopTimers();
		}
	}
}
