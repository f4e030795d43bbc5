// Stand-in for Unity's engine: UnityEngine.Events, the serializable event lists scripts expose.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction<T0>> mCalls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { mCalls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in mCalls.ToArray()) a(arg0); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction<T0, T1>> mCalls = new List<UnityAction<T0, T1>>();
		/// <summary>
		/// This event type has no AddListener here, so mCalls stays empty and Invoke calls nothing,
		/// unlike Unity, where listeners added by code or set in the inspector run.
		/// </summary>
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in mCalls.ToArray()) a(arg0, arg1); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction<T0, T1, T2>> mCalls = new List<UnityAction<T0, T1, T2>>();
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in mCalls.ToArray()) a(arg0, arg1, arg2); }
	}
}
