/*
 * Fills the partner selection grid when the panel starts. Render loads the guest, friend and NPC
 * row prefabs, clears the grid, then adds NPC partners for the current quest, event or special
 * event. If any of those NPCs is forced, the list stops there. Otherwise it goes on to add friends
 * who can help and random guests who are not already friends. The loading panel is hidden on both
 * paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PartnerSelectController : MonoBehaviour {
	public UIScrollView scrollView;
	public UIGrid grid;

	private GameObject GuestPrototype;
	private GameObject FriendPrototype;

	// Use this for initialization
	void Start () {
		StartCoroutine (Render ());
	}

	IEnumerator Render () {

		// All three loads are started before any is awaited, so they run in parallel, and each
		// yield then waits only for whatever is left.
		ResourceRequest requestGuest = Resources.LoadAsync<GameObject>("Main/Partner/Guest");
		ResourceRequest requestFriend = Resources.LoadAsync<GameObject>("Main/Partner/Friend");
		ResourceRequest requestNPC = Resources.LoadAsync<GameObject>("Main/Partner/NPC");

		yield return requestGuest;
		yield return requestFriend;
		yield return requestNPC;

		// The NPC prefab is not stored; it is passed straight to RenderNPC, which is the only
		// place it is used.
		GuestPrototype = requestGuest.asset as GameObject;
		FriendPrototype = requestFriend.asset as GameObject;

		// Clearing first stops rows from an earlier render from staying in the grid.
		Utils.ClearGrid (grid);

		switch(PreparePanel.instance.EnterType){
		case PreparePanel.DungeonType.QUEST:
			// A true result means a forced NPC, so friends and guests are skipped. The loading
			// panel must still be hidden before the early exit.
			if(RenderNPC(GameManager.instance.DungeonData.get(GameManager.instance.UserObj.CurrentDungeonID).NPC, requestNPC.asset as GameObject)){
				LoadingPanel.instance.Hide();
				yield break;
			}
			break;
		case PreparePanel.DungeonType.EVENT:
			if(RenderNPC(VortexPanel.instance.vortexQuestContainer.NPC, requestNPC.asset as GameObject)){
				LoadingPanel.instance.Hide();
				yield break;
			}
			break;
		case PreparePanel.DungeonType.EVENT_SP:
			if(RenderNPC(VortexPanel.instance.vortexQuestContainer.SpecialEvent.NPC, requestNPC.asset as GameObject)){
				LoadingPanel.instance.Hide();
				yield break;
			}
			break;
		// Any other entry type shows no NPC rows and goes straight to friends and guests.
		default:
			break;
		}
		
		foreach(string k in GameManager.instance.UserObj.OFriend.Friends.Keys){
			if(GameManager.instance.UserObj.OFriend.Friends[k].CanHelp){
				RenderFriend(GameManager.instance.UserObj.OFriend.Friends[k]);
			}
		}

		for(int i=0;i<GameManager.instance.UserObj.OFriend.Randoms.Count;i++){
			// Friends are keyed by the string form of the ID, so a random player already listed as
			// a friend is not shown a second time as a guest.
			if(!GameManager.instance.UserObj.OFriend.Friends.ContainsKey(GameManager.instance.UserObj.OFriend.Randoms[i].ID.ToString())){
				RenderGuest(GameManager.instance.UserObj.OFriend.Randoms[i]);
			}
		}
		
		LoadingPanel.instance.Hide();
	}

	/// <summary>
	/// Every NPC is rendered whether or not it is forced; the flag only decides what Render does
	/// afterwards. An empty array adds nothing and returns false.
	/// </summary>
	private bool RenderNPC(DungeonData.NPCPartner[] NPC, GameObject NPCPrototype){
		bool ForceNPC = false;
		
		if(NPC.Length>0){
			for (int i=0;i<NPC.Length;i++) {
				GameObject obj = GameObject.Instantiate(NPCPrototype) as GameObject;
				grid.AddChild(obj.transform);
				// The scale is reset after parenting so the row shows at unit scale inside the
				// grid.
				obj.transform.localScale = Vector3.one;
				
				obj.GetComponent<NPCBar>().SetInfo(NPC[i],i);
				if(NPC[i].ForceNPC){
					ForceNPC = true;
				}
			}
		}
		return ForceNPC;
	}

	private void RenderGuest(Friend.Guest data){
		GameObject obj = (GameObject)GameObject.Instantiate(GuestPrototype);
		grid.AddChild(obj.transform);
		obj.transform.localScale = Vector3.one;
		// Lets drags that start on this row scroll the list.
		obj.AddComponent<UIDragScrollView>().scrollView = scrollView;
		
		obj.GetComponent<GuestBar>().SetInfo(data);
	}

	private void RenderFriend(Friend.Accepted data){
		GameObject obj = (GameObject)GameObject.Instantiate(FriendPrototype);
		grid.AddChild(obj.transform);
		obj.transform.localScale = Vector3.one;
		obj.AddComponent<UIDragScrollView>().scrollView = scrollView;
		
		FriendBar bar = obj.GetComponent<FriendBar>();
		bar.SetInfo(data);
	}
}
