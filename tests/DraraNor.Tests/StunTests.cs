/*
 * Checks the STUN controller against the live server named by TurnServer and against a second
 * controller acting as server: the mapped address, keepalives, signing after a challenge, a fatal
 * wrong password, backoff on unanswered requests, a stale nonce, parsing and integrity, and
 * non-STUN bytes handed to the data handler. TurnServer reads its settings anew on every property
 * read. A Probe added as an extension lets a test watch requests, indications and responses,
 * answer a request itself and time every send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DraraNor;
using DraraNor.Stun;
using Xunit;

// The STUN/TURN server comes from the settings TURN_HOST, TURN_PORT, TURN_USER, TURN_PASSWORD.
static class TurnServer
{
	/// <summary>
	/// An unset setting throws with the variable's name, so a missing server shows up in the
	/// failure message.
	/// </summary>
	static string Setting(string name) => Environment.GetEnvironmentVariable(name) ?? throw new Exception(name + " is not set");
	/// <summary>
	/// The host name is resolved on every read and its first IPv4 address is used; First throws
	/// when there is none.
	/// </summary>
	public static IPAddress Address => Dns.GetHostAddresses(Setting("TURN_HOST")).First(a => a.AddressFamily == AddressFamily.InterNetwork);
	public static IPEndPoint EndPoint => new IPEndPoint(Address, int.Parse(Setting("TURN_PORT")));
	public static string User => Setting("TURN_USER");
	public static string Password => Setting("TURN_PASSWORD");
}

// Watches a controller's traffic; runs before the plain STUN extension.
class Probe : IStunExtension
{
	public Func<Message, IPEndPoint, bool> onRequest = (m, source) => false;
	public Action<Message, IPEndPoint> onIndication = (m, source) => { };
	public Action<Message> onResponse = m => { };
	public List<long> sendTimes = new List<long>();
	readonly Stopwatch clock = Stopwatch.StartNew();

	public long Elapsed => clock.ElapsedMilliseconds;
	public override int GetExtensionPriority() => 1;
	public override bool HandleRequest(Message request, IPEndPoint source, IPEndPoint receivedAt) => onRequest(request, source);
	public override bool HandleIndication(Message message, IPEndPoint source, IPEndPoint receivedAt)
	{
		onIndication(message, source);
		return false;
	}
	public override bool HandleResponse(Transaction<Message> transaction, Message response, IPEndPoint source, IPEndPoint receivedAt)
	{
		onResponse(response);
		return false;
	}
	public override bool AllowMessageSend(Message message, IPEndPoint target)
	{
		// Logs every outgoing message, retransmissions included, in milliseconds since the probe
		// was created.
		lock (sendTimes) sendTimes.Add(Elapsed);
		return true;
	}
}

public class StunTests
{
	const int Wait = 5000;

	/// <summary>
	/// Fails with TimeoutException when the task has not completed within Wait, five seconds.
	/// </summary>
	static Task<T> Await<T>(TaskCompletionSource<T> done) => done.Task.WaitAsync(TimeSpan.FromMilliseconds(Wait));

	internal static Message Request(DraraNor.Stun.MessageMethod method, Credentials credentials, params DraraNor.Stun.Attribute[] attributes)
	{
		var header = new MessageHeader(new MessageType(MessageClass.Request, method), 0, null);
		var list = attributes.ToList();
		// With credentials, AddCredentials adds its attributes to the list before the message is
		// built; without them nothing is added.
		if (credentials != null)
			Message.AddCredentials(credentials, header, list);
		return new Message(header, list);
	}

	[Fact]
	public async Task BindRequestLearnsMappedAddress()
	{
		using var controller = new Controller(new ControllerConfig(TurnServer.EndPoint));
		var done = new TaskCompletionSource<Transaction<Message>>();
		controller.SendBindRequest(t => done.TrySetResult(t), t => done.TrySetException(new Exception("bind failed")));
		var mapped = (await Await(done)).Response.GetXORMappedAddress().IPEndPoint;
		// The server must see the controller at the TURN host's address and the controller's own
		// port, so client and server are expected on one host with no address translation.
		Assert.Equal(new IPEndPoint(TurnServer.Address, controller.localEndPoint.Port), mapped);
	}

	[Fact]
	public async Task PeerAnswersBindingAndBindingIsKeptAlive()
	{
		using var peer = new Controller(new ControllerConfig(TurnServer.EndPoint));
		var probe = new Probe();
		var keptAlive = new TaskCompletionSource<IPEndPoint>();
		probe.onIndication = (m, source) => keptAlive.TrySetResult(source);
		peer.AddExtension(probe);

		var config = new ControllerConfig(new IPEndPoint(TurnServer.Address, peer.localEndPoint.Port));
		// Rebinds every BINDING_EXPIRATION_TIME - timeout * multiplier, here about 20 ms.
		config.finalRetransmissionTimeoutMultiplier = (Controller.BINDING_EXPIRATION_TIME - 20) / (float)config.defaultRetransmissionTimeout;
		// Timeout times multiplier is then BINDING_EXPIRATION_TIME - 20, which leaves the 20 ms.
		using var controller = new Controller(config);
		var done = new TaskCompletionSource<Transaction<Message>>();
		controller.SendBindRequest(t => done.TrySetResult(t), t => done.TrySetException(new Exception("bind failed")));

		var own = new IPEndPoint(TurnServer.Address, controller.localEndPoint.Port);
		Assert.Equal(own, (await Await(done)).Response.GetXORMappedAddress().IPEndPoint);
		// The peer's probe sees an indication from the controller's own address, so keepalives go
		// out as indications once bound.
		Assert.Equal(own, await Await(keptAlive));
	}

	[Fact]
	public async Task UnauthorizedRequestIsResentSigned()
	{
		var config = new ControllerConfig(TurnServer.EndPoint, TurnServer.User, TurnServer.Password);
		using var controller = new Controller(config);
		var allocated = new TaskCompletionSource<Transaction<Message>>();
		// A TURN Allocate: the server answers Binding requests without asking for credentials.
		var allocate = Request(DraraNor.Turn.MessageMethod.Allocate, null, new AttributeInt(DraraNor.Turn.AttributeType.RequestedTransport, 17 << 24));
		// 17 << 24 puts 17, the protocol number of UDP, in the attribute's first byte and zeros in
		// the other three.
		controller.SendRequest(allocate, t => allocated.TrySetResult(t), t => allocated.TrySetException(new Exception("no response")));
		var transaction = await Await(allocated);
		Assert.Equal(MessageClass.SuccessResponse, transaction.Response.MessageClass);
		// transaction.request is the request that got the success, and it carries the TURN user,
		// so it went out signed after the server's challenge.
		Assert.Equal(TurnServer.User, transaction.request.GetUsername().value);

		// Now signed from the start: release the allocation (lifetime 0).
		var released = new TaskCompletionSource<Transaction<Message>>();
		// The credentials the controller keeps for the server endpoint are passed in, so this
		// Refresh is signed before it is sent.
		var refresh = Request(DraraNor.Turn.MessageMethod.Refresh, controller.credentialsForEndPoint[config.stunServerEndPoint], new AttributeInt(DraraNor.Turn.AttributeType.Lifetime, 0));
		controller.SendRequest(refresh, t => released.TrySetResult(t), t => released.TrySetException(new Exception("no response")));
		Assert.Equal(MessageClass.SuccessResponse, (await Await(released)).Response.MessageClass);
	}

	[Fact]
	public async Task WrongPasswordIsFatal()
	{
		var fatal = new TaskCompletionSource<string>();
		// The appended x makes the server's integrity check fail; the third argument receives the
		// fatal error text.
		using var controller = new Controller(new ControllerConfig(TurnServer.EndPoint, TurnServer.User, TurnServer.Password + "x"), null, e => fatal.TrySetResult(e));
		var answered = new TaskCompletionSource<Message>();
		controller.SendRequest(Request(DraraNor.Turn.MessageMethod.Allocate, null, new AttributeInt(DraraNor.Turn.AttributeType.RequestedTransport, 17 << 24)), t => answered.TrySetResult(t.Response));
		Assert.Contains("not recognized", await Await(fatal));
		// The one callback given still gets the transaction, which holds the server's 401 answer.
		Assert.Equal(401, (await Await(answered)).GetErrorCode().errorCode);
	}

	[Fact]
	public async Task UnansweredRequestIsResentWithGrowingTimeoutThenFails()
	{
		// Binding a socket and closing it again yields a port on the TURN host's address that
		// nothing listens on.
		var silent = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		silent.Bind(new IPEndPoint(TurnServer.Address, 0));
		var deadEndPoint = (IPEndPoint)silent.LocalEndPoint;
		silent.Close();

		var config = new ControllerConfig(deadEndPoint);
		config.defaultRetransmissionTimeout = 40;
		config.maxRetransmissionCount = 3;
		using var controller = new Controller(config);
		var probe = new Probe();
		controller.AddExtension(probe);
		var failed = new TaskCompletionSource<Transaction<Message>>();
		// The first wait starts before the first send.
		var start = probe.Elapsed;
		controller.SendBindRequest(t => failed.TrySetException(new Exception("answered")), t => failed.TrySetResult(t));

		Assert.Null((await Await(failed)).Response);
		// One send and three resends, each wait twice the one before; the last ends in onFail. Timers run on Linux's
		// coarse clock (4 ms ticks) and both readings are whole milliseconds, so a wait may read up to 5 ms short.
		var times = probe.sendTimes.Skip(1).Prepend(start).Append(probe.Elapsed).ToList();
		Assert.Equal(4, probe.sendTimes.Count);
		// times holds the start, the three resend times and the end, so the four gaps must reach
		// 35, 75, 155 and 315 ms: 40, 80, 160 and 320, each less 5.
		for (int i = 0; i < 4; i++)
			Assert.True(times[i + 1] - times[i] >= (40 << i) - 5, string.Join(",", times));
	}

	[Fact]
	public async Task StaleNonceTakesNewNonceAndResends()
	{
		var nonces = new List<string>();
		using var server = new Controller(new ControllerConfig(TurnServer.EndPoint));
		var probe = new Probe();
		probe.onRequest = (request, source) => {
			nonces.Add(request.GetNonce().value);
			// Only the first request is answered here; returning false for later ones leaves them
			// to the server's normal handling, which answers with success.
			if (nonces.Count > 1)
				return false;
			// The error reuses the request's transaction ID so the client matches it to its
			// pending request, and it carries the request's realm and the new nonce.
			var header = new MessageHeader(new MessageType(MessageClass.ErrorResponse, request.MessageMethod), 0, request.TransactionID);
			server.Send(new Message(header, new List<DraraNor.Stun.Attribute> {
				new AttributeErrorCode(AttributeType.ErrorCode, 438, "Stale Nonce"),
				request.GetRealm(),
				new AttributeString(AttributeType.Nonce, "fresh") }), null, null, source);
			return true;
		};
		server.AddExtension(probe);

		var serverEndPoint = new IPEndPoint(TurnServer.Address, server.localEndPoint.Port);
		var fatal = false;
		using var controller = new Controller(new ControllerConfig(serverEndPoint, "user", "secret"), null, e => fatal = true);
		var credentials = (LongTermCredentials)controller.credentialsForEndPoint[serverEndPoint];
		credentials.realm = new AttributeString(AttributeType.Realm, "realm");
		credentials.nonce = new AttributeString(AttributeType.Nonce, "stale");
		// The key is recomputed after the realm and nonce are set, since long-term credentials
		// derive it from user, realm and password.
		credentials.CalculateHashKey();
		var done = new TaskCompletionSource<Transaction<Message>>();
		controller.SendBindRequest(t => done.TrySetResult(t), t => done.TrySetException(new Exception("bind failed")));

		Assert.Equal(MessageClass.SuccessResponse, (await Await(done)).Response.MessageClass);
		// The first request carried the stale nonce and the resend carried the one from the 438
		// answer.
		Assert.Equal(new[] { "stale", "fresh" }, nonces);
		Assert.False(fatal);
	}

	[Fact]
	public void MessagesParseSerializeAndCheckIntegrity()
	{
		using var controller = new Controller(new ControllerConfig(TurnServer.EndPoint));
		// RFC 5769 sample IPv4 response (password "VOgYmcXo6WrTqBz/QlBxDz"), FINGERPRINT last.
		var sample = Convert.FromHexString("0101003c2112a442b7e7a701bc34d686fa87dfae8022000b7465737420766563746f7220002000080001a147e112a643000800142b91f599fd9e90c38c7489f92af9ba53f06be7d780280004c07d4c96");
		int index = 0;
		var parsed = controller.ReadMessage(sample, ref index, sample.Length);
		Assert.Equal(MessageClass.SuccessResponse, parsed.MessageClass);
		Assert.Equal("192.0.2.1:32853", parsed.GetXORMappedAddress().IPEndPoint.ToString());
		// The sample is checked with an empty username and its short-term password.
		Assert.True(new ShortTermCredentials("", "VOgYmcXo6WrTqBz/QlBxDz").ValidateMessageIntegrity(parsed, sample));
		// The fingerprint is kept as its four raw bytes, the last four of the sample.
		Assert.Equal(Convert.FromHexString("c07d4c96"), parsed.GetAttribute<AttributeRaw>(AttributeType.Fingerprint).value);

		// Our own signed message reads back the same and fails the check once a byte changes.
		var credentials = new ShortTermCredentials("alice", "secret");
		var mapped = new IPEndPoint(TurnServer.Address, 40000);
		var message = Request(DraraNor.Stun.MessageMethod.Bind, credentials, new AttributeXORMappedAddress(AttributeType.XORMappedAddress, 40000, mapped.Address));
		// The message is serialized into a BufferView, copied out to bytes and read back.
		var view = new BufferView();
		message.Serialize(view);
		var bytes = new byte[view.Length];
		view.CopyToArray(bytes, 0, -1);
		index = 0;
		var copy = controller.ReadMessage(bytes, ref index, bytes.Length);
		Assert.Equal(message.TransactionID, copy.TransactionID);
		Assert.Equal(mapped, copy.GetXORMappedAddress().IPEndPoint);
		Assert.True(credentials.ValidateMessage(copy, bytes));
		// Byte 27 lies past the 20-byte header, among the attributes, so flipping one of its bits
		// must make validation fail.
		bytes[27] ^= 1;
		index = 0;
		Assert.False(credentials.ValidateMessage(controller.ReadMessage(bytes, ref index, bytes.Length), bytes));
	}

	[Fact]
	public void BytesThatAreNotStunGoToTheDataHandler()
	{
		var config = new ControllerConfig(TurnServer.EndPoint);
		var data = new List<byte[]>();
		config.multiplexedDataHandler = (attribute, source) => data.Add(attribute.AsArray());
		using var controller = new Controller(config);
		var game = new byte[] { 1, 2, 3, 4, 5 };
		// A STUN header whose attribute claims more bytes than the message holds.
		var broken = Convert.FromHexString("000100082112a442000000000000000000000000000600ff61626364");
		// Plain bytes and a STUN-looking message that cannot be parsed both arrive through
		// ReceiveBytes as if sent from the server.
		controller.ReceiveBytes(game, 0, game.Length, TurnServer.EndPoint, controller.localEndPoint);
		controller.ReceiveBytes(broken, 0, broken.Length, TurnServer.EndPoint, controller.localEndPoint);
		// Both reach the data handler unchanged and in order, the broken message included.
		Assert.Equal(new[] { game, broken }, data);
	}
}
