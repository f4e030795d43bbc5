using UnityEngine;
using SimpleJSON;

/// <summary>
/// Town screen: the town map and the buildings' pages (home, alchemist, blacksmith, town hall,
/// secret shop, pearl shop). Each page sets CurrentState and CurrentPageGameObject as it slides
/// in; the static instance is set in Awake and cleared in OnDestroy.
/// </summary>
public class TownPanel : MonoBehaviour {

	public enum TownState {
		TOWN,
		HOME,
		HOME_INVENTORY,
		HOME_INVENTORY_SELL,
		HOME_INVENTORY_FRAGMENT,
		HOME_INVENTORY_FRAGMENT_SELECTED,
		HOME_BAG,
		HOME_BAG_MANAGE,
		ALCHEMIST,
		ALCHEMIST_CREATE_LIST,
		BLACKSMITH,
		BLACKSMITH_CREATE_LIST,
		BLACKSMITH_ENHANCE_LIST,
		TOWNHALL,
		TOWNHALL_UPGRADE,
		SECRET_SHOP_MAIN,
		SECRET_SHOP_SHOP,
		PEARL_SHOP_MAIN,
		PEARL_SHOP_SHOP
	}

	public static TownPanel instance;

	public GameObject TownContainer;
	public Home home;

	public GameObject BlacksmithNewIcon;
	public GameObject SecretShopNewIcon;
	public GameObject BlacksmithCursor2;
	public GameObject BlacksmithCursor3;

	[HideInInspector]
	public TownState CurrentState = TownState.TOWN;
	[HideInInspector]
	public GameObject CurrentPageGameObject;

	/// <summary>
	/// Town changes not yet sent; a building page sends them with "town/leave" as it opens and
	/// empties it.
	/// </summary>
	[HideInInspector]
	public JSONClass PostData = new JSONClass();

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Called once the town data has arrived (GameManager.ShowTown), so the badges follow TownObj.
	/// </summary>
	public void Show() {
		Utils.Show(gameObject);
		CurrentState = TownState.TOWN;
		Navigation.instance.GoTo(Navigation.GamePage.Town);
		Navigation.instance.setLabel();
		Utils.Show(TownContainer);
		CurrentPageGameObject = TownContainer;

		BlacksmithNewIcon.SetActive(GameManager.instance.TownObj.isEnhanceNew);
		SecretShopNewIcon.SetActive(GameManager.instance.TownObj.isSecretShopNew);
		MenuBarController.instance.Show();
	}

	/// <summary>
	/// Leaving the town: the pages holding queued crafts send them as they hide, pending town
	/// changes are sent, and the panel is destroyed.
	/// </summary>
	public void Hide() {
		home.Hide();
		foreach (Alchemist alchemist in GetComponentsInChildren<Alchemist>(true)) {
			alchemist.Hide();
		}
		foreach (Blacksmith blacksmith in GetComponentsInChildren<Blacksmith>(true)) {
			blacksmith.Hide();
		}
		if (PostData.Count > 0) {
			RequestHelper.sendRequest(ConfigUrl.TownLeave, null, new JSONClass {
				{"json", PostData.ToString()}
			});
			PostData = new JSONClass();
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// The speech texts name the player where "{0}" stands.
	/// </summary>
	public void ReplacePlayerName(UILabel label) {
		label.text = label.text.Replace("{0}", GameManager.instance.UserObj.Name);
	}

	void OnDestroy() {
		instance = null;
	}
}
