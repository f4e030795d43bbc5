using UnityEngine;

/// <summary>
/// A row of the arena's exchange: what it gives and its price; a touch buys it.
/// </summary>
public class ArenaExchangeRow : MonoBehaviour {
	public UI2DSprite RewardImage2D;
	public UISprite RewardImage;
	public UILabel RewardLabel;
	public UILabel PriceLabel;
	private int ID;

	public void SetInfo(ArenaShopData data) {
		ID = data.ID;
		data.Reward.SetInfo(RewardLabel, RewardImage, RewardImage2D);
		PriceLabel.text = Utils.NumberFormat(data.Price);
	}

	void OnClick() {
		ArenaPanel.instance.Exchange(ID);
	}
}
