/*
 * Builds relative request paths for server endpoints as plain strings. Fixed endpoints are static
 * fields, and parameterised ones are methods or properties that append ids, versions or device
 * values after "/" separators. Several getters read live state from ConfigGame, PlayerPrefs and
 * GameManager, so their result depends on when they are called and on those singletons already
 * existing. GiveUP and CharacterRaceSelectAndJob also change state or log analytics when
 * evaluated. IosPayment is the one builder that prefixes ConfigGame.BaseUrl to return a full URL.
 */
using UnityEngine;

public class ConfigUrl : MonoBehaviour {
	private static string PathMainRegister = "main/register/";
	// User Register
	public static string mock = "main/mock";
	public static string server_status = "user/server_status";
	public static string auth = "auth";
	private static string PathMainFileCheck = "main/file_check/";
  /// <summary>
  /// The parts are read at access time, e.g. android, AppVersion "1.2" and version_db "5" give
  /// "main/file_check/android/1.2/5". With no version_db saved, the path ends in "/". This getter
  /// needs ConfigGame.instance to exist, or it throws.
  /// </summary>
  public static string file_check {
    get {
      return PathMainFileCheck + ConfigGame.deviceType + "/" + ConfigGame.instance.AppVersion + "/" + PlayerPrefs.GetString("version_db");
    }
  }
	public static string change_name = "user/change_name";
	public static string change_country = "user/change_country";
	public static string set_info = "user/set_info";

	// Gift Lobby
	public static string PathUserAlbumSave = "user/album_save/";
	public static string gift_get = "user/gift_get";
	private static string PathUserSearch = "user/search/";
	// User Data
	public static string UpdateData = "user/update_data";
	public static string TutorialCompleted = "user/tutorial_completed";
	// User Init Load
  public static string init_load {
    get {
      return "user/init_load/" + ConfigGame.deviceType;
    }
  }

	// Town
	public static string town_enter = "town/enter";
	public static string TownHallEnter = "town/town_hall_enter";
	private static string PathTownUpgrade = "town/upgrade/";
	private static string PathTownCraftList = "town/craft_list/";
	public static string TownCraft = "town/craft";
	public static string TownGiftShopLeave = "town/gift_shop_leave";
	public static string TownLeave = "town/leave";
	public static string TownHouseLeave = "town/house_leave";
	// New Unit Craft
	public static string TownEnterNewBlackSmith = "town/enter_new_black_smith";
	public static string TownSecretShopEnter = "town/secret_shop_enter";
	public static string TownSecretShopRefresh = "town/secret_shop_refresh";
	/// <summary>
	/// Private prefix used only through TownSecretShopBuyID, which appends the item id.
	/// </summary>
	private static string TownSecretShopBuy = "town/secret_shop_buy/";
	// Friends Page
	public static string InviteFacebookFriendData = "user/invite_facebook_friend_data";
	public static string InviteFacebookFriend = "user/invite_facebook_friend";

	// Unit
	public static string UnitUpgrade = "unit/upgrade/";
	public static string UnitFavorite = "unit/favorite";
	public static string UnitUpdate = "unit/update";
	private static string PathUnitUpSkill = "unit/levelup_skill/";
	private static string PathUnitEvolve = "unit/evolve/";

	// Tournament
	public static string ArenaEnter = "arena/enter_tournament/";
	/// <summary>
	/// Besides being a path of its own, this is the prefix arena_fight appends the lua version to.
	/// </summary>
	public static string ArenaPreFight = "arena/prepare_fight/";
	private static string PathArenaExchange = "arena/exchange/";
	private static string PathArenaRanking = "arena/ranking/";
	// Battle
	public static string ArenaResult = "arena/finish_fight/";
	/// <summary>
	/// The Enter fields here and in the following groups are prefixes for enter(), and the Lose
	/// fields for GiveUP. Their trailing slash is the only separator before the appended value.
	/// </summary>
	public static string DungeonEnter = "dungeon/enter/";
	public static string DungeonWin = "dungeon/win/";
	public static string DungeonLose = "dungeon/lose/";
	private static string PathDungeonRevive = "dungeon/revive/";

