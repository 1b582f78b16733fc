using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DraraNor.Stun;

// see: https://tools.ietf.org/html/rfc8445

namespace DraraNor.Ice
{
	// One ICE session with one remote peer: its credentials, the check list, the checks both ways and
	// the nomination of the pair that is used.
	public class Session : Sdp.SdpSession
	{
		public enum State { NEW, RUNNING, COMPLETED, FAILED }

		public State state = State.NEW;
		public bool isControlling;
		public readonly string localUsernameFragment = NetworkUtil.RandomString(8);
		public readonly string localPassword = NetworkUtil.RandomString(24);
		public string remoteUsernameFragment;
		public string remotePassword;
		public readonly List<Candidate> remoteCandidates = new List<Candidate>();
		// Highest priority first; also the lock of the check state.
		public readonly List<CandidatePair> candidatePairs = new List<CandidatePair>();

		readonly Controller controller;
		readonly Queue<CandidatePair> triggeredChecks = new Queue<CandidatePair>();
		readonly ulong tieBreaker;
		bool nominating;

		public Session(Controller controller)
		{
			this.controller = controller;
			var bytes = new byte[8];
			Controller.RNG.GetBytes(bytes);
			tieBreaker = BitConverter.ToUInt64(bytes, 0);
		}

		// The client's offer to the host's relayed address, resent until the answer comes.
		public void SendInitialOffer(Action onOfferFailed)
		{
			string sdp = controller.ConstructSDPOffer(this);
			controller.sdpStunController.GetExtension<Sdp.SDPExtension>().SendOffer(controller.hostRelayEndPoint, sdp, t => onOfferFailed());
		}

		// Each local candidate with each remote one of its component and address family (6.1.2); a
		// server reflexive candidate would only repeat the pairs of its base. A socket reaches a
		// peer's address either through its relay or directly (TurnExtension), so relayed
		// candidates pair with relayed ones and the others with the rest. One pair of each
		// foundation starts waiting, the others frozen.
		public void BuildCandidatePairList()
		{
			List<Candidate> localCandidates;
			lock(controller.localCandidatesLock)
				localCandidates = controller.localCandidates.Where(c => c.candidateType != CandidateType.SERVER_REFLEXIVE && (!controller.forceRelayOnly || c.candidateType == CandidateType.RELAYED)).ToList();
			lock(candidatePairs)
			{
				candidatePairs.Clear();
				foreach(var local in localCandidates)
					foreach(var remote in remoteCandidates)
						if(local.componentID == remote.componentID && local.TransportAddress.AddressFamily == remote.TransportAddress.AddressFamily
							&& (local.candidateType == CandidateType.RELAYED) == (remote.candidateType == CandidateType.RELAYED))
							candidatePairs.Add(new CandidatePair(local, remote, this));
				Sort();
				var foundations = new HashSet<string>();
				foreach(var pair in candidatePairs)
					pair.state = foundations.Add(pair.Foundation) ? CandidatePair.State.WAITING : CandidatePair.State.FROZEN;
			}
		}

		// One check a call: a triggered one first, else the best waiting pair, else the best frozen
		// one (6.1.4.2). When every pair failed the controlling side gives up; the controlled side
		// waits for its peer's checks.
		public void PerformNextConnectivityCheck()
		{
			CandidatePair pair;
			lock(candidatePairs)
			{
				pair = triggeredChecks.Count > 0 ? triggeredChecks.Dequeue()
					: candidatePairs.FirstOrDefault(p => p.state == CandidatePair.State.WAITING) ?? candidatePairs.FirstOrDefault(p => p.state == CandidatePair.State.FROZEN);
				if(pair == null)
				{
					if(!isControlling || candidatePairs.Any(p => p.state != CandidatePair.State.FAILED))
						return;
					state = State.FAILED;
				}
				else
					pair.state = CandidatePair.State.IN_PROGRESS;
			}
			if(pair == null)
				controller.OnFailedToSelectCandidate(null);
			else
				SendCheck(pair, false);
		}

