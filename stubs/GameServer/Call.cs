// Stand-in for the game's server, not the real one: one client call as a route handler sees it
// (its arguments, its form fields, its player) and the posted form read from the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Call
    {
        public readonly Server Server;
        /// <summary>The matched route, e.g. "user/init_load".</summary>
        public string Route;
        /// <summary>The path segments after the route.</summary>
        public string[] Args = new string[0];
        public readonly Dictionary<string, string> Fields;
        /// <summary>Entries of the answer's "a_update": {key, value}, applied by GameManager.UpdateGameData.</summary>
        public readonly JsonArray Update = new JsonArray();
        /// <summary>Entries of the answer's "a_alert": {name, a_param}, shown by GameManager.aAlert.</summary>
        public readonly JsonArray Alert = new JsonArray();

        private Player player;

        public Call(Server server, Dictionary<string, string> fields)
        {
            Server = server;
            Fields = fields;
        }

        public string Field(string name)
        {
            string value;
            return Fields.TryGetValue(name, out value) ? value : string.Empty;
        }

        public string Arg(int index, string otherwise = "")
        {
            return index < Args.Length ? Args[index] : otherwise;
        }

        /// <summary>The posted "data" field (the client's JSONClass), or an empty object.</summary>
        public JsonObject Data
        {
            get
            {
                string text = Field("data");
                if (text == string.Empty) return new JsonObject();
                return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
            }
        }

        /// <summary>The caller's player, found by user id or else by device id.</summary>
        public Player Player
        {
            get
            {
                if (player == null) player = Server.Players.Find(Field("user_id"), Field("device_id"));
                return player;
            }
            set { player = value; }
        }

        /// <summary>Tells the client that a part of the player's state changed.</summary>
        public void Updated(string key)
        {
            Update.Add(new JsonObject { ["key"] = key, ["value"] = Player.State[key]?.DeepClone() });
        }
    }

    /// <summary>Form fields of a request: the query string, then a url-encoded or multipart body.</summary>
    internal static class Form
    {
        public static Dictionary<string, string> Read(HttpListenerRequest request)
        {
            var fields = new Dictionary<string, string>();
            ParseUrlEncoded(request.Url.Query.TrimStart('?'), fields);
            if (!request.HasEntityBody) return fields;

            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            string type = request.ContentType ?? string.Empty;
            int boundaryAt = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundaryAt >= 0)
            {
                ParseMultipart(Encoding.UTF8.GetString(body), type.Substring(boundaryAt + "boundary=".Length).Trim('"'), fields);
            }
            else
            {
                ParseUrlEncoded(Encoding.UTF8.GetString(body), fields);
            }
            return fields;
        }

        private static void ParseUrlEncoded(string text, Dictionary<string, string> fields)
        {
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                fields[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
            }
        }

        private static void ParseMultipart(string text, string boundary, Dictionary<string, string> fields)
        {
            foreach (string part in text.Split("--" + boundary))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                string headers = part.Substring(0, headerEnd);
                int nameAt = headers.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
                if (nameAt < 0) continue;
                string name = headers.Substring(nameAt + 5).Split(';', '\r', '\n')[0].Trim().Trim('"');
                string value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n", StringComparison.Ordinal)) value = value.Substring(0, value.Length - 2);
                fields[name] = value;
            }
        }
    }
}
