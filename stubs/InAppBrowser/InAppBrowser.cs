// Stand-in for the InAppBrowser plug-in's static API: a native browser window opened over the game.
// Here it keeps whether it is open and at which address, and logs each call; no page is fetched.
// A page opened finishes loading on the next frame, reported through InAppBrowserBridge: the
// wallet's payment page (an address with a product_id) ends as a payment the player cancelled,
// in the mgame:// form that the SDK reads; no page ever reports a login or a paid payment.
using UnityEngine;

public static class InAppBrowser
{
	public class DisplayOptions
	{
		public string pageTitle;
		public bool displayURLAsPageTitle = true;
	}

	private static bool isOpen;
	private static string openURL;
	private static string loadedURL;

	public static void OpenURL(string URL, DisplayOptions displayOptions)
	{
		isOpen = true;
		openURL = URL;
		int product = URL.IndexOf("product_id=");
		loadedURL = product < 0 ? URL : "mgame://payment||cancelled||" + URL.Substring(product + 11).Split('&')[0];
		Debug.Log("InAppBrowser.OpenURL: " + URL + " (" + (displayOptions.displayURLAsPageTitle ? URL : displayOptions.pageTitle) + ")");
	}

	/// The address of the page that has finished loading since the last call, or null.
	internal static string TakeLoadedURL()
	{
		string url = isOpen ? loadedURL : null;
		loadedURL = null;
		return url;
	}

	public static void CloseBrowser()
	{
		if (isOpen)
		{
			Debug.Log("InAppBrowser.CloseBrowser: " + openURL);
		}
		isOpen = false;
		openURL = null;
	}

	public static void ExecuteJS(string JSCommand)
	{
		Debug.Log("InAppBrowser.ExecuteJS: " + JSCommand + (isOpen ? string.Empty : " (no browser open)"));
	}

	public static void ClearCache()
	{
		Debug.Log("InAppBrowser.ClearCache");
	}
}
