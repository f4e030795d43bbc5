/*
 * Purchase asks the server to prepare a payment and keeps its reference and product id; the gCoin
 * SDK or the Soomla market then takes the payment, and a completion handler passes the result back
 * to the server. Both PurchaseCompleted and PurchaseCancelled clear the pending pair, hide the
 * loading panel that Purchase opened, and show a message.
 */
using System.Collections.Generic;
using SimpleJSON;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// Purchases: the server prepares a payment and gives its reference; the gCoin wallet or the
/// store's market takes the payment; the server is then told, and grants the goods.
/// </summary>
public class InAppPurchaseManager : MonoBehaviour
{
    public static InAppPurchaseManager instance;

    /// <summary>
    /// Only one pending purchase is held: a later Purchase replaces both values, and a gCoin result
    /// for a different product counts as cancelled.
    /// </summary>
    private string PendingReference;
    private string PendingProductID;

    void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        if (SoomlaStore.Initialized)
        {
            return;
        }
        // Handlers are added only on the call that initializes the store, so later Init calls do
        // not subscribe them twice.
        StoreEvents.OnMarketPurchase += OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
        SoomlaStore.Initialize(new StoreAssets());
    }

    /// <summary>
    /// type names the payment channel ("gcoin" is the wallet, others the store's market), id the
    /// payment row and productID the product sold.
    /// </summary>
    public void Purchase(string type, string id, string productID)
    {
        LoadingPanel.instance.ShowSmall();
        RequestHelper.sendRequest(ConfigUrl.MobilePurchasePrepare(type, id), (JSONNode data) =>
        {
            PendingReference = data["ref"].AsString;
            PendingProductID = productID;
            // Without a gCoin login the payment ends as cancelled before the SDK is asked.
            if (type == "gcoin" && !SelneTixSDK.isLoggedIn())
            {
                PurchaseCancelled();
            }
            else if (type == "gcoin")
            {
                SelneTixSDK.Purchase(productID);
            }
            else
            {
                // The server reference goes along as the market payload, which OnMarketPurchase
                // uses when no token comes back.
                StoreInventory.BuyItem(productID, PendingReference);
            }
        });
    }

    public void OnGcoinPurchaseCompleted(string status, string productID)
    {
        if (status != "success" || productID != PendingProductID)
        {
            PurchaseCancelled();
            return;
        }
        RequestHelper.sendRequest(ConfigUrl.GcoinPayment(productID, PendingReference), PurchaseCompleted);
    }

    private void OnMarketPurchase(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
    {
        string token;
        string orderID;
        // Missing keys leave null, so the token falls back to the payload and the order id to an
        // empty string.
        extra.TryGetValue("token", out token);
        extra.TryGetValue("orderId", out orderID);
        RequestHelper.sendRequest(ConfigUrl.GooglePlayPayment(item.ItemId, token ?? payload, orderID ?? string.Empty), PurchaseCompleted);
    }

    private void OnMarketPurchaseCancelled(PurchasableVirtualItem item)
    {
        PurchaseCancelled();
    }

    private void PurchaseCompleted(JSONNode data)
    {
        PendingReference = null;
        PendingProductID = null;
        LoadingPanel.instance.Hide();
        MessageBoxPanel.instance.Show(Localization.Get("purchase_success"));
    }

    private void PurchaseCancelled()
    {
        PendingReference = null;
        PendingProductID = null;
        LoadingPanel.instance.Hide();
        MessageBoxPanel.instance.Show(Localization.Get("purchase_cancelled"));
    }

    void OnDestroy()
    {
        // Only the object still held as the instance unsubscribes and clears it, so destroying a
        // replaced copy leaves the live one registered.
        if (instance == this)
        {
            StoreEvents.OnMarketPurchase -= OnMarketPurchase;
            StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
            instance = null;
        }
    }
}
