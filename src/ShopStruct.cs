using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The other shop's rows in the server's order.
/// </summary>
public struct ShopStruct
{
    public ShopData[] List;

    public ShopStruct(JSONNode data)
    {
        List<ShopData> list = new List<ShopData>();
        foreach (string id in data.AsObject.Keys)
        {
            list.Add(new ShopData(data[id]));
        }
        List = list.ToArray();
    }
}
