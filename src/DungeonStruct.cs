/*
 * Holds normal-mode dungeon data keyed by id and picks the hard-mode variant at lookup time from
 * GameManager's current quest mode.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct DungeonStruct
{
    public Dictionary<string, DungeonData> ByID;

    public DungeonStruct(JSONNode data)
    {
        ByID = new Dictionary<string, DungeonData>();
        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new DungeonData(data[id].AsObject));
        }
    }

    public DungeonData get(int id, bool isForceNormal)
    {
        return get(id.ToString(), isForceNormal);
    }

    public DungeonData get(string id)
    {
        return get(id, false);
    }

    public DungeonData get(int id)
    {
        return get(id.ToString());
    }

    public DungeonData get(string x, bool isForceNormal)
    {
        if (ByID.ContainsKey(x))
        {
            // In hard mode a fresh DungeonData is built from the group's hard entry with the same
            // key; the group id and the hard NPC list are copied from the normal record,
            // overriding what the constructor set. A missing group or hard entry throws
            // KeyNotFoundException.
            if (!isForceNormal && GameManager.instance.QuestMode == GlobalEnum.QuestMode.HARD)
            {
                return new DungeonData(GameManager.instance.DungeonGroupData.ByID[ByID[x].DungeonGroupID.ToString()].HardModeData[x])
                {
                    DungeonGroupID = ByID[x].DungeonGroupID,
                    NPC = ByID[x].NPCHard
                };
            }
            else
            {
                return ByID[x];
            }
        }

        throw new UnityException("Cannot find dungeon data:" + x);
    }
}
