/*
 * Keeps an ordered list of usable slots, each holding an item id and a count. Update rebuilds the
 * list from item ids, Refill recomputes the counts in place, and Clear empties the list. Each of
 * the three sets GameManager.BagChanged only when the contents actually change. Slots read from
 * JSON keep the stored count as given, apart from clamping it at zero. Slots built from an id
 * compute their count from the owned inventory, capped by MaxEquip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class ItemSet
{
    public List<UsableSlot> Slot;

    #region Contructors
    /// <summary>
    /// Expects an array node, and each element becomes one slot in array order.
    /// </summary>
    public ItemSet(JSONNode data)
    {
        Slot = new List<UsableSlot>();

        for (int i = 0; i < data.AsArray.Count; i++)
        {
            Slot.Add(new UsableSlot(data[i]));
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Each id gets a count freshly capped against the current inventory, and a repeated id
    /// produces a repeated slot.
    /// </summary>
    public void Update(List<int> list)
    {
        List<UsableSlot> newSlot = new List<UsableSlot>();

        for (int i = 0; i < list.Count; i++)
        {
            newSlot.Add(new UsableSlot(list[i]));
        }

        // The comparison uses (ItemID, Count) pairs by value and in order, so the same slots in a
        // different order still count as a change.
        bool same = Slot.Count == newSlot.Count &&
            Slot.Select(s => new { s.ItemID, s.Count }).SequenceEqual(newSlot.Select(s => new { s.ItemID, s.Count }));
        if (!same)
        {
            GameManager.instance.BagChanged = true;
            Slot = new List<UsableSlot>(newSlot);
        }
    }

    public void Refill()
    {
        // Since we are not clearing the slot, ensure ours is updated and trustworthy
        for (int i = 0; i < Slot.Count; i++)
        {
            // For example, with MaxEquip 5, owning 8 gives 5 and owning 3 gives 3.
            int newCount = Mathf.Min(Slot[i].Data.MaxEquip, Slot[i].CountByID);
            if (Slot[i].Count != newCount)
            {
                GameManager.instance.BagChanged = true;
                Slot[i].Count = Mathf.Min(Slot[i].Data.MaxEquip, Slot[i].CountByID);
            }
        }
    }

    public void Clear()
    {
        // Clearing a list that is already empty does not raise BagChanged.
        if(Slot.Count > 0)
        {
            GameManager.instance.BagChanged = true;
            Slot.Clear();
        }
    }
    #endregion
}

public class UsableSlot
{
    public int ItemID;
    public int Count;

    public UsableSlot(JSONNode data)
    {
        ItemID = data["id"].AsInt;
        // A negative or missing count becomes 0.
        if (data["count"].AsInt > 0)
        {
            Count = data["count"].AsInt;
        }
        else
        {
            Count = 0;
        }
    }

    public UsableSlot(int id)
    {
        ItemID = id;
        // Get the lower number between the item owned and inventory cap
        if (GameManager.instance.UserObj.OItem.CountByID(id) > GameManager.instance.ItemData.get(id).MaxEquip)
        {
            Count = GameManager.instance.ItemData.get(id).MaxEquip;
        }
        else
        {
            Count = GameManager.instance.UserObj.OItem.CountByID(id);
        }
    }

    /// <summary>
    /// The definition is looked up on every access, so each use repeats the GameManager lookup.
    /// </summary>
    public ItemData Data
    {
        get
        {
            return GameManager.instance.ItemData.get(ItemID);
        }
    }

    public int CountByID
    {
        get
        {
            return GameManager.instance.UserObj.OItem.CountByID(ItemID);
        }
    }
}
