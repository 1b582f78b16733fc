/*
 * Runs the local side of an ICE exchange over TURN: it binds one UDP socket per local address,
 * asks the relay for an allocation on each, and collects host, server-reflexive and relayed
 * candidates into localCandidates under localCandidatesLock. When gathering ends, it picks a
 * primary candidate and calls afterGatheringLocalCandidates. StartAsHost uses that call to publish
 * the relayed address, and StartAsClient uses it to send an SDP offer to the host. HandleOffer
 * receives SDP offers and answers through each socket's SDP extension, records the remote
 * candidates in a Session and starts a 20 ms timer that runs connectivity checks. Update must be
 * called regularly, because it pumps the SDP extension and the action queue that the public
 * callbacks are wrapped with.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Timers;
using DraraNor.Stun;
using DraraNor.Turn;
using DraraNor.Sdp;
using Message = DraraNor.Stun.Message;

namespace DraraNor.Ice
{
	/// <summary>
	/// Candidate lists and socket controllers are written by the caller's thread, the gathering
	/// thread and STUN callbacks, so each shared list has its own lock object.
	/// </summary>
	public class Controller : IDisposable
	{
		public static RNGCryptoServiceProvider RNG = new RNGCryptoServiceProvider();
		
		public Candidate defaultLocalCandidate;
		public Guid PeerGUID = Guid.NewGuid();
		/// <summary>
		/// The STUN controller whose socket carries SDP. The host sets it to the relayed
		/// candidate's controller and the client to the primary candidate's controller.
		/// </summary>
		public Stun.Controller sdpStunController;

		/// <summary>
		/// Host candidates only, one per bound socket, filled by GatherHostCandidates without a
		/// lock. The gathering thread indexes this list in parallel with its array of allocation
		/// events.
		/// </summary>
		public List<Candidate> localHostCandidates = new List<Candidate>();
		public object localCandidatesLock = new object();
		/// <summary>
		/// Every local candidate of every type, guarded by localCandidatesLock.
		/// EliminateRedundantCandidates replaces this list with a new instance, so never keep a
		/// reference to it.
		/// </summary>
		public List<Candidate> localCandidates = new List<Candidate>();

		public object candidateStunControllersLock = new object();
		/// <summary>
		/// One STUN controller per host socket. Relayed and server-reflexive candidates share their
		/// host's controller, so disposing these closes every candidate.
		/// </summary>
		public readonly List<Stun.Controller> candidateStunControllers = new List<Stun.Controller>();

		/// <summary>
		/// Transport endpoint of the primary candidate. ConstructSDPOffer advertises it as the
		/// media address and port.
		/// </summary>
		public IPEndPoint sipRelayEndPoint;
		/// <summary>
		/// Client side only: the relayed address published by the host, which the client's offer
		/// and session target.
		/// </summary>
		public IPEndPoint hostRelayEndPoint;
		public string relayUsername;
		public string relayPassword;
		public string relayOrigin;
		
		/// <summary>
		/// Picked in the constructor; stays null unless all four relay arguments were supplied.
		/// </summary>
		public IPEndPoint relayServerEndPoint;
		public SessionList sessions = new SessionList();
		
		public bool forceRelayOnly = false;
		public bool useSimpleAddressGathering = false;
		// When set, the only host addresses gathered.
		public IPAddress[] hostAddresses;

		Random random = new Random();
		IPPrecedenceTable prefixPrecedenceTable = new IPPrecedenceTable();
		/// <summary>
		/// Type preferences for CalculatePriority. Host ranks highest and relayed lowest, and the
		/// exclusive server-reflexive type (105) ranks above the plain one (100).
		/// </summary>
		Dictionary<CandidateType, int> candidateTypePreferences = new Dictionary<CandidateType, int>() { 
            { CandidateType.HOST, 126 }, { CandidateType.PEER_REFLEXIVE, 110 },{ CandidateType.SERVER_REFLEXIVE, 100 }, { CandidateType.SERVER_REFLEXIVE_EXCLUSIVE, 105 }, { CandidateType.RELAYED, 0 }
        };
		
		public ActionQueue actionQueue = new ActionQueue();
				
		Candidate primaryCandidate;
		GatheringState gatheringState = GatheringState.NOT_STARTED;
		/// <summary>
		/// Started by the first offer that HandleOffer processes, and disposed when every
		/// allocation is lost or the controller is disposed.
		/// </summary>
		readonly System.Timers.Timer connectivityCheckTimer;
		public IPEndPoint sendOfferToThisAddressAfterGatheringLocalCandidates = null;
		public Action<CandidatePair, List<CandidatePair>> onCandidatePairSelected;

		private Action<string> onFatalError;
		private Action onOfferFailed;
		/// <summary>
		/// Set by StartAsHost or StartAsClient and called once gathering is done, with the primary
		/// candidate, which may be null.
		/// </summary>
		private Action<Candidate> afterGatheringLocalCandidates;
		
		public int controllerID;

		/// <summary>
		/// Missing relay settings are only logged, so construction still succeeds with
		/// relayServerEndPoint left null. Name resolution errors from Dns.GetHostAddresses
		/// propagate to the caller.
		/// </summary>
		public Controller(string relayServerAddress, ushort relayServerPort, string relayUser, string relayPassword, string relayOrigin, Action onOfferFailed = null, Action<string> onFatalError = null)
        {
			relayUsername = relayUser;
			this.relayPassword = relayPassword;
			this.relayOrigin = relayOrigin;
			// Both error callbacks are stored in their wrapped form, so every later invocation
			// goes through the action queue's wrapper.
			this.onFatalError = actionQueue.CreateActionWrapper(onFatalError);
			this.onOfferFailed = actionQueue.CreateActionWrapper(onOfferFailed);

			if(relayUser != null && relayPassword != null && relayServerPort != 0 && relayServerAddress != null)
			{
				IPAddress[] resolvedRelayServerAddresses = Dns.GetHostAddresses(relayServerAddress);
				// choose one at random (loadbalancing).
				int index = random.Next(0, resolvedRelayServerAddresses.Length);
                IPAddress relayServerIP = resolvedRelayServerAddresses[index];
				relayServerEndPoint = new IPEndPoint(relayServerIP, relayServerPort);
			}
			else
			{
				Logger.Log("Missing credentials", Logger.Level.Fatal);
			}

			// System.Timers.Timer raises Elapsed on thread-pool threads, so NextConnectivityCheck
			// runs concurrently with the rest of this class.
			connectivityCheckTimer = new System.Timers.Timer(20);
			connectivityCheckTimer.Elapsed += new ElapsedEventHandler(NextConnectivityCheck);
			// Random.Next excludes its upper bound, so the ID falls in 1111..9998.
			controllerID = random.Next(1111, 9999);
		}
		
		/// <summary>
		/// Meant to be polled from the owner's thread. The SDP extension is only pumped once
		/// sdpStunController has been set after gathering.
		/// </summary>
		public void Update()
		{
			if(sdpStunController != null )
			{
				sdpStunController.GetExtension<SDPExtension>().Update();
			}

			if(actionQueue != null)
				actionQueue.Update();
		}

		public void OnFailedToSelectCandidate(Transaction<Message> transaction)
		{
			Logger.Log("Candidate selection failed..that's not good", Logger.Level.Fatal);
			onOfferFailed.Invoke();
        }

		/// <summary>
		/// The ready callback is wrapped before being captured. Host candidates are gathered
		/// synchronously here, while relay allocation continues on a background thread.
		/// </summary>
		public void StartAsHost(Action<string, ushort> onReadyForMatchmaking = null, Action<CandidatePair, List<CandidatePair>> onCandidatePairSelected = null)
		{
			Action<string, ushort> safeOnReadyForMatchmaking = actionQueue.CreateActionWrapper(onReadyForMatchmaking);
			afterGatheringLocalCandidates = relayCandidate => OnGatheredCandidatesForHost(relayCandidate, safeOnReadyForMatchmaking);
			GatherLocalCandidates();
			this.onCandidatePairSelected = onCandidatePairSelected;
		}

		/// <summary>
		/// Handles every gathering state. Not started means gathering begins now. Done means the
		/// primary candidate from the earlier run is reused immediately. While gathering is in
		/// progress, nothing happens here; the replaced afterGatheringLocalCandidates delegate
		/// fires when gathering ends.
		/// </summary>
		public void StartAsClient(IPEndPoint relayEndPoint, Action<CandidatePair, List<CandidatePair>> onCandidatePairSelected)
		{
			this.onCandidatePairSelected = onCandidatePairSelected;

			hostRelayEndPoint = relayEndPoint;
            afterGatheringLocalCandidates = primaryCandidate => OnGatheredCandidatesForClient(primaryCandidate);

			if(gatheringState == GatheringState.NOT_STARTED)
			{
				GatherLocalCandidates();
			}
			else if(gatheringState == GatheringState.DONE)
			{
				OnGatheredCandidatesForClient(this.primaryCandidate);
			}
			else
			{
				// defer
			}
		}

		public void EndSession(IPEndPoint sessionEndPoint)
		{
		    sessions.RemoveSession(sessionEndPoint);
		}

		/// <summary>
		/// A null relayCandidate, meaning no usable candidate was found, raises an exception inside
		/// the try, and that is reported through onFatalError.
		/// </summary>
		void OnGatheredCandidatesForHost(Candidate relayCandidate, Action<string, ushort> onReadyForMatchmaking = null)
		{
			try
			{
				this.sdpStunController = relayCandidate.stunController;
                sipRelayEndPoint = relayCandidate.transportEndPoint;
				// Clients' offers come from relayed addresses on the relay's own host.
				sdpStunController.GetExtension<TurnExtension>().CreatePermission(new IPEndPoint(sipRelayEndPoint.Address, 0));

				// The matchmaking callback receives the relayed address and port as text and a
				// number, which clients later pass to StartAsClient as hostRelayEndPoint.
				if(onReadyForMatchmaking != null) 
                    onReadyForMatchmaking.Invoke(relayCandidate.TransportAddress.ToString(), relayCandidate.TransportPort);
			}
		    catch (Exception ex)
		    {
                Logger.Log(ex.ToString());
                if (onFatalError != null) onFatalError("Failed to publish the relayed address: " + ex.Message);
		    }
		}
		
		/// <summary>
		/// The client is the controlling side. Its new session's credentials go to every local STUN
		/// controller before the offer is sent, so that checks and answers arriving right after the
		/// send can already be matched.
		/// </summary>
		void OnGatheredCandidatesForClient(Candidate primaryCandidate)
		{
            try
            {
                var newSession = AddSession(hostRelayEndPoint, true);
                var credentials = new IceCredentials(newSession.localUsernameFragment, newSession.localPassword);
                lock (localCandidatesLock)
                    foreach (var candidate in localCandidates)
                    {
                        candidate.stunController.AddLocalCredentials(credentials);
                    }

                sdpStunController = primaryCandidate.stunController;
                sipRelayEndPoint = primaryCandidate.transportEndPoint;

                // onOfferFailed is the wrapped callback stored by the constructor.
                newSession.SendInitialOffer(onOfferFailed);
               }
            catch (Exception ex)
            {
                Logger.Log(ex.Message + "\n" + ex.StackTrace);
                if (onFatalError != null) onFatalError("Failed to send the offer: " + ex.Message);
            }
        }

		Session AddSession(IPEndPoint remoteEndPoint, bool isControlling)
		{
			var session = new Session(this);
			session.isControlling = isControlling;

			sessions.AddSession(session, remoteEndPoint);

			return session;
		}

		/// <summary>
		/// Host gathering must finish first, because the relay thread reads localHostCandidates and
		/// sizes its event array from that list's count.
		/// </summary>
		public void GatherLocalCandidates()
		{
			GatherHostCandidates();
			GatherReflexiveAndRelayCandidates();
		}
		
		/// <summary>
		/// Addresses come from one of three sources, in this order: an explicit hostAddresses list,
		/// the DNS entry for the machine name, or the up network interfaces.
		/// </summary>
		public void GatherHostCandidates()
		{
			gatheringState = GatheringState.GATHERING_HOST_CANDIDATES;
			if(hostAddresses != null)
			{
				foreach(IPAddress address in hostAddresses)
					AddHostCandidate(address);
			}
			else if(useSimpleAddressGathering)
			{
				// naive method, resulting in a list that often contains many useless candidates, which means we will have to do a lot of address pair checks.
				IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
				foreach( IPAddress address in host.AddressList )
				{
					AddHostCandidate(address);
				}
			}
			else
			{
				NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
				foreach( NetworkInterface interf in networkInterfaces )
				{
					// Interfaces that are down are skipped, as are those without IP properties or
					// whose unicast list cannot be read.
					if(interf.OperationalStatus != OperationalStatus.Up)
					{
						continue;
					}
					IPInterfaceProperties interfaceProperties = interf.GetIPProperties();
                    if (interfaceProperties == null)
                    {
                        continue;
                    }
                    UnicastIPAddressInformationCollection unicastAddresses = null;
                    try
                    {
                        unicastAddresses = interfaceProperties.UnicastAddresses;
                    }
                    catch(Exception)
                    {
                    }

                    if (unicastAddresses == null)
                        continue;

					foreach(UnicastIPAddressInformation unicastAddress in unicastAddresses)
					{
						try
						{
							// Only settled, permanent addresses are kept; tentative, duplicate or
							// transient ones are skipped. When the platform cannot report these
							// properties, the address is kept.
							if(unicastAddress.DuplicateAddressDetectionState != DuplicateAddressDetectionState.Preferred || unicastAddress.IsTransient)
							{
								continue;
							}
						}
                        catch (Exception e) when (e is NotImplementedException || e is PlatformNotSupportedException)
                        {
                            // OS does not support unicast properties.
                        }
						
						// force the local network card to be the same family as the relay.
						if(relayServerEndPoint.AddressFamily != AddressFamily.InterNetworkV6 && unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6)
						{
							continue;
						}
						
						AddHostCandidate(unicastAddress.Address);
					}
				}
			}
			
			foreach(var candidate in localHostCandidates)
			{
				Logger.Log("Found host candidate: " + candidate.ToString(), Logger.Level.Developer);
			}
		}
		
		/// <summary>
		/// Binds a UDP socket to the address on an OS-chosen port, then wraps it in a STUN
		/// controller with TURN, ICE and SDP extensions. SDP messages received on the socket go to
		/// HandleOffer.
		/// </summary>
		void AddHostCandidate(IPAddress address)
		{
			Socket socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
			int tries = 0;
			bool success = false;
			// The post-increment allows at most 10 bind attempts. Only AddressAlreadyInUse leads
			// to a retry; any other socket error closes the socket and drops the address.
			while(tries++ < 10 && !success)
			{
				try
				{
					socket.Bind(new IPEndPoint(address, 0));
					success = true;
				}
				catch(SocketException ex)
				{
					// port already in use. try again to get a more random port number.
					if (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
					{
						success = false;
					}
					else
					{
						Logger.Log("Fatal socket error: " + ex.SocketErrorCode + "\n" + ex.StackTrace, Logger.Level.Fatal);
						socket.Close();
						return;
					}
				}
			}
			if(!success)
			{
				Logger.Log("Failed to bind socket", Logger.Level.Fatal);
				socket.Close();
				return;
			}
			
			var sc = new ControllerConfig(relayServerEndPoint, relayUsername, relayPassword);
			// Each request to the relay is retransmitted at most 3 times.
			sc.maxRetransmissionCount = 3;
			sc.origin = relayOrigin;

			var newStunController = new Stun.Controller(sc, socket, onFatalError);
			var turnMessageExtension = new TurnExtension();
            turnMessageExtension.handleChannelData = true;
			newStunController.AddExtension(turnMessageExtension);
			newStunController.AddExtension(new IceExtension(this));
			newStunController.AddExtension(new SDPExtension(HandleOffer));

			// The relay's long-term credentials are attached only when a relay endpoint exists, so
			// without one the socket yields a host candidate only.
			if(relayServerEndPoint != null && relayUsername != null && relayPassword != null)
			{
				var relayCredentials = new LongTermCredentials(relayUsername, relayPassword);
				newStunController.AddRemoteCredentials(relayCredentials, relayServerEndPoint);
			}
			
			var hostCandidate = Candidate.CreateHostCandidate(this, address, newStunController);
			localHostCandidates.Add(hostCandidate);
			lock(localCandidatesLock)
                localCandidates.Add(hostCandidate);

			lock(candidateStunControllersLock)
                candidateStunControllers.Add(newStunController);
        }
		
		/// <summary>
		/// Runs on its own thread. It sends one TURN Allocate request per host socket, then blocks
		/// until each request has either succeeded or failed before it finishes gathering.
		/// </summary>
		public void GatherReflexiveAndRelayCandidates()
		{
			gatheringState = GatheringState.GATHERING_REFLEXIVE_AND_RELAY_CANDIDATES;

			new Thread(() =>
			{
				try
				{
					// One event per host candidate, at the same index. Each event is set by
					// whichever callback, success or error, fires for that candidate's allocation.
					ManualResetEvent[] allocationEvents = new ManualResetEvent[localHostCandidates.Count];
					List<Candidate> failedAllocationCandidates = new List<Candidate>();

					// if there are no candidates at all. this is bad.
					if (localHostCandidates.Count == 0)
					{
						OnDoneGatheringLocalCandidates();
						return;
					}

					if (relayServerEndPoint != null)
					{
						{

							for(int i=0; i < localHostCandidates.Count; i++)
							{
								Candidate hostCandidate = localHostCandidates[i];
							    ManualResetEvent finishedEvent = new ManualResetEvent(false);
							    allocationEvents[i] = finishedEvent;

							    TurnExtension turnExtension = hostCandidate.stunController.GetExtension<TurnExtension>();
								turnExtension.SendAllocateRequest( 
                                    message =>
                                    {
                                        OnAllocateSuccess(hostCandidate, message);
                                        try
                                        {
                                            // The events are closed after WaitAll returns, so a
                                            // Set that comes after closing throws
                                            // ObjectDisposedException, which is ignored.
                                            finishedEvent.Set();
                                        }
                                        catch (ObjectDisposedException)
                                        {
                                            //too fast finish
                                        }
                                    },
                                    message =>
                                        {
                                            // if error, like exceeded credit limit,
                                            if (message != null)
                                            {
                                                var errorCode = message.GetErrorCode();
                                                if (errorCode != null)
                                                {
                                                    // if total ccu exceeded
                                                    if (errorCode.errorCode == 403)
                                                    {
                                                        // An error code of 403 on the allocation is reported
                                                        // as the relay's concurrent-user limit. The
                                                        // candidate still counts as failed.
                                                        if (onFatalError != null) onFatalError("Exceeded CCU Limit.");
                                                    }
                                                }
                                            }

											// Each candidate is counted at most once, so the count
											// comparison after WaitAll matches distinct failed
											// sockets.
											if(!failedAllocationCandidates.Contains(hostCandidate))
											{
												failedAllocationCandidates.Add(hostCandidate);
											}
                                            try
                                            {
                                                finishedEvent.Set();
                                            }
                                            catch (ObjectDisposedException)
                                            {
                                                //too fast finish
                                            }
                                        },
                                    message => OnAllocationLost(hostCandidate, message),
                                    PeerGUID.ToByteArray()
                                );
						        // Sending requests 20 ms apart spreads them out; with 3 host
						        // sockets, the last request goes out about 40 ms after the first.
						        Thread.Sleep(20);
							}
						
						    WaitHandle.WaitAll(allocationEvents);
							foreach(var e in allocationEvents)
							{
								e.Close();
							}
							allocationEvents = null;

							// if we have any allocated candidates that we can use (only removes local candidates used for TURN allocations that failed..)
							if ( failedAllocationCandidates.Count == 0 )
							{
								OnDoneGatheringLocalCandidates();
								return;
							}
							else if(failedAllocationCandidates.Count == localHostCandidates.Count)
							{
								// Every allocation failed, so everything is torn down and
								// afterGatheringLocalCandidates is never called.
								OnAllAllocationsLost(true);
								return;
							}
						}
					}
					else
					{
						// Without a relay, gathering finishes with host candidates only.
						failedAllocationCandidates = new List<Candidate>(localHostCandidates);
					}

					OnDoneGatheringLocalCandidates();
				}
				catch (ThreadAbortException)
				{
				}
				catch(Exception ex)
				{
					Logger.Log(ex.Message + "\n" + ex.StackTrace);
				}
			}).Start();
		}
		
		/// <summary>
		/// Removes only the relayed candidates of the socket that lost its allocation;
		/// server-reflexive candidates stay. If no relayed candidate remains on any socket,
		/// everything is torn down.
		/// </summary>
		void OnAllocationLost(Candidate hostCandidate, Message message)
		{
			Logger.Log("Lost an allocation: " + (hostCandidate.TransportAddress != null ? hostCandidate.TransportAddress.ToString() : ""), Logger.Level.Warn);

            var hasOtherRelayCandidatesLeft = false;
			lock(localCandidatesLock)
			{
				localCandidates.RemoveAll(c => c.candidateType == CandidateType.RELAYED && ReferenceEquals(c.stunController, hostCandidate.stunController));
			
				foreach(var localCandidate in localCandidates)
				{
					if( localCandidate.candidateType == CandidateType.RELAYED )
                        hasOtherRelayCandidatesLeft = true;
                }

			}
			
			if( !hasOtherRelayCandidatesLeft )
			{
			    OnAllAllocationsLost();
			}
		}
		
		/// <summary>
		/// Disposes every socket controller and the check timer, and empties localCandidates. The
		/// error text tells a failure during first gathering apart from a later loss.
		/// </summary>
		public void OnAllAllocationsLost(bool wasInitialConnection = false)
		{
			lock(candidateStunControllersLock)
			{
				foreach(var controller in candidateStunControllers)
					controller.Dispose();
				candidateStunControllers.Clear();
			}

			connectivityCheckTimer.Dispose();

			lock(localCandidatesLock)
				if(localCandidates != null) localCandidates.Clear();
			
            if (onFatalError != null)
            {
                if (wasInitialConnection)
                {
                    onFatalError("Failed to connect to relay server");
                }
                else
                {
                    onFatalError("Lost connection to relay server");
                }
            }
        }
		
		/// <summary>
		/// A successful Allocate response yields two candidates. The XOR-mapped address becomes a
		/// server-reflexive candidate whose related endpoint is the host base. The XOR-relayed
		/// address becomes a relayed candidate on the same STUN controller, whose related endpoint
		/// is the mapped address.
		/// </summary>
		public void OnAllocateSuccess(Candidate hostCandidate, Message response)
		{
			var xorMapped = response.GetXORMappedAddress();

			var srflxCandidate = Candidate.CreateServerReflexiveCandidate(this, hostCandidate, xorMapped.IPEndPoint);
					
			srflxCandidate.relatedEndPoint = hostCandidate.baseEndPoint;

			var xorRelayAddress = response.GetAttribute<AttributeXORMappedAddress>(Turn.AttributeType.XORRelayedAddress);

            // the relay address is assumed to be the same as the local one because the relay's LAN address is unknown here.
            var relayedCandidate = Candidate.CreateRelayedCandidate(this, hostCandidate.stunController, hostCandidate.baseEndPoint.Address, xorRelayAddress.IPEndPoint);
					
			relayedCandidate.relatedEndPoint = xorMapped.IPEndPoint;

			lock(localCandidatesLock)
			{
			    localCandidates.Add(relayedCandidate);
				localCandidates.Add(srflxCandidate);
			}
		}
		
		/// <summary>
		/// Like OnAllocateSuccess, but a plain Binding response yields only the server-reflexive
		/// candidate.
		/// </summary>
		public void OnBindSuccess(Candidate hostCandidate, Message response)
		{
			var xorMapped = response.GetXORMappedAddress();

			var srflxCandidate = Candidate.CreateServerReflexiveCandidate(this, hostCandidate, xorMapped.IPEndPoint);
			srflxCandidate.relatedEndPoint = hostCandidate.baseEndPoint;
			
			lock(localCandidatesLock)
				localCandidates.Add(srflxCandidate);
		}
		
		void OnDoneGatheringLocalCandidates()
		{

			// Runs on whichever thread finished gathering, under localCandidatesLock, as the
			// allocation and bind callbacks that change the list take it too.
			lock(localCandidatesLock)
			{
				// Duplicates must go before a default is chosen, or the default might be a
				// candidate that is then removed.
				EliminateRedundantCandidates();

				SelectDefaultCandidate();
			}
			
			lock(localCandidatesLock)
			{
				foreach(var candidate in localCandidates)
				{
					Logger.Log("Found candidate: " + candidate.ToString(), Logger.Level.Developer);
				}

                // The primary candidate is the first relayed candidate, then the first
                // server-reflexive one. Unlike SelectDefaultCandidate, it never falls back to a
                // host candidate, so it can be null.
                var relayedCandidates = localCandidates.Where(c => c.candidateType == CandidateType.RELAYED);
				primaryCandidate = relayedCandidates.FirstOrDefault();
				// if no relayed candidates, use a srflx candidate instead
				if (primaryCandidate == null)
				{
                    var srflxCandidates = localCandidates.Where(c => c.candidateType == CandidateType.SERVER_REFLEXIVE);
				    primaryCandidate = srflxCandidates.FirstOrDefault();
                }
				
				if(primaryCandidate == null)
				{
					Logger.Log("No primary candidate", Logger.Level.Fatal);
				}
			}
			
			// The state is set before the callback runs, so a StartAsClient call made from inside
			// the callback takes the DONE branch.
			gatheringState = GatheringState.DONE;

            if(afterGatheringLocalCandidates != null)
			    afterGatheringLocalCandidates(primaryCandidate);
        }

		/// <summary>
		/// The origin address is the SDP socket's local address. The connection address and port
		/// come from sipRelayEndPoint, with one candidate attribute per local candidate. If
		/// building fails, the error is logged and an empty string is returned.
		/// </summary>
		public string ConstructSDPOffer(Session session, bool isRelay = false)
		{
			string message = "";

			try
			{
				IPAddress address = sipRelayEndPoint.Address;
				ushort port = (ushort)sipRelayEndPoint.Port;

				if(isRelay)
				{
					address = sipRelayEndPoint.Address;
					port = (ushort)sipRelayEndPoint.Port;
				}

				var sdpMessage = new SdpMessage(sdpStunController.localEndPoint.Address, address);
				sdpMessage.AddAttribute("ice-pwd", session.localPassword);
				sdpMessage.AddAttribute("ice-ufrag", session.localUsernameFragment);
				
				var sdpMedia = new SdpMedia(port);
				lock(localCandidatesLock)
					for (int i = 0; i < localCandidates.Count; i++)
					{
						sdpMedia.AddAttribute("candidate", localCandidates[i].Serialize());
					}
				sdpMessage.AddMedia(sdpMedia);
				
				message = sdpMessage.Serialize(session);
			}
			catch(Exception e)
			{
				Logger.Log("Failed to construct sdp offer: " + e.Message + "\n" + e.StackTrace, Logger.Level.Fatal);
			}
			
			return message;
		}

		/// <summary>
		/// Sessions are keyed by the sender's default media address and the first media line's
		/// default port. An Invite for a known session is answered again without touching its
		/// candidates. Any other message first creates a non-controlling session and sends it an
		/// answer if needed, then takes in the remote credentials and candidates and starts the
		/// checks.
		/// </summary>
		internal void HandleOffer(Sdp.Message message, IPEndPoint source)
		{
			var sdpMessage = new SdpMessage(message.payload);

			var endPoint = new IPEndPoint(sdpMessage.defaultMediaAddress, (int)sdpMessage.media[0].defaultPort);
			Session session = sessions.GetSessionByEndPoint(endPoint);
			
			if(session != null && message.requestMethod == "Invite")
			{
				string sdp = ConstructSDPOffer(session, true);
				var ep = new IPEndPoint(sdpMessage.defaultMediaAddress, (int)sdpMessage.media[0].defaultPort);
				sdpStunController.GetExtension<SDPExtension>().SendAnswer(ep, sdp, message.sdpTransactionID);
			}
			else
			{
				// A new session's credentials must reach every local STUN controller before the
				// answer goes out, so that incoming checks can be authenticated.
				if(session == null)
				{
					session = AddSession(endPoint, false);
					var creds = new IceCredentials(session.localUsernameFragment, session.localPassword);
					lock(localCandidatesLock)
					{
						foreach(var candidate in localCandidates)
						{
							candidate.stunController.AddLocalCredentials(creds);
						}
					}


                    string sdp = ConstructSDPOffer(session, true);
					var ep = new IPEndPoint(sdpMessage.defaultMediaAddress, (int)sdpMessage.media[0].defaultPort);
					sdpStunController.GetExtension<SDPExtension>().SendAnswer(ep, sdp, message.sdpTransactionID);
				}
				
				session.remoteUsernameFragment = sdpMessage.attributes["ice-ufrag"];
				session.remotePassword = sdpMessage.attributes["ice-pwd"];
				
				foreach( var sdpMedia in sdpMessage.media )
				{
					foreach(string attributeString in sdpMedia.attributes["candidate"])
					{
						var remoteCandidate = new Candidate(this, attributeString);
						if(sdpMessage.defaultMediaAddress.Equals(remoteCandidate.TransportAddress)
						&& sdpMedia.defaultPort == remoteCandidate.TransportPort)
						{
							remoteCandidate.isDefault = true;
						}
						session.remoteCandidates.Add(remoteCandidate);
					}
				}
				
				session.BuildCandidatePairList();
				
				session.state = Session.State.RUNNING;
				// The timer is already disposed if every allocation was lost; starting it then
				// throws ObjectDisposedException, which is ignored.
				try
				{
	                connectivityCheckTimer.Start();
	            }
                catch (System.ObjectDisposedException)
                {
                }
			}
		}

		/// <summary>
		/// Each tick runs at most one check, for the session that GetNextActiveSession returns, and
		/// only while that session is RUNNING. Exceptions are logged so later ticks keep running.
		/// </summary>
		void NextConnectivityCheck(object sender, ElapsedEventArgs arg)
		{
		    try
		    {
                Session session = sessions.GetNextActiveSession();
                if (session == null || session.state != Session.State.RUNNING)
                {
                    return;
                }

                session.PerformNextConnectivityCheck();
		    }
		    catch (Exception ex)
		    {
		        Logger.Log(ex.Message + "\n" + ex.StackTrace, Logger.Level.Error);
		    }
		}

		/// <summary>
		/// The caller must hold localCandidatesLock. Two candidates are redundant when they share a
		/// transport endpoint and the same base candidate object, and the lower-priority one is
		/// dropped. For priorities 2113939710 and 1694498815, the second is dropped; on equal
		/// priority, the earlier one in the list goes.
		/// </summary>
		void EliminateRedundantCandidates()
		{
			List<Candidate> redundantCandidates = new List<Candidate>();
			for(int i=0; i<localCandidates.Count; i++)
			{
				Candidate x = localCandidates[i];
				
				for(int j=i+1; j<localCandidates.Count; j++)
				{
					Candidate y = localCandidates[j];
					
					if( x.transportEndPoint.Equals(y.transportEndPoint)
					&&  ReferenceEquals(x.baseCandidate, y.baseCandidate) )
					{
						if(x.priority > y.priority)
							redundantCandidates.Add(y);
						else
							redundantCandidates.Add(x);
					}
				}
			}
			
			redundantCandidates = redundantCandidates.Distinct().ToList();

			// delete redundants
			foreach(var redundant in redundantCandidates)
			{
			    // Removing a host candidate also closes its socket through its STUN controller and
			    // takes that controller out of the shared list.
			    if (redundant.candidateType == CandidateType.HOST)
			    {
                    redundant.stunController.Dispose();
                    lock (candidateStunControllersLock)
                        candidateStunControllers.Remove(redundant.stunController);
			    }
			}
			// Except removes the redundant candidates and also folds repeated references into one.
			// The list is replaced, not changed in place.
			localCandidates = localCandidates.Except(redundantCandidates).ToList();
		}
		
		/// <summary>
		/// Expects the caller to hold localCandidatesLock. The choice falls from the first relayed
		/// candidate to the first server-reflexive one, then to any first candidate. An empty list
		/// throws.
		/// </summary>
		public void SelectDefaultCandidate()
		{
			// select a default candidate, for now we select the first relayed candidate
			Candidate candidate = localCandidates.FirstOrDefault(c => c.candidateType == CandidateType.RELAYED);
			if(candidate != null)
			{
				defaultLocalCandidate = candidate;
				candidate.isDefault = true;
			}
			else
			{
				// no relayed, so we select a reflexive
				candidate = localCandidates.FirstOrDefault(c => c.candidateType == CandidateType.SERVER_REFLEXIVE);
				if(candidate != null)
				{
					defaultLocalCandidate = candidate;
					candidate.isDefault = true;
				}
				else
				{
					// no reflexive so we just pick a host
					candidate = localCandidates.FirstOrDefault();
					if(candidate != null)
					{
						defaultLocalCandidate = candidate;
						candidate.isDefault = true;
					}
					else
						throw new Exception("Could not select a default Candidate. Maybe there are no candidates?");
				}
			}
		}

		/// <summary>
		/// Priority = type preference × 2^24 + local preference × 2^8 + (255 − component). For a
		/// host candidate (126) with local preference 40 and component 1: 2113929216 + 10240 + 254
		/// = 2113939710.
		/// </summary>
		public uint CalculatePriority(CandidateType candidateType, uint localPreference, uint componentID)
		{
			return (uint)(16777216 * candidateTypePreferences[candidateType] + 256U * localPreference + (255U - componentID));
		}

		/// <summary>
		/// The preference comes from the prefix precedence table, so the address family and prefix
		/// decide where it falls among candidates of the same type.
		/// </summary>
		public ushort GetLocalPreference(IPAddress address)
		{
			return prefixPrecedenceTable.GetPrecedence(address);
		}
		
		public void Dispose()
		{
			// Frees the relayed addresses before closing their sockets.
			lock(localCandidatesLock)
				foreach(var candidate in localCandidates.Where(c => c.candidateType == CandidateType.RELAYED))
					candidate.stunController.GetExtension<TurnExtension>()?.RevokeAllocation();
			// Disposing the socket controllers only after revoking the allocations keeps those
			// sockets open long enough to send the revocations.
			lock(candidateStunControllersLock)
			{
				foreach(var controller in candidateStunControllers)
					controller.Dispose();
				candidateStunControllers.Clear();
			}

            connectivityCheckTimer.Dispose();
        }

        /// <summary>
        /// StartAsClient branches on this state to decide whether to gather, reuse the result or
        /// wait.
        /// </summary>
        enum GatheringState
		{
			NOT_STARTED,
			GATHERING_HOST_CANDIDATES,
			GATHERING_REFLEXIVE_AND_RELAY_CANDIDATES,
			DONE
		}
	}
}
