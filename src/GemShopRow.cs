using UnityEngine;

/// <summary>
/// One gem pack of the gem shop list; buying goes through the gCoin wallet.
/// </summary>
public class GemShopRow : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel GemLabel;
    public UILabel PriceLabel;
    public GameObject DealIcon;

    [HideInInspector]
    public PaymentData Data;

    public void SetInfo(PaymentData data)
    {
        Data = data;
        NameLabel.text = data.Name;
        GemLabel.text = Utils.NumberFormat(data.Gem);
        PriceLabel.text = data.Price;
        Utils.SetActive(DealIcon, data.Type == "deal");
    }

    // Wired to the row's buy button.
    public void Buy()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        InAppPurchaseManager.instance.Purchase("gcoin", Data.ID, Data.ProductID);
    }
}
