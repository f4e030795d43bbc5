// Stand-in for the game's server, not the real one: the quest battle's routes. dungeon/enter makes
// the battle from the player's team and the dungeon's waves (data/dungeon.json, data/boss.json),
// dungeon/win gives what the kills dropped and records the dungeon as completed, dungeon/lose and
// dungeon/revive answer the client's loss and revival.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static class BattleRoutes
    {
        /// <summary>The battle each player has entered and not yet ended: its enter id, dungeon, waves and rewards.</summary>
        private static readonly ConditionalWeakTable<Player, JsonObject> Entered = new ConditionalWeakTable<Player, JsonObject>();

        private static int nextEnterID = 1;

        /// <summary>The partner of each battle entered ("USER_ID/ENTER_ID" -> friend_id), whom dungeon/add_guest asks to be a friend.</summary>
        private static readonly ConcurrentDictionary<string, string> Partners = new ConcurrentDictionary<string, string>();

        public static string Partner(Player player, string enterID)
        {
            string id;
            return Partners.TryGetValue(player.UserID + "/" + enterID, out id) ? id : null;
        }

        private static int Int(JsonNode node)
        {
            int value;
            return node != null && int.TryParse(node.ToString(), out value) ? value : 0;
        }

        /// <summary>The posted data's "json" field, parsed; an empty object when there is none.</summary>
        private static JsonObject PostedJson(Call call)
        {
            string text = call.Data["json"]?.ToString() ?? string.Empty;
            return (text == string.Empty ? null : JsonNode.Parse(text) as JsonObject) ?? new JsonObject();
        }

        /// <summary>A stat at a level: the level-1 value rising evenly to the *_max value at level_max.</summary>
        private static int Stat(JsonNode master, string name, int level)
        {
            int low = Int(master[name]);
            int high = Int(master[name + "_max"]);
            int levelMax = Math.Max(2, Int(master["level_max"]));
            return low + (high - low) * (Math.Min(level, levelMax) - 1) / (levelMax - 1);
        }

        /// <summary>The battle stats that BattleManager.AttachUnitData expands into {max, current}.</summary>
        private static void Stats(JsonObject fighter, JsonNode master, int level)
        {
            fighter["atk"] = Stat(master, "atk", level);
            fighter["def"] = Stat(master, "def", level);
            fighter["rec"] = Stat(master, "rec", level);
            fighter["hp"] = Stat(master, "hp", level);
            fighter["crt"] = 5;
            fighter["hate"] = 50;
            fighter["hate_skill"] = 300;
            fighter["mp_max"] = 100;
        }

        /// <summary>The effects of a unit's or job's active skill, as the battle rules and the client read them ([] without one).</summary>
        private static JsonNode ActiveSkill(JsonNode master)
        {
            return (master["active_skill"] as JsonObject)?["effect"]?.DeepClone() ?? new JsonArray();
        }

        internal static JsonObject UnitFighter(Call call, int unitID, int level)
        {
            JsonNode master = call.Server.Data.Table("unit")[unitID.ToString()];
            if (master == null)
            {
                throw new ServerError(400, "Unknown unit: " + unitID);
            }
            var fighter = new JsonObject
            {
                ["unit_id"] = unitID,
                ["name"] = master["name"]?.ToString(),
                ["level"] = level,
                ["element"] = master["element"]?.ToString(),
                ["rarity"] = Int(master["rarity"]),
                ["height"] = Int(master["height"]),
                ["shadow"] = master["shadow"]?.ToString(),
                ["size"] = 1,
                ["active_skill"] = ActiveSkill(master),
            };
            Stats(fighter, master, level);
            return fighter;
        }

        /// <summary>The player's character, with its current job at that job's level.</summary>
        private static JsonObject CharacterFighter(Call call)
        {
            JsonNode character = call.Player.State["character"];
            int level = Math.Max(1, Int(character["job"]?[Int(character["job_id"]).ToString()]?["level"]));
            return JobFighter(call, character, level, call.Player.State["name"]?.ToString());
        }

        /// <summary>A character {gender, race_id, job_id} in its job at a level.</summary>
        internal static JsonObject JobFighter(Call call, JsonNode character, int level, string name)
        {
            int jobID = Int(character["job_id"]);
            JsonNode job = call.Server.Data.Table("job")[jobID.ToString()];
            if (job == null)
            {
                throw new ServerError(400, "Unknown job: " + jobID);
            }
            string gender = character["gender"]?.ToString() ?? "male";
            var fighter = new JsonObject
            {
                ["job_id"] = jobID,
                ["race_id"] = Int(character["race_id"]),
                ["gender"] = gender,
                ["name"] = name,
                ["level"] = level,
                ["element"] = "none",
                ["rarity"] = Int(job["rarity"]),
                ["height"] = Int(job[gender == "male" ? "m_height" : "f_height"]),
                ["shadow"] = "mid",
                ["active_skill"] = ActiveSkill(job),
            };
            Stats(fighter, job, level);
            return fighter;
        }

        /// <summary>The team's five places (the character on its position, the team's units on theirs, empty places as []), the partner's sixth place, and places 5 and 6 as the reserve.</summary>
        internal static JsonObject Team(Call call, int teamID)
        {
            JsonNode team = call.Player.State["unit"]?["o_team"]?[teamID.ToString()]?["team_data"];
            if (team == null)
            {
                throw new ServerError(400, "Unknown team: " + teamID);
            }
            int characterPosition = Int(team["character_position"]);
            JsonArray slots = team["team_unit_storage_id"] as JsonArray ?? new JsonArray();
            JsonNode units = call.Player.State["unit"]?["o_unit"];
            var army = new JsonArray();
            var reserve = new JsonArray();
            for (int i = 0; i < 7; i++)
            {
                JsonNode owned = i < slots.Count && slots[i] != null ? units?[slots[i].ToString()] : null;
                JsonArray side = i < 5 ? army : reserve;
                if (i == characterPosition) side.Add(CharacterFighter(call));
                else if (owned != null) side.Add(UnitFighter(call, Int(owned["id"]), Int(owned["level"])));
                else side.Add(new JsonArray());
            }
            army.Add(new JsonArray());
            return new JsonObject
            {
                ["character_position"] = characterPosition.ToString(),
                ["army"] = army,
                ["reserve"] = reserve,
            };
        }

        /// <summary>
        /// The partner that friend_id names, on the team's sixth place: a friend or guest of the
        /// player by id, else the dungeon's NPC at that index of its list; none for "force_no".
        /// </summary>
        private static JsonNode PartnerFighter(Call call, string friendID, JsonNode dungeon)
        {
            foreach (string list in new[] { "a_friend", "a_random" })
            {
                foreach (JsonNode friend in call.Player.State["friend"]?[list] as JsonArray ?? new JsonArray())
                {
                    if (friend["id"]?.ToString() == friendID) return JobFighter(call, friend["avatar"], Int(friend["avatar"]["level"]), friend["nick"]?.ToString());
                }
            }
            JsonArray npcs = dungeon["npc"] as JsonArray ?? new JsonArray();
            int index;
            if (int.TryParse(friendID, out index) && index >= 0 && index < npcs.Count) return UnitFighter(call, Int(npcs[index]["id"]), Int(npcs[index]["level"]));
            return new JsonArray();
        }

        /// <summary>An enemy's drops in each kind of kill (BattleManager.p2dead reads drop[normal|overkill|megakill]).</summary>
        private static JsonObject Drops(JsonNode drop)
        {
            var drops = new JsonObject();
            foreach (string phase in new[] { "normal", "overkill", "megakill" })
            {
                drops[phase] = drop?.DeepClone() ?? new JsonArray();
            }
            return drops;
        }

        /// <summary>A wave of data/dungeon.json: its enemies on their positions, or the boss of data/boss.json on its position.</summary>
        private static JsonObject Wave(Call call, JsonNode wave)
        {
            var army = new JsonArray();
            for (int i = 0; i < 6; i++) army.Add(new JsonArray());
            int bossIndex = -1;
            if (wave["boss_id"] != null)
            {
                JsonNode boss = call.Server.Data.Table("boss")[Int(wave["boss_id"]).ToString()];
                if (boss == null)
                {
                    throw new ServerError(400, "Unknown boss: " + wave["boss_id"]);
                }
                bossIndex = Int(boss["position"]);
                JsonObject fighter = UnitFighter(call, Int(boss["ref_id"]), Int(wave["level"]));
                fighter["element"] = boss["element"]?.ToString();
                fighter["size"] = boss["size"]?.DeepClone();
                fighter["active_skill"] = ActiveSkill(boss);
                fighter["drop"] = Drops(wave["drop"]);
                army[bossIndex] = fighter;
            }
            foreach (JsonNode enemy in wave["army"] as JsonArray ?? new JsonArray())
            {
                JsonObject fighter = UnitFighter(call, Int(enemy["unit_id"]), Int(enemy["level"]));
                fighter["drop"] = Drops(enemy["drop"]);
                army[Int(enemy["position"])] = fighter;
            }
            return new JsonObject
            {
                ["boss_index"] = bossIndex.ToString(),
                ["army"] = army,
                ["reserve"] = new JsonArray(),
            };
        }

        /// <summary>
        /// dungeon/enter/LUA_VERSION, data {json: {dungeon_id, team_id, friend_id, bag_id, mode}}:
        /// the battle that BattleManager.BattleInitUpdate sets up, for the dungeon's AP; in hard
        /// mode the dungeon's hard AP and NPCs, if it is unlocked there. The rules come along only
        /// when the client's version of them is not the server's.
        /// </summary>
        public static JsonNode Enter(Call call)
        {
            JsonObject posted = PostedJson(call);
            string dungeonID = Int(posted["dungeon_id"]).ToString();
            JsonNode dungeon = call.Server.Data.Table("dungeon")[dungeonID];
            if (dungeon == null)
            {
                throw new ServerError(400, "Unknown dungeon: " + dungeonID);
            }
            bool hard = posted["mode"]?.ToString() == "hard";
            JsonNode progress = call.Player.State["dungeon"];
            JsonArray unlocked = (hard ? progress?["mode"]?["hard"] : progress)?["a_unlocked"] as JsonArray ?? new JsonArray();
            if (!Has(unlocked, Int(dungeonID)))
            {
                throw new ServerError(400, "This quest is locked.");
            }
            if (hard)
            {
                dungeon = dungeon.DeepClone();
                dungeon["ap"] = Int(call.Server.Data.Table("dungeon_group")[Int(dungeon["dungeon_group_id"]).ToString()]?["hard"]?[dungeonID]?["ap"]);
                dungeon["npc"] = dungeon["npc_hard"]?.DeepClone();
            }
            return Enter(call, dungeon, Int(dungeonID), Int(posted["team_id"]), "dungeon_enter_id");
        }

        /// <summary>
        /// A battle of the player's team and the posted partner (friend_id) against the dungeon's
        /// waves, with the posted bag's contents (bag_id), for its AP (the AP that came back added
        /// first); the answer carries its enter id under the battle mode's key.
        /// </summary>
        internal static JsonObject Enter(Call call, JsonNode dungeon, int dungeonID, int teamID, string enterKey)
        {
            Routes.Refill(call, "ap");
            int ap = Int(call.Player.State["ap"]);
            if (ap < Int(dungeon["ap"]))
            {
                throw new ServerError(400, "Not enough AP.");
            }
            Routes.Spend(call, "ap", Int(dungeon["ap"]));

            var waves = new JsonArray();
            foreach (JsonNode wave in dungeon["wave"] as JsonArray ?? new JsonArray()) waves.Add(Wave(call, wave));

            JsonObject posted = PostedJson(call);
            var inventory = new JsonArray();
            foreach (JsonNode slot in call.Player.State["item"]?["a_set"]?[Int(posted["bag_id"]).ToString()] as JsonArray ?? new JsonArray())
            {
                inventory.Add(new JsonObject { ["id"] = slot["id"]?.ToString(), ["count"] = slot["count"]?.ToString() });
            }
            JsonObject team = Team(call, teamID);
            team["army"][5] = PartnerFighter(call, posted["friend_id"]?.ToString(), dungeon);

            string enterID = (nextEnterID++).ToString();
            Partners[call.Player.UserID + "/" + enterID] = posted["friend_id"]?.ToString() ?? string.Empty;

            var answer = new JsonObject
            {
                [enterKey] = enterID,
                ["team_id"] = teamID,
                ["p1"] = team,
                ["background"] = dungeon["background"]?.ToString() ?? "village",
                ["exp"] = Int(dungeon["exp"]),
                ["money"] = dungeon["money"]?.DeepClone() ?? new JsonObject(),
                ["star_dust"] = dungeon["star_dust"]?.DeepClone() ?? new JsonObject(),
                ["wave"] = waves,
                ["inventory"] = inventory,
            };
            Rules(call, answer);
            Entered.AddOrUpdate(call.Player, new JsonObject
            {
                ["dungeon_enter_id"] = enterID,
                ["dungeon_id"] = dungeonID,
                ["exp"] = Int(dungeon["exp"]),
                ["wave"] = waves.DeepClone(),
            });
            return answer;
        }

        /// <summary>The battle's rules, lua_version and lua_string, sent only when the client's version of them (the route's argument) is not the server's.</summary>
        internal static void Rules(Call call, JsonObject answer)
        {
            string script = call.Server.Data.Text("battle.lua");
            int luaVersion = Lua.Version(script);
            bool sendScript = call.Arg(0) != luaVersion.ToString();
            answer["lua_version"] = sendScript ? luaVersion : 0;
            answer["lua_string"] = sendScript ? script : string.Empty;
        }

        /// <summary>The player's open battle under the posted enter key; an error when the id is not that battle's.</summary>
        private static JsonObject Battle(Call call, JsonObject posted, string enterKey)
        {
            JsonObject battle;
            if (!Entered.TryGetValue(call.Player, out battle) || battle["dungeon_enter_id"].ToString() != posted[enterKey]?.ToString())
            {
                throw new ServerError(400, "This battle has already ended.");
            }
            return battle;
        }

        /// <summary>
        /// dungeon/win, data {json: {dungeon_enter_id, a_drop: {WAVE_INDEX: {POSITION: KILL}}, ...}}:
        /// the drops of the enemies killed (each in the kind of kill given), the dungeon's exp, the
        /// dungeon recorded as completed and the next one unlocked, its group reached (told to the
        /// client in the keys that GameManager.UpdateDungeon knows).
        /// </summary>
        public static JsonNode Win(Call call)
        {
            JsonObject battle = Won(call, "dungeon_enter_id");

            int dungeonID = Int(battle["dungeon_id"]);
            JsonObject dungeon = call.Player.State["dungeon"] as JsonObject;
            AddOnce(dungeon, "a_completed", dungeonID);
            int next = dungeonID + 1;
            if (call.Server.Data.Table("dungeon")[next.ToString()] != null)
            {
                AddOnce(dungeon, "a_unlocked", next);
                if (Int(dungeon["max_dungeon_id"]) < next) dungeon["max_dungeon_id"] = next;
                int group = Int(call.Server.Data.Table("dungeon")[next.ToString()]["dungeon_group_id"]);
                if (Int(dungeon["max_dungeon_group_id"]) < group) dungeon["max_dungeon_group_id"] = group;
            }
            call.Update.Add(new JsonObject
            {
                ["key"] = "dungeon",
                ["value"] = new JsonObject
                {
                    ["a_unlocked"] = dungeon["a_unlocked"].DeepClone(),
                    ["a_completed"] = dungeon["a_completed"].DeepClone(),
                    ["max_dungeon_id"] = Int(dungeon["max_dungeon_id"]),
                    ["max_dungeon_group_id"] = Int(dungeon["max_dungeon_group_id"]),
                },
            });
            Routes.CountMission(call, "quest");
            return new JsonObject();
        }

        /// <summary>
        /// The won battle under the posted enter key ended: the drops of the enemies killed (each in
        /// the kind of kill given, data {json: {KEY, a_drop: {WAVE_INDEX: {POSITION: KILL}}, ...}})
        /// and the dungeon's exp.
        /// </summary>
        internal static JsonObject Won(Call call, string enterKey)
        {
            JsonObject posted = PostedJson(call);
            JsonObject battle = Battle(call, posted, enterKey);
            Entered.Remove(call.Player);

            JsonArray waves = battle["wave"].AsArray();
            foreach (KeyValuePair<string, JsonNode> wave in posted["a_drop"] as JsonObject ?? new JsonObject())
            {
                int waveIndex;
                if (!int.TryParse(wave.Key, out waveIndex) || waveIndex < 0 || waveIndex >= waves.Count) continue;
                foreach (KeyValuePair<string, JsonNode> kill in wave.Value as JsonObject ?? new JsonObject())
                {
                    int position;
                    if (!int.TryParse(kill.Key, out position) || position < 0 || position >= 6) continue;
                    JsonNode enemy = waves[waveIndex]["army"][position];
                    foreach (JsonNode drop in enemy?["drop"]?[kill.Value?.ToString() ?? "normal"] as JsonArray ?? new JsonArray()) Give(call, drop);
                }
            }
            GainExp(call, Int(battle["exp"]));
            return battle;
        }

        private static void AddOnce(JsonObject owner, string key, int id)
        {
            JsonArray list = owner[key] as JsonArray;
            if (list == null)
            {
                list = new JsonArray();
                owner[key] = list;
            }
            if (!Has(list, id)) list.Add(id);
        }

        private static bool Has(JsonArray list, int id)
        {
            foreach (JsonNode item in list)
            {
                if (Int(item) == id) return true;
            }
            return false;
        }

        /// <summary>A drop: money and stardust to the purse, an item to the inventory (into a stack of its kind, else a new one), a unit to the player's units.</summary>
        internal static void Give(Call call, JsonNode drop)
        {
            switch (drop["type"]?.ToString())
            {
                case "money":
                    Earn(call, "money", Int(drop["count"]));
                    break;
                case "star_dust":
                    Earn(call, "karma", Int(drop["count"]));
                    break;
                case "unit":
                    Routes.Reward(call, drop);
                    break;
                case "item":
                    JsonObject items = call.Player.State["item"]["o_user_item"] as JsonObject;
                    int id = Int(drop["id"]);
                    int storageID = 1;
                    foreach (KeyValuePair<string, JsonNode> stack in items)
                    {
                        if (Int(stack.Value["id"]) == id)
                        {
                            stack.Value["count"] = Int(stack.Value["count"]) + Int(drop["count"]);
                            call.Update.Add(new JsonObject { ["key"] = "o_user_item", ["value"] = items.DeepClone() });
                            return;
                        }
                        storageID = Math.Max(storageID, Int(stack.Value["storage_id"]) + 1);
                    }
                    JsonNode master = call.Server.Data.Table("item")[id.ToString()];
                    items[storageID.ToString()] = new JsonObject
                    {
                        ["storage_id"] = storageID,
                        ["id"] = id,
                        ["name"] = master?["name"]?.ToString() ?? string.Empty,
                        ["type"] = master?["type"]?.ToString() ?? string.Empty,
                        ["count"] = Int(drop["count"]),
                        ["acquired"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    };
                    call.Update.Add(new JsonObject { ["key"] = "o_user_item", ["value"] = items.DeepClone() });
                    break;
            }
        }

        private static void Earn(Call call, string currency, int amount)
        {
            call.Player.State[currency] = Int(call.Player.State[currency]) + amount;
            call.Updated(currency);
        }

        /// <summary>
        /// The player's exp; each cap of config exp_max (the total at which a level ends) that it
        /// reaches is a level up, told by an a_alert "levelup" [before, after, unlock text] (LevelUpPanel),
        /// which fills the AP and the arena orbs as the panel says.
        /// </summary>
        private static void GainExp(Call call, int exp)
        {
            JsonObject state = call.Player.State;
            JsonArray caps = call.Server.Data.Table("config")["exp_max"] as JsonArray ?? new JsonArray();
            int before = Int(state["level"]);
            int level = before;
            int current = Int(state["exp"]) + exp;
            while (level < caps.Count && current >= Int(caps[level - 1]))
            {
                level++;
            }
            state["exp"] = current;
            state["level"] = level;
            state["exp_max"] = level - 1 < caps.Count ? Int(caps[level - 1]) : current;
            state["last_exp_max"] = level > 1 ? Int(caps[level - 2]) : 0;
            foreach (string key in new[] { "exp", "level", "exp_max", "last_exp_max" }) call.Updated(key);
            if (level > before)
            {
                state["ap"] = Int(state["ap_max"]);
                state["arena_orb"] = Int(state["arena_orb_max"]);
                call.Updated("ap");
                call.Updated("arena_orb");
                call.Alert.Add(new JsonObject { ["name"] = "levelup", ["a_param"] = new JsonArray(before, level, string.Empty) });
            }
        }

        /// <summary>
        /// dungeon/lose, data {json: {dungeon_enter_id, a_bag, wave_id, ...}}: the battle stays open
        /// for a revival; BattleIOProxy hands the answer and "dungeon_lose_id" to GameOverPanel.
        /// </summary>
        public static JsonNode Lose(Call call)
        {
            return Lose(call, "dungeon");
        }

        /// <summary>The lost battle of a mode (dungeon, event, sp) under its MODE_enter_id, answered with its MODE_lose_id.</summary>
        internal static JsonNode Lose(Call call, string mode)
        {
            JsonObject posted = PostedJson(call);
            JsonObject battle = Battle(call, posted, mode + "_enter_id");
            battle["dungeon_lose_id"] = battle["dungeon_enter_id"].ToString();
            return new JsonObject { [mode + "_lose_id"] = battle["dungeon_lose_id"].ToString() };
        }

        /// <summary>dungeon/revive/LOSE_ID: the lost battle goes on for 10 gems, the price GameOverPanel asks.</summary>
        public static JsonNode Revive(Call call)
        {
            JsonObject battle;
            if (!Entered.TryGetValue(call.Player, out battle) || battle["dungeon_lose_id"]?.ToString() != call.Arg(0))
            {
                throw new ServerError(400, "There is no lost battle to revive.");
            }
            const int price = 10;
            int gems = Int(call.Player.State["point"]);
            if (gems < price)
            {
                throw new ServerError(400, "Not enough gems.");
            }
            call.Player.State["point"] = gems - price;
            call.Updated("point");
            battle.Remove("dungeon_lose_id");
            return new JsonObject();
        }
    }
}
