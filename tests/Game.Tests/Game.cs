using UnityEngine;
using Xunit;

// The engine is one static world: game tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Boots the game through the start's own builders, as `dotnet run --project Start` does.
static class Game
{
	public static void Boot(string scene = global::Boot.FirstScene)
	{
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
}
