// Stand-in for the OneSignal push-notification plug-in: Init logs the app id; no notification
// ever arrives here.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate)
	{
		Debug.Log("OneSignal.Init: " + appId);
	}
}
