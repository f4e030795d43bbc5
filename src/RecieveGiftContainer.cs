/*
 * Shows the player's three wishlist slots and a grid of received gifts. Each part is rebuilt on
 * enable only while its dirty flag is set. RecieveAll collects every listed gift at once. Other
 * screens set the flags to force a redraw, and WishlistSetContainer calls OnEnable directly after
 * saving.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class RecieveGiftContainer : MonoBehaviour
{
    public GameObject WishlistSetContainer;
    public UI2DSprite[] Wishlist2DSprites;
    public UISprite[] WishlistSprites;

    public UIScrollView ScrollView;
    public UIGrid Grid;

    /// <summary>
    /// Dirty flags: true forces the next OnEnable to rebuild that part, which then clears it.
    /// </summary>
    [HideInInspector] public bool WishlistChanged = true;
    [HideInInspector] public bool RecieveChanged = true;

    public void OnEnable()
    {
        if (WishlistChanged)
        {
            // Money gifts show the plain sprite, and any other gift shows its item icon built from
            // the gift's id and count.
            for (int i = 0; i < GameManager.instance.UserObj.WishList.Count; i++)
            {
                FreeGiftData giftData = GameManager.instance.FreeGiftData.get(GameManager.instance.UserObj.WishList[i]);
                if (giftData.Data["type"].AsString == "money")
                {
                    Wishlist2DSprites[i].sprite2D = null;
                    Wishlist2DSprites[i].enabled = false;
                    WishlistSprites[i].enabled = true;
                }
                else
                {
                    Wishlist2DSprites[i].enabled = true;
                    WishlistSprites[i].enabled = false;
                    Wishlist2DSprites[i].sprite2D = IconManager.instance.Get(new Item(0, giftData.Data["id"].AsInt, giftData.Data["count"].AsInt).Codename, "item");
                }
            }
            // Blanks the unused slots up to three, e.g. one wish clears slots 1 and 2. This
            // assumes both sprite arrays hold at least three entries.
            for (int i = GameManager.instance.UserObj.WishList.Count; i < 3; i++)
            {
                Wishlist2DSprites[i].sprite2D = null;
                Wishlist2DSprites[i].enabled = false;
                WishlistSprites[i].enabled = false;
            }
            WishlistChanged = false;
        }

        if (RecieveChanged)
        {
            Utils.LoadAsync("Main/Friend/FreeGiftRecieveRow", delegate(GameObject FreeGiftRecieveRowPrototype)
            {
                Utils.ClearGrid(Grid);
                foreach (Friend.Gift gift in GameManager.instance.UserObj.OFriend.Gifts)
                {
                    // Gifts are listed only when their sender is still in the Friends list.
                    if (GameManager.instance.UserObj.OFriend.Friends.ContainsKey(gift.SenderID.ToString()))
                    {
                        GameObject obj = (GameObject)Instantiate(FreeGiftRecieveRowPrototype);
                        // The row is named by gift ID, and RecieveAll reads that name back.
                        obj.name = gift.ID;
                        FreeGiftRecieveRow script = obj.GetComponent<FreeGiftRecieveRow>();
                        script.recieveGiftContainer = this;
                        script.SetInfo(gift);
                        Grid.AddChild(obj.transform);
                    }
                }
                RecieveChanged = false;
            });            
        }
    }

    /// <summary>
    /// Queues each row's gift ID in FriendPanel's GiftRecieve and hides the row, then clears the
    /// local gift list and refreshes both notification displays.
    /// </summary>
    public void RecieveAll()
    {
        List<Transform> children = Grid.GetChildList();
        foreach (Transform child in children)
        {
            FriendPanel.instance.GiftRecieve.Add(child.name);
            Utils.Hide(child.gameObject);
        }
        GameManager.instance.UserObj.OFriend.Gifts.Clear();

        MenuBarController.instance.UpdateNotification();
        FriendPanel.instance.menuScrollView.Render();
    }

    public void WishlistSet()
    {
        FriendPanel.instance.ShowChild(WishlistSetContainer, "forword");
    }
}
