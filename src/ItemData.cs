using GlobalEnum;
using UnityEngine;
using SimpleJSON;

public class ItemData
{
    public int ID;
    public string Name;
    public string Description;
    public GlobalEnum.ItemType Type;
    public int Rarity;
    public int BaseStat;
    public int MaxEquip;
    public int SlotMax;
    public int SellPrice;
    public int UserLimit;
    public JSONArray aEffect;
    public string BonusIcon;
    public string Codename;

    public ItemData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Name = Localization.Exists("data_item_name_" + ID) ? Localization.Get("data_item_name_" + ID) : Utils.UpperCaseFirst(data["name"].AsString, ' ', false);
        Description = Localization.Exists("data_item_description_" + ID) ? Localization.Get("data_item_description_" + ID) : data["description"].AsString;
        // Same rule as Item.Codename, from the untranslated name, so icons keep their names in
        // every language.
        Codename = data["name"].AsString.ToLower().Replace(" ", "_");
        Type = GlobalEnum.ItemTypeExtensions.Parse(data["type"].AsString);
        Rarity = data["rarity"].AsInt;
        BaseStat = data["base_stat"].AsInt;
        MaxEquip = data["max_equip"].AsInt;
        SlotMax = data["slot_max"].AsInt;
        SellPrice = data["sell_price"].AsInt;
        UserLimit = data["user_limit"].AsInt;
        aEffect = data["a_effect"].AsArray ?? new JSONArray();
        // Quest bonus icons fall back to the generic item icon.
        BonusIcon = string.IsNullOrEmpty(data["bonus_icon"].AsString) ? "item_75x75" : data["bonus_icon"].AsString;
    }

    public string BundleName
    {
        get
        {
            // Ids 1 to 400 are in items_0, 401 to 800 in items_1, as Item.BundleName.
            return "items_" + Mathf.FloorToInt((ID - 1) / 400) + ".unity3d";
        }
    }

    /// <summary>
    /// Shows the sell price of one item in zeny.
    /// </summary>
    public void LabelPrice(UILabel label)
    {
        label.text = Utils.NumberFormat(SellPrice) + GlobalEnum.RewardType.MONEY.PostFix();
    }
}
