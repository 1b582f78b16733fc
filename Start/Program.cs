/*
 * Runs the game without a window from the command line. It parses the options into a scene, a run
 * length, a key schedule and a seed, boots the scene, then steps the engine one simulated 1/60 s
 * frame at a time. Each frame it holds the scheduled keys and tries any pending typed text. Every
 * few simulated seconds, and once at the end, it prints the visible state as text lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// dotnet run --project Start -- [--scene NAME] [--seconds N] [--keys "T:Key T-T2:Key ..."] [--seed N] [--screen-every S] [--port N] [--type TEXT] [--lobby host|ADDRESS:PORT] [--attract]
public static class Program
{
	const string Usage = "usage: Start [--scene NAME] [--seconds N] [--keys \"T:Key T-T2:Key ...\"] [--seed N] [--screen-every S] [--port N] [--type TEXT] [--lobby host|ADDRESS:PORT] [--attract]";

	public static int Main(string[] args)
	{
		string scene = Boot.FirstScene, keys = "", type = null;
		float seconds = 10, every = 2;
		var seed = 0;
		ushort? port = null;
		List<(int from, int to, KeyCode key)> schedule;
		try
		{
			// Each option that takes a value reads args[++i]. A missing value throws
			// IndexOutOfRangeException, which the catch reports with the usage line and exit code
			// 2.
			for (var i = 0; i < args.Length; i++)
				switch (args[i])
				{
					case "--scene": scene = args[++i]; break;
					case "--seconds": seconds = Number(args[++i]); break;
					case "--keys": keys = args[++i]; break;
					case "--seed": seed = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
					case "--screen-every": every = Number(args[++i]); break;
					case "--port": port = ushort.Parse(args[++i], CultureInfo.InvariantCulture); break;
					case "--type": type = args[++i]; break;
					// Sets the scene as well, so a later --scene on the command line overrides the
					// lobby scene, and an earlier one is overridden by it.
					case "--lobby": scene = Lobby.Name; Lobby.Join = args[++i]; break;
					case "--attract": Extras.Attract = true; break;
					default: throw new FormatException("unknown option " + args[i]);
				}
			schedule = Keys(keys);
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
		{
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine(Usage);
			return 2;
		}

		UnityEngine.Random.InitState(seed);
		// The host listens on the port from the first scene's load on, before the network manager starts hosting.
		UnityAction<Scene, LoadSceneMode> setPort = null;
		// Unsubscribes itself on the first scene load, so the port is set only once, on that first
		// scene's manager.
		setPort = (s, m) => {
			SceneManager.sceneLoaded -= setPort;
			BELTETRANetworkManager.Inst.networkPort = port.Value;
		};
		if (port != null) SceneManager.sceneLoaded += setPort;
		Boot.Start(scene);
		// Rounds to whole frames: 2.5 seconds gives 150 frames.
		var frames = (int)Math.Round(seconds * 60);
		// A zero or negative interval turns periodic prints off. A tiny one such as 0.001 rounds
		// to 0 and is clamped to 1, which prints every frame. The default of 2 gives 120 frames.
		var screenFrames = every > 0 ? Math.Max(1, (int)Math.Round(every * 60)) : int.MaxValue;
		var clock = Stopwatch.StartNew();
		for (var frame = 1; frame <= frames && !Application.QuitRequested; frame++)
		{
			// A key is down while any of its entries covers this frame. Every scheduled key is
			// then set, so keys outside their ranges are released, and a key with overlapping
			// entries stays down.
			var down = schedule.Where(k => frame >= k.from && frame < k.to).Select(k => k.key).ToHashSet();
			foreach (var k in schedule) Input.SetKey(k.key, down.Contains(k.key));
			Engine.Frame();
			// Typing is retried each frame until some input field has focus, then cleared so it
			// happens once.
			if (type != null && Type(type)) type = null;
			// A game on a port keeps to real time, so that another process can talk to it while it runs.
			var ahead = frame / 60.0 - clock.Elapsed.TotalSeconds;
			if ((port != null || Lobby.Join != null) && ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
			// The last frame is skipped here because the final print after the loop covers it.
			if (frame % screenFrames == 0 && frame < frames) Print(Screen());
		}
		// Unity writes the PlayerPrefs when the application quits.
		PlayerPrefs.Save();
		Print(Screen());
		return 0;
	}

	// Types the text into the input field that has the focus, then Enter; false while no field has it.
	public static bool Type(string text)
	{
		var field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.isFocused);
		field?.Type(text);
		return field != null;
	}

	static float Number(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

	// "T:Key" holds the key for the one frame at simulated second T, "T-T2:Key" from T until T2; as frame ranges.
	static List<(int, int, KeyCode)> Keys(string text)
	{
		// The small tolerance keeps float error in T*60 from rounding up a whole frame. "0.5"
		// gives 30, and "1.01" gives 60.6, which rounds up to 61.
		int Frame(string t) => (int)Math.Ceiling(Number(t) * 60 - 1e-4);
		var keys = new List<(int, int, KeyCode)>();
		foreach (var item in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			var parts = item.Split(':');
			// Enum.IsDefined rejects numeric strings such as "9999", which TryParse accepts even
			// when they name no KeyCode.
			if (parts.Length != 2 || !Enum.TryParse(parts[1], true, out KeyCode key) || !Enum.IsDefined(key))
				throw new FormatException("bad key press " + item + " (T:Key or T-T2:Key, Key a KeyCode name)");
			var times = parts[0].Split('-');
			var from = Frame(times[0]);
			// "1-2:Space" holds frames 60 to 119. The end is at least from+1, so a reversed range
			// like "2-1:Space" still holds one frame.
			keys.Add((from, times.Length > 1 ? Math.Max(from + 1, Frame(times[1])) : from + 1, key));
		}
		return keys;
	}

	static void Print(IEnumerable<string> lines)
	{
		foreach (var line in lines) Console.WriteLine(line);
	}

	// The text screen: what a player would see, as text.
	public static List<string> Screen()
	{
		var lines = new List<string> { $"-- screen t={Time.realtimeSinceStartup:F2} scene {SceneManager.GetActiveScene().name}" };
		foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
			if (!string.IsNullOrEmpty(t.text)) lines.Add($"  text {Path(t.transform)}: {Flat(t.text)}");
		foreach (var t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
			if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) lines.Add($"  ui {Path(t.transform)}: {Flat(t.text)}");
		foreach (var f in UnityEngine.Object.FindObjectsOfType<InputField>())
			if (f.isActiveAndEnabled) lines.Add($"  input {Path(f.transform)}: {Flat(f.text)}");
		foreach (var a in UnityEngine.Object.FindObjectsOfType<Animator>())
			if (a.isActiveAndEnabled && a.currentStateName != null) lines.Add($"  animator {Path(a.transform)}: {a.currentStateName}");
		foreach (var b in UnityEngine.Object.FindObjectsOfType<Rigidbody2D>())
			if (b.velocity != Vector2.zero) lines.Add($"  body {Path(b.transform)}: {b.position.x:F2}, {b.position.y:F2}");
		foreach (var p in UnityEngine.Object.FindObjectsOfType<MirrorExamplePlayer>()) lines.Add($"  player {Path(p.transform)}: {p.transform.position.x:F2}, {p.transform.position.y:F2}");
		foreach (var label in GUI.Draw()) lines.Add("  gui " + Flat(label));
		var camera = Camera.main;
		if (camera) lines.Add($"  camera: {camera.transform.position.x:F2}, {camera.transform.position.y:F2} size {camera.orthographicSize:F2}");
		lines.Add("  sounds: " + string.Join(", ", AudioSource.TakeStarted()));
		var loops = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying && a.loop).Select(a => a.clip.name).ToList();
		if (loops.Count > 0) lines.Add("  loops: " + string.Join(", ", loops));
		if (AudioListener.volume == 0) lines.Add("  muted");
		return lines;
	}

	/// <summary>
	/// Joins the names from the root down, for example "Canvas/Panel/Label".
	/// </summary>
	static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

	/// <summary>
	/// Escapes newlines so each entry stays on one output line.
	/// </summary>
	static string Flat(string text) => text.Replace("\n", "\\n");
}
