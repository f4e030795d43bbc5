// Stand-in for Soomla Store's SoomlaStore, StoreInventory and StoreEvents (Soomla.Store): the
// billing service. It keeps the catalogue it is initialised with; a purchase waits for the market,
// and the market here answers unpaid: on the next frame every waiting purchase is reported
// cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
	public static class StoreEvents
	{
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
	}

	public static class SoomlaStore
	{
		internal class Purchase
		{
			public PurchasableVirtualItem Item;
			public string Payload;
		}

		internal static readonly List<Purchase> pending = new List<Purchase>();
		private static readonly Dictionary<string, PurchasableVirtualItem> items = new Dictionary<string, PurchasableVirtualItem>();
		private static GameObject market;

		public static bool Initialized { get; private set; }

		public static bool Initialize(IStoreAssets storeAssets)
		{
			items.Clear();
			foreach (VirtualGood good in storeAssets.GetGoods())
			{
				items[good.ItemId] = good;
			}
			Initialized = true;
			Debug.Log("SoomlaStore: initialised with " + items.Count + " goods (version " + storeAssets.GetVersion() + ")");
			return true;
		}

		internal static void BuyItem(string itemId, string payload)
		{
			if (!Initialized)
			{
				throw new InvalidOperationException("SoomlaStore is not initialised");
			}
			PurchasableVirtualItem item;
			if (!items.TryGetValue(itemId, out item))
			{
				throw new InvalidOperationException("SoomlaStore has no item " + itemId);
			}
			Debug.Log("SoomlaStore: market purchase of " + itemId + " started");
			pending.Add(new Purchase { Item = item, Payload = payload });
			if (market == null)
			{
				market = new GameObject("SoomlaMarket");
				UnityEngine.Object.DontDestroyOnLoad(market);
				market.AddComponent<SoomlaMarket>();
			}
		}

		internal static void CancelPending()
		{
			while (pending.Count > 0)
			{
				Purchase purchase = pending[0];
				pending.RemoveAt(0);
				Debug.Log("SoomlaStore: market purchase of " + purchase.Item.ItemId + " cancelled (not paid)");
				StoreEvents.OnMarketPurchaseCancelled(purchase.Item);
			}
		}
	}

	public static class StoreInventory
	{
		public static void BuyItem(string itemId, string payload)
		{
			SoomlaStore.BuyItem(itemId, payload);
		}
	}

	// The market's side: answers the purchases waiting since the last frame as cancelled.
	internal class SoomlaMarket : MonoBehaviour
	{
		void Update()
		{
			SoomlaStore.CancelPending();
		}
	}
}