	// Infinite Tower
	public static string TierEnter = "dungeon/tier_enter/";
	public static string TierWin = "dungeon/tier_win/";
	public static string TierLose = "dungeon/tier_lose/";
	private static string PathTierRevive = "dungeon/tier_revive/";
	// Event
	public static string EventEnter = "event/enter/";
	public static string EventWin = "event/win/";
	public static string EventLost = "event/lose/";
	// Event Special
	public static string EventSPEnter = "event_sp/enter/";
	public static string EventSPWin = "event_sp/win/";
	public static string EventSPLose = "event_sp/lose/";
	public static string EventSPRanking = "event_sp/ranking/";
	// Damage Contest
	public static string DamageContestEnter = "damage_contest/enter/";
	public static string DamageContestWin = "damage_contest/win/";
	public static string DamageContestLose = "damage_contest/lose/";
	public static string DamageContestRanking = "damage_contest/ranking/";
	/// <summary>
	/// Shared by EventRevive; the event_sp revive path is written inline in SPRevive instead.
	/// </summary>
	private static string PathEventRevive = "event/revive/";

	// Unit sell
	public static string UnitSell = "unit/sell";

	// Character
	private static string PathChangeGender = "character/change_gender/";
	public static string CharacterUpgrade = "character/upgrade";
	public static string CharacterUpSkill = "character/upskill/";
	private static string PathCharacterUnlock = "character/unlock_job/";
	private static string PathCharacterSelectRaceAndJob = "character/change_race_job/";

	// Item
	private static string PathSummonHonor = "unit/summon_honor";
	/// <summary>
	/// The summon prefixes have no trailing slash because summon_honor and summon_rare append
	/// "_many" directly to the name.
	/// </summary>
	private static string PathSummonRare = "unit/summon_rare";
  public static string summon_rare_ticket = "unit/summon_rare_ticket";
	public static string summon_sr = "unit/summon_sr_ticket";
	public static string summon_ssr = "unit/summon_ssr_ticket";
	private static string PathSummonFragment = "unit/summon_fragment/";
	private static string ItemEnhance = "item/enhance/";
	public static string ItemSell = "item/sell";
	public static string ItemManage = "item/manage";
	public static string item_refill_ap = "item/refill_ap/mushroom";
	public static string item_refill_arena = "arena/use_mushroom";
	/// <summary>
	/// The storage id is appended as given, e.g. "abc" gives "item/enhance/abc".
	/// </summary>
	public static string EnhanceItem(string storageId){
		return ItemEnhance + storageId;
	}
  public static string GetUserSeenCG(string name) {
    return "user/seen_cg/" + name;
  }
	public static string GetUserSeenKoma(string id){
		return "user/seen_koma/" + id;
	}
	/// <summary>
	/// The type is appended as a raw path segment with no case or format change.
	/// </summary>
	public static string RedeemCodeGet(string type){
		return "user/get_redeem_code/" + type;
	}
  public static string RedeemCodeSubmit(string code) {
    return "user/use_redeem_code/" + code;
  }

	// User Record
	public static string UserRecord = "user/record";
	// Shop
	/// <summary>
	/// Get GemShopList url with specific device.
	/// </summary>
	/// <value>The gem shop list.</value>
	public static string GemShopList {
		get {
      return "shop/gem_shop_list/" + ConfigGame.deviceType;
    }
  }
	private static string PathShopBuy = "shop/buy/";
	/// <summary>
	/// The integer id becomes the last segment, e.g. 12 gives "shop/buy/12".
	/// </summary>
	public static string shop_buy(int ID){
		return PathShopBuy + ID.ToString();
	}
	private static string PathShopPearlBuy = "shop/buy_pearl_item/";
	public static string shop_pearl_buy(int ID){
		return PathShopPearlBuy + ID.ToString();
	}
	/// <summary>
	/// Reuses the gem shop list endpoint with a fixed last segment in place of the device type.
	/// </summary>
	public static string GcoinShopList = "shop/gem_shop_list/gcoin";
	public static string TownSecretShopBuyID(int ID){
		return TownSecretShopBuy + ID.ToString();
	}

