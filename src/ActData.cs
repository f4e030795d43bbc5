using SimpleJSON;

/// <summary>
/// One act (map) of the story: its episode ("1-1"), the dungeons it spans, the episode after it
/// (empty for the last) and the crc of its map bundle.
/// </summary>
public struct ActData
{
    public string Episode;
    public string Name;
    public int MinDungeonID;
    public int MaxDungeonID;
    public string NextEpisode;
    public string Crc;

    public ActData(JSONNode data)
    {
        Episode = data["episode"].AsString;
        Name = Localization.Exists("data_act_name_" + Episode) ? Localization.Get("data_act_name_" + Episode) : data["name"].AsString;
        MinDungeonID = data["min_dungeon_id"].AsInt;
        MaxDungeonID = data["max_dungeon_id"].AsInt;
        NextEpisode = data["next_episode"].AsString;
        Crc = data["crc"].AsString;
    }
}
