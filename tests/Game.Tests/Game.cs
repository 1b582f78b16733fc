using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine is one static world: game tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Boots the game through the start's own builders, as `dotnet run --project Start` does.
static class Game
{
	public static void Boot(string scene = global::Boot.FirstScene, bool keepSaves = false)
	{
		if (!keepSaves) File.Delete(PlayerPrefs.FilePath);
		Engine.Reset();
		Menu.PlayedSplashAnimationAlready = false;
		Menu.ScreenOnLoad = null;
		AudioSource.TakeStarted();
		global::Boot.Start(scene);
		Engine.Frame();
	}

	// Holds the key for one frame, then lets the game run on for the given seconds.
	public static void Press(KeyCode key, float thenRun = 0.2f)
	{
		Input.SetKey(key, true);
		Engine.Frame();
		Input.SetKey(key, false);
		Engine.Run(thenRun);
	}

	// Saved progress goes to a file of this run, which every boot but a kept one clears.
	static Game()
	{
		PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "GameTests-" + Environment.ProcessId + ".txt");
		AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(PlayerPrefs.FilePath);
	}
}
