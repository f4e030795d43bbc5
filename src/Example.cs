/*
 * A sample screen that drives a static login-and-purchase SDK and copies its state into UI texts.
 * Start fills the user fields when a session already exists. Login, Purchase and Logout check
 * isLoggedIn first, and otherwise only write a message to txtResult. OnLogin and OnPayment receive
 * results and refresh the labels and avatar.
 */
using UnityEngine;
using UnityEngine.UI;

public class Example : MonoBehaviour {

	public Text txtUserID;
	public Text txtName;
	public Text txtToken;
	public Image imgAvatar;
	public Text txtResult;

	// Use this for initialization
	void Start () {
		if(SelneTixSDK.isLoggedIn()) {
			txtUserID.text = SelneTixSDK.mGameID;
			txtName.text = SelneTixSDK.mGameName;
			txtToken.text = SelneTixSDK.mGameToken;
			SelneTixSDK.LoadAvatar(SelneTixSDK.mGameID, imgAvatar, false);
		}
	}
	
	// Login Button Code
	public void Login()
	{
		if(SelneTixSDK.isLoggedIn()) {
			txtResult.text = "Already logged in!";
		} else {
			SelneTixSDK.Login();
			// This only reports that the request began; "Login success!" is written solely by
			// OnLogin.
			txtResult.text = "Login started!";
		}
	}
	
	// Login Return Code
	public void OnLogin(string UserID, string Name, string Token) {
		txtUserID.text = UserID;
		txtName.text = Name;
		txtToken.text = Token;
		SelneTixSDK.LoadAvatar(UserID, imgAvatar, false);
		txtResult.text = "Login success!";
	}
	
	// Purchase Button Code
	public void Purchase()
	{
		if(SelneTixSDK.isLoggedIn())
		{
			// A fixed product id, passed as a string; OnPayment reports whatever id it receives.
			string ProductID = "3400";
			SelneTixSDK.Purchase(ProductID);
			txtResult.text = "Purchase started!";
		}
		else
		{
			txtResult.text = "Please log in first!";
		}
		
	}
	
	// Purchase Return Code
	public void OnPayment(string Status, string ProductID) {
		txtResult.text = "Purchase Return: "+Status+" for ProductID: "+ProductID;
	}
	
	// Logout Button Code
	public void Logout()
	{
		if(SelneTixSDK.isLoggedIn())
		{
			// Clear UI
			txtUserID.text = string.Empty;
			txtName.text = string.Empty;
			txtToken.text = string.Empty;
			// Clear SDK
			SelneTixSDK.Logout();
			txtResult.text = "Logout success!";
		}
		else
		{
			txtResult.text = "Please log in first!";
		}
	}
}
