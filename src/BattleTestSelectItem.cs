using UnityEngine;

/// <summary>
/// Test to selects an item from the item container and pass when the message
/// "SelectItem" is received. No other post requisite assertions will be made.
/// </summary>
public class BattleTestSelectItem : BattleTestEventAbstract<int> {
    public int ItemUseIndex;
    public GameObject Item;

    protected void OnEnable() {
        EventName = "SelectItem";
        // The test passes only if the SelectItem payload equals ItemUseIndex.
        ExpectedResult = ItemUseIndex;
        // The listener is registered before Select runs, so a synchronous event is not missed.
        base.OnEnable();
        ItemContainer.instance.Select(Item);
    }
}
