// Stand-in for Unity's engine: UnityEngine.SceneManagement, over the host's scene table.
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal string mName;
		internal int mIndex;
		public string name { get { return mName; } }
		public int buildIndex { get { return mIndex; } }
		public bool isLoaded { get { return mName == EngineHost.sLoadedLevelName; } }
		public bool IsValid() { return mName != null; }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static void RaiseLoaded(string name, int index)
		{
			Action<Scene, LoadSceneMode> h = sceneLoaded;
			if (h != null) h(Make(name, index), LoadSceneMode.Single);
		}

		static Scene Make(string name, int index)
		{
			Scene s = new Scene();
			s.mName = name;
			s.mIndex = index;
			return s;
		}

		public static Scene GetActiveScene() { return Make(EngineHost.sLoadedLevelName, EngineHost.sLoadedLevel); }
		public static int sceneCount { get { return 1; } }
		public static int sceneCountInBuildSettings { get { return EngineHost.SceneCount; } }

		public static void LoadScene(string sceneName) { EngineHost.QueueLoad(sceneName); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineHost.QueueLoad(sceneName); }
		public static void LoadScene(int sceneBuildIndex) { EngineHost.QueueLoad(EngineHost.SceneName(sceneBuildIndex) ?? sceneBuildIndex.ToString()); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineHost.QueueLoad(sceneName); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return EngineHost.QueueLoad(sceneName); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return EngineHost.QueueLoad(EngineHost.SceneName(sceneBuildIndex) ?? sceneBuildIndex.ToString()); }
	}
}
