using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The town fairies' table, kept by id as the server sends it.
/// </summary>
public struct FairyStruct
{
    public Dictionary<string, JSONClass> ByID;

    public FairyStruct(JSONNode data)
    {
        ByID = new Dictionary<string, JSONClass>();
        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, data[id].AsObject);
        }
    }
}
