// Stand-in for Unity's engine: the player loop that the host drives (frames on a virtual clock), the
// scene table the host registers, scene loading, deferred destroys and the engine's object registry.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float FrameTime = 1f / 30f;

		internal static readonly List<GameObject> sRoots = new List<GameObject>();
		internal static bool sCreatingAsset;
		internal static bool sInFrame;

		static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
		static readonly List<string> sSceneOrder = new List<string>();

		class PendingLoad { public string name; public AsyncOperation op; }
		static readonly List<PendingLoad> sPendingLoads = new List<PendingLoad>();

		class PendingDestroy { public Object obj; public float due; }
		static readonly List<PendingDestroy> sPendingDestroys = new List<PendingDestroy>();

		static int sExceptionCount;
		internal static string sLoadedLevelName = string.Empty;
		internal static int sLoadedLevel = -1;
		internal static float sLevelLoadTime;

		public static int ExceptionCount { get { return sExceptionCount; } }

		public static List<GameObject> Roots
		{
			get
			{
				List<GameObject> l = new List<GameObject>();
				foreach (GameObject go in sRoots) if (!go.mDestroyed) l.Add(go);
				return l;
			}
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!sScenes.ContainsKey(name)) sSceneOrder.Add(name);
			sScenes[name] = build;
		}

		internal static int SceneIndex(string name) { return sSceneOrder.IndexOf(name); }

		// The host's layouts of the prefabs that Resources.Load makes, by path.
		internal static readonly Dictionary<string, Action<GameObject>> sPrefabs = new Dictionary<string, Action<GameObject>>();

		public static void RegisterPrefab(string path, Action<GameObject> layout)
		{
			sPrefabs[path.Trim('/')] = layout;
		}

		// A method that a prefab's wiring would call, with its arguments: exceptions are logged and
		// counted, an IEnumerator runs as a coroutine.
		public static void Call(MonoBehaviour target, MethodInfo method, object[] args)
		{
			object r;
			try { r = method.Invoke(target, args); }
			catch (TargetInvocationException e) { ReportException(e.InnerException ?? e, target); return; }
			System.Collections.IEnumerator routine = r as System.Collections.IEnumerator;
			if (routine != null) Scheduler.Start(target, routine, null);
		}

		// A scene that the table doesn't hold is not loaded: the current one stays, as the engine keeps it.
		public static void LoadScene(string name)
		{
			Action build;
			if (name == null || !sScenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in sRoots.ToArray())
				if (!go.mKeepOnLoad && !go.mDestroyed) DestroyNow(go, true);
			sLoadedLevelName = name ?? string.Empty;
			sLoadedLevel = SceneIndex(name);
			sLevelLoadTime = Time.sTime;
			try { build(); }
			catch (Exception e) { ReportException(e, null); }
			foreach (MonoBehaviour mb in ActiveBehaviours())
				Messages.Send(mb, "OnLevelWasLoaded", sLoadedLevel, true);
			UnityEngine.SceneManagement.SceneManager.RaiseLoaded(sLoadedLevelName, sLoadedLevel);
		}

		internal static AsyncOperation QueueLoad(string name)
		{
			PendingLoad p = new PendingLoad();
			p.name = name;
			p.op = new AsyncOperation();
			sPendingLoads.Add(p);
			return p.op;
		}

		public static void Frame()
		{
			sInFrame = true;
			try
			{
				// What a command destroyed between frames is gone before the next one, as at the end
				// of the frame that took the touch.
				RunDestroys();
				WWW.FinishPending();
				if (sPendingLoads.Count > 0)
				{
					PendingLoad[] loads = sPendingLoads.ToArray();
					sPendingLoads.Clear();
					foreach (PendingLoad p in loads)
					{
						LoadScene(p.name);
						p.op.Finish();
					}
				}
				Time.Advance();
				RunStarts();
				Scheduler.RunInvokes();
				// A frame sends no FixedUpdate or OnGUI message, unlike Unity's player loop, which
				// sends both to enabled scripts.
				foreach (MonoBehaviour mb in ActiveBehaviours())
					if (mb.mStarted && mb.mEnabledCalled) Messages.Send(mb, "Update", null, false);
				Scheduler.RunUpdatePhase();
				foreach (MonoBehaviour mb in ActiveBehaviours())
					if (mb.mStarted && mb.mEnabledCalled) Messages.Send(mb, "LateUpdate", null, false);
				Scheduler.RunEndOfFramePhase();
				RunDestroys();
			}
			finally
			{
				sInFrame = false;
			}
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		public static void Seconds(float s)
		{
			int n = (int)Math.Ceiling(s / FrameTime - 1e-3);
			Frames(Math.Max(n, 0));
		}

		public static void Reset()
		{
			foreach (GameObject go in AllObjects()) MarkDestroyed(go);
			sRoots.Clear();
			Scheduler.Clear();
			sPendingLoads.Clear();
			sPendingDestroys.Clear();
			WWW.ClearPending();
			Time.Reset();
			PlayerPrefs.ResetMemory();
			Resources.ClearCache();
			Random.Reset();
			Application.ClearHandlers();
			sExceptionCount = 0;
			sLoadedLevelName = string.Empty;
			sLoadedLevel = -1;
			sLevelLoadTime = 0f;
			Input.sTouches.Clear();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in ActiveBehaviours())
				{
					if (mb.mStarted || !mb.mEnabledCalled || !Object.IsAlive(mb)) continue;
					mb.mStarted = true;
					any = true;
					Messages.Send(mb, "Start", null, false);
				}
				if (!any) break;
			}
		}

		// Every enabled script on an active object, in hierarchy order.
		internal static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject root in sRoots.ToArray()) CollectActive(root, l);
			return l;
		}

		static void CollectActive(GameObject go, List<MonoBehaviour> into)
		{
			if (go.mDestroyed || !go.mActiveSelf) return;
			foreach (Component c in go.mComponents)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.mEnabled && !mb.mDestroyed) into.Add(mb);
			}
			foreach (Transform t in go.mTransform.mChildren) CollectActive(t.mGameObject, into);
		}

		internal static List<GameObject> AllObjects()
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject root in sRoots.ToArray()) Lifecycle.CollectSubtree(root, l);
			l.RemoveAll(g => g.mDestroyed);
			return l;
		}

		// The live objects of a type in the scene (active ones), as FindObjectsOfType gives them.
		internal static List<Object> AllLive(Type type)
		{
			List<Object> l = new List<Object>();
			foreach (GameObject go in AllObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) { l.Add(go); continue; }
				foreach (Component c in go.mComponents)
					if (!c.mDestroyed && type.IsInstanceOfType(c)) l.Add(c);
			}
			return l;
		}

		internal static GameObject FindByPath(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			bool rooted = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			string rest = string.Join("/", parts, 1, parts.Length - 1);
			List<GameObject> candidates = rooted ? Roots : AllObjects();
			foreach (GameObject go in candidates)
			{
				if (go.name != parts[0] || !go.activeInHierarchy) continue;
				if (rest.Length == 0) return go;
				Transform t = go.mTransform.FindExisting(rest);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		internal static void AddRoot(GameObject go) { sRoots.Add(go); }

		static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

		// A MonoBehaviour class of the project (or of a stand-in) by its name.
		internal static Type FindType(string name)
		{
			Type found;
			if (sTypes.TryGetValue(name, out found)) return found;
			Assembly engine = typeof(GameObject).Assembly;
			foreach (int pass in new int[] { 0, 1 })
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					if ((a == engine) != (pass == 1) || a.IsDynamic) continue;
					Type[] types;
					try { types = a.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type t in types)
					{
						if (t == null || t.IsAbstract || t.IsGenericTypeDefinition) continue;
						if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
					}
					if (found != null) break;
				}
				if (found != null) break;
			}
			sTypes[name] = found;
			return found;
		}

		internal static void ReportException(Exception e, Object context)
		{
			sExceptionCount++;
			Debug.LogException(e, context);
		}

		// Destroy

		internal static void ScheduleDestroy(Object obj, float t)
		{
			PendingDestroy p = new PendingDestroy();
			p.obj = obj;
			p.due = Time.sTime + Math.Max(0f, t);
			sPendingDestroys.Add(p);
			GameObject go = obj as GameObject;
			if (go != null && t <= 0f) go.mDestroyPending = true;
		}

		static void RunDestroys()
		{
			foreach (PendingDestroy p in sPendingDestroys.ToArray())
			{
				if (p.due > Time.sTime + 1e-5f) continue;
				sPendingDestroys.Remove(p);
				if (Object.IsAlive(p.obj)) DestroyNow(p.obj, true);
			}
		}

		internal static void DestroyNow(Object obj, bool messages)
		{
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				List<GameObject> subtree = new List<GameObject>();
				Lifecycle.CollectSubtree(go, subtree);
				if (messages && !go.mIsAsset)
				{
					foreach (GameObject g in subtree)
						foreach (Component c in g.mComponents.ToArray()) Lifecycle.Deactivate(c);
					foreach (GameObject g in subtree)
						foreach (Component c in g.mComponents.ToArray())
							if (c.mAwoken && c is MonoBehaviour) Messages.Send(c, "OnDestroy", null, false);
				}
				Transform t = go.mTransform;
				if (t.mParent != null) t.mParent.RemoveChildLink(t);
				else sRoots.Remove(go);
				foreach (GameObject g in subtree) MarkDestroyed(g);
			}
			else if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				if (messages && comp.mGameObject != null && !comp.mGameObject.mIsAsset)
				{
					Lifecycle.Deactivate(comp);
					if (comp.mAwoken && comp is MonoBehaviour) Messages.Send(comp, "OnDestroy", null, false);
				}
				if (comp.mGameObject != null) comp.mGameObject.mComponents.Remove(comp);
				MarkComponentDestroyed(comp);
			}
			else
			{
				obj.mDestroyed = true;
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.mDestroyed = true;
			foreach (Component c in go.mComponents) MarkComponentDestroyed(c);
		}

		static void MarkComponentDestroyed(Component c)
		{
			c.mDestroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Scheduler.StopAll(mb);
				Scheduler.CancelInvoke(mb, null);
			}
		}
	}
}
