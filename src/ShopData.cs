using SimpleJSON;

/// <summary>
/// A row of the other shop (refills and slot expansions bought with gems).
/// </summary>
public struct ShopData
{
    public int ID;
    public string Name;
    public int Price;

    public ShopData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Name = Localization.Exists("data_shop_name_" + ID) ? Localization.Get("data_shop_name_" + ID) : data["name"].AsString;
        Price = data["price"].AsInt;
    }
}
