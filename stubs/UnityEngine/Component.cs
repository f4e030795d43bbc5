// Stand-in for Unity's engine: Component and Behaviour, what every script and engine part attached to
// a GameObject derives from.
using System;
using System.Collections.Generic;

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

		public string tag
		{
			get { return mGameObject != null ? mGameObject.tag : "Untagged"; }
			set { if (mGameObject != null) mGameObject.tag = value; }
		}

		public bool CompareTag(string t) { return mGameObject != null && mGameObject.CompareTag(t); }

		public T GetComponent<T>() { return mGameObject == null ? default(T) : mGameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return mGameObject == null ? null : mGameObject.GetComponent(type); }
		public Component GetComponent(string type) { return mGameObject == null ? null : mGameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return mGameObject == null ? new T[0] : mGameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return mGameObject == null ? new Component[0] : mGameObject.GetComponents(type); }
		public void GetComponents<T>(List<T> results) { results.Clear(); if (mGameObject != null) mGameObject.GetComponents<T>(results); }
		public T GetComponentInChildren<T>() { return mGameObject == null ? default(T) : mGameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject == null ? default(T) : mGameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return mGameObject == null ? null : mGameObject.GetComponentInChildren(type); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return mGameObject == null ? null : mGameObject.GetComponentInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return mGameObject == null ? new T[0] : mGameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject == null ? new T[0] : mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return mGameObject == null ? new Component[0] : mGameObject.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return mGameObject == null ? new Component[0] : mGameObject.GetComponentsInChildren(type, includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); if (mGameObject != null) mGameObject.GetComponentsInChildren<T>(includeInactive, results); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren<T>(false, results); }
		public T GetComponentInParent<T>() { return mGameObject == null ? default(T) : mGameObject.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type type) { return mGameObject == null ? null : mGameObject.GetComponentInParent(type); }
		public T[] GetComponentsInParent<T>() { return mGameObject == null ? new T[0] : mGameObject.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return mGameObject == null ? new T[0] : mGameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { if (mGameObject != null) mGameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { if (mGameObject != null) mGameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { if (mGameObject != null) mGameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { if (mGameObject != null) mGameObject.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName) { if (mGameObject != null) mGameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { if (mGameObject != null) mGameObject.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { if (mGameObject != null) mGameObject.SendMessageUpwards(methodName, value, options); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { if (mGameObject != null) mGameObject.SendMessageUpwards(methodName, options); }
		public void BroadcastMessage(string methodName) { if (mGameObject != null) mGameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { if (mGameObject != null) mGameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { if (mGameObject != null) mGameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { if (mGameObject != null) mGameObject.BroadcastMessage(methodName, parameter, options); }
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

		public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
	}
}
