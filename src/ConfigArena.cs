using SimpleJSON;

/// <summary>
/// The game config's arena part: the mmr at which each rank starts, the border sprite of each
/// ranking border and the tournament's rewards by points and by rank.
/// </summary>
public struct ConfigArena
{
    public int[] MMRRank;
    public string[] RankBorder;
    public ArenaReward[] PointReward;
    public ArenaReward[] RankReward;

    public ConfigArena(JSONNode data)
    {
        MMRRank = Utils.ParseJSONToIntArray(data["mmr_rank"]);
        RankBorder = new string[data["rank_border"].Count];
        for (int i = 0; i < RankBorder.Length; i++)
        {
            RankBorder[i] = data["rank_border"][i].AsString;
        }
        PointReward = Rewards(data["point_reward"]);
        RankReward = Rewards(data["rank_reward"]);
    }

    static ArenaReward[] Rewards(JSONNode data)
    {
        ArenaReward[] rewards = new ArenaReward[data.Count];
        for (int i = 0; i < rewards.Length; i++)
        {
            rewards[i] = new ArenaReward(data[i]);
        }
        return rewards;
    }

    /// <summary>
    /// The rank of an mmr: how many rank thresholds it has reached, e.g. with [0, 1000, 1500]
    /// 999 gives 1 and 1500 gives 3.
    /// </summary>
    public int GetMMRrank(int mmr)
    {
        int rank = 0;
        for (int i = 0; i < MMRRank.Length; i++)
        {
            if (mmr >= MMRRank[i])
            {
                rank = i + 1;
            }
        }
        return rank;
    }

    /// <summary>
    /// A border type outside the list gets the first (plain) border.
    /// </summary>
    public string GetRankBorderSpriteName(int borderType)
    {
        if (RankBorder.Length == 0)
        {
            return string.Empty;
        }
        if (borderType < 0 || borderType >= RankBorder.Length)
        {
            return RankBorder[0];
        }
        return RankBorder[borderType];
    }
}
