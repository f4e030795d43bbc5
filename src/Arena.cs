using SimpleJSON;

/// <summary>
/// The player's arena standing: the battles fought in the current period, the tournament's points
/// and the arena gems that the exchange takes.
/// </summary>
public class Arena
{
	public int BattleCount;
	public int Point;
	public int Gem;

	public Arena(JSONNode data)
	{
		BattleCount = data["battle_count"].AsInt;
		Point = data["point"].AsInt;
		Gem = data["gem"].AsInt;
	}
}
