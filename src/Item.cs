/*
 * Builds an inventory item either from a server JSON node or from a storage id, item id and count,
 * and derives display, stat and asset-bundle values from it. The static item definition is fetched
 * through Data from GameManager on every access and never cached. The second constructor therefore
 * takes Name and Type from that definition, while the JSON constructor takes them from the node.
 */
using UnityEngine;
using SimpleJSON;

public class Item
{
    public int StorageID;
    public int ID;
    public string Name;
    public GlobalEnum.ItemType Type;
    public int Count;
    public int Acquired;
    public int EnhanceLevel;
    public Item(JSONNode data)
    {
        StorageID = data["storage_id"].AsInt;
        ID = data["id"].AsInt;
        Name = Utils.UpperCaseFirst((string)data["name"], ' ', false);
        Type = GlobalEnum.ItemTypeExtensions.Parse((string)data["type"]);
        Acquired = data["acquired"].AsInt;
        Count = data["count"].AsInt;

        // Only armor and weapons read enhance_level from the node; every other type is forced to
        // level 0.
        if (Type == GlobalEnum.ItemType.ARMOR ||
            Type == GlobalEnum.ItemType.WEAPON)
        {
            EnhanceLevel = data["enhance_level"].AsInt;
        }
        else
        {
            EnhanceLevel = 0;
        }
    }

    /// <summary>
    /// ID is assigned before Data is read, because Data looks the definition up by ID. EnhanceLevel
    /// and Acquired keep their default of 0 here.
    /// </summary>
    public Item(int _StorageID, int _ID, int _Count)
    {
        StorageID = _StorageID;
        ID = _ID;
        Count = _Count;
        Name = Data.Name;
        Type = Data.Type;
    }

    public int Stat
    {
        get
        {
            // The bonus is a percentage added to the base stat, with EnhanceLevel used as the
            // table index. For example, base stat 50 with a bonus of 20 gives floor(50 * 120 /
            // 100) = 60.
            return Mathf.FloorToInt((Data.BaseStat *
                (100f + GameManager.instance.GameData.Town.EquipmentEnhanceBonusStat[EnhanceLevel])) / 100f);
        }
    }

    public string Codename
    {
        get
        {
            return Name.ToLower().Replace(" ", "_");
        }
    }

    public string BundleName
    {
        get
        {
            // This is integer division that groups IDs in blocks of 400: IDs 1–400 map to items_0
            // and ID 401 maps to items_1.
            return "items_" + Mathf.FloorToInt((ID - 1) / 400) + ".unity3d";
        }
    }

    public string DropBundleName
    {
        get
        {
            // This uses the same grouping with blocks of 1600, so IDs 1–1600 map to items_drop_0.
            return "items_drop_" + Mathf.FloorToInt((ID - 1) / 1600) + ".unity3d";
        }
    }

    public ItemData Data
    {
        get
        {
            return GameManager.instance.ItemData.get(ID);
        }
    }
}
