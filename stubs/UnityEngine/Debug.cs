// Stand-in for UnityEngine: Debug prints each message with the simulated time to stdout.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Print(string kind, object message) => Console.WriteLine($"[t={Time.realtimeSinceStartup:F2}] {kind}{message}");

		public static void Log(object message) => Print("", message);
		public static void LogWarning(object message) => Print("Warning: ", message);
		public static void LogError(object message) => Print("Error: ", message);
		public static void LogException(Exception e) => Print("Exception: ", e);
	}
}
