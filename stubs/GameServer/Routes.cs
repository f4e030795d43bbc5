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
    internal static class Routes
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
            routes["user/change_name"] = ChangeName;
            routes["user/tutorial_completed"] = TutorialCompleted;
            routes["dungeon/complete_cutscene"] = CompleteCutscene;
            routes["main/notice"] = Notice;
            routes["user/badge_progress"] = BadgeProgress;
            routes["main/unity_log"] = UnityLog;
            routes["main/get_lua"] = Lua.GetLua;
        }

        private static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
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

        /// <summary>user/init_load/DEVICE_TYPE: what GameManager.InitLoad reads: config (GameStruct), user (the player's state), session_id, server_time.</summary>
        private static JsonNode InitLoad(Call call)
        {
            Player player = call.Player;
            return new JsonObject
            {
                ["config"] = call.Server.Data.Table("config"),
                ["user"] = player.State.DeepClone(),
                ["session_id"] = player.Token ?? string.Empty,
                ["server_time"] = Now,
            };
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
        /// and 148 for the others).
        /// </summary>
        private static JsonNode TutorialCompleted(Call call)
        {
            string type = call.Player.State[PlayerKeys.Tutorial]?.ToString() ?? string.Empty;
            int[] tutorial = type == "new"
                ? new[] { 1, 2, 3, 4 }
                : new[] { 1, 2, 3, 4, 6, 148 };
            List<int> done = call.Player.CompleteCutscenes;
            foreach (int id in tutorial)
            {
                if (!done.Contains(id)) done.Add(id);
            }
            call.Player.CompleteCutscenes = done;
            call.Updated(PlayerKeys.CompleteCutscene);
            return new JsonObject();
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
