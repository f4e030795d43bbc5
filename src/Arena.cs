using SimpleJSON;

/// <summary>
/// The player's arena standing: the battles fought in the current period and the tournament's points.
/// </summary>
public class Arena
{
	public int BattleCount;
	public int Point;

	public Arena(JSONNode data)
	{
		BattleCount = data["battle_count"].AsInt;
		Point = data["point"].AsInt;
	}
}
