// Stand-in for Unity's engine: UnityEngine.SceneManagement, over the host's scene table.
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Only Single here; Unity also has Additive.
	/// </summary>
	public enum LoadSceneMode { Single = 0 }

	public struct Scene
	{
		internal string mName;
		internal int mIndex;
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
	}
}
