// Stand-in for the game's server, not the real one: the friend screens' calls and the guest of a
// battle asked to be a friend. Other players are the ones of data/people.json and the players
// registered on this server; the player's lists (state friend: a_friend, a_request, a_invite,
// a_gift) change as the calls say, on both sides where the other is a player of this server, and
// are sent back in a_update "friend", which refreshes the friend screens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>A time as the server's clock (UTC+7, the clock the client's Utils.DateTimeNow keeps) writes it: "yyyy-MM-dd HH:mm:ss".</summary>
        private static string ServerTimeText(long unixSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).ToOffset(TimeSpan.FromHours(7)).ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static JsonObject FriendState(Call call)
        {
            return FriendState(call.Player);
        }

        private static JsonObject FriendState(Player player)
        {
            JsonObject friend = player.State["friend"] as JsonObject;
            if (friend == null)
            {
                friend = new JsonObject();
                player.State["friend"] = friend;
            }
            foreach (string key in new[] { "a_friend", "a_request", "a_invite", "a_gift" })
            {
                if (!(friend[key] is JsonArray)) friend[key] = new JsonArray();
            }
            return friend;
        }

        private static JsonArray FriendList(Call call, string key)
        {
            return FriendState(call)[key].AsArray();
        }

        private static JsonObject FindByID(JsonArray list, string id)
        {
            return list.FirstOrDefault(entry => entry?["id"]?.ToString() == id) as JsonObject;
        }

        /// <summary>The entry of that id leaves the list, where it is there.</summary>
        private static void RemoveByID(JsonArray list, string id)
        {
            JsonObject entry = FindByID(list, id);
            if (entry != null) list.Remove(entry);
        }

        private static void FriendUpdated(Call call, params string[] keys)
        {
            var value = new JsonObject();
            foreach (string key in keys) value[key] = FriendState(call)[key].DeepClone();
            call.Update.Add(new JsonObject { ["key"] = "friend", ["value"] = value });
        }

        /// <summary>The hero of a player's state as another player sees it (Friend.Avatar).</summary>
        private static JsonObject AvatarOf(Call call, JsonObject state)
        {
            JsonObject character = state["character"] as JsonObject ?? new JsonObject();
            JsonObject job = character["job"]?[Int(character["job_id"]).ToString()] as JsonObject ?? new JsonObject();
            JsonObject items = state["item"]?["o_user_item"] as JsonObject ?? new JsonObject();
            JsonNode weapon = items[Int(character["weapon_storage_id"]).ToString()];
            JsonNode armor = items[Int(character["armor_storage_id"]).ToString()];
            return new JsonObject
            {
                ["gender"] = character["gender"]?.ToString() ?? "male",
                ["race_id"] = Int(character["race_id"]),
                ["job_id"] = Int(character["job_id"]),
                ["level"] = Int(job["level"]),
                ["skill_level"] = Int(job["skill_level"]),
                ["enhance_level"] = Int(job["enhance_level"]),
                ["weapon"] = Int(weapon?["id"]),
                ["armor"] = Int(armor?["id"]),
                ["weapon_enhance_level"] = Int(weapon?["enhance_level"]),
                ["armor_enhance_level"] = Int(armor?["enhance_level"]),
                ["border"] = 0,
            };
        }

        /// <summary>Another player by id: a row of data/people.json, or a player registered here (made into the same shape); null when none.</summary>
        private static JsonObject Person(Call call, string id)
        {
            JsonObject person = call.Server.Data.Table("people")[id] as JsonObject;
            if (person != null) return person;
            Player other = call.Server.Players.Get(id);
            if (other == null) return null;
            JsonObject state = other.State;
            var army = new JsonArray();
            JsonObject units = state["unit"]?["o_unit"] as JsonObject ?? new JsonObject();
            JsonObject team = state["unit"]?["o_team"]?[Int(state["unit"]?["o_team"]?["active_team_id"]).ToString()]?["team_data"] as JsonObject;
            int position = Int(team?["character_position"]);
            JsonArray slots = team?["team_unit_storage_id"] as JsonArray ?? new JsonArray();
            for (int i = 0; i < 5; i++)
            {
                JsonNode unit = i < slots.Count && slots[i] != null ? units[slots[i].ToString()] : null;
                if (i == position) army.Add(AvatarOf(call, state));
                else if (unit != null) army.Add(new JsonObject { ["unit_id"] = Int(unit["id"]), ["level"] = Int(unit["level"]), ["skill_level"] = Int(unit["skill_level"]), ["enhance_level"] = Int(unit["enhance_level"]) });
                else army.Add(null);
            }
            return new JsonObject
            {
                ["id"] = Int(other.UserID),
                ["nick"] = state["name"]?.ToString() ?? string.Empty,
                ["country"] = state["country"]?.ToString() ?? string.Empty,
                ["level"] = Int(state["level"]),
                ["info"] = state["info"]?.ToString() ?? string.Empty,
                ["avatar"] = AvatarOf(call, state),
                ["character_position"] = position,
                ["army"] = army,
                ["arena"] = state["arena"]?.DeepClone() ?? new JsonObject(),
                ["event_sp_score"] = Int(state["event_sp"]?["score"]),
            };
        }

        private static JsonObject PersonOrError(Call call, string id)
        {
            JsonObject person = Person(call, id);
            if (person == null)
            {
                throw new ServerError(400, "Unknown player: " + id);
            }
            return person;
        }

        /// <summary>friend/info/ID: the friend's words and team, as FriendListRow reads them: info {info, army, character_position}.</summary>
        private static JsonNode FriendInfo(Call call)
        {
            JsonObject person = PersonOrError(call, call.Arg(0));
            return new JsonObject
            {
                ["info"] = new JsonObject
                {
                    ["info"] = person["info"]?.ToString() ?? string.Empty,
                    ["army"] = person["army"]?.DeepClone() ?? new JsonArray(),
                    ["character_position"] = Int(person["character_position"]),
                },
            };
        }

        /// <summary>
        /// friend/remove, data {json: [ID, ...]}: the friends, or the received requests, of those
        /// ids leave the lists; a player of this server loses the friend, or the sent request, too.
        /// </summary>
        private static JsonNode FriendRemove(Call call)
        {
            JsonArray ids = PostedJson(call) as JsonArray ?? new JsonArray();
            foreach (JsonNode id in ids)
            {
                RemoveByID(FriendList(call, "a_friend"), id?.ToString());
                RemoveByID(FriendList(call, "a_request"), id?.ToString());
                Player other = call.Server.Players.Get(id?.ToString());
                if (other != null)
                {
                    RemoveByID(FriendState(other)["a_friend"].AsArray(), call.Player.UserID);
                    RemoveByID(FriendState(other)["a_invite"].AsArray(), call.Player.UserID);
                }
            }
            FriendUpdated(call, "a_friend", "a_request");
            return new JsonObject();
        }

        /// <summary>friend/accept/ID: the received request becomes a friend, while a friend slot is free; a player of this server who asked gets the accepter as a friend.</summary>
        private static JsonNode FriendAccept(Call call)
        {
            JsonArray requests = FriendList(call, "a_request");
            JsonObject request = FindByID(requests, call.Arg(0));
            if (request == null)
            {
                throw new ServerError(400, "No request from " + call.Arg(0) + ".");
            }
            JsonArray friends = FriendList(call, "a_friend");
            if (friends.Count >= Int(FriendState(call)["i_slot_max"]))
            {
                throw new ServerError(400, "Your friend list is full.");
            }
            requests.Remove(request);
            Player other = call.Server.Players.Get(call.Arg(0));
            friends.Add(FriendEntry(request, other?.State["wish_list"]));
            if (other != null)
            {
                RemoveByID(FriendState(other)["a_invite"].AsArray(), call.Player.UserID);
                FriendState(other)["a_friend"].AsArray().Add(FriendEntry(Person(call, call.Player.UserID), call.Player.State["wish_list"]));
            }
            FriendUpdated(call, "a_friend", "a_request");
            return new JsonObject();
        }

        private static JsonObject FriendEntry(JsonObject person, JsonNode wishList)
        {
            JsonObject entry = Entry(person);
            entry["last_access"] = Now;
            entry["relation"] = 0;
            entry["favorite"] = false;
            entry["can_fight"] = true;
            entry["can_help"] = true;
            entry["can_gift"] = true;
            entry["wish_list"] = wishList?.DeepClone() ?? new JsonArray();
            return entry;
        }

        /// <summary>friend/cancel_invite/ID: the sent request is withdrawn.</summary>
        private static JsonNode FriendCancelInvite(Call call)
        {
            JsonArray invites = FriendList(call, "a_invite");
            JsonObject invite = FindByID(invites, call.Arg(0));
            if (invite == null)
            {
                throw new ServerError(400, "No request to " + call.Arg(0) + ".");
            }
            invites.Remove(invite);
            Player other = call.Server.Players.Get(call.Arg(0));
            if (other != null)
            {
                JsonArray theirs = other.State["friend"]?["a_request"] as JsonArray;
                JsonObject mine = theirs == null ? null : FindByID(theirs, call.Player.UserID);
                if (mine != null) theirs.Remove(mine);
            }
            FriendUpdated(call, "a_invite");
            return new JsonObject();
        }

        /// <summary>friend/invite/ID: a friend request to the player of that id, kept in a_invite (and in the other's a_request when it is a player of this server).</summary>
        private static JsonNode FriendInvite(Call call)
        {
            return Invite(call, call.Arg(0));
        }

        private static JsonNode Invite(Call call, string id)
        {
            JsonObject person = PersonOrError(call, id);
            if (id == call.Player.UserID || FindByID(FriendList(call, "a_friend"), id) != null || FindByID(FriendList(call, "a_invite"), id) != null)
            {
                throw new ServerError(400, "You cannot ask " + id + " again.");
            }
            FriendList(call, "a_invite").Add(RequestEntry(person, Now));
            Player other = call.Server.Players.Get(id);
            if (other != null)
            {
                JsonArray theirs = other.State["friend"]?["a_request"] as JsonArray;
                theirs?.Add(RequestEntry(Person(call, call.Player.UserID), Now));
            }
            FriendUpdated(call, "a_invite");
            return new JsonObject();
        }

        /// <summary>dungeon/add_guest/ENTER_ID/MODE: the guest partner of that battle is asked to be a friend, as friend/invite asks.</summary>
        private static JsonNode DungeonAddGuest(Call call)
        {
            string guest = BattleRoutes.Partner(call.Player, call.Arg(0));
            if (string.IsNullOrEmpty(guest))
            {
                throw new ServerError(400, "No guest in battle " + call.Arg(0) + ".");
            }
            return Invite(call, guest);
        }

        private static JsonObject RequestEntry(JsonObject person, long time)
        {
            JsonObject entry = Entry(person);
            entry["invite"] = ServerTimeText(time);
            return entry;
        }

        /// <summary>Another player in a list of the friend state: id, nick, country, level and avatar.</summary>
        private static JsonObject Entry(JsonObject person)
        {
            return new JsonObject
            {
                ["id"] = Int(person["id"]),
                ["nick"] = person["nick"]?.ToString() ?? string.Empty,
                ["country"] = person["country"]?.ToString() ?? string.Empty,
                ["level"] = Int(person["level"]),
                ["avatar"] = person["avatar"]?.DeepClone() ?? new JsonObject(),
            };
        }

        /// <summary>friend/favorite/ID: the friend's favourite mark flips.</summary>
        private static JsonNode FriendFavorite(Call call)
        {
            JsonObject friend = FindByID(FriendList(call, "a_friend"), call.Arg(0));
            if (friend == null)
            {
                throw new ServerError(400, "Not a friend: " + call.Arg(0));
            }
            friend["favorite"] = friend["favorite"]?.GetValue<bool>() != true;
            FriendUpdated(call, "a_friend");
            return new JsonObject();
        }

        /// <summary>user/search/ID: the player of that id as FriendInviteRow reads it (id, user_id, nick, country, level, avatar); an empty list when there is none.</summary>
        private static JsonNode UserSearch(Call call)
        {
            JsonObject person = call.Arg(0) == call.Player.UserID ? null : Person(call, call.Arg(0));
            if (person == null) return new JsonArray();
            return new JsonObject
            {
                ["id"] = Int(person["id"]),
                ["user_id"] = Int(person["id"]),
                ["nick"] = person["nick"]?.ToString() ?? string.Empty,
                ["country"] = person["country"]?.ToString() ?? string.Empty,
                ["level"] = Int(person["level"]),
                ["avatar"] = person["avatar"]?.DeepClone() ?? new JsonObject(),
            };
        }

        /// <summary>
        /// friend/gift_send, data {json: {FRIEND_ID: GIFT_ID}}: one free gift a day to each friend
        /// that can_gift; it reaches the friend's a_gift when the friend plays on this server.
        /// </summary>
        private static JsonNode FriendGiftSend(Call call)
        {
            JsonObject sends = PostedJson(call) as JsonObject ?? new JsonObject();
            JsonArray friends = FriendList(call, "a_friend");
            foreach (KeyValuePair<string, JsonNode> send in sends)
            {
                JsonObject friend = FindByID(friends, send.Key);
                if (friend == null || friend["can_gift"]?.GetValue<bool>() != true)
                {
                    throw new ServerError(400, "You cannot send a gift to " + send.Key + " now.");
                }
                if (call.Server.Data.Table("freegift")[Int(send.Value).ToString()] == null)
                {
                    throw new ServerError(400, "Unknown gift: " + send.Value);
                }
                friend["can_gift"] = false;
                Player other = call.Server.Players.Get(send.Key);
                if (other?.State["friend"]?["a_gift"] is JsonArray theirs)
                {
                    theirs.Add(new JsonObject
                    {
                        ["id"] = Guid.NewGuid().ToString("N").Substring(0, 12),
                        ["sender_id"] = Int(call.Player.UserID),
                        ["sender_name"] = call.Player.State["name"]?.ToString() ?? string.Empty,
                        ["sender_avatar"] = AvatarOf(call, call.Player.State),
                        ["gift_id"] = Int(send.Value),
                    });
                }
            }
            FriendUpdated(call, "a_friend");
            return new JsonObject();
        }

        /// <summary>
        /// friend/gift_accept, data {json: [GIFT_ID, ...]}: each received free gift (freegift.json
        /// data) is given, twice over when it is on the player's wish list, and leaves a_gift.
        /// </summary>
        private static JsonNode FriendGiftAccept(Call call)
        {
            return AllOrNothing(call, c =>
            {
                JsonArray ids = PostedJson(c) as JsonArray ?? new JsonArray();
                JsonArray gifts = FriendList(c, "a_gift");
                List<int> wishes = (c.Player.State["wish_list"] as JsonArray ?? new JsonArray()).Select(Int).ToList();
                foreach (JsonNode id in ids)
                {
                    JsonObject gift = FindByID(gifts, id?.ToString());
                    if (gift == null)
                    {
                        throw new ServerError(400, "No gift " + id + ".");
                    }
                    JsonNode reward = c.Server.Data.Table("freegift")[Int(gift["gift_id"]).ToString()]?["data"]?.DeepClone();
                    if (reward != null && wishes.Contains(Int(gift["gift_id"]))) reward["count"] = 2 * Int(reward["count"]);
                    Reward(c, reward);
                    gifts.Remove(gift);
                }
                FriendUpdated(c, "a_gift");
                return new JsonObject();
            });
        }

        /// <summary>friend/set_wish_list, data {json: [GIFT_ID, ...]}: the player's wish list, up to three free gifts.</summary>
        private static JsonNode FriendSetWishList(Call call)
        {
            JsonArray ids = PostedJson(call) as JsonArray ?? new JsonArray();
            JsonNode gifts = call.Server.Data.Table("freegift");
            var wishes = new JsonArray();
            foreach (JsonNode id in ids)
            {
                if (gifts[Int(id).ToString()] == null || wishes.Count >= 3)
                {
                    throw new ServerError(400, "This wish list cannot be kept.");
                }
                wishes.Add(Int(id));
            }
            call.Player.State["wish_list"] = wishes;
            return new JsonObject();
        }
    }
}
