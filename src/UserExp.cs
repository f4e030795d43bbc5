using SimpleJSON;

/// <summary>
/// The player's experience: Current is the total, MaxLast where the current level began and Max
/// where the next one begins.
/// </summary>
public class UserExp
{
	public int Current;
	public int Max;
	public int MaxLast;

	public UserExp(JSONNode data)
	{
		Current = data["exp"].AsInt;
		Max = data["exp_max"].AsInt;
		MaxLast = data["last_exp_max"].AsInt;
	}
}
