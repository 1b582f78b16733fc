using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DraraNor;
using DraraNor.Stun;

// The library's example: runs one job against the STUN/TURN server named on the command line.
class Program {
	static readonly Dictionary<string, Func<string[], int>> commands = new Dictionary<string, Func<string[], int>> {
		{ "bind", Bind },
	};

	static int Main(string[] args) {
		Func<string[], int> command;
		if (args.Length < 3 || !commands.TryGetValue(args[0], out command)) {
			Console.WriteLine("usage: bind <host> <port> [user password]");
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
}
