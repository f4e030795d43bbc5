using UnityEngine;

/// <summary>
/// Triggers all units to the guard state.
/// </summary>
public class BattleTestGuardAll : MonoBehaviour {
    private void OnEnable() {
        // Expects six draggable units and sets slots 0 through 5 to guard.
        for (int index = 0; index < 6; index++) {
            BattleManager.instance.DragableUnits[index].SetState(GlobalEnum.BattleState.GUARD);
        }
    }
}
