using System;
using System.Net;
using DraraNor.Stun;

namespace DraraNor.Ice
{
	public class IceExtension : IStunExtension
	{
		Controller iceController;
		
		public IceExtension(Controller iceController)
		{
			this.iceController = iceController;
		}

		public override DraraNor.Stun.Attribute CreateAttribute(byte[] buffer, int bufferIndex)
		{
			return AttributeType.CreateAttribute(buffer, bufferIndex);
		}

		public override bool HandleRequest(Message request, IPEndPoint source, IPEndPoint receivedAt)
		{
			if(request.MessageMethod == MessageMethod.Bind)
			{
				// The username takes the form local fragment, colon, remote; the first part picks
				// the session. Requests for unknown fragments are claimed but get no reply.
				string ufrag = request.GetUsername().value.Split(':')[0];
				Session session = iceController.sessions.GetSessionByUsername(ufrag);
				if(session == null)
					return true;
				
				bool answered = session.OnReceivedIncomingConnectivityCheck(stunController, request, source, receivedAt);
				// only respond once, otherwise we get into an infinite loop of binding requests..
				if(!answered)
				{
					stunController.SendBindSuccessResponse(source, request.TransactionID);
				}
				
				return true;
			}
			else
				return false;
		}

		public override bool HandleResponse(Transaction<Message> transaction, Message response, IPEndPoint source, IPEndPoint receivedAt)
		{
			// A null transaction means no other extension matched the response, so it is routed by
			// its source to the candidate pair that sent the check and finished there.
			if(transaction == null)
			{
				// A transaction is null when this extension is the first one to sniff a STUN message.
				// The TURN extension handles all our transactions, so this extension is here to handle checking connectivity when the TURN receives a binding response,
				// which is done by transaction ID.
				iceController.sessions.ForEach(session =>
				{
					// find the request that initiated this transaction
					var candidatePair = session.candidatePairs.Find(cp => cp.remoteCandidate.transportEndPoint.Equals(source));
					if(candidatePair != null)
					{
						var foundTransaction = candidatePair.localCandidate.stunController.openTransactions.GetTransaction(response);
						if(foundTransaction != null)
						{
							foundTransaction.Complete(response, source, stunController.localEndPoint, true);
						}
					}
				});
				return true;
			}
			else
				return false;
		}

		public override Credentials FindLocalCredentials(Message request)
		{
			string username = request.GetUsername().value.Split(':')[0];
			Credentials creds = null;
			stunController.localCredentials.TryGetValue(username, out creds);
			return creds;
		}
		
		public override int GetExtensionPriority()
		{
			// Priority among the extensions on one STUN controller.
			return 10;
		}
	}
}
