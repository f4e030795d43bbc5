using UnityEngine;

/// <summary>
/// The bottom menu bar: slides in and out, carries the tutorial cursors of its buttons and the
/// summon ticket badge.
/// </summary>
public class MenuBarController : MonoBehaviour
{
    public static MenuBarController instance;

    public GameObject Container;
    public GameObject TownCursor;
    public GameObject UnitCursor;
    public GameObject SummonCursor;
    public GameObject SummonNotification;
    public UILabel SummonNotificationLabel;

    [HideInInspector]
    public bool isShowing = true;

    private const float AnimationTime = 0.2f;
    private const float HiddenOffset = -200f;

    void Awake()
    {
        instance = this;
    }

    public void Show()
    {
        Show(true);
    }

    public void Show(bool isAnimate)
    {
        isShowing = true;
        Utils.Show(Container);
        TweenPosition.Begin(Container, isAnimate ? AnimationTime : 0f, Vector3.zero);
        UpdateNotification();
    }

    public void Hide()
    {
        Hide(true);
    }

    public void Hide(bool isAnimate)
    {
        isShowing = false;
        TweenPosition.Begin(Container, isAnimate ? AnimationTime : 0f, new Vector3(0f, HiddenOffset, 0f));
    }

    /// <summary>
    /// Back to the state of a fresh home page: shown, no cursor.
    /// </summary>
    public void Reset()
    {
        Utils.Hide(TownCursor, UnitCursor, SummonCursor);
        Show(false);
    }

    public void UpdateNotification()
    {
        if (GameManager.instance == null || GameManager.instance.UserObj == null)
        {
            return;
        }
        int tickets = GameManager.instance.UserObj.Money.Ticket;
        Utils.SetActive(SummonNotification, tickets > 0);
        SummonNotificationLabel.text = tickets.ToString();
    }

    void OnDestroy()
    {
        instance = null;
    }
}
