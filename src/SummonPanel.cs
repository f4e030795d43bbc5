/*
 * Runs the summon screen: a horizontally scrolling grid of pages named HonorContainer,
 * RareContainer, SRContainer and SSRContainer, with action buttons for whichever page is centered.
 * Show starts the _show coroutine, which removes the SR and SSR pages when the user holds none of
 * items 267 and 268, indexes the remaining pages by name and wires the scroll view's centering
 * callbacks. OnCenter updates the title, description and notice as soon as a page is centered, and
 * OnFinished shows that page's buttons once snapping ends. Each Summon method checks the unit cap
 * and the cost, then sends a request; most reply callbacks refresh the button badges through
 * RenderButton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class SummonPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so other code can reach the panel only while it
    /// exists.
    /// </summary>
    public static SummonPanel instance;

    public GameObject Container;
    public UISprite Title;
    public UILabel Description;
    public GameObject NoticeContainer;
    public UILabel NoticeLabel;
    /// <summary>
    /// When non-empty, RenderSSRMessage scrolls this text across the notice on the rare, SR and SSR
    /// pages; null or empty hides the notice.
    /// </summary>
    public string SummonSSRMessage;
    public GameObject HonorPointContainer;
    public UILabel HonorPointLabel;

    public UIScrollView ScrollView;
    public Transform Grid;
    public UI2DSprite RareSummonBackground;
    public UI2DSprite SRSummonBackground;
    public UI2DSprite SSRSummonBackground;

    public UIButton ButtonLeft;
    public UIButton ButtonRight;
    public GameObject ButtonHonorX1;
    public GameObject ButtonHonorX10;
    public GameObject ButtonRareX1;
    public GameObject ButtonRareX10;
    public GameObject ButtonSRX1;
    public GameObject ButtonSSRX1;

    [HideInInspector]
    public string NavText;

    GameObject CurrentPage;
    /// <summary>
    /// Position of the centered page among Grid's children. OnCenter sets it from PageIndex, and
    /// Prev and Next wrap it.
    /// </summary>
    int CurrentPageIndex;
    /// <summary>
    /// Maps each page's name to its child index. It is rebuilt in _show after pages are removed, so
    /// the indexes match the children that remain.
    /// </summary>
    Dictionary<string, int> PageIndex = new Dictionary<string, int>();
    /// <summary>
    /// Once true, OnFinished no longer shows the tutorial cursor and hides it on every later call.
    /// </summary>
    bool NextButtonCursorIsShown;

    public GameObject NextButtonCursor;

    void Awake()
    {
        instance = this;

        NavText = Localization.Get("summon");

        // The VIP table is indexed by the user's VIP level. A positive free count picks numbered
        // sprites: with 2, the button uses "summon_button_rarex10_2" and
        // "summon_button_rarex10_2_down". At zero or below, the button keeps its scene sprites.
        int VIPLevel = GameManager.instance.UserObj.VIPLevel;
        int FreeCount = GameManager.instance.GameData.VIP[VIPLevel]["summon_many_free_unit"].AsInt;
        if (FreeCount > 0)
        {
            UIButton button = ButtonRareX10.GetComponent<UIButton>();
            button.normalSprite = "summon_button_rarex10_" + FreeCount;
            button.pressedSprite = "summon_button_rarex10_" + FreeCount + "_down";
        }
    }

    void Start()
    {
        // The rare x1 button's children are set from the ticket count first. The rare, SR and SSR
        // buttons then stay hidden until OnFinished picks the buttons for the centered page.
        RenderRareButton();

        Utils.Hide(ButtonRareX1, ButtonRareX10, ButtonSRX1, ButtonSSRX1);

        // Removes any tween left on the label, so the notice stays still until RenderSSRMessage
        // adds a fresh one.
        if (NoticeLabel.GetComponent<TweenPosition>() != null)
            Destroy(NoticeLabel.GetComponent<TweenPosition>());
    }

    public void Show()
    {
        MenuBarController.instance.Show();

        Navigation.instance.Current = Navigation.GamePage.Summon;
        Navigation.instance.setLabel();

        SoundManager.BGM.Play(SoundManager.BGM.Menu, true);

        // Page setup runs as a coroutine because Unity's Destroy takes effect only at the end of
        // the frame, and the frames it waits are needed before the grid is counted.
        StartCoroutine(_show());
    }

    IEnumerator _show()
    {
        // With no item 268, the SSR page is removed; otherwise its background sprite is loaded and
        // assigned when the callback runs.
        if (GameManager.instance.UserObj.OItem.CountByID(268) <= 0)
            Destroy(Grid.FindChild("SSRContainer").gameObject);
        else
        {
            GetComponent<ImageHelper>().Load("summon/summon_ssr.unity3d", "summon_ssr", delegate(Dictionary<string, Sprite> Sprites)
            {
                SSRSummonBackground.sprite2D = Sprites["summon_ssr"];
            });
        }

        if (GameManager.instance.UserObj.OItem.CountByID(267) <= 0)
            Destroy(Grid.FindChild("SRContainer").gameObject);
        else
        {
            GetComponent<ImageHelper>().Load("summon/summon_sr.unity3d", "summon_sr", delegate(Dictionary<string, Sprite> Sprites)
            {
                SRSummonBackground.sprite2D = Sprites["summon_sr"];
            });
        }
        // Waits one frame so the destroyed pages have left Grid before its children are counted.
        yield return null;

        // Cleared first because Dictionary.Add throws on a duplicate key if the index is ever
        // built a second time.
        PageIndex.Clear();
        // Children are indexed in their current order: if only Honor and Rare remain, they get
        // indexes 0 and 1.
        for (int i = 0; i < Grid.childCount; i++)
            PageIndex.Add(Grid.GetChild(i).gameObject.name, i);

        // Repositioning closes the gaps left by removed pages, and the scroll view resets to the
        // start of the new layout.
        Grid.GetComponent<UIGrid>().Reposition();
        ScrollView.ResetPosition();
        // Another frame passes so the new layout is applied before centering starts.
        yield return null;

        ScrollView.centerOnChild = Grid.GetComponent<UICenterOnChild>();
        ScrollView.centerOnChild.onCenter = OnCenter;
        ScrollView.centerOnChild.onFinished = OnFinished;
        ScrollView.onDragStarted = OnDragStarted;
        // Calls the two callbacks by hand for the first page, so the title and buttons are set
        // without any drag by the user.
        OnCenter(Grid.GetChild(0).gameObject);
        OnFinished();
    }

    public void Hide()
    {
        Destroy(gameObject);
    }

    public void OnDragStarted()
    {
        // All action buttons disappear while dragging; OnFinished shows the right set again after
        // the view snaps to a page.
        Utils.Hide(ButtonHonorX1, ButtonHonorX10, ButtonRareX1, ButtonRareX10, ButtonSRX1, ButtonSSRX1);
    }

    public void OnCenter(GameObject centeredObject)
    {
        // The centered object must be a page indexed in _show; any other name throws
        // KeyNotFoundException.
        CurrentPageIndex = PageIndex[centeredObject.name];

        switch (centeredObject.name)
        {
            case "HonorContainer":
                Title.spriteName = "summon_title_honor";
                Description.text = Localization.Get("chance_to_get_useful_unit");
                Utils.Show(HonorPointContainer);
                // "D5" pads to five digits, so 42 shows as "x00042"; larger values print in full.
                HonorPointLabel.text = "x" + GameManager.instance.UserObj.HonorPoint.ToString("D5");
                Utils.Hide(NoticeContainer);
                break;

            case "RareContainer":
                Title.spriteName = "summon_title_rare";
                Description.text = Localization.Get("chance_to_get_megarare_unit");
                // The x10 price label shows the same SummonManyCost that SummonRare10 checks
                // against the user's gems.
                ButtonRareX10.transform.FindChild("PriceLabel").GetComponent<UILabel>().text = Utils.NumberFormat(GameManager.instance.GameData.Unit.SummonManyCost);
                RenderSSRMessage();
                Utils.Hide(HonorPointContainer);
                break;

            case "SRContainer":
                Title.spriteName = "summon_title_sr";
                Description.text = Localization.Get("guarantee_sr_unit");
                RenderSSRMessage();
                Utils.Hide(HonorPointContainer);
                break;

            case "SSRContainer":
                Title.spriteName = "summon_title_ssr";
                Description.text = Localization.Get("guarantee_ssr_unit");
                RenderSSRMessage();
                Utils.Hide(HonorPointContainer);
                break;
        }
    }

    void RenderSSRMessage()
    {
        // With no message, the notice is hidden and its tween removed so it stops moving.
        if (string.IsNullOrEmpty(SummonSSRMessage))
        {
            Utils.Hide(NoticeContainer);
            if (NoticeLabel.GetComponent<TweenPosition>() != null)
                Destroy(NoticeLabel.GetComponent<TweenPosition>());
        }
        else
        {
            Utils.Show(NoticeContainer);
            NoticeLabel.text = SummonSSRMessage;

            // The label's tween is reused; one is added only when the label has none.
            TweenPosition TweenPos = NoticeLabel.GetComponent<TweenPosition>();
            if (TweenPos == null)
                TweenPos = NoticeLabel.gameObject.AddComponent<TweenPosition>();
            // The label starts 500 units to the right of its parent's origin.
            TweenPos.from = new Vector3(500, 0);
            // The end point puts the text fully off to the left: 180 plus the label's right edge
            // plus half the reference container's width. With a label edge of 300 and a container
            // edge of 400, the target x is -180 - 300 - 200 = -680.
            TweenPos.to =   new Vector3(-180 - NGUIMath.CalculateRelativeWidgetBounds(NoticeLabel.transform).max.x -
                            NGUIMath.CalculateRelativeWidgetBounds(GameObject.FindGameObjectWithTag("SizeReferenceContainer").transform).max.x / 2, 0);
            // This is integer division, so a 20-character message scrolls in 3 seconds and one of
            // under six characters gets 0.
            TweenPos.duration = SummonSSRMessage.Length / 6;
            // In Loop style, each pass jumps back to the start point and scrolls again.
            TweenPos.style = UITweener.Style.Loop;
            TweenPos.PlayForward();
        }
    }

    public void OnFinished()
    {
        // Each case hides every other page's buttons and shows only the centered page's own.
        switch (ScrollView.centerOnChild.centeredObject.name)
        {
            case "HonorContainer":
                Utils.Hide(ButtonRareX1, ButtonRareX10, ButtonSRX1, ButtonSSRX1);
                Utils.Show(ButtonHonorX1, ButtonHonorX10);
                break;

            case "RareContainer":
                Utils.Hide(ButtonHonorX1, ButtonHonorX10, ButtonSRX1, ButtonSSRX1);
                Utils.Show(ButtonRareX1, ButtonRareX10);
                break;

            case "SRContainer":
                Utils.Hide(ButtonHonorX1, ButtonHonorX10, ButtonRareX1, ButtonRareX10, ButtonSSRX1);
                Utils.Show(ButtonSRX1);
                break;

            case "SSRContainer":
                Utils.Hide(ButtonHonorX1, ButtonHonorX10, ButtonRareX1, ButtonRareX10, ButtonSRX1);
                Utils.Show(ButtonSSRX1);
                break;
        }

        // The tutorial cursor is handled only when the beginner mission group holds exactly one
        // entry. If that entry is mission_beginner_10, the cursor is shown once, pointing the user
        // on, and the menu bar's summon cursor is hidden.
        if (GameManager.instance.UserObj.Mission.HasKey("beginner") &&
            GameManager.instance.UserObj.Mission["beginner"].Count == 1)
        {
            JSONClass TargetCountJson = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
            if (TargetCountJson["codename"].AsString == "mission_beginner_10" && !NextButtonCursorIsShown)
            {
                NextButtonCursorIsShown = true;
                Utils.Show(NextButtonCursor);
                Utils.Hide(MenuBarController.instance.SummonCursor);
            }
            else
            {
                Utils.Hide(NextButtonCursor);
            }
        }

        // Badges are refreshed after every snap, so counts that changed since the last visit are
        // shown again.
        RenderButton();
    }

    void RenderRareButton()
    {
        // With item 197 in stock, the gem price is swapped for the ticket icon and a count badge:
        // 3 tickets show "3". With none, the gem icon and price return.
        int ItemCount = GameManager.instance.UserObj.OItem.CountByID(197);
        if (ItemCount > 0)
        {
            Utils.Hide(ButtonRareX1.transform.FindChild("GemIcon").gameObject,
                       ButtonRareX1.transform.FindChild("PriceLabel").gameObject);
            Utils.Show(ButtonRareX1.transform.FindChild("Notification").gameObject,
                       ButtonRareX1.transform.FindChild("Label").gameObject,
                       ButtonRareX1.transform.FindChild("TicketIcon").gameObject);
            ButtonRareX1.transform.FindChild("Notification").GetComponent<UILabel>().text = ItemCount.ToString();
        }
        else
        {
            Utils.Show(ButtonRareX1.transform.FindChild("GemIcon").gameObject,
                       ButtonRareX1.transform.FindChild("PriceLabel").gameObject);
            Utils.Hide(ButtonRareX1.transform.FindChild("Notification").gameObject,
                       ButtonRareX1.transform.FindChild("Label").gameObject,
                       ButtonRareX1.transform.FindChild("TicketIcon").gameObject);
        }
    }

    void RenderButton()
    {
        // The menu bar's notification is refreshed on every call, whatever page is centered.
        MenuBarController.instance.UpdateNotification();

        // The honor page has no case here, so it gets no badge update.
        switch (ScrollView.centerOnChild.centeredObject.name)
        {
            case "RareContainer":
                RenderRareButton();
                break;
            case "SRContainer":
                // The SR badge shows the count of item 267, or is hidden at zero.
                int ItemCount = GameManager.instance.UserObj.OItem.CountByID(267);
                GameObject NotificationObj = ButtonSRX1.transform.FindChild("Notification").gameObject;
                if (ItemCount > 0)
                {
                    Utils.Show(NotificationObj);
                    NotificationObj.GetComponent<UILabel>().text = ItemCount.ToString();
                }
                else
                {
                    Utils.Hide(NotificationObj);
                }
                break;
            case "SSRContainer":
                // The SSR badge follows the same rule, using item 268.
                int ItemCount2 = GameManager.instance.UserObj.OItem.CountByID(268);
                GameObject NotificationObj2 = ButtonSSRX1.transform.FindChild("Notification").gameObject;
                if (ItemCount2 > 0)
                {
                    Utils.Show(NotificationObj2);
                    NotificationObj2.GetComponent<UILabel>().text = ItemCount2.ToString();
                }
                else
                {
                    Utils.Hide(NotificationObj2);
                }
                break;
        }
    }

    public void Prev()
    {
        // Wraps backwards: from index 0 with three pages, the view moves to index 2.
        if (--CurrentPageIndex < 0)
            CurrentPageIndex = Grid.childCount - 1;

        // CenterOn fires OnCenter, which sets CurrentPageIndex again from PageIndex.
        ScrollView.centerOnChild.CenterOn(Grid.GetChild(CurrentPageIndex));
    }

    public void Next()
    {
        // Wraps forwards: from the last page, the view moves to index 0.
        if (++CurrentPageIndex > Grid.childCount - 1)
            CurrentPageIndex = 0;

        ScrollView.centerOnChild.CenterOn(Grid.GetChild(CurrentPageIndex));

        // Any use of Next hides the tutorial cursor that OnFinished may have shown.
        Utils.Hide(NextButtonCursor);
    }

    public void SummonHonor1()
    {
        // The summon type is recorded before any check, even when the summon is then refused.
        GameManager.instance.lastSummonType = "honorx1";
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        // The unit cap is checked first, then the 100 honor-point cost, and only then is the
        // request sent.
        if (GameManager.instance.UserObj.OUnit.OverCap)
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
        else if (GameManager.instance.UserObj.HonorPoint < 100)
            MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_honor_point"));
        else
        {
            LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.summon_honor(1), delegate(JSONNode data)
            {
                SendRequestSummonHonorCompleted();

                // A NewUserFirstTime value of 0, also the default when the key is unset, is the
                // only one that logs this screen.
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                    GoogleAnalyticsV4.instance.LogScreen("SummonHonor");
            });
        }
    }

    void SendRequestSummonHonorCompleted()
    {
        // Sends the completion for cutscene 148 when a plot panel exists, or when the user has not
        // yet completed that cutscene.
        if (PlotPanel.instance != null || !GameManager.instance.UserObj.CompleteCutscene.Contains(148))
            RequestHelper.sendRequest(ConfigUrl.CompleteCutscene(148));
    }

    public void SummonHonor10()
    {
        GameManager.instance.lastSummonType = "honorx10";
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        if (GameManager.instance.UserObj.OUnit.OverCap)
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
        else if (GameManager.instance.UserObj.HonorPoint < 1000)
            MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_honor_point"));
        else
        {
            LoadingPanel.instance.ShowSmall();
            // Ten summons cost 1000 honor points. No reply callback is passed, and analytics are
            // logged right after sending, not on the reply.
            RequestHelper.sendRequest(ConfigUrl.summon_honor(10));

            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                GoogleAnalyticsV4.instance.LogScreen("SummonHonor10");
        }
    }

    public void SummonRare1()
    {
        // The menu bar's summon cursor is hidden on any tap of this button, even a refused one.
        Utils.Hide(MenuBarController.instance.SummonCursor);
        GameManager.instance.lastSummonType = "rarex1";
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        if (GameManager.instance.UserObj.OUnit.OverCap)
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
        else
        {
            // A ticket is always used when the user holds one, even with enough gems; the 50-gem
            // cost is checked only when there is no ticket.
            int ItemCount = GameManager.instance.UserObj.OItem.CountByID(197);

            if (ItemCount > 0)
            {
                LoadingPanel.instance.ShowSmall();
                RequestHelper.sendRequest(ConfigUrl.summon_rare_ticket, delegate(JSONNode data)
                {
                    RenderButton();
                    // The screen name depends on NewUserFirstTime: values 1, 2 and 0 log different
                    // names, and any other value logs nothing.
                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
                        GoogleAnalyticsV4.instance.LogScreen("SummonRareTicketNewUser1");
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
                        GoogleAnalyticsV4.instance.LogScreen("SummonRareTicketNewUser2");
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                        GoogleAnalyticsV4.instance.LogScreen("SummonRareTicket");
                });
            }
            else if (GameManager.instance.UserObj.Money.Gem < 50)
                MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_gem"));
            else
            {
                LoadingPanel.instance.ShowSmall();
                RequestHelper.sendRequest(ConfigUrl.summon_rare(1), delegate(JSONNode data)
                {
                    RenderButton();
                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
                        GoogleAnalyticsV4.instance.LogScreen("SummonRareNewUser1");
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
                        GoogleAnalyticsV4.instance.LogScreen("SummonRareNewUser2");
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                        GoogleAnalyticsV4.instance.LogScreen("SummonRare");
                });
            }
        }
    }

    public void SummonRare10()
    {
        GameManager.instance.lastSummonType = "rarex10";
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        if (GameManager.instance.UserObj.OUnit.OverCap)
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
        else if (GameManager.instance.UserObj.Money.Gem < GameManager.instance.GameData.Unit.SummonManyCost)
            MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_gem"));
        else
        {
            LoadingPanel.instance.ShowSmall();
            // No reply callback is passed here, so the badges are not refreshed by this summon.
            RequestHelper.sendRequest(ConfigUrl.summon_rare(10));

            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                GoogleAnalyticsV4.instance.LogScreen("SummonRare10");
        }
    }

    public void SummonSR()
    {
        GameManager.instance.lastSummonType = "sr";
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        if (GameManager.instance.UserObj.OUnit.OverCap)
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
        else if (GameManager.instance.UserObj.OItem.CountByID(267) <= 0)
            MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_ticket"));
        else
        {
            LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.summon_sr, delegate(JSONNode data)
            {
                RenderButton();

                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                    GoogleAnalyticsV4.instance.LogScreen("SummonSRTicket");
            });
        }
    }

    public void SummonSSR()
    {
        GameManager.instance.lastSummonType = "ssr";
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        if (GameManager.instance.UserObj.OUnit.OverCap)
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
        else if (GameManager.instance.UserObj.OItem.CountByID(268) <= 0)
            MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_ticket"));
        else
        {
            LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.summon_ssr, delegate(JSONNode data)
            {
                RenderButton();
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                    GoogleAnalyticsV4.instance.LogScreen("SummonSSRTicket");
            });
        }
    }

    void OnDestroy()
    {
        // The static reference and the background sprites are cleared before UnloadUnusedAssets,
        // so the loaded summon backgrounds are no longer referenced from here and can be freed.
        instance = null;
        RareSummonBackground = null;
        SRSummonBackground = null;
        SSRSummonBackground = null;
        Resources.UnloadUnusedAssets();
    }
}
