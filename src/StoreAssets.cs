/*
 * Defines the catalogue handed to the Soomla store library through IStoreAssets: 24 single-use
 * goods, each sold for real money through the platform market, and no virtual currencies, currency
 * packs or categories. The library calls the interface methods to learn what exists, and GetGoods
 * hands back the static goods, so a good declared here but left out of that array is never
 * registered. In every good the item id and the market product id are the same string.
 */
using Soomla.Store;

public class StoreAssets : IStoreAssets
{
    /** Static Final Members **/
	 public const string GEMPACK1ID           					=	"com.jalberix.littleheromm.30daydeal";
	 /// <summary>
	 /// These ID constants, like the one above, each hold the same string as the item id of the
	 /// matching GEMPACK good, and the goods spell the literal out again, so an ID change has to be
	 /// made in both places for the two to agree.
	 /// </summary>
	 public const string GEMPACK2ID          			 			=	"com.jalberix.littleheromm.sspackgem.normal";
	 public const string GEMPACK3ID           					=	"com.jalberix.littleheromm.spackgem.normal";
	 public const string GEMPACK4ID           					=	"com.jalberix.littleheromm.mpackgem.normal";
	 public const string GEMPACK5ID           					=	"com.jalberix.littleheromm.lpackgem.normal";
	 public const string GEMPACK6ID           					=	"com.jalberix.littleheromm.xlpackgem.normal";
	 public const string GEMPACK7ID            					=	"com.jalberix.littleheromm.xxlpackgem.normal";
	 public const string GEMPACK8ID            					=	"com.jalberix.littleheromm.megapackgem.normal";
	 public const string GEMPACK9ID            					=	"com.jalberix.littleheromm.spackgem.bonus1";
	 public const string GEMPACK10ID            				=	"com.jalberix.littleheromm.mpackgem.bonus1";
	 public const string GEMPACK11ID           					=	"com.jalberix.littleheromm.lpackgem.bonus1";
	 public const string GEMPACK12ID            				=	"com.jalberix.littleheromm.xlpackgem.bonus1";
	 public const string GEMPACK13ID            				=	"com.jalberix.littleheromm.xxlpackgem.bonus1";
	 public const string GEMPACK14ID            				=	"com.jalberix.littleheromm.megapackgem.bonus1";
	 public const string GEMPACK15ID            				=	"com.jalberix.littleheromm.mpackgem.bonus2";
	 public const string GEMPACK16ID           					=	"com.jalberix.littleheromm.lpackgem.bonus2";
	 public const string GEMPACK17ID            				=	"com.jalberix.littleheromm.xlpackgem.bonus2";
	 public const string GEMPACK18ID            				=	"com.jalberix.littleheromm.xxlpackgem.bonus2";
	 public const string GEMPACK19ID           					=	"com.jalberix.littleheromm.megapackgem.bonus2";
	 public const string GEMPACK20ID            				=	"com.jalberix.littleheromm.lpackgem.discount";
	 public const string GEMPACK21ID            				=	"com.jalberix.littleheromm.xlpackgem.discount";
	 public const string GEMPACK22ID            				=	"com.jalberix.littleheromm.xxlpackgem.discount";
	 public const string GEMPACK23ID      				      =	"com.jalberix.littleheromm.xxxlpackgem.discount";
	 public const string GEMPACK24ID            				=	"com.jalberix.littleheromm.30daydeal.discount";

   

    /** Virtual Goods **/

