using UnityEngine;

/// <summary>
/// Triggers the attack, waiting until the attack sequence is complete
/// either until a frame elapses or via messenger.
/// </summary>
public class BattleTestAttack : MonoBehaviour {
    public bool WaitUntilFinishedViaAssert;

    private void OnEnable() {
        BattleManager.instance.AttackButton.Attack();

        if (WaitUntilFinishedViaAssert) {
            // The test passes only when the attack button fades back in, which marks the end of
            // the attack sequence.
            Messenger.AddListener("AttackButtonFadeIn", Assert);
        }
    }

    private void Assert() {
        IntegrationTest.Pass();
        // Unsubscribing stops later fade-ins from passing the test again.
        Messenger.RemoveListener("AttackButtonFadeIn", Assert);
    }
}
