// Stand-in for the game's server, not the real one: its master data, read from the JSON files of
// its data folder (data/NAME.json), and its own settings (data/server.json).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal class Data
    {
        public readonly string Dir;

        public Data(string dir)
        {
            Dir = dir;
        }

        /// <summary>data/NAME.json, read afresh on each call; an empty object when the file is missing.</summary>
        public JsonNode Table(string name)
        {
            string file = Path.Combine(Dir, name + ".json");
            if (!File.Exists(file)) return new JsonObject();
            return JsonNode.Parse(File.ReadAllText(file));
        }

        public bool Has(string name)
        {
            return File.Exists(Path.Combine(Dir, name + ".json"));
        }

        public string Text(string file)
        {
            string path = Path.Combine(Dir, file);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>A setting of data/server.json.</summary>
        public JsonNode Setting(string key)
        {
            return (Table("server") as JsonObject)?[key];
        }

        /// <summary>
        /// The database version that file_check compares with the client's. It changes whenever a
        /// data file changes, so a client holding older tables downloads them again. It has the
        /// "1.0.N" form, since the client reads the number after its fourth character.
        /// </summary>
        public string VersionDB
        {
            get
            {
                if (!Directory.Exists(Dir)) return "1.0.0";
                var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                foreach (string file in Directory.GetFiles(Dir).OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
                {
                    hash.AppendData(Encoding.UTF8.GetBytes(Path.GetFileName(file)));
                    hash.AppendData(File.ReadAllBytes(file));
                }
                byte[] digest = hash.GetHashAndReset();
                return "1.0." + (BitConverter.ToUInt32(digest, 0) % 1000000);
            }
        }
    }
}
