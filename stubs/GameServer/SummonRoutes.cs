// Stand-in for the game's server, not the real one: the summon page's calls. A summon draws units
// from the pools of data/summon.json for their price; each new unit joins the player's units and
// is shown to the client through an a_alert entry (GameManager._aAlert opens NewUnitPanel).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>The summon ticket's item id, as SummonPanel counts it.</summary>
        internal const int SummonTicket = 197;

        /// <summary>The SR and SSR summon tickets' item ids, as SummonPanel counts them.</summary>
        internal const int SRTicket = 267, SSRTicket = 268;

        /// <summary>user/get_rare_summon_bg: the rare summon's background bundle and message (GameManager.LoadRareSummonBgCompleted reads bg and message).</summary>
        private static JsonNode RareSummonBg(Call call)
        {
            JsonNode summon = call.Server.Data.Table("summon");
            return new JsonObject
            {
                ["bg"] = summon["bg"]?.ToString() ?? string.Empty,
                ["message"] = summon["message"]?.ToString() ?? string.Empty,
            };
        }

        /// <summary>unit/summon_honor: one unit of the honor pool for its honor points.</summary>
        private static JsonNode SummonHonor(Call call)
        {
            return Summon(call, "honor", 1);
        }

        /// <summary>unit/summon_honor_many: ten units of the honor pool.</summary>
        private static JsonNode SummonHonorMany(Call call)
        {
            return Summon(call, "honor", 10);
        }

        /// <summary>unit/summon_rare: one unit of the rare pool for its gems.</summary>
        private static JsonNode SummonRare(Call call)
        {
            return Summon(call, "rare", 1);
        }

        /// <summary>unit/summon_rare_ticket: one unit of the rare pool for a summon ticket (item 197, as SummonPanel counts it).</summary>
        private static JsonNode SummonRareTicket(Call call)
        {
            return Summon(call, "rare", 1, SummonTicket);
        }

        /// <summary>unit/summon_sr_ticket: one unit of the SR pool for an SR ticket (item 267, as SummonPanel counts it).</summary>
        private static JsonNode SummonSRTicket(Call call)
        {
            return Summon(call, "sr", 1, SRTicket);
        }

        /// <summary>unit/summon_ssr_ticket: one unit of the SSR pool for an SSR ticket (item 268, as SummonPanel counts it).</summary>
        private static JsonNode SummonSSRTicket(Call call)
        {
            return Summon(call, "ssr", 1, SSRTicket);
        }

        /// <summary>
        /// unit/summon_fragment/ITEM_ID: the fragment's unit (its a_effect's unit_id) for its count of
        /// fragments and its cost in zeny, as the inventory's fragment bar reads them; FuseController
        /// reads result.
        /// </summary>
        private static JsonNode SummonFragment(Call call)
        {
            return AllOrNothing(call, c =>
            {
                JsonNode master = c.Server.Data.Table("item")[c.Arg(0)];
                if (master?["type"]?.ToString() != "fragment")
                {
                    throw new ServerError(400, "Unknown fragment: " + c.Arg(0));
                }
                JsonNode effect = master["a_effect"][0];
                Pay(c, "money", Int(effect["cost"]));
                TakeItem(c, Int(master["id"]), Int(effect["count"]));
                ItemsUpdated(c);
                AddUnit(c, Int(effect["unit_id"]), false);
                NewUnitsUpdated(c);
                return new JsonObject { ["result"] = "success" };
            });
        }

        /// <summary>unit/summon_rare_many: ten units of the rare pool for the config's unit.summon_many_cost gems.</summary>
        private static JsonNode SummonRareMany(Call call)
        {
            return Summon(call, "rare", 10);
        }

        /// <summary>
        /// Takes the pool's price (price for one, price_many for ten; the rare ten's price is the
        /// config's summon_many_cost, which SummonPanel checks), or one of the ticket item where
        /// one is given, and adds the drawn units.
        /// </summary>
        private static JsonNode Summon(Call call, string poolName, int count, int ticket = 0)
        {
            JsonNode pool = call.Server.Data.Table("summon")[poolName];
            if (pool == null)
            {
                throw new ServerError(400, "Unknown summon: " + poolName);
            }
            CheckUnitSpace(call);
            int price = count == 1 ? Int(pool["price"]) : Int(pool["price_many"]);
            if (count > 1 && poolName == "rare")
            {
                price = Int(call.Server.Data.Table("config")["unit"]?["summon_many_cost"]);
            }
            if (ticket > 0)
            {
                TakeItem(call, ticket, 1);
                ItemsUpdated(call);
            }
            else Pay(call, pool["currency"].ToString(), price);
            var drawn = new JsonArray();
            for (int n = 0; n < count; n++)
            {
                int id = TutorialSummon(call, poolName, count) ?? Draw(call.Server.SummonRoll, pool["pool"].AsArray());
                AddUnit(call, id, true);
                drawn.Add(id);
            }
            NewUnitsUpdated(call);
            CountMission(call, "summon");
            return new JsonObject { ["a_unit_id"] = drawn };
        }

        /// <summary>Tells the client its units and unlocked units again (GameManager.UpdateUnit: o_unit, o_unlock).</summary>
        private static void NewUnitsUpdated(Call call)
        {
            call.Update.Add(new JsonObject
            {
                ["key"] = "unit",
                ["value"] = new JsonObject
                {
                    ["o_unit"] = UserUnits(call).DeepClone(),
                    ["o_unlock"] = call.Player.State["unit"]["o_unlock"]?.DeepClone() ?? new JsonObject(),
                },
            });
        }

        /// <summary>One unit id of a pool [{id, weight}], by weight.</summary>
        private static int Draw(Random summonRoll, JsonArray pool)
        {
            int total = 0;
            foreach (JsonNode entry in pool) total += Int(entry["weight"]);
            int roll = summonRoll.Next(Math.Max(1, total));
            foreach (JsonNode entry in pool)
            {
                roll -= Int(entry["weight"]);
                if (roll < 0) return Int(entry["id"]);
            }
            return Int(pool[pool.Count - 1]["id"]);
        }

        /// <summary>An error when the player's units already fill its unit slots (OUnit.OverCap on the client).</summary>
        private static void CheckUnitSpace(Call call)
        {
            if (UserUnits(call).Count >= Int(call.Player.State["unit"]["i_slot_max"]))
            {
                throw new ServerError(400, "Your units are full.");
            }
        }

        /// <summary>
        /// A new unit of the master id joins the player's units at level 1 (unlocked in o_unlock
        /// when first owned) and an a_alert "unit_new" {id, is_new, from_summon, enhance_level}
        /// shows it. Returns its storage id.
        /// </summary>
        private static int AddUnit(Call call, int id, bool fromSummon)
        {
            JsonNode master = call.Server.Data.Table("unit")[id.ToString()];
            if (master == null)
            {
                throw new ServerError(400, "Unknown unit: " + id);
            }
            JsonObject units = UserUnits(call);
            int storageID = 1;
            foreach (KeyValuePair<string, JsonNode> unit in units)
            {
                storageID = Math.Max(storageID, Int(unit.Value["storage_id"]) + 1);
            }
            bool isMaterial = master["type"]?.ToString() == "material";
            units[storageID.ToString()] = new JsonObject
            {
                ["storage_id"] = storageID,
                ["id"] = id,
                ["level"] = 1,
                ["exp"] = 0,
                ["exp_max"] = isMaterial ? 0 : 100,
                ["last_exp_max"] = 0,
                ["enhance_level"] = 0,
                ["wide_enhance"] = false,
                ["skill_level"] = isMaterial ? 0 : 1,
                ["weapon_storage_id"] = -1,
                ["armor_storage_id"] = -1,
                ["is_favorite"] = false,
                ["acquired"] = Now,
                ["price"] = 100 * Int(master["rarity"]),
            };

            JsonObject unitState = call.Player.State["unit"].AsObject();
            JsonObject unlocks = unitState["o_unlock"] as JsonObject;
            if (unlocks == null)
            {
                unlocks = new JsonObject();
                unitState["o_unlock"] = unlocks;
            }
            bool isNew = unlocks[id.ToString()] == null;
            if (isNew)
            {
                unlocks[id.ToString()] = new JsonObject { ["id"] = id, ["is_shared"] = false, ["is_unlock_skill"] = false, ["show_do_quest"] = false };
            }
            call.Alert.Add(new JsonObject
            {
                ["name"] = "unit_new",
                ["a_param"] = new JsonArray(id, isNew, fromSummon, 0),
            });
            return storageID;
        }
    }
}
