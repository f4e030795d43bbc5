using SimpleJSON;

/// <summary>
/// A crafting formula of the alchemist or blacksmith: the items given, the stardust it costs and
/// the item got.
/// </summary>
public class Formula
{
    public int ID;
    public int Cost;
    public CraftItem Get;
    public CraftItem[] Give;

    public Formula(JSONNode data)
    {
        ID = data["id"].AsInt;
        Cost = data["cost"].AsInt;
        Get = new CraftItem(data["get"]);
        Give = new CraftItem[data["give"].AsArray.Count];
        for (int i = 0; i < Give.Length; i++)
        {
            Give[i] = new CraftItem(data["give"][i]);
        }
    }
}
