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

		public void CallStatic(string methodName, params object[] args) { Debug.Log("AndroidJavaClass " + mClassName + "." + methodName); }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class Caching
	{
		public static bool CleanCache() { Debug.Log("Caching.CleanCache"); return true; }
	}

	public static class Social
	{
		public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI"); }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}
}
