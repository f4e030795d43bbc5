using UnityEngine;

/// <summary>
/// Triggers a reset battle (no pass condition)
/// </summary>
public class BattleTestReset : MonoBehaviour {
    private void OnEnable() {
        // Reloads the fake quest data through the launcher's proxy.
        BattleLauncherFake.instance.ResetBattle();
    }
}
