// Stand-in for the InAppBrowser plug-in's static API: a native browser window opened over the game.
// Here it keeps whether it is open and at which address, and logs each call; no page is fetched,
// so no page ever finishes loading or calls back through InAppBrowserBridge.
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

	public static void OpenURL(string URL, DisplayOptions displayOptions)
	{
		isOpen = true;
		openURL = URL;
		Debug.Log("InAppBrowser.OpenURL: " + URL + " (" + (displayOptions.displayURLAsPageTitle ? URL : displayOptions.pageTitle) + ")");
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