	// Friends
	public static string friend_remove      = "friend/remove";
	private static string PathFriendCancelInvite = "friend/cancel_invite/";
	/// <summary>
	/// Friend endpoints take long ids and append them with no separator beyond the prefix's
	/// trailing slash.
	/// </summary>
	public static string friend_cancel_invite(long ID ){
		return PathFriendCancelInvite + ID.ToString();
	}
	private static string PathFriendRequestAccept = "friend/accept/";
  public static string friend_accept(long ID ){
		return PathFriendRequestAccept + ID.ToString();
	}
	public static string friend_send_gift   = "friend/gift_send";
	public static string friend_set_wishlist   = "friend/set_wish_list";
	public static string friend_recieve_gift   = "friend/gift_accept";
	private static string PathFriendInfo    = "friend/info/";
	public static string friend_info( long ID ){
		return PathFriendInfo + ID.ToString();
	}
	private static string PathFriendFavorite = "friend/favorite/";
	public static string friend_favorite( long ID ){
		return PathFriendFavorite + ID.ToString();
	}
	private static string PathFriendInvite  = "friend/invite/";
	public static string friend_invite( long ID ){
		return PathFriendInvite + ID.ToString();
	}
	/// <summary>
	/// Public prefix combined with GameManager.instance.FBUID in FacebookFriendListNotFriend.
	/// </summary>
	public static string PathFriendListFacebookNotFriend = "friend/list_facebook_not_friend/";

	// Battle
	public static string PathFriendFight      = "friend/fight/";
	/// <summary>
	/// The id comes before the lua version, e.g. (42, 3) gives "friend/fight/42/3".
	/// </summary>
	public static string friend_fight(long ID, int luaVersion){
		return PathFriendFight + ID.ToString() + "/" + luaVersion.ToString();
	}
	/// <summary>
	/// Reuses the ArenaPreFight prefix, e.g. version 3 gives "arena/prepare_fight/3".
	/// </summary>
	public static string arena_fight(int luaVersion){
		return ArenaPreFight + luaVersion.ToString();
	}
	private static string PathDungeonAddGuest = "dungeon/add_guest/";
	/// <summary>
	/// The enter id and battle mode are joined with "/" in that order.
	/// </summary>
	public static string DungeonAddGuest(string DungeonEnterID, string BattleMode){
		return PathDungeonAddGuest + DungeonEnterID + "/" + BattleMode;
	}

	// Dungeon & Event
	public static string EventList = "event/event_list";
	public static string EventOpenMetalGate = "event/open_metal_gate";
	public static string ErrorLog = "main/unity_log";
  /// <summary>
  /// Converts the int with "" + id and defers to the string overload, e.g. 7 gives
  /// "dungeon/get_cutscene/7".
  /// </summary>
  public static string GetCutscene(int id) {
    return GetCutscene("" + id);
  }

  public static string GetCutsceneEvent(int id) {
    return GetCutsceneEvent("" + id);
  }

  /// <summary>
  /// A format template rather than a prefix: SetLanguage("en") fills the placeholder to give
  /// "user/set_language/en".
  /// </summary>
  private static string PathSetLanguage = "user/set_language/{0}";
  public static string SetLanguage(string lang) {
    return string.Format(PathSetLanguage, lang);
  }
	private static string PathCompleteCutscene      = "dungeon/complete_cutscene/";
	private static string PathCompleteCutsceneEvent = "event_sp/complete_cutscene/";
	private static string PathGetCutscene = "dungeon/get_cutscene/";
	private static string PathGetCutsceneEvent = "event_sp/get_cutscene/";
	public static string GetCutscene(string id){
		return PathGetCutscene + id;
	}
	public static string GetCutsceneEvent(string id){
		return PathGetCutsceneEvent + id;
	}
	/// <summary>
	/// The int overloads here convert with "" + id and defer to the string versions below, which do
	/// the concatenation.
	/// </summary>
	public static string CompleteCutscene(int id){
    return CompleteCutscene("" + id);
	}
	public static string CompleteCutsceneEvent(int id){
    return CompleteCutsceneEvent("" + id);
	}
	public static string CompleteCutscene(string id){
		return PathCompleteCutscene + id;
	}
	public static string CompleteCutsceneEvent(string id){
    return PathCompleteCutsceneEvent + id;
	}
	// Support
	public static string Support = "user/bug_report";

	// Review Popup
	public static string GetReviewReward = "user/get_review_reward";

	// User shared message
	private static string GetMissionRewardPath = "user/mission_claim/";
	/// <summary>
	/// The type comes before the id, e.g. ("daily", "3") gives "user/mission_claim/daily/3".
	/// </summary>
	public static string GetMissionReward(string type, string id){
		return GetMissionRewardPath + type + "/" + id;
	}

	// Notice
	public static string Notice = "main/notice";

	// Lua
	public static string GetLua = "main/get_lua";

	//Emblem
	public static string EquipEmblem = "item/equip_emblem/";
	public static string ClearNewEmblem = "item/clear_new_emblem/";

