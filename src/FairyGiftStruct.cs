using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The gifts fairies bring, kept by id as the server sends them.
/// </summary>
public struct FairyGiftStruct
{
    public Dictionary<string, JSONClass> ByID;

    public FairyGiftStruct(JSONNode data)
    {
        ByID = new Dictionary<string, JSONClass>();
        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, data[id].AsObject);
        }
    }
}