		// A Binding request signed with the peer's password (7.2.2): PRIORITY as a peer reflexive
		// candidate of this base, the role and tie-breaker, and USE-CANDIDATE to nominate.
		void SendCheck(CandidatePair pair, bool nominate)
		{
			Candidate local = pair.localCandidate;
			IPEndPoint remote = pair.remoteCandidate.transportEndPoint;
			var attributes = new List<Stun.Attribute> {
				new AttributeInt(AttributeType.Priority, (int)controller.CalculatePriority(CandidateType.PEER_REFLEXIVE, local.localPreference, local.componentID)),
				new AttributeLong(isControlling ? AttributeType.IceControlling : AttributeType.IceControlled, (long)tieBreaker)
			};
			if(nominate)
				attributes.Add(new Stun.Attribute(AttributeType.UseCandidate));
			var header = new MessageHeader(new MessageType(MessageClass.Request, MessageMethod.Bind), 0, null);
			Message.AddCredentials(new ShortTermCredentials(remoteUsernameFragment + ":" + localUsernameFragment, remotePassword), header, attributes);

			// A relayed candidate sends through its relay, which needs a permission for the peer.
			var turn = local.stunController.GetExtension<Turn.TurnExtension>();
			if(local.baseCandidate.candidateType == CandidateType.RELAYED && !turn.IsRelayedPeer(remote))
				turn.CreatePermission(remote);
			local.stunController.SendRequest(new Message(header, attributes), t => OnCheckResponse(pair, t, nominate), t => OnCheckFailed(pair, t, nominate), remote);
		}

		void OnCheckResponse(CandidatePair pair, Transaction<Message> transaction, bool nominate)
		{
			Message response = transaction.Response;
			if(response.MessageClass != MessageClass.SuccessResponse)
			{
				// 487: both sides had this role and the peer keeps it (7.2.5.1); check again in the other.
				if(response.GetErrorCode().errorCode != 487)
				{
					OnCheckFailed(pair, transaction, nominate);
					return;
				}
				lock(candidatePairs)
				{
					if((transaction.request.GetAttribute<AttributeLong>(AttributeType.IceControlling) != null) == isControlling)
						SwitchRole();
					pair.state = CandidatePair.State.WAITING;
				}
				return;
			}
			// The answer must come from where the check went (7.2.5.2.1).
			if(!pair.remoteCandidate.transportEndPoint.Equals(transaction.ResponseSource))
			{
				OnCheckFailed(pair, transaction, nominate);
				return;
			}

			IPEndPoint mapped = response.GetXORMappedAddress().IPEndPoint;
			CandidatePair valid;
			bool startNomination;
			lock(candidatePairs)
			{
				pair.state = CandidatePair.State.SUCCEEDED;
				foreach(var frozen in candidatePairs.Where(p => p.state == CandidatePair.State.FROZEN && p.Foundation == pair.Foundation))
					frozen.state = CandidatePair.State.WAITING;

				// The valid pair's local candidate has the mapped address: a new peer reflexive one
				// when no local candidate of this socket has it (7.2.5.3).
				Candidate local;
				lock(controller.localCandidatesLock)
				{
					local = controller.localCandidates.FirstOrDefault(c => c.transportEndPoint.Equals(mapped) && c.stunController == pair.localCandidate.stunController);
					if(local == null)
					{
						local = Candidate.CreatePeerReflexiveCandidateFromResponse(controller, pair.localCandidate, mapped);
						controller.localCandidates.Add(local);
					}
				}
				valid = candidatePairs.FirstOrDefault(p => p.localCandidate == local && p.remoteCandidate == pair.remoteCandidate);
				if(valid == null)
				{
					valid = new CandidatePair(local, pair.remoteCandidate, this);
					candidatePairs.Add(valid);
					Sort();
				}
				valid.state = CandidatePair.State.SUCCEEDED;
				// The controlling side nominates the first valid pair (8.1.1).
				startNomination = isControlling && !nominate && !nominating;
				nominating |= startNomination;
			}

			if(nominate || !isControlling && (valid.isPreNominated || pair.isPreNominated))
				Select(valid);
			else if(startNomination)
				SendCheck(valid, true);
		}

		void OnCheckFailed(CandidatePair pair, Transaction<Message> transaction, bool nominate)
		{
			lock(candidatePairs)
			{
				pair.state = CandidatePair.State.FAILED;
				if(nominate)
					state = State.FAILED;
			}
			if(nominate)
				controller.OnFailedToSelectCandidate(transaction);
		}

