using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DraraNor.Mirror;
using Mirror;
using UnityEngine;
using Xunit;

public class LobbyTests
{
	// R7: a lobby client joins the relayed address that a lobby host in another start logs, through the relay on
	// TURN_HOST; the help text hides while a side runs; stopping the client is heard on both sides.
	[Fact]
	public void ClientJoinsTheHostThroughTheRelay()
	{
		var output = new StringBuilder();
		var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
		foreach (var arg in new[] { typeof(Program).Assembly.Location, "--lobby", "host", "--seconds", "30", "--screen-every", "0" })
			start.ArgumentList.Add(arg);
		using var host = Process.Start(start);
		host.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
		host.BeginOutputReadLine();
		try
		{
			var address = Regex.Match(Wait(output, "Hosting at: "), @"Hosting at: (\S+)").Groups[1].Value;
			Lobby.Join = address;
			Game.Boot(Lobby.Name);
			Assert.True(NobleClient.active);
			var clock = Stopwatch.StartNew();
			while (!ClientScene.ready && clock.Elapsed.TotalSeconds < 10)
			{
				Engine.Frame();
				System.Threading.Thread.Sleep(5);
			}
			Assert.True(ClientScene.ready);
			Assert.Empty(GUI.Draw());
			Wait(output, "Server received a client connection.");

			Object.FindObjectOfType<ExampleMirrorNobleNetworkLobbyManager>().StopClient();
			Assert.False(NobleClient.active || NetworkClient.active);
			Assert.Equal(new[] { Lobby.Help }, GUI.Draw());
			Wait(output, "Server lost a client.");
		}
		finally
		{
			Lobby.Join = null;
			host.Kill();
		}
	}

	// The other start's output once it holds the text.
	static string Wait(StringBuilder output, string text)
	{
		var clock = Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < 20)
		{
			lock (output) if (output.ToString().Contains(text)) return output.ToString();
			System.Threading.Thread.Sleep(20);
		}
		lock (output) Assert.Fail("no \"" + text + "\" in the host's output:\n" + output);
		return null;
	}
}
