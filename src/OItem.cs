using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The player's inventory keyed by storage id, and the item bags taken into battle keyed by bag
/// id. An item stack takes one inventory slot per SlotMax pieces of its kind.
/// </summary>
public class OItem
{
	public int SlotMax;
	public Dictionary<string, Item> Items;
	public Dictionary<string, ItemSet> Sets;

	public OItem(JSONNode data)
	{
		SlotMax = data["i_slot_max"].AsInt;
		UpdateItems(data["o_user_item"]);
		UpdateSets(data["a_set"]);
	}

	public void UpdateItems(JSONNode data)
	{
		Items = new Dictionary<string, Item>();
		if (data.AsObject != null)
		{
			foreach (string key in data.AsObject.Keys)
			{
				Items.Add(key, new Item(data[key]));
			}
		}
		else if (data.AsArray != null)
		{
			foreach (JSONNode item in data.AsArray)
			{
				Items.Add(item["storage_id"].AsString, new Item(item));
			}
		}
	}

	public void UpdateSets(JSONNode data)
	{
		Sets = new Dictionary<string, ItemSet>();
		if (data.AsObject != null)
		{
			foreach (string key in data.AsObject.Keys)
			{
				Sets.Add(key, new ItemSet(data[key]));
			}
		}
	}

	public Item Item(int StorageID)
	{
		return Item(StorageID.ToString());
	}

	public Item Item(string StorageID)
	{
		if (Items.ContainsKey(StorageID)) return Items[StorageID];
		throw new UnityException("cannot find item StorageID: " + StorageID);
	}

	/// <summary>
	/// Pieces owned of one item id, over all its stacks.
	/// </summary>
	public int CountByID(int ID)
	{
		int count = 0;
		foreach (Item item in Items.Values)
		{
			if (item.ID == ID) count += item.Count;
		}
		return count;
	}

	public List<Item> ListByType(GlobalEnum.ItemType Type)
	{
		List<Item> rValue = new List<Item>();
		foreach (Item item in Items.Values)
		{
			if (item.Type == Type) rValue.Add(item);
		}
		return rValue;
	}

	/// <summary>
	/// Newest, most numerous or highest type first for ACQUIRE, COUNT and TYPE; ID and NAME go
	/// ascending. Ties fall back to ascending id.
	/// </summary>
	public List<Item> SortBy(GlobalEnum.ItemSort Type)
	{
		List<Item> rValue = new List<Item>(Items.Values);
		rValue.Sort(delegate(Item l, Item r) {
			int order = 0;
			switch (Type)
			{
				case GlobalEnum.ItemSort.ACQUIRE:
					order = r.Acquired.CompareTo(l.Acquired);
					break;
				case GlobalEnum.ItemSort.COUNT:
					order = r.Count.CompareTo(l.Count);
					break;
				case GlobalEnum.ItemSort.NAME:
					order = string.Compare(l.Name, r.Name, System.StringComparison.Ordinal);
					break;
				case GlobalEnum.ItemSort.TYPE:
					order = ((int)l.Type).CompareTo((int)r.Type);
					break;
			}
			if (order == 0) order = l.ID.CompareTo(r.ID);
			if (order == 0) order = l.StorageID.CompareTo(r.StorageID);
			return order;
		});
		return rValue;
	}

	/// <summary>
	/// Inventory slots in use: 150 pieces of an item that stacks by 99 take 2.
	/// </summary>
	public int SlotUsed
	{
		get
		{
			int used = 0;
			foreach (Item item in Items.Values)
			{
				int stack = item.Data.SlotMax > 0 ? item.Data.SlotMax : 1;
				used += Mathf.CeilToInt((float)item.Count / (float)stack);
			}
			return used;
		}
	}

	/// <summary>
	/// Full: no slot is left for a new stack.
	/// </summary>
	public bool OverCap { get { return SlotUsed >= SlotMax; } }

	public void SetCapacity(UILabel label)
	{
		label.text = SlotUsed.ToString() + "/" + SlotMax.ToString();
		label.color = OverCap ? Color.red : Color.white;
	}

	/// <summary>
	/// The bags to save: the active bag id and each bag's item ids and counts, in the shape of
	/// "a_set".
	/// </summary>
	public JSONClass BagInfo
	{
		get
		{
			JSONClass sets = new JSONClass();
			foreach (string key in Sets.Keys)
			{
				JSONArray slots = new JSONArray();
				foreach (UsableSlot slot in Sets[key].Slot)
				{
					slots.Add(new JSONClass() { { "id", new JSONData(slot.ItemID) }, { "count", new JSONData(slot.Count) } });
				}
				sets.Add(key, slots);
			}
			return new JSONClass() {
				{ "active_bag_id", new JSONData(GameManager.instance.UserObj.ActiveBagID) },
				{ "a_set", sets }
			};
		}
	}
}
