// Stand-in for Unity's engine: Debug, one line on standard output for each message, with its level;
// Application.logMessageReceived hears each.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static readonly object sLock = new object();

		public static bool isDebugBuild { get { return true; } }

		internal static void Write(LogType type, string message, string stackTrace)
		{
			string line = (message ?? "Null").Replace("\r\n", "\n").Replace("\n", "\\n");
			lock (sLock)
			{
				Console.Out.WriteLine("[" + type + "] " + line);
				Console.Out.Flush();
			}
			Application.Raise(message ?? "Null", stackTrace ?? string.Empty, type);
		}

		// The stack is only taken where someone listens: it is slow to take.
		static string Trace() { return Application.HasLogHandlers ? Environment.StackTrace : string.Empty; }

		static string Str(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Str(message), Trace()); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), Trace()); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), Trace()); }
		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			if (exception == null) { Write(LogType.Exception, "NullReferenceException", string.Empty); return; }
			// Where LOG_STACKTRACE is set, the line also carries the stack, as the engine's console shows it.
			string trace = Environment.GetEnvironmentVariable("LOG_STACKTRACE") != null ? " " + exception.StackTrace : "";
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + trace, exception.StackTrace);
		}

		public static void Break() { }
	}
}
