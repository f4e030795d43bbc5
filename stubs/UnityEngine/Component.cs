// Stand-in for Unity's engine: Component and Behaviour, what every script and engine part attached to
// a GameObject derives from.

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;
		internal bool mAwoken;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject == null ? null : mGameObject.mTransform; } }

		public override string name
		{
			get { return mGameObject != null ? mGameObject.name : base.name; }
			set { if (mGameObject != null) mGameObject.name = value; else base.name = value; }
		}

		public T GetComponent<T>() { return mGameObject == null ? default(T) : mGameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return mGameObject == null ? null : mGameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return mGameObject == null ? new T[0] : mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject == null ? default(T) : mGameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return mGameObject == null ? new T[0] : mGameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject == null ? new T[0] : mGameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;
		internal bool mEnabledCalled;    // OnEnable ran and OnDisable has not yet

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				Lifecycle.EnabledChanged(this);
			}
		}
	}
}
