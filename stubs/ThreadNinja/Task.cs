// Stand-in for CielaSpike Thread Ninja's Task: runs a routine on a worker thread, and on the main
// loop between a yield of Ninja.JumpToUnity and the next Ninja.JumpBack. The Task itself is the
// coroutine the main loop steps: each frame it waits for the worker's part to end, or steps the
// routine's main-loop part, handing its yields (WaitForSeconds, nested routines...) to the engine.
// On the worker other yields are passed over. Wait() is a routine that ends when the Task does; it
// blocks the main thread while a worker part runs, so a run takes the same frames each time.
using System;
using System.Collections;
using System.Threading;

namespace CielaSpike
{
	public class Task : IEnumerator
	{
		private readonly IEnumerator routine;
		private volatile TaskState state = TaskState.Running;
		private bool onWorker = true;
		private bool workerStarted;
		private readonly ManualResetEventSlim workerDone = new ManualResetEventSlim(true);
		private object current;

		public Task(IEnumerator routine)
		{
			this.routine = routine;
		}

		public TaskState State
		{
			get { return state; }
		}

		public Exception Exception { get; private set; }

		public object Current
		{
			get { return current; }
		}

		public IEnumerator Wait()
		{
			while (state == TaskState.Running)
			{
				workerDone.Wait();
				if (state != TaskState.Running)
				{
					break;
				}
				yield return null;
			}
		}

		public bool MoveNext()
		{
			current = null;
			if (state != TaskState.Running)
			{
				return false;
			}
			if (onWorker)
			{
				if (!workerStarted)
				{
					StartWorker();
					return true;
				}
				if (!workerDone.IsSet)
				{
					return true;
				}
				if (state != TaskState.Running)
				{
					return false;
				}
				// The worker stopped at a JumpToUnity.
				onWorker = false;
			}
			while (true)
			{
				object yielded;
				if (!Step(out yielded))
				{
					return false;
				}
				if (yielded == Ninja.JumpToUnity)
				{
					continue;
				}
				if (yielded == Ninja.JumpBack)
				{
					onWorker = true;
					StartWorker();
					return true;
				}
				current = yielded;
				return true;
			}
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		private void StartWorker()
		{
			workerStarted = true;
			workerDone.Reset();
			ThreadPool.QueueUserWorkItem(_ => RunOnWorker());
		}

		private void RunOnWorker()
		{
			try
			{
				object yielded;
				while (Step(out yielded))
				{
					if (yielded == Ninja.JumpToUnity)
					{
						break;
					}
				}
			}
			finally
			{
				workerDone.Set();
			}
		}

		// Moves the routine one step; false once it has ended, or failed (State Error).
		private bool Step(out object yielded)
		{
			yielded = null;
			try
			{
				if (!routine.MoveNext())
				{
					state = TaskState.Done;
					return false;
				}
			}
			catch (Exception e)
			{
				Exception = e;
				state = TaskState.Error;
				return false;
			}
			yielded = routine.Current;
			return true;
		}
	}
}
