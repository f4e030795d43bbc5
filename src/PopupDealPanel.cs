/*
 * Shows the deal popup. Enabling it brings up the small loader, loads the deal image and, when the
 * game data flags a discount, a second image laid over part of it, then pops the popup in and
 * hides the loader. Yes stores a preference, closes, starts the purchase and logs the choice; No
 * plays the cancel sound, closes and logs. Closing shrinks the popup away and destroys this whole
 * object.
 */
using UnityEngine;
using System.Collections;

public class PopupDealPanel : MonoBehaviour {

  public GameObject PopupContainer;
  public UI2DSprite Image;

  void OnEnable() {
    LoadingPanel.instance.ShowSmall();
    StartCoroutine(Render());
  }

  private IEnumerator Render () {
    var request = Resources.LoadAsync<Sprite>("Offer/deal");
    ResourceRequest request_crop = null;
    // Both loads are started before either is awaited, so they run together; request_crop stays
    // null without a discount and is read only in that same case.
    if (GameManager.instance.GameData.DealDiscount) {
        request_crop = Resources.LoadAsync<Sprite>("Offer/deal_crop");
        yield return request_crop;
    }
    yield return request;
    
    Image.sprite2D = request.asset as Sprite;

    if (GameManager.instance.GameData.DealDiscount) {
      Transform CropContainer = new GameObject("Discount").transform;
      CropContainer.parent = Image.transform;
      CropContainer.localScale = Vector3.one;
      UI2DSprite DiscountSprite = CropContainer.gameObject.AddComponent<UI2DSprite>();
      DiscountSprite.sprite2D = request_crop.asset as Sprite;
      DiscountSprite.depth = Image.depth + 1;
      // The overlay is anchored to the image, with right and bottom edges flush and left and top
      // at fixed fractions, so it scales with the image.
      DiscountSprite.SetAnchor(Image.transform);
      DiscountSprite.leftAnchor.Set(0.375862f, 0f);
      DiscountSprite.rightAnchor.Set(1f, 0f);
      DiscountSprite.topAnchor.Set(0.1969697f, 0f);
      DiscountSprite.bottomAnchor.Set(0f, 0f);
    }
    // Overshoots to 1.1 times the grid scale in 0.25 s, then settles to it in 0.1 s.
    TweenScale.Begin(PopupContainer, 0.25f, Vector3.one * GameManager.instance.getGridScaleY * 1.1f).method = UITweener.Method.EaseOut;
    yield return new WaitForSeconds(0.25f);
    TweenScale.Begin(PopupContainer, 0.1f, Vector3.one * GameManager.instance.getGridScaleY).method = UITweener.Method.EaseOut;
    yield return new WaitForSeconds(0.1f);
    LoadingPanel.instance.Hide();
  }

  public void NoButton() {
    SoundManager.SFX.Play(SoundManager.SFX.Cancel);
    Close();
    GoogleAnalyticsV4.instance.LogEvent("PaymentOfferDeal", "No", "PaymentOfferDealNo", 1);
  }
  public void YesButton() {
    PlayerPrefs.SetInt("PopupDealSaw", 2);
    SoundManager.SFX.Play(SoundManager.SFX.OK);
    Close();
    InAppPurchaseManager.instance.Purchase("gcoin", "67", "3422");
    GoogleAnalyticsV4.instance.LogEvent("PaymentOfferDeal", "Yes", "PaymentOfferDealYes", 1);
  }

  /// <summary>
  /// Input stays blocked for the 0.35 s shrink, then this popup is destroyed.
  /// </summary>
  private void Close() {
    LoadingPanel.instance.Block(true);
    TweenScale.Begin(PopupContainer, 0.1f, Vector3.one * GameManager.instance.getGridScaleY * 1.1f).method = UITweener.Method.EaseOut;
    Utils.DoNextSecs(0.1f, () => {
      TweenScale.Begin(PopupContainer, 0.25f, Vector3.zero).method = UITweener.Method.EaseOut;
      Utils.DoNextSecs(0.25f, () => {
        LoadingPanel.instance.Block(false);
        Destroy(gameObject);
      });
    });
  }

}
