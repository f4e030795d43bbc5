using SimpleJSON;

/// <summary>
/// One dungeon (quest) of the map. NPC lists the partners offered in normal mode, NPCHard those
/// of hard mode (DungeonStruct swaps them in).
/// </summary>
public struct DungeonData
{
    public int ID;
    public string Name;
    public int AP;
    public int DungeonGroupID;
    public int PreCutsceneID;
    public int PostCutsceneID;
    public NPCPartner[] NPC;
    public NPCPartner[] NPCHard;

    public DungeonData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Name = Localization.Exists("data_dungeon_name_" + ID) ? Localization.Get("data_dungeon_name_" + ID) : data["quest_name"].AsString;
        AP = data["ap"].AsInt;
        DungeonGroupID = data["dungeon_group_id"].AsInt;
        PreCutsceneID = data["pre_cutscene_id"].AsInt;
        PostCutsceneID = data["post_cutscene_id"].AsInt;
        NPC = ParseNPC(data["npc"]);
        NPCHard = ParseNPC(data["npc_hard"]);
    }

    static NPCPartner[] ParseNPC(JSONNode data)
    {
        NPCPartner[] list = new NPCPartner[data.AsArray == null ? 0 : data.AsArray.Count];
        for (int i = 0; i < list.Length; i++)
        {
            list[i] = new NPCPartner(data[i]);
        }
        return list;
    }

    /// <summary>
    /// A unit the game lends as a partner for a quest, at a fixed level. ForceNPC makes it the
    /// only choice.
    /// </summary>
    public struct NPCPartner
    {
        public int ID;
        public int Level;
        public bool ForceNPC;

        public NPCPartner(JSONNode data)
        {
            ID = data["id"].AsInt;
            Level = data["level"].AsInt;
            ForceNPC = data["force_npc"].AsBool;
        }
    }
}
