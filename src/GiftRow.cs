/*
 * One gift row. It shows the reward, the sender and the expiry, and sends a single-id gift_get
 * request that claims the gift or, once it has expired, deletes it. SetInfo must run first,
 * because Recieve reads the stored gift. On success the row removes the gift from user data, hides
 * itself and lays out the panel's grid again.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class GiftRow : MonoBehaviour {

    public GameObject ImageZeny;
    public UI2DSprite Image2DSprite;
    public UISprite ImageBorder;
    public UILabel NameLabel;
    public UILabel FromLabel;
	public GameObject ExpiredLabel;
    public UILabel ExpireLabel;
    public UIButton Button;
	public UILabel ButtonLabel;
	[HideInInspector] public bool isExpired;

	Gifts.Gift GiftData;

	public void SetInfo(Gifts.Gift data)
	{
        GiftData = data;

		data.Reward.SetInfo(NameLabel, ImageZeny.GetComponent<UISprite>(), Image2DSprite);
        FromLabel.text = Localization.Get("gift_for") + " " + data.From;
		ButtonLabel.text = Localization.Get("receive");

        // Gifts without an expiry show no expiry text. An expired gift gets a red delete button
        // and adds one to the panel's ExpiredCount, so GiftPanel.instance must exist at that
        // point.
        if (data.Expired.HasValue)
        {
		// Seconds left from now; zero or less counts as expired.
		double leftSecond = data.Expired.Value.Subtract (Utils.DateTimeNow ()).TotalSeconds;	
		if (leftSecond > 0) {
			ExpireLabel.text = Localization.Get ("expired_in") + " " + Utils.timeToLongString (leftSecond);
		} else { 
			Utils.Show(ExpiredLabel);
			ExpireLabel.text = Localization.Get("already_expired");
			Button.normalSprite = "button_130x80_red";
			Button.pressedSprite = "button_130x80_red_down";
			ButtonLabel.text = Localization.Get ("delete");
			isExpired = true;
			GiftPanel.instance.ExpiredCount++;
		}
	} else {
			ExpireLabel.text = string.Empty;
         }

    }

	public void Recieve()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		// Expiry is detected by comparing the label with the localized "already_expired" text that
		// SetInfo wrote. Expired gifts skip the checks below and go straight to deletion.
		if (ExpireLabel.text != Localization.Get("already_expired")) { 
		switch (GiftData.Reward.Type) {
		case GlobalEnum.RewardType.INVENTORY:
			ItemData itemData = GameManager.instance.ItemData.get (GiftData.Reward.ID.Value);
			// An item reward is refused here when the item has a per-user limit above 0 and the
			// user already holds that many. A unit reward is refused when the unit box is over
			// capacity.
			if (itemData.UserLimit > 0 && GameManager.instance.UserObj.OItem.CountByID (itemData.ID) >= itemData.UserLimit) {
				MessageBoxPanel.instance.Show (Localization.Get ("error_cannot_receive_item"), 
					Localization.Get ("gift_fail_item_var_over_user_limit", itemData.Name)); 
				return;
			}
			break;
		case GlobalEnum.RewardType.UNIT:
			if (GameManager.instance.UserObj.OUnit.OverCap) {
				OverCapPanel.instance.Show (OverCapPanel.Type.UNIT);
				return;
			}
			break;
		}
			GoogleAnalyticsV4.instance.LogEvent("Gift","Receive","GiftReceive",1);
		} else {
			GoogleAnalyticsV4.instance.LogEvent("Gift","Remove","GiftRemove",1);
		}
	// a_id is JSON array text holding one id, for example "[42]".
	LoadingPanel.instance.ShowSmall ();
		RequestHelper.sendRequest (ConfigUrl.gift_get, delegate(JSONNode data) {
			SendRequestGiftGetCompleted (data);
		}, new JSONClass {	{ "a_id",
				"[" + GiftData.ID + "]"
			}
		});
	}

	private void SendRequestGiftGetCompleted (JSONNode data)
	{
		JSONArray success = data ["a_success"].AsArray;
		JSONArray fail = data ["a_fail"].AsArray;
		// Only the first success entry and the first failure entry are checked, matching the
		// single id that was sent.
		if (success != null && success[0] != null && success [0].AsInt == GiftData.ID) {				
			GameManager.instance.UserObj.Gifts.ByID.Remove (GiftData.ID);
			Utils.Hide (this.gameObject);
			Utils.DoNextFrame (delegate() {
				RepositionGrid ();
			});
		}
		if (fail != null && fail[0] != null) {	
			MessageBoxPanel.instance.Show ((string)fail [0] ["reason"]);
		}
		HomePanel.instance.UpdateNotification ();
		LoadingPanel.instance.Hide();
	}

	void RepositionGrid ()
	{
		GiftPanel.instance.Grid.Reposition ();
		// The scroll reset is deferred through DoNextFrame with 10, after the grid has been
		// repositioned.
		Utils.DoNextFrame (10, delegate() {
			GiftPanel.instance.ScrollView.ResetPosition ();
		});
    }
}
