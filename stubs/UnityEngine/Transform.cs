// Stand-in for Unity's engine: Transform, the hierarchy (parent, ordered children, Find by path) and
// local/world position, rotation and scale computed for real.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only Self is declared, unlike Unity, whose Space also has World as 0.
	/// </summary>
	public enum Space { Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();

		Vector3 mLocalPosition = Vector3.zero;
		Quaternion mLocalRotation = Quaternion.identity;
		Vector3 mLocalScale = Vector3.one;

		public bool hasChanged;

		internal Transform() { }

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; hasChanged = true; } }

		public Vector3 position
		{
			get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p);
			return mParent == null ? local : mParent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = mParent == null ? p : mParent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(mLocalRotation) * (local - mLocalPosition);
			return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		// Hierarchy

		public Transform parent
		{
			get { return mParent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; }
		}

		public int childCount { get { return mChildren.Count; } }

		// A child that the missing prefab would have held is made blank when it is asked for.
		public Transform GetChild(int index)
		{
			while (index >= mChildren.Count && index >= 0) BlankChild("Child" + mChildren.Count);
			// An index at or past childCount grows blank children until it exists, unlike Unity,
			// which throws for it; a negative index still throws from the list.
			return mChildren[index];
		}

		Transform BlankChild(string name)
		{
			GameObject child = new GameObject(name, mGameObject.mIsAsset);
			child.mBlankDepth = mGameObject.mBlankDepth + 1;
			Lifecycle.Reparent(child.mTransform, this);
			return child.mTransform;
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(mChildren).GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, mParent)) return;
			for (Transform t = p; t != null; t = t.mParent)
				if (ReferenceEquals(t, this)) return;
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			Lifecycle.Reparent(this, p);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = mParent == null ? Vector3.one : mParent.lossyScale;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
		}

		internal void RemoveChildLink(Transform child) { mChildren.Remove(child); }

		public void SetAsLastSibling()
		{
			if (mParent == null) return;
			mParent.mChildren.Remove(this);
			mParent.mChildren.Add(this);
		}

		public int GetSiblingIndex()
		{
			if (mParent != null) return mParent.mChildren.IndexOf(this);
			return EngineHost.sRoots.IndexOf(mGameObject);
		}

		public void DetachChildren()
		{
			foreach (Transform c in new List<Transform>(mChildren)) c.SetParent(null);
		}

		// A child by path ("a/b/c"), inactive ones included.
		public Transform Find(string path)
		{
			Transform found = FindExisting(path);
			if (found != null || path == null) return found;
			// Each missing part of the path is made as a blank child here, so a non-null path
			// never gives null, unlike Unity's Find, which returns null when nothing matches.
			Transform cur = this;
			foreach (string part in path.Split('/'))
				if (part.Length > 0) cur = cur.FindExisting(part) ?? cur.BlankChild(part);
			return cur;
		}

		internal Transform FindExisting(string path)
		{
			if (path == null) return null;
			Transform cur = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in cur.mChildren)
					if (!c.mGameObject.mDestroyed && c.mGameObject.name == part) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}

		public Transform FindChild(string path) { return Find(path); }
	}
}
