using UnityEngine;
using SimpleJSON;

/// <summary>
/// The battle's item bag: Show lists the inventory brought into the battle, a tap on an item
/// selects it, and the next tap on a party card (DragableUnit.OnPress) uses it on that unit.
/// Items used are recorded in BattleManager.aAction for the server.
/// </summary>
public class ItemContainer : MonoBehaviour
{
	public static ItemContainer instance;

	public GameObject Container;
	public UIGrid Grid;
	public GameObject ItemPrefab;

	[HideInInspector]
	public int CurrentIndex = -1;

	// Items each party slot has taken this turn; a unit takes one item a turn.
	private int[] UsedCount = new int[6];

	void Awake()
	{
		instance = this;
	}

	public void Show()
	{
		CurrentIndex = -1;
		Render();
		Utils.Show(Container);
		Messenger.Broadcast("OpenItem", false);
	}

	public void Hide()
	{
		CurrentIndex = -1;
		Utils.Hide(Container);
	}

	/// <summary>
	/// One grid child per inventory entry, in the inventory's order, so a child's sibling index is
	/// its inventory index.
	/// </summary>
	void Render()
	{
		Utils.ClearGrid(Grid);
		JSONArray inventory = BattleManager.instance.Inventory;
		if (inventory == null)
		{
			return;
		}
		for (int i = 0; i < inventory.Count; i++)
		{
			GameObject itemObj = NGUITools.AddChild(Grid.gameObject, ItemPrefab);
			itemObj.name = i.ToString();
			UIEventListener.Get(itemObj).onClick += Select;

			Item item = new Item(0, inventory[i]["id"].AsInt, inventory[i]["count"].AsInt);
			if (BattleManager.instance.inventorySprites != null && BattleManager.instance.inventorySprites.ContainsKey(item.Codename))
			{
				itemObj.GetComponent<UI2DSprite>().sprite2D = BattleManager.instance.inventorySprites[item.Codename];
			}
			itemObj.GetComponentInChildren<UILabel>().text = "x" + item.Count;
			itemObj.GetComponent<UIButton>().isEnabled = item.Count > 0;
		}
		Grid.Reposition();
	}

	public void Select(GameObject item)
	{
		int index = item.transform.GetSiblingIndex();
		if (BattleManager.instance.Inventory[index]["count"].AsInt <= 0)
		{
			return;
		}
		CurrentIndex = index;
		Messenger.Broadcast<int>("SelectItem", index);
	}

	/// <summary>
	/// Uses the selected item on the party unit at position: a heal restores its percent of the
	/// unit's max HP (30% of 600 is 180), up to the max. A fallen unit takes no item.
	/// </summary>
	public void Use(int position)
	{
		int index = CurrentIndex;
		CurrentIndex = -1;

		JSONNode unit = BattleManager.instance.playerData["army"][position];
		JSONNode bag = BattleManager.instance.Inventory[index];
		if (unit["hp"]["current"].AsFloat <= 0 || UsedCount[position] > 0 || bag["count"].AsInt <= 0)
		{
			return;
		}

		ItemData data = GameManager.instance.ItemData.get(bag["id"].AsInt);
		foreach (JSONNode effect in data.aEffect)
		{
			switch (effect["type"].AsString)
			{
			case "heal":
				float max = unit["hp"]["max"].AsFloat;
				float current = Mathf.Min(max, unit["hp"]["current"].AsFloat + Mathf.Ceil(max * effect["percent"].AsFloat / 100f));
				unit["hp"]["current"].AsInt = Mathf.RoundToInt(current);
				BattleManager.instance.DragableUnits[position].HPProgressBar.value = current / max;
				break;
			}
		}

		bag["count"].AsInt = bag["count"].AsInt - 1;
		UsedCount[position]++;
		BattleManager.instance.aAction["item"].Add(new JSONClass() {
			{"id", bag["id"].AsString},
			{"position", position.ToString()}
		});

		Hide();
		Messenger.Broadcast<int>("UseItem", position);
	}

	public void UsedCountClear()
	{
		UsedCount = new int[6];
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
