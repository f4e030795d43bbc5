using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The pearl shop's rows in the server's order.
/// </summary>
public struct PearlShopStruct
{
    public PearlShopData[] List;

    public PearlShopStruct(JSONNode data)
    {
        List<PearlShopData> list = new List<PearlShopData>();
        foreach (string id in data.AsObject.Keys)
        {
            list.Add(new PearlShopData(data[id]));
        }
        List = list.ToArray();
    }
}
