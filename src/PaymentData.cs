using SimpleJSON;

/// <summary>
/// A gem pack of the gem shop as the server lists it; type "deal" marks a deal.
/// </summary>
public struct PaymentData
{
    public string ID;
    public string Type;
    public string Name;
    public int Gem;
    public string Price;
    public string ProductID;

    public PaymentData(JSONNode data)
    {
        ID = data["id"].AsString;
        Type = data["type"].AsString;
        Name = data["name"].AsString;
        Gem = data["gem"].AsInt;
        Price = data["price"].AsString;
        ProductID = data["product_id"].AsString;
    }
}
