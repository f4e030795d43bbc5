/*
 * Pops up a payment offer each time the object is enabled. Render loads the image for the user's
 * current offer step, then scales the container past its grid scale and back. Both buttons play a
 * sound, run the closing animation and log an analytics event. The Yes button also starts a
 * purchase of the gcoin offer for that step.
 */
using UnityEngine;
using System.Collections;

public class PopupOfferPanel : MonoBehaviour {
    public GameObject PopupContainer;
    public UI2DSprite Image;

    void OnEnable () {
        StartCoroutine(Render());
    }

    IEnumerator Render () {
        LoadingPanel.instance.ShowSmall();
        var request = Resources.LoadAsync<Sprite>("Offer/offer_" + GameManager.instance.UserObj.Offer.Step);
        yield return request;
        Image.sprite2D = request.asset as Sprite;
        TweenScale.Begin(PopupContainer, 0.25f, Vector3.one * GameManager.instance.getGridScaleY * 1.10f).method = UITweener.Method.EaseOut;
        yield return new WaitForSeconds(0.25f);
        // The container overshoots to 1.10 times the grid scale for 0.25 s, then settles to the
        // grid scale over 0.1 s before the loading indicator is hidden.
        TweenScale.Begin(PopupContainer, 0.1f, Vector3.one * GameManager.instance.getGridScaleY).method = UITweener.Method.EaseOut;
        yield return new WaitForSeconds(0.1f);
        LoadingPanel.instance.Hide();
    }

    #region Click
    public void NoButton () {
        SoundManager.SFX.Play(SoundManager.SFX.Cancel);
        Close();
        GoogleAnalyticsV4.instance.LogEvent("PaymentOffer", "No", "PaymentOfferNo", 1);
    }

    public void YesButton () {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        Close();
        PlayerPrefs.SetInt("PopupOfferSaw", 2);

        string type = "gcoin";
        string id = GameManager.instance.UserObj.Offer.DB[type][GameManager.instance.UserObj.Offer.Step]["id"].AsString;
        string product_id = GameManager.instance.UserObj.Offer.DB[type][GameManager.instance.UserObj.Offer.Step]["product_id"].AsString;
        InAppPurchaseManager.instance.Purchase(type, id, product_id);
        GoogleAnalyticsV4.instance.LogEvent("PaymentOffer", "Yes", "PaymentOfferYes", 1);
    }    

    void Close () {
        // Input is blocked for the whole 0.35 s close animation and released just before the
        // panel's object is destroyed.
        LoadingPanel.instance.Block(true);
        TweenScale.Begin(PopupContainer, 0.1f, Vector3.one * GameManager.instance.getGridScaleY * 1.10f).method = UITweener.Method.EaseOut;  
        Utils.DoNextSecs(0.10f, () => {
            TweenScale.Begin(PopupContainer, 0.25f, Vector3.zero).method = UITweener.Method.EaseOut;
            Utils.DoNextSecs(0.25f, () => {  
                LoadingPanel.instance.Block(false);
                Destroy(gameObject);
            });
        });
    }

    #endregion
}
