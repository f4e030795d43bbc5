/*
 * Review prompt that asks the player to rate the app, then claims a review reward and opens the
 * platform's store page, or logs a close and removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class ReviewPanel : MonoBehaviour {
	public UILabel ContentLabel;

	void OnEnable()
	{
		// The key depends on platform, so ConfigGame.deviceType "ios" reads "review_content_ios".
		ContentLabel.text = Localization.Get("review_content_" + ConfigGame.deviceType);
	}

	public void RateNow()
	{
		// The flag is stored before the request starts, so it stays set even if the reward
		// callback never runs.
		PlayerPrefs.SetInt("reviewAppComplete", 1);
		LoadingPanel.instance.ShowSmall ();
		// Analytics, hiding the loader, opening the store page and destroying the panel all wait
		// for the reward response; a device type other than ios or android opens no page.
		RequestHelper.sendRequest(ConfigUrl.GetReviewReward, (data) => {
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
			{
				GoogleAnalyticsV4.instance.LogScreen("ReviewClick");	
			}
			GoogleAnalyticsV4.instance.LogEvent("Review", "Click", "ReviewClick", 1);
			LoadingPanel.instance.Hide ();
			switch(ConfigGame.deviceType) {
				case "ios": Application.OpenURL("https://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=YOUR_APP_STORE_ID");break;
				case "android": Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_PLAY_STORE_PACKAGE_ID&hl=en");break;
			}
			Destroy(this.gameObject);
		});
	}

	public void Hide()
	{
		// The screen log is sent only while NewUserFirstTime is still unset (0); the event is
		// logged in every case.
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
		{
			GoogleAnalyticsV4.instance.LogScreen("ReviewClose");	
		}
		GoogleAnalyticsV4.instance.LogEvent("Review", "Close", "ReviewClose", 1);
		Destroy (this.gameObject);
	}
}
