/*
 * Lets the player pick a free gift from a centering carousel and send it to friends. RenderGift
 * lays out the gift columns starting at the currently selected gift ID, followed by the lower IDs.
 * KeyMapper records each ID's child index. Two frames later the centering callbacks and a looping
 * wrap are attached. Centering updates CurrentSelectedGiftID, and when centering finishes the
 * friend rows are refiltered. Prev, Next and the checkbox toggle all funnel into the same state.
 */
using System.Collections.Generic;
using UnityEngine;

public class SendGiftSelectFriend : MonoBehaviour 
{
    public UIScrollView GiftScrollView;
    public UIGrid GiftGrid;
    public UIScrollView FriendScrollView;
    public UIGrid FriendGrid;
    public UIButton ButtonLeft;
    public BoxCollider ButtonLeftCollider;
    public UIButton ButtonRight;
    public BoxCollider ButtonRightCollider;

    /// <summary>
    /// One filter state shared by every gift column's checkbox.
    /// </summary>
    private bool OnlyFriendsWhoWantThis = false;
    private List<GameObject> aCheckbox = new List<GameObject>();
    /// <summary>
    /// Maps a gift ID to its child index in GiftGrid, used by Prev and Next to find the column to
    /// center.
    /// </summary>
    private Dictionary<int, int> KeyMapper = new Dictionary<int, int>();

    private void OnEnable()
    {
        RenderGift();
    }

    private void RenderGift()
    {
        // Cleared because every enable rebuilds the grid, and Dictionary.Add would throw on a
        // repeated ID.
        KeyMapper.Clear();
        aCheckbox.Clear();
        int GridKey = 0;

        Utils.LoadAsync("Main/Friend/FreeGiftColumn", delegate(GameObject freeGiftColumnPrototype)
        {
            Utils.ClearGrid(GiftGrid);
            foreach (string key in GameManager.instance.FreeGiftData.ByID.Keys)
            {
                FreeGiftData data = GameManager.instance.FreeGiftData.ByID[key];
                // First pass takes IDs at or above the current one, and the second pass takes the
                // rest, e.g. IDs 1 to 5 with current 3 give the order 3, 4, 5, 1, 2 and map 3 to 0
                // and 1 to 3.
                if (data.ID >= FriendPanel.instance.CurrentSelectedGiftID)
                {
                    KeyMapper.Add(data.ID, GridKey++);

                    GameObject obj = (GameObject)Instantiate(freeGiftColumnPrototype);
                    FreeGiftColumn script = obj.GetComponent<FreeGiftColumn>();
                    script.SetInfo(data);
                    // Every column's checkbox calls OnlyFriendsWhoWantThisSet on this component by
                    // method name.
                    script.OnCheckboxClick.onClick = new EventDelegate(this, "OnlyFriendsWhoWantThisSet");
                    script.Checkbox.SetActive(OnlyFriendsWhoWantThis);
                    aCheckbox.Add(script.Checkbox);
                    GiftGrid.AddChild(obj.transform);
                }
            }

            foreach (string key in GameManager.instance.FreeGiftData.ByID.Keys)
            {
                FreeGiftData data = GameManager.instance.FreeGiftData.ByID[key];
                if (data.ID < FriendPanel.instance.CurrentSelectedGiftID)
                {
                    KeyMapper.Add(data.ID, GridKey++);

                    GameObject obj = (GameObject)Instantiate(freeGiftColumnPrototype);
                    FreeGiftColumn script = obj.GetComponent<FreeGiftColumn>();
                    script.SetInfo(data);
                    script.OnCheckboxClick.onClick = new EventDelegate(this, "OnlyFriendsWhoWantThisSet");
                    script.Checkbox.SetActive(OnlyFriendsWhoWantThis);
                    aCheckbox.Add(script.Checkbox);
                    GiftGrid.AddChild(obj.transform);
                }
            }

            // Centering and wrapping are attached two frames after the columns are added.
            Utils.DoNextFrame(2, RenderGiftAfter2Frames);
        });

        // Friend rows load independently of the gift columns, with one row per friend key.
        Utils.LoadAsync("Main/Friend/FriendFreeGiftSelectRow", delegate(GameObject friendFreeGiftSelectRowPrototype)
        {
            Utils.ClearGrid(FriendGrid);
            foreach (string key in GameManager.instance.UserObj.OFriend.Friends.Keys)
            {
                Friend.Accepted data = GameManager.instance.UserObj.OFriend.GetFriend(key);

                GameObject newObj = (GameObject)Instantiate(friendFreeGiftSelectRowPrototype);
                FriendFreeGiftSelectRow script = newObj.GetComponent<FriendFreeGiftSelectRow>();

                script.SetInfo(data);
                FriendGrid.AddChild(newObj.transform);
            }
        });
    }

