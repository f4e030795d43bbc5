// Stand-in for the game's server, not the real one: the hero's and the units' upgrades other than
// fusing: gender, race and job, job unlock, skill level-ups and evolution. Each takes its price and
// materials as the master data and the config say and raises what it upgrades.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>The skill level-up rolls, seeded so that runs repeat.</summary>
        private static readonly Random SkillRoll = new Random(5);

        private static JsonObject Character(Call call)
        {
            JsonObject character = call.Player.State["character"] as JsonObject;
            if (character == null)
            {
                throw new ServerError(400, "The player has no hero.");
            }
            return character;
        }

        private static JsonObject HeroJob(Call call, int jobID)
        {
            JsonObject job = Character(call)["job"]?[jobID.ToString()] as JsonObject;
            if (job == null)
            {
                throw new ServerError(400, "Unknown job: " + jobID);
            }
            return job;
        }

        private static void CharacterUpdated(Call call, params string[] keys)
        {
            var value = new JsonObject();
            foreach (string key in keys) value[key] = Character(call)[key]?.DeepClone();
            call.Update.Add(new JsonObject { ["key"] = "character", ["value"] = value });
        }

        /// <summary>character/change_gender/male|female: the hero's gender (CharacterInfoController sets it itself on the answer).</summary>
        private static JsonNode ChangeGender(Call call)
        {
            string gender = call.Arg(0);
            if (gender != "male" && gender != "female")
            {
                throw new ServerError(400, "Unknown gender: " + gender);
            }
            Character(call)["gender"] = gender;
            return new JsonObject();
        }

        /// <summary>character/change_race_job/RACE_ID/JOB_ID: the hero's race (one the player has) and job (one of the race's jobs that the player has unlocked).</summary>
        private static JsonNode ChangeRaceJob(Call call)
        {
            int raceID = Int(call.Arg(0));
            int jobID = Int(call.Arg(1));
            JsonObject character = Character(call);
            JsonNode race = call.Server.Data.Table("race")[raceID.ToString()];
            bool hasRace = (character["a_race_serialized"] as JsonArray ?? new JsonArray()).Any(r => Int(r) == raceID);
            if (race == null || !hasRace || !race["jobs"].AsArray().Any(j => Int(j) == jobID))
            {
                throw new ServerError(400, "The hero cannot be a " + raceID + "/" + jobID + ".");
            }
            if (HeroJob(call, jobID)["status"]?.ToString() != "unlocked")
            {
                throw new ServerError(400, "Job " + jobID + " is locked.");
            }
            character["race_id"] = raceID;
            character["job_id"] = jobID;
            return new JsonObject();
        }

        /// <summary>
        /// character/unlock_job/JOB_ID: the locked job is unlocked at level 1 for its materials
        /// (job.json unlock) and the config's job.o_unlock_cost of its rarity in zeny; FuseController
        /// reads id.
        /// </summary>
        private static JsonNode UnlockJob(Call call)
        {
            return AllOrNothing(call, UnlockJobSteps);
        }

        private static JsonNode UnlockJobSteps(Call call)
        {
            int jobID = Int(call.Arg(0));
            JsonObject job = HeroJob(call, jobID);
            JsonNode master = call.Server.Data.Table("job")[jobID.ToString()];
            if (job["status"]?.ToString() == "unlocked" || master == null)
            {
                throw new ServerError(400, "Job " + jobID + " cannot be unlocked.");
            }
            Pay(call, "money", Int(call.Server.Data.Table("config")["job"]?["o_unlock_cost"]?[master["rarity"].ToString()]));
            TakeMaterials(call, master["unlock"], null);
            job["status"] = "unlocked";
            job["level"] = 1;
            job["exp"] = 0;
            job["exp_max"] = 100;
            job["last_exp_max"] = 0;
            job["skill_level"] = 1;
            CharacterUpdated(call, "job");
            return new JsonObject { ["id"] = jobID };
        }

        /// <summary>character/upskill: the current job's skill level, for the config's job price and rate and the job's upskill_material.</summary>
        private static JsonNode CharacterUpSkill(Call call)
        {
            return AllOrNothing(call, c =>
            {
                JsonObject job = HeroJob(c, Int(Character(c)["job_id"]));
                JsonNode master = c.Server.Data.Table("job")[job["id"].ToString()];
                string result = LevelUpSkill(c, job, master, c.Server.Data.Table("config")["job"], null);
                CharacterUpdated(c, "job");
                return new JsonObject { ["result"] = result };
            });
        }

        /// <summary>unit/levelup_skill/STORAGE_ID: the unit's skill level, for the config's unit price and rate and the unit's upskill_material.</summary>
        private static JsonNode UnitLevelUpSkill(Call call)
        {
            return AllOrNothing(call, c =>
            {
                JsonObject unit = UserUnits(c)[c.Arg(0)] as JsonObject;
                if (unit == null)
                {
                    throw new ServerError(400, "Unknown unit: " + c.Arg(0));
                }
                JsonNode master = c.Server.Data.Table("unit")[unit["id"].ToString()];
                string result = LevelUpSkill(c, unit, master, c.Server.Data.Table("config")["unit"], c.Arg(0));
                UnitsUpdated(c);
                return new JsonObject { ["result"] = result };
            });
        }

        /// <summary>
        /// Takes the price of the next skill level (o_levelup_skill_cost[skill_level], zeny) and the
        /// materials, then raises the skill level by the chance o_levelup_skill_rate[skill_level]
        /// in percent: "success" or "fail", as FuseController reads result.
        /// </summary>
        private static string LevelUpSkill(Call call, JsonObject target, JsonNode master, JsonNode config, string exceptStorageID)
        {
            int level = Int(target["skill_level"]);
            if (master == null || level < 1 || level >= Int(master["skill_level_max"]))
            {
                throw new ServerError(400, "The skill is at its max level.");
            }
            Pay(call, "money", Int(config?["o_levelup_skill_cost"]?[level.ToString()]));
            TakeMaterials(call, master["upskill_material"], exceptStorageID);
            if (SkillRoll.Next(100) >= Int(config?["o_levelup_skill_rate"]?[level.ToString()]))
            {
                return "fail";
            }
            target["skill_level"] = level + 1;
            return "success";
        }

        /// <summary>
        /// unit/evolve/STORAGE_ID: a unit at its max level becomes the next form of its family
        /// (family.json a_evolution) at level 1, for the base's evolve_cost in zeny and the new
        /// form's evolve_material, as EvolveController checks them; it reads id.
        /// </summary>
        private static JsonNode UnitEvolve(Call call)
        {
            return AllOrNothing(call, UnitEvolveSteps);
        }

        private static JsonNode UnitEvolveSteps(Call call)
        {
            JsonObject unit = UserUnits(call)[call.Arg(0)] as JsonObject;
            if (unit == null)
            {
                throw new ServerError(400, "Unknown unit: " + call.Arg(0));
            }
            JsonNode units = call.Server.Data.Table("unit");
            JsonNode master = units[unit["id"].ToString()];
            JsonArray evolution = call.Server.Data.Table("family")[Int(master["family_id"]).ToString()]?["a_evolution"] as JsonArray;
            int form = evolution == null ? -1 : evolution.Select(Int).ToList().IndexOf(Int(unit["id"]));
            if (form < 0 || form + 1 >= evolution.Count)
            {
                throw new ServerError(400, "This unit does not evolve.");
            }
            int newID = Int(evolution[form + 1]);
            JsonNode next = units[newID.ToString()];
            JsonArray materials = next?["evolve_material"] as JsonArray;
            if (next == null || materials == null || materials.Count == 0)
            {
                throw new ServerError(400, "This unit does not evolve.");
            }
            if (Int(unit["level"]) < Int(master["level_max"]))
            {
                throw new ServerError(400, "The unit must be at its max level.");
            }
            Pay(call, "money", Int(master["evolve_cost"]));
            TakeMaterials(call, materials, call.Arg(0));
            unit["id"] = newID;
            unit["level"] = 1;
            unit["exp"] = 0;
            unit["exp_max"] = 100;
            unit["last_exp_max"] = 0;
            unit["price"] = 100 * Int(next["rarity"]);
            UnitsUpdated(call);
            return new JsonObject { ["id"] = newID };
        }

        /// <summary>
        /// Takes materials [{type, id, count}]: units of that master id (not the excepted one, a
        /// favourite or a team member; the lowest levels first) or pieces of that item.
        /// </summary>
        private static void TakeMaterials(Call call, JsonNode materials, string exceptStorageID)
        {
            bool itemsTaken = false;
            foreach (JsonNode material in materials as JsonArray ?? new JsonArray())
            {
                int id = Int(material["id"]);
                int count = Int(material["count"]);
                switch (material["type"]?.ToString())
                {
                    case "unit":
                        JsonObject units = UserUnits(call);
                        List<KeyValuePair<string, JsonNode>> free = units
                            .Where(u => Int(u.Value["id"]) == id && u.Key != exceptStorageID
                                && u.Value["is_favorite"]?.GetValue<bool>() != true && !InTeam(call, u.Key))
                            .OrderBy(u => Int(u.Value["level"]))
                            .ToList();
                        if (free.Count < count)
                        {
                            throw new ServerError(400, "Not enough of unit " + id + " outside favourites and teams.");
                        }
                        foreach (KeyValuePair<string, JsonNode> unit in free.Take(count)) units.Remove(unit.Key);
                        break;
                    case "item":
                        TakeItem(call, id, count);
                        itemsTaken = true;
                        break;
                    default:
                        throw new ServerError(400, "Unknown material: " + material["type"]);
                }
            }
            UnitsUpdated(call);
            if (itemsTaken) ItemsUpdated(call);
        }
    }
}
