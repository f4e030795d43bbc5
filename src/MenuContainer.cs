/*
 * Refreshes the menu's badges and optional rows each time it is enabled, using the user's new-item
 * counts, a saved login type and a game setting, then lays out the grid again.
 */
using UnityEngine;

public class MenuContainer : MonoBehaviour {

    public UIScrollView ScrollView;
    public UIGrid Grid;
    public GameObject RedeemCodeRow;

    public GameObject PlayerInfoNotificationIcon;
    public GameObject GalleryNotificationIcon;
    public GameObject KomaNotificationIcon;

    

    public void OnEnable()
    {
        // The player info badge shows for any login type other than mgame, including when none is
        // saved.
        PlayerInfoNotificationIcon.SetActive(PlayerPrefs.GetString("LoginType") != "mgame");
        

        if (GameManager.instance.UserObj.CGNew.Count + GameManager.instance.UserObj.EventCGNew.Count > 0)
            Utils.Show(GalleryNotificationIcon);
        else
            Utils.Hide(GalleryNotificationIcon);

        if (GameManager.instance.UserObj.KomaNew.Count + GameManager.instance.UserObj.EventKomaNew.Count > 0)
            Utils.Show(KomaNotificationIcon);
        else
            Utils.Hide(KomaNotificationIcon);

        RedeemCodeRow.SetActive(GameManager.instance.GameData.RedeemCodeEnable);

        // Laid out after the redeem row's state has been set.
        Grid.Reposition();
    }
}