    private void RenderGiftAfter2Frames()
    {
        GiftScrollView.centerOnChild = GiftGrid.GetComponent<UICenterOnChild>();
        GiftScrollView.centerOnChild.onCenter = OnCenter;
        GiftScrollView.centerOnChild.onFinished = OnFinished;

        // Adds looping with 640-unit items; OnDisable removes it so a later enable does not stack
        // a second one.
        UIWrapContent wrapContent = GiftGrid.gameObject.AddComponent<UIWrapContent>();
        wrapContent.itemSize = 640;
        wrapContent.cullContent = false;
    }

    public void OnCenter(GameObject centeredObject)
    {
        FriendPanel.instance.CurrentSelectedGiftID = centeredObject.GetComponent<FreeGiftColumn>().GiftData.ID;
    }

    public void OnFinished()
    {
        RenderFriend();
    }

    public void Prev()
    {
        // Wrapping treats gift IDs as running from 1 to ByID.Count; a missing ID would make the
        // KeyMapper lookup throw.
        if (FriendPanel.instance.CurrentSelectedGiftID == 1)
        {
            FriendPanel.instance.CurrentSelectedGiftID = GameManager.instance.FreeGiftData.ByID.Count;
        }
        else
        {
            FriendPanel.instance.CurrentSelectedGiftID--;
        }
        GiftScrollView.centerOnChild.CenterOn(GiftGrid.transform.GetChild(KeyMapper[FriendPanel.instance.CurrentSelectedGiftID]));
    }

    public void Next()
    {
        if (FriendPanel.instance.CurrentSelectedGiftID == GameManager.instance.FreeGiftData.ByID.Count)
        {
            FriendPanel.instance.CurrentSelectedGiftID = 1;
        }
        else
        {
            FriendPanel.instance.CurrentSelectedGiftID++;
        }
        GiftScrollView.centerOnChild.CenterOn(GiftGrid.transform.GetChild(KeyMapper[FriendPanel.instance.CurrentSelectedGiftID]));
    }

    /// <summary>
    /// With the filter on, each row stays active only if its friend's WishList holds the selected
    /// gift ID, and the grid is repositioned. With it off, every row is shown. Either way the grid
    /// is shown and repositioned again one frame later.
    /// </summary>
    private void RenderFriend()
    {
        if (OnlyFriendsWhoWantThis)
        {
            Transform parent = FriendGrid.transform;
            int childCount = parent.childCount;
            for (int i = 0; i < childCount; i++)
            {
                FriendFreeGiftSelectRow script = parent.GetChild(i).GetComponent<FriendFreeGiftSelectRow>();
                bool show = false;
                foreach (int wish in script.FriendData.WishList)
                {
                    if (wish == FriendPanel.instance.CurrentSelectedGiftID)
                    {
                        show = true;
                        break;
                    }
                }

                script.gameObject.SetActive(show);
            }
            FriendGrid.Reposition();
        }
        else
        {
            Transform parent = FriendGrid.transform;
            int childCount = parent.childCount;
            for (int i = 0; i < childCount; i++)
            {
                 Utils.Show(parent.GetChild(i).gameObject);
            }
        }
        Utils.DoNextFrame(() =>
        {
            RenderFriendAfter1Frame();
        });
    }

    public void OnlyFriendsWhoWantThisSet()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Select);
        OnlyFriendsWhoWantThis = !OnlyFriendsWhoWantThis;
        foreach (GameObject checkbox in aCheckbox)
        {
            checkbox.SetActive(OnlyFriendsWhoWantThis);
        }
        // Refilters at once instead of waiting for the next centering to finish.
        RenderFriend();
    }

    private void RenderFriendAfter1Frame()
    {
        Utils.Show(FriendGrid.gameObject);
        FriendGrid.Reposition();
    }

    /// <summary>
    /// Calls Send on each row returned by the grid.
    /// </summary>
    public void SendAll()
    {
        List<Transform> children = FriendGrid.GetChildList();
        foreach (Transform child in children)
        {
            child.GetComponent<FriendFreeGiftSelectRow>().Send();
        }
    }

    private void OnDisable()
    {
        Destroy(GiftGrid.gameObject.GetComponent<UIWrapContent>());   
    }
}
