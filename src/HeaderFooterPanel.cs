/*
 * Header and footer panel kept as a static instance. It shows or hides the whole container, or a
 * single bar picked by name. Each bar accepts three spellings (lowercase, PascalCase and
 * snake_case), and any other name throws a UnityException.
 */
using UnityEngine;

public class HeaderFooterPanel : MonoBehaviour
{
    public static HeaderFooterPanel instance;

    public GameObject Container;
    public MenuBarController MenuBar;
    public StatusBarController StatusBar;
    public NoticeBarController NoticeBar;

    void Awake()
    {
        instance = this;
    }

    public void Show()
    {
        Utils.Show(Container);
    }

    public void Hide()
    {
        Utils.Hide(Container);
    }

    /// <summary>
    /// Showing a bar activates its object and then calls the bar's own Show; for the notice bar,
    /// only the object is toggled.
    /// </summary>
    public void Show(string str)
    {
        switch (str)
        {
            case "menubar":
            case "MenuBar":
            case "menu_bar":
                Utils.Show(MenuBar.gameObject);
                MenuBar.Show();
                break;
            case "statusbar":
            case "StatusBar":
            case "status_bar":
                Utils.Show(StatusBar.gameObject);
                StatusBar.Show();
                break;
            case "noticebar":
            case "NoticeBar":
            case "notice_bar":
                Utils.Show(NoticeBar.gameObject);
                break;
            default:
                throw new UnityException("HeaderFooter cannot Show unknown object");
        }
    }
    /// <summary>
    /// Hiding the menu bar only calls MenuBar.Hide and leaves its object active, while the status
    /// bar's object is also deactivated. Unknown names throw with the same message as Show.
    /// </summary>
    public void Hide(string str)
    {
        switch (str)
        {
            case "menubar":
            case "MenuBar":
            case "menu_bar":
                MenuBar.Hide();
                break;
            case "statusbar":
            case "StatusBar":
            case "status_bar":
                Utils.Hide(StatusBar.gameObject);
                StatusBar.Hide();
                break;
            case "noticebar":
            case "NoticeBar":
            case "notice_bar":
                Utils.Hide(NoticeBar.gameObject);
                break;
            default:
                throw new UnityException("HeaderFooter cannot Show unknown object");
        }
    }

    /// <summary>
    /// Clears the static instance so it no longer points at the destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }
}
