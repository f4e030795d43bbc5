// Stand-in for Unity's engine: Application (scene loading through the host's table, the log event,
// paths and platform facts of a desktop player), Screen, SystemInfo and the handheld odds and ends.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		internal static bool HasLogHandlers { get { return logMessageReceived != null || logMessageReceivedThreaded != null; } }

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			LogCallback h = logMessageReceived;
			if (h != null) h(condition, stackTrace, type);
			h = logMessageReceivedThreaded;
			if (h != null) h(condition, stackTrace, type);
		}

		internal static void ClearHandlers()
		{
			logMessageReceived = null;
			logMessageReceivedThreaded = null;
			sQuitRequested = false;
		}

		[Obsolete("Use SceneManager.LoadSceneAsync")]
		public static AsyncOperation LoadLevelAsync(string name) { return EngineHost.QueueLoad(name); }

		public static string loadedLevelName { get { return EngineHost.sLoadedLevelName; } }

		static bool sQuitRequested;

		// The player keeps running: a quit is only recorded and logged.
		public static void Quit()
		{
			sQuitRequested = true;
			Debug.Log("Application.Quit");
		}

		/// <summary>
		/// The URL is only logged, whereas Unity hands it to the system to open, for example in the
		/// browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }

		/// <summary>
		/// The folder comes from PERSISTENT_DATA_PATH or a fixed folder under the temp path and is
		/// created on each read, whereas Unity picks a per-application folder for the platform.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-persistent");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Both sizes are fixed and settable here, whereas Unity's are read-only and report the
		/// real window or screen.
		/// </summary>
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Desktop"; } }

		// Stable for the machine, as a device's identifier is.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = Environment.GetEnvironmentVariable("DEVICE_UNIQUE_IDENTIFIER");
				if (!string.IsNullOrEmpty(id)) return id;
				using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
				{
					byte[] h = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName));
					return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
				}
			}
		}

		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}
}
