using SimpleJSON;

/// <summary>
/// A row of the pearl shop: a reward (type, id, count) for a price in pearls.
/// </summary>
public struct PearlShopData
{
    public int ID;
    public string Name;
    public int Price;
    public JSONNode aReward;

    public PearlShopData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Name = data["name"].AsString;
        Price = data["price"].AsInt;
        aReward = data["a_reward"];
    }
}
