using SimpleJSON;

/// <summary>
/// One side of a crafting formula: what is given or got, by type ("item"), id and count.
/// </summary>
public struct CraftItem
{
    public string Type;
    public int ID;
    public int Count;

    public CraftItem(JSONNode data)
    {
        Type = data["type"].AsString;
        ID = data["id"].AsInt;
        Count = data["count"].AsInt;
    }
}
