/*
 * Runs the ICE controller against the live TURN server named in TurnServer. Two controllers
 * connect through their relays, pick nominated pairs, exchange datagrams and free their relayed
 * ports, and an offer to a socket that never answers is resent and then reported as failed. The
 * SDP round trip, pair priorities and role conflicts are checked without a network. Controllers
 * advance only in Pump, and callbacks record the thread-static pumping flag to show they ran
 * inside Update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DraraNor.Ice;
using DraraNor.Sdp;
using DraraNor.Stun;
using Xunit;
using Controller = DraraNor.Ice.Controller;
using Message = DraraNor.Stun.Message;

public class IceTests
{
	const int Wait = 10000;

	// True while the test's own thread pumps the controllers.
	[ThreadStatic] static bool pumping;

	/// <summary>
	/// The error callback throws, so any error the controller reports fails the test where it is
	/// reported.
	/// </summary>
	static Controller Ice(Action onOfferFailed = null)
	{
		var ice = new Controller(TurnServer.Address.ToString(), (ushort)TurnServer.EndPoint.Port, TurnServer.User, TurnServer.Password, null, onOfferFailed, error => throw new Exception(error));
		ice.hostAddresses = new[] { TurnServer.Address };
		return ice;
	}

	// Calls Update until done; the callbacks run inside it.
	static async Task<T> Pump<T>(Task<T> done, params Controller[] controllers)
	{
		var clock = Stopwatch.StartNew();
		while (!done.IsCompleted && clock.ElapsedMilliseconds < Wait) {
			// Set only around the Update calls, and being thread-static it reads false on any
			// other thread, so a callback that records true ran inside Update here.
			pumping = true;
			foreach (var ice in controllers)
				ice.Update();
			pumping = false;
			await Task.Delay(5);
		}
		// After a time-out the task is still pending, so this 1 ms wait throws TimeoutException; a
		// finished task yields its result or rethrows its failure.
		return await done.WaitAsync(TimeSpan.FromMilliseconds(1));
	}

	/// <summary>
	/// Sends the text from the pair's local candidate to the remote candidate's endpoint, through
	/// the TURN extension's SendData when the local base is relayed, otherwise directly on the
	/// controller's socket.
	/// </summary>
	static void SendOver(CandidatePair pair, string text)
	{
		var bytes = Encoding.ASCII.GetBytes(text);
		var local = pair.localCandidate;
		if (local.baseCandidate.candidateType == CandidateType.RELAYED)
			local.stunController.GetExtension<DraraNor.Turn.TurnExtension>().SendData(bytes, 0, bytes.Length, pair.remoteCandidate.transportEndPoint);
		else
			local.stunController.SocketSend(bytes, 0, bytes.Length, pair.remoteCandidate.transportEndPoint);
	}

	/// <summary>
	/// Every candidate STUN controller's data handler completes one task with the text plus " from
	/// " and the sender; only the first datagram counts, since TrySetResult ignores later ones.
	/// </summary>
	static Task<string> Receive(Controller ice)
	{
		var heard = new TaskCompletionSource<string>();
		foreach (var controller in ice.candidateStunControllers)
			controller.config.multiplexedDataHandler = (data, source) => heard.TrySetResult(Encoding.ASCII.GetString(data.AsArray()) + " from " + source);
		return heard.Task;
	}

	// A freed relayed port is closed: the relay's host refuses datagrams to it.
	static async Task<bool> Freed(IPEndPoint relayed)
	{
		using var probe = new UdpClient();
		// A connected UDP socket reports an ICMP port-unreachable as a failed receive, so the
		// pending receive ends in ConnectionRefused once the port is closed.
		probe.Connect(relayed);
		var refused = probe.ReceiveAsync();
		// Up to 30 one-byte probes, 100 ms apart, about three seconds in all.
		for (int i = 0; i < 30 && !refused.IsCompleted; i++) {
			probe.Send(new byte[] { 1 }, 1);
			await Task.WhenAny(refused, Task.Delay(100));
		}
		// A receive still pending throws TimeoutException, and one that got a datagram throws
		// nothing; either makes ThrowsAsync fail the test.
		var e = await Assert.ThrowsAsync<SocketException>(() => refused.WaitAsync(TimeSpan.FromMilliseconds(1)));
		return e.SocketErrorCode == SocketError.ConnectionRefused;
	}

	[Fact]
	public async Task ClientConnectsToHostThroughTheRelays()
	{
		using var host = Ice();
		using var client = Ice();
		var published = new TaskCompletionSource<IPEndPoint>();
		var hostSelected = new TaskCompletionSource<CandidatePair>();
		var clientSelected = new TaskCompletionSource<CandidatePair>();
		var onMainThread = new List<bool>();
		host.StartAsHost((ip, port) => { onMainThread.Add(pumping); published.TrySetResult(new IPEndPoint(IPAddress.Parse(ip), port)); }, (pair, pairs) => { onMainThread.Add(pumping); hostSelected.TrySetResult(pair); });
		var hostRelayed = await Pump(published.Task, host);
		// The relayed port must fall within 49160 to 49200, the range this test expects the TURN
		// server to hand out.
		Assert.InRange(hostRelayed.Port, 49160, 49200);

		client.StartAsClient(hostRelayed, (pair, pairs) => { onMainThread.Add(pumping); clientSelected.TrySetResult(pair); });
		var clientPair = await Pump(clientSelected.Task, host, client);
		var hostPair = await Pump(hostSelected.Task, host, client);
		// One entry per callback call (published, host selected, client selected), each true; a
		// repeated callback or one run outside Update changes the list.
		Assert.Equal(new[] { true, true, true }, onMainThread);
		Assert.True(clientPair.isNominated && hostPair.isNominated);
		Assert.Equal(CandidatePair.State.SUCCEEDED, clientPair.state);
		// Each side's local endpoint must be the other side's remote one, so both chose the same
		// path.
		Assert.Equal(clientPair.localCandidate.transportEndPoint, hostPair.remoteCandidate.transportEndPoint);
		Assert.Equal(hostPair.localCandidate.transportEndPoint, clientPair.remoteCandidate.transportEndPoint);
		Assert.True(clientPair.session.isControlling && !hostPair.session.isControlling);
		// Every candidate, made here or read from the other side's offer, is component 1.
		Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { clientPair.localCandidate, clientPair.remoteCandidate, hostPair.localCandidate, hostPair.remoteCandidate }.Select(c => (int)c.componentID));

		// Handlers are set before anything is sent so the first datagram cannot be missed.
		var hostHeard = Receive(host);
		var clientHeard = Receive(client);
		SendOver(clientPair, "hello host");
		Assert.Equal("hello host from " + clientPair.localCandidate.transportEndPoint, await hostHeard.WaitAsync(TimeSpan.FromMilliseconds(Wait)));
		SendOver(hostPair, "hello client");
		Assert.Equal("hello client from " + hostPair.localCandidate.transportEndPoint, await clientHeard.WaitAsync(TimeSpan.FromMilliseconds(Wait)));

		var clientRelayed = client.sipRelayEndPoint;
		client.EndSession(hostRelayed);
		host.EndSession(clientRelayed);
		// With ?? the assertion passes only if neither side still finds its session by its local
		// username fragment.
		Assert.Null(host.sessions.GetSessionByUsername(hostPair.session.localUsernameFragment) ?? client.sessions.GetSessionByUsername(clientPair.session.localUsernameFragment));
		client.Dispose();
		host.Dispose();
		// Both relayed ports must refuse datagrams after Dispose, showing the allocations were
		// released.
		Assert.True(await Freed(hostRelayed) && await Freed(clientRelayed));
	}

	[Fact]
	public async Task UnansweredOfferIsResentThenFails()
	{
		using var silentHost = new UdpClient(new IPEndPoint(TurnServer.Address, 0));
		var failed = new TaskCompletionSource<bool>();
		using var client = Ice(() => failed.TrySetResult(pumping));
		client.StartAsClient((IPEndPoint)silentHost.Client.LocalEndPoint, (pair, pairs) => { });
		// The failure callback records pumping, so true means it ran inside Update.
		Assert.True(await Pump(failed.Task, client));

		// The first offer and one per retransmission (maxRetransmissionCount 3), through the relay.
		var offers = new List<UdpReceiveResult>();
		// Available counts datagrams already queued, so this drains them without waiting for more.
		while (silentHost.Available > 0)
			offers.Add(await silentHost.ReceiveAsync());
		Assert.Equal(4, offers.Count);
		Assert.All(offers, o => Assert.Equal(client.sipRelayEndPoint, o.RemoteEndPoint));
		// The first datagram parses as a message with method Invite whose payload is the SDP
		// offer.
		var offer = DraraNor.Sdp.Message.Parse(offers[0].Buffer, 0, offers[0].Buffer.Length);
		Assert.Equal("Invite", offer.requestMethod);
		// The offer's first media line gives the client's relayed port as its default port.
		Assert.Equal(client.sipRelayEndPoint.Port, new SdpMessage(offer.payload).media[0].defaultPort);
	}

	[Fact]
	public void SdpRoundTripKeepsCandidates()
	{
		var host = "1f2e 0 UDP 2113938687 127.0.0.1 5000 typ host";
		var relayed = "9a8b 0 UDP 9215 127.0.0.1 49170 typ relay 127.0.0.1 5000";
		// A relayed candidate, with its related address and port, serializes back to the same
		// text.
		Assert.Equal(relayed, new Candidate(null, relayed).Serialize());

		var sdp = new SdpMessage(IPAddress.Loopback, IPAddress.Parse("127.0.0.1"));
		sdp.AddAttribute("ice-ufrag", "abcd");
		sdp.AddAttribute("ice-pwd", "p4ssw0rdp4ssw0rdp4ssw0rd");
		var media = new SdpMedia(49170);
		media.AddAttribute("candidate", host);
		media.AddAttribute("candidate", relayed);
		sdp.AddMedia(media);
		var parsed = new SdpMessage(sdp.Serialize(new SdpSession()));

		Assert.Equal(IPAddress.Loopback, parsed.originAddress);
		Assert.Equal(IPAddress.Loopback, parsed.defaultMediaAddress);
		Assert.Equal("abcd", parsed.attributes["ice-ufrag"]);
		Assert.Equal("p4ssw0rdp4ssw0rdp4ssw0rd", parsed.attributes["ice-pwd"]);
		Assert.Single(parsed.media);
		Assert.Equal(49170, parsed.media[0].defaultPort);
		Assert.Equal(new[] { host, relayed }, parsed.media[0].attributes["candidate"]);
	}

	[Fact]
	public void PairPriorityFollowsTheIceFormulaOnBothSides()
	{
		// G is the controlling side's candidate, D the controlled side's (RFC 8445, 6.1.2.3).
		var a = new Candidate(null, "a 0 UDP 2113939711 127.0.0.1 5000 typ host");
		var b = new Candidate(null, "b 0 UDP 1862270975 127.0.0.1 5001 typ prflx 127.0.0.1 5000");
		var controlling = new Session(null) { isControlling = true };
		var controlled = new Session(null) { isControlling = false };
		// G = 2113939711 and D = 1862270975: the minimum D is shifted left 32, plus twice the
		// maximum G, plus 1 because G > D.
		ulong expected = (1862270975UL << 32) + 2UL * 2113939711 + 1;
		Assert.Equal(expected, new CandidatePair(a, b, controlling).Priority);
		// The controlled side with the candidates swapped names the same G and D, so it gets the
		// same sum.
		Assert.Equal(expected, new CandidatePair(b, a, controlled).Priority);
		// Here the side holding b controls, so G = 1862270975 is the smaller, the last term is 0
		// and the sum is one less.
		Assert.Equal(expected - 1, new CandidatePair(b, a, controlling).Priority);
	}

	[Fact]
	public async Task RoleConflictIsSettledByTheTieBreaker()
	{
		using var peer = new UdpClient(new IPEndPoint(TurnServer.Address, 0));
		using var stun = new DraraNor.Stun.Controller(new ControllerConfig(TurnServer.EndPoint));
		var source = (IPEndPoint)peer.Client.LocalEndPoint;
		// The cast keeps the bit pattern, so ulong.MaxValue travels as -1 and only an unsigned
		// comparison ranks it highest.
		Message Check(DraraNor.Ice.AttributeType role, ulong tieBreaker) =>
			StunTests.Request(DraraNor.Stun.MessageMethod.Bind, null, new AttributeLong(role, (long)tieBreaker));

		// Both controlling: the lower tie-breaker (0) loses and gets 487, compared unsigned.
		var session = new Session(null) { isControlling = true };
		// Returns true here, where the check is answered with 487, and false in the two calls
		// below, where the role changes.
		Assert.True(session.OnReceivedIncomingConnectivityCheck(stun, Check(DraraNor.Ice.AttributeType.IceControlling, 0), source, stun.localEndPoint));
		Assert.True(session.isControlling);
		// The answer arrives at the peer socket, the source the check named.
		var bytes = (await peer.ReceiveAsync().WaitAsync(TimeSpan.FromMilliseconds(Wait))).Buffer;
		int index = 0;
		var response = stun.ReadMessage(bytes, ref index, bytes.Length);
		Assert.Equal(487, response.GetErrorCode().errorCode);

		// The higher one (above 2^63) wins: this side switches and answers as usual.
		Assert.False(session.OnReceivedIncomingConnectivityCheck(stun, Check(DraraNor.Ice.AttributeType.IceControlling, ulong.MaxValue), source, stun.localEndPoint));
		// The incoming tie-breaker wins, so this side turns controlled instead of sending 487.
		Assert.False(session.isControlling);
		// Both controlled: the higher tie-breaker takes control.
		Assert.False(session.OnReceivedIncomingConnectivityCheck(stun, Check(DraraNor.Ice.AttributeType.IceControlled, 0), source, stun.localEndPoint));
		// Now controlled, this side meets a controlled check with tie-breaker 0; its own is
		// higher, so it takes control.
		Assert.True(session.isControlling);
	}
}
