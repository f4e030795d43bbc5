// Stand-in for the Google Analytics plug-in for Unity (GoogleAnalyticsV4): logs each screen, event
// and user id it is given through Debug.Log. The instance exists without a scene object.
using UnityEngine;

public class GoogleAnalyticsV4
{
	private static GoogleAnalyticsV4 _instance;

	public static GoogleAnalyticsV4 instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GoogleAnalyticsV4();
			}
			return _instance;
		}
	}

	public void LogScreen(string title)
	{
		Debug.Log("GA screen: " + title);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("GA event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
	}

	public void SetUserIDOverride(string userID)
	{
		Debug.Log("GA user id: " + userID);
	}
}
