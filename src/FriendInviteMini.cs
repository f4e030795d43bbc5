/*
 * Shows one Facebook friend's name and picture as a checkable tile in the invite list. Its
 * selection is kept in inviteFriendContainer.selectedKeys under the key given to Render.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class FriendInviteMini : MonoBehaviour {
	
	#region UnityEditor assign variable
	public UITexture Image;
	public UILabel NameLabel;
	public GameObject Check;
	#endregion
	
	[HideInInspector] public bool isCheck = false;
	[HideInInspector] public string ID;
	private int Key;

	public void Render(JSONClass data, int key)
	{
		ID = data["id"].AsString;
		NameLabel.text = data["name"].AsString;
		StartCoroutine(LoadImage(data["picture"]["data"]["url"].AsString));
		
		Key = key;
		// The checked state is read back from selectedKeys, so a re-rendered tile keeps its
		// selection.
		isCheck = FriendPanel.instance.inviteFriendContainer.selectedKeys.Contains(key);
		Check.SetActive(isCheck);
	}
	
	void OnClick()
	{
		// Unchecking is always allowed, but checking needs fewer than 50 selected keys. With 50
		// already selected, a tap on an unchecked tile does nothing.
		if(isCheck || FriendPanel.instance.inviteFriendContainer.selectedKeys.Count < 50)
		{
			isCheck = !isCheck;
			Check.SetActive(isCheck);
			if(isCheck)
			{
				FriendPanel.instance.inviteFriendContainer.selectedKeys.Add(Key);
			}
			else
			{
				FriendPanel.instance.inviteFriendContainer.selectedKeys.Remove(Key);
			}
			FriendPanel.instance.inviteFriendContainer.UpdateSelectedFriends();
		}
	}
	
	IEnumerator LoadImage(string url)
	{
		WWW www = new WWW(url);       
		yield return www;
		// A failed download leaves the texture unchanged and reports the error to the server.
		if(string.IsNullOrEmpty(www.error))
		{
			Image.mainTexture = www.texture;
		}
		else 
		{   
			Utils.SendErrorToServer("Cannot load image error: " + www.error);
		}
	}
}
