using UnityEngine;

/// <summary>
/// Triggers the first unit to the guard state.
/// </summary>
public class BattleTestCharacterGuard : MonoBehaviour {
    private void OnEnable() {
        // Only slot 0 changes; the other units keep their states.
        BattleManager.instance.DragableUnits[0].SetState(GlobalEnum.BattleState.GUARD);
    }
}
