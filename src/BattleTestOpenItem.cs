using UnityEngine;

/// <summary>
/// Pass if we've successfully opened the item container.
/// </summary>
public class BattleTestOpenItem : BattleTestEventNoArgAbstract {
    protected void OnEnable() {
        EventName = "OpenItem";
        // Subscribing before opening catches an OpenItem event that ShowItemContainer raises
        // synchronously.
        base.OnEnable();
        BattleManager.instance.ShowItemContainer();
    }
}
