using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using DraraNor.Stun;
using DraraNor.Turn;

namespace DraraNor.Sdp
{
	// An offer ("Invite") or its answer on the wire: the magic bytes, "<method> <transaction id>\n",
	// then the SDP. The first byte, 0xFF, is neither STUN (00) nor ChannelData (01).
	internal class Message : IMessage
	{
		public const string INVITE = "Invite";
		public const string ANSWER = "Answer";
		static readonly byte[] MAGIC = { 0xFF, (byte)'S', (byte)'D', (byte)'P' };

		public readonly string requestMethod;
		public readonly string payload;
		public readonly ReadOnlyByteArray sdpTransactionID;

		public ReadOnlyByteArray TransactionID
		{
			get { return sdpTransactionID; }
		}

		// A new offer gets a new random transaction ID; an answer takes its offer's.
		public Message(string requestMethod, string payload, ReadOnlyByteArray sdpTransactionID = null)
		{
			this.requestMethod = requestMethod;
			this.payload = payload;
			this.sdpTransactionID = sdpTransactionID ?? new ReadOnlyByteArray(System.Security.Cryptography.RandomNumberGenerator.GetBytes(12));
		}

		public byte[] Serialize()
		{
			byte[] text = Encoding.UTF8.GetBytes(requestMethod + " " + sdpTransactionID.ToArray().ToByteString() + "\n" + payload);
			var bytes = new byte[MAGIC.Length + text.Length];
			MAGIC.CopyTo(bytes, 0);
			text.CopyTo(bytes, MAGIC.Length);
			return bytes;
		}

		// Null for anything else: STUN, ChannelData, the game's own bytes.
		public static Message Parse(byte[] buffer, int index, int count)
		{
			if(count < MAGIC.Length || !new ArraySegment<byte>(buffer, index, MAGIC.Length).AsSpan().SequenceEqual(MAGIC))
				return null;
			string text = Encoding.UTF8.GetString(buffer, index + MAGIC.Length, count - MAGIC.Length);
			int end = text.IndexOf('\n');
			string[] head = end < 0 ? new string[0] : text.Substring(0, end).Split(' ');
			if(head.Length != 2 || head[1].Length != 24)
				return null;
			return new Message(head[0], text.Substring(end + 1), new ReadOnlyByteArray(Convert.FromHexString(head[1])));
		}
	}

	// Carries offers and answers between the peers through their relays. What arrives waits for
	// Update, so the handler runs on the thread that pumps the ICE controller.
	internal class SDPExtension : IStunExtension
	{
		readonly Action<Message, IPEndPoint> onMessage;
		readonly ConcurrentQueue<Tuple<Message, IPEndPoint>> received = new ConcurrentQueue<Tuple<Message, IPEndPoint>>();
		readonly TransactionList<Message> openOffers = new TransactionList<Message>();

		public SDPExtension(Action<Message, IPEndPoint> onMessage)
		{
			this.onMessage = onMessage;
		}

		public override int GetExtensionPriority()
		{
			return 15;
		}

		public override bool HandleReceive(byte[] buffer, int index, int count, IPEndPoint source, IPEndPoint receivedAt)
		{
			Message message = Message.Parse(buffer, index, count);
			if(message == null)
				return false;
			received.Enqueue(Tuple.Create(message, source));
			return true;
		}

		// Offers go to the handler, and answers to offers still open: a repeated answer is dropped.
		public void Update()
		{
			Tuple<Message, IPEndPoint> item;
			while(received.TryDequeue(out item))
			{
				if(item.Item1.requestMethod == Message.INVITE || openOffers.CompleteTransaction(item.Item1, item.Item2, stunController.localEndPoint) != null)
					onMessage(item.Item1, item.Item2);
			}
		}

		// Resent on the controller's retransmission timeout until answered; onFail when none came.
		public void SendOffer(IPEndPoint target, string sdp, Action<Transaction<Message>> onFail)
		{
			var offer = new Message(Message.INVITE, sdp);
			ControllerConfig config = stunController.config;
			openOffers.AddTransaction(new Transaction<Message>(stunController.localEndPoint, target, offer, null,
				t => {
					Send(t.request, target);
					t.StartTimeout();
				},
				t => {
					openOffers.CancelTransaction(t.request, false);
					onFail(t);
				},
				config.defaultRetransmissionTimeout, config.maxRetransmissionCount));
			Send(offer, target);
		}

		public void SendAnswer(IPEndPoint target, string sdp, ReadOnlyByteArray transactionID)
		{
			Send(new Message(Message.ANSWER, sdp, transactionID), target);
		}

		// Through this socket's relay, which lets the peer answer once it has a permission for it.
		void Send(Message message, IPEndPoint target)
		{
			byte[] bytes = message.Serialize();
			var turn = stunController.GetExtension<TurnExtension>();
			if(turn == null)
			{
				stunController.SocketSend(bytes, 0, bytes.Length, target);
				return;
			}
			if(!turn.IsRelayedPeer(target))
				turn.CreatePermission(target);
			turn.SendData(bytes, 0, bytes.Length, target);
		}

		public override void Dispose()
		{
			openOffers.CancelAllTransactions();
		}
	}
}