		// An incoming check (7.3.1), authenticated with this session's password. Before the
		// offer and answer are through it is only answered; after, its pair gets a triggered check
		// and, on the controlled side, the nomination it carries. True when it was answered or
		// dropped here.
		public bool OnReceivedIncomingConnectivityCheck(Stun.Controller stunController, Message request, IPEndPoint source, IPEndPoint receivedAt)
		{
			var view = new BufferView();
			request.Serialize(view);
			var bytes = new byte[view.Length];
			view.CopyToArray(bytes, 0, -1);
			if(!stunController.ValidateMessage(request, bytes))
			{
				Logger.Log("Dropped a check from " + source + " that failed authentication", Logger.Level.Warn);
				return true;
			}

			// Role conflict (7.3.1.1): the higher tie-breaker controls; 487 tells the peer to switch.
			var controlling = request.GetAttribute<AttributeLong>(AttributeType.IceControlling);
			var controlled = request.GetAttribute<AttributeLong>(AttributeType.IceControlled);
			var conflicting = isControlling ? controlling : controlled;
			if(conflicting != null)
			{
				bool keepRole = isControlling ? tieBreaker >= (ulong)conflicting.value : tieBreaker < (ulong)conflicting.value;
				if(keepRole)
				{
					stunController.SendErrorResponse(MessageMethod.Bind, 487, "Role Conflict", source, request.TransactionID);
					return true;
				}
				SwitchRole();
			}

			if(state != State.RUNNING && state != State.COMPLETED)
				return false;

			var priority = request.GetAttribute<AttributeInt>(AttributeType.Priority);
			bool useCandidate = request.GetAttribute<Stun.Attribute>(AttributeType.UseCandidate) != null;
			var turn = stunController.GetExtension<Turn.TurnExtension>();
			// The local candidate is the one the answer leaves from.
			CandidateType localType = turn != null && turn.IsRelayedPeer(source) ? CandidateType.RELAYED : CandidateType.HOST;
			CandidatePair nominated = null;
			lock(candidatePairs)
			{
				Candidate local;
				lock(controller.localCandidatesLock)
					local = controller.localCandidates.FirstOrDefault(c => c.stunController == stunController && c.candidateType == localType);
				if(local == null)
					return false;
				// A source that is no remote candidate is a new peer reflexive one (7.3.1.3).
				Candidate remote = remoteCandidates.FirstOrDefault(c => c.transportEndPoint.Equals(source));
				if(remote == null)
				{
					remote = Candidate.CreatePeerReflexiveCandidateFromRequest(controller, stunController, source, priority == null ? 0 : (uint)priority.value);
					remoteCandidates.Add(remote);
				}
				var pair = candidatePairs.FirstOrDefault(p => p.localCandidate == local && p.remoteCandidate == remote);
				if(pair == null)
				{
					pair = new CandidatePair(local, remote, this);
					candidatePairs.Add(pair);
					Sort();
				}

				// Nominated now if its check already succeeded, else once the triggered one does (7.3.1.5).
				if(useCandidate && !isControlling)
				{
					if(pair.state == CandidatePair.State.SUCCEEDED)
						nominated = pair;
					else
						pair.isPreNominated = true;
				}
				if(pair.state != CandidatePair.State.SUCCEEDED && pair.state != CandidatePair.State.IN_PROGRESS && !triggeredChecks.Contains(pair))
				{
					pair.state = CandidatePair.State.WAITING;
					triggeredChecks.Enqueue(pair);
				}
			}
			if(nominated != null)
				Select(nominated);
			return false;
		}

		// Reports the selected pair once, through the controller's action queue.
		void Select(CandidatePair pair)
		{
			List<CandidatePair> pairs;
			lock(candidatePairs)
			{
				if(state == State.COMPLETED)
					return;
				state = State.COMPLETED;
				pair.isNominated = true;
				pairs = candidatePairs.ToList();
			}
			controller.actionQueue.CreateActionWrapper(controller.onCandidatePairSelected)(pair, pairs);
		}

		void SwitchRole()
		{
			lock(candidatePairs)
			{
				isControlling = !isControlling;
				Sort();
			}
		}

		void Sort()
		{
			candidatePairs.Sort((a, b) => b.Priority.CompareTo(a.Priority));
		}
	}
}
