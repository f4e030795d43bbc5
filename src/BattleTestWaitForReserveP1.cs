/*
 * Integration test that passes only when the P1ReserveJoined message reports
 * ExpectedReservedPostion, and that unsubscribes after the first message either way.
 */
using UnityEngine;

public class BattleTestWaitForReserveP1 : MonoBehaviour
{
	public int ExpectedReservedPostion;

	void Start ()
	{
		Messenger.AddListener<int> ("P1ReserveJoined", this.Assert);
	}

	void Assert (int position)
	{
		if (position == this.ExpectedReservedPostion) {
			IntegrationTest.Pass ();
		} else {
			IntegrationTest.Fail ("Incorrect expected reserve position Expected: " + this.ExpectedReservedPostion + " Result: " + position);
		}

		Messenger.RemoveListener<int> ("P1ReserveJoined", this.Assert);

	}

}
