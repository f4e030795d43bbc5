using UnityEngine;
using SimpleJSON;

/// <summary>
/// One row of the other shop (refills and slot expansions) bought with gems; the buy button is on
/// only while the player has enough gems.
/// </summary>
public class OtherShopRow : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel PriceLabel;
    public UIButton ButtonBuy;

    [HideInInspector]
    public ShopData Data;

    public void SetInfo(ShopData data)
    {
        Data = data;
        NameLabel.text = data.Name;
        PriceLabel.text = Utils.NumberFormat(data.Price);
        ReRender();
    }

    public void ReRender()
    {
        ButtonBuy.isEnabled = GameManager.instance.UserObj.Money.Gem >= Data.Price;
    }

    // Wired to ButtonBuy.
    public void Buy()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        MessageBoxPanel.instance.Show(Data.Name, Localization.Get("shop_buy_confirm", Data.Price), MessageBoxPanel.Type.YesNo, PostBuy);
    }

    private void PostBuy()
    {
        LoadingPanel.instance.ShowSmall();
        RequestHelper.sendRequest(ConfigUrl.shop_buy(Data.ID), (JSONNode data) => {
            LoadingPanel.instance.Hide();
            ShopPanel.instance.OtherShopReRender();
            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
                GoogleAnalyticsV4.instance.LogScreen("OtherShopBuy");
            }
        });
    }
}
