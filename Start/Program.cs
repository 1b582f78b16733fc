using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// dotnet run --project Start -- [--scene NAME] [--seconds N] [--keys "T:Key T-T2:Key ..."] [--seed N] [--screen-every S]
public static class Program
{
	const string Usage = "usage: Start [--scene NAME] [--seconds N] [--keys \"T:Key T-T2:Key ...\"] [--seed N] [--screen-every S]";

	public static int Main(string[] args)
	{
		string scene = Boot.FirstScene, keys = "";
		float seconds = 10, every = 2;
		var seed = 0;
		List<(int from, int to, KeyCode key)> schedule;
		try
		{
			for (var i = 0; i < args.Length; i++)
				switch (args[i])
				{
					case "--scene": scene = args[++i]; break;
					case "--seconds": seconds = Number(args[++i]); break;
					case "--keys": keys = args[++i]; break;
					case "--seed": seed = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
					case "--screen-every": every = Number(args[++i]); break;
					default: throw new FormatException("unknown option " + args[i]);
				}
			schedule = Keys(keys);
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine(Usage);
			return 2;
		}

		UnityEngine.Random.InitState(seed);
		Boot.Start(scene);
		var frames = (int)Math.Round(seconds * 60);
		var screenFrames = every > 0 ? Math.Max(1, (int)Math.Round(every * 60)) : int.MaxValue;
		for (var frame = 1; frame <= frames && !Application.QuitRequested; frame++)
		{
			var down = schedule.Where(k => frame >= k.from && frame < k.to).Select(k => k.key).ToHashSet();
			foreach (var k in schedule) Input.SetKey(k.key, down.Contains(k.key));
			Engine.Frame();
			if (frame % screenFrames == 0 && frame < frames) Print(Screen());
		}
		Print(Screen());
		return 0;
	}

	static float Number(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

	// "T:Key" holds the key for the one frame at simulated second T, "T-T2:Key" from T until T2; as frame ranges.
	static List<(int, int, KeyCode)> Keys(string text)
	{
		int Frame(string t) => (int)Math.Ceiling(Number(t) * 60 - 1e-4);
		var keys = new List<(int, int, KeyCode)>();
		foreach (var item in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			var parts = item.Split(':');
			if (parts.Length != 2 || !Enum.TryParse(parts[1], true, out KeyCode key) || !Enum.IsDefined(key))
				throw new FormatException("bad key press " + item + " (T:Key or T-T2:Key, Key a KeyCode name)");
			var times = parts[0].Split('-');
			var from = Frame(times[0]);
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
		foreach (var a in UnityEngine.Object.FindObjectsOfType<Animator>())
			if (a.isActiveAndEnabled && a.currentStateName != null) lines.Add($"  animator {Path(a.transform)}: {a.currentStateName}");
		foreach (var b in UnityEngine.Object.FindObjectsOfType<Rigidbody2D>())
			if (b.velocity != Vector2.zero) lines.Add($"  body {Path(b.transform)}: {b.position.x:F2}, {b.position.y:F2}");
		foreach (var label in GUI.Draw()) lines.Add("  gui " + Flat(label));
		lines.Add("  sounds: " + string.Join(", ", AudioSource.TakeStarted()));
		return lines;
	}

	static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

	static string Flat(string text) => text.Replace("\n", "\\n");
}
