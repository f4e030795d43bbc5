using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The player's friends keyed by their user id, the requests received and sent (invites), the
/// random guests offered as battle partners and the free gifts waiting.
/// </summary>
public class OFriend
{
	public int SlotMax;
	public int Invited;
	public int InviteUnlocked;
	public Dictionary<string, Friend.Accepted> Friends;
	public List<Friend.Request> Requests;
	public List<Friend.Request> Invites;
	public List<Friend.Guest> Randoms;
	public List<Friend.Gift> Gifts;

	public OFriend(JSONNode data)
	{
		SlotMax = data["i_slot_max"].AsInt;
		Invited = data["i_friend_invited"].AsInt;
		// The key is read as the server spells it.
		InviteUnlocked = data["i_firend_invited_unlock"].AsInt;
		UpdateFriends(data["a_friend"]);
		SetRequests(data["a_request"]);
		SetInvites(data["a_invite"]);
		UpdateRandoms(data["a_random"]);
		UpdateGift(data["a_gift"]);
	}

	public void UpdateFriends(JSONNode data)
	{
		Friends = new Dictionary<string, Friend.Accepted>();
		foreach (JSONNode item in Rows(data))
		{
			Friend.Accepted friend = new Friend.Accepted(item);
			Friends[friend.ID.ToString()] = friend;
		}
	}

	public void SetRequests(JSONNode data)
	{
		Requests = new List<Friend.Request>();
		foreach (JSONNode item in Rows(data))
		{
			Requests.Add(new Friend.Request(item));
		}
	}

	public void SetInvites(JSONNode data)
	{
		Invites = new List<Friend.Request>();
		foreach (JSONNode item in Rows(data))
		{
			Invites.Add(new Friend.Request(item));
		}
	}

	public void UpdateRandoms(JSONNode data)
	{
		Randoms = new List<Friend.Guest>();
		foreach (JSONNode item in Rows(data))
		{
			Randoms.Add(new Friend.Guest(item));
		}
	}

	public void UpdateGift(JSONNode data)
	{
		Gifts = new List<Friend.Gift>();
		foreach (JSONNode item in Rows(data))
		{
			Gifts.Add(new Friend.Gift(item));
		}
	}

	// Lists come as arrays or as objects keyed by id.
	static List<JSONNode> Rows(JSONNode data)
	{
		List<JSONNode> rows = new List<JSONNode>();
		if (data.AsArray != null)
		{
			foreach (JSONNode item in data.AsArray) rows.Add(item);
		}
		else if (data.AsObject != null)
		{
			foreach (string key in data.AsObject.Keys) rows.Add(data[key]);
		}
		return rows;
	}

	public Friend.Accepted GetFriend(string ID)
	{
		if (Friends.ContainsKey(ID)) return Friends[ID];
		throw new UnityEngine.UnityException("cannot find friend ID: " + ID);
	}

	/// <summary>
	/// Whether a friend request to this player is already out.
	/// </summary>
	public bool hasInvited(long ID)
	{
		foreach (Friend.Request invite in Invites)
		{
			if (invite.ID == ID) return true;
		}
		return false;
	}
}
