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
