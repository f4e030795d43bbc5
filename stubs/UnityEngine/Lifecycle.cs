// Stand-in for Unity's engine: adding components (with the blank object's inspector fields), Awake,
// OnEnable and OnDisable as objects activate and deactivate, and the hierarchy's links.
using System;
using System.Collections.Generic;
using System.Reflection;

// The engine's serialization rules are the runtime's field and type flags ([NonSerialized], [Serializable]).
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
	internal static class Lifecycle
	{
		// How many levels of blank children an inspector field can make below the object that asked.
		internal const int MaxBlankDepth = 3;

		internal static void CollectSubtree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform c in go.mTransform.mChildren.ToArray()) CollectSubtree(c.mGameObject, into);
		}

		internal static T[] Cast<T>(Component[] cs)
		{
			T[] r = new T[cs.Length];
			for (int i = 0; i < cs.Length; i++) r[i] = (T)(object)cs[i];
			return r;
		}

		internal static Component FindInChildren(GameObject go, Type type, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy && !go.mIsAsset) return null;
			if (!includeInactive && go.mIsAsset && !go.mActiveSelf) return null;
			Component c = go.FindOwn(type);
			if (c != null) return c;
			foreach (Transform t in go.mTransform.mChildren)
			{
				c = FindInChildren(t.mGameObject, type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		internal static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> into)
		{
			if (!includeInactive && !go.mActiveSelf) return;
			go.CollectOwn(type, into);
			foreach (Transform t in go.mTransform.mChildren) CollectInChildren(t.mGameObject, type, includeInactive, into);
		}

		static bool CanAdd(Type type)
		{
			return type != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
				&& !type.ContainsGenericParameters && !typeof(Transform).IsAssignableFrom(type)
				&& type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour)
				&& type != typeof(Renderer) && type != typeof(Collider);
		}

		// A blank object gives the component asked of it, as the missing prefab would have held it.
		internal static Component AddAsked(GameObject go, Type type)
		{
			if (!CanAdd(type)) return null;
			return AddComponent(go, type);
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (!Object.IsAlive(go)) return null;
			if (type == typeof(Transform)) return go.mTransform;
			if (!CanAdd(type))
			{
				Debug.LogError("AddComponent: '" + (type == null ? "null" : type.Name) + "' can't be added to '" + go.name + "'");
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && go.FindOwn(req) == null && CanAdd(req)) AddComponent(go, req);
			}
			Component c = Create(type);
			if (c == null) return null;
			c.mGameObject = go;
			go.mComponents.Add(c);
			if (go.mBlankDepth < MaxBlankDepth) FillBlankFields(c, go);
			if (!go.mIsAsset && go.activeInHierarchy) Activate(c);
			return c;
		}

		internal static Component Create(Type type)
		{
			try
			{
				return (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				EngineHost.ReportException(e.InnerException ?? e, null);
				return null;
			}
		}

		// Inspector fields: public or [SerializeField], not [HideInInspector], not [NonSerialized], not static,
		// of type GameObject or of a component type, declared by the project's own scripts.
		internal static IEnumerable<FieldInfo> InspectorObjectFields(Type type)
		{
			foreach (FieldInfo f in InspectorFields(type))
				if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) yield return f;
		}

		internal static IEnumerable<FieldInfo> InspectorFields(Type type)
		{
			Assembly engine = typeof(GameObject).Assembly;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				if (t.Assembly == engine) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					if (f.IsDefined(typeof(HideInInspector), true)) continue;
					yield return f;
				}
			}
		}

		static void FillBlankFields(Component c, GameObject go)
		{
			// Serialized arrays, lists and strings are never null: they come empty.
			foreach (FieldInfo f in InspectorFields(c.GetType()))
			{
				if (!ReferenceEquals(f.GetValue(c), null)) continue;
				Type ft = f.FieldType;
				if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
				else if (ft == typeof(string)) f.SetValue(c, string.Empty);
			}
			// An unassigned GameObject, Transform or component field gets the live instance of a
			// type kept in a static instance field, or else a new child named after the field,
			// unlike Unity, which leaves it null; objects at depth MaxBlankDepth get no fill, so
			// below three levels such fields stay null.
			foreach (FieldInfo f in InspectorObjectFields(c.GetType()))
			{
				if (!ReferenceEquals(f.GetValue(c), null)) continue;
				Type ft = f.FieldType;
				if (ft != typeof(GameObject) && ft != typeof(Transform) && !CanAdd(ft)) continue;
				Component single = LiveSingleton(ft);
				if (single != null) { f.SetValue(c, single); continue; }
				GameObject child = new GameObject(f.Name, go.mIsAsset);
				child.mBlankDepth = go.mBlankDepth + 1;
				Reparent(child.mTransform, go.mTransform);
				object value;
				if (ft == typeof(GameObject)) value = child;
				else if (ft == typeof(Transform)) value = child.mTransform;
				else value = AddComponent(child, ft);
				f.SetValue(c, value);
			}
		}

		// A script kept in a static "instance" is one of a kind: a field of its type means that one.
		static Component LiveSingleton(Type type)
		{
			const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			FieldInfo f = type.GetField("instance", statics) ?? type.GetField("Instance", statics);
			if (f == null || !type.IsAssignableFrom(f.FieldType)) return null;
			object v = f.GetValue(null);
			Component c = v as Component;
			return Object.IsAlive(c) && c.mGameObject != null && !c.mGameObject.mIsAsset ? c : null;
		}

		// The component's object is active: Awake once, then OnEnable where enabled.
		internal static void Activate(Component c)
		{
			if (!Object.IsAlive(c)) return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (!c.mAwoken)
			{
				c.mAwoken = true;
				if (mb != null)
				{
					// OnValidate is sent before each Awake here, unlike Unity, which calls
					// OnValidate only in the Editor.
					Messages.Send(mb, "OnValidate", null, false);
					Messages.Send(mb, "Awake", null, false);
				}
			}
			Behaviour b = c as Behaviour;
			if (b != null && Object.IsAlive(b) && b.mEnabled && !b.mEnabledCalled && b.mGameObject.activeInHierarchy)
			{
				b.mEnabledCalled = true;
				if (mb != null) Messages.Send(mb, "OnEnable", null, false);
			}
		}

		internal static void Deactivate(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || !b.mEnabledCalled) return;
			b.mEnabledCalled = false;
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb != null)
			{
				Messages.Send(mb, "OnDisable", null, false);
				Scheduler.StopAll(mb);
			}
		}

		internal static void ApplyActiveChange(List<GameObject> subtree, bool[] before)
		{
			for (int i = 0; i < subtree.Count; i++)
			{
				GameObject go = subtree[i];
				if (!Object.IsAlive(go)) continue;
				bool now = go.activeInHierarchy;
				if (now == before[i]) continue;
				foreach (Component c in go.mComponents.ToArray())
				{
					if (!Object.IsAlive(c)) continue;
					// A message may have changed the state meanwhile.
					if (go.activeInHierarchy != now) break;
					if (now) Activate(c); else Deactivate(c);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!Object.IsAlive(b) || b.mGameObject == null || !b.mAwoken || !b.mGameObject.activeInHierarchy) return;
			if (b.mEnabled) Activate(b); else Deactivate(b);
		}

		internal static void Reparent(Transform t, Transform newParent)
		{
			GameObject go = t.mGameObject;
			List<GameObject> subtree = new List<GameObject>();
			CollectSubtree(go, subtree);
			bool[] before = new bool[subtree.Count];
			for (int i = 0; i < subtree.Count; i++) before[i] = subtree[i].activeInHierarchy;

			if (t.mParent != null) t.mParent.RemoveChildLink(t);
			else EngineHost.sRoots.Remove(go);
			t.mParent = newParent;
			bool asset = newParent != null ? newParent.mGameObject.mIsAsset : go.mIsAsset;
			foreach (GameObject g in subtree) g.mIsAsset = asset;
			if (newParent != null) newParent.mChildren.Add(t);
			else if (!asset) EngineHost.sRoots.Add(go);
			t.hasChanged = true;

			ApplyActiveChange(subtree, before);
		}

		// A prefab copy joins the scene: its active parts awake.
		internal static void EnterScene(GameObject root, Transform parent)
		{
			List<GameObject> subtree = new List<GameObject>();
			CollectSubtree(root, subtree);
			bool[] before = new bool[subtree.Count];
			bool asset = parent != null && parent.mGameObject.mIsAsset;
			foreach (GameObject g in subtree) g.mIsAsset = asset;
			if (parent != null) { root.mTransform.mParent = parent; parent.mChildren.Add(root.mTransform); }
			else EngineHost.sRoots.Add(root);
			ApplyActiveChange(subtree, before);
		}
	}
}
