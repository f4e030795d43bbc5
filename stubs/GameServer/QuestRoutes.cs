// Stand-in for the game's server, not the real one: the calls of battle preparation that are not the
// battle's own (the bags' contents) and the unit quests that the vortex lists.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>
        /// item/manage, data {json: {active_bag_id, a_set: {BAG: [{id, count}, ...]}}}: the bags'
        /// contents and the active bag are kept as sent, for dungeon/enter's bag_id.
        /// </summary>
        private static JsonNode ItemManage(Call call)
        {
            JsonNode bags = PostedJson(call);
            JsonObject item = call.Player.State["item"] as JsonObject;
            item["a_set"] = bags?["a_set"]?.DeepClone() ?? new JsonObject();
            item["active_bag_id"] = Int(bags?["active_bag_id"]);
            return new JsonObject();
        }

        /// <summary>
        /// The vortex's unit quests (event_list's unit_duel, {UNIT_ID: true}): the units whose quest
        /// the player may do (o_unlock show_do_quest) and has not finished (o_quest current below max).
        /// </summary>
        private static JsonNode UnitDuel(Call call)
        {
            var duel = new JsonObject();
            JsonNode unit = call.Player.State["unit"];
            foreach (KeyValuePair<string, JsonNode> unlock in unit?["o_unlock"] as JsonObject ?? new JsonObject())
            {
                JsonNode quest = unit["o_quest"]?[unlock.Key];
                if (unlock.Value["show_do_quest"]?.GetValue<bool>() == true && quest != null && Int(quest["current"]) < Int(quest["max"])) duel[unlock.Key] = true;
            }
            return duel.Count > 0 ? duel : null;
        }

        /// <summary>The unit quest's row of config unit.unit_quest, by the unit's rarity: its ap, tier and battle count.</summary>
        private static JsonNode UnitQuestConfig(Call call, JsonNode unit)
        {
            return call.Server.Data.Table("config")["unit"]?["unit_quest"]?[Int(unit?["rarity"]).ToString()];
        }

        /// <summary>
        /// dungeon/tier_enter/LUA_VERSION, data {json: {unit_id, team_id, friend_id, bag_id}}: the
        /// unit's quest, open as unit_duel says, as a battle for its AP: a wave for each of its
        /// battles, each the unit itself at the level its quest's step requires (data/unit.json quest).
        /// </summary>
        private static JsonNode TierEnter(Call call)
        {
            JsonObject posted = PostedJson(call) as JsonObject ?? new JsonObject();
            string unitID = Int(posted["unit_id"]).ToString();
            if (UnitDuel(call)?[unitID] == null)
            {
                throw new ServerError(400, "This quest is locked.");
            }
            JsonNode unit = call.Server.Data.Table("unit")[unitID];
            JsonNode config = UnitQuestConfig(call, unit);
            int step = Int(call.Player.State["unit"]["o_quest"][unitID]["current"]);
            var waves = new JsonArray();
            for (int i = 0; i < Int(config?["battle"]); i++)
            {
                var enemy = new JsonObject { ["unit_id"] = Int(unitID), ["level"] = Int(unit["quest"]?[step]?["require_level"]), ["position"] = 2 };
                waves.Add(new JsonObject { ["army"] = new JsonArray(enemy) });
            }
            var dungeon = new JsonObject { ["ap"] = Int(config?["ap"]), ["background"] = "quest", ["wave"] = waves };
            return BattleRoutes.Enter(call, dungeon, Int(unitID), Int(posted["team_id"]), "tier_enter_id");
        }

        /// <summary>
        /// dungeon/tier_win, data {json: {tier_enter_id, a_drop, ...}}: the kills' drops, and the
        /// unit's quest a tier further (o_quest current_tier); its last tier clears the quest's step
        /// (current), gives the step's reward and tells the client (a_alert unit_quest_clear).
        /// </summary>
        private static JsonNode TierWin(Call call)
        {
            string unitID = Int(BattleRoutes.Won(call, "tier_enter_id")["dungeon_id"]).ToString();
            JsonNode unit = call.Server.Data.Table("unit")[unitID];
            JsonObject quest = call.Player.State["unit"]["o_quest"][unitID] as JsonObject;
            quest["current_tier"] = Int(quest["current_tier"]) + 1;
            if (Int(quest["current_tier"]) >= Int(UnitQuestConfig(call, unit)?["tier"]))
            {
                BattleRoutes.Give(call, unit["quest"][Int(quest["current"])]["reward"]);
                quest["current"] = Int(quest["current"]) + 1;
                quest["current_tier"] = 0;
                call.Alert.Add(new JsonObject
                {
                    ["name"] = "unit_quest_clear",
                    ["a_param"] = new JsonArray(Int(unitID), Int(quest["current"]), Int(quest["max"]), unit["name"]?.ToString()),
                });
            }
            call.Update.Add(new JsonObject { ["key"] = "unit", ["value"] = new JsonObject { ["o_quest"] = call.Player.State["unit"]["o_quest"].DeepClone() } });
            return new JsonObject();
        }
    }
}
