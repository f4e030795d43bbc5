/*
 * Runs the friend section: one container of named sub-pages switched with slide or fade
 * animations, plus a navigation title derived from the current page. Show resets to the menu page.
 * ShowChild moves to another page and maps its name to a FriendState, which NavText turns into a
 * localized label. The panel holds gift selections in GiftSent and GiftRecieve, and Hide submits
 * them to the server, sends first and receives second, before hiding the container.
 * FriendListChanged and FriendRequestChanged mark those lists dirty and redraw them only when
 * visible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class FriendPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this panel wakes and after it is
    /// destroyed.
    /// </summary>
    public static FriendPanel instance;

    public MenuScrollView menuScrollView;

    /// <summary>
    /// Written only by SetState and read by NavText.
    /// </summary>
    [HideInInspector]
    public FriendState CurrentState;

    public GameObject Container;

    public FriendList friendList;
    public FriendRequest friendRequest;
    public SendGiftSelectFriend sendGiftSelectFriend;
    public RecieveGiftContainer recieveGiftContainer;
    public InviteFriendContainer inviteFriendContainer;

    public enum FriendState
    {
        MENU,
        FRIEND_LIST,
        FRIEND_REQUEST,
        ADD_FRIEND,

        RECIEVE_GIFT,
        WISHLIST_SET,
        SEND_GIFT_SELECT_ITEM,
        SEND_GIFT_SELECT_FRIEND,

        INVITE_FRIEND,

        MESSAGE
    }

    /// <summary>
    /// Sub-page objects looked up by name through FindChild; Show hides all of them before showing
    /// MenuContainer.
    /// </summary>
    public GameObject[] Children;
    /// <summary>
    /// The page now on screen. Forward and backward transitions update it only in their completion
    /// callbacks, so until then it still points to the previous page.
    /// </summary>
    GameObject CurrentPageGameObject;
    [HideInInspector]
    public int CurrentSelectedGiftID = -1;
    /// <summary>
    /// Sent as the json field by Hide when it has any entries, then replaced with an empty object
    /// in the response callback.
    /// </summary>
    [HideInInspector]
    public JSONClass GiftSent = new JSONClass();
    [HideInInspector]
    public JSONArray GiftRecieve = new JSONArray();

    /// <summary>
    /// Returns an empty string for any state without a case; every FriendState value has one.
    /// </summary>
    public string NavText
    {
        get
        {
            string text = string.Empty;
            switch (CurrentState)
            {
                case FriendState.MENU:
                    text = Localization.Get("menu");
                    break;

                case FriendState.FRIEND_LIST:
                    text = Localization.Get("friend_list");
                    break;

                case FriendState.FRIEND_REQUEST:
                    text = Localization.Get("friend_request");
                    break;

                case FriendState.ADD_FRIEND:
                    text = Localization.Get("add_friends");
                    break;

                case FriendState.SEND_GIFT_SELECT_ITEM:
                    text = Localization.Get("select_item");
                    break;

                case FriendState.SEND_GIFT_SELECT_FRIEND:
                    text = Localization.Get("select_friends");
                    break;

                case FriendState.RECIEVE_GIFT:
                    text = Localization.Get("recieve_gifts");
                    break;

                case FriendState.WISHLIST_SET:
                    text = Localization.Get("set_wishlist");
                    break;

                case FriendState.INVITE_FRIEND:
                    text = Localization.Get("invite_friends");
                    break;

                case FriendState.MESSAGE:
                    text = Localization.Get("messages");
                    break;

            }
            return text;
        }
    }

    /// <summary>
    /// Maps a container name to a state and logs a page-view event. Any unmatched name, such as
    /// "Menu", falls to MENU, which also refreshes the menu bar notifications and redraws the menu
    /// scroll view.
    /// </summary>
    void SetState(string Name)
    {
        switch (Name)
        {
            case "FriendListContainer":
                this.CurrentState = FriendState.FRIEND_LIST;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "FriendList", 1);
                break;

            case "FriendRequestContainer":
                this.CurrentState = FriendState.FRIEND_REQUEST;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "FriendRequest", 1);
                break;

            case "AddFriendContainer":
                this.CurrentState = FriendState.ADD_FRIEND;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "FriendAdd", 1);
                break;

            case "SendGiftSelectItemContainer":
                this.CurrentState = FriendState.SEND_GIFT_SELECT_ITEM;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "FriendSendGift", 1);
                break;

            case "SendGiftSelectFriendContainer":
                this.CurrentState = FriendState.SEND_GIFT_SELECT_FRIEND;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "FriendSendGiftSelectFriend", 1);
                break;

            case "RecieveGiftContainer":
                this.CurrentState = FriendState.RECIEVE_GIFT;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "FriendReceiveGift", 1);
                break;

            case "WishlistSetContainer":
                this.CurrentState = FriendState.WISHLIST_SET;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "Wishlist", 1);
                break;

            case "InviteFriendContainer":
                this.CurrentState = FriendState.INVITE_FRIEND;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "InviteFriend", 1);
                break;

            case "MessageContainer":
                this.CurrentState = FriendState.MESSAGE;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "FriendMessage", 1);
                break;

            default:
                MenuBarController.instance.UpdateNotification();
                this.menuScrollView.Render();
                this.CurrentState = FriendState.MENU;
                GoogleAnalyticsV4.instance.LogEvent("Friend", "MainPage", "Menu", 1);
                break;
        }
    }

    /// <summary>
    /// Linear search by exact name; returns null when nothing matches.
    /// </summary>
    GameObject FindChild(string Name)
    {
        foreach (GameObject entry in Children)
        {
            if (entry.name == Name)
            {
                return entry;
            }
        }

        return null;
    }

    void Awake()
    {
        instance = this;
    }


    public void Show()
    {
        Utils.Show(Container);

        Navigation.instance.Current = Navigation.GamePage.Friend;

        // "Menu" matches no case in SetState, so this takes the default MENU branch.
        SetState("Menu");
        Navigation.instance.setLabel();

        PageController.instance.AnimateMainPage(this.gameObject, delegate()
        {
            AnimateMainPageCompleted();
        });

        // Hides every sub-page, then shows the menu page at the origin, re-evaluating the anchors
        // on its first grandchild widget once it is visible.
        Utils.Hide(Children);
        CurrentPageGameObject = FindChild("MenuContainer");
        Utils.Show(CurrentPageGameObject);
        CurrentPageGameObject.transform.GetChild(0).GetChild(0).GetComponent<UIWidget>().ResetAndUpdateAnchors();
        CurrentPageGameObject.transform.localPosition = Vector3.zero;

        PageController.instance.PageLoadCompleted();

        SoundManager.BGM.Play(SoundManager.BGM.Menu, true);
    }

    void AnimateMainPageCompleted()
    {
        MenuBarController.instance.Show();

        // Runs after the main-page animation, so other main panels are hidden only once this one
        // has animated in.
        GameManager.instance.HideAllMainPanel("friend");
    }

    public void ShowChildByName(string Name, string Direction)
    {
        GameObject container = FindChild(Name);
        ShowChild(container, Direction);
    }

    public void ShowChild(GameObject container, string Direction)
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu, false);

        // The three listed spellings slide back and hide the old page when done. Every other
        // value, including null, slides forward, except between the two gift pages.
        switch (Direction)
        {
            case "BACKWORD":
            case "Backword":
            case "backword":
                PageController.instance.AnimateSubPageBackword(CurrentPageGameObject, container, delegate() {}, delegate() {
                    AnimateSubPageBackwordCompleted(container);
                });
                
                break;

            default:
                // Receive-gift and send-gift-select-item swap by crossfade. The new page starts
                // transparent at the origin and the old page fades to 0 over AnimationTime. After
                // that delay, TweenAlphaCompleted hides the old page and fades the new one in.
                if (CurrentPageGameObject.name == "RecieveGiftContainer" && container.name == "SendGiftSelectItemContainer"
                 || CurrentPageGameObject.name == "SendGiftSelectItemContainer" && container.name == "RecieveGiftContainer")
                {
                    // transition between recieve gift and send gift
                    container.GetComponent<UIWidget>().alpha = 0.0f;
                    container.transform.localPosition = Vector3.zero;
                    Utils.Show(container);

                    TweenAlpha ta = TweenAlpha.Begin(CurrentPageGameObject, PageController.instance.AnimationTime, 0.0f);
                    ta.method = UITweener.Method.EaseOut;

                    Utils.DoNextSecs(PageController.instance.AnimationTime, delegate()
                    {
                        TweenAlphaCompleted(container);
                    });
                }
                else
                {
                    PageController.instance.AnimateSubPageForword(CurrentPageGameObject, container, delegate() {}, delegate() {
                        SetCurrentPageGameObject(container);
                    });
                }
                break;
        }

        // State and title change at once, before the transition callbacks run.
        SetState(container.name);

        Navigation.instance.setLabel();
    }

    void AnimateSubPageBackwordCompleted(GameObject container)
    {
        Utils.Hide(CurrentPageGameObject);
        SetCurrentPageGameObject(container);
    }

    void TweenAlphaCompleted(GameObject container)
    {
        // Alpha is reset to 1 before hiding, so the page is opaque the next time it is shown.
        CurrentPageGameObject.GetComponent<UIWidget>().alpha = 1.0f;
        Utils.Hide(CurrentPageGameObject);

        TweenAlpha ta = TweenAlpha.Begin(container, PageController.instance.AnimationTime, 1f);

        SetCurrentPageGameObject(container);
    }

    void SetCurrentPageGameObject(GameObject container)
    {
        CurrentPageGameObject = container;
    }

    public void FriendListChanged()
    {
        friendList.Changed = true;
        // Redraws now only when the list is active; otherwise the Changed flag makes its OnEnable
        // rebuild it on the next show.
        if (friendList.gameObject.activeSelf && friendList.gameObject.activeInHierarchy)
        {
            friendList.Render();
        }
    }

    public void FriendRequestChanged()
    {
        friendRequest.Changed = true;
        if (friendRequest.gameObject.activeSelf && friendRequest.gameObject.activeInHierarchy)
        {
            friendRequest.Render();
        }
    }

    public void Hide()
    {
        StartCoroutine(_hide());
    }

    /// <summary>
    /// Each batch is sent only when non-empty, and the loop waits until its callback sets wait back
    /// to false. So receives go out only after sends are answered, and the panel hides last.
    /// </summary>
    IEnumerator _hide()
    {
        bool wait = false;

        if (GiftSent.Count > 0)
        {
            wait = true;

            RequestHelper.sendRequest(ConfigUrl.friend_send_gift, delegate(JSONNode data)
            {
                wait = SendRequestFriendSendGiftCompleted();

                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("FriendSendGift");
                }
                GoogleAnalyticsV4.instance.LogEvent("Friend", "SendGift", "FriendSendGift", 1);
            },
            new JSONClass
		    { { "json", GiftSent.ToString() } });
        }

        while (wait)
        {
            yield return null;
        }

        if (GiftRecieve.Count > 0)
        {
            wait = true;

            RequestHelper.sendRequest(ConfigUrl.friend_recieve_gift, delegate(JSONNode data)
            {
                wait = SendRequestFriendReceiveGiftCompleted();

                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("FriendReceiveGift");
                }
                GoogleAnalyticsV4.instance.LogEvent("Friend", "ReceiveGift", "FriendReceiveGift", 1);
            },
            new JSONClass
		    { { "json", GiftRecieve.ToString() } });
        }

        while (wait)
        {
            yield return null;
        }

        this.gameObject.GetComponent<UIPanel>().alpha = 0.0f;
        Utils.Hide(Container);
    }

    /// <summary>
    /// Clears sent gifts so a later Hide does not send them again, and returns false to end the
    /// wait loop in _hide.
    /// </summary>
    bool SendRequestFriendSendGiftCompleted()
    {
        GiftSent = new JSONClass();
        return false;
    }

    bool SendRequestFriendReceiveGiftCompleted()
    {
        GiftRecieve = new JSONArray();
        return false;
    }


    void OnDestroy()
    {
        instance = null;

        // Releases assets no longer referenced once the panel is gone.
        Resources.UnloadUnusedAssets();
    }
}
