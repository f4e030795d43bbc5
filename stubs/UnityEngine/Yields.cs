// Stand-in for Unity's engine: what a coroutine can yield (and the handle of a running coroutine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	// A running coroutine: a stack of iterators (a yielded IEnumerator runs inside its parent).
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal readonly List<IEnumerator> mStack = new List<IEnumerator>();
		internal IEnumerator mRoot;
		internal string mMethodName;
		internal bool mDone;
		internal object mWaitFor;         // what the top iterator last yielded
		internal float mWaitUntil;        // for WaitForSeconds
		internal int mReadyFrame;         // not resumed before this frame

		internal Coroutine() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool mIsDone;
		internal float mProgress;
		public bool isDone { get { return mIsDone; } }
		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			if (mIsDone) return;
			mIsDone = true;
			mProgress = 1f;
			if (completed != null) completed(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object mAsset;
		public Object asset { get { return mAsset; } }
	}
}
