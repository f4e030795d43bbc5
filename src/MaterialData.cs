using UnityEngine;
using SimpleJSON;

/// <summary>
/// One material of an evolution, job unlock or skill level-up: a unit, the character's job or an
/// item, with how many are needed.
/// </summary>
public class MaterialData
{
    public GlobalEnum.MaterialType Type;
    public int ID;
    public int Count;

    public MaterialData(string type, int id, int count)
    {
        Type = GlobalEnum.MaterailTypeExtensions.Parse(type);
        ID = id;
        Count = count;
    }

    public MaterialData(JSONNode data) : this(data["type"].AsString, data["id"].AsInt, data["count"].AsInt)
    {
    }

    /// <summary>
    /// The master data of the material: a UnitData, a JobData (the character) or an ItemData.
    /// </summary>
    public object Data
    {
        get
        {
            switch (Type)
            {
                case GlobalEnum.MaterialType.UNIT:
                    return GameManager.instance.UnitData.get(ID);
                case GlobalEnum.MaterialType.CHARACTER:
                    return GameManager.instance.JobData.get(ID);
                case GlobalEnum.MaterialType.ITEM:
                    return GameManager.instance.ItemData.get(ID);
                default:
                    throw new UnityException("No data for material type:" + Type);
            }
        }
    }

    public static MaterialData[] ParseList(JSONNode data)
    {
        if (data.AsArray == null || data.AsArray.Count == 0)
        {
            return null;
        }
        MaterialData[] list = new MaterialData[data.AsArray.Count];
        for (int i = 0; i < list.Length; i++)
        {
            list[i] = new MaterialData(data[i]);
        }
        return list;
    }
}
