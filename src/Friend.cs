using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using GlobalEnum;

/// <summary>
/// Other players as the friend screens see them: accepted friends, random guests, requests and
/// the free gifts friends send. Each carries the other player's hero as an Avatar.
/// </summary>
public class Friend
{
	/// <summary>
	/// Another player's hero, read from an "avatar" object: gender, race, job, their levels and
	/// the equipped item ids.
	/// </summary>
	public class Avatar
	{
		public GlobalEnum.Gender Gender;
		public int RaceID;
		public int JobID;
		public int JobLevel;
		public int JobSkillLevel;
		public int EnhanceLevel;
		public int WeaponID;
		public int ArmorID;
		public int WeaponEnhanceLevel;
		public int ArmorEnhanceLevel;
		public int Border;

		public Avatar(JSONNode data)
		{
			Gender = GlobalEnum.GenderExtensions.Parse(data["gender"].AsString);
			RaceID = data["race_id"].AsInt;
			JobID = data["job_id"].AsInt;
			JobLevel = data["level"].AsInt;
			JobSkillLevel = data["skill_level"].AsInt;
			EnhanceLevel = data["enhance_level"].AsInt;
			WeaponID = data["weapon"].AsInt;
			ArmorID = data["armor"].AsInt;
			WeaponEnhanceLevel = data["weapon_enhance_level"].AsInt;
			ArmorEnhanceLevel = data["armor_enhance_level"].AsInt;
			Border = data["border"].AsInt;
		}

		public JobData Job { get { return GameManager.instance.JobData.get(JobID); } }

		public RaceData Race { get { return GameManager.instance.RaceData.get(RaceID); } }

		public string CodeName { get { return Job.GetSpriteName(Gender); } }

		/// <summary>
		/// The element border of the hero's race, the arena rank border and the job level.
		/// </summary>
		public void Render(UISprite border, UISprite rankBorder, UILabel level)
		{
			border.spriteName = Race.Element.Border();
			rankBorder.spriteName = GameManager.instance.GameData.Arena.GetRankBorderSpriteName(Border);
			level.text = Localization.Get("lv") + JobLevel.ToString();
		}
	}

	public class Guest
	{
		public long ID;
		public string NickName;
		public string CountryCode;
		public int Level;
		public double LastAccessTime;
		public Avatar Avatar;

		public Guest(JSONNode data)
		{
			ID = data["id"].AsLong;
			NickName = data["nick"].AsString;
			CountryCode = data["country"].AsString;
			Level = data["level"].AsInt;
			LastAccessTime = data["last_access"].AsDouble;
			Avatar = new Avatar(data["avatar"]);
		}

		public int WeaponID { get { return Avatar.WeaponID; } }
		public int ArmorID { get { return Avatar.ArmorID; } }
	}

	/// <summary>
	/// A friend: a guest with a relation level, a favorite mark, a wish list and what may be done
	/// with them today.
	/// </summary>
	public class Accepted : Guest
	{
		public int Relation;
		public bool Favorite;
		public bool CanFight;
		public bool CanHelp;
		public bool CanGift;
		public List<int> WishList;

		public Accepted(JSONNode data) : base(data)
		{
			Relation = data["relation"].AsInt;
			Favorite = data["favorite"].AsBool;
			CanFight = data["can_fight"].AsBool;
			CanHelp = data["can_help"].AsBool;
			CanGift = data["can_gift"].AsBool;
			WishList = new List<int>(Utils.ParseJSONToIntArray(data["wish_list"]));
		}
	}

	/// <summary>
	/// A friend request, received or sent; Invite is when it was made.
	/// </summary>
	public class Request
	{
		public long ID;
		public string NickName;
		public string CountryCode;
		public int Level;
		public string Invite;
		public Avatar Avatar;

		public Request(JSONNode data)
		{
			ID = data["id"].AsLong;
			NickName = data["nick"].AsString;
			CountryCode = data["country"].AsString;
			Level = data["level"].AsInt;
			Invite = data["invite"].AsString;
			Avatar = new Avatar(data["avatar"]);
		}
	}

	/// <summary>
	/// A free gift waiting to be received; its ID names the row that claims it.
	/// </summary>
	public class Gift
	{
		public string ID;
		public long SenderID;
		public string SenderName;
		public Avatar SenderAvatar;
		public FreeGiftData GiftData;

		public Gift(JSONNode data)
		{
			ID = data["id"].AsString;
			SenderID = data["sender_id"].AsLong;
			SenderName = data["sender_name"].AsString;
			SenderAvatar = new Avatar(data["sender_avatar"]);
			GiftData = GameManager.instance.FreeGiftData.get(data["gift_id"].AsInt);
		}
	}
}
