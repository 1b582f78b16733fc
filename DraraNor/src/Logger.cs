/*
 * Routes each message by level: Error and Fatal go to errorLogger, Warn goes to warnLogger and the
 * rest go to logger, and any of these sinks can be replaced.
 */
using System;

namespace DraraNor {
	public static class Logger {
		public enum Level { Developer, Info, Warn, Error, Fatal }

		// Messages below this level are dropped.
		public static Level logLevel = Level.Info;
		public static Action<object> logger = Console.WriteLine;
		public static Action<object> warnLogger = Console.WriteLine;
		public static Action<object> errorLogger = Console.Error.WriteLine;

		public static void Log(string message, Level level = Level.Info) {
			// With the default Info, Developer messages are dropped.
			if (level < logLevel)
				return;
			if (level >= Level.Error)
				errorLogger(message);
			else if (level == Level.Warn)
				warnLogger(message);
			else
				logger(message);
		}
	}
}
