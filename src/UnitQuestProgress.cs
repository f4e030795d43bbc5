using SimpleJSON;

/// <summary>
/// How far the player is in a unit's own quest: Current quests cleared out of Max,
/// and the tiers of it done.
/// </summary>
public class UnitQuestProgress
{
	public int Current;
	public int Max;
	public int CurrentTier;

	public UnitQuestProgress(JSONNode data)
	{
		Current = data["current"].AsInt;
		Max = data["max"].AsInt;
		CurrentTier = data["current_tier"].AsInt;
	}
}
