using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DraraNor;
using DraraNor.Stun;
using DraraNor.Turn;

// The library's example: runs one job against the STUN/TURN server named on the command line.
class Program {
	static readonly Dictionary<string, Func<string[], int>> commands = new Dictionary<string, Func<string[], int>> {
		{ "bind", Bind },
		{ "relay", Relay },
	};

	static int Main(string[] args) {
		Func<string[], int> command;
		if (args.Length < 3 || !commands.TryGetValue(args[0], out command)) {
			Console.WriteLine("usage: bind <host> <port> [user password]");
			Console.WriteLine("       relay <host> <port> <user> <password> <local game port>");
			return 2;
		}
		return command(args);
	}

	static ControllerConfig Config(string[] args) {
		var server = new IPEndPoint(Dns.GetHostAddresses(args[1]).First(a => a.AddressFamily == AddressFamily.InterNetwork), int.Parse(args[2]));
		return new ControllerConfig(server, args.Length > 4 ? args[3] : "", args.Length > 4 ? args[4] : "");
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
