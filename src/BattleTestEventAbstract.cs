using UnityEngine;

/// <summary>
/// Used when you need to expect a payload from a Messenger (<code>Messenger&lt;T&gt;</code>) event.
/// 
/// If you only need to test against a Messenger event, use BattleTestEventNoArgAbstract instead.
/// </summary>
public abstract class BattleTestEventAbstract<T> : MonoBehaviour {
    protected string EventName;
    protected object ExpectedResult;
    protected int Times = 1;

    // number of times asserted
    private int Count;

    protected void OnEnable() {
        // The subclass must set EventName before this runs, because the name is read when
        // subscribing.
        Messenger.AddListener<T>(EventName, Assert);
    }

    /// <summary>
    /// Call this when you've processed your payload.
    /// </summary>
    /// <param name="data">T data.</param>
    protected void Assert(T data) {
        // Equals compares boxed values, so an int payload matches only an int ExpectedResult, not
        // another numeric type.
        if (ExpectedResult != null && data.Equals(ExpectedResult)) {
            Assert();
        } else {
            IntegrationTest.Fail(
                name + " failed. Expected: " + ExpectedResult.ToString() + " result: " + data);
        }
    }

    private void Assert() {
        Count++;
        // The test passes after Times matching events. With the default of 1, the first match
        // passes it and unsubscribes.
        if (Count >= Times) {
            Messenger.RemoveListener<T>(EventName, Assert);
            IntegrationTest.Pass();
        }
    }
}
