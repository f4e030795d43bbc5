// Stand-in for Unity's engine: Resources. A TextAsset comes from Resources/PATH.txt beside the built
// assembly; a GameObject is a blank prefab named after the path's last part, carrying the project's
// MonoBehaviour of that name where there is one; other assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
		static readonly string[] sTextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".lua" };

		internal static void ClearCache() { sCache.Clear(); }

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		static string LastPart(string path)
		{
			int i = path.LastIndexOf('/');
			return i < 0 ? path : path.Substring(i + 1);
		}

		static string TextFile(string path)
		{
			foreach (string ext in sTextExtensions)
			{
				string f = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar) + ext);
				if (File.Exists(f)) return f;
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			if (path == null) return null;
			path = path.Trim('/');
			string key = type.FullName + ":" + path;
			Object cached;
			if (sCache.TryGetValue(key, out cached) && Object.IsAlive(cached)) return cached;
			Object o = Make(path, type);
			if (o != null) sCache[key] = o;
			return o;
		}

		static Object Make(string path, Type type)
		{
			string name = LastPart(path);
			if (type == typeof(Object))
				return TextFile(path) != null ? Make(path, typeof(TextAsset)) : Load(path, typeof(GameObject));
			if (type == typeof(TextAsset))
			{
				string f = TextFile(path);
				return f == null ? null : new TextAsset(name, File.ReadAllBytes(f));
			}
			// Any path gives a new GameObject here, unlike Unity, which returns null when no asset
			// exists at the path.
			if (type == typeof(GameObject)) return Prefab(path, name);
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = (GameObject)Load(path, typeof(GameObject));
				return prefab.GetComponent(type);
			}
			if (type == typeof(Sprite)) return new Sprite(name);
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(name);
			if (type == typeof(AudioClip)) return new AudioClip(name);
			if (type == typeof(Shader)) return new Shader(name);
			if (type == typeof(Material)) return new Material(name);
			if (type == typeof(Font)) return new Font(name);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				return so;
			}
			return null;
		}

		static GameObject Prefab(string path, string name)
		{
			GameObject go = new GameObject(name, true);
			Type t = EngineHost.FindType(name);
			if (t != null && typeof(MonoBehaviour).IsAssignableFrom(t)) go.AddComponent(t);
			Action<GameObject> layout;
			if (EngineHost.sPrefabs.TryGetValue(path, out layout))
			{
				try { layout(go); }
				catch (Exception e) { EngineHost.ReportException(e, go); }
			}
			return go;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			// The asset is loaded and the request finished before returning, unlike Unity, where
			// the request completes in a later frame.
			r.mAsset = Load(path, type);
			r.Finish();
			return r;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded here and the operation is done at once, unlike Unity, which
			// frees unreferenced assets and finishes later.
			AsyncOperation op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}
}