	private static string PathUnitToggleFavorite = "unit/toggle_favorite/";
	public static string GetUnitToggleFavorite(string id){
		return PathUnitToggleFavorite + id;
	}

	/// <summary>
	/// ButtonUnitFavorite calls this overload with its storage id, e.g. 15 gives
	/// "unit/toggle_favorite/15".
	/// </summary>
	public static string GetUnitToggleFavorite(int id){
		return GetUnitToggleFavorite(id.ToString());
	}

	//In App Purchase
	private static string PathMobilePurchasePrepare = "user/mobile_prepare/";
	/// <summary>
	/// The channel comes before the payment id in the path.
	/// </summary>
	public static string MobilePurchasePrepare(string channel , string paymentId){
		return PathMobilePurchasePrepare + channel +"/"+ paymentId;
	}
	private static string PathGooglePlayPayment = "payment/google_play/";
	/// <summary>
	/// The user id is read from GameManager at call time, and the product, token and order values
	/// are inserted as raw path segments in that order.
	/// </summary>
	public static string GooglePlayPayment(string productId, string purchaseToken, string orderId){
		return PathGooglePlayPayment + GameManager.instance.UserID + "/"+ productId +"/"+ purchaseToken +"/" + orderId;
	}
	private static string PathIosPayment = "payment/ios/";
	/// <summary>
	/// Returns a complete URL, so it depends on ConfigGame.switchServer having set BaseUrl. App
	/// version travels as the app_version query parameter.
	/// </summary>
	public static string IosPayment(){
		return ConfigGame.BaseUrl + PathIosPayment + GameManager.instance.UserID +"?app_version="+ ConfigGame.instance.AppVersion;
	}

	private static string PathGcoinPayment = "payment/gcoin/";
	/// <summary>
	/// The user id comes first, then the product id and reference.
	/// </summary>
	public static string GcoinPayment(string productId , string mRef){
		return PathGcoinPayment + GameManager.instance.UserID +"/"+ productId + "/" + mRef;
	}

	private static string PathTestPayment = "payment/test_success/";
	/// <summary>
	/// The user id is taken from GameManager.instance.UserObj, and the device type is appended
	/// last.
	/// </summary>
	public static string TestPaymentSuccess(int paymentID){
		return PathTestPayment + GameManager.instance.UserObj.UserID +"/"+ paymentID +"/" + ConfigGame.deviceType;
	}

	public static string DealType = "payment/deal_type";

	// News
	public static string News = "main/news";

  /// <summary>
  /// Reading this property has a side effect: it sets LastBattleResult to "lose" before choosing a
  /// path, even when the mode is unknown and it then throws. Evaluating it also marks the battle
  /// lost. For example, "unit_quest" maps to the tier lose path.
  /// </summary>
  public static string GiveUP {
    get {
      GameManager.instance.LastBattleResult = "lose";
      switch (GameManager.instance.BattleMode) {
        case "quest":
          return DungeonLose;
        case "event":
          return EventLost;
        case "event_damage_contest":
          return DamageContestLose;
        case "unit_quest":
          return TierLose;
        case "event_sp":
          return EventSPLose;
        default:
          throw new UnityException("Undefined Giveup URL for Battlemode:" + GameManager.instance.BattleMode);
      }
    } 
  }

