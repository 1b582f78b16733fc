using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class CupTests
{
	[Fact]
	public void Diag()
	{
		Game.Boot();
		Engine.Run(1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.S);
		Game.Press(KeyCode.Space, 1.5f);
		Game.Press(KeyCode.Space, 1);
		Game.Press(KeyCode.Space, 1.5f);
		Game.Press(KeyCode.Space, 0.5f);
		Game.Press(KeyCode.Space, 1.5f);
		var w = System.Diagnostics.Stopwatch.StartNew();
		for (var i = 0; i < 15; i++)
		{
			Engine.Run(2);
			var all = Resources_All();
			Console.WriteLine($"wall={w.Elapsed.TotalSeconds:F1} t={Time.realtimeSinceStartup} objects={all.Length} " + string.Join(", ", all.GroupBy(n => n).OrderByDescending(g => g.Count()).Take(6).Select(g => g.Key + "=" + g.Count())));
		}
	}

	static string[] Resources_All() => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.name).ToArray();
}
