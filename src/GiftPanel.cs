/*
 * Gift box panel kept as a static instance. It lists each of the user's gifts as a row loaded from
 * a prefab, and it can claim every gift or delete the expired ones through a gift_get request.
 * Rows add themselves to ExpiredCount while they are built, and that count decides whether the
 * remove-all button shows. Both bulk actions share one completion handler, which drops accepted
 * ids from user data, hides their rows and reports failures.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GiftPanel : MonoBehaviour
{	
	public static GiftPanel instance;
	public GameObject Container;
	public UIScrollView ScrollView;
	public UIGrid Grid;	
	public GameObject RemoveAllButton;
	public String NavText{ get { return Localization.Get ("gift_box"); } }
	/// <summary>
	/// Reset to zero before the rows are built; each expired GiftRow adds one during SetInfo.
	/// </summary>
	[HideInInspector] public int ExpiredCount;

	void Awake ()
	{
		instance = this;
	}

	public void Show ()
	{
		Utils.Show (this.Container);
		Navigation.instance.GoTo(Navigation.GamePage.Gift);
		Navigation.instance.ShowOver(ScrollView.GetComponent<UIPanel>().depth);
		Navigation.instance.setLabel();
		// Rows are built in the load callback, so ExpiredCount and the button state are valid only
		// after it runs. Each row is named with its gift id so later code can find it with
		// FindChild.
		Utils.LoadAsync ("Main/Gift/GiftRow", delegate(GameObject giftRowPrototype) {
			Utils.ClearGrid (Grid);
			ExpiredCount = 0;
			foreach (int id in GameManager.instance.UserObj.Gifts.ByID.Keys) {
				GameObject gift = GameObject.Instantiate (giftRowPrototype) as GameObject;
				gift.name = id.ToString ();
				gift.GetComponent<GiftRow> ().SetInfo (GameManager.instance.UserObj.Gifts.ByID [id]);
				Grid.AddChild (gift.transform);
			}
			RemoveAllButton.SetActive (ExpiredCount > 0);
		});
		// The screen is logged only while the NewUserFirstTime pref is 0 or unset; the open event
		// is logged on every Show.
		if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("GiftOpen");
		}
		GoogleAnalyticsV4.instance.LogEvent("Gift","Open","GiftOpen",1);
	}

	public void Hide ()
	{

		if (Navigation.instance.Current == Navigation.GamePage.Gift) {
			Navigation.instance.Hide();
		}

		Utils.Hide (this.Container);
	}

	public void RecieveAll ()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		JSONArray gift_ids = new JSONArray ();
		foreach (int id in GameManager.instance.UserObj.Gifts.ByID.Keys) {
			gift_ids.Add (id.ToString ());
		}
		// With no gifts, no request is sent and no loading overlay opens.
		if (gift_ids.Count > 0) {			
			LoadingPanel.instance.ShowSmall();
			RequestHelper.sendRequest (ConfigUrl.gift_get, delegate(JSONNode data) {
				Utils.Hide (RemoveAllButton);
				SendRequestGiftGetCompleted (data, true);
				GoogleAnalyticsV4.instance.LogEvent("Gift","ReceiveAll","GiftReceiveAll",1);
			}, new JSONClass { 
				{
					"a_id",
					gift_ids.ToString ()
				}
			});

		}
	}

	public void RemoveAll ()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		JSONArray gift_ids = new JSONArray ();
		foreach (int id in GameManager.instance.UserObj.Gifts.ByID.Keys) { 
			// Expiry is read from each row's isExpired flag, so the grid must hold a row named
			// after every id in ByID.
			if (Grid.transform.FindChild (id.ToString ()).GetComponent<GiftRow> ().isExpired) {
				gift_ids.Add (id.ToString ());
			}
		}
		if (gift_ids.Count > 0) {	
			LoadingPanel.instance.ShowSmall();
			RequestHelper.sendRequest (ConfigUrl.gift_get, delegate(JSONNode data) {
				Utils.Hide (RemoveAllButton);
				SendRequestGiftGetCompleted (data, false);
				GoogleAnalyticsV4.instance.LogEvent("Gift","RemoveAll","GiftRemoveAll",1);
			}, new JSONClass { 
				{
					"a_id",
					gift_ids.ToString ()
				}
			});
		}
	}

	/// <summary>
	/// isShowReason chooses how failures are reported: true shows one box for each distinct reason,
	/// false shows one box for each failed id, with that id.
	/// </summary>
	private void SendRequestGiftGetCompleted (JSONNode data, bool isShowReason)
	{
		List<string> reasons = new List<string> ();
		JSONArray success = data ["a_success"].AsArray;
		JSONArray fail = data ["a_fail"].AsArray;
		if (success != null) {
			for (int i = 0; i < success.Count; i++) {
				GameManager.instance.UserObj.Gifts.ByID.Remove (success [i].AsInt);
				// Rows are hidden rather than destroyed, and the Reposition below closes the gaps
				// they leave.
				Utils.Hide (Grid.transform.FindChild (success [i]).gameObject);
			}
		}
		if (fail != null) {
			for (int i = 0; i < fail.Count; i++) {
				if (isShowReason) {
					if (!reasons.Contains (fail [i] ["reason"].AsString)) {
						reasons.Add (fail [i] ["reason"].AsString);
						MessageBoxPanel.instance.Show (Localization.Get ("error_cannot_get_gift"), fail [i] ["reason"].AsString);
					}

				} else {
					MessageBoxPanel.instance.Show (Localization.Get ("error_get_gift_id_var_fail", fail [i] ["id"].AsInt.ToString ()), (string)fail [i] ["reason"]);
				}
			}
		} 
		if (!isShowReason) {
			Utils.Hide (RemoveAllButton);
		}
		Grid.Reposition ();
		if (HomePanel.instance) {
			HomePanel.instance.UpdateNotification ();
		}
		// Closes the overlay opened by either bulk action.
		LoadingPanel.instance.Hide();
	}


	void OnDestroy ()
	{
		instance = null;
	}

}
