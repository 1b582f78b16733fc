// Stand-in for UnityEngine: Application and Screen.
namespace UnityEngine
{
	public static class Application
	{
		internal static bool quitRequested;

		public static bool isPlaying => true;
		public static string version => "1.0";

		// Stand-in only: true once the game asked to quit; the host stops then.
		public static bool QuitRequested => quitRequested;
		public static void Quit() => quitRequested = true;
	}

	public static class Screen
	{
		public static int width => 1920;
		public static int height => 1080;
	}
}
