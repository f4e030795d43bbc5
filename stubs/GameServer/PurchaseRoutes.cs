// Stand-in for the game's server, not the real one: the preparation of a purchase. It records the
// payment the client is about to make and gives its reference; it grants nothing, since no payment
// is ever recorded as paid here.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static partial class Routes
    {
        /// <summary>
        /// user/mobile_prepare/CHANNEL/PAYMENT_ID: the gem pack (data/gem_shop.json) is recorded in
        /// the player's "payment" list as unpaid, under a new reference; InAppPurchaseManager
        /// reads ref and hands it to the wallet or the store.
        /// </summary>
        private static JsonNode MobilePrepare(Call call)
        {
            string channel = call.Arg(0);
            string paymentID = call.Arg(1);
            JsonNode pack = call.Server.Data.Table("gem_shop")[paymentID];
            if (channel == string.Empty || pack == null)
            {
                throw new ServerError(400, "Unknown payment: " + channel + "/" + paymentID);
            }
            JsonArray payments = call.Player.State["payment"] as JsonArray;
            if (payments == null)
            {
                payments = new JsonArray();
                call.Player.State["payment"] = payments;
            }
            string reference = Guid.NewGuid().ToString("N");
            payments.Add(new JsonObject
            {
                ["ref"] = reference,
                ["channel"] = channel,
                ["payment_id"] = paymentID,
                ["product_id"] = pack["product_id"]?.ToString() ?? string.Empty,
                ["prepared"] = Now,
                ["paid"] = false,
            });
            return new JsonObject { ["ref"] = reference };
        }
    }
}
