// Stand-in for the game's server, not the real one: the battle rules that it sends to the client,
// a plain Lua script (data/battle.lua) that computes each result from its input.
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static class Lua
    {
        /// <summary>main/get_lua: BattleIOProxy reads lua_version and lua_string.</summary>
        public static JsonNode GetLua(Call call)
        {
            string script = call.Server.Data.Text("battle.lua");
            return new JsonObject
            {
                ["lua_version"] = Version(script),
                ["lua_string"] = script,
            };
        }

        /// <summary>A version that changes with the script, never 0 (0 means "keep the stored script").</summary>
        internal static int Version(string script)
        {
            int hash = 17;
            foreach (char c in script) hash = unchecked(hash * 31 + c);
            return (hash & 0x7fffffff) % 1000000 + 1;
        }
    }
}
