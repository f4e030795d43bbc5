// Stand-in for the game's server, not the real one: its players, kept in memory for the run. A
// player is made by registration from the new-player template (data/player.json), keyed by the
// device id of registration and by user id afterwards.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Player
    {
        public string UserID;
        public string DeviceID;
        public string Token;
        public long RegisterTime;
        /// <summary>The player's state as init_load sends it ("user").</summary>
        public JsonObject State;
        /// <summary>Made by the NEW_PLAYER_TUTORIAL setting; true until user/tutorial_completed.</summary>
        public bool InTutorial;

        /// <summary>The ids of the cutscenes the player has seen (kept as an array or a comma list).</summary>
        public List<int> CompleteCutscenes
        {
            get
            {
                var ids = new List<int>();
                JsonNode node = State[PlayerKeys.CompleteCutscene];
                IEnumerable<string> items = node is JsonArray list
                    ? list.Select(item => item?.ToString() ?? string.Empty)
                    : (node?.ToString() ?? string.Empty).Split(',');
                foreach (string item in items)
                {
                    int id;
                    if (int.TryParse(item.Trim(), out id) && !ids.Contains(id)) ids.Add(id);
                }
                return ids;
            }
            set { State[PlayerKeys.CompleteCutscene] = new JsonArray(value.Select(id => (JsonNode)id).ToArray()); }
        }
    }

    internal class Players
    {
        /// <summary>
        /// The template's times are left to the server's clock: the other players in the friend
        /// lists were last seen a little before registration (the first friend a minute before,
        /// so online), requests were made then, gifts without an end arrive then and last a week, and
        /// AP refills from then.
        /// </summary>
        private static void Stamp(JsonObject state, long now)
        {
            state["ap_refill_time"] = now;
            JsonObject friend = state["friend"] as JsonObject;
            foreach (string key in new[] { "a_friend", "a_random" })
            {
                JsonArray list = friend?[key] as JsonArray;
                if (list == null) continue;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] is JsonObject other && (other["last_access"]?.GetValue<long>() ?? 0) == 0)
                    {
                        other["last_access"] = i == 0 && key == "a_friend" ? now - 60 : now - 3600 * (i + 2);
                    }
                }
            }
            foreach (string key in new[] { "a_request", "a_invite" })
            {
                foreach (JsonNode request in friend?[key] as JsonArray ?? new JsonArray())
                {
                    if (request is JsonObject r && string.IsNullOrEmpty(r["invite"]?.ToString())) r["invite"] = ClockText(now - 1800);
                }
            }
            foreach (JsonNode gift in state["gift"] as JsonArray ?? new JsonArray())
            {
                if (!(gift is JsonObject g)) continue;
                if (!string.IsNullOrEmpty(g["expired_at"]?.ToString())) continue;
                g["created_at"] = ClockText(now);
                g["expired_at"] = ClockText(now + 7 * 86400);
            }
        }

        /// <summary>A time as the server's clock (UTC+7) writes it.</summary>
        private static string ClockText(long unixSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).ToOffset(TimeSpan.FromHours(7)).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// The setting that makes a new player one who hasn't finished the tutorial: its value is
        /// the player's tutorial_type ("new", "new2", "old"), no cutscene is complete, and it holds
        /// the tutorial's summon ticket.
        /// </summary>
        public const string NewPlayerTutorial = "NEW_PLAYER_TUTORIAL";

        private readonly Data data;
        private readonly Dictionary<string, Player> byUserID = new Dictionary<string, Player>();
        private readonly Dictionary<string, Player> byDeviceID = new Dictionary<string, Player>();
        private long nextUserID = 100001;

        public Players(Data data)
        {
            this.data = data;
        }

        /// <summary>
        /// The player of this device, made on its first registration. A user id that the client
        /// kept from an earlier run of this server, which remembers nothing between runs, gets a
        /// new player under that same id.
        /// </summary>
        public Player Register(string deviceID, string knownUserID)
        {
            lock (this)
            {
                Player player;
                if (!string.IsNullOrEmpty(knownUserID) && byUserID.TryGetValue(knownUserID, out player)) return player;
                if (!string.IsNullOrEmpty(deviceID) && byDeviceID.TryGetValue(deviceID, out player)) return player;
                return Create(string.IsNullOrEmpty(knownUserID) ? NextUserID() : knownUserID, deviceID);
            }
        }

        /// <summary>The caller's player: by user id, or else by device id; an error when neither is known.</summary>
        public Player Find(string userID, string deviceID)
        {
            lock (this)
            {
                Player player;
                if (!string.IsNullOrEmpty(userID) && byUserID.TryGetValue(userID, out player)) return player;
                if (string.IsNullOrEmpty(userID) && !string.IsNullOrEmpty(deviceID) && byDeviceID.TryGetValue(deviceID, out player)) return player;
                throw new ServerError(401, "Unknown user, please log in again.");
            }
        }

        /// <summary>The player of a user id, or null.</summary>
        public Player Get(string userID)
        {
            lock (this)
            {
                Player player;
                return userID != null && byUserID.TryGetValue(userID, out player) ? player : null;
            }
        }

        /// <summary>The player whose own redeem code of the type (state redeem_code) is the code, or null.</summary>
        public Player WithRedeemCode(string type, string code)
        {
            lock (this)
            {
                foreach (Player player in byUserID.Values)
                {
                    if (player.State["redeem_code"]?[type]?.ToString() == code) return player;
                }
                return null;
            }
        }

        private string NextUserID()
        {
            while (byUserID.ContainsKey(nextUserID.ToString())) nextUserID++;
            return (nextUserID++).ToString();
        }

        private Player Create(string userID, string deviceID)
        {
            var player = new Player
            {
                UserID = userID,
                DeviceID = deviceID,
                RegisterTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                State = data.Table("player") as JsonObject ?? new JsonObject(),
            };
            player.State[PlayerKeys.UserID] = userID;
            string tutorial = Environment.GetEnvironmentVariable(NewPlayerTutorial);
            if (!string.IsNullOrEmpty(tutorial))
            {
                player.State[PlayerKeys.Tutorial] = tutorial;
                player.CompleteCutscenes = new List<int>();
                player.InTutorial = true;
                // A tutorial player starts with a summon ticket, which the tutorial's rare summon uses.
                player.State["item"]["o_user_item"][Routes.SummonTicket.ToString()] = new JsonObject
                {
                    ["storage_id"] = Routes.SummonTicket, ["id"] = Routes.SummonTicket, ["name"] = "summon ticket",
                    ["type"] = "premium", ["count"] = 1, ["acquired"] = player.RegisterTime,
                };
            }
            Stamp(player.State, player.RegisterTime);
            byUserID[userID] = player;
            if (!string.IsNullOrEmpty(deviceID)) byDeviceID[deviceID] = player;
            return player;
        }
    }
}

namespace GameServer
{
    /// <summary>The keys of the player's state (data/player.json, read by the client's User) that the handlers use.</summary>
    internal static class PlayerKeys
    {
        public const string UserID = "user_id";
        public const string Name = "name";
        public const string Tutorial = "tutorial_type";
        public const string TutorialSummon = "tutorial_summon";
        public const string CompleteCutscene = "a_complete_cutscene";
        public const string Badge = "badge";
    }
}
