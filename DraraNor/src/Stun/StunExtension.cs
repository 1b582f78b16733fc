using System;
using System.Net;

namespace DraraNor.Stun {
	// Plain STUN (RFC 5389): parses received messages and dispatches them to the controller,
	// answers Binding requests and sends over the controller's socket. It runs last, so its
	// catch-all parsing only sees what no other extension claimed.
	public class StunExtension : IStunExtension {
		public override bool HandleReceive(byte[] buffer, int index, int count, IPEndPoint source, IPEndPoint receivedAt) {
			// Anything else is not STUN: the top two bits zero, the magic cookie, a whole message.
			if (count < MessageHeader.SIZE || (buffer[index] & 0xC0) != 0)
				return false;
			int offset = index + 2;
			int length = NetworkUtil.ToUShort(buffer, ref offset);
			if ((uint)NetworkUtil.ToInt(buffer, ref offset) != Controller.COOKIE || length % 4 != 0 || MessageHeader.SIZE + length > count)
				return false;

			Message message;
			offset = index;
			try {
				message = stunController.ReadMessage(buffer, ref offset, MessageHeader.SIZE + length);
			} catch (Exception e) {
				Logger.Log("Malformed STUN message from " + source + ": " + e.Message, Logger.Level.Warn);
				return false;
			}

			if (message.MessageClass == MessageClass.Request) {
				var raw = new byte[MessageHeader.SIZE + length];
				Array.Copy(buffer, index, raw, 0, raw.Length);
				stunController.HandleRequest(message, raw, source, receivedAt);
			} else if (message.MessageClass == MessageClass.Indication) {
				stunController.HandleIndication(message, source, receivedAt);
			} else {
				stunController.HandleResponse(stunController.openTransactions.GetTransaction(message), message, source, receivedAt);
			}
			return true;
		}

		public override MessageMethod CreateMessageMethod(byte[] buffer, int index) {
			ushort method = MessageMethod.FromType(NetworkUtil.ToUShort(buffer, ref index));
			return method == MessageMethod.BIND ? MessageMethod.Bind : new MessageMethod(method);
		}

		public override MessageClass CreateMessageClass(byte[] buffer, int index) {
			return MessageClass.FromType(NetworkUtil.ToUShort(buffer, ref index));
		}

		public override Attribute CreateAttribute(byte[] buffer, int bufferIndex) {
			return AttributeType.CreateAttribute(buffer, bufferIndex);
		}

		public override bool HandleRequest(Message request, IPEndPoint source, IPEndPoint receivedAt) {
			if (request.MessageMethod != MessageMethod.Bind)
				return false;
			stunController.HandleBindRequest(request, source);
			return true;
		}

		// A Binding indication only keeps a NAT binding alive.
		public override bool HandleIndication(Message message, IPEndPoint source, IPEndPoint receivedAt) {
			return message.MessageMethod == MessageMethod.Bind;
		}

		public override bool HandleResponse(Transaction<Message> transaction, Message response, IPEndPoint source, IPEndPoint receivedAt) {
			if (transaction == null)
				return false;
			if (response.MessageClass == MessageClass.SuccessResponse)
				stunController.HandleSuccessResponse(transaction, response, source, receivedAt);
			else
				stunController.HandleErrorResponse(transaction, response, source, receivedAt);
			return true;
		}

		// 401 (unauthorized) and 438 (stale nonce) resend with the new realm and nonce, 300 (try
		// alternate) resends to the alternate server; completed stays false when resent.
		public override bool HandleErrorResponse(Transaction<Message> transaction, Message response, IPEndPoint source, ref bool completed) {
			switch (response.GetErrorCode().errorCode) {
				case 401:
				case 438:
					completed = stunController.HandleErrorUnauthorizedRequest(transaction, response, source);
					return true;
				case 300:
					completed = stunController.HandleErrorAlternateServer(transaction, response, source);
					return true;
			}
			return false;
		}

		public override bool Send(Message message, IPEndPoint overrideTarget) {
			return stunController.SendMessage(message, overrideTarget);
		}
	}
}
