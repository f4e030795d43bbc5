/// <summary>
/// The keys of a quest's restriction rules, as the server names them in restrict["rule"].
/// </summary>
public static class RestrictType
{
	public const string limit_cost = "limit_cost";
	public const string limit_element = "limit_element";
	public const string limit_job = "limit_job";
	public const string limit_rarity = "limit_rarity";
	public const string limit_sex = "limit_sex";
}
