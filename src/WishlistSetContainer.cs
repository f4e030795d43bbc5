/*
 * Edits the player's wishlist on a working copy. OnEnable copies the user's list and builds one
 * WishlistRow per gift. Done writes the copy back to the user, marks the receive screen's wishlist
 * dirty, navigates back, and sends the IDs to the server as strings. The server callback redraws
 * the receive screen and hides the loading panel.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class WishlistSetContainer : MonoBehaviour
{
    public RecieveGiftContainer recieveGiftContainer;

    public UIScrollView ScrollView;
    public UIGrid Grid;

    [HideInInspector]
    public List<int> Wishlist = new List<int>();

    private void OnEnable()
    {
        // Works on a copy, so the user's list changes only when Done runs.
        Wishlist = new List<int>(GameManager.instance.UserObj.WishList);
        Utils.LoadAsync("Main/Friend/WishlistRow", delegate(GameObject wishlistRowPrototype)
        {
            Utils.ClearGrid(Grid);
            foreach (string key in GameManager.instance.FreeGiftData.ByID.Keys)
            {
                GameObject obj = (GameObject)Instantiate(wishlistRowPrototype);
                WishlistRow script = obj.GetComponent<WishlistRow>();
                script.wishlistSetContainer = this;
                script.SetInfo(GameManager.instance.FreeGiftData.ByID[key]);
                Grid.AddChild(obj.transform);
            }
        });
    }

    public void Done()
    {
        recieveGiftContainer.WishlistChanged = true;
        GameManager.instance.UserObj.WishList = new List<int>(Wishlist);
        FriendPanel.instance.ShowChildByName("RecieveGiftContainer", "backword");

        JSONArray idData = new JSONArray();
        foreach (int data in Wishlist)
        {
            idData.Add(data.ToString());
        }

        LoadingPanel.instance.ShowSmall();
        RequestHelper.sendRequest(ConfigUrl.friend_set_wishlist, delegate(JSONNode data)
        {
            SendRequestFriendSetWishlist();

            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("WishlistSet");
            }
            GoogleAnalyticsV4.instance.LogEvent("Friend", "Wishlist", "WishlistSet", 1);
        }, new JSONClass { {"json", idData.ToString() } });
    }

    private void SendRequestFriendSetWishlist()
    {
        // Calls OnEnable directly; since Done set WishlistChanged, the wishlist slots redraw with
        // the saved list.
        recieveGiftContainer.OnEnable();
        LoadingPanel.instance.Hide();
    }
}
