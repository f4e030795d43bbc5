/*
 * Rebuilds the grid of acquired-unit icons each time the object is enabled: one icon per copy of
 * each unit in the battle's current units, each showing only its rarity.
 */
using UnityEngine;

/// <summary>
/// With self instantiating behavior.
/// </summary>
public class UnitAcquiredContainer : MonoBehaviour {
    public UIGrid Grid;

    private void OnEnable() {
        var iconPrefab = Resources.Load<GameObject>("Battle/Unit");

        Utils.ClearGrid(Grid);

        foreach (var unit in BattleManager.instance.CurrentUnits.List) {
            // A unit with Count 3 adds three icons; Count 0 adds none.
            for (int index = 0; index < unit.Count; index++) {
                var obj = Instantiate(iconPrefab).transform;
                obj.GetComponent<UnitIcon>().setUnknowStar(GameManager.instance.UnitData.get(unit.ID).Rarity);
                Grid.AddChild(obj);
                // Scale is set after AddChild, so the icon does not keep a scale taken from its
                // new parent.
                obj.localScale = Vector3.one;
            }
        }

        Grid.Reposition();
    }
}
