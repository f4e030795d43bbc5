using UnityEngine;

/// <summary>
/// Test to press an item before the battle begins for one player, and pass
/// when the message "UseItem" is received. No other post requisite
/// assertions will be made.
/// </summary>
public class BattleTestUseItem : BattleTestEventAbstract<int> {
    public int ItemUseIndex;

    protected void OnEnable() {
        EventName = "UseItem";
        ExpectedResult = ItemUseIndex;
        base.OnEnable();
        // Presses the unit at ItemUseIndex, and the UseItem event must report that same index to
        // pass.
        BattleManager.instance.DragableUnits[ItemUseIndex].OnPress(false);
    }
}
