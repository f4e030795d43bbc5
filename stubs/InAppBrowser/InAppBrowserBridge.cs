// Stand-in for the InAppBrowser plug-in's InAppBrowserBridge: the scene object through which the
// native browser reports back (JS messages, finished page loads). The stand-in browser loads no
// pages, so these events are only listened to.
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
}
