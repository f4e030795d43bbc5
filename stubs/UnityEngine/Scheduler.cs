// Stand-in for Unity's engine: coroutines (with every yield the game uses) and Invoke/InvokeRepeating,
// stepped by the player loop on the virtual clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Scheduler
	{
		internal static readonly List<Coroutine> sRunning = new List<Coroutine>();

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
			public bool cancelled;
		}

		static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();

		internal static void Clear()
		{
			foreach (Coroutine c in sRunning) c.mDone = true;
			sRunning.Clear();
			sInvokes.Clear();
		}

		static int NextFrame { get { return Time.frameCount + 1; } }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co.mOwner = owner;
			co.mRoot = routine;
			co.mMethodName = methodName;
			co.mStack.Add(routine);
			sRunning.Add(co);
			Step(co);
			return co;
		}

		static bool OwnerGone(Coroutine co)
		{
			MonoBehaviour o = co.mOwner;
			if (ReferenceEquals(o, null)) return false;
			if (o.mDestroyed) return true;
			return o.mGameObject != null && (o.mGameObject.mDestroyed || !o.mGameObject.activeInHierarchy);
		}

		// Runs the coroutine until it yields something to wait for, or ends.
		static void Step(Coroutine co)
		{
			while (!co.mDone)
			{
				if (OwnerGone(co)) { Finish(co); return; }
				IEnumerator top = co.mStack[co.mStack.Count - 1];
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					EngineHost.ReportException(e, co.mOwner);
					Finish(co);
					return;
				}
				if (co.mDone) return;
				if (!moved)
				{
					co.mStack.RemoveAt(co.mStack.Count - 1);
					if (co.mStack.Count == 0) { Finish(co); ResumeWaiters(co); return; }
					continue;
				}
				object y = top.Current;
				co.mWaitFor = y;
				co.mReadyFrame = NextFrame;
				if (y is IEnumerator)
				{
					co.mStack.Add((IEnumerator)y);
					co.mWaitFor = null;
					continue;
				}
				if (y is WaitForSeconds) co.mWaitUntil = Time.time + ((WaitForSeconds)y).mSeconds;
				else if (y is WaitForEndOfFrame) co.mReadyFrame = EngineHost.sInFrame ? Time.frameCount : NextFrame;
				return;
			}
		}

		// A coroutine that waited for this one goes on at once, as the engine does.
		static void ResumeWaiters(Coroutine done)
		{
			foreach (Coroutine co in sRunning.ToArray())
				if (!co.mDone && ReferenceEquals(co.mWaitFor, done) && co.mReadyFrame <= Time.frameCount) Step(co);
		}

		static void Finish(Coroutine co)
		{
			co.mDone = true;
			co.mStack.Clear();
			sRunning.Remove(co);
		}

		static bool Ready(Coroutine co)
		{
			if (co.mDone || co.mReadyFrame > Time.frameCount) return false;
			object y = co.mWaitFor;
			if (y == null) return true;
			if (y is WaitForEndOfFrame) return false;
			if (y is WaitForSeconds) return Time.time >= co.mWaitUntil - 1e-5f;
			if (y is Coroutine) return ((Coroutine)y).mDone;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			return true;
		}

		// The coroutines' turn after Update.
		internal static void RunUpdatePhase()
		{
			foreach (Coroutine co in sRunning.ToArray())
				if (Ready(co)) Step(co);
		}

		internal static void RunEndOfFramePhase()
		{
			foreach (Coroutine co in sRunning.ToArray())
				if (!co.mDone && co.mWaitFor is WaitForEndOfFrame && co.mReadyFrame <= Time.frameCount) Step(co);
		}

		/// <summary>
		/// The owner is ignored, so any running coroutine stops, whereas Unity stops only
		/// coroutines running on that behaviour.
		/// </summary>
		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine == null) return;
			if (sRunning.Contains(routine)) Finish(routine);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in sRunning.ToArray())
				if (ReferenceEquals(co.mOwner, owner) && co.mMethodName == methodName) Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in sRunning.ToArray())
				if (ReferenceEquals(co.mOwner, owner)) Finish(co);
		}

		// Invoke

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			foreach (InvokeEntry e in sInvokes)
				if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) e.cancelled = true;
			sInvokes.RemoveAll(x => x.cancelled);
		}

		internal static void RunInvokes()
		{
			foreach (InvokeEntry e in sInvokes.ToArray())
			{
				if (e.cancelled) continue;
				if (e.owner.mDestroyed || (e.owner.mGameObject != null && e.owner.mGameObject.mDestroyed)) { e.cancelled = true; continue; }
				if (Time.time < e.due - 1e-5f) continue;
				if (e.repeat > 0f) e.due += e.repeat; else e.cancelled = true;
				if (Messages.Find(e.owner.GetType(), e.method) == null)
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
				else
					Messages.InvokeByName(e.owner, e.method, null, false);
			}
			sInvokes.RemoveAll(x => x.cancelled);
		}
	}
}
