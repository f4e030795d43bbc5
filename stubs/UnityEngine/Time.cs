// Stand-in for Unity's engine: Time, a virtual clock that the player loop advances by 1/30 s a frame.
namespace UnityEngine
{
	public static class Time
	{
		internal static float sTime;
		static float sUnscaledTime;
		static float sDeltaTime;
		static float sRealtime;
		static int sFrameCount;
		static float sTimeScale = 1f;

		public static float time { get { return sTime; } }
		public static float deltaTime { get { return sDeltaTime; } }
		public static float unscaledTime { get { return sUnscaledTime; } }
		public static float unscaledDeltaTime { get { return EngineHost.FrameTime; } }
		/// <summary>
		/// realtimeSinceStartup here advances by the fixed frame step in Advance, unlike Unity,
		/// which reads the wall clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return sRealtime; } }
		public static int frameCount { get { return sFrameCount; } }

		public static float timeScale
		{
			get { return sTimeScale; }
			set { sTimeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance()
		{
			sFrameCount++;
			sDeltaTime = EngineHost.FrameTime * sTimeScale;
			sTime += sDeltaTime;
			sUnscaledTime += EngineHost.FrameTime;
			sRealtime += EngineHost.FrameTime;
		}

		internal static void Reset()
		{
			sTime = 0f;
			sUnscaledTime = 0f;
			sDeltaTime = 0f;
			sRealtime = 0f;
			sFrameCount = 0;
			sTimeScale = 1f;
		}
	}
}
