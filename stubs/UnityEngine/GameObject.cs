// Stand-in for Unity's engine: GameObject, with its components, active state, tag and layer, the
// Find calls and the messages. Every GameObject here is "blank": it gives any component asked of it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal Transform mTransform;
		internal bool mActiveSelf = true;
		internal bool mKeepOnLoad;
		internal bool mIsAsset;          // a prefab (from Resources or kept aside): in no scene, gets no messages
		internal int mBlankDepth;        // how deep this object sits below the blank object that made it
		internal bool mDestroyPending;

		string mTag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, EngineHost.sCreatingAsset) { }

		internal GameObject(string name, bool asset)
		{
			mName = name;
			mIsAsset = asset;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (!asset) EngineHost.AddRoot(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return mTransform; } }

		public string tag
		{
			get { return mTag; }
			// Any string is taken as the tag, and null or empty gives "Untagged", unlike Unity,
			// which accepts only tags defined in its tag list.
			set { mTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (mIsAsset || mDestroyed) return false;
				for (Transform t = mTransform; t != null; t = t.mParent)
					if (!t.mGameObject.mActiveSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			if (mIsAsset) { mActiveSelf = value; return; }
			List<GameObject> subtree = new List<GameObject>();
			Lifecycle.CollectSubtree(this, subtree);
			bool[] before = new bool[subtree.Count];
			for (int i = 0; i < subtree.Count; i++) before[i] = subtree[i].activeInHierarchy;
			mActiveSelf = value;
			Lifecycle.ApplyActiveChange(subtree, before);
		}

		// Components

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) { return Lifecycle.AddComponent(this, type); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			Component c = FindOwn(type);
			// A component that is missing is added to this object and returned, unlike Unity,
			// whose GetComponent gives null; types CanAdd refuses (abstract, interfaces, Transform
			// and the base classes) still give null.
			if (c == null && !mDestroyed) c = Lifecycle.AddAsked(this, type);
			return c;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in mComponents)
				if (c.GetType().Name == type) return c;
			Type t = EngineHost.FindType(type);
			return t == null ? null : GetComponent(t);
		}

		internal Component FindOwn(Type type)
		{
			foreach (Component c in mComponents)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		internal void CollectOwn(Type type, List<Component> into)
		{
			foreach (Component c in mComponents)
				if (type.IsInstanceOfType(c)) into.Add(c);
		}

		public T[] GetComponents<T>() { return Lifecycle.Cast<T>(GetComponents(typeof(T))); }

		public Component[] GetComponents(Type type)
		{
			List<Component> l = new List<Component>();
			CollectOwn(type, l);
			return l.ToArray();
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component c = Lifecycle.FindInChildren(this, type, includeInactive);
			// Where nothing in the subtree matches, the component is added to this object itself,
			// unlike Unity, which gives null; that happens when includeInactive is set, the object
			// is active in the hierarchy or it is an asset.
			if (c == null && !mDestroyed && (includeInactive || activeInHierarchy || mIsAsset)) c = Lifecycle.AddAsked(this, type);
			return c;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Lifecycle.Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> l = new List<Component>();
			if (includeInactive || mIsAsset || activeInHierarchy) Lifecycle.CollectInChildren(this, type, includeInactive, l);
			return l.ToArray();
		}

		// Messages

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value, value != null);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> all = new List<GameObject>();
			Lifecycle.CollectSubtree(this, all);
			bool received = false;
			foreach (GameObject go in all) received |= Messages.SendToObject(go, methodName, parameter, parameter != null);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// Find

		public static GameObject Find(string name) { return EngineHost.FindByPath(name); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in EngineHost.AllObjects())
				if (go.mTag == tag && go.activeInHierarchy) return go;
			return null;
		}
	}
}
