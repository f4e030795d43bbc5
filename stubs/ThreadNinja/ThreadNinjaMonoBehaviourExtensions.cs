// Stand-in for CielaSpike Thread Ninja's MonoBehaviour extension: StartCoroutineAsync starts a
// routine as a Task, run by the behaviour's coroutine on the main loop and by worker threads.
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
	public static class ThreadNinjaMonoBehaviourExtensions
	{
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
		{
			task = new Task(routine);
			return behaviour.StartCoroutine(task);
		}
	}
}
