// Stand-in for Unity's engine: PlayerPrefs, kept in memory and, where PLAYERPREFS_FILE names a file,
// loaded from it at first use and saved to it on each change and on Save().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> sValues;   // key -> { "int" | "float" | "string", value }
		static readonly object sLock = new object();

		static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"); } }

		static Dictionary<string, string[]> Values
		{
			get
			{
				if (sValues == null)
				{
					sValues = new Dictionary<string, string[]>();
					string path = FilePath;
					if (!string.IsNullOrEmpty(path) && File.Exists(path))
					{
						try
						{
							Dictionary<string, string[]> loaded = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
							if (loaded != null) sValues = loaded;
						}
						catch (Exception e)
						{
							Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
						}
					}
				}
				return sValues;
			}
		}

		internal static void ResetMemory()
		{
			lock (sLock) sValues = null;
		}

		static void Set(string key, string type, string value)
		{
			lock (sLock)
			{
				Values[key] = new string[] { type, value };
				// Writes the file on each change, unlike Unity, which keeps changes in memory
				// until Save or quit.
				Write();
			}
		}

		static string[] Get(string key)
		{
			lock (sLock)
			{
				string[] v;
				return key != null && Values.TryGetValue(key, out v) ? v : null;
			}
		}

		static void Write()
		{
			string path = FilePath;
			if (string.IsNullOrEmpty(path)) return;
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, JsonSerializer.Serialize(Values));
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value ?? string.Empty); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			string[] v = Get(key);
			return v != null && v[0] == "int" ? int.Parse(v[1], CultureInfo.InvariantCulture) : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string[] v = Get(key);
			return v != null && v[0] == "float" ? float.Parse(v[1], CultureInfo.InvariantCulture) : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue)
		{
			string[] v = Get(key);
			return v != null && v[0] == "string" ? v[1] : defaultValue;
		}

		public static bool HasKey(string key) { return Get(key) != null; }

		public static void DeleteKey(string key)
		{
			lock (sLock)
			{
				if (key != null && Values.Remove(key)) Write();
			}
		}

		public static void DeleteAll()
		{
			lock (sLock)
			{
				Values.Clear();
				Write();
			}
		}

		public static void Save()
		{
			lock (sLock) Write();
		}
	}
}
