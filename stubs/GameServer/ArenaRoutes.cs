// Stand-in for the game's server, not the real one: the arena's tournament times, rankings, fights
// against the other players' teams (data/people.json), exchange (data/arena_shop.json) and orb
// refill; the vortex's event list (data/event_list.json) and the special event's ranking. Rankings
// rank the player among its friends or among all the other players.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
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
        /// GameManager.ShowArena parses (DateTime.Parse); the orbs that came back are added first.
        /// </summary>
        private static JsonNode ArenaEnterTournament(Call call)
        {
            Refill(call, "arena_orb");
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

        /// <summary>The arena fight each player has prepared and not yet finished: its enter id and opponent.</summary>
        private static readonly ConditionalWeakTable<Player, JsonObject> ArenaFights = new ConditionalWeakTable<Player, JsonObject>();

        private static int nextArenaEnterID = 1;

        /// <summary>Another player's team in the battle's shape: its character and units on their places, empty places as [].</summary>
        private static JsonObject OpponentTeam(Call call, JsonObject person)
        {
            JsonArray entries = person["army"] as JsonArray ?? new JsonArray();
            var army = new JsonArray();
            for (int i = 0; i < 6; i++)
            {
                JsonNode entry = i < entries.Count ? entries[i] : null;
                if (entry?["unit_id"] != null) army.Add(BattleRoutes.UnitFighter(call, Int(entry["unit_id"]), Int(entry["level"])));
                else if (entry?["job_id"] != null) army.Add(BattleRoutes.JobFighter(call, entry, Math.Max(1, Int(entry["level"])), person["nick"]?.ToString()));
                else army.Add(new JsonArray());
            }
            return new JsonObject
            {
                ["id"] = Int(person["id"]),
                ["nick"] = person["nick"]?.ToString() ?? string.Empty,
                ["level"] = Int(person["level"]),
                ["character_position"] = Int(person["character_position"]).ToString(),
                ["army"] = army,
                ["reserve"] = new JsonArray(new JsonArray(), new JsonArray()),
            };
        }

        /// <summary>
        /// arena/prepare_fight/LUA_VERSION: a fight of the player's active team against another
        /// player's team (each in turn from the lowest MMR, by the player's battle count), for which
        /// an orb must be left (the orbs that came back are added first).
        /// </summary>
        private static JsonNode ArenaPrepareFight(Call call)
        {
            Refill(call, "arena_orb");
            JsonObject state = call.Player.State;
            if (Int(state["arena_orb"]) < 1)
            {
                throw new ServerError(400, "Not enough arena orb.");
            }
            List<JsonObject> rivals = Rivals(call, "world").Skip(1).OrderBy(p => Int(p["arena"]?["mmr"])).ToList();
            if (rivals.Count == 0)
            {
                throw new ServerError(400, "No opponent.");
            }
            JsonObject opponent = rivals[Int(state["arena"]?["battle_count"]) % rivals.Count];
            string enterID = (nextArenaEnterID++).ToString();
            ArenaFights.AddOrUpdate(call.Player, new JsonObject { ["enter_id"] = enterID, ["opponent"] = Int(opponent["id"]) });
            var answer = new JsonObject
            {
                ["enter_id"] = enterID,
                ["p1"] = BattleRoutes.Team(call, Int(state["unit"]?["o_team"]?["active_team_id"])),
                ["p2"] = OpponentTeam(call, opponent),
            };
            BattleRoutes.Rules(call, answer);
            return answer;
        }

        /// <summary>
        /// arena/finish_fight, data {json: {enter_id, result, log, lua_version}}: the fight takes an
        /// orb (its refill starts when the orbs were full) and counts; a win gives config
        /// arena.win_point tournament points and MMR, a loss takes the MMR.
        /// </summary>
        private static JsonNode ArenaFinishFight(Call call)
        {
            JsonObject posted = PostedJson(call) as JsonObject ?? new JsonObject();
            JsonObject fight;
            if (!ArenaFights.TryGetValue(call.Player, out fight) || fight["enter_id"].ToString() != posted["enter_id"]?.ToString())
            {
                throw new ServerError(400, "This battle has already ended.");
            }
            ArenaFights.Remove(call.Player);
            JsonObject state = call.Player.State;
            Spend(call, "arena_orb", 1);
            JsonObject arena = state["arena"] as JsonObject;
            int point = Int(call.Server.Data.Table("config")["arena"]?["win_point"]);
            bool win = posted["result"]?.ToString() == "win";
            arena["battle_count"] = Int(arena["battle_count"]) + 1;
            arena["point"] = Int(arena["point"]) + (win ? point : 0);
            arena["mmr"] = Math.Max(0, Int(arena["mmr"]) + (win ? point : -point));
            call.Updated("arena");
            return new JsonObject();
        }

        /// <summary>
        /// arena/exchange/ID: a row of data/arena_shop.json for its price in arena gems (state
        /// arena.gem), at most limit_per_user times (state arena.exchange counts them).
        /// </summary>
        private static JsonNode ArenaExchange(Call call)
        {
            JsonNode row = call.Server.Data.Table("arena_shop")[call.Arg(0)];
            if (row == null)
            {
                throw new ServerError(400, "Unknown exchange: " + call.Arg(0));
            }
            JsonObject arena = call.Player.State["arena"] as JsonObject;
            JsonObject bought = arena["exchange"] as JsonObject ?? new JsonObject();
            arena["exchange"] = bought;
            if (Int(bought[call.Arg(0)]) >= Int(row["limit_per_user"]))
            {
                throw new ServerError(400, "You have reached the exchange limit.");
            }
            if (Int(arena["gem"]) < Int(row["price"]))
            {
                throw new ServerError(400, "Not enough arena gems.");
            }
            arena["gem"] = Int(arena["gem"]) - Int(row["price"]);
            bought[call.Arg(0)] = Int(bought[call.Arg(0)]) + 1;
            Reward(call, row["reward"]);
            call.Updated("arena");
            call.Update.Add(new JsonObject { ["key"] = "arena_shop_data", ["value"] = bought.DeepClone() });
            return new JsonObject();
        }

        /// <summary>arena/use_mushroom: the item that config item.premium.arena_mushroom names fills the orbs.</summary>
        private static JsonNode ArenaUseMushroom(Call call)
        {
            TakeItem(call, Int(call.Server.Data.Table("config")["item"]?["premium"]?["arena_mushroom"]), 1);
            ItemsUpdated(call);
            RefillArenaOrb(call);
            return new JsonObject();
        }

        /// <summary>
        /// The points (arena_orb, ap) come back one for each config refill.i_POINT seconds passed since
        /// POINT_refill_time, up to POINT_max; the refill time moves on by the intervals counted.
        /// </summary>
        internal static void Refill(Call call, string point)
        {
            JsonObject state = call.Player.State;
            int points = Int(state[point]), max = Int(state[point + "_max"]);
            int interval = Int(call.Server.Data.Table("config")["refill"]?["i_" + point]);
            long refillTime = Int(state[point + "_refill_time"]);
            if (points >= max || interval <= 0 || Now - refillTime < interval) return;
            long passed = (Now - refillTime) / interval;
            state[point] = (int)Math.Min(max, points + passed);
            state[point + "_refill_time"] = refillTime + passed * interval;
            call.Updated(point + "_refill_time");
            call.Updated(point);
        }

        /// <summary>The points (arena_orb, ap) spent; spent from full, their refill starts now.</summary>
        internal static void Spend(Call call, string point, int count)
        {
            JsonObject state = call.Player.State;
            if (Int(state[point]) >= Int(state[point + "_max"]))
            {
                state[point + "_refill_time"] = Now;
                call.Updated(point + "_refill_time");
            }
            state[point] = Int(state[point]) - count;
            call.Updated(point);
        }

        /// <summary>The orbs filled to their max.</summary>
        private static void RefillArenaOrb(Call call)
        {
            call.Player.State["arena_orb"] = Int(call.Player.State["arena_orb_max"]);
            call.Updated("arena_orb");
        }

        /// <summary>
        /// event/event_list: the vortex as data/event_list.json sets it (daily group, lunar event,
        /// metal gate, special event, damage contest, ...), with the server's time and the player's
        /// event progress (the special event's and the damage contest's quests unlocked and completed
        /// as comma lists, the metal gate "close" or its seconds left open); VortexContainer.show
        /// reads it. Parts the file leaves out are sent as null, which the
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
            long gateClose = (long)Int(state["event"]?["metal_gate_close"]);
            list["metal_gate"] = gateClose > Now ? (gateClose - Now).ToString() : "close";
            if (list["special_event"] is JsonObject special)
            {
                JsonArray complete = state["event_sp"]?["complete"] as JsonArray ?? new JsonArray();
                special["complete"] = complete.DeepClone();
                special["user_data"] = new JsonObject
                {
                    ["score"] = Int(state["event_sp"]?["score"]),
                    ["unlock"] = string.Join(",", (special["dungeon"]?["data"] as JsonObject ?? new JsonObject()).Select(d => d.Key)),
                    ["complete"] = string.Join(",", complete.Select(c => c.ToString())),
                };
            }
            else
            {
                list["special_event"] = "null";
            }
            if (list["dmg_contest"] is JsonObject contest)
            {
                JsonObject progress = DamageContestState(call);
                contest["user_data"] = new JsonObject
                {
                    ["dungeon"] = new JsonObject
                    {
                        ["unlock"] = string.Join(",", (contest["dungeon"]?["data"] as JsonObject ?? new JsonObject()).Select(d => d.Key)),
                        ["complete"] = progress["complete"].ToString(),
                        ["data"] = progress["data"].DeepClone(),
                    },
                };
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
