// Stand-in for Unity's engine: UnityEngine.Object, the base of every engine object, with the engine's
// null semantics (a destroyed object compares equal to null), Instantiate, Destroy and the Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// This stub defines no flags, unlike Unity's HideFlags, which has named values such as
	/// HideInHierarchy and DontSave.
	/// </summary>
	public enum HideFlags { }

	public class Object
	{
		static int sNextId = 1;

		internal bool mDestroyed;
		internal string mName;
		readonly int mInstanceId;

		public HideFlags hideFlags;

		public Object() { mInstanceId = sNextId++; }

		public virtual string name
		{
			get { return mName ?? string.Empty; }
			set { mName = value; }
		}

		internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool aDead = !IsAlive(a), bDead = !IsAlive(b);
			if (aDead && bDead) return true;
			if (aDead || bDead) return false;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (ReferenceEquals(other, null)) return !IsAlive(this);
			if (ReferenceEquals(o, null)) return false;
			return this == o;
		}

		public override int GetHashCode() { return mInstanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Instantiate
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, null, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, position, rotation); }

		// Destroy
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			EngineHost.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored here, so assets are destroyed either way, unlike Unity,
		/// which refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!IsAlive(obj)) return;
			EngineHost.DestroyNow(obj, true);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			go.transform.root.gameObject.mKeepOnLoad = true;
		}

		// Find
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineHost.AllLive(type)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> all = EngineHost.AllLive(typeof(T));
			T[] result = new T[all.Count];
			for (int i = 0; i < all.Count; i++) result[i] = (T)all[i];
			return result;
		}
	}
}