	public static VirtualGood GEMPACK1 = new SingleUseVG(
					"Gem Pack 1",										// name
					"This is Gem Pack 1",               // description
					"com.jalberix.littleheromm.30daydeal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.30daydeal", 9.99f));
	/// <summary>
	/// A SingleUseVG can be bought again and again, each purchase adding to its balance; the first
	/// three arguments are name, description and item id, and PurchaseWithMarket carries the market
	/// product id and the price as a float.
	/// </summary>
	public static VirtualGood GEMPACK2 = new SingleUseVG(
					"Gem Pack 2",										// name
					"This is Gem Pack 2",               // description
					"com.jalberix.littleheromm.sspackgem.normal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.sspackgem.normal", 0.99f));
	/// <summary>
	/// Goods 2 to 8 share the normal suffix and step through the sizes ss, s, m, l, xl, xxl and
	/// mega.
	/// </summary>
	public static VirtualGood GEMPACK3 = new SingleUseVG(
					"Gem Pack 3",										// name
					"This is Gem Pack 3",               // description
					"com.jalberix.littleheromm.spackgem.normal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.spackgem.normal", 4.99f));
	public static VirtualGood GEMPACK4 = new SingleUseVG(
					"Gem Pack 4",										// name
					"This is Gem Pack 4",               // description
					"com.jalberix.littleheromm.mpackgem.normal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.mpackgem.normal", 9.99f));
	public static VirtualGood GEMPACK5 = new SingleUseVG(
					"Gem Pack 5",										// name
					"This is Gem Pack 5",               // description
					"com.jalberix.littleheromm.lpackgem.normal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.lpackgem.normal", 24.99f));
	public static VirtualGood GEMPACK6 = new SingleUseVG(
					"Gem Pack 6",										// name
					"This is Gem Pack 6",               // description
					"com.jalberix.littleheromm.xlpackgem.normal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xlpackgem.normal", 4.99f));
	public static VirtualGood GEMPACK7 = new SingleUseVG(
					"Gem Pack 7",										// name
					"This is Gem Pack 7",               // description
					"com.jalberix.littleheromm.xxlpackgem.normal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xxlpackgem.normal", 99.99f));
	public static VirtualGood GEMPACK8 = new SingleUseVG(
					"Gem Pack 8",										// name
					"This is Gem Pack 8",               // description
					"com.jalberix.littleheromm.megapackgem.normal",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.megapackgem.normal", 199.99f));
	/// <summary>
	/// Goods 9 to 14 carry the bonus1 suffix on sizes s through mega, priced from 4.99 up to 199.99
	/// in that order.
	/// </summary>
	public static VirtualGood GEMPACK9 = new SingleUseVG(
					"Gem Pack 9",										// name
					"This is Gem Pack 9",               // description
					"com.jalberix.littleheromm.spackgem.bonus1",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.spackgem.bonus1", 4.99f));
	public static VirtualGood GEMPACK10 = new SingleUseVG(
					"Gem Pack 10",										// name
					"This is Gem Pack 10",               // description
					"com.jalberix.littleheromm.mpackgem.bonus1",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.mpackgem.bonus1", 9.99f));
	public static VirtualGood GEMPACK11 = new SingleUseVG(
					"Gem Pack 11",										// name
					"This is Gem Pack 11",               // description
					"com.jalberix.littleheromm.lpackgem.bonus1",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.lpackgem.bonus1", 24.99f));
	public static VirtualGood GEMPACK12 = new SingleUseVG(
					"Gem Pack 12",										// name
					"This is Gem Pack 12",               // description
					"com.jalberix.littleheromm.xlpackgem.bonus1",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xlpackgem.bonus1", 49.99f));
	public static VirtualGood GEMPACK13 = new SingleUseVG(
					"Gem Pack 13",										// name
					"This is Gem Pack 13",               // description
					"com.jalberix.littleheromm.xxlpackgem.bonus1",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xxlpackgem.bonus1", 99.99f));
	public static VirtualGood GEMPACK14= new SingleUseVG(
					"Gem Pack 14",										// name
					"This is Gem Pack 14",               // description
					"com.jalberix.littleheromm.megapackgem.bonus1",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.megapackgem.bonus1", 199.99f));
	/// <summary>
	/// Goods 15 to 19 carry bonus2 on sizes m through mega, at the same prices as the bonus1 packs
	/// of those sizes.
	/// </summary>
	public static VirtualGood GEMPACK15 = new SingleUseVG(
					"Gem Pack 15",										// name
					"This is Gem Pack 15",               // description
					"com.jalberix.littleheromm.mpackgem.bonus2",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.mpackgem.bonus2", 9.99f));
	public static VirtualGood GEMPACK16 = new SingleUseVG(
					"Gem Pack 16",										// name
					"This is Gem Pack 16",               // description
					"com.jalberix.littleheromm.lpackgem.bonus2",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.lpackgem.bonus2", 24.99f));
	public static VirtualGood GEMPACK17 = new SingleUseVG(
					"Gem Pack 17",										// name
					"This is Gem Pack 17",               // description
					"com.jalberix.littleheromm.xlpackgem.bonus2",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xlpackgem.bonus2", 49.99f));
	public static VirtualGood GEMPACK18 = new SingleUseVG(
					"Gem Pack 18",										// name
					"This is Gem Pack 18",               // description
					"com.jalberix.littleheromm.xxlpackgem.bonus2",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xxlpackgem.bonus2", 99.99f));
	public static VirtualGood GEMPACK19 = new SingleUseVG(
					"Gem Pack 19",										// name
					"This is Gem Pack 19",               // description
					"com.jalberix.littleheromm.megapackgem.bonus2",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.megapackgem.bonus2", 199.99f));
	/// <summary>
	/// Goods 20 to 24 carry the discount suffix; 20 to 23 rise through sizes l to xxxl, priced from
	/// 4.99 to 29.99.
	/// </summary>
	public static VirtualGood GEMPACK20 = new SingleUseVG(
					"Gem Pack 20",										// name
					"This is Gem Pack 20",               // description
					"com.jalberix.littleheromm.lpackgem.discount",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.lpackgem.discount", 4.99f));
	public static VirtualGood GEMPACK21 = new SingleUseVG(
					"Gem Pack 21",										// name
					"This is Gem Pack 21",               // description
					"com.jalberix.littleheromm.xlpackgem.discount",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xlpackgem.discount", 9.99f));
	public static VirtualGood GEMPACK22 = new SingleUseVG(
					"Gem Pack 22",										// name
					"This is Gem Pack 22",               // description
					"com.jalberix.littleheromm.xxlpackgem.discount",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xxlpackgem.discount", 19.99f));
	public static VirtualGood GEMPACK23 = new SingleUseVG(
					"Gem Pack 23",										// name
					"This is Gem Pack 23",               // description
					"com.jalberix.littleheromm.xxxlpackgem.discount",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.xxxlpackgem.discount", 29.99f));
		/// <summary>
		/// Good 24 adds the discount suffix to the same base id as good 1, so the two are separate
		/// market products, priced at 4.99 and 9.99.
		/// </summary>
		public static VirtualGood GEMPACK24 = new SingleUseVG(
						"Gem Pack 24",										// name
						"This is Gem Pack 24",               // description
						"com.jalberix.littleheromm.30daydeal.discount",       // item id
		new PurchaseWithMarket("com.jalberix.littleheromm.30daydeal.discount", 4.99f));
        //////////////////////////////////////////////////

    /** IStoreAssets **/

    public int GetVersion() {
        // The version of these asset definitions as reported to the store library; every
        // definition in this class is reported under version 0.
        return 0;
    }

    public VirtualCurrency[] GetCurrencies() {
        // An empty array declares no virtual currencies, so the library keeps no currency balance
        // and purchases show up only as balances of the single-use goods.
        return new VirtualCurrency[] {};
    }

    public VirtualGood[] GetGoods() {
        // Returns the 24 static goods in declaration order; each call builds a new array, but it
        // holds the same shared static objects every time.
        return new VirtualGood[] {GEMPACK1,GEMPACK2,GEMPACK3,GEMPACK4,GEMPACK5,GEMPACK6,GEMPACK7,
			 GEMPACK8,GEMPACK9,GEMPACK10,GEMPACK11,GEMPACK12,GEMPACK13,GEMPACK14,GEMPACK15,GEMPACK16,
				GEMPACK17,GEMPACK18,GEMPACK19,GEMPACK20,GEMPACK21,GEMPACK22,GEMPACK23,GEMPACK24};
    }

    public VirtualCurrencyPack[] GetCurrencyPacks() {
        // No currency packs are declared, since with no currencies there is nothing for a pack to
        // grant.
        return new VirtualCurrencyPack[] {};
    }

    public VirtualCategory[] GetCategories() {
        // No categories are declared, so the library receives the goods without any grouping.
        return new VirtualCategory[]{};
    }
}
