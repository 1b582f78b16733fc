using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DraraNor;
using DraraNor.Ice;
using DraraNor.Stun;
using DraraNor.Turn;
using Controller = DraraNor.Stun.Controller;

// The library's example: runs one job against the STUN/TURN server named on the command line.
class Program {
	static readonly Dictionary<string, Func<string[], int>> commands = new Dictionary<string, Func<string[], int>> {
		{ "bind", Bind },
		{ "relay", Relay },
		{ "ice-host", IceConnect },
		{ "ice-client", IceConnect },
	};

	static int Main(string[] args) {
		Func<string[], int> command;
		if (args.Length < 3 || !commands.TryGetValue(args[0], out command)) {
			Console.WriteLine("usage: bind <host> <port> [user password]");
			Console.WriteLine("       relay <host> <port> <user> <password> <local game port>");
			Console.WriteLine("       ice-host <host> <port> <user> <password>");
			Console.WriteLine("       ice-client <host> <port> <user> <password> <host's relayed address>");
			return 2;
		}
		return command(args);
	}

	static ControllerConfig Config(string[] args) {
		var server = new IPEndPoint(Dns.GetHostAddresses(args[1]).First(a => a.AddressFamily == AddressFamily.InterNetwork), int.Parse(args[2]));
		return new ControllerConfig(server, args.Length > 4 ? args[3] : "", args.Length > 4 ? args[4] : "");
	}

	// ice-host: publishes a relayed address and waits for one client; ice-client: connects to that
	// address. Both print the selected candidate pair, send one message over it and read the other
	// side's, then end the session and free the relayed address. Callbacks run in the Update loop.
	static int IceConnect(string[] args) {
		bool isHost = args[0] == "ice-host";
		if (args.Length < (isHost ? 5 : 6)) {
			Console.WriteLine(isHost ? "usage: ice-host <host> <port> <user> <password>" : "usage: ice-client <host> <port> <user> <password> <host's relayed address>");
			return 2;
		}
		string error = null;
		using (var ice = new DraraNor.Ice.Controller(args[1], ushort.Parse(args[2]), args[3], args[4], null, () => error = "the offer got no answer", e => error = e)) {
			// Host candidates: the local address that reaches the relay.
			using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
				probe.Connect(Config(args).stunServerEndPoint);
				ice.hostAddresses = new[] { ((IPEndPoint)probe.LocalEndPoint).Address };
			}
			CandidatePair selected = null;
			Action<CandidatePair, List<CandidatePair>> onSelected = (pair, pairs) => {
				Console.WriteLine("selected pair: " + pair);
				selected = pair;
				if (!isHost)
					SendOver(pair, "hello from the client");
			};
			if (isHost)
				ice.StartAsHost((ip, port) => Console.WriteLine("relayed address (give it to the client): " + ip + ":" + port), onSelected);
			else
				ice.StartAsClient(IPEndPoint.Parse(args[5]), onSelected);
			var received = new System.Collections.Concurrent.ConcurrentQueue<string>();
			foreach (var controller in ice.candidateStunControllers)
				controller.config.multiplexedDataHandler = (data, source) => received.Enqueue(Encoding.UTF8.GetString(data.AsArray()) + " (from " + source + ")");

			Console.CancelKeyPress += (sender, e) => {
				e.Cancel = true;
				error = "interrupted";
			};
			var timeout = DateTime.Now.AddSeconds(isHost ? 600 : 15);
			string message = null;
			while (error == null && message == null && DateTime.Now < timeout) {
				ice.Update();
				if (selected != null && received.TryDequeue(out message)) {
					Console.WriteLine("received: " + message);
					if (isHost)
						SendOver(selected, "hello from the host");
				}
				Thread.Sleep(10);
			}
			if (message == null) {
				Console.WriteLine("error: " + (error ?? "timed out"));
				return 1;
			}
			if (isHost)
				ice.sessions.RemoveSession(selected.session);
			else
				ice.EndSession(ice.hostRelayEndPoint);
		}
		Console.WriteLine("ended the session and freed the relayed address");
		return 0;
	}

	// The selected pair's local candidate sends: a relayed one through its relay.
	static void SendOver(CandidatePair pair, string text) {
		var bytes = Encoding.UTF8.GetBytes(text);
		var local = pair.localCandidate;
		if (local.baseCandidate.candidateType == CandidateType.RELAYED)
			local.stunController.GetExtension<TurnExtension>().SendData(bytes, 0, bytes.Length, pair.remoteCandidate.transportEndPoint);
		else
			local.stunController.SocketSend(bytes, 0, bytes.Length, pair.remoteCandidate.transportEndPoint);
	}

	// bind: learns this socket's address as the server sees it (a STUN Binding request).
	static int Bind(string[] args) {
		var done = new TaskCompletionSource<string>();
		using (var controller = new Controller(Config(args), null, error => done.TrySetResult("error: " + error))) {
			controller.SendBindRequest(
				t => done.TrySetResult("mapped address: " + t.Response.GetXORMappedAddress().IPEndPoint),
				t => done.TrySetResult(t.Response == null ? "error: no response" : "error: " + t.Response.GetErrorCode().errorCode + " " + t.Response.GetErrorCode().errorMessage));
			string result = done.Task.Result;
			Console.WriteLine(result);
			return result.StartsWith("error") ? 1 : 0;
		}
	}

	// relay: allocates a relayed address and bridges the first peer that writes to it to the
	// local game port, until Ctrl+C or the end of stdin; then frees the allocation.
	static int Relay(string[] args) {
		if (args.Length < 6) {
			Console.WriteLine("usage: relay <host> <port> <user> <password> <local game port>");
			return 2;
		}
		using (var server = new Server()) {
			server.gameEndPoint = new IPEndPoint(IPAddress.Loopback, int.Parse(args[5]));
			var controller = server.AddRelayController(Config(args));
			var allocated = new TaskCompletionSource<IPEndPoint>();
			server.RequestHostRelayAddress(
				(ip, port) => allocated.TrySetResult(new IPEndPoint(IPAddress.Parse(ip), port)),
				m => allocated.TrySetException(new Exception(m == null ? "no response" : m.GetErrorCode().errorCode + " " + m.GetErrorCode().errorMessage)));
			IPEndPoint relayed;
			try {
				relayed = allocated.Task.Result;
			} catch (AggregateException e) {
				Console.WriteLine("error: " + e.InnerException.Message);
				return 1;
			}

			// The relay only lets in peers it has a permission for: here those on its own host.
			controller.GetExtension<TurnExtension>().CreatePermission(new IPEndPoint(relayed.Address, 0));
			controller.config.multiplexedDataHandler = (data, source) => {
				Console.WriteLine("bridging " + source + " to " + server.gameEndPoint);
				server.AddPeer(source, true);
				controller.config.multiplexedDataHandler(data, source);
			};
			Console.WriteLine("relayed address: " + relayed);

			var exit = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => {
				e.Cancel = true;
				exit.Set();
			};
			new Thread(() => {
				while (Console.In.ReadLine() != null) {
				}
				exit.Set();
			}) { IsBackground = true }.Start();
			exit.Wait();

			server.DisconnectFromRelay();
			Console.WriteLine("freed the relayed address");
			return 0;
		}
	}
}