  /// <summary>
  /// The revive builders each append the lose id to a mode-specific prefix, with no conversion.
  /// </summary>
  public static string TierRevive(string LoseID) {
    return PathTierRevive + LoseID;
  }
  public static string SPRevive(string LoseID) {
    return "event_sp/revive/" + LoseID;
  }
  public static string EventRevive(string LoseID) {
    return PathEventRevive + LoseID;
  }
  public static string DungeonRevive(string LoseID) {
    return PathDungeonRevive + LoseID;
  }
	/// <summary>
	/// The language comes from the saved "Language" preference, falling back to
	/// Utils.SystemLanguage.
	/// </summary>
	public static string register {
    get {
      return PathMainRegister + ConfigGame.deviceID + "/" + ConfigGame.deviceType + "/" + PlayerPrefs.GetString("Language", Utils.SystemLanguage);
    }
  }
	/// <summary>
	/// A count above 1 selects the batch endpoint, so 10 gives "unit/summon_honor_many", while 1, 0
	/// or a negative count gives the single path.
	/// </summary>
	public static string summon_honor(int count) {
		string result = PathSummonHonor;
		if (count > 1) {
			result += "_many";
		}
		return result;
	}
	public static string summon_rare(int count) {
		string result = PathSummonRare;
		if (count > 1) {
			result += "_many";
		}
		return result;
	}
  /// <summary>
  /// The integer item id is appended directly, e.g. 8 gives "unit/summon_fragment/8".
  /// </summary>
  public static string summon_fragment(int itemID) {
		return PathSummonFragment + itemID;
	}
	public static string SelneTixLogin = "http://api.example/portal/login.php";
  public static string FacebookFriendListNotFriend() {
    // Appends the FBUID held by GameManager at call time.
    return PathFriendListFacebookNotFriend + GameManager.instance.FBUID;
  }
	public static string SelneTixPayment = "http://api.example/portal/payment.php";
  /// <summary>
  /// Only the two detail popup states have a path; any other state throws.
  /// </summary>
  public static string Detail(GlobalEnum.GamePopupFullState type) {
    switch (type) {
      case GlobalEnum.GamePopupFullState.EVENT_SP_DETAIL:
        return "main/detail/event_sp";
      case GlobalEnum.GamePopupFullState.DAMAGE_CONTEST_DETAIL:
        return "main/detail/damage_contest";
      default:
        throw new System.Exception("Undefined detail type");
    } 
  }

  /// <summary>
  /// Maps the enum to a lowercase path word, e.g. FEMALE gives "character/change_gender/female"; an
  /// unmapped value throws.
  /// </summary>
  public static string ChangeGender(GlobalEnum.Gender to) {
    string path = PathChangeGender;
    switch (to) {
      case GlobalEnum.Gender.MALE:
        return path + "male";
      case GlobalEnum.Gender.FEMALE:
        return path + "female";
      default:
        throw new UnityException("Unknown gender data");
    }
  }

  public static string CharacterRaceSelectAndJob(int RaceID, int JobID) {
    // Each call logs an analytics screen while the NewUserFirstTime preference is 0 or unset, the
    // same check ButtonUnitFavorite uses.
    if (PlayerPrefs.GetInt ("NewUserFirstTime", 0) == 0) {
      GoogleAnalyticsV4.instance.LogScreen ("CharacterRaceSelectAndJob");
    }

    // The leading "" forces string concatenation, e.g. (2, 5) gives
    // "character/change_race_job/2/5".
    return PathCharacterSelectRaceAndJob + "" + RaceID + "/" + JobID; 
  }
  public static string CharacterJobUnlock(int JobID) {
    return PathCharacterUnlock + JobID;
  }
  public static string UnitUpSkill(int unit_storage_id) {
    return PathUnitUpSkill + unit_storage_id;
  }

  public static string UnitEvolve(int StorageID) {
    return PathUnitEvolve + StorageID;
  }
	public static string TownCraftList(string npc) {
    return PathTownCraftList + npc;
  }
  public static string TownUpgrade(string place) {
    return PathTownUpgrade + place;
  }
	public static string UserSearch(long ID) {
    return PathUserSearch + ID;
  }
	public static string ArenaExchange(int ID) {
    return PathArenaExchange + ID;
  }
	/// <summary>
	/// Both parts are lowercased, e.g. ("Weekly", "All") gives "arena/ranking/weekly/all".
	/// </summary>
	public static string ArenaRanking(string rankingType, string playerType) {
    return PathArenaRanking + rankingType.ToLower() + "/" + playerType.ToLower();
  }
  /// <summary>
  /// Picks the enter prefix for the dungeon type and appends the lua version, e.g. QUEST with 4
  /// gives "dungeon/enter/4". UNIT_QUEST uses the tier path, matching GiveUP's "unit_quest" case,
  /// and any other type throws.
  /// </summary>
  public static string enter(PreparePanel.DungeonType DungeonType, int luaVersion) {
    switch (DungeonType) {
      case PreparePanel.DungeonType.QUEST:
        return DungeonEnter + luaVersion;
      case PreparePanel.DungeonType.EVENT:
        return EventEnter + luaVersion;
      case PreparePanel.DungeonType.EVENT_SP:
        return EventSPEnter + luaVersion;
      case PreparePanel.DungeonType.DAMAGE_CONTEST:
        return DamageContestEnter + luaVersion;
      case PreparePanel.DungeonType.UNIT_QUEST:
        return TierEnter + luaVersion;
      default:
        throw new System.Exception("Undefined dungeon type");
    } 
  }
}
