// Stand-in for Unity Test Tools' integration test runner, which the test scenes hold: each child
// of the runner is a test, started in turn (activated, so its steps' OnEnable run) and ended by
// IntegrationTest.Pass or Fail, or failed when its time-out passes; the counts are printed at the end.
using System.Collections;
using UnityEngine;

namespace UnityTest
{
	public class TestComponent : MonoBehaviour
	{
		public float timeout = 10;
	}

	public class TestRunner : MonoBehaviour
	{
		/// <summary>Seconds after the scene's load before the first test starts, while the scene loads its data.</summary>
		public float delay = 5;

		IEnumerator Start()
		{
			yield return new WaitForSeconds(delay);
			int passes = IntegrationTest.PassCount, failures = IntegrationTest.FailCount;
			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject test = transform.GetChild(i).gameObject;
				TestComponent component = test.GetComponent<TestComponent>();
				int ended = IntegrationTest.PassCount + IntegrationTest.FailCount;
				Debug.Log("IntegrationTest: start " + test.name);
				test.SetActive(true);
				float start = Time.time;
				while (IntegrationTest.PassCount + IntegrationTest.FailCount == ended && Time.time - start < component.timeout)
				{
					yield return null;
				}
				if (IntegrationTest.PassCount + IntegrationTest.FailCount == ended)
				{
					IntegrationTest.Fail(test.name + " timed out");
				}
				test.SetActive(false);
			}
			Debug.Log("IntegrationTest: " + (IntegrationTest.PassCount - passes) + " of " + transform.childCount + " tests passed, " + (IntegrationTest.FailCount - failures) + " failed");
		}
	}
}
