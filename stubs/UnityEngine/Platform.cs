// Stand-in for Unity's engine: the platform services the scripts call (Android's Java bridge,
// Social, Caching, Network, Handheld, LayerMask). This is no phone: each answers as a desktop player
// with no such service, and logs what it was asked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string mClassName;

		public AndroidJavaObject(string className, params object[] args) { mClassName = className; }

		public void Call(string methodName, params object[] args) { Debug.Log("AndroidJavaObject " + mClassName + "." + methodName); }
		public T Call<T>(string methodName, params object[] args) { Debug.Log("AndroidJavaObject " + mClassName + "." + methodName); return default(T); }
		public void CallStatic(string methodName, params object[] args) { Debug.Log("AndroidJavaClass " + mClassName + "." + methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { Debug.Log("AndroidJavaClass " + mClassName + "." + methodName); return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public void Set<T>(string fieldName, T value) { }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void SetStatic<T>(string fieldName, T value) { }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class Caching
	{
		public static bool CleanCache() { Debug.Log("Caching.CleanCache"); return true; }
		public static bool ClearCache() { return CleanCache(); }
		public static bool ready { get { return true; } }
		public static long spaceOccupied { get { return 0; } }
		public static bool IsVersionCached(string url, int version) { return false; }
	}

	public static class Social
	{
		public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI"); }
		public static void ShowLeaderboardUI() { Debug.Log("Social.ShowLeaderboardUI"); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
		public int port { get { return 0; } }
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}

	public static class Handheld
	{
		public static void Vibrate() { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}

	public struct LayerMask
	{
		int mMask;
		public int value { get { return mMask; } set { mMask = value; } }
		public static implicit operator int(LayerMask m) { return m.mMask; }
		public static implicit operator LayerMask(int i) { LayerMask m = new LayerMask(); m.mMask = i; return m; }

		static readonly string[] sNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public static int NameToLayer(string name) { return Array.IndexOf(sNames, name); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < sNames.Length ? sNames[layer] : string.Empty; }
		public static int GetMask(params string[] names)
		{
			int m = 0;
			foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}
}
