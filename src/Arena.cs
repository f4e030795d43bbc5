using SimpleJSON;

/// <summary>
/// The player's arena standing: the battles fought in the current period.
/// </summary>
public class Arena
{
	public int BattleCount;

	public Arena(JSONNode data)
	{
		BattleCount = data["battle_count"].AsInt;
	}
}
