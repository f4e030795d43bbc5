using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SelneTixSDK : MonoBehaviour {
	//Login
	public LoginCallback onLoginDone = new LoginCallback();
	public string LoginURL;
	//Purchase
	public PurchaseCallback onPurchaseDone = new PurchaseCallback();
	public string PurchaseURL;
	/// <summary>
	/// Set in Awake; the static Login, Purchase and LoadAvatar reach instance members through it.
	/// </summary>
	private static SelneTixSDK mGame;
	public static string mGameID;
	public static string mGameName;
	public static string mGameToken;
	/// <summary>
	/// One cached sprite shared by all LoadAvatar calls; only Reload true fetches it again.
	/// </summary>
	public static Sprite mGameAvatar;

	private string DeviceID;
	private string IP;


	//#####
	//Unity
	//#####

	void Start() {
		DeviceID = SystemInfo.deviceUniqueIdentifier;
		IP = Network.player.ipAddress;	
		//IAPSetup
		var browser = FindObjectOfType<InAppBrowserBridge>();
		// Needs an InAppBrowserBridge in the scene, or browser is null and this line throws.
		Debug.Log ("Bridge: " + browser.GetType ().ToString ());
		browser.onJSCallback.AddListener(_OnMessageFromJS);
		browser.onBrowserFinishedLoading.AddListener(_OnURLLoaded);
		//SelneTix SDK
		_LoadData ();
	}
	void Awake() {
		mGame = this;
	}
	 
	//##############
	//Static Methods
	//##############

	public static bool isLoggedIn() {
		//Load data first
		if (_LoadData ()) {
			// _LoadData returns true on every path, so the result rests only on the stored ID, and
			// GetString gives an empty string for a missing key.
			return mGameID != string.Empty;	
		}
		return false;
	}

	public static void Login() {
		string URL = ConfigUrl.SelneTixLogin+"?device_id="+mGame.DeviceID+"&ip="+mGame.IP;
		mGame._OpenInAppBrowser (URL, "SelneTix Login");
	}

	public static void Logout() {
		mGameID = string.Empty;
		mGameName = string.Empty;
		mGameToken = string.Empty;
		//Remove key
		PlayerPrefs.DeleteKey ("mGameID");
		PlayerPrefs.DeleteKey ("mGameName");
		PlayerPrefs.DeleteKey ("mGameToken");
		PlayerPrefs.Save ();
	}

	public static void Purchase(string ProductID) {
		//Check is logged in yet
		if (mGameToken == string.Empty) {
			Debug.Log ("Please login first before purchase!");
			return;
		}
		string URL = ConfigUrl.SelneTixPayment+"?device_id="+mGame.DeviceID+"&product_id="+ProductID+"&access_token="+mGameToken;
		mGame._OpenInAppBrowser (URL, "gCoin Wallet");
	}


	private void LoginDone(string UserID, string Name, string Token) {
		//Save data
		mGameID = UserID;
		mGameName = Name;
		mGameToken = Token;
		_SaveData ();
		//Call Login Panel
		LoginPanel.instance.OnLogin (UserID, Name, Token);

		onLoginDone.Invoke (UserID, Name, Token);
	}
	private void PurchaseDone(string Status, string ProductID) {
		//Pass to IAP Manager
		InAppPurchaseManager.instance.OnGcoinPurchaseCompleted (Status, ProductID);

		onPurchaseDone.Invoke (Status, ProductID);
	}

	public static void LoadAvatar(string UserID, Image Img, bool Reload=false) {
		mGame.StartCoroutine (_LoadAvatar (UserID, Img, Reload));
	}
	/// <summary>
	/// Without Reload, any cached sprite is reused for whatever UserID is asked, with no request
	/// made.
	/// </summary>
	static IEnumerator _LoadAvatar(string UserID, Image Img, bool Reload) {
		if (!Reload) {
			//check is already loaded
			if (mGameAvatar != null) {
				Img.sprite = mGameAvatar;
				yield return true;
				yield break;
			}
		}
		string url = "https://api.gameaccounts.example/account/avatar?user_id="+UserID;
		WWW www = new WWW (url);
		yield return www;		
		//Get Texture
		mGameAvatar = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0,0));
		Img.sprite = mGameAvatar;
	}

	private void _OpenInAppBrowser(string URL, string Title) {
		Debug.Log ("_OpenInAppBrowser");
		//Open in webview
		var options = new InAppBrowser.DisplayOptions ();
		options.displayURLAsPageTitle = false;
		options.pageTitle = Title;
		InAppBrowser.ClearCache ();
		InAppBrowser.OpenURL (URL, options);
	}
		
	private void _OnMessageFromJS(string jsMessage) {
		if(jsMessage.Equals("ping")) {
			Debug.Log("Ping message received!");
			InAppBrowser.ExecuteJS("alert('hi');");
		}
	}
	private void _OnURLLoaded(string URL) {
		Debug.Log ("OnURLLoaded received!");
		if (URL.Contains ("mgame://")) {
			URL = URL.Replace ("mgame://", string.Empty);
			string[] Chunk = URL.Split (new string[]{ "||" }, System.StringSplitOptions.RemoveEmptyEntries);
			if (Chunk [0] == "login") {
				InAppBrowser.CloseBrowser();
				//mgame://login||id||display_name||access_token
				LoginDone (Chunk [1], Chunk [2], Chunk [3]);
			} else if(Chunk[0] == "payment") {
				InAppBrowser.CloseBrowser();
				PurchaseDone (Chunk[1], Chunk[2]);
			}
			Debug.Log ("URL type:" + Chunk [0]);
		}
		Debug.Log ("End of OnURLLoaded");
	}
	private void _SaveData() {
		//Set data
		PlayerPrefs.SetString ("mGameID", mGameID);
		PlayerPrefs.SetString ("mGameName", mGameName);
		PlayerPrefs.SetString ("mGameToken", mGameToken);
		PlayerPrefs.Save ();
	}
	/// <summary>
	/// Static so isLoggedIn can call it; each call overwrites the in-memory fields with the stored
	/// values.
	/// </summary>
	private static bool _LoadData() {
		mGameID = PlayerPrefs.GetString ("mGameID");
		mGameName = PlayerPrefs.GetString ("mGameName");
		mGameToken = PlayerPrefs.GetString ("mGameToken");
		return true;
	}

	private void _GetgCoinBalance() {
		
	}


	//Callbacks
	[System.Serializable]
	public class LoginCallback : UnityEvent<string,string,string> {}
	/// <summary>
	/// Serializable so the events show in the Inspector and listeners can be bound there.
	/// </summary>
	[System.Serializable]
	public class PurchaseCallback : UnityEvent<string,string> {}
}
