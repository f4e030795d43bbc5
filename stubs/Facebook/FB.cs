// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): a sign-in service that is never
// logged in. Init completes at once; a login answers cancelled with no token; an app request
// answers with an error, as no user is logged in.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			Debug.Log("FB.Init: initialised, not logged in");
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log("FB.LogInWithReadPermissions: " + string.Join(",", permissions ?? new string[0]) + " -> cancelled");
			if (callback != null)
			{
				callback(new LoginResult());
			}
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
			int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Debug.Log("FB.AppRequest: not logged in");
			if (callback != null)
			{
				callback(new AppRequestResult());
			}
		}

		private class LoginResult : ILoginResult
		{
			public bool Cancelled { get { return true; } }
			public string Error { get { return null; } }
			public AccessToken AccessToken { get { return null; } }
		}

		private class AppRequestResult : IAppRequestResult
		{
			public bool Cancelled { get { return false; } }
			public string Error { get { return "Not logged in"; } }
		}
	}
}
