// Stand-in for the game's server, not the real one: the gift box, the menu's calls (profile words,
// bug report, redeem codes) and the story cutscenes' lines (data/cutscene.json).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        private static JsonArray GiftBox(Call call)
        {
            JsonArray gifts = call.Player.State["gift"] as JsonArray;
            if (gifts == null)
            {
                gifts = new JsonArray();
                call.Player.State["gift"] = gifts;
            }
            return gifts;
        }

        /// <summary>Puts a reward {type, id, count} in the player's gift box, from the named sender, for a week.</summary>
        private static void AddGift(Call call, JsonNode reward, string from)
        {
            JsonArray gifts = GiftBox(call);
            int id = gifts.Select(g => Int(g?["id"])).DefaultIfEmpty(0).Max() + 1;
            gifts.Add(new JsonObject
            {
                ["id"] = id,
                ["gift"] = reward.DeepClone(),
                ["from"] = from,
                ["created_at"] = ServerTimeText(Now),
                ["expired_at"] = ServerTimeText(Now + 7 * 86400),
            });
            call.Updated("gift");
        }

        /// <summary>
        /// user/gift_get, data {a_id: "[ID, ...]"}: each gift of the box is given and leaves it
        /// (a_success); an expired one leaves it ungiven; one that cannot be given stays, with its
        /// reason (a_fail {id, reason}), as GiftPanel and GiftRow read them.
        /// </summary>
        private static JsonNode GiftGet(Call call)
        {
            string text = call.Data["a_id"]?.ToString() ?? "[]";
            JsonArray ids = JsonNode.Parse(text) as JsonArray ?? new JsonArray();
            var success = new JsonArray();
            var fail = new JsonArray();
            foreach (JsonNode idNode in ids)
            {
                int id = Int(idNode);
                JsonNode gift = GiftBox(call).FirstOrDefault(g => Int(g?["id"]) == id);
                if (gift == null)
                {
                    fail.Add(new JsonObject { ["id"] = id, ["reason"] = "This gift is gone." });
                    continue;
                }
                DateTime expired;
                bool isExpired = DateTime.TryParse(gift["expired_at"]?.ToString(), out expired)
                    && expired < DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(7)).DateTime;
                if (!isExpired)
                {
                    try
                    {
                        AllOrNothing(call, c => { GiveGift(c, gift["gift"]); return null; });
                    }
                    catch (ServerError e)
                    {
                        fail.Add(new JsonObject { ["id"] = id, ["reason"] = e.Message });
                        continue;
                    }
                }
                GiftBox(call).Remove(GiftBox(call).First(g => Int(g?["id"]) == id));
                success.Add(id);
            }
            call.Updated("gift");
            return new JsonObject { ["a_success"] = success, ["a_fail"] = fail };
        }

        /// <summary>A gift's reward; an item past its user_limit or a unit beyond the unit slots is refused.</summary>
        private static void GiveGift(Call call, JsonNode reward)
        {
            string type = reward?["type"]?.ToString() ?? string.Empty;
            if (type == "item" || type == "inventory")
            {
                JsonNode master = call.Server.Data.Table("item")[Int(reward["id"]).ToString()];
                int limit = Int(master?["user_limit"]);
                int owned = UserItems(call).Where(s => Int(s.Value["id"]) == Int(reward["id"])).Sum(s => Int(s.Value["count"]));
                if (limit > 0 && owned >= limit)
                {
                    throw new ServerError(400, "You hold as many of this item as you may.");
                }
                reward = new JsonObject { ["type"] = "item", ["id"] = Int(reward["id"]), ["count"] = Int(reward["count"]) };
            }
            if (type == "unit") CheckUnitSpace(call);
            Reward(call, reward);
        }

        /// <summary>user/set_info, data {user_info}: the player's profile words.</summary>
        private static JsonNode SetInfo(Call call)
        {
            call.Player.State["info"] = call.Data["user_info"]?.ToString() ?? string.Empty;
            call.Updated("info");
            return new JsonObject();
        }

        /// <summary>user/bug_report, data {name, email, subject, message, ...}: kept with the player and printed with the server's log.</summary>
        private static JsonNode BugReport(Call call)
        {
            JsonObject report = call.Data;
            if ((report["message"]?.ToString() ?? string.Empty).Trim() == string.Empty)
            {
                throw new ServerError(400, "Please write what happened.");
            }
            report["time"] = Now;
            JsonArray reports = call.Player.State["bug_report"] as JsonArray;
            if (reports == null)
            {
                reports = new JsonArray();
                call.Player.State["bug_report"] = reports;
            }
            reports.Add(report.DeepClone());
            Console.WriteLine("[server] bug report from " + call.Player.UserID + ": " + report["subject"] + " | " + report["message"]);
            return new JsonObject();
        }

        /// <summary>The player's own redeem code of a type (config redeem_code_list): the type and the user id in base 36, made once.</summary>
        private static string OwnRedeemCode(Player player, string type)
        {
            JsonObject codes = player.State["redeem_code"] as JsonObject;
            if (codes == null)
            {
                codes = new JsonObject();
                player.State["redeem_code"] = codes;
            }
            if (codes[type] == null)
            {
                long id = long.Parse(player.UserID);
                string base36 = string.Empty;
                do
                {
                    base36 = "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(id % 36)] + base36;
                    id /= 36;
                } while (id > 0);
                codes[type] = (type + base36).ToUpperInvariant();
            }
            return codes[type].ToString();
        }

        /// <summary>user/get_redeem_code/TYPE: the player's code to share (RedeemCodeContainer reads code).</summary>
        private static JsonNode GetRedeemCode(Call call)
        {
            string type = call.Arg(0).ToLowerInvariant();
            JsonArray types = call.Server.Data.Table("config")["redeem_code_list"] as JsonArray ?? new JsonArray();
            if (!types.Any(t => t?.ToString() == type))
            {
                throw new ServerError(400, "Unknown code type: " + type);
            }
            return new JsonObject { ["code"] = OwnRedeemCode(call.Player, type) };
        }

        /// <summary>
        /// user/use_redeem_code/CODE: a code of data/redeem.json "codes", or another player's own
        /// code (its type's reward in "personal"), once each: its reward goes to the gift box.
        /// RedeemCodeContainer reads success.
        /// </summary>
        private static JsonNode UseRedeemCode(Call call)
        {
            string code = call.Arg(0).Trim().ToUpperInvariant();
            JsonNode redeem = call.Server.Data.Table("redeem");
            JsonNode reward = redeem["codes"]?[code]?["gift"];
            if (reward == null)
            {
                foreach (string type in (redeem["personal"] as JsonObject ?? new JsonObject()).Select(p => p.Key))
                {
                    Player owner = call.Server.Players.WithRedeemCode(type, code);
                    if (owner != null && owner != call.Player) reward = redeem["personal"][type]["gift"];
                }
            }
            JsonArray used = call.Player.State["redeemed"] as JsonArray;
            if (used == null)
            {
                used = new JsonArray();
                call.Player.State["redeemed"] = used;
            }
            if (reward == null || used.Any(u => u?.ToString() == code))
            {
                return new JsonObject { ["success"] = false };
            }
            used.Add(code);
            AddGift(call, reward, "Redeem code " + code);
            return new JsonObject { ["success"] = true };
        }

        /// <summary>user/change_country, data {country}: the player's flag, kept (PlayerInfoContainer reads country).</summary>
        private static JsonNode ChangeCountry(Call call)
        {
            call.Player.State["country"] = call.Data["country"]?.ToString() ?? string.Empty;
            return new JsonObject { ["country"] = call.Player.State["country"].DeepClone() };
        }

        /// <summary>user/set_language/LANG: the player's language, kept.</summary>
        private static JsonNode SetLanguage(Call call)
        {
            call.Player.State["language"] = call.Arg(0);
            return new JsonObject();
        }

        /// <summary>user/get_review_reward: config review_reward goes to the gift box, once.</summary>
        private static JsonNode GetReviewReward(Call call)
        {
            if (call.Player.State["review_rewarded"]?.GetValue<bool>() != true)
            {
                call.Player.State["review_rewarded"] = true;
                AddGift(call, call.Server.Data.Table("config")["review_reward"], "Review");
            }
            return new JsonObject();
        }

        /// <summary>item/equip_emblem, data {json: "[STORAGE_ID, ...]"}: the emblems the player wears (state emblem).</summary>
        private static JsonNode EquipEmblem(Call call)
        {
            call.Player.State["emblem"] = PostedJson(call) as JsonArray ?? new JsonArray();
            return new JsonObject();
        }

        /// <summary>item/clear_new_emblem: no emblem is new any more.</summary>
        private static JsonNode ClearNewEmblem(Call call)
        {
            call.Player.State["new_emblem"] = string.Empty;
            call.Updated("new_emblem");
            return new JsonObject();
        }

        /// <summary>Takes a name off the player's comma list (state KEY).</summary>
        private static void Unmark(Call call, string key, string name)
        {
            var names = (call.Player.State[key]?.ToString() ?? string.Empty).Split(',').Where(n => n != string.Empty && n != name);
            call.Player.State[key] = string.Join(",", names);
        }

        /// <summary>user/seen_cg/NAME: the CG is new no more (new_cg or new_event_cg); the client gets new_cg.</summary>
        private static JsonNode SeenCG(Call call)
        {
            Unmark(call, "new_cg", call.Arg(0));
            Unmark(call, "new_event_cg", call.Arg(0));
            call.Updated("new_cg");
            return new JsonObject();
        }

        /// <summary>user/seen_koma/KEY: the comic is new no more (new_koma or new_event_koma); the client gets new_koma.</summary>
        private static JsonNode SeenKoma(Call call)
        {
            Unmark(call, "new_koma", call.Arg(0));
            Unmark(call, "new_event_koma", call.Arg(0));
            call.Updated("new_koma");
            return new JsonObject();
        }

        /// <summary>
        /// Counts one thing the player did ("summon", "quest") on each open mission whose "count"
        /// names it: its progress "done/goal" rises, and at the goal it is complete.
        /// </summary>
        internal static void CountMission(Call call, string deed)
        {
            bool changed = false;
            foreach (var type in call.Player.State["mission"] as JsonObject ?? new JsonObject())
            {
                foreach (var mission in type.Value as JsonObject ?? new JsonObject())
                {
                    JsonNode m = mission.Value;
                    if (m?["count"]?.ToString() != deed || m["complete"]?.GetValue<bool>() == true) continue;
                    string[] progress = (m["progess"]?.ToString() ?? "0/1").Split('/');
                    int done = int.Parse(progress[0]) + 1, goal = int.Parse(progress[1]);
                    m["progess"] = Math.Min(done, goal) + "/" + goal;
                    m["complete"] = done >= goal;
                    changed = true;
                }
            }
            if (changed) call.Updated("mission");
        }

        /// <summary>
        /// user/mission_claim/TYPE/ID: a complete mission's rewards are given and it is marked
        /// received (a beginner mission leaves the list); the client gets the missions again.
        /// </summary>
        private static JsonNode MissionClaim(Call call)
        {
            JsonObject missions = call.Player.State["mission"]?[call.Arg(0)] as JsonObject;
            JsonNode mission = missions?[call.Arg(1)];
            if (mission == null) throw new ServerError(400, "No such mission.");
            if (mission["complete"]?.GetValue<bool>() != true || mission["recieve"]?.GetValue<bool>() == true)
            {
                throw new ServerError(400, "This mission has no reward to claim.");
            }
            AllOrNothing(call, c =>
            {
                foreach (JsonNode reward in mission["reward"] as JsonArray ?? new JsonArray()) Reward(c, reward);
                return null;
            });
            mission["recieve"] = true;
            if (call.Arg(0) == "beginner") missions.Remove(call.Arg(1));
            call.Updated("mission");
            return new JsonObject();
        }

        /// <summary>dungeon/get_cutscene/ID: the cutscene's lines {Type, name, message, bg} (PlotPanel reads plot); an error for a cutscene without lines here.</summary>
        private static JsonNode GetCutscene(Call call)
        {
            JsonNode lines = call.Server.Data.Table("cutscene")[call.Arg(0)] ?? throw new ServerError(400, "Unknown cutscene: " + call.Arg(0));
            return new JsonObject { ["plot"] = lines.DeepClone() };
        }
    }
}
