// Stand-in for the InAppBrowser plug-in's InAppBrowserBridge: the scene object through which the
// native browser reports back (JS messages, finished page loads). Each frame it reports the page
// that the stand-in browser has finished loading, if any; no JS message is ever sent.
using UnityEngine;
using UnityEngine.Events;

public class InAppBrowserBridge : MonoBehaviour
{
	[System.Serializable]
	public class BrowserJSCallback : UnityEvent<string> {}

	[System.Serializable]
	public class BrowserFinishedLoadingCallback : UnityEvent<string> {}

	public BrowserJSCallback onJSCallback = new BrowserJSCallback();
	public BrowserFinishedLoadingCallback onBrowserFinishedLoading = new BrowserFinishedLoadingCallback();

	void Update()
	{
		string url = InAppBrowser.TakeLoadedURL();
		if (url != null) onBrowserFinishedLoading.Invoke(url);
	}
}
