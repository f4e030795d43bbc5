/*
 * One selectable gift in the wishlist editor. It shows either the money image or the gift's item
 * icon, and a tick marks whether the gift's ID is in the container's working Wishlist.
 * wishlistSetContainer must be assigned before SetInfo, because TickSet reads it.
 */
using UnityEngine;
using SimpleJSON;

public class WishlistRow : MonoBehaviour 
{
    public GameObject ImageZeny;
    public UI2DSprite Image2DSprite;
    public UILabel NameLabel;
    public GameObject Tick;

    [HideInInspector]
    public WishlistSetContainer wishlistSetContainer;

    private FreeGiftData GiftData;

    public void SetInfo(FreeGiftData data)
    {
        GiftData = data;

        NameLabel.text = data.Name;
        TickSet();

        if (GiftData.Data["type"].AsString == "money")
        {
            Utils.Show(ImageZeny);
            Utils.Hide(Image2DSprite.gameObject);
        }
        else 
        {
            Utils.Hide(ImageZeny);
            Utils.Show(Image2DSprite.gameObject);
            Image2DSprite.sprite2D = IconManager.instance.Get(new Item(0, GiftData.Data["id"].AsInt, GiftData.Data["count"].AsInt).Codename, "item");
        }
    }

    public void TickSet()
    {
        if (wishlistSetContainer.Wishlist.Contains(GiftData.ID))
        {
            Utils.Show(Tick);
        }
        else
        {
            Utils.Hide(Tick);
        }
    }

    /// <summary>
    /// Toggles the gift in the working list, which is limited to three IDs; a fourth pick only
    /// shows an error and leaves the list unchanged.
    /// </summary>
    public void Select()
    {
        if (wishlistSetContainer.Wishlist.Contains(GiftData.ID))
        {
            wishlistSetContainer.Wishlist.Remove(GiftData.ID);
        }
        else if (wishlistSetContainer.Wishlist.Count >= 3)
        {
            MessageBoxPanel.instance.Show(Localization.Get("error_cannot_select_more_than_var", "3"));
        }
        else
        {
            wishlistSetContainer.Wishlist.Add(GiftData.ID);
        }

        TickSet();
    }
}
