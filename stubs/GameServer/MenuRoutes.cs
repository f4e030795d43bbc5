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

        /// <summary>dungeon/get_cutscene/ID: the cutscene's lines {name, message, bg} (PlotPanel reads plot); a cutscene without lines here has none.</summary>
        private static JsonNode GetCutscene(Call call)
        {
            JsonNode lines = call.Server.Data.Table("cutscene")[call.Arg(0)];
            return new JsonObject { ["plot"] = lines?.DeepClone() ?? new JsonArray() };
        }
    }
}
