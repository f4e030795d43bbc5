// Stand-in for the game's server, not the real one: the vortex's battles. Event quests
// (data/event_group.json), the special event's and the damage contest's quests (data/event_list.json)
// are entered, won and lost as the quest's dungeons are (BattleRoutes), each under its own enter
// key; a won quest is recorded in the player's event progress. The metal gate opens for a key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>How long an opened metal gate stays open, in seconds.</summary>
        private const int MetalGateOpenTime = 3600;

        private static void AddEventRoutes(Dictionary<string, Func<Call, JsonNode>> routes)
        {
            routes["event/enter"] = call => EnterEvent(call, EventQuest(call, Int((PostedJson(call) as JsonObject)?["event_id"])), "event_enter_id");
            routes["event/win"] = call => WinEvent(call, "event_enter_id", "event");
            routes["event/lose"] = call => BattleRoutes.Lose(call, "event");
            routes["event/revive"] = BattleRoutes.Revive;
            routes["event/open_metal_gate"] = EventOpenMetalGate;
            routes["event_sp/enter"] = call => EnterEvent(call, ListedQuest(call, "special_event"), "event_enter_id");
            routes["event_sp/win"] = call => WinEvent(call, "sp_enter_id", "event_sp");
            routes["event_sp/lose"] = call => BattleRoutes.Lose(call, "sp");
            routes["event_sp/revive"] = BattleRoutes.Revive;
            routes["event_sp/get_cutscene"] = GetCutscene;
            routes["event_sp/complete_cutscene"] = CompleteCutsceneEvent;
            routes["damage_contest/enter"] = call => EnterEvent(call, ListedQuest(call, "dmg_contest"), "event_enter_id");
            routes["damage_contest/win"] = DamageContestWin;
            routes["damage_contest/lose"] = call => BattleRoutes.Lose(call, "event");
            routes["damage_contest/ranking"] = DamageContestRanking;
        }

        /// <summary>An event quest of data/event_group.json by its id, which the player must have unlocked.</summary>
        private static JsonNode EventQuest(Call call, int id)
        {
            if (!(call.Player.State["event"]?["unlock"] as JsonArray ?? new JsonArray()).Any(u => Int(u) == id))
            {
                throw new ServerError(400, "This quest is locked.");
            }
            foreach (KeyValuePair<string, JsonNode> group in call.Server.Data.Table("event_group") as JsonObject ?? new JsonObject())
            {
                foreach (KeyValuePair<string, JsonNode> key in group.Value["data"] as JsonObject ?? new JsonObject())
                {
                    if (key.Value[id.ToString()] != null) return key.Value[id.ToString()];
                }
            }
            throw new ServerError(400, "Unknown event: " + id);
        }

        /// <summary>A quest of a part of data/event_list.json (special_event, dmg_contest) by the posted event_id.</summary>
        private static JsonNode ListedQuest(Call call, string part)
        {
            string id = Int((PostedJson(call) as JsonObject)?["event_id"]).ToString();
            return call.Server.Data.Table("event_list")[part]?["dungeon"]?["data"]?[id]
                ?? throw new ServerError(400, "Unknown event: " + id);
        }

        private static JsonNode EnterEvent(Call call, JsonNode quest, string enterKey)
        {
            JsonObject posted = PostedJson(call) as JsonObject;
            return BattleRoutes.Enter(call, quest, Int(posted["event_id"]), Int(posted["team_id"]), enterKey);
        }

        /// <summary>
        /// A won event quest: its drops and exp, and the quest recorded in the player's state
        /// PROGRESS.complete. A special event quest's event_point joins the player's event_sp.score
        /// and is answered as SpecialEventResultPanel reads it (event_point).
        /// </summary>
        private static JsonNode WinEvent(Call call, string enterKey, string progress)
        {
            JsonObject battle = BattleRoutes.Won(call, enterKey);
            JsonArray complete = call.Player.State[progress]["complete"] as JsonArray;
            if (!complete.Any(c => Int(c) == Int(battle["dungeon_id"]))) complete.Add(Int(battle["dungeon_id"]));
            if (progress != "event_sp") return new JsonObject();
            int points = Int(call.Server.Data.Table("event_list")["special_event"]?["dungeon"]?["data"]?[Int(battle["dungeon_id"]).ToString()]?["event_point"]);
            call.Player.State[progress]["score"] = Int(call.Player.State[progress]["score"]) + points;
            return new JsonObject { ["event_point"] = points };
        }

        /// <summary>damage_contest/win, data {json: {event_enter_id, boss_highest_damage, boss_total_damage, ...}}: the quest's best hit and total damage are kept at their highest.</summary>
        private static JsonNode DamageContestWin(Call call)
        {
            JsonObject posted = PostedJson(call) as JsonObject;
            JsonObject battle = BattleRoutes.Won(call, "event_enter_id");
            JsonObject contest = DamageContestState(call);
            string id = Int(battle["dungeon_id"]).ToString();
            JsonObject score = contest["data"][id] as JsonObject ?? new JsonObject();
            contest["data"][id] = score;
            score["highest"] = Math.Max(Int(score["highest"]), Int(posted["boss_highest_damage"]));
            score["total"] = Math.Max(Int(score["total"]), Int(posted["boss_total_damage"]));
            contest["complete"] = string.Join(",", ((contest["complete"]?.ToString() ?? string.Empty) + "," + id).Split(',').Where(c => c != string.Empty).Distinct());
            return new JsonObject();
        }

        /// <summary>The player's damage contest: the quests completed (a comma list) and each quest's best {highest, total}.</summary>
        private static JsonObject DamageContestState(Call call)
        {
            JsonObject contest = call.Player.State["dmg_contest"] as JsonObject;
            if (contest == null)
            {
                contest = new JsonObject { ["complete"] = string.Empty, ["data"] = new JsonObject() };
                call.Player.State["dmg_contest"] = contest;
            }
            return contest;
        }

        /// <summary>A player's damage contest score: the player's total of its quests' best totals; another player's dmg_contest_score.</summary>
        private static int DamageContestScore(Call call, JsonObject person)
        {
            if (person["id"]?.ToString() != call.Player.UserID) return Int(person["dmg_contest_score"]);
            return (DamageContestState(call)["data"] as JsonObject).Sum(quest => Int(quest.Value["total"]));
        }

        /// <summary>damage_contest/ranking: every player by damage contest score, best first (RankingRow reads rank and point).</summary>
        private static JsonNode DamageContestRanking(Call call)
        {
            var list = new JsonArray();
            int rank = 0;
            foreach (JsonObject person in Rivals(call, "world").OrderByDescending(p => DamageContestScore(call, p)))
            {
                list.Add(RankingRow(person, ++rank, DamageContestScore(call, person)));
            }
            return list;
        }

        /// <summary>event/open_metal_gate: the key that config item.premium.metal_key names opens the gate for an hour.</summary>
        private static JsonNode EventOpenMetalGate(Call call)
        {
            TakeItem(call, Int(call.Server.Data.Table("config")["item"]?["premium"]?["metal_key"]), 1);
            ItemsUpdated(call);
            call.Player.State["event"]["metal_gate_close"] = Now + MetalGateOpenTime;
            return new JsonObject { ["metal_gate"] = MetalGateOpenTime.ToString() };
        }

        /// <summary>event_sp/complete_cutscene/ID: the event's cutscene joins the player's completed ones.</summary>
        private static JsonNode CompleteCutsceneEvent(Call call)
        {
            JsonArray done = call.Player.State["a_complete_cutscene_event"] as JsonArray;
            if (!done.Any(c => Int(c) == Int(call.Arg(0)))) done.Add(Int(call.Arg(0)));
            call.Updated("a_complete_cutscene_event");
            return new JsonObject();
        }
    }
}
