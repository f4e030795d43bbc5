// Stand-in for Unity Test Tools' IntegrationTest: Pass and Fail print their result and are counted.
using UnityEngine;

public static class IntegrationTest
{
	public static int PassCount { get; private set; }
	public static int FailCount { get; private set; }

	public static void Pass()
	{
		PassCount++;
		Debug.Log("IntegrationTest: pass");
	}

	public static void Fail(string reason)
	{
		FailCount++;
		Debug.LogError("IntegrationTest: fail: " + reason);
	}
}
