using UnityEngine;

/// <summary>
/// Used when you expect the Messenger event argument to be null.
///
/// Simply extend your Assertion behavior from the inherited Monobehaviours
/// and make sure to set the new object and call <code>base.OnEnable()</code>.
/// </summary>
public abstract class BattleTestEventNoArgAbstract : MonoBehaviour {
    protected string EventName;
    protected object ExpectedResult;
    protected int Times = 1;

    // number of times asserted
    private int Count;

    protected void OnEnable() {
        // Subclasses set EventName first and then call base.OnEnable.
        Messenger.AddListener(EventName, Assert);
    }

    private void Assert() {
        Count++;
        // Every event counts. After Times events the test passes and stops listening.
        if (Count >= Times) {
            Messenger.RemoveListener(EventName, Assert);
            IntegrationTest.Pass();
        }
    }
}
