using SimpleJSON;

/// <summary>
/// The player's currencies: zeny ("money"), stardust ("karma"), gems ("point"), pearls and
/// summon tickets.
/// </summary>
public class Money
{
	public int Zeny;
	public int Karma;
	public int Gem;
	public int Pearl;
	public int Ticket;

	public Money(JSONNode data)
	{
		Zeny = data["money"].AsInt;
		Karma = data["karma"].AsInt;
		Gem = data["point"].AsInt;
		Pearl = data["pearl"].AsInt;
		Ticket = data["ticket"].AsInt;
	}
}
