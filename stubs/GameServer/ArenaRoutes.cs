// Stand-in for the game's server, not the real one: the arena's tournament times and rankings, the
// vortex's event list (data/event_list.json) and the special event's ranking. Rankings rank the
// player among its friends or among all the other players (data/people.json).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>The server's clock now (UTC+7).</summary>
        private static DateTimeOffset Clock
        {
            get { return DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(7)); }
        }

        /// <summary>
        /// arena/enter_tournament: the tournament ends at the next Monday's midnight and the
        /// battle count resets at the next midnight, both on the server's clock, in the form
        /// GameManager.ShowArena parses (DateTime.Parse).
        /// </summary>
        private static JsonNode ArenaEnterTournament(Call call)
        {
            DateTimeOffset midnight = new DateTimeOffset(Clock.Date, Clock.Offset).AddDays(1);
            int toMonday = ((int)DayOfWeek.Monday - (int)midnight.DayOfWeek + 7) % 7;
            return new JsonObject
            {
                ["tournament_end_time"] = ServerTimeText(midnight.AddDays(toMonday).ToUnixTimeSeconds()),
                ["battle_count_reset_time"] = ServerTimeText(midnight.ToUnixTimeSeconds()),
            };
        }

        /// <summary>The player and its friends, or the player and every other player, as ranking rows {id, nick, country, level, avatar, ...}.</summary>
        private static List<JsonObject> Rivals(Call call, string playerType)
        {
            var rows = new List<JsonObject> { Person(call, call.Player.UserID) };
            IEnumerable<string> ids = playerType == "world"
                ? (call.Server.Data.Table("people") as JsonObject ?? new JsonObject()).Select(p => p.Key)
                : FriendList(call, "a_friend").Select(f => f["id"].ToString());
            foreach (string id in ids)
            {
                JsonObject person = Person(call, id);
                if (person != null) rows.Add(person);
            }
            return rows;
        }

        private static JsonObject RankingRow(JsonObject person, int rank, int point)
        {
            return new JsonObject
            {
                ["id"] = Int(person["id"]),
                ["nick"] = person["nick"]?.ToString() ?? string.Empty,
                ["country"] = person["country"]?.ToString() ?? string.Empty,
                ["level"] = Int(person["level"]),
                ["rank"] = rank,
                ["point"] = point,
                ["mmr"] = Int(person["arena"]?["mmr"]),
                ["avatar"] = person["avatar"]?.DeepClone() ?? new JsonObject(),
            };
        }

        /// <summary>arena/ranking/tournament|mmr/friend|world: the rows by tournament points or by MMR, best first (RankingContainer and RankingRow read them).</summary>
        private static JsonNode ArenaRanking(Call call)
        {
            string rankingType = call.Arg(0);
            string playerType = call.Arg(1);
            if ((rankingType != "tournament" && rankingType != "mmr") || (playerType != "friend" && playerType != "world"))
            {
                throw new ServerError(400, "Unknown ranking: " + rankingType + "/" + playerType);
            }
            string key = rankingType == "tournament" ? "point" : "mmr";
            var list = new JsonArray();
            int rank = 0;
            foreach (JsonObject person in Rivals(call, playerType).OrderByDescending(p => Int(p["arena"]?[key])))
            {
                list.Add(RankingRow(person, ++rank, Int(person["arena"]?["point"])));
            }
            return list;
        }

        /// <summary>
        /// event/event_list: the vortex as data/event_list.json sets it (daily group, lunar event,
        /// metal gate, special event, ...), with the server's time and the player's event progress;
        /// VortexContainer.show reads it. Parts the file leaves out are sent as null, which the
        /// client skips; a missing special event is the text "null", as it checks.
        /// </summary>
        private static JsonNode EventList(Call call)
        {
            JsonObject list = call.Server.Data.Table("event_list") as JsonObject ?? new JsonObject();
            JsonObject state = call.Player.State;
            list["server_time"] = ServerTimeText(Now);
            list["complete"] = state["event"]?["complete"]?.DeepClone() ?? new JsonArray();
            list["unlock"] = state["event"]?["unlock"]?.DeepClone() ?? new JsonArray();
            list["unit_duel"] = UnitDuel(call);
            foreach (string part in new[] { "dmg_contest", "unit_duel", "period_event" })
            {
                if (!list.ContainsKey(part)) list[part] = null;
            }
            if (list["special_event"] is JsonObject special)
            {
                special["complete"] = state["event_sp"]?["complete"]?.DeepClone() ?? new JsonArray();
                special["user_data"] = new JsonObject { ["score"] = Int(state["event_sp"]?["score"]) };
            }
            else
            {
                list["special_event"] = "null";
            }
            return list;
        }

        /// <summary>event_sp/ranking: the special event's scores, best first, among friends and among all (SpecialEventController reads friend and world).</summary>
        private static JsonNode EventSPRanking(Call call)
        {
            var answer = new JsonObject();
            foreach (string playerType in new[] { "friend", "world" })
            {
                var list = new JsonArray();
                int rank = 0;
                foreach (JsonObject person in Rivals(call, playerType).OrderByDescending(p => Int(p["event_sp_score"])))
                {
                    list.Add(RankingRow(person, ++rank, Int(person["event_sp_score"])));
                }
                answer[playerType] = list;
            }
            return answer;
        }
    }
}
