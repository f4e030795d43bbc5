// Stand-in for the game's server, not the real one: the calls of battle preparation that are not the
// battle's own (the bags' contents).
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>
        /// item/manage, data {json: {active_bag_id, a_set: {BAG: [{id, count}, ...]}}}: the bags'
        /// contents and the active bag are kept as sent, for dungeon/enter's bag_id.
        /// </summary>
        private static JsonNode ItemManage(Call call)
        {
            JsonNode bags = PostedJson(call);
            JsonObject item = call.Player.State["item"] as JsonObject;
            item["a_set"] = bags?["a_set"]?.DeepClone() ?? new JsonObject();
            item["active_bag_id"] = Int(bags?["active_bag_id"]);
            return new JsonObject();
        }
    }
}
