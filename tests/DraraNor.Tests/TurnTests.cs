/*
 * Tests the TURN client in DraraNor, both against a relay at TurnServer.EndPoint and against local
 * controllers whose Probe extension answers requests in the relay's place. Helpers build a Server
 * with one relay controller and turn the host-address callback pair into a task bounded by Wait.
 * Another helper serializes messages to raw bytes for the parsing and framing checks. The tests
 * cover allocating and freeing, following a 300 Try Alternate answer, data crossing the relay both
 * ways, refresh timing and loss on 437, TURN attribute sizes, and ChannelData versus Send/Data
 * indication framing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DraraNor;
using DraraNor.Stun;
using DraraNor.Turn;
using Xunit;
using Attribute = DraraNor.Stun.Attribute;
using AttributeType = DraraNor.Turn.AttributeType;
using MessageMethod = DraraNor.Turn.MessageMethod;

public class TurnTests
{
	/// <summary>
	/// In milliseconds; it bounds every awaited answer and the raw socket's receive timeout, so a
	/// lost packet fails the test after 5 s instead of hanging it.
	/// </summary>
	const int Wait = 5000;

	/// <summary>
	/// WaitAsync faults with a TimeoutException when the task is still pending after Wait, so every
	/// await through here can end the test.
	/// </summary>
	static Task<T> Await<T>(Task<T> done) => done.WaitAsync(TimeSpan.FromMilliseconds(Wait));

	/// <summary>
	/// Only PeerDataCrossesTheRelayBothWays passes game; there the game socket is where relayed
	/// peer data must arrive.
	/// </summary>
	static Server RelayHost(string password, IPEndPoint game = null)
	{
		var server = new Server();
		server.gameEndPoint = game;
		server.AddRelayController(new ControllerConfig(TurnServer.EndPoint, TurnServer.User, password));
		return server;
	}

	/// <summary>
	/// The success callback hands over the relayed address as a string and a port, parsed here into
	/// an IPEndPoint. The failure message is dropped in favour of a generic exception, and TrySet
	/// keeps a second callback from throwing.
	/// </summary>
	static Task<IPEndPoint> Allocate(Server server)
	{
		var done = new TaskCompletionSource<IPEndPoint>();
		server.RequestHostRelayAddress((ip, port) => done.TrySetResult(new IPEndPoint(IPAddress.Parse(ip), port)), m => done.TrySetException(new Exception("allocate failed")));
		return Await(done.Task);
	}

	/// <summary>
	/// The message is written into a BufferView, and the view's contents are copied into an array
	/// sized to view.Length.
	/// </summary>
	static byte[] Bytes(Message message)
	{
		var view = new BufferView();
		message.Serialize(view);
		var bytes = new byte[view.Length];
		view.CopyToArray(bytes, 0, -1);
		return bytes;
	}

	[Fact]
	public async Task HostRelayAddressIsAllocatedThenFreed()
	{
		using var server = RelayHost(TurnServer.Password);
		var relayed = await Allocate(server);
		Assert.Equal(TurnServer.Address, relayed.Address);
		Assert.InRange(relayed.Port, 49160, 49200);

		// Once the Refresh with lifetime 0 is answered and done, a later refresh is refused.
		var controller = server.stunControllers[0];
		// The probe is attached only after allocation, so the first response it reports is the one
		// to the freeing Refresh sent by DisconnectFromRelay.
		var probe = new Probe();
		var revoked = new TaskCompletionSource<Message>();
		probe.onResponse = m => revoked.TrySetResult(m);
		controller.AddExtension(probe);
		server.DisconnectFromRelay();
		Assert.Equal(MessageClass.SuccessResponse, (await Await(revoked.Task)).MessageClass);
		// coturn frees it at its next one-second tick; a refresh before that would keep it.
		await Task.Delay(1500);
		var refreshed = new TaskCompletionSource<Message>();
		// The controller's stored credentials for the relay are reused, so the refresh passes
		// authentication and the 437 (Allocation Mismatch) can only mean the allocation is gone.
		controller.SendRequest(StunTests.Request(MessageMethod.Refresh, controller.credentialsForEndPoint[TurnServer.EndPoint]), t => refreshed.TrySetResult(t.Response));
		Assert.Equal(437, (await Await(refreshed.Task)).GetErrorCode().errorCode);

		// The same user with a wrong password gets 401 Unauthorized, which arrives through the
		// failure callback rather than the success one.
		using var wrong = RelayHost(TurnServer.Password + "x");
		var error = new TaskCompletionSource<Message>();
		wrong.RequestHostRelayAddress((ip, port) => error.TrySetException(new Exception("allocated")), m => error.TrySetResult(m));
		Assert.Equal(401, (await Await(error.Task)).GetErrorCode().errorCode);
	}

	[Fact]
	public async Task AllocateAnsweredTryAlternateMovesTheRelayToTheAlternateServer()
	{
		// A stand-in first server on another loopback address and the same port, answering 300 with the real server.
		var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		socket.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), TurnServer.EndPoint.Port));
		using var first = new Controller(new ControllerConfig(TurnServer.EndPoint), socket, null);
		var probe = new Probe();
		var asked = new List<ushort>();
		// Every request method reaching this socket is logged, and each request is answered with
		// error 300 and an AlternateServer attribute naming the real relay.
		probe.onRequest = (request, source) => {
			asked.Add(request.MessageMethod.value);
			var header = new MessageHeader(new MessageType(MessageClass.ErrorResponse, request.MessageMethod), 0, request.TransactionID);
			first.Send(new Message(header, new List<Attribute> {
				new AttributeErrorCode(DraraNor.Stun.AttributeType.ErrorCode, 300, "Try Alternate"),
				new AttributeMappedAddress(DraraNor.Stun.AttributeType.AlternateServer, (ushort)TurnServer.EndPoint.Port, TurnServer.Address) }), null, null, source);
			return true;
		};
		first.AddExtension(probe);

		using var server = new Server();
		server.AddRelayController(new ControllerConfig((IPEndPoint)socket.LocalEndPoint, TurnServer.User, TurnServer.Password));
		Assert.Equal(TurnServer.Address, (await Allocate(server)).Address);
		// The free goes to the alternate server too, which answers it.
		var revoked = new TaskCompletionSource<Message>();
		server.stunControllers[0].AddExtension(new Probe { onResponse = m => revoked.TrySetResult(m) });
		server.DisconnectFromRelay();
		Assert.Equal(MessageClass.SuccessResponse, (await Await(revoked.Task)).MessageClass);
		// Exactly one request reached the first server: the allocate was redirected once, and the
		// later Refresh went straight to the alternate.
		Assert.Equal(new[] { MessageMethod.ALLOCATE }, asked);
	}

	[Fact]
	public async Task PeerDataCrossesTheRelayBothWays()
	{
		// Both sockets use ephemeral ports on TurnServer.Address, so the relay can reach them and
		// the peer is added under the address the relay will see.
		using var game = new UdpClient(new IPEndPoint(TurnServer.Address, 0));
		using var peer = new UdpClient(new IPEndPoint(TurnServer.Address, 0));
		using var server = RelayHost(TurnServer.Password, (IPEndPoint)game.Client.LocalEndPoint);
		var relayed = await Allocate(server);
		var peerEndPoint = (IPEndPoint)peer.Client.LocalEndPoint;
		server.AddPeer(peerEndPoint.Address.ToString(), (ushort)peerEndPoint.Port, isRelay: true);

		// The peer may write before the relay has the permission: it writes again until heard.
		var ping = Encoding.ASCII.GetBytes("ping!");
		var heard = game.ReceiveAsync();
		// At most 50 tries 100 ms apart, about 5 s; WhenAny returns as soon as the game socket
		// gets a datagram or the delay runs out.
		for (int i = 0; i < 50 && !heard.IsCompleted; i++) {
			peer.Send(ping, ping.Length, relayed);
			await Task.WhenAny(heard, Task.Delay(100));
		}
		var received = await Await(heard);
		Assert.Equal(ping, received.Buffer);

		var pong = Encoding.ASCII.GetBytes("pong");
		// received.RemoteEndPoint is the host-side socket that forwarded the ping. The reply must
		// leave the relay from the relayed address, which the last assertion checks.
		game.Send(pong, pong.Length, received.RemoteEndPoint);
		var answer = await Await(peer.ReceiveAsync());
		Assert.Equal(pong, answer.Buffer);
		Assert.Equal(relayed, answer.RemoteEndPoint);
		server.DisconnectFromRelay();
	}

	[Fact]
	public async Task AllocationIsRefreshedBeforeItsLifetimeEndsAndLostOn437()
	{
		// A stand-in relay that grants three seconds at a time and refuses the second refresh.
		using var relay = new Controller(new ControllerConfig(TurnServer.EndPoint));
		var probe = new Probe();
		var times = new List<long>();
		// Trace: Allocate gets lifetime 3 and a relayed address on port 50000, with times left
		// empty. Refresh 1 logs its time and succeeds. Refresh 2 logs its time, the count reaches
		// 2, and the answer becomes 437.
		probe.onRequest = (request, source) => {
			var attributes = new List<Attribute> { new AttributeInt(AttributeType.Lifetime, 3) };
			var messageClass = MessageClass.SuccessResponse;
			if (request.MessageMethod == MessageMethod.Allocate)
				attributes.Add(new AttributeXORMappedAddress(AttributeType.XORRelayedAddress, 50000, TurnServer.Address));
			else
				times.Add(probe.Elapsed);
			if (times.Count == 2) {
				attributes = new List<Attribute> { new AttributeErrorCode(AttributeType.ErrorCode, 437, "Allocation Mismatch") };
				messageClass = MessageClass.ErrorResponse;
			}
			var header = new MessageHeader(new MessageType(messageClass, request.MessageMethod), 0, request.TransactionID);
			relay.Send(new Message(header, attributes), null, null, source);
			return true;
		};
		relay.AddExtension(probe);

		// The client is pointed at the port the relay-side controller actually listens on, on
		// TurnServer.Address.
		var relayEndPoint = new IPEndPoint(TurnServer.Address, relay.localEndPoint.Port);
		using var controller = new Controller(new ControllerConfig(relayEndPoint));
		var turn = new TurnExtension();
		controller.AddExtension(turn);
		var allocated = new TaskCompletionSource<Message>();
		var lost = new TaskCompletionSource<Message>();
		long allocatedAt = 0;
		// The third callback reports losing the allocation, here with the 437 response.
		// allocatedAt is read from the probe's clock, so it shares a base with times.
		turn.SendAllocateRequest(m => { allocatedAt = probe.Elapsed; allocated.TrySetResult(m); }, m => allocated.TrySetException(new Exception("allocate failed")), m => lost.TrySetResult(m));

		await Await(allocated.Task);
		Assert.Equal(437, (await Await(lost.Task)).GetErrorCode().errorCode);
		Assert.Equal(2, times.Count);
		// Each refresh at about half of the granted three seconds, before they run out.
		Assert.InRange(times[0] - allocatedAt, 1000, 2999);
		// For example, a refresh at 1.5 s after allocation and another 1.5 s later both fall in
		// the 1000..2999 ms window.
		Assert.InRange(times[1] - times[0], 1000, 2999);
	}

	[Fact]
	public async Task UnknownSessionGuidIsLeftOutOfTheResentAllocate()
	{
		using var controller = new Controller(new ControllerConfig(TurnServer.EndPoint, TurnServer.User, TurnServer.Password));
		var turn = new TurnExtension();
		controller.AddExtension(turn);
		var done = new TaskCompletionSource<Message>();
		// A random 16-byte GUID the relay has never seen is passed as the session GUID. The
		// allocate must still succeed with a relayed address. The failure callback copes with a
		// null message.
		turn.SendAllocateRequest(m => done.TrySetResult(m), m => done.TrySetException(new Exception("error " + m?.GetErrorCode()?.errorCode)), null, Guid.NewGuid().ToByteArray());
		var response = await Await(done.Task);
		Assert.NotNull(response.GetAttribute<AttributeXORMappedAddress>(AttributeType.XORRelayedAddress));
		// Frees the allocation so the relay does not keep the port reserved after the test.
		turn.RevokeAllocation();
	}

	[Fact]
	public void TurnAttributesAreReadWithTheirOwnSizes()
	{
		using var controller = new Controller(new ControllerConfig(TurnServer.EndPoint));
		controller.AddExtension(new TurnExtension());
		var peer = new IPEndPoint(TurnServer.Address, 40000);
		// Each message is serialized with a null transaction ID and parsed back through the
		// controller carrying a TurnExtension, so TURN attribute types decode with their own
		// sizes.
		Message Read(MessageClass messageClass, MessageMethod method, params Attribute[] attributes) {
			var bytes = Bytes(new Message(new MessageHeader(new MessageType(messageClass, method), 0, null), attributes.ToList()));
			int index = 0;
			return controller.ReadMessage(bytes, ref index, bytes.Length);
		}

		// A ChannelBind as the relay reads it: channel 0x4000 and two reserved bytes, then the peer.
		var bind = Read(MessageClass.Request, MessageMethod.ChannelBind, new AttributeChannelNumber(AttributeType.ChannelNumber, 0x4000),
			new AttributeXORMappedAddress(AttributeType.XORPeerAddress, (ushort)peer.Port, peer.Address));
		Assert.Equal(0x4000, bind.GetAttribute<AttributeChannelNumber>(AttributeType.ChannelNumber).channelNumber);
		Assert.Equal(peer, bind.GetAttribute<AttributeXORMappedAddress>(AttributeType.XORPeerAddress).IPEndPoint);

		// An Allocate with EVEN-PORT (one byte) and DONT-FRAGMENT (none); its answer with an eight-byte RESERVATION-TOKEN.
		var allocate = Read(MessageClass.Request, MessageMethod.Allocate, new AttributeRaw(AttributeType.EvenPort, new byte[] { 0x80 }),
			new Attribute(AttributeType.DontFragment), new AttributeInt(AttributeType.Lifetime, 600));
		Assert.Equal(600, allocate.GetAttribute<AttributeInt>(AttributeType.Lifetime).value);
		var token = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
		var allocated = Read(MessageClass.SuccessResponse, MessageMethod.Allocate, new AttributeRaw(AttributeType.ReservationToken, token),
			new AttributeXORMappedAddress(AttributeType.XORRelayedAddress, (ushort)peer.Port, peer.Address));
		Assert.Equal(token, allocated.GetAttribute<AttributeRaw>(AttributeType.ReservationToken).value);
		Assert.Equal(peer, allocated.GetAttribute<AttributeXORMappedAddress>(AttributeType.XORRelayedAddress).IPEndPoint);
	}

	[Fact]
	public void DataIsFramedForThePeerBothWays()
	{
		// This socket never answers, so the ChannelBind is never confirmed, and anything the
		// client sends to the relay can be read from it.
		using var silentRelay = new UdpClient(new IPEndPoint(TurnServer.Address, 0));
		var relay = (IPEndPoint)silentRelay.Client.LocalEndPoint;
		var config = new ControllerConfig(relay);
		var data = new List<(string, IPEndPoint)>();
		// Every payload delivered to the application is logged as hex, with its source.
		config.multiplexedDataHandler = (attribute, source) => data.Add((Convert.ToHexString(attribute.AsArray()), source));
		using var controller = new Controller(config);
		var turn = new TurnExtension();
		// With this set, a ChannelData frame from the relay is unwrapped to its payload and tagged
		// with the peer bound to that channel.
		turn.handleChannelData = true;
		controller.AddExtension(turn);
		var peer = new IPEndPoint(TurnServer.Address, 40000);
		turn.ChannelBind(peer);

		// The first channel, 0x4000: length 5, "Hello", three bytes of padding.
		var channelData = Convert.FromHexString("4000000548656c6c6f000000");
		controller.ReceiveBytes(channelData, 0, channelData.Length, relay, controller.localEndPoint);
		// The same bytes straight from a peer are that peer's own data.
		controller.ReceiveBytes(channelData, 0, channelData.Length, peer, controller.localEndPoint);
		var other = new IPEndPoint(TurnServer.Address, 40001);
		var indication = Bytes(new Message(new MessageHeader(new MessageType(MessageClass.Indication, MessageMethod.Data), 0, null), new List<Attribute> {
			new AttributeXORMappedAddress(AttributeType.XORPeerAddress, (ushort)other.Port, other.Address),
			new AttributeData(AttributeType.Data, new ArraySegment<byte>(Encoding.ASCII.GetBytes("abc"))) }));
		controller.ReceiveBytes(indication, 0, indication.Length, relay, controller.localEndPoint);

		// Trace: the relay's frame yields "Hello" from the channel-0x4000 peer. The same 12 bytes
		// sent directly by the peer pass through whole. The Data indication yields "abc" from port
		// 40001, which has no channel.
		Assert.Equal(new[] { ("48656C6C6F", peer), (Convert.ToHexString(channelData), peer), ("616263", other) }, data);

		// Until the relay confirms the channel, data for the peer leaves as a Send indication.
		turn.SendData(new byte[] { 1, 2, 3 }, 0, 3, peer);
		silentRelay.Client.ReceiveTimeout = Wait;
		Message sent;
		// Datagrams that are not indications, such as the unanswered ChannelBind request, are
		// skipped until the Send indication arrives. Receive throws after Wait ms.
		do {
			IPEndPoint from = null;
			var bytes = silentRelay.Receive(ref from);
			int index = 0;
			sent = controller.ReadMessage(bytes, ref index, bytes.Length);
		} while (sent.MessageClass != MessageClass.Indication);
		Assert.Equal(MessageMethod.SEND, sent.MessageMethod.value);
		Assert.Equal(peer, sent.GetAttribute<AttributeXORMappedAddress>(AttributeType.XORPeerAddress).IPEndPoint);
		Assert.Equal(new byte[] { 1, 2, 3 }, sent.GetAttribute<AttributeData>(AttributeType.Data).AsArray());
	}
}
