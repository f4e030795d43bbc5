using UnityEngine;

/// <summary>
/// Trigger the revive process.
/// </summary>
public class BattleTestRevive : MonoBehaviour {
    private void OnEnable() {
        // Takes the same path as a player pressing yes on the game over panel.
        GameOverPanel.instance.Yes();
    }
}
