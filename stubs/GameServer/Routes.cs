// Stand-in for the game's server, not the real one: the routing table (route -> handler) and the
// handlers of the path from the start to the home screen. Each handler answers the keys that the
// client reads from its call and changes the player's state in the plainest way.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>The tables that GameManager._initDB stores, under the keys it reads; each comes from data/KEY.json.</summary>
        private static readonly string[] Tables =
        {
            "unit", "boss", "item", "race", "job", "family", "fairygift", "fairy", "dungeon", "shop",
            "pearl_shop", "dungeon_group", "event_group", "lunar_event", "act", "freegift", "arena_shop", "bundle",
        };

        public static void Add(Dictionary<string, Func<Call, JsonNode>> routes)
        {
            routes["main/register"] = Register;
            routes["auth"] = Auth;
            routes["user/server_status"] = ServerStatus;
            routes["main/file_check"] = FileCheck;
            routes["user/init_load"] = InitLoad;
            routes["user/update_data"] = UpdateData;
            routes["user/change_name"] = ChangeName;
            routes["user/tutorial_completed"] = TutorialCompleted;
            routes["dungeon/complete_cutscene"] = CompleteCutscene;
            routes["main/notice"] = Notice;
            routes["user/badge_progress"] = BadgeProgress;
            routes["main/unity_log"] = UnityLog;
            routes["main/get_lua"] = Lua.GetLua;
            routes["dungeon/enter"] = BattleRoutes.Enter;
            routes["dungeon/win"] = BattleRoutes.Win;
            routes["dungeon/lose"] = BattleRoutes.Lose;
            routes["dungeon/revive"] = BattleRoutes.Revive;
            routes["dungeon/tier_enter"] = TierEnter;
            routes["dungeon/tier_win"] = TierWin;
            routes["dungeon/tier_lose"] = call => BattleRoutes.Lose(call, "tier");
            routes["dungeon/tier_revive"] = BattleRoutes.Revive;
            routes["unit/update"] = UnitUpdate;
            routes["unit/upgrade"] = UnitUpgrade;
            routes["character/upgrade"] = CharacterUpgrade;
            routes["unit/sell"] = UnitSell;
            routes["unit/toggle_favorite"] = UnitToggleFavorite;
            routes["shop/gem_shop_list"] = ShopGemShopList;
            routes["shop/buy"] = ShopBuy;
            routes["user/record"] = UserRecord;
            routes["town/enter"] = TownEnter;
            routes["town/town_hall_enter"] = TownHallEnter;
            routes["town/upgrade"] = TownUpgrade;
            routes["town/craft_list"] = TownCraftList;
            routes["town/craft"] = TownCraft;
            routes["town/leave"] = TownLeave;
            routes["town/enter_new_black_smith"] = TownEnterNewBlackSmith;
            routes["town/secret_shop_enter"] = TownSecretShopEnter;
            routes["town/secret_shop_refresh"] = TownSecretShopRefresh;
            routes["town/secret_shop_buy"] = TownSecretShopBuy;
            routes["shop/buy_pearl_item"] = ShopBuyPearlItem;
            routes["item/sell"] = ItemSell;
            routes["item/enhance"] = ItemEnhance;
            routes["item/manage"] = ItemManage;
            routes["user/get_rare_summon_bg"] = RareSummonBg;
            routes["unit/summon_honor"] = SummonHonor;
            routes["unit/summon_honor_many"] = SummonHonorMany;
            routes["unit/summon_rare"] = SummonRare;
            routes["unit/summon_rare_ticket"] = SummonRareTicket;
            routes["unit/summon_sr_ticket"] = SummonSRTicket;
            routes["unit/summon_ssr_ticket"] = SummonSSRTicket;
            routes["unit/summon_fragment"] = SummonFragment;
            routes["unit/summon_rare_many"] = SummonRareMany;
            routes["user/mobile_prepare"] = MobilePrepare;
            routes["character/change_gender"] = ChangeGender;
            routes["character/change_race_job"] = ChangeRaceJob;
            routes["character/unlock_job"] = UnlockJob;
            routes["character/upskill"] = CharacterUpSkill;
            routes["unit/levelup_skill"] = UnitLevelUpSkill;
            routes["unit/evolve"] = UnitEvolve;
            routes["friend/info"] = FriendInfo;
            routes["friend/remove"] = FriendRemove;
            routes["friend/accept"] = FriendAccept;
            routes["friend/cancel_invite"] = FriendCancelInvite;
            routes["friend/invite"] = FriendInvite;
            routes["friend/favorite"] = FriendFavorite;
            routes["user/search"] = UserSearch;
            routes["friend/gift_send"] = FriendGiftSend;
            routes["friend/gift_accept"] = FriendGiftAccept;
            routes["friend/set_wish_list"] = FriendSetWishList;
            routes["dungeon/add_guest"] = DungeonAddGuest;
            routes["user/gift_get"] = GiftGet;
            routes["user/set_info"] = SetInfo;
            routes["user/bug_report"] = BugReport;
            routes["user/get_redeem_code"] = GetRedeemCode;
            routes["user/use_redeem_code"] = UseRedeemCode;
            routes["dungeon/get_cutscene"] = GetCutscene;
            routes["arena/enter_tournament"] = ArenaEnterTournament;
            routes["arena/ranking"] = ArenaRanking;
            routes["arena/prepare_fight"] = ArenaPrepareFight;
            routes["arena/finish_fight"] = ArenaFinishFight;
            routes["arena/exchange"] = ArenaExchange;
            routes["arena/use_mushroom"] = ArenaUseMushroom;
            routes["event/event_list"] = EventList;
            routes["event_sp/ranking"] = EventSPRanking;
            AddEventRoutes(routes);
            routes["user/change_country"] = ChangeCountry;
            routes["user/set_language"] = SetLanguage;
            routes["user/get_review_reward"] = GetReviewReward;
            routes["item/equip_emblem"] = EquipEmblem;
            routes["item/clear_new_emblem"] = ClearNewEmblem;
            routes["user/seen_cg"] = SeenCG;
            routes["user/seen_koma"] = SeenKoma;
            routes["user/mission_claim"] = MissionClaim;
            routes["tester/unit_add_all"] = TesterUnitAddAll;
        }

        private static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        /// <summary>The town's places, as Town and the town hall page read them; config town.o_upgrade_cost[place][level] is the stardust of the next level.</summary>
        private static readonly string[] TownPlaces = { "town_hall", "alchemist", "black_smith", "farm", "forest", "river", "mine" };

        /// <summary>The blacksmith's enhance rolls, seeded so that runs repeat.</summary>
        private static readonly Random EnhanceRoll = new Random(7);

        /// <summary>A number the client may send as a number or as a string; 0 when it is neither.</summary>
        private static int Int(JsonNode node)
        {
            int value;
            return node != null && int.TryParse(node.ToString(), out value) ? value : 0;
        }

        /// <summary>The posted data's "json" field (the town and item calls wrap their payload in it), parsed.</summary>
        private static JsonNode PostedJson(Call call)
        {
            string text = call.Data["json"]?.ToString() ?? string.Empty;
            return text == string.Empty ? null : JsonNode.Parse(text);
        }

        /// <summary>The player's town (state "town"), made from data/town.json "start" on the first visit.</summary>
        private static JsonObject TownState(Call call)
        {
            JsonObject town = call.Player.State["town"] as JsonObject;
            if (town == null)
            {
                town = call.Server.Data.Table("town")["start"]?.DeepClone() as JsonObject ?? new JsonObject();
                call.Player.State["town"] = town;
            }
            return town;
        }

        /// <summary>Each place's level and its next level's cost and news (data/town.json "info"), as Town.TownHallUpdateData reads them.</summary>
        private static JsonObject TownBuildings(Call call)
        {
            JsonObject town = TownState(call);
            JsonNode costs = call.Server.Data.Table("config")["town"]?["o_upgrade_cost"];
            JsonNode info = call.Server.Data.Table("town")["info"];
            var answer = new JsonObject();
            foreach (string place in TownPlaces)
            {
                int level = Int(town[place]);
                JsonArray cost = costs?[place] as JsonArray;
                answer[place] = new JsonObject
                {
                    ["level"] = level,
                    ["upgrade"] = new JsonObject
                    {
                        ["cost"] = cost != null && level < cost.Count ? Int(cost[level]) : 0,
                        ["info"] = info?[place]?[(level + 1).ToString()]?.DeepClone() ?? new JsonArray(),
                    },
                };
            }
            return answer;
        }

        /// <summary>Every crafting formula of data/town.json, of all the town's crafters.</summary>
        private static JsonArray AllFormulas(Call call)
        {
            var all = new JsonArray();
            if (call.Server.Data.Table("town")["formula"] is JsonObject byNpc)
            {
                foreach (KeyValuePair<string, JsonNode> npc in byNpc)
                {
                    foreach (JsonNode formula in npc.Value.AsArray()) all.Add(formula.DeepClone());
                }
            }
            return all;
        }

        /// <summary>town/enter: what Town reads: the places, what is unlocked or new, and the formulas.</summary>
        private static JsonNode TownEnter(Call call)
        {
            JsonObject town = TownState(call);
            JsonNode config = call.Server.Data.Table("town");
            JsonObject answer = TownBuildings(call);
            answer["is_enhance_unlock"] = Int(town["black_smith"]) >= Int(config["enhance_unlock_black_smith_level"]);
            answer["is_enhance_new"] = town["is_enhance_new"]?.GetValue<bool>() ?? false;
            answer["is_secret_shop_unlock"] = Int(town["town_hall"]) >= Int(config["secret_shop_unlock_town_hall_level"]);
            answer["is_secret_shop_new"] = town["is_secret_shop_new"]?.GetValue<bool>() ?? false;
            answer["a_formula"] = AllFormulas(call);
            return answer;
        }

        /// <summary>town/town_hall_enter: the places with their next level (TownHall.RenderUpgradeContainer).</summary>
        private static JsonNode TownHallEnter(Call call)
        {
            return TownBuildings(call);
        }

        /// <summary>
        /// town/upgrade/PLACE: the place's next level for its stardust; no place passes the max
        /// level of its cost table, nor, but the town hall, the town hall's level.
        /// </summary>
        private static JsonNode TownUpgrade(Call call)
        {
            string place = call.Arg(0);
            if (Array.IndexOf(TownPlaces, place) < 0)
            {
                throw new ServerError(400, "Unknown place: " + place);
            }
            JsonObject town = TownState(call);
            int level = Int(town[place]);
            JsonArray cost = call.Server.Data.Table("config")["town"]?["o_upgrade_cost"]?[place] as JsonArray;
            if (cost == null || level >= cost.Count)
            {
                throw new ServerError(400, "The " + place + " is at its max level.");
            }
            if (place != "town_hall" && level >= Int(town["town_hall"]))
            {
                throw new ServerError(400, "The town hall must be upgraded first.");
            }
            Pay(call, "karma", Int(cost[level]));
            town[place] = level + 1;
            return TownBuildings(call);
        }

        /// <summary>town/craft_list/NPC: the crafter's formulas (data/town.json "formula"), which Town.CraftList reads.</summary>
        private static JsonNode TownCraftList(Call call)
        {
            JsonNode formulas = call.Server.Data.Table("town")["formula"]?[call.Arg(0)];
            return new JsonObject { ["a_formula"] = formulas?.DeepClone() ?? new JsonArray() };
        }

        /// <summary>
        /// town/craft, data {json: [{formula_id, count}]}: each craft takes the formula's stardust
        /// and items and gives its item; the client has already counted them, the answer's updates
        /// make it agree.
        /// </summary>
        private static JsonNode TownCraft(Call call)
        {
            return AllOrNothing(call, TownCraftAll);
        }

        private static JsonNode TownCraftAll(Call call)
        {
            JsonArray crafts = PostedJson(call) as JsonArray ?? new JsonArray();
            JsonArray formulas = AllFormulas(call);
            foreach (JsonNode craft in crafts)
            {
                JsonNode formula = null;
                foreach (JsonNode f in formulas)
                {
                    if (Int(f["id"]) == Int(craft["formula_id"])) formula = f;
                }
                if (formula == null)
                {
                    throw new ServerError(400, "Unknown formula: " + craft["formula_id"]);
                }
                for (int n = 0; n < Int(craft["count"]); n++)
                {
                    foreach (JsonNode give in formula["give"].AsArray()) MustOwn(call, Int(give["id"]), Int(give["count"]));
                    Pay(call, "karma", Int(formula["cost"]));
                    foreach (JsonNode give in formula["give"].AsArray()) TakeItem(call, Int(give["id"]), Int(give["count"]));
                    GiveItem(call, Int(formula["get"]["id"]), Int(formula["get"]["count"]));
                }
            }
            ItemsUpdated(call);
            return new JsonObject();
        }

        /// <summary>town/leave, data {json}: the town changes that TownPanel queued; none of them changes the player here.</summary>
        private static JsonNode TownLeave(Call call)
        {
            return new JsonObject();
        }

        /// <summary>town/enter_new_black_smith: the blacksmith's enhance page has been seen.</summary>
        private static JsonNode TownEnterNewBlackSmith(Call call)
        {
            TownState(call)["is_enhance_new"] = false;
            return new JsonObject();
        }

        /// <summary>The player's secret shop offers, drawn anew (the next "size" offers of data/town.json in turn) when missing, expired or refreshed.</summary>
        private static JsonObject SecretShop(Call call, bool refresh)
        {
            JsonObject town = TownState(call);
            JsonNode config = call.Server.Data.Table("town")["secret_shop"];
            JsonObject shop = town["secret_shop"] as JsonObject;
            if (shop == null || refresh || Now >= Int(shop["reset_time"]))
            {
                JsonArray offers = config["offers"].AsArray();
                int round = shop == null ? 0 : Int(shop["round"]) + 1;
                var list = new JsonObject();
                for (int n = 0; n < Int(config["size"]) && n < offers.Count; n++)
                {
                    int index = (round * Int(config["size"]) + n) % offers.Count;
                    list[(index + 1).ToString()] = offers[index].DeepClone();
                }
                shop = new JsonObject
                {
                    ["round"] = round,
                    ["reset_time"] = Now + Int(config["reset_seconds"]),
                    ["list"] = list,
                };
                town["secret_shop"] = shop;
            }
            return new JsonObject
            {
                ["reset_cost"] = Int(config["reset_cost"]),
                ["reset_time"] = Int(shop["reset_time"]),
                ["list"] = shop["list"].DeepClone(),
            };
        }

        /// <summary>town/secret_shop_enter: the offers, the refresh's gem cost and the time they change (SecretShopController.LoadShopListComplete).</summary>
        private static JsonNode TownSecretShopEnter(Call call)
        {
            TownState(call)["is_secret_shop_new"] = false;
            return SecretShop(call, false);
        }

        /// <summary>town/secret_shop_refresh: new offers for the refresh's gems.</summary>
        private static JsonNode TownSecretShopRefresh(Call call)
        {
            Pay(call, "point", Int(call.Server.Data.Table("town")["secret_shop"]["reset_cost"]));
            return SecretShop(call, true);
        }

        /// <summary>town/secret_shop_buy/KEY: the offer for its price in its currency (zeny where it names none); its quota drops by one.</summary>
        private static JsonNode TownSecretShopBuy(Call call)
        {
            SecretShop(call, false);
            JsonObject offer = TownState(call)["secret_shop"]["list"][call.Arg(0)] as JsonObject;
            if (offer == null)
            {
                throw new ServerError(400, "This offer is gone.");
            }
            if (Int(offer["quota"]) < 1)
            {
                throw new ServerError(400, "This offer is sold out.");
            }
            string currency = offer["currency"]?.ToString() ?? "money";
            Pay(call, currency == "stardust" ? "karma" : currency == "zeny" ? "money" : currency, Int(offer["price"]));
            Reward(call, offer["a_reward"]);
            offer["quota"] = Int(offer["quota"]) - 1;
            return new JsonObject();
        }

        /// <summary>shop/buy_pearl_item/ID: the pearl shop's offer (data/pearl_shop.json) for its pearls.</summary>
        private static JsonNode ShopBuyPearlItem(Call call)
        {
            JsonNode offer = call.Server.Data.Table("pearl_shop")[call.Arg(0)];
            if (offer == null)
            {
                throw new ServerError(400, "Unknown offer: " + call.Arg(0));
            }
            Pay(call, "pearl", Int(offer["price"]));
            Reward(call, offer["a_reward"]);
            return new JsonObject();
        }

        /// <summary>item/sell, data {json: {STORAGE_ID: COUNT}}: the pieces leave the inventory for their sell price in zeny.</summary>
        private static JsonNode ItemSell(Call call)
        {
            return AllOrNothing(call, ItemSellAll);
        }

        private static JsonNode ItemSellAll(Call call)
        {
            JsonObject sells = PostedJson(call) as JsonObject ?? new JsonObject();
            JsonObject items = UserItems(call);
            int zeny = 0;
            foreach (KeyValuePair<string, JsonNode> sell in sells)
            {
                JsonObject stack = items[sell.Key] as JsonObject;
                int count = Int(sell.Value);
                if (stack == null || count < 1 || count > Int(stack["count"]))
                {
                    throw new ServerError(400, "Cannot sell " + count + " of storage " + sell.Key + ".");
                }
                zeny += Int(call.Server.Data.Table("item")[stack["id"].ToString()]?["sell_price"]) * count;
                if (count == Int(stack["count"])) items.Remove(sell.Key);
                else stack["count"] = Int(stack["count"]) - count;
            }
            Earn(call, "money", zeny);
            ItemsUpdated(call);
            return new JsonObject();
        }

        /// <summary>
        /// item/enhance/STORAGE_ID: the weapon's or armor's next enhance level, as the config's
        /// town.enhance_item of that level says: its stardust by rarity and its material are taken,
        /// and it succeeds by its chance in percent. Blacksmith reads result ("success" or "fail").
        /// </summary>
        private static JsonNode ItemEnhance(Call call)
        {
            JsonObject stack = UserItems(call)[call.Arg(0)] as JsonObject;
            if (stack == null)
            {
                throw new ServerError(400, "Unknown storage: " + call.Arg(0));
            }
            JsonNode master = call.Server.Data.Table("item")[stack["id"].ToString()];
            string type = master?["type"]?.ToString() ?? string.Empty;
            int level = Int(stack["enhance_level"]);
            JsonArray levels = call.Server.Data.Table("config")["town"]?["enhance_item"] as JsonArray;
            if ((type != "weapon" && type != "armor") || levels == null || level + 1 >= levels.Count)
            {
                throw new ServerError(400, "This item cannot be enhanced further.");
            }
            JsonNode next = levels[level + 1];
            MustOwn(call, Int(next["material"]?[type]), Int(next["material"]?["count"]));
            Pay(call, "karma", Int(next["cost"]?[master["rarity"].ToString()]));
            TakeItem(call, Int(next["material"]?[type]), Int(next["material"]?["count"]));
            string result = "fail";
            if (EnhanceRoll.Next(100) < Int(next["chance"]))
            {
                stack["enhance_level"] = level + 1;
                result = "success";
            }
            ItemsUpdated(call);
            return new JsonObject { ["result"] = result };
        }

        /// <summary>A call of several steps: when one step fails, the player's state is as before the call.</summary>
        private static JsonNode AllOrNothing(Call call, Func<Call, JsonNode> steps)
        {
            JsonObject before = (JsonObject)call.Player.State.DeepClone();
            try
            {
                return steps(call);
            }
            catch (Exception)
            {
                call.Player.State = before;
                throw;
            }
        }

        /// <summary>The player's inventory (state item.o_user_item), keyed by storage id.</summary>
        private static JsonObject UserItems(Call call)
        {
            JsonObject item = call.Player.State["item"] as JsonObject;
            if (item == null)
            {
                item = new JsonObject();
                call.Player.State["item"] = item;
            }
            JsonObject items = item["o_user_item"] as JsonObject;
            if (items == null)
            {
                items = new JsonObject();
                item["o_user_item"] = items;
            }
            return items;
        }

        /// <summary>Tells the client the whole inventory (GameManager.UpdateGameData: o_user_item).</summary>
        private static void ItemsUpdated(Call call)
        {
            call.Update.Add(new JsonObject { ["key"] = "o_user_item", ["value"] = UserItems(call).DeepClone() });
        }

        /// <summary>An error when fewer pieces of the item are owned, over all its stacks.</summary>
        private static void MustOwn(Call call, int id, int count)
        {
            int owned = 0;
            foreach (KeyValuePair<string, JsonNode> stack in UserItems(call))
            {
                if (Int(stack.Value["id"]) == id) owned += Int(stack.Value["count"]);
            }
            if (owned < count)
            {
                throw new ServerError(400, "Not enough of item " + id + ".");
            }
        }

        /// <summary>Takes pieces of an item from its stacks, emptied stacks leaving the inventory; an error when too few are owned.</summary>
        private static void TakeItem(Call call, int id, int count)
        {
            MustOwn(call, id, count);
            JsonObject items = UserItems(call);
            foreach (KeyValuePair<string, JsonNode> stack in new List<KeyValuePair<string, JsonNode>>(items))
            {
                if (count == 0) break;
                if (Int(stack.Value["id"]) != id) continue;
                int have = Int(stack.Value["count"]);
                int take = Math.Min(have, count);
                count -= take;
                if (take == have) items.Remove(stack.Key);
                else stack.Value["count"] = have - take;
            }
        }

        /// <summary>Gives pieces of an item: its stacks are filled up to the item's slot_max first, then new stacks are made.</summary>
        private static void GiveItem(Call call, int id, int count)
        {
            JsonNode master = call.Server.Data.Table("item")[id.ToString()];
            if (master == null)
            {
                throw new ServerError(400, "Unknown item: " + id);
            }
            int slotMax = Math.Max(1, Int(master["slot_max"]));
            JsonObject items = UserItems(call);
            int nextStorageID = 1;
            foreach (KeyValuePair<string, JsonNode> stack in items)
            {
                nextStorageID = Math.Max(nextStorageID, Int(stack.Value["storage_id"]) + 1);
                if (count == 0 || Int(stack.Value["id"]) != id) continue;
                int put = Math.Min(count, slotMax - Int(stack.Value["count"]));
                if (put <= 0) continue;
                stack.Value["count"] = Int(stack.Value["count"]) + put;
                count -= put;
            }
            for (; count > 0; nextStorageID++)
            {
                int put = Math.Min(count, slotMax);
                var stack = new JsonObject
                {
                    ["storage_id"] = nextStorageID,
                    ["id"] = id,
                    ["name"] = master["name"]?.ToString() ?? string.Empty,
                    ["type"] = master["type"]?.ToString() ?? string.Empty,
                    ["count"] = put,
                    ["acquired"] = Now,
                };
                if (stack["type"].ToString() == "weapon" || stack["type"].ToString() == "armor") stack["enhance_level"] = 0;
                items[nextStorageID.ToString()] = stack;
                count -= put;
            }
        }

        /// <summary>Takes a price from a currency of the player's state (money, karma, point, pearl); an error when too little is left.</summary>
        private static void Pay(Call call, string currency, int price)
        {
            int have = Int(call.Player.State[currency]);
            if (have < price)
            {
                throw new ServerError(400, "Not enough " + currency + ".");
            }
            call.Player.State[currency] = have - price;
            call.Updated(currency);
        }

        private static void Earn(Call call, string currency, int amount)
        {
            call.Player.State[currency] = Int(call.Player.State[currency]) + amount;
            call.Updated(currency);
        }

        /// <summary>A shop's reward {type, id, count}: items go to the inventory, currencies to the player's purse.</summary>
        internal static void Reward(Call call, JsonNode reward)
        {
            string type = reward?["type"]?.ToString() ?? string.Empty;
            switch (type)
            {
                case "item":
                    GiveItem(call, Int(reward["id"]), Int(reward["count"]));
                    ItemsUpdated(call);
                    break;
                case "money":
                case "zeny":
                    Earn(call, "money", Int(reward["count"]));
                    break;
                case "karma":
                case "stardust":
                    Earn(call, "karma", Int(reward["count"]));
                    break;
                case "point":
                case "pearl":
                case "ticket":
                case "honor_point":
                    Earn(call, type, Int(reward["count"]));
                    break;
                case "unit":
                    for (int n = 0; n < Math.Max(1, Int(reward["count"])); n++) AddUnit(call, Int(reward["id"]), false);
                    NewUnitsUpdated(call);
                    break;
                default:
                    throw new ServerError(400, "This stand-in gives no " + type + " reward.");
            }
        }

        /// <summary>
        /// main/register/DEVICE_ID/DEVICE_TYPE/LANGUAGE/REGISTER_TIME[/FB_TOKEN/FB_UID]: the
        /// device's player, made on its first registration. GameManager.OnRegisterCompleted reads
        /// user_id, third_party_id_md5, show_news and tutorial_summon; RequestHelper keeps
        /// user_id, token and register_time.
        /// </summary>
        private static JsonNode Register(Call call)
        {
            string deviceID = call.Arg(0, call.Field("device_id"));
            call.Player = call.Server.Players.Register(deviceID, call.Field("user_id"));
            return Login(call);
        }

        /// <summary>auth: the known player of the posted user id (or device id), logged in again.</summary>
        private static JsonNode Auth(Call call)
        {
            string userID = call.Field("user_id");
            call.Player = userID != string.Empty
                ? call.Server.Players.Register(call.Field("device_id"), userID)
                : call.Server.Players.Find(userID, call.Field("device_id"));
            return Login(call);
        }

        private static JsonNode Login(Call call)
        {
            Player player = call.Player;
            player.Token = Guid.NewGuid().ToString("N");
            return new JsonObject
            {
                ["user_id"] = player.UserID,
                ["token"] = player.Token,
                ["register_time"] = player.RegisterTime.ToString(),
                ["third_party_id_md5"] = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(player.UserID))),
                ["show_news"] = call.Server.Data.Setting("show_news")?.GetValue<bool>() ?? false,
                ["tutorial_summon"] = player.State[PlayerKeys.TutorialSummon]?.DeepClone() ?? new JsonObject(),
            };
        }

        /// <summary>user/server_status: the server is up; its time.</summary>
        private static JsonNode ServerStatus(Call call)
        {
            return new JsonObject
            {
                ["server_status"] = "online",
                ["server_time"] = Now,
            };
        }

        /// <summary>
        /// main/file_check/DEVICE_TYPE/APP_VERSION/VERSION_DB: what GameManager.initDB reads. An app
        /// older than the server's min_app_version gets force_popup_message; a client whose
        /// version_db is current gets is_updated and no tables; any other gets every table, the
        /// bundle list and the language table (lang_csv).
        /// </summary>
        private static JsonNode FileCheck(Call call)
        {
            Data data = call.Server.Data;
            string minAppVersion = data.Setting("min_app_version")?.GetValue<string>();
            Version app, min;
            if (minAppVersion != null && Version.TryParse(minAppVersion, out min)
                && Version.TryParse(call.Arg(1), out app) && app < min)
            {
                return new JsonObject
                {
                    ["force_popup_message"] = new JsonObject
                    {
                        ["message"] = data.Setting("update_message")?.GetValue<string>() ?? "Please update the game.",
                        ["href"] = data.Setting("store_url")?.GetValue<string>() ?? string.Empty,
                    },
                };
            }

            string version = data.VersionDB;
            bool isUpdated = call.Arg(2) == version;
            var answer = new JsonObject
            {
                ["version_db"] = version,
                ["is_updated"] = isUpdated,
            };
            if (!isUpdated)
            {
                foreach (string table in Tables)
                {
                    answer[table] = data.Table(table);
                }
                answer["lang_csv"] = data.Text("lang.csv");
            }
            return answer;
        }

        /// <summary>user/init_load/DEVICE_TYPE: what GameManager.InitLoad reads: config (GameStruct), user (the player's state, the arena orbs and AP that came back added), session_id, server_time.</summary>
        private static JsonNode InitLoad(Call call)
        {
            Player player = call.Player;
            Refill(call, "arena_orb");
            Refill(call, "ap");
            return new JsonObject
            {
                ["config"] = call.Server.Data.Table("config"),
                ["user"] = player.State.DeepClone(),
                ["session_id"] = player.Token ?? string.Empty,
                ["server_time"] = Now,
            };
        }

        /// <summary>user/update_data: on the game's return to the front, the arena orbs and AP that came back while it was away, as updates.</summary>
        private static JsonNode UpdateData(Call call)
        {
            Refill(call, "arena_orb");
            Refill(call, "ap");
            return new JsonObject();
        }

        /// <summary>tester/unit_add_all: one unit of each unit of data/unit.json (GameManager.CheatUnit).</summary>
        private static JsonNode TesterUnitAddAll(Call call)
        {
            foreach (KeyValuePair<string, JsonNode> unit in call.Server.Data.Table("unit").AsObject())
            {
                AddUnit(call, int.Parse(unit.Key), false);
            }
            NewUnitsUpdated(call);
            return new JsonObject();
        }

        /// <summary>user/change_name, data {nickname}: the player's new name; GameManager.ChangeName reads name.</summary>
        private static JsonNode ChangeName(Call call)
        {
            string name = call.Data["nickname"]?.GetValue<string>() ?? string.Empty;
            if (name.Trim() == string.Empty)
            {
                throw new ServerError(400, "The name is empty.");
            }
            call.Player.State[PlayerKeys.Name] = name;
            return new JsonObject { ["name"] = name };
        }

        /// <summary>
        /// user/tutorial_completed: every cutscene of the player's tutorial joins the completed
        /// ones, as GameManager.TutorialCheck counts them (1-4 for the "new" tutorial, 1, 2, 3, 4, 6
        /// and 148 for the others), and 5, the town's step of the home screen (HomePanel), which no
        /// tutorial plays. The "new" player's 6 and 148 are left to the home screen's steps: the
        /// quest map's tutorial on dungeon 2, whose win plays story 6.
        /// </summary>
        private static JsonNode TutorialCompleted(Call call)
        {
            string type = call.Player.State[PlayerKeys.Tutorial]?.ToString() ?? string.Empty;
            int[] tutorial = type == "new"
                ? new[] { 1, 2, 3, 4, 5 }
                : new[] { 1, 2, 3, 4, 5, 6, 148 };
            List<int> done = call.Player.CompleteCutscenes;
            foreach (int id in tutorial)
            {
                if (!done.Contains(id)) done.Add(id);
            }
            call.Player.CompleteCutscenes = done;
            call.Player.InTutorial = false;
            call.Updated(PlayerKeys.CompleteCutscene);
            return new JsonObject();
        }

        /// <summary>
        /// A single summon of a player still in the tutorial (until user/tutorial_completed) draws
        /// the unit that registration chose for its pool (tutorial_summon honor or rare); null otherwise.
        /// </summary>
        private static int? TutorialSummon(Call call, string poolName, int count)
        {
            JsonNode unit = call.Player.State[PlayerKeys.TutorialSummon]?[poolName];
            if (count != 1 || unit == null || !call.Player.InTutorial) return null;
            return Int(unit);
        }

        /// <summary>dungeon/complete_cutscene/ID: the cutscene joins the player's completed ones.</summary>
        private static JsonNode CompleteCutscene(Call call)
        {
            int id;
            if (!int.TryParse(call.Arg(0), out id))
            {
                throw new ServerError(400, "Unknown cutscene: " + call.Arg(0));
            }
            List<int> done = call.Player.CompleteCutscenes;
            if (!done.Contains(id)) done.Add(id);
            call.Player.CompleteCutscenes = done;
            call.Updated(PlayerKeys.CompleteCutscene);
            return new JsonObject();
        }

        /// <summary>main/notice: the notices of the ticker (NoticeBarController reads an array of {text}).</summary>
        private static JsonNode Notice(Call call)
        {
            return call.Server.Data.Setting("notice")?.DeepClone() ?? new JsonArray();
        }

        /// <summary>user/badge_progress: the player's badges (GameManager.UpdateGameCenter reads none yet).</summary>
        private static JsonNode BadgeProgress(Call call)
        {
            return call.Player.State[PlayerKeys.Badge]?.DeepClone() ?? new JsonObject();
        }

        /// <summary>The player's units (state unit.o_unit), keyed by storage id.</summary>
        private static JsonObject UserUnits(Call call)
        {
            JsonObject unit = call.Player.State["unit"] as JsonObject;
            if (unit == null)
            {
                unit = new JsonObject();
                call.Player.State["unit"] = unit;
            }
            JsonObject units = unit["o_unit"] as JsonObject;
            if (units == null)
            {
                units = new JsonObject();
                unit["o_unit"] = units;
            }
            return units;
        }

        /// <summary>Tells the client its units again (GameManager.UpdateUnit: o_unit).</summary>
        private static void UnitsUpdated(Call call)
        {
            call.Update.Add(new JsonObject { ["key"] = "unit", ["value"] = new JsonObject { ["o_unit"] = UserUnits(call).DeepClone() } });
        }

        /// <summary>Whether the unit stands on a slot of any of the player's teams.</summary>
        private static bool InTeam(Call call, string storageID)
        {
            JsonObject teams = call.Player.State["unit"]?["o_team"] as JsonObject;
            if (teams == null) return false;
            foreach (KeyValuePair<string, JsonNode> team in teams)
            {
                JsonArray slots = (team.Value as JsonObject)?["team_data"]?["team_unit_storage_id"] as JsonArray;
                if (slots == null) continue;
                foreach (JsonNode slot in slots)
                {
                    if (slot != null && slot.ToString() == storageID) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The posted storage ids (data {json: [STORAGE_ID, ...]}) taken out of the player's units;
        /// an error for an unknown unit, a favourite, a team member or one named twice.
        /// </summary>
        private static List<JsonObject> TakeUnits(Call call, string exceptStorageID)
        {
            JsonArray ids = PostedJson(call) as JsonArray ?? new JsonArray();
            JsonObject units = UserUnits(call);
            var taken = new List<JsonObject>();
            foreach (JsonNode id in ids)
            {
                string key = id?.ToString() ?? string.Empty;
                JsonObject unit = units[key] as JsonObject;
                if (unit == null || key == exceptStorageID)
                {
                    throw new ServerError(400, "Unknown unit: " + key);
                }
                if (unit["is_favorite"]?.GetValue<bool>() == true || InTeam(call, key))
                {
                    throw new ServerError(400, "Unit " + key + " is a favourite or in a team.");
                }
                units.Remove(key);
                taken.Add(unit);
            }
            return taken;
        }

        /// <summary>
        /// Adds exp to a unit or job {level, exp, exp_max, last_exp_max}: each time exp reaches
        /// exp_max below levelMax the level rises and the next cap is 100 * level above the last;
        /// the caps passed are listed in levelCaps.
        /// </summary>
        private static void GainExp(JsonObject target, int exp, int levelMax, JsonArray levelCaps)
        {
            int level = Int(target["level"]);
            int current = Int(target["exp"]) + exp;
            int expMax = Int(target["exp_max"]);
            int lastExpMax = Int(target["last_exp_max"]);
            while (current >= expMax && level < levelMax)
            {
                level++;
                lastExpMax = expMax;
                expMax = expMax + 100 * level;
                levelCaps.Add(expMax);
            }
            if (level >= levelMax) current = Math.Min(current, expMax);
            target["level"] = level;
            target["exp"] = current;
            target["exp_max"] = expMax;
            target["last_exp_max"] = lastExpMax;
        }

        /// <summary>
        /// unit/upgrade/BASE_STORAGE_ID, data {json: [STORAGE_ID, ...]}: the materials are fused
        /// into the base: each gives 100 exp per level, and each of the base's own kind one enhance
        /// level. FuseController reads result, exp, a_exp_max, enhance_level (the levels gained)
        /// and quest_unlock.
        /// </summary>
        private static JsonNode UnitUpgrade(Call call)
        {
            JsonObject baseUnit = UserUnits(call)[call.Arg(0)] as JsonObject;
            if (baseUnit == null)
            {
                throw new ServerError(400, "Unknown unit: " + call.Arg(0));
            }
            int exp = 0;
            int enhanceBefore = Int(baseUnit["enhance_level"]);
            int enhance = enhanceBefore;
            foreach (JsonObject material in TakeUnits(call, call.Arg(0)))
            {
                exp += 100 * Int(material["level"]);
                if (Int(material["id"]) == Int(baseUnit["id"])) enhance++;
            }
            var levelCaps = new JsonArray();
            GainExp(baseUnit, exp, Int(call.Server.Data.Table("unit")[baseUnit["id"].ToString()]?["level_max"]), levelCaps);
            baseUnit["enhance_level"] = enhance;
            UnitsUpdated(call);
            return new JsonObject
            {
                ["result"] = "normal",
                ["exp"] = exp,
                ["a_exp_max"] = levelCaps,
                ["enhance_level"] = enhance - enhanceBefore,
                ["quest_unlock"] = false,
            };
        }

        /// <summary>character/upgrade, data {json: [STORAGE_ID, ...]}: the materials are fused into the hero's current job, 100 exp per level each; no enhance level is gained.</summary>
        private static JsonNode CharacterUpgrade(Call call)
        {
            JsonObject character = call.Player.State["character"] as JsonObject;
            JsonObject job = character?["job"]?[character["job_id"].ToString()] as JsonObject;
            if (job == null)
            {
                throw new ServerError(400, "The hero has no current job.");
            }
            int exp = 0;
            foreach (JsonObject material in TakeUnits(call, null))
            {
                exp += 100 * Int(material["level"]);
            }
            var levelCaps = new JsonArray();
            GainExp(job, exp, Int(call.Server.Data.Table("job")[job["id"].ToString()]?["level_max"]), levelCaps);
            UnitsUpdated(call);
            call.Update.Add(new JsonObject { ["key"] = "character", ["value"] = new JsonObject { ["job"] = character["job"].DeepClone() } });
            return new JsonObject
            {
                ["result"] = "normal",
                ["exp"] = exp,
                ["a_exp_max"] = levelCaps,
                ["enhance_level"] = 0,
            };
        }

        /// <summary>unit/sell, data {json: [STORAGE_ID, ...]}: the units leave for their price in zeny and their unit's pearls.</summary>
        private static JsonNode UnitSell(Call call)
        {
            int zeny = 0;
            int pearl = 0;
            foreach (JsonObject unit in TakeUnits(call, null))
            {
                zeny += Int(unit["price"]);
                pearl += Int(call.Server.Data.Table("unit")[unit["id"].ToString()]?["pearl"]);
            }
            Earn(call, "money", zeny);
            if (pearl > 0) Earn(call, "pearl", pearl);
            UnitsUpdated(call);
            return new JsonObject();
        }

        /// <summary>unit/toggle_favorite/STORAGE_ID: the unit's favourite mark flips; ButtonUnitFavorite reads favorite.</summary>
        private static JsonNode UnitToggleFavorite(Call call)
        {
            JsonObject unit = UserUnits(call)[call.Arg(0)] as JsonObject;
            if (unit == null)
            {
                throw new ServerError(400, "Unknown unit: " + call.Arg(0));
            }
            bool favorite = unit["is_favorite"]?.GetValue<bool>() != true;
            unit["is_favorite"] = favorite;
            return new JsonObject { ["favorite"] = favorite };
        }

        /// <summary>
        /// unit/update, data {json: {Team: {active_team_id, KEY: {team_id, character_position,
        /// team_unit_storage_id}}, Equipment: {weapon_storage_id, armor_storage_id,
        /// pet_storage_id, unit: {STORAGE_ID: {weapon_storage_id, armor_storage_id}}}}}: the teams
        /// (empty slots posted as "null"), the hero's and the units' equipment are kept as posted.
        /// </summary>
        private static JsonNode UnitUpdate(Call call)
        {
            JsonObject posted = PostedJson(call) as JsonObject ?? new JsonObject();
            JsonObject teams = posted["Team"] as JsonObject;
            if (teams != null)
            {
                var saved = new JsonObject { ["active_team_id"] = Int(teams["active_team_id"]) };
                foreach (KeyValuePair<string, JsonNode> team in teams)
                {
                    if (team.Key == "active_team_id") continue;
                    var slots = new JsonArray();
                    foreach (JsonNode slot in team.Value["team_unit_storage_id"] as JsonArray ?? new JsonArray())
                    {
                        string id = slot?.ToString() ?? "null";
                        slots.Add(id == "null" || id == string.Empty ? null : (JsonNode)Int(slot));
                    }
                    saved[team.Key] = new JsonObject
                    {
                        ["team_data"] = new JsonObject
                        {
                            ["team_id"] = Int(team.Value["team_id"]),
                            ["character_position"] = Int(team.Value["character_position"]),
                            ["team_unit_storage_id"] = slots,
                        },
                    };
                }
                UserUnits(call);
                call.Player.State["unit"]["o_team"] = saved;
            }
            JsonObject equipment = posted["Equipment"] as JsonObject;
            JsonObject character = call.Player.State["character"] as JsonObject;
            if (equipment != null && character != null)
            {
                foreach (string key in new[] { "weapon_storage_id", "armor_storage_id", "pet_storage_id" })
                {
                    if (equipment[key] != null) character[key] = Int(equipment[key]);
                }
            }
            JsonObject unitEquipment = equipment?["unit"] as JsonObject;
            if (unitEquipment != null)
            {
                JsonObject units = UserUnits(call);
                foreach (KeyValuePair<string, JsonNode> held in unitEquipment)
                {
                    if (!(units[held.Key] is JsonObject unit)) continue;
                    unit["weapon_storage_id"] = Int(held.Value["weapon_storage_id"]);
                    unit["armor_storage_id"] = Int(held.Value["armor_storage_id"]);
                }
            }
            return new JsonObject();
        }

        /// <summary>shop/gem_shop_list/CHANNEL: the gem packs (data/gem_shop.json) as ShopPanel lists them: id, type, name, gem, price, product_id.</summary>
        private static JsonNode ShopGemShopList(Call call)
        {
            var list = new JsonArray();
            JsonObject packs = call.Server.Data.Table("gem_shop") as JsonObject ?? new JsonObject();
            foreach (KeyValuePair<string, JsonNode> pack in packs)
            {
                list.Add(pack.Value.DeepClone());
            }
            return list;
        }

        /// <summary>
        /// shop/buy/ID: the other shop's offer (data/shop.json) for its gems: refill_ap fills the
        /// AP, refill_arena_orb the arena orbs, unit_slot and item_slot add count slots.
        /// </summary>
        private static JsonNode ShopBuy(Call call)
        {
            JsonNode offer = call.Server.Data.Table("shop")[call.Arg(0)];
            if (offer == null)
            {
                throw new ServerError(400, "Unknown offer: " + call.Arg(0));
            }
            Pay(call, "point", Int(offer["price"]));
            JsonObject state = call.Player.State;
            switch (offer["type"]?.ToString())
            {
                case "refill_ap":
                    state["ap"] = Int(state["ap_max"]);
                    call.Updated("ap");
                    break;
                case "unit_slot":
                    state["unit"]["i_slot_max"] = Int(state["unit"]["i_slot_max"]) + Int(offer["count"]);
                    call.Update.Add(new JsonObject { ["key"] = "unit_capacity", ["value"] = Int(state["unit"]["i_slot_max"]) });
                    break;
                case "item_slot":
                    state["item"]["i_slot_max"] = Int(state["item"]["i_slot_max"]) + Int(offer["count"]);
                    call.Update.Add(new JsonObject { ["key"] = "item_capacity", ["value"] = Int(state["item"]["i_slot_max"]) });
                    break;
                case "refill_arena_orb":
                    RefillArenaOrb(call);
                    break;
                default:
                    throw new ServerError(400, "Unknown offer type: " + offer["type"]);
            }
            return new JsonObject();
        }

        /// <summary>
        /// user/record: the player's own figures as they stand (the level, the units held, the
        /// friends, the quests cleared), each {badge, db: {codename}, point} as RecordContainer
        /// lists them; the badge is the highest of bronze (1), silver (10) and gold (50) reached.
        /// </summary>
        private static JsonNode UserRecord(Call call)
        {
            JsonObject state = call.Player.State;
            var figures = new (string, int)[]
            {
                ("record_level", Int(state["level"])),
                ("record_unit", UserUnits(call).Count),
                ("record_friend", (state["friend"]?["a_friend"] as JsonArray)?.Count ?? 0),
                ("record_quest_clear", (state["dungeon"]?["a_completed"] as JsonArray)?.Count ?? 0),
            };
            var records = new JsonArray();
            foreach ((string codename, int point) in figures)
            {
                string badge = point >= 50 ? "badge_gold" : point >= 10 ? "badge_silver" : point >= 1 ? "badge_bronze" : string.Empty;
                records.Add(new JsonObject { ["badge"] = badge, ["db"] = new JsonObject { ["codename"] = codename }, ["point"] = point });
            }
            return records;
        }

        /// <summary>main/unity_log, data {log, exception, scene, ...}: an error that the client reports; printed with the server's log.</summary>
        private static JsonNode UnityLog(Call call)
        {
            JsonObject report = call.Data;
            string exception = report["exception"]?.ToString() ?? string.Empty;
            Console.WriteLine("[server] client error in " + report["scene"] + ": " + report["log"]
                + (exception != string.Empty ? " | " + exception.Split('\n')[0] : string.Empty));
            return new JsonObject();
        }
    }
}
